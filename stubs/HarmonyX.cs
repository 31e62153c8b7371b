// Stand-in for the two HarmonyX members the plug-in calls that Lib.Harmony lacks; both hand on to
// Lib.Harmony.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony harmony)
        {
            /// <summary>
            /// Creates an instance with the id and applies every patch class in the assembly.
            /// </summary>
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
            {
                var created = new Harmony(harmonyInstanceId);
                created.PatchAll(assembly);
                return created;
            }

            /// <summary>
            /// Removes the patches this instance's id applied.
            /// </summary>
            public void UnpatchSelf()
            {
                harmony.UnpatchAll(harmony.Id);
            }
        }
    }
}

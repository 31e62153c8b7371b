// Stand-in for Jotunn, the game's modding library: the names the plug-in uses. Its version check
// and config sync are not rebuilt.
using BepInEx.Configuration;
using System;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    /// <summary>
    /// Tags a config entry for the configuration manager.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;

        public Action<ConfigEntryBase> CustomDrawer;
    }
}

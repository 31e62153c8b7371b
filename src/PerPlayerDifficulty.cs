/*
 * Scales the damage that listed players deal and take, looking each player up by exact name in a
 * table parsed from the settings string. On Awake the settings are bound, every Harmony patch in
 * the assembly is applied, and the table is built; OnDestroy removes the patches. Two prefixes,
 * one on Character.Damage and one on Character.ApplyDamage, test the two after-reductions flags
 * with opposite sense, so each modifier runs in one phase or the other. Both phases share
 * ApplyModifier, which multiplies the hit's damage types in place.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PerPlayerDifficulty
{
    [BepInPlugin("PerPlayerDifficulty", "Per Player Difficulty", PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class PerPlayerDifficulty : BaseUnityPlugin
    {
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Replaced in Awake by the instance that holds the patches, which OnDestroy uses to undo
        /// them.
        /// </summary>
        private Harmony harmony = new Harmony("PerPlayerDifficulty");

        /// <summary>
        /// Shared between the config handler, which rewrites it, and both patches, which read it.
        /// Keys compare case-sensitively, so "bjorn" does not match a player named "Bjorn".
        /// </summary>
        public static Dictionary<string, PlayerDifficultyModifier> PlayerDifficultySettings = new Dictionary<string, PlayerDifficultyModifier>();

        void Awake()
        {
            // Binding must come first, because UpdatePlayerDifficultySettings reads the bound
            // table entry.
            Configs.SetupConfigs(Config);
            harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), "PerPlayerDifficulty");
            UpdatePlayerDifficultySettings();
        }

        void OnDestroy()
        {
            if (harmony != null)
                harmony.UnpatchSelf();
        }

        /// <summary>
        /// Rebuilds the table from scratch, all or nothing: one malformed or non-positive entry
        /// clears the whole table, so no player gets modifiers. An empty setting leaves it empty. A
        /// repeated name keeps its last entry.
        /// </summary>
        public static void UpdatePlayerDifficultySettings()
        {
            if (PlayerDifficultySettings.Count > 0)
            {
                PlayerDifficultySettings.Clear();
            }

            if (string.IsNullOrEmpty(Configs.player_difficulty_settings.Value))
            {
                return;
            }

            // For example, "Bjorn:75:150,Friend:100:50" gives Bjorn 0.75 inflicted and 1.5 taken,
            // and gives Friend 1.0 and 0.5. A trailing comma yields an empty piece that fails the
            // length check and empties the table.
            foreach (var value in Configs.player_difficulty_settings.Value.Split(','))
            {
                var playerSetting = value.Trim().Split(':');

                // Only a minimum is checked, so "Bjorn:75:150:9" passes and its fourth part is
                // ignored.
                if (playerSetting.Length < 3)
                {
                    ZLog.LogError("PerPlayerDifficulty: Player Difficulty Settings not in the expected format. Please see the documentation and adhere to the correct format.");
                    PlayerDifficultySettings.Clear();
                    return;
                }

                var playerName = playerSetting[0].Trim();
                var damageInflictedModifier = 0;
                var damageTakenModifier = 0;

                // The && short-circuits, so a bad inflicted value leaves the taken value unparsed
                // at 0. The branch below rejects the entry either way.
                var hasValidModifiers = int.TryParse(playerSetting[1].Trim(), out damageInflictedModifier) && int.TryParse(playerSetting[2].Trim(), out damageTakenModifier);

                if (playerName.Length == 0 || !hasValidModifiers)
                {
                    ZLog.LogError("PerPlayerDifficulty: Player Difficulty Settings not in the expected format. Please see the documentation and adhere to the correct format.");
                    PlayerDifficultySettings.Clear();
                    return;
                }

                if (damageInflictedModifier <= 0 || damageTakenModifier <= 0)
                {
                    ZLog.LogError("PerPlayerDifficulty: Damage inflicted and damage taken modifiers in Player Difficulty Settings cannot be equal or lower than 0.");
                    PlayerDifficultySettings.Clear();
                    return;
                }

                // A percentage becomes a multiplier: 150 becomes 1.5, and 100 leaves damage
                // unchanged.
                PlayerDifficultySettings[playerName] = new PlayerDifficultyModifier(damageInflictedModifier / 100f, damageTakenModifier / 100f);
            }

            ZLog.Log("PerPlayerDifficulty: Player Difficulty Settings updated successfully.");
        }

        /// <summary>
        /// Multiplies the eight listed damage fields in place; 20 slash at 1.5 becomes 30. Any
        /// other fields of m_damage keep their value. A modifier of exactly 1 skips the work and
        /// returns false, which the callers' debug logs report as skipping.
        /// </summary>
        public static bool ApplyModifier(ref HitData hit, float modifier)
        {
            if (modifier != 1f)
            {
                hit.m_damage.m_blunt *= modifier;
                hit.m_damage.m_pierce *= modifier;
                hit.m_damage.m_slash *= modifier;
                hit.m_damage.m_fire *= modifier;
                hit.m_damage.m_frost *= modifier;
                hit.m_damage.m_lightning *= modifier;
                hit.m_damage.m_poison *= modifier;
                hit.m_damage.m_spirit *= modifier;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Priority.Last makes this prefix run after higher-priority prefixes on the same method,
        /// so it scales the hit as they left it.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        [HarmonyPriority(Priority.Last)]
        public class Character_Damage_Patch
        {
            /// <summary>
            /// Applies only the modifiers whose after-reductions flag is off.
            /// Character_ApplyDamage_Patch tests the same flags the other way, so no modifier is
            /// applied by both prefixes.
            /// </summary>
            public static void Prefix(Character __instance, ref HitData hit)
            {
                if (!Configs.player_damage_taken_after_reductions.Value)
                {
                    ApplyDamageTakenModifier(__instance, ref hit);
                }
                if (!Configs.player_damage_inflicted_after_reductions.Value)
                {
                    Character_ApplyDamage_Patch.ApplyDamageInflictedModifier(ref hit);
                }
            }

            /// <summary>
            /// Acts only when the hit's target is a Player whose name is in the table. Every other
            /// character takes unmodified damage.
            /// </summary>
            public static void ApplyDamageTakenModifier(Character character, ref HitData hit)
            {
                if (character is Player player)
                {
                    if (Configs.enable_debug_logs.Value)
                        ZLog.Log($"PerPlayerDifficulty: Player Damage Taken - Name: {player.GetPlayerName()}");
                    if (PlayerDifficultySettings.ContainsKey(player.GetPlayerName()))
                    {
                        var appliedModifier = ApplyModifier(ref hit, PlayerDifficultySettings[player.GetPlayerName()].DamageTakenModifier);
                        if (Configs.enable_debug_logs.Value)
                            ZLog.Log($"PerPlayerDifficulty: Player Damage Taken - Modifier: {PlayerDifficultySettings[player.GetPlayerName()].DamageTakenModifier.ToString("0.00")}{(appliedModifier ? $", Modified Damage: {hit.GetTotalDamage().ToString("0.00")}" : " (Skipping Modifier)")}");
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        [HarmonyPriority(Priority.Last)]
        public class Character_ApplyDamage_Patch
        {
            /// <summary>
            /// Counterpart of Character_Damage_Patch.Prefix for flags that are on. It applies the
            /// taken modifier before the inflicted one, the same order as there, though the product
            /// is the same either way.
            /// </summary>
            public static void Prefix(Character __instance, ref HitData hit)
            {
                if (Configs.player_damage_taken_after_reductions.Value)
                {
                    Character_Damage_Patch.ApplyDamageTakenModifier(__instance, ref hit);
                }
                if (Configs.player_damage_inflicted_after_reductions.Value)
                {
                    ApplyDamageInflictedModifier(ref hit);
                }
            }

            /// <summary>
            /// Keys on the attacker, not the target, so a listed player hitting another listed
            /// player gets both modifiers. With both flags set alike, 100 damage reaching the
            /// prefix at 0.75 inflicted and 1.5 taken becomes 100 × 1.5 × 0.75 = 112.5.
            /// </summary>
            public static void ApplyDamageInflictedModifier(ref HitData hit)
            {
                if (hit.GetAttacker() != null && hit.GetAttacker() is Player player)
                {
                    if (Configs.enable_debug_logs.Value)
                        ZLog.Log($"PerPlayerDifficulty: Player Damage Inflicted - Name: {player.GetPlayerName()}");
                    if (PlayerDifficultySettings.ContainsKey(player.GetPlayerName()))
                    {
                        var appliedModifier = ApplyModifier(ref hit, PlayerDifficultySettings[player.GetPlayerName()].DamageInflictedModifier);
                        if (Configs.enable_debug_logs.Value)
                            ZLog.Log($"PerPlayerDifficulty: Player Damage Inflicted - Modifier: {PlayerDifficultySettings[player.GetPlayerName()].DamageInflictedModifier.ToString("0.00")}{(appliedModifier ? $", Modified Damage: {hit.GetTotalDamage().ToString("0.00")}" : " (Skipping Modifier)")}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Damage multipliers for one player, where 1.0 means normal damage. Values built by
    /// UpdatePlayerDifficultySettings are always above zero.
    /// </summary>
    public struct PlayerDifficultyModifier
    {
        public float DamageInflictedModifier;

        public float DamageTakenModifier;

        public PlayerDifficultyModifier(float damageInflictedModifier, float damageTakenModifier)
        {
            DamageInflictedModifier = damageInflictedModifier;
            DamageTakenModifier = damageTakenModifier;
        }
    }
}

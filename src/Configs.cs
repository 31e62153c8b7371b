/*
 * Registers the plugin's four settings under the General section and keeps static handles to them,
 * which the damage patches and the table parser read on every use. SetupConfigs must run before
 * anything reads these fields, since they stay null until bound. Changing the player table string
 * re-runs the parser through a SettingChanged handler, so edits take effect without a restart.
 * That string is edited through a custom multi-line text area instead of a single-line field.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace PerPlayerDifficulty
{
    public static class Configs
    {
        public static ConfigEntry<bool> enable_debug_logs;

        public static ConfigEntry<bool> player_damage_inflicted_after_reductions;

        public static ConfigEntry<bool> player_damage_taken_after_reductions;

        public static ConfigEntry<string> player_difficulty_settings;

        public static void SetupConfigs(ConfigFile config)
        {
            // One attributes object is shared by both boolean entries, and IsAdminOnly marks them
            // as admin-only for Jotunn. The table entry gets its own instance because it also
            // carries the custom drawer.
            ConfigurationManagerAttributes isAdminOnlyConfig = new ConfigurationManagerAttributes { IsAdminOnly = true };
            enable_debug_logs = config.Bind("General", GenerateConfigKey("enable_debug_logs"), false, "Enables debug logs.");
            player_damage_inflicted_after_reductions = config.Bind("General", GenerateConfigKey("player_damage_inflicted_after_reductions"), true, new ConfigDescription("Applies the player's damage inflicted modifier after resistances, armor and blocking.\nWhen disabled, applies it before these reductions.", null, new object[] { isAdminOnlyConfig }));
            player_damage_taken_after_reductions = config.Bind("General", GenerateConfigKey("player_damage_taken_after_reductions"), true, new ConfigDescription("Applies the player's damage taken modifier after resistances, armor and blocking.\nWhen disabled, applies it before these reductions.", null, new object[] { isAdminOnlyConfig }));
            player_difficulty_settings = config.Bind("General", GenerateConfigKey("player_difficulty_settings"), "", new ConfigDescription("Determines the damage inflicted and damage taken modifiers for each player.\nThe Player Damage Inflicted After Reductions and Player Damage Taken After Reductions settings control whether each modifier applies before or after resistances, armor and blocking.\nFormat: player_name_1:damage_inflicted_in_percentage:damage_taken_in_percentage,player_name_2:damage_inflicted_in_percentage:damage_taken_in_percentage\nExample: Bjorn:75:150,Friend:100:50\nBjorn will deal 75% of normal damage to enemies and take 150% of normal damage from enemies; Friend will deal normal damage but take only half the normal damage from enemies.", null, new object[] { new ConfigurationManagerAttributes { IsAdminOnly = true, CustomDrawer = TextAreaDrawer } }));
            player_difficulty_settings.SettingChanged += Player_difficulty_settings_SettingChanged;
        }

        public static string GenerateConfigKey(string key)
        {
            return GenerateConfigKey(key, null);
        }

        public static string GenerateConfigKey(string key, string unit)
        {
            // Builds the displayed key from a snake_case name: "enable_debug_logs" becomes "enable
            // debug logs", then "Enable Debug Logs". Lowercasing first matters because ToTitleCase
            // leaves all-uppercase words unchanged.
            key = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(key.Replace('_', ' ').ToLowerInvariant());
            if (unit != null)
            {
                // A unit of "s" turns "Delay Time" into "Delay Time (s)"; a null unit adds
                // nothing.
                key = key + string.Format(" ({0})", unit);
            }
            return key;
        }

        private static void Player_difficulty_settings_SettingChanged(object sender, EventArgs e)
        {
            // The whole table is rebuilt on every change, so a half-typed or invalid string
            // empties it until the string is valid again.
            PerPlayerDifficulty.UpdatePlayerDifficultySettings();
        }

        private static void TextAreaDrawer(ConfigEntryBase entry)
        {
            GUILayout.ExpandHeight(true);
            GUILayout.ExpandWidth(true);
            // Runs on each GUI pass. It shows the current string in a stretching multi-line box
            // and writes back whatever the box returns, so each edit updates the entry and can
            // raise its change handler.
            entry.BoxedValue = GUILayout.TextArea((string)entry.BoxedValue, new GUILayoutOption[] { GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true) });
        }
    }
}

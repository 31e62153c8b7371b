/*
 * Runs the PerPlayerDifficulty plug-in end to end: each test writes settings under a [General]
 * header to the .cfg path that the stub BaseUnityPlugin reads, constructs the plug-in, and invokes
 * its private Awake by reflection. Each test then deals a fixed 100-point blunt hit through
 * Character.Damage and checks how much health the target lost. The constructor moves into a fresh
 * temp folder and captures console output so that log text can be asserted. Dispose unloads the
 * plug-in and restores the console and culture. Parallel runs are off because the current
 * directory, Console and the plug-in's static settings table are shared by the whole process.
 */
using Jotunn.Configs;
using PerPlayerDifficulty;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the plug-in as the example does, from a .cfg file in a fresh folder, and unloads it after
/// each test.
/// </summary>
public class PluginTests : IDisposable
{
    /// <summary>
    /// Kept so that Dispose can put the real output back after the log capture.
    /// </summary>
    private readonly TextWriter console = Console.Out;

    /// <summary>
    /// Kept because one test switches to Turkish culture, which would otherwise leak into later
    /// tests.
    /// </summary>
    private readonly CultureInfo culture = CultureInfo.CurrentCulture;

    private readonly StringWriter log = new StringWriter();

    private PerPlayerDifficulty.PerPlayerDifficulty plugin;

    /// <summary>
    /// Every combatant has armor 10, and the tests expect an unmodified 100-point hit to cost 90
    /// health.
    /// </summary>
    private readonly Character monster = new Character { m_armor = 10f };

    private readonly Player bjorn = new Player("Bjorn") { m_armor = 10f };

    private readonly Player friend = new Player("Friend") { m_armor = 10f };

    private readonly Player stranger = new Player("Stranger") { m_armor = 10f };

    public PluginTests()
    {
        // Gives each test its own folder, so the relative "BepInEx/config" path the stub reads
        // never sees another test's file.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory("BepInEx/config");
        Console.SetOut(log);
    }

    public void Dispose()
    {
        // Null when a test never loaded the plug-in or already unloaded it, so OnDestroy is not
        // run twice.
        if (plugin != null)
            Call("OnDestroy");
        Console.SetOut(console);
        CultureInfo.CurrentCulture = culture;
    }

    private void Load(string settings)
    {
        // Settings lines go under [General], the section the plug-in binds its entries in; the
        // .cfg must exist before construction because the stub reads it in the BaseUnityPlugin
        // constructor.
        File.WriteAllText("BepInEx/config/PerPlayerDifficulty.cfg", "[General]\n" + settings + "\n");
        plugin = new PerPlayerDifficulty.PerPlayerDifficulty();
        Call("Awake");
    }

    private void Call(string method)
    {
        // Awake and OnDestroy are private instance methods; a missing name makes GetMethod return
        // null and the Invoke throw.
        typeof(PerPlayerDifficulty.PerPlayerDifficulty).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
    }

    private static float Hit(Character attacker, Character target)
    {
        var hit = new HitData();
        hit.m_damage.m_blunt = 100f;
        hit.SetAttacker(attacker);
        var health = target.m_health;
        target.Damage(hit);
        // Returns the health the target lost, so armor and both players' modifiers all show in one
        // number.
        return health - target.m_health;
    }

    [Fact]
    public void LoadingReadsSavedSettingsUnderTitledKeysAndPatches()
    {
        // Turkish culture upper-cases i to a dotted capital and differs in other casing and number
        // rules, so these asserts fail if reading the file or titling keys depends on the current
        // culture.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        Load("Player Damage Inflicted After Reductions = false\nPlayer Difficulty Settings = Bjorn:75:150");
        // With inflicted damage scaled before reductions: 100 × 0.75 = 75, then armor takes it to
        // 65.
        Assert.Equal(65f, Hit(bjorn, monster));
        Assert.Equal("Damage Bonus (%)", Configs.GenerateConfigKey("damage_bonus", "%"));
    }

    [Fact]
    public void PlayerListIsTrimmedAndTurnedIntoFactors()
    {
        // The second Bjorn entry overwrites the first, surrounding spaces are trimmed, and a
        // fourth field is ignored; the percentages become factors 0.75 and 0.5.
        Load("Player Difficulty Settings = Bjorn:50:50, Bjorn : 75 : 150 , Friend:100:50:ignored");
        Assert.Equal(new[] { "Bjorn", "Friend" }, PerPlayerDifficulty.PerPlayerDifficulty.PlayerDifficultySettings.Keys.ToArray());
        Assert.Equal(0.75f, PerPlayerDifficulty.PerPlayerDifficulty.PlayerDifficultySettings["Bjorn"].DamageInflictedModifier);
        Assert.Equal(0.5f, PerPlayerDifficulty.PerPlayerDifficulty.PlayerDifficultySettings["Friend"].DamageTakenModifier);
    }

    [Theory]
    [InlineData("Friend:100:50,Bjorn:75", "not in the expected format")]
    [InlineData("Friend:100:50, :75:150", "not in the expected format")]
    [InlineData("Friend:100:50,Bjorn:7.5:150", "not in the expected format")]
    [InlineData("Friend:100:50,Bjorn:75:0", "cannot be equal or lower than 0")]
    public void MalformedPlayerListLogsAndClearsTheWholeTable(string list, string error)
    {
        Load("Player Difficulty Settings = " + list);
        Assert.Empty(PerPlayerDifficulty.PerPlayerDifficulty.PlayerDifficultySettings);
        Assert.Contains("PerPlayerDifficulty: ", log.ToString());
        Assert.Contains(error, log.ToString());
        // Friend's 50% taken modifier is not applied, since the whole table was cleared.
        Assert.Equal(90f, Hit(monster, friend));
    }

    [Fact]
    public void ChangingTheSettingReparsesTheList()
    {
        Load("Player Difficulty Settings = Bjorn:75:150");
        Configs.player_difficulty_settings.Value = "Friend:50:50";
        Assert.Equal(90f, Hit(bjorn, monster));
        // Bjorn is no longer listed, so he deals the plain 90, while Friend's 50% after reductions
        // gives 90 × 0.5 = 45.
        Assert.Equal(45f, Hit(friend, monster));
        Configs.player_difficulty_settings.Value = "";
        Assert.Empty(PerPlayerDifficulty.PerPlayerDifficulty.PlayerDifficultySettings);
    }

    [Theory]
    [InlineData("true", 135f)]
    [InlineData("false", 140f)]
    public void DamageTakenIsScaledForListedPlayersOnly(string afterReductions, float lost)
    {
        Load("Player Damage Taken After Reductions = " + afterReductions + "\nPlayer Difficulty Settings = Bjorn:75:150");
        Assert.Equal(lost, Hit(monster, bjorn));
        Assert.Equal(90f, Hit(monster, stranger));
        Assert.Equal(90f, Hit(stranger, monster));
    }

    [Theory]
    [InlineData("true", 67.5f, 33.75f)]
    [InlineData("false", 65f, 32.5f)]
    public void DamageDealtIsScaledForListedPlayersAndMultipliesInPlayerAgainstPlayer(string afterReductions, float monsterLost, float friendLost)
    {
        Load("Player Damage Inflicted After Reductions = " + afterReductions + "\nPlayer Difficulty Settings = Bjorn:75:150,Friend:100:50");
        Assert.Equal(monsterLost, Hit(bjorn, monster));
        Assert.Equal(friendLost, Hit(bjorn, friend));
        // A hit without an attacker gets no scaling.
        Assert.Equal(90f, Hit(null, stranger));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DebugLogsComeOnlyWhenEnabled(bool enabled)
    {
        Load("Enable Debug Logs = " + enabled + "\nPlayer Difficulty Settings = Bjorn:75:150,Friend:100:100");
        // Friend's factor of 1.00 is logged as skipped, while Bjorn's 1.5 turns 90 into 135.
        Hit(friend, bjorn);
        var lines = new[] { "PerPlayerDifficulty: Player Damage Taken - Name: Bjorn", "PerPlayerDifficulty: Player Damage Taken - Modifier: 1.50, Modified Damage: 135.00", "PerPlayerDifficulty: Player Damage Inflicted - Modifier: 1.00 (Skipping Modifier)" };
        Assert.All(lines, line => Assert.Equal(enabled, log.ToString().Contains(line)));
    }

    [Fact]
    public void TextAreaReplacesTheListWithATypedLineAndKeepsItOnAnEmptyOne()
    {
        Load("Player Difficulty Settings = Bjorn:75:150");
        var drawer = Configs.player_difficulty_settings.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().CustomDrawer;
        // The drawer reads one line per call: the first call applies the typed list, and the
        // second reads an empty line and keeps the current value.
        Console.SetIn(new StringReader("Friend:50:50\n\n"));
        drawer(Configs.player_difficulty_settings);
        Assert.Equal(45f, Hit(friend, monster));
        drawer(Configs.player_difficulty_settings);
        Assert.Equal("Friend:50:50", Configs.player_difficulty_settings.Value);
        // Bjorn was replaced by the typed list, so he deals the plain 90 again.
        Assert.Equal(90f, Hit(bjorn, monster));
    }

    [Fact]
    public void UnloadingRemovesThePatches()
    {
        Load("Player Difficulty Settings = Bjorn:75:150");
        Call("OnDestroy");
        // Cleared so that Dispose does not call OnDestroy a second time; the hit below shows the
        // patches are gone, even though Bjorn is still in the static table.
        plugin = null;
        Assert.Equal(90f, Hit(bjorn, monster));
    }
}

// Plays the host's part: loads the plug-in as BepInEx and Unity do, plays the configuration
// manager's text area once, runs a round of combat between a monster and the players named on the
// command line, then unloads the plug-in as Unity does on quit.
using Jotunn.Configs;
using System;
using System.Linq;
using System.Reflection;

var plugin = new PerPlayerDifficulty.PerPlayerDifficulty();
Call("Awake");
var entry = PerPlayerDifficulty.Configs.player_difficulty_settings;
entry.Description.Tags.OfType<ConfigurationManagerAttributes>().First().CustomDrawer(entry);

var monster = new Character { m_armor = 10f };
var players = args.Select(name => new Player(name) { m_armor = 10f }).ToArray();
foreach (var player in players)
{
    Hit(player, monster);
}
foreach (var player in players)
{
    Hit(monster, player);
}
if (players.Length > 1)
{
    Hit(players[0], players[1]);
}
Call("OnDestroy");
if (players.Length > 0)
{
    Hit(players[0], monster);
}

void Call(string method)
{
    typeof(PerPlayerDifficulty.PerPlayerDifficulty).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
}

void Hit(Character attacker, Character target)
{
    var hit = new HitData();
    hit.m_damage.m_blunt = 100f;
    hit.SetAttacker(attacker);
    var health = target.m_health;
    target.Damage(hit);
    Console.WriteLine($"{Name(attacker)} hits {Name(target)}: {Name(target)} loses {health - target.m_health}");
}

string Name(Character character)
{
    return character is Player player ? player.GetPlayerName() : "Monster";
}

// Stand-in for the game: console logging, hits and characters. A flat armor value stands in for
// the game's resistances, armor and blocking.
using System;
using System.Runtime.CompilerServices;

public static class ZLog
{
    public static void Log(object o)
    {
        Console.WriteLine(o);
    }

    public static void LogError(object o)
    {
        Console.WriteLine(o);
    }
}

public struct DamageTypes
{
    public float m_blunt;
    public float m_pierce;
    public float m_slash;
    public float m_fire;
    public float m_frost;
    public float m_lightning;
    public float m_poison;
    public float m_spirit;
}

public class HitData
{
    public DamageTypes m_damage;

    private Character attacker;

    public Character GetAttacker()
    {
        return attacker;
    }

    public void SetAttacker(Character attacker)
    {
        this.attacker = attacker;
    }

    public float GetTotalDamage()
    {
        var d = m_damage;
        return d.m_blunt + d.m_pierce + d.m_slash + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;
    }
}

public class Character
{
    public float m_health = 1000f;

    public float m_armor;

    /// <summary>
    /// Lowers the hit by the armor, not below zero, each type in proportion, then applies it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        var total = hit.GetTotalDamage();
        if (total > 0f)
        {
            var f = Math.Max(total - m_armor, 0f) / total;
            var d = hit.m_damage;
            hit.m_damage = new DamageTypes { m_blunt = d.m_blunt * f, m_pierce = d.m_pierce * f, m_slash = d.m_slash * f, m_fire = d.m_fire * f, m_frost = d.m_frost * f, m_lightning = d.m_lightning * f, m_poison = d.m_poison * f, m_spirit = d.m_spirit * f };
        }
        ApplyDamage(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyDamage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
    }
}

public class Player : Character
{
    private readonly string name;

    public Player(string name)
    {
        this.name = name;
    }

    public string GetPlayerName()
    {
        return name;
    }
}

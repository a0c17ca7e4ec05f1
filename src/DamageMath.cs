/*
 * Static damage helpers. Calculate adds up per-type damage after subtracting resistance and armor.
 * ReduceArmor lowers a shared armor value atomically. ExplosiveFalloff scales damage down linearly
 * with distance from a blast.
 */
using System.Threading;
using Unity.Mathematics;

/// <summary>
/// Ermittelt verursachten Schaden am Ziel.
/// kinetic -> kinetic resistance und armor
/// piercing -> armor
/// stun -> stun resistance
/// </summary>
public static class DamageMath
{
    public static int Calculate(Damage damage, Resistance resistance)
    {
        // Each type is floored at zero on its own, so surplus armor against one type never
        // subtracts from another type's damage.
        int total = 0;

        total += Apply(damage.kinetic, resistance.kinetic, resistance.armor);   // kinetic verwundbar gegen kineticResist && armor
        total += Apply(damage.piercing, 0,                 resistance.armor);   // piercing verwundbar gegen armor
        total += Apply(damage.explosive, resistance.explosive, resistance.armor);   
        total += Apply(damage.fire, resistance.fire, resistance.armor);
        total += Apply(damage.plasma, resistance.plasma, resistance.armor);
        total += Apply(damage.electric, resistance.electric, resistance.armor);
        total += Apply(damage.corrosive, resistance.corrosive, resistance.armor);
        total += Apply(damage.chemical, resistance.chemical, resistance.armor);
        total += Apply(damage.impact, resistance.impact, resistance.armor);

        // Stun ignores armor; only its own resistance counts.
        total += Apply(damage.stun, resistance.stun);

        return total;
    }

    private static int Apply(int damage, int resist, int armor)
    {
        return math.max(0, damage - resist - armor);
    }

    private static int Apply(int damage, int resistOnly)
    {
        return math.max(0, damage - resistOnly);
    }

    public static void ReduceArmor(ref int armorField, int amount)
    {
        int oldArmor, newArmor;

        // Compare-and-swap loop: if armorField changes between the read and the write, the
        // exchange fails and the subtraction is retried on the fresh value. The stored result
        // never drops below zero.
        do
        {
            oldArmor = armorField;
            newArmor = math.max(0, oldArmor - amount);
        }
        while (Interlocked.CompareExchange(ref armorField, newArmor, oldArmor) != oldArmor);
    }

    public static int ExplosiveFalloff(int baseDamage, float distance, float radius)
    {
        if (radius <= 0f)
            return baseDamage;

        // Example: radius 10 and distance 4 give a factor of 0.6, so 50 base damage becomes 30. At
        // or beyond the radius the result is 0, and the cast truncates toward zero.
        float normalizedDistance = math.saturate(distance / radius);
        float falloffFactor = 1f - normalizedDistance;

        return (int)(baseDamage * falloffFactor);
    }
}

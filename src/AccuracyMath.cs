/*
 * Turns a distance into a hit probability and rolls against it. Hitting calls HitChance and
 * compares one random draw with the result.
 */
using Unity.Mathematics;

/// <summary>
/// Liefert 1.0 unter range.min, interp. accuracy am range.max, dazwischen linear.
/// </summary>
public static class AccuracyMath
{
    public static float HitChance(float distance, Range range, float accuracy)
    {   
        if (distance <= range.min)
            return 1.0f;

        if (distance >= range.max)
            return accuracy;

        // Example: range 10 to 30, accuracy 0.4 and distance 20 give t 0.5 and a chance of 0.7.
        float t = math.saturate((distance - range.min) / (range.max - range.min));
        return math.lerp(1.0f, accuracy, t);
    }

    public static bool Hitting(float distance, Range range, float accuracy, ref Random rng)
    {
        float hitChance = HitChance(distance, range, accuracy);
        return rng.NextFloat() <= hitChance;
    }
}

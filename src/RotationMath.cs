/*
 * Builds quaternions that turn an object toward a direction: yaw-only on the horizontal plane, a
 * full look, or pitch-only about the local X axis. The Smooth methods slerp from the current
 * rotation toward these targets by a speed-scaled fraction on each call.
 */
using Unity.Mathematics;

public static class RotationMath
{
    /// <summary>
    /// Gibt eine horizontale Rotation (ohne Pitch) mit dem angegebenen Up-Vektor zurück.
    /// </summary>
    public static quaternion HorizontalLookRotation(float3 direction, float3 up)
    {
        // Dropping y keeps only yaw. A straight-up or zero direction flattens to zero length, and
        // normalizesafe then returns a zero vector.
        var flatDir = new float3(direction.x, 0, direction.z);
        return quaternion.LookRotationSafe(math.normalizesafe(flatDir), up);
    }

    public static quaternion FullLookRotation(float3 direction)
    {
        // A near-vertical direction would be almost parallel to world up, so forward serves as the
        // up hint there.
        var up = math.abs(direction.y) > 0.9f ? math.forward() : math.up();
        return quaternion.LookRotationSafe(math.normalizesafe(direction), up);
    }

    /// <summary>
    /// Gibt nur eine horizontale Ausrichtung zurück (Yaw), ohne Pitch.
    /// </summary>
    public static quaternion NormalizedHorizontalLook(float3 direction)
    {   
        float3 flat = math.normalizesafe(new float3(direction.x, 0f, direction.z));
        return quaternion.LookRotationSafe(flat, math.up());
    }

    /// <summary>
    /// Gibt eine Vertikale Ausrichtung zurück (Pitch).
    /// </summary>
    public static quaternion VerticalPitchRotation(float3 direction)
    {
        // Elevation angle: direction (1, 1, 0) has horizontal length 1 and gives 45 degrees,
        // applied as -45 about X.
        float pitch = math.degrees(math.atan2(direction.y, math.length(direction.xz)));
        pitch = math.clamp(pitch, -90f, 90f);

        return quaternion.AxisAngle(new float3(1, 0, 0), math.radians(-pitch)); // Pitch
    }

    public static quaternion SmoothHorizontalRotateTo(quaternion current, float3 targetDirection, float deltaTime, float rotationSpeed)
    {
        quaternion targetRot = NormalizedHorizontalLook(targetDirection);
        // This is a fraction of the remaining arc per call, not a fixed angle. Speed 90 and
        // deltaTime 0.02 give 0.01, so large gaps close faster in degrees than small ones.
        float rotationFraction = rotationSpeed / 180f * deltaTime;
        return math.normalize(math.slerp(current, targetRot, rotationFraction));
    }

    public static quaternion SmoothFullRotateTo(quaternion current, float3 targetDirection, float deltaTime, float rotationSpeed)
    {
        quaternion targetRot = FullLookRotation(targetDirection);
        float rotationFraction = rotationSpeed / 180f * deltaTime;
        return math.normalize(math.slerp(current, targetRot, rotationFraction));
    }

    public static quaternion SmoothVerticalRotateTo(quaternion current, float3 localDirection, float deltaTime, float rotationSpeed)
    {
        float pitch = math.degrees(math.atan2(localDirection.y, math.length(localDirection.xz)));
        pitch = math.clamp(pitch, -90f, 90f);

        quaternion targetRot = quaternion.AxisAngle(new float3(1, 0, 0), math.radians(-pitch)); // Pitch

        float rotationFraction = rotationSpeed / 180f * deltaTime;

        return math.normalize(math.slerp(current, targetRot, rotationFraction));
    }
}

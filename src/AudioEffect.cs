using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// Add in to use 3D SFX. Add the AudioSource Object parrent and look at the Re-2 Bakers.
/// 
/// AudioEffect
/// 
/// This component represents the current states of a SFX entity.
/// It is used by systems to store target-specific and sound cross-checking information.
/// The type References the SoundType Enum.
/// 
/// </summary>
/// 
public enum AudioEffectMode : byte
{
    /// <summary>
    /// Backed by a byte, so every mode value must stay within 0 to 255.
    /// </summary>
    OneShot = 0,
    Loop = 1
}

public struct AudioEffect : IComponentData
{
    public SoundType type;
    public AudioEffectMode mode;
    public Entity follow;
    public float3 offset;
    /// <summary>
    /// This is a byte, not a bool. Per the note, it only matters in Loop mode.
    /// </summary>
    public byte stopWhenOwnerDestroyed; // only applies to Loop
}

public struct AudioEffectInstance : IComponentData
{
    public int handle;
    public Entity follow;
    public float3 offset;
    public float fadeOut;
}

/// <summary>
/// Carries only the fade-out duration for stopping an effect.
/// </summary>
public struct AudioEffectStop : IComponentData
{
    public float fadeOut;
}

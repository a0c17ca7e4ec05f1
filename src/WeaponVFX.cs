using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// 
/// WeaponVFX
/// 
/// This component represents the current states of a VFX entity.
/// It is used by systems to store target-specific and sound cross-checking information.
/// The type References the SoundType Enum.
/// 
/// </summary>
/// 

public enum WeaponVFXMode : byte
{
    /// <summary>
    /// Byte-backed, so modes must stay within 0 to 255. EventTrigger 0 is the default mode.
    /// </summary>
    EventTrigger = 0,
    Continuous = 1,
    Flame = 2
}

public struct WeaponVFX : IComponentData
{
    public float cooldown;
    public bool isPlaying;
    public WeaponVFXMode mode;
    public int sfxIndex;
    /// <summary>
    /// The sound is named by SoundType here, separately from the int sfxIndex.
    /// </summary>
    public SoundType fireSfxType;
}

/*
 * Small UI enums for progress display, percent style, text printing mode and sound tier, plus a
 * serializable entry that binds a UISoundType to a clip and a volume.
 */
using UnityEngine;

public enum PreDelayProgressMode { None, Dots, Percent }
public enum PercentStyle { NumberOnly, NumberAndBars }

public enum StringPrintMode { Instant, ByChar, ByLine, Smart }

public enum SoundTier { Near, Far } // optional, mirrors your tiers

[System.Serializable]
public struct SoundEntry
{
    public UISoundType type;
    public AudioClip clip;
    /// <summary>
    /// The Inspector limits this to 0–100, so it is a percent, not a 0–1 factor.
    /// </summary>
    [UnityEngine.Range(0f, 100f)] public float volume;   // defaults 100% like your AudioEffect
}

public enum UISoundType
{
    ButtonClick,
    MenuOpen,
    TabSwitch,
    Error,
    Confirm,
    Cancel,
    ButtonHover,
    Placed
}

using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Audio/SoundObject")]
public class SoundObject : ScriptableObject
{
    public SoundType type;

    [Header("Clips (Varianten)")]
    [SerializeField] private List<AudioClip> nearClips = new List<AudioClip>();
    [SerializeField] private List<AudioClip> farClips = new List<AudioClip>();

    [Header("Hörbereiche (Meter)")]
    [SerializeField] private float nearMaxDistance = 30f; // bis hierhin "Near"
    /// <summary>
    /// The default 25 lies below nearMaxDistance 30, so between 25 and 30 m both the near and the
    /// far range apply.
    /// </summary>
    [SerializeField] private float farMinDistance = 25f;  // ab hier "Far"
    [SerializeField] private float farMaxDistance = 1200f;

    [Header("Crossfade (Overlap)")]
    [SerializeField] private bool enableCrossfade = true;
    /// <summary>
    /// Min(0) keeps the crossfade width from going negative in the inspector.
    /// </summary>
    [SerializeField, Min(0f)] private float crossfadeWidth = 10f; 

    [Header("Defaults")]
    [Range(0f, 1f)] public float defaultVolume = 1f;
    [Range(0.5f, 2f)] public float defaultPitch = 1f;
    
    [Header("3D")]
    [Range(0f, 1f)] public float spatialBlend = 1f; // 1 = 3D
    public float minDistance = 2f;
    public float maxDistance = 60f;
    [Range(0f, 5f)] public float dopplerLevel = 1f;
    [Range(0f, 360f)] public float spread = 0f;
    public AudioRolloffMode rolloff = AudioRolloffMode.Logarithmic;

    [Header("Clustering / Limits")]
    [Range(0f, 10f)] public float clusterRadius = 2f;   // Schallquellen im Umkreis bündeln
    [Min(1)] public int maxVoicesPerFrame = 2;          // Max. simultane Retrigger pro Clip im selben Frame
    [Range(0f, 2f)] public float crowdingBoost = 0.25f; // +25% Lautstärke pro gruppiertem Trigger

    [Header("Far-Sound Filter (optional)")]
    public bool farUseLowPass = true;
    [Range(50f, 10000f)] public float farLowPassCutoff = 1200f;

    /// <summary>
    /// Null-checked because serialized lists can be null on assets.
    /// </summary>
    public bool HasNear => nearClips != null && nearClips.Count > 0;
    public bool HasFar  => farClips  != null && farClips.Count  > 0;
    public bool HasClip => HasNear || HasFar;

    public float NearMaxDistance => nearMaxDistance;
    public float FarMinDistance  => farMinDistance;
    public float FarMaxDistance  => farMaxDistance;
    public bool EnableCrossfade  => enableCrossfade;
    public float CrossfadeWidth  => crossfadeWidth;

    /// <summary>Zufälligen Near-Clip wählen, möglichst nicht denselben wie zuletzt.</summary>
    public AudioClip GetRandomNearClip(AudioClip last = null)
    {
        if (!HasNear) return null;
        // A single clip is returned even when it equals last.
        if (nearClips.Count == 1) return nearClips[0];
        // The integer Random.Range excludes its upper bound, so i is always a valid index.
        int i = Random.Range(0, nearClips.Count);
        // Only one step forward, wrapping; a list holding the same clip twice can still repeat.
        if (nearClips[i] == last) i = (i + 1) % nearClips.Count;
        return nearClips[i];
    }

    public AudioClip GetRandomFarClip(AudioClip last = null)
    {
        if (!HasFar) return null;
        if (farClips.Count == 1) return farClips[0];
        int i = Random.Range(0, farClips.Count);
        if (farClips[i] == last) i = (i + 1) % farClips.Count;
        return farClips[i];
    }
}

using Unity.Entities;

public struct SoundRequest : IComponentData
{
    public SoundType type;    // assign your SoundType enum
    public Unity.Mathematics.float3 position;
    /// <summary>
    /// An unset volume and pitch are both 0, so fill in both when creating a request.
    /// </summary>
    public float volume;      // 0–1
    public float pitch;       // usually 0.9–1.1 if you want variation
}

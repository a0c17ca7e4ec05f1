/*
 * Two ECS components share a follow entity, an offset and a fade-out; the request names a
 * SoundType, while the instance holds an integer handle.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct AudioLoopRequest : IComponentData
{
    public SoundType type;
    public Entity follow;
    public float3 offset;
    public float fadeOut; // meist 0 für Looping Loops
}

public struct AudioLoopInstance : IComponentData
{
    public int handle;     // AudioManager-Handle
    public Entity follow;  // optional
    public float3 offset;  // optional
    public float fadeOut;  // optional
}

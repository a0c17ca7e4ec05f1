/*
 * Queues one-shot sounds by recording creation of an entity carrying a SoundRequest in a command
 * buffer; the entity exists only after the buffer plays back.
 */
using Unity.Entities;
using Unity.Mathematics;

public static class SoundRequestAPI {
    public static void OneShot(ref EntityCommandBuffer ecb,
        SoundType type, float3 pos, float volume = 1f, float pitch = 1f)
    {
        var e = ecb.CreateEntity();
        ecb.AddComponent(e, new SoundRequest { type = type, position = pos, volume = volume, pitch = pitch });
    }

    /// <summary>
    /// The variant for parallel jobs; sortKey, commonly a chunk or entity index, keeps playback
    /// order deterministic.
    /// </summary>
    public static void OneShotParallel(EntityCommandBuffer.ParallelWriter ecb, int sortKey,
        SoundType type, float3 pos, float volume = 1f, float pitch = 1f)
    {
        var e = ecb.CreateEntity(sortKey);
        ecb.AddComponent(sortKey, e, new SoundRequest { type = type, position = pos, volume = volume, pitch = pitch });
    }
}

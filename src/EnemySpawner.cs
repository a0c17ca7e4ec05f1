using Unity.Entities;

public struct EnemySpawner : IComponentData
{
    public Entity Prefab;
    public int amount;
    public int spawned;      // how many have been spawned so far

    public int saturation;
    public float range;
    public float timing;
    /// <summary>
    /// A double keeps precision as elapsed time grows large, where a float would lose it.
    /// </summary>
    public double lastSpawnTime;

    public float maxRange;
}

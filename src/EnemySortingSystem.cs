/*
 * The system owns SortedEnemies as a persistent list: it is created in OnCreate and disposed in
 * OnDestroy. Each update pairs every Enemy entity with its distance, sorts the pairs with
 * DistanceComparer and copies out only the entities. The per-frame arrays are temporary and freed
 * before the update ends.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

/// <summary>
/// EnemySortingSystem
/// 
/// Hält SortedEnemies: alle Enemy-Entities, jedes Frame nach Entfernung zum BaseTargetPoint
/// (ohne BaseTargetPoint: zum Ursprung) sortiert, die nächsten zuerst. GameManager liest die Anzahl.
/// </summary>
public partial class EnemySortingSystem : SystemBase
{
    /// <summary>
    /// Cleared and refilled on every update, so the entity order holds only until the next one.
    /// </summary>
    public NativeList<Entity> SortedEnemies;

    private EntityQuery enemyQuery;
    private EntityQuery targetQuery;

    protected override void OnCreate()
    {
        SortedEnemies = new NativeList<Entity>(Allocator.Persistent);
        enemyQuery = GetEntityQuery(ComponentType.ReadOnly<Enemy>());
        targetQuery = GetEntityQuery(ComponentType.ReadOnly<BaseTargetPoint>());
    }

    protected override void OnDestroy()
    {
        if (SortedEnemies.IsCreated) SortedEnemies.Dispose();
    }

    protected override void OnUpdate()
    {
        // TryGetSingleton fails unless exactly one BaseTargetPoint exists, so two bases also fall
        // back to the origin.
        float3 origin = targetQuery.TryGetSingleton(out BaseTargetPoint target) ? target.Position : default(float3);

        var enemies = enemyQuery.ToEntityArray(Allocator.Temp);
        var byDistance = new NativeList<(Entity, float)>(enemies.Length, Allocator.Temp);
        for (int i = 0; i < enemies.Length; i++)
        {
            // An enemy without LocalTransform counts as standing at the origin. For example, with
            // the target at (3,0,4) its distance is 5.
            float3 position = EntityManager.HasComponent<LocalTransform>(enemies[i])
                ? EntityManager.GetComponentData<LocalTransform>(enemies[i]).Position
                : default(float3);
            byDistance.Add((enemies[i], math.distance(position, origin)));
        }
        byDistance.Sort(new DistanceComparer());

        SortedEnemies.Clear();
        for (int i = 0; i < byDistance.Length; i++) SortedEnemies.Add(byDistance[i].Item1);

        byDistance.Dispose();
        enemies.Dispose();
    }
}

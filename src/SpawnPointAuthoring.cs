/*
 * Bakes a spawn point into a transform-less entity that holds its world position, spawn radius,
 * lane and per-movement-type height offsets. It then adds a tag chosen by spawnType, so enemy,
 * unit and neutral spawn points can be queried apart.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[DisallowMultipleComponent]
public class SpawnPointAuthoring : MonoBehaviour
{
    [SerializeField] private SpawnType spawnType = SpawnType.Enemy;
    [SerializeField] private ushort laneId = 0;
    [SerializeField, Min(0f)] private float spawnRadius = 0f;

    [Header("Altitudes (Offsets relativ zu Position.y)")]
    [SerializeField, Tooltip("Zusätzliche Höhe für Hover-Einheiten relativ zum Punkt (z.B. 1.5)")]
    private float hoverHeightOffset = 1.5f;
    [SerializeField, Tooltip("Zusätzliche Höhe für Flying-Einheiten relativ zum Punkt (z.B. 8.0)")]
    private float flyingHeightOffset = 8f;

    private class Baker : Baker<SpawnPointAuthoring>
    {
        public override void Bake(SpawnPointAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.None);

            // The offsets are stored separately and not added to Position. For example, a point at
            // y = 2 keeps Position.y 2 with HoverOffsetY 1.5 and FlyingOffsetY 8.
            AddComponent(entity, new SpawnPoint
            {
                Position = authoring.transform.position,   // Start-Boden
                Radius = authoring.spawnRadius,
                LaneId = authoring.laneId,
                HoverOffsetY = authoring.hoverHeightOffset,
                FlyingOffsetY = authoring.flyingHeightOffset
            });

            // Each case adds exactly one tag. A SpawnType value outside these three cases adds no
            // tag and leaves only the SpawnPoint component.
            switch (authoring.spawnType)
            {
                case SpawnType.Enemy: AddComponent<EnemySpawnTag>(entity); break;
                case SpawnType.Unit: AddComponent<UnitSpawnTag>(entity); break;
                case SpawnType.Neutral: AddComponent<NeutralSpawnTag>(entity); break;
            }
        }
    }
}

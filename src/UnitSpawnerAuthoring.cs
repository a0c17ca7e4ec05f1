/*
 * Bakes a UnitSpawner on a transform-less entity holding the converted unit prefab, the spawner's
 * world pose, the spawn count and the spawn radius.
 */
using Unity.Entities;
using UnityEngine;

public class UnitSpawnerAuthoring : MonoBehaviour
{
    public GameObject unitPrefab;
    public int spawnCount = 10;
    public float radius = 5f;

    public class Baker : Baker<UnitSpawnerAuthoring> {

        public override void Bake(UnitSpawnerAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.None);
            // The spawner entity has no transform, so the position and rotation captured here at
            // bake time are the only record of where units spawn.
            AddComponent(entity, new UnitSpawner
            {
                prefab = GetEntity(authoring.unitPrefab, TransformUsageFlags.Dynamic),
                position = authoring.transform.position,
                rotation = authoring.transform.rotation,
                spawnCount = authoring.spawnCount,
                radius = authoring.radius
            });
        }
    }
}

/*
 * Bakes the Inspector spawner settings into an EnemySpawner component on a dynamic entity, and
 * turns the assigned prefab GameObject into an entity reference that runtime code can instantiate.
 */
using Unity.Entities;
using UnityEngine;

public class EnemySpawnerAuthoring : MonoBehaviour
{
    public GameObject Prefab;
    public int current;
    public int amount = 1000;

    public float range = 100f;
    public float timing = 0.25f;

    public int saturation = 100;

    public class Baker : Baker<EnemySpawnerAuthoring> {

        public override void Bake(EnemySpawnerAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            // Calling GetEntity on the prefab GameObject returns that prefab's baked entity, so
            // Prefab must be assigned in the Inspector.
            Entity prefabEntity = GetEntity(authoring.Prefab, TransformUsageFlags.Dynamic);
            AddComponent(entity, new EnemySpawner
            {
                Prefab = prefabEntity,
                amount = authoring.amount,
                range = authoring.range,
                timing = authoring.timing,
                saturation = authoring.saturation
            });
        }
    }
}

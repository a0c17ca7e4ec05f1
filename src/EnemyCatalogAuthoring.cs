/*
 * Bakes one entity tagged as the enemy catalog, with a buffer holding one entry for each
 * GameObject loaded under the Addressables label. The load is made synchronous with
 * WaitForCompletion, and the handle is released on both exit paths. Each entry copies the clamped
 * settings from the prefab's EnemyEntry and references that prefab as a dynamically transformed
 * entity.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.AddressableAssets;

[DisallowMultipleComponent]
public class EnemyCatalogAuthoring : MonoBehaviour
{
    [Tooltip("Addressables-Label (Dropdown). Alle Gegner-Prefabs mit diesem Label werden gesammelt.")]
    [SerializeField] private AssetLabelReference label;

    private class Baker : Baker<EnemyCatalogAuthoring>
    {
        public override void Bake(EnemyCatalogAuthoring authoring)
        {
            // The catalog entity only carries data, so it asks for no transform.
            var e = GetEntity(TransformUsageFlags.None);
            AddComponent<EnemyCatalogTag>(e);
            var buf = AddBuffer<EnemyTypeEntry>(e);

            // Alle Gegner-Prefabs des Labels: je Prefab ein Eintrag aus seinem EnemyEntry
            var handle = Addressables.LoadAssetsAsync<GameObject>(authoring.label);
            // Blocks until loading ends so the buffer is filled before Bake returns.
            var prefabs = handle.WaitForCompletion();
            // A null result leaves the buffer empty, but the handle is still released.
            if (prefabs == null) { Addressables.Release(handle); return; }
            foreach (var prefab in prefabs)
            {
                var entry = prefab.GetComponent<EnemyEntry>();
                buf.Add(new EnemyTypeEntry
                {
                    Prefab = GetEntity(prefab, TransformUsageFlags.Dynamic),
                    Weight = entry.Weight,
                    ThreatMin = entry.ThreatMin,
                    GroupMin = entry.GroupSize.x,
                    GroupMax = entry.GroupSize.y,
                    Cost = entry.Cost
                });
            }
            // The buffer keeps entity references and copied numbers, not the loaded assets, so the
            // handle can be released here.
            Addressables.Release(handle);
        }
    }
}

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
        public override void Bake(EnemyCatalogAuthoring a)
        {
            var e = GetEntity(TransformUsageFlags.None);
            AddComponent<EnemyCatalogTag>(e);
            var buf = AddBuffer<EnemyTypeEntry>(e);
        }
    }
}

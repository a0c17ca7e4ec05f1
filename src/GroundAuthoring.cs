/*
 * Bakes a transform-less entity tagged with Ground. The authoring component has no fields to copy.
 */
using Unity.Entities;
using UnityEngine;

public class GroundAuthoring : MonoBehaviour
{
    class Baker : Baker<GroundAuthoring>
    {
        public override void Bake(GroundAuthoring authoring)
        {
            var e = GetEntity(TransformUsageFlags.None);
            AddComponent<Ground>(e);
        }
    }
}

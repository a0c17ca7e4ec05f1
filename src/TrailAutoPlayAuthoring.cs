/*
 * Gives a dynamic-transform entity a TrailPlayRequest carrying the TrailType picked in the
 * Inspector, so every baked instance carries a request of that type from the start.
 */
using UnityEngine;
using Unity.Entities;

[DisallowMultipleComponent]
public class TrailAutoPlayAuthoring : MonoBehaviour
{
    [SerializeField]
    private TrailType type = TrailType.Rocket;

    public class Baker : Baker<TrailAutoPlayAuthoring>
    {
        public override void Bake(TrailAutoPlayAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent(entity, new TrailPlayRequest
            {
                type = authoring.type
            });
        }
    }
}

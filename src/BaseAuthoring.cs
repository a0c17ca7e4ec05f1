/*
 * At bake time, turns the GameObject into an entity with a Base component holding the inspector's
 * health and climb speed. It also adds a BaseTargetPoint at the object's world position.
 */
using Unity.Entities;
using UnityEngine;

[DisallowMultipleComponent]
public class BaseAuthoring : MonoBehaviour
{
    [SerializeField, Tooltip("Lebenspunkte der Basis")]
    private int health = 1000;

    [SerializeField, Tooltip("Klettergeschwindigkeit der Gegner an der Basis")]
    private float climbSpeed = 1f;

    private class Baker : Baker<BaseAuthoring>
    {
        public override void Bake(BaseAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.None);
            AddComponent(entity, new Base
            {
                health = authoring.health,
                climbSpeed = authoring.climbSpeed
            });
            // The position is read once during baking. EnemySortingSystem measures enemy distances
            // from this point.
            AddComponent(entity, new BaseTargetPoint { Position = authoring.transform.position });
        }
    }
}

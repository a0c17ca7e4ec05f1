/*
 * Bakes the GameObject into a dynamic-transform entity with an Enemy component left at its default
 * values, since the authoring class has no settings.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

public class EnemyAuthoring : MonoBehaviour
{
   
    public class Baker : Baker<EnemyAuthoring> {

        public override void Bake(EnemyAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new Enemy
            {
            });
        }
    }
}

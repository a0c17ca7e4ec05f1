/*
 * Bakes the GameObject into a dynamic-transform entity with a Unit component left at its default
 * values, since the authoring class has no settings.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using UnityEngine;

public class UnitAuthoring : MonoBehaviour
{
   
    public class Baker : Baker<UnitAuthoring> {

        public override void Bake(UnitAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new Unit
            {
            });
        }
    }
}

/*
 * Bakes an EntityBody component whose Parent field points at the entity baked from the serialized
 * parent GameObject. SetParent lets editor-side code assign that reference before baking runs.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class EntityBodyAuthoring : MonoBehaviour
{
    [SerializeField]private GameObject parent;

    public void SetParent(GameObject parent)
    {
        this.parent = parent;
    }
    public class Baker : Baker<EntityBodyAuthoring> {

        public override void Bake(EntityBodyAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            // Requires parent to be assigned, because reading transform from an unassigned field
            // throws during baking.
            Entity parent = GetEntity(authoring.parent.transform ,TransformUsageFlags.Dynamic);
            AddComponent(entity, new EntityBody
            {
                Parent = parent,
            });
        }
    }
}

/*
 * Bakes an EntityHead component that links this entity to the entity baked from the serialized
 * parent GameObject, which SetParent can assign.
 */
using Unity.Entities;
using UnityEngine;

public class EntityHeadAuthoring : MonoBehaviour
{
    [SerializeField]private GameObject parent;

    public void SetParent(GameObject parent)
    {
        this.parent = parent;
    }
    public class Baker : Baker<EntityHeadAuthoring> {

        public override void Bake(EntityHeadAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            // Requires parent to be assigned, because reading transform from an unassigned field
            // throws during baking.
            Entity parent = GetEntity(authoring.parent.transform ,TransformUsageFlags.Dynamic);
            AddComponent(entity, new EntityHead
            {
                Parent = parent,
            });
        }
    }
}

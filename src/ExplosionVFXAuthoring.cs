/*
 * Tags a transform-less entity with GlobalExplosionVFX. The VisualEffect field stays on the
 * GameObject and is not copied into the entity.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.VFX;

public class ExplosionVFXAuthoring : MonoBehaviour
{
    public VisualEffect visualEffect;
}

public class ExplosionVFXBaker : Baker<ExplosionVFXAuthoring>
{
    public override void Bake(ExplosionVFXAuthoring authoring)
    {
        var e = GetEntity(TransformUsageFlags.None);
        AddComponent<GlobalExplosionVFX>(e);
    }
}

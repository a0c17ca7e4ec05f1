/*
 * Bakes the weapon VFX mode and fire sound type picked in the Inspector into a single WeaponVFX
 * component on a dynamic-transform entity, so one component holds both choices for the weapon.
 */
using Unity.Entities;
using UnityEngine;

public class WeaponVFXAuthoring : MonoBehaviour
{
    [SerializeField]
    private WeaponVFXMode weaponVFXMode;
    [SerializeField] private SoundType weaponSFXType;

    public class Baker : Baker<WeaponVFXAuthoring>
    {
        public override void Bake(WeaponVFXAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new WeaponVFX
            {
                mode = authoring.weaponVFXMode,
                fireSfxType = authoring.weaponSFXType 
            });
        }
    }
}

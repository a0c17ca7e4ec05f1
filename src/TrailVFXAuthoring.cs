/*
 * Bakes a TrailVFXTemplate that maps one TrailType to a converted VFX prefab entity and a persist
 * time. The template sits on a transform-less entity so it can be looked up by trail type.
 */
using Unity.Entities;
using UnityEngine;

[DisallowMultipleComponent]
public class TrailVFXAuthoring : MonoBehaviour
{
    [Header("VFX Prefab (wird zu Entity konvertiert)")]
    [SerializeField] private GameObject vfxPrefab;

    /// <summary>
    /// Runs whenever the Inspector value changes, so a negative entry such as -0.5 becomes 0 before
    /// baking copies it.
    /// </summary>
    private void OnValidate()
    {
        persistSeconds = Mathf.Max(0f, persistSeconds);
    }

    [Header("Zuordnung")]
    [SerializeField]
    private TrailType type = TrailType.Rocket;

    [Header("Nachlaufzeit (Sekunden)")]
    [SerializeField]
    private float persistSeconds = 1.0f;

    public class Baker : Baker<TrailVFXAuthoring>
    {
        public override void Bake(TrailVFXAuthoring authoring)
        {
            // A missing prefab gives Entity.Null instead of throwing, so the template still bakes,
            // and anything that reads it has to handle a null prefab.
            var prefabEntity = (authoring.vfxPrefab != null)
                ? GetEntity(authoring.vfxPrefab, TransformUsageFlags.Dynamic)
                : Entity.Null;

            // Markerentity zur Typ->Prefab-Zuordnung
            var manifestEntity = GetEntity(TransformUsageFlags.None);

            AddComponent(manifestEntity, new TrailVFXTemplate
            {
                type = authoring.type,
                prefab = prefabEntity,
                persistSeconds = authoring.persistSeconds
            });
        }
    }
}

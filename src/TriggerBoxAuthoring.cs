/*
 * Bakes an oriented trigger box spanned by two reference transforms. The box is centred midway
 * between them, rotated like refA, and sized by their offset measured in refA's local frame. The
 * result is stored in a Box component on a transform-less entity. Each TriggerType flag set in the
 * Inspector then adds its own tag component, so a combined value gives the entity several tags.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[DisallowMultipleComponent]
public class TriggerBoxAuthoring : MonoBehaviour
{
    [Header("📍 Referenzpunkte (Pflicht)")]
    [Tooltip("Startpunkt / Anker. Dessen Rotation bestimmt die Ausrichtung der Box.")]
    [SerializeField] private Transform refA;

    [Tooltip("Endpunkt. Größe der Box ergibt sich aus (refB - refA) im lokalen Raum von refA.")]
    [SerializeField] private Transform refB;

    [Header("🏷️ Trigger-Typ (binäre Flags)")]
    [Tooltip("Welche Funktion diese Trigger-Box erfüllen soll. Mehrfachauswahl möglich.")]
    [SerializeField] private TriggerType type = TriggerType.None;

    private class Baker : Baker<TriggerBoxAuthoring>
    {
        public override void Bake(TriggerBoxAuthoring authoring)
        {
            // Without both references nothing is baked: no entity data, no Box and no tags.
            if (authoring.refA == null || authoring.refB == null) return;
            // Registering both transforms makes the baker run again when either one changes, which
            // keeps the baked geometry in step with the scene.
            DependsOn(authoring.refA);
            DependsOn(authoring.refB);

            // The box pose lives only in the Box component, computed from world positions at bake
            // time, because the entity has no transform.
            var entity = GetEntity(TransformUsageFlags.None);

            float3 posA = authoring.refA.position;
            float3 posB = authoring.refB.position;
            quaternion rotA = authoring.refA.rotation;
            quaternion invRotA = math.inverse(rotA);

            // Center in World
            float3 center = (posA + posB) * 0.5f;

            // Extents im lokalen Raum von refA
            float3 extentsLocal = math.rotate(invRotA, posB - posA);
            // Taking the absolute value lets refB sit on any side of refA. For example, an offset
            // of (4, -2, 6) in refA's frame gives half extents (2, 1, 3).
            float3 halfExtents = math.abs(extentsLocal) * 0.5f;

            // Eigene Up-Richtung
            float3 directionUp = authoring.refA.up;

            // The inverse rotation is stored next to the rotation, so code that reads the Box does
            // not have to invert it again.
            AddComponent(entity, new Box
            {
                position = center,
                rotation = rotA,
                inverseRotation = invRotA,
                halfExtents = halfExtents,
                direction = directionUp
            });

            // Trigger-Typ-Flags
            if (authoring.type.HasFlag(TriggerType.Ground))
                AddComponent<Ground>(entity);

            if (authoring.type.HasFlag(TriggerType.Climb))
                AddComponent<Climb>(entity);

            if (authoring.type.HasFlag(TriggerType.Obstacle))
                AddComponent<Obstacle>(entity);

            if (authoring.type.HasFlag(TriggerType.Cover))
                AddComponent<Cover>(entity);

            if (authoring.type.HasFlag(TriggerType.BaseDamageTrigger))
                AddComponent<BaseDamageTrigger>(entity);
        }
    }
}

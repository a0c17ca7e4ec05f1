/*
 * Bakes a trigger sphere centred on refA, with a radius equal to the distance to refB, into a
 * transform-less entity. It then adds one tag component for each TriggerType flag set, using the
 * same flag handling as the box authoring.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[DisallowMultipleComponent]
public class TriggerSphereAuthoring : MonoBehaviour
{
    [Header("📍 Referenzpunkte (Pflicht)")]
    [Tooltip("Mittelpunkt der Sphäre.")]
    [SerializeField] private Transform refA;

    [Tooltip("Radius-Geber: Radius = Distanz(refA, refB).")]
    [SerializeField] private Transform refB;

    [Header("🏷️ Trigger-Typ (binäre Flags)")]
    [Tooltip("Welche Funktion diese Trigger-Sphäre erfüllen soll. Mehrfachauswahl möglich.")]
    [SerializeField] private TriggerType type = TriggerType.None;

    private class Baker : Baker<TriggerSphereAuthoring>
    {
        public override void Bake(TriggerSphereAuthoring authoring)
        {
            // If either reference is missing, the baker returns before creating the Sphere or any
            // tags.
            if (authoring.refA == null || authoring.refB == null) return;
            // Registering both transforms makes the baker run again when either one moves, so the
            // centre and radius stay current.
            DependsOn(authoring.refA);
            DependsOn(authoring.refB);

            var entity = GetEntity(TransformUsageFlags.None);

            float3 center = authoring.refA.position;
            // Only the two positions count and their rotations are ignored. For example, refA at
            // (0,0,0) and refB at (3,4,0) give a radius of 5.
            float radius = math.distance(authoring.refA.position, authoring.refB.position);

            AddComponent(entity, new Sphere
            {
                position = center,
                radius = radius
            });

            // === Trigger-Typ-Flags ===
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

/*
 * Bakes the global gravity and ground-contact tuning into one PhysicsSettings component on a
 * transform-less entity, copying all five Inspector fields unchanged. Nothing here clamps or
 * checks the values, so zero or negative entries reach the component exactly as typed.
 */
using Unity.Entities;
using UnityEngine;

public class PhysicsSettingsAuthoring : MonoBehaviour
{
    [Header("⚙️ Gravitationseinstellungen")]
    [Tooltip("Beschleunigung durch Schwerkraft in m/s².\n" +
             "Standardwert 9.81 entspricht der Erdgravitation.")]
    [SerializeField] private float acceleration = 9.81f;

    [Tooltip("Maximale Fallgeschwindigkeit in m/s, um unendliche Beschleunigung zu vermeiden.\n" +
             "Wenn Einheiten sehr schnell fallen, wird ihre Geschwindigkeit auf diesen Wert begrenzt.")]
    [SerializeField] private float maxFallSpeed = 60f;

    [Header("🦶 Bodenerkennung")]
    [Tooltip("Maximaler Abstand (in Metern), in dem der Boden als 'berührt' gilt.\n" +
             "Größere Werte machen das Aufsetzen toleranter, aber ungenauer.")]
    [SerializeField] private float groundSnap = 0.05f;

    [Tooltip("Vertikaler Versatz vom Pivot-Punkt des Modells bis zu den Füßen.\n" +
             "Beispiel: Wenn der Pivot in der Mitte des Modells liegt und die Figur 1.8 m groß ist,\n" +
             "liegt der Fußversatz bei etwa 0.9.")]
    [SerializeField] private float footOffset = 0.9f;

    /// <summary>
    /// downBorder is copied as an absolute value with no link to this GameObject's position, so
    /// moving the authoring object does not shift it.
    /// </summary>
    [Tooltip("Tiefpunkt für markierung als tot")]
    [SerializeField] private float downBorder = -100f;

    private class Baker : Baker<PhysicsSettingsAuthoring>
    {
        public override void Bake(PhysicsSettingsAuthoring authoring)
        {
            // TransformUsageFlags.None keeps transform components off the settings entity, since
            // it only carries data.
            Entity entity = GetEntity(TransformUsageFlags.None);
            AddComponent(entity, new PhysicsSettings
            {
                acceleration = authoring.acceleration,
                maxFallSpeed = authoring.maxFallSpeed,
                groundSnap = authoring.groundSnap,
                footOffset = authoring.footOffset,
                downBorder = authoring.downBorder
            });
        }
    }
}

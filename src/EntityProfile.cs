/*
 * Inspector asset of tuning values for one entity type: behaviour flags, score and stats, weapon
 * settings, retargeting, air-movement and steering parameters, and spawn-catalog values (minimum
 * wave, random weight, group size, cost). It holds only public fields and no logic, so every range
 * or default here is enforced only by the Inspector or by whatever code reads the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewEntityProfile", menuName = "Entities/Entity Profile")]
public class EntityProfile : ScriptableObject
{
    [Header("Typ & Verhalten")]
    public EntityType type;
    public bool destroyOnAttack;     // z.B. Unit bei Impact zerstören
    public bool explodeOnDestroy;    // z.B. Drohne explodiert bei Zerstörung

    [Header("Stats")]
    public int score;                // Punkte bei Zerstörung
    public EntityStats stats;
    public Resistance resistance;
    public float rotationSpeed = 180f;

    [Header("Waffe")]
    public WeaponStruct weapon = new WeaponStruct { threshold = 0.998f };

    [Header("Tracking")]
    public float retargetCooldown = 5f;
    public float forceRetargetChance = 0.10f;

    [Header("Air Movement")]
    public AirType airType = AirType.None;

    [Tooltip("Bodenreferenz in Welt-Y (wird z. B. von deinem Ground-System aktualisiert).")]
    public float groundY = 0f;

    [Tooltip("Zielhöhe über groundY (Above Ground Level).")]
    public float agl = 10f;

    [Tooltip("Maximale AGL (Clamp).")]
    public float maxAGL = 25f;

    /// <summary>
    /// Range attributes in this asset only limit the Inspector sliders; values assigned from code
    /// are not clamped.
    /// </summary>
    [Tooltip("0..1 – Dämpfung der Höhenregelung (höher = träger).")]
    [Range(0f, 1f)]
    public float altitudeDamping = 0.5f;

    [Header("Steuerung / Rotation")]
    [Tooltip("0..1 – wie schnell die Rotation der Zielrichtung folgt.")]
    [Range(0f, 1f)]
    public float turnResponsiveness = 0.8f;

    [Tooltip("0..1 – Banking (Roll) für Flying-Einheiten. Für Hover ignoriert.")]
    [Range(0f, 1f)]
    public float bankAmount = 0.35f;

    [Header("Direct Attack Override (Kamikaze)")]
    [Tooltip("Wenn true, ignoriert Hover die AGL-Regelung und fliegt direkt auf das Ziel.")]
    public bool directAttack = false;

    [Tooltip("Distanz-Schwellwert zum Umschalten (<= 0: immer direkt).")]
    public float directAttackDistance = 0f;

    public float altitudeBias = 0.2f;

    public bool holdTargetMinHeight = false;
    public float holdTargetDistance = 20f;

    [Header("Spawn / Wave (Enemy Katalog)")]
    public int threatMin = 0;      // minimale Wave
    public int weight = 1;         // Zufallsgewicht
    public Vector2Int groupSize = new(1, 1);// Min..Max pro Gruppe
    public int cost = 1;           // Budget-Kosten
}

/*
 * Holds one prefab's spawn settings, set in the inspector; the public getters clamp them before
 * the catalog baker copies them.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class EnemyEntry : MonoBehaviour
{
    [SerializeField, Tooltip("Relative Spawn-Gewichtung (höher = häufiger)")]
    private int weight = 10;

    [SerializeField, Tooltip("Ab diesem ThreatLevel darf der Typ erscheinen")]
    private int threatMin = 0;

    [SerializeField, Tooltip("Gruppengröße (min/max)")]
    private Vector2Int groupSize = new Vector2Int(1, 3);

    [SerializeField, Tooltip("Budget-Kosten pro Einheit (>=1)")]
    private int cost = 1;

    public int Weight      => Mathf.Max(1, weight);
    public int ThreatMin   => threatMin;
    /// <summary>
    /// X is raised to at least 1, and Y to at least the raw X, so (3, 2) becomes (3, 3).
    /// </summary>
    public Vector2Int GroupSize => new Vector2Int(Mathf.Max(1, groupSize.x), Mathf.Max(groupSize.x, groupSize.y));
    public int Cost        => Mathf.Max(1, cost);
}

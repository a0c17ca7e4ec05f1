/*
 * Serializable loot rule for one ResourceType: a drop-chance curve and score factor, then base
 * amount, person and score curves, and a score cost per unit.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct ScavengeLootDefinition
{
    public ResourceType resource;

    [Header("Dropchance (über Score)")]
    public AnimationCurve dropChanceCurve;
    public float dropChanceScoreFactor;

    [Header("Beute bei Drop")]
    public int baseAmount;
    public AnimationCurve personCurve;
    public AnimationCurve scoreCurve;

    public int scoreCostPerUnit;

}

/*
 * A serializable bundle of character transforms set in the inspector. The four hand transforms are
 * exposed as properties. The fourteen equipment anchors are reached only through GetAnchor, which
 * maps each listed slot to its own field. An unassigned field returns null, just like a slot with
 * no case, so callers have to check the result for null before attaching anything.
 */
using System;
using UnityEngine;

/// <summary>
/// Anchor-Transforms am Charakter: Hände (IK/Rig), Hand-Slots (Item in der Hand)
/// und je Equipment-Slot der Ort, an dem das ausgerüstete Item hängt (Holster, Kopf, Rücken ...).
/// Wird von EquipmentAnchorRegister beim PlayerInventory registriert.
/// </summary>
[Serializable]
public class EquipmentAnchorSet
{
    /// <summary>
    /// The two pairs differ: handR and handL carry the rig, while handSlotR and handSlotL are where
    /// a held item is placed.
    /// </summary>
    [Header("Hände")]
    [Tooltip("Hand-Bone/IK rechts (trägt Rig und Constraints).")]
    [SerializeField] private Transform handR;
    [Tooltip("Hand-Bone/IK links (trägt Rig und Constraints).")]
    [SerializeField] private Transform handL;
    [Tooltip("Ort des Items in der rechten Hand.")]
    [SerializeField] private Transform handSlotR;
    [Tooltip("Ort des Items in der linken Hand.")]
    [SerializeField] private Transform handSlotL;

    [Header("Head & Protection")]
    [SerializeField] private Transform helmet;
    [SerializeField] private Transform gogglesMask;
    [SerializeField] private Transform suit;
    [SerializeField] private Transform vest;
    [SerializeField] private Transform gloves;
    [SerializeField] private Transform pants;
    [SerializeField] private Transform shoes;

    [Header("Gear with Container")]
    [SerializeField] private Transform belt;
    [SerializeField] private Transform backpack;
    [SerializeField] private Transform sidePouch;

    /// <summary>
    /// One holster anchor per weapon slot: two primary and two secondary.
    /// </summary>
    [Header("Weapons (Holster)")]
    [SerializeField] private Transform primaryA;
    [SerializeField] private Transform primaryB;
    [SerializeField] private Transform secondaryA;
    [SerializeField] private Transform secondaryB;

    public Transform HandR => handR;
    public Transform HandL => handL;
    public Transform HandSlotR => handSlotR;
    public Transform HandSlotL => handSlotL;

    /// <summary>Anchor eines Equipment-Slots; null, wenn keiner gesetzt ist (Head = "kein Slot").</summary>
    public Transform GetAnchor(EquipmentSlot slot)
    {
        // Exactly fourteen slots have a case. Any other value, such as Head, falls through to
        // default and returns null, just as an unassigned field does.
        switch (slot)
        {
        case EquipmentSlot.Helmet: return helmet;
        case EquipmentSlot.GogglesMask: return gogglesMask;
        case EquipmentSlot.Suit: return suit;
        case EquipmentSlot.Vest: return vest;
        case EquipmentSlot.Gloves: return gloves;
        case EquipmentSlot.Pants: return pants;
        case EquipmentSlot.Shoes: return shoes;
        case EquipmentSlot.Belt: return belt;
        case EquipmentSlot.Backpack: return backpack;
        case EquipmentSlot.SidePouch: return sidePouch;
        case EquipmentSlot.PrimaryA: return primaryA;
        case EquipmentSlot.PrimaryB: return primaryB;
        case EquipmentSlot.SecondaryA: return secondaryA;
        case EquipmentSlot.SecondaryB: return secondaryB;
        default: return null;
        }
    }
}

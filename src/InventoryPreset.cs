/*
 * Starting loadout asset for a new game: single Item slots for wearables, container gear and four
 * weapons, four pouch slots of item plus stack, and start-item lists for belt, backpack and side
 * pouch. It only stores these values and exposes them through read-only properties; the two entry
 * classes below clamp each stack to at least 1 when it is read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startausrüstung für ein neues Spiel: Equipment, Waffen, Pouch und Start-Items der Container.
/// </summary>
[CreateAssetMenu(menuName = "Inventory/Inventory Preset", fileName = "NewGamePreset")]
public class InventoryPreset : ScriptableObject
{
    [Header("Info")]
    [SerializeField] private string presetName = "New Game";

    [Header("Equipment (Wearables)")]
    [SerializeField] private Item head;
    [SerializeField] private Item helmet;
    [SerializeField] private Item gogglesMask;
    [SerializeField] private Item vest;
    [SerializeField] private Item suit;
    [SerializeField] private Item gloves;
    [SerializeField] private Item pants;
    [SerializeField] private Item shoes;

    [Header("Gear with Container")]
    [SerializeField] private Item belt;
    [SerializeField] private Item backpack;
    [SerializeField] private Item sidePouch;

    [Header("Weapons")]
    [SerializeField] private Item primaryA;
    [SerializeField] private Item primaryB;
    [SerializeField] private Item secondaryA;
    [SerializeField] private Item secondaryB;

    [Header("Player Pouch (4× 1×1, quickUse)")]
    [SerializeField] private PouchEntry pouchP1;
    [SerializeField] private PouchEntry pouchP2;
    [SerializeField] private PouchEntry pouchP3;
    [SerializeField] private PouchEntry pouchP4;

    [Header("Start Items: Belt")]
    [SerializeField] private List<ContainerItemEntry> beltItems = new List<ContainerItemEntry>();

    [Header("Start Items: Backpack")]
    [SerializeField] private List<ContainerItemEntry> backpackItems = new List<ContainerItemEntry>();

    [Header("Start Items: SidePouch")]
    [SerializeField] private List<ContainerItemEntry> sidePouchItems = new List<ContainerItemEntry>();

    public string PresetName  => presetName;

    public Item Head          => head;
    public Item Helmet        => helmet;
    public Item GogglesMask   => gogglesMask;
    public Item Vest          => vest;
    public Item Suit          => suit;
    public Item Gloves        => gloves;
    public Item Pants         => pants;
    public Item Shoes         => shoes;

    public Item Belt          => belt;
    public Item Backpack      => backpack;
    public Item SidePouch     => sidePouch;

    public Item PrimaryA      => primaryA;
    public Item PrimaryB      => primaryB;
    public Item SecondaryA    => secondaryA;
    public Item SecondaryB    => secondaryB;

    public PouchEntry PouchP1 => pouchP1;
    public PouchEntry PouchP2 => pouchP2;
    public PouchEntry PouchP3 => pouchP3;
    public PouchEntry PouchP4 => pouchP4;

    /// <summary>
    /// The serialized lists themselves are exposed as IReadOnlyList, so no copy is made and
    /// Inspector edits are visible through these properties.
    /// </summary>
    public IReadOnlyList<ContainerItemEntry> BeltItems      => beltItems;
    public IReadOnlyList<ContainerItemEntry> BackpackItems  => backpackItems;
    public IReadOnlyList<ContainerItemEntry> SidePouchItems => sidePouchItems;
}

/// <summary>
/// Ein Pouch-Slot mit Item und Stackgröße (mindestens 1).
/// </summary>
[System.Serializable]
public class PouchEntry
{
    [SerializeField] private Item itemPrefab;
    [SerializeField] private int  stack = 1;

    public Item ItemPrefab => itemPrefab;
    /// <summary>
    /// The stored stack is clamped only when read: 0 or -5 in the Inspector yields 1, while 12
    /// stays 12.
    /// </summary>
    public int  Stack      => Mathf.Max(1, stack);
}

/// <summary>
/// Start-Item für einen Container: automatisch platziert oder an fester Position in einer Section.
/// </summary>
[System.Serializable]
public class ContainerItemEntry
{
    [SerializeField] private Item       itemPrefab;
    [SerializeField] private int        stack = 1;
    [SerializeField] private bool       autoPlace = true;
    /// <summary>
    /// The default section id matches the default id "Main" of ContainerSectionDefinition.
    /// </summary>
    [SerializeField] private string     sectionId = "Main";
    [SerializeField] private Vector2Int pos = new Vector2Int(0, 0);
    [SerializeField] private bool       rotated = false;

    public Item       ItemPrefab => itemPrefab;
    /// <summary>
    /// Same read-time clamp as PouchEntry: a stored stack of 0 comes back as 1.
    /// </summary>
    public int        Stack      => Mathf.Max(1, stack);
    public bool       AutoPlace  => autoPlace;
    public string     SectionId  => sectionId;
    /// <summary>
    /// Pos and Rotated are returned unchecked; nothing here validates them against a section's grid
    /// size.
    /// </summary>
    public Vector2Int Pos        => pos;
    public bool       Rotated    => rotated;
}

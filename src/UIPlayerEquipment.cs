/*
 * Renders the player's equipped items into named slot elements of a UIDocument and connects each
 * slot to drag-and-drop. On enable it subscribes to the inventory change event, builds a map from
 * EquipmentSlot to each slot's container and item label, and draws every slot. Every inventory
 * change redraws all slots. Each draw removes the previous item tile, sets the label and the
 * empty-state class, and adds a new tile with an icon and stack count that is registered as a drag
 * source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class UIPlayerEquipment : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private UIDocument uiDocument;
    [SerializeField] private PlayerInventory playerInventory;
    [SerializeField] private UIPlayerInventoryDragDrop dragDrop;

    [Header("Root element that contains ALL equipment slots")]
    [SerializeField] private string equipmentRootName = "Equipment";

    [Header("Slot Names (root of each slot: contains Title, Container, Item)")]
    [SerializeField] private string
        helmet = "Helmet",
        goggles = "GogglesMask",
        vest = "Vest",
        suit = "Suit",
        gloves = "Gloves",
        pants = "Pants",
        shoes = "Shoes";

    [Header("Gear With Container")]
    [SerializeField] private string
        belt = "Belt",
        backpack = "Backpack",
        sidePouch = "SidePouch";

    [Header("Weapon Slots")]
    [SerializeField] private string
        primaryA = "PrimaryA",
        primaryB = "PrimaryB",
        secondaryA = "SecondaryA",
        secondaryB = "SecondaryB";

    /// <summary>
    /// Rebuilt on each enable; slots whose element is not found are left out, so RenderAll skips
    /// them.
    /// </summary>
    private Dictionary<EquipmentSlot, SlotUI> slots;

    private void Awake()
    {
        if (!uiDocument)   uiDocument = GetComponent<UIDocument>();
        // Scene searches run only when nothing is assigned; with no inventory, RenderAll does
        // nothing.
        if (!playerInventory) playerInventory = FindFirstObjectByType<PlayerInventory>();
        if (!dragDrop)
            dragDrop = FindFirstObjectByType<UIPlayerInventoryDragDrop>();
    }

    private void OnEnable()
    {
        if (playerInventory != null)
            playerInventory.OnInventoryChanged += OnInventoryChanged;

        // Subscribes before the first render, so the UI shows the current equipment at once and
        // then follows later changes.
        BuildSlotCache();
        RenderAll();
    }

    private void OnDisable()
    {
        if (playerInventory != null)
            playerInventory.OnInventoryChanged -= OnInventoryChanged;
    }

    private void OnInventoryChanged()
    {
        RenderAll();
    }

    // ===============================================
    // SLOT REGISTRY
    // ===============================================
    private void BuildSlotCache()
    {
        slots = new Dictionary<EquipmentSlot, SlotUI>();
        var rootDoc = uiDocument.rootVisualElement;

        var equipmentRoot = rootDoc.Q<VisualElement>(equipmentRootName);
        // Without the equipment root the map stays empty, and no slot is rendered or registered
        // for drag-and-drop.
        if (equipmentRoot == null)
        {
            Debug.LogError("Equipment root not found: " + equipmentRootName);
            return;
        }

        // Normale Slots
        AddSlot(EquipmentSlot.Helmet,      equipmentRoot.Q<VisualElement>(helmet));
        AddSlot(EquipmentSlot.GogglesMask, equipmentRoot.Q<VisualElement>(goggles));
        AddSlot(EquipmentSlot.Vest,        equipmentRoot.Q<VisualElement>(vest));
        AddSlot(EquipmentSlot.Suit,        equipmentRoot.Q<VisualElement>(suit));
        AddSlot(EquipmentSlot.Gloves,      equipmentRoot.Q<VisualElement>(gloves));
        AddSlot(EquipmentSlot.Pants,       equipmentRoot.Q<VisualElement>(pants));
        AddSlot(EquipmentSlot.Shoes,       equipmentRoot.Q<VisualElement>(shoes));

        AddSlot(EquipmentSlot.Belt,       equipmentRoot.Q<VisualElement>(belt));
        AddSlot(EquipmentSlot.Backpack,   equipmentRoot.Q<VisualElement>(backpack));
        AddSlot(EquipmentSlot.SidePouch,  equipmentRoot.Q<VisualElement>(sidePouch));

        AddSlot(EquipmentSlot.PrimaryA,   equipmentRoot.Q<VisualElement>(primaryA));
        AddSlot(EquipmentSlot.PrimaryB,   equipmentRoot.Q<VisualElement>(primaryB));
        AddSlot(EquipmentSlot.SecondaryA, equipmentRoot.Q<VisualElement>(secondaryA));
        AddSlot(EquipmentSlot.SecondaryB, equipmentRoot.Q<VisualElement>(secondaryB));
    }

    private void AddSlot(EquipmentSlot slot, VisualElement slotRoot)
    {
        if (slotRoot == null) return;

        // Item tiles go into the child named Container, or into the slot root itself when there is
        // none; the label named Item is optional.
        var container = slotRoot.Q<VisualElement>("Container") ?? slotRoot;
        var itemLabel = slotRoot.Q<Label>("Item");

        var ui = new SlotUI
        {
            root = slotRoot,
            container = container,
            itemLabel = itemLabel
        };

        slots[slot] = ui;

        // Drag & Drop-Zielregion beim DragDrop registrieren
        if (dragDrop != null && container != null)
        {
            // The container, not the slot root, is registered as the drop target, so it is the
            // area that accepts drops for this slot.
            dragDrop.RegisterEquipmentSlot(container, slot);
        }
    }

    // ---------------------------------------------
    // ALL SLOTS RENDERING
    // ---------------------------------------------
    public void RenderAll()
    {
        if (slots == null || playerInventory == null) return;

        foreach (var kvp in slots)
        {
            RenderSlot(kvp.Key, kvp.Value);
        }
    }

    // ---------------------------------------------
    // RENDER SINGLE SLOT
    // ---------------------------------------------
    private void RenderSlot(EquipmentSlot slot, SlotUI ui)
    {
        if (ui == null || ui.container == null) return;

        var container = ui.container;

        // 1) Clear
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            // Iterates backwards so that RemoveAt does not shift indices still to be visited. Only
            // tiles from earlier renders carry equipment-item, so the container's other children
            // remain.
            var child = container[i];
            if (child.ClassListContains("equipment-item"))
                container.RemoveAt(i);
        }

        // 2) Get item
        var item = playerInventory.Get(slot);

        // 3) Title display
        if (ui.itemLabel != null)
        {
            // Shows DisplayName, or the object name when DisplayName is empty, and clears the text
            // for an empty slot.
            ui.itemLabel.text = (item == null)
                ? ""
                : (string.IsNullOrEmpty(item.DisplayName) ? item.name : item.DisplayName);
        }

        // 4) Visual icon / item block
        if (item == null)
        {
            // The empty class is added or removed on every render, so it always matches the
            // current item.
            container.AddToClassList("equipment-slot-empty");
            return;
        }

        container.RemoveFromClassList("equipment-slot-empty");

        var tile = new VisualElement();
        tile.AddToClassList("equipment-item");

        if (TryGetItemIconTexture(item, out var tex))
        {
            tile.style.backgroundImage = new StyleBackground(tex);
            tile.AddToClassList("equipment-hasicon");
        }

        // A count label appears only for stacks above one; a stackable item with StackSize 1 shows
        // no number.
        if (item.IsStackable && item.StackSize > 1)
        {
            var countLabel = new Label(item.StackSize.ToString());
            countLabel.AddToClassList("equipment-stack");
            tile.Add(countLabel);
        }

        container.Add(tile);

        // Drag&Drop am Item-Tile registrieren (startet Drag aus dem Equipment)
        if (dragDrop != null)
        {
            // Each render creates a new tile, so the drag source is registered again every time.
            dragDrop.RegisterEquipmentTile(tile, item, slot);
        }
    }

    private bool TryGetItemIconTexture(Item item, out Texture2D tex)
    {
        tex = null;
        if (item == null) return false;
        // Icon takes precedence over IconIso; with neither, the tile has no background and no
        // equipment-hasicon class.
        if (item.Icon != null) { tex = item.Icon; return true; }
        if (item.IconIso != null) { tex = item.IconIso; return true; }
        return false;
    }

    // =====================================================
    private class SlotUI
    {
        public VisualElement root;
        public VisualElement container;
        public Label itemLabel;
    }
}

/*
 * Builds and maintains a UI Toolkit view of the player's inventory: one foldout per container, in
 * the configured order, each holding one grid box per container section with item tiles positioned
 * absolutely on it. OnEnable finds or creates the scroll view, renders everything, then subscribes
 * to the inventory's change events, and OnDisable removes the same handlers. A whole-inventory
 * change rebuilds every foldout, while slot events either rebuild one foldout or only redraw the
 * tiles inside its existing grid boxes. Grid boxes and tiles are registered with the drag-and-drop
 * component as they are created, and the rotate input is forwarded to it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class UIPlayerInventory : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private UIDocument uiDocument;
    /// <summary>
    /// Must be assigned before any container with sections is rendered, because grid boxes and
    /// tiles are registered with it without a check.
    /// </summary>
    [SerializeField] private UIPlayerInventoryDragDrop dragDrop;
    [SerializeField] private PlayerInventory playerInventory;

    [Header("UXML Query Names")]
    [SerializeField] private string containerRootName = "Container";
    [SerializeField] private string scrollViewName = "ContainerList";

    [Header("Order & Labels")]
    [SerializeField] private bool startExpanded = true;
    /// <summary>
    /// Entries are trimmed and lower-cased only when resolving the container, and unknown entries
    /// resolve to no container and are skipped.
    /// </summary>
    [SerializeField] private string[] order = { "pouch", "vest", "belt", "backpack", "sidepouch" };
    [SerializeField] private string pouchLabel = "Pouch";
    [SerializeField] private string vestLabel = "Vest";
    [SerializeField] private string beltLabel = "Belt";
    [SerializeField] private string backpackLabel = "Backpack";
    [SerializeField] private string sidePouchLabel = "Side Pouch";

    [Header("Grid Metrics")]
    [SerializeField, Min(8)] private int cellSizePx = 40;
    /// <summary>
    /// Each tile loses twice this value from its size. With 40px cells and a 1px inset, a
    /// 2-cell-wide item is 78px wide and starts 1px past its cell edge.
    /// </summary>
    [SerializeField, Min(0)] private int itemInsetPx = 1;

    /// <summary>
    /// Added to both the width and height of every grid box on top of the exact cell total.
    /// </summary>
    [SerializeField, Min(0)] private int boxCorrector = 0;

    public int ItemInsetPx
    {
        get => itemInsetPx;
    }
    
    /// <summary>
    /// Keyed by the raw entries of order, and holds the foldout currently in the list for each
    /// shown container. Partial refreshes use it to find the element to update or replace.
    /// </summary>
    private readonly Dictionary<string, Foldout> foldouts = new();
    private ScrollView list;

    private void Awake()
    {
        if (!uiDocument) uiDocument = GetComponent<UIDocument>();
    }

    private void OnEnable()
    {
        // Returning here leaves list null and subscribes nothing. RenderAll then does nothing, and
        // refreshes find no foldouts.
        if (uiDocument == null || playerInventory == null)
        {
            Debug.LogError("[UIPlayerInventory] Referenzen fehlen.");
            return;
        }

        var root = uiDocument.rootVisualElement;

        var container = root.Q<VisualElement>(containerRootName);
        if (container == null)
        {
            Debug.LogError($"[UIPlayerInventory] UXML enthält kein VisualElement mit name=\"{containerRootName}\".");
            return;
        }

        // A scroll view from the UXML is reused if present. Otherwise one is created and appended
        // to the container.
        list = container.Q<ScrollView>(scrollViewName);
        if (list == null)
        {
            list = new ScrollView(ScrollViewMode.Vertical) { name = scrollViewName };
            list.AddToClassList("inventory-container-list");
            container.Add(list);
        }

        // Initial bauen
        RenderAll();

        // Events abonnieren
        playerInventory.OnInventoryChanged += OnInventoryChanged;
        // Subscribing after the first render means handlers never run against an empty list.
        // Removing these handlers in OnDisable also has no effect if they were never added.
        playerInventory.OnContainerReplaced += OnContainerReplaced;
        playerInventory.OnContainerContentsChanged += OnContainerContentsChanged;
        playerInventory.OnPouchChanged += OnPouchChanged;
    }

    private void OnDisable()
    {
        if (playerInventory != null)
        {
            playerInventory.OnInventoryChanged -= OnInventoryChanged;
            playerInventory.OnContainerReplaced -= OnContainerReplaced;
            playerInventory.OnContainerContentsChanged -= OnContainerContentsChanged;
            playerInventory.OnPouchChanged -= OnPouchChanged;
        }
    }
    
    // Präsentation-Metriken
    public int CellSizePx => cellSizePx;

    public void SetCellSize(int newPx, bool rebuild = true)
    {
        cellSizePx = Mathf.Max(8, newPx);
        // Passing rebuild false only stores the size, and existing grid boxes keep their old pixel
        // dimensions until the next full render.
        if (rebuild) RenderAll();
    }

    public void RefreshAll() => RenderAll();

    // ===================== EVENTS =====================
    private void OnInventoryChanged() => RenderAll();
    /// <summary>
    /// Replacing a container can change its section count and layout, so its foldout is rebuilt.
    /// Content changes only redraw tiles.
    /// </summary>
    private void OnContainerReplaced(EquipmentSlot slot) => RefreshFoldout(slot, rebuild: true);
    private void OnContainerContentsChanged(EquipmentSlot slot) => RefreshFoldout(slot, rebuild: false);
    /// <summary>
    /// The pouch has no EquipmentSlot mapping in KeyFromSlot, so its event refreshes by key
    /// directly.
    /// </summary>
    private void OnPouchChanged() => RefreshFoldout("pouch", rebuild: false);

    // ===================== RENDER =====================
    private void RenderAll()
    {
        if (list == null) return;
        list.Clear();
        foldouts.Clear();

        foreach (var key in order)
        {
            // The pouch is shown even without a container, with an "(Empty)" label. Any other key
            // whose container is null gets no foldout.
            var gc = ResolveContainerByKey(key, out var title);

            // leere oder nicht vorhandene Slots weglassen:
            if (gc == null && key != "pouch") continue;

            var foldout = BuildFoldoutForKey(key, title, gc);
            list.Add(foldout);
            foldouts[key] = foldout;
        }
    }

    private Foldout BuildFoldoutForKey(string key, string title, GridContainer gc)
    {
        // Every rebuild resets the expanded state to startExpanded, so a user-collapsed foldout
        // reopens after a replace or a full render.
        var foldout = new Foldout
        {
            text = title,
            value = startExpanded,
            name = "Foldout_" + key
        };
        foldout.AddToClassList("inventory-container-foldout");

        if (gc != null)
            RenderGridContainer(foldout, gc);
        else
            foldout.Add(new Label("(Empty)"));

        return foldout;
    }
    
    private void RenderGridContainer(VisualElement parent, GridContainer gc)
    {
        // A container without sections gets only an "(Empty)" label and registers nothing with
        // drag and drop.
        if (gc.Sections == null || gc.Sections.Count == 0)
        {
            parent.Add(new Label("(Empty)"));
            return;
        }

        for (int si = 0; si < gc.Sections.Count; si++)
        {
            var sec = gc.Sections[si];

            // Section-Grid-Größe (Zellanzahl)
            int cols = Mathf.Max(0, sec.Size.x);
            int rows = Mathf.Max(0, sec.Size.y);

            // Keine harten Wrapper-Mindestmaße – wir BAUEN in exakter Zellgröße.
            int gridWpx = cols * cellSizePx;
            // A 4x3 section at 40px gives a 160x120 box before boxCorrector. Negative sizes are
            // clamped to zero.
            int gridHpx = rows * cellSizePx;

            // The section index in the name keeps names distinct even if two sections share an Id.
            var gridWrap = new VisualElement
            {
                name = $"Grid_{sec.Id}_{si}"
            };
            gridWrap.AddToClassList("inventory-gridbox");
            // RefreshFoldout finds grid boxes again through this class, and they come back in
            // creation order, which matches the Sections indices.
            gridWrap.AddToClassList("inventory-grid");
            if (sec.QuickUse) gridWrap.AddToClassList("quick-container");

            gridWrap.style.width  = gridWpx + boxCorrector;
            gridWrap.style.height = gridHpx + boxCorrector;

            var canvas = new InventoryGridCanvas(cols, rows, cellSizePx);
            gridWrap.Add(canvas);
            
            // Section für Drag & Drop registrieren
            dragDrop.RegisterSectionView(gridWrap, gc, sec.Id);

            RenderSectionItemsInto(gridWrap, sec);

            parent.Add(gridWrap);
        }
    }

    private void RenderSectionItemsInto(VisualElement gridWrap, GridContainer.Section section)
    {
        // Tiles dieser Section entfernen
        for (int i = gridWrap.childCount - 1; i >= 0; i--)
        {
            // Walking children from last to first keeps RemoveAt from shifting unvisited elements.
            // Only tiles are removed, so the canvas child stays.
            var child = gridWrap[i];
            if (child.ClassListContains("inventory-item")) gridWrap.RemoveAt(i);
        }

        if (section.items == null) return;

        for (int i = 0; i < section.items.Count; i++)
        {
            var item = section.items[i];
            if (item == null) continue;

            // ---- Footprint (kommt vom Datenobjekt) ----
            int wCells = Mathf.Max(1, item.Width);
            int hCells = Mathf.Max(1, item.Height);
            // The footprint comes from Width/Height, each clamped to at least 1 cell. A 2x1 item
            // at 40px with a 1px inset gives a 78x38 tile.
            float w = (wCells * cellSizePx) - (2f * itemInsetPx);
            float h = (hCells * cellSizePx) - (2f * itemInsetPx);

            // ---- Artwork-Größe ----
            int wAuth = Mathf.Max(1, item.W);
            int hAuth = Mathf.Max(1, item.H);
            // The art size comes from W/H and is only used to shift rotated tiles; the tile itself
            // keeps the footprint size.
            float artW = (wAuth * cellSizePx) - (2f * itemInsetPx);
            float artH = (hAuth * cellSizePx) - (2f * itemInsetPx);

            // A GridPos of (2,1) at 40px with a 1px inset puts the tile at (81, 41) inside the
            // grid box.
            float posX = (item.GridPos.x * cellSizePx) + itemInsetPx;
            float posY = (item.GridPos.y * cellSizePx) + itemInsetPx;

            // A rotated item is shifted by half the art-minus-footprint difference. With 1x3 art
            // (38x118) and a 3x1 footprint (118x38), the offsets are -40 in x and +40 in y.
            float artOffsetX = item.Rotated ? (artW - w) * 0.5f : 0f;
            float artOffsetY = item.Rotated ? (artH - h) * 0.5f : 0f;

            // Tile-Element:
            // - Größe = Footprint (stabil)
            var tile = new VisualElement
            {
                name = item.name
            };
            tile.AddToClassList("inventory-item");

            // Position & Größe am Tile
            tile.style.position = Position.Absolute;
            tile.style.left = posX + artOffsetX;
            tile.style.top = posY + artOffsetY;
            tile.style.width = w; // Footprint
            tile.style.height = h; // Footprint

            // Icon/Fallback
            if (TryGetItemIconTexture(item, out var tex))
            {
                tile.style.backgroundImage = new StyleBackground(tex);
                tile.AddToClassList("inventory-item-hasicon");
            }
            else
            {
                // Without an icon, the tile shows a label with the display name, falling back to
                // the object name.
                var title = new Label(string.IsNullOrEmpty(item.DisplayName) ? item.name : item.DisplayName);
                title.AddToClassList("inventory-item-title");
                tile.Add(title);
            }

            // Klassen & Stacksize
            if (item.Rotated) tile.AddToClassList("inventory-item-rotated");

            // The count is only drawn for stackable items holding more than one unit.
            if (item.IsStackable && item.StackSize > 1)
            {
                var stackLabel = new Label(item.StackSize.ToString());
                stackLabel.AddToClassList("inventory-item-stack");
                if (item.Rotated) stackLabel.AddToClassList("inventory-item-stack-rotated");
                tile.Add(stackLabel);
            }

            tile.tooltip = string.IsNullOrEmpty(item.DisplayName) ? item.name : item.DisplayName;

            // Klick-Handler:
            tile.RegisterCallback<ClickEvent>(_ => OnItemClicked(item));

            // Drag & Drop klassisch einsetzen:
            dragDrop.RegisterTile(tile, item, section.Id);

            gridWrap.Add(tile);
        }
    }

    // ===================== PARTIELLES UPDATE =====================
    private void RefreshFoldout(EquipmentSlot slot, bool rebuild)
    {
        // Slots that KeyFromSlot does not map are ignored.
        var key = KeyFromSlot(slot);
        if (string.IsNullOrEmpty(key)) return;
        RefreshFoldout(key, rebuild);
    }

    private void RefreshFoldout(string key, bool rebuild)
    {
        // Only containers that currently have a foldout can be refreshed. A container that was
        // null at the last full render only appears after the next RenderAll.
        if (!foldouts.TryGetValue(key, out var fold)) return;

        var gc = ResolveContainerByKey(key, out var title);

        if (rebuild || fold == null)
        {
            // An index of -1 means the foldout is no longer in the list, so the rebuilt one is
            // appended at the end.
            int idx = list.IndexOf(fold);
            if (idx < 0) idx = list.childCount;

            list.Remove(fold);
            var newFold = BuildFoldoutForKey(key, title, gc);
            list.Insert(idx, newFold);
            foldouts[key] = newFold;
            return;
        }

        var gridWraps = fold.Query<VisualElement>(className: "inventory-grid").ToList();

        // Wenn gc null oder Sektionszahl geändert -> neu bauen
        if (gc == null || gc.Sections == null)
        {
            int idx = list.IndexOf(fold);
            list.Remove(fold);
            var newFold = BuildFoldoutForKey(key, title, gc);
            list.Insert(idx, newFold);
            foldouts[key] = newFold;
            return;
        }

        // A different number of grid boxes than sections means the existing boxes cannot be
        // reused, so the whole foldout is rebuilt in place.
        if (gridWraps.Count != gc.Sections.Count)
        {
            int idx = list.IndexOf(fold);
            list.Remove(fold);
            var newFold = BuildFoldoutForKey(key, title, gc);
            list.Insert(idx, newFold);
            foldouts[key] = newFold;
            return;
        }

        // Nur Items je Section neu rendern
        for (int i = 0; i < gc.Sections.Count && i < gridWraps.Count; i++)
            RenderSectionItemsInto(gridWraps[i], gc.Sections[i]);
    }

    // ===================== HELFER =====================
    private GridContainer ResolveContainerByKey(string keyRaw, out string title)
    {
        // Unknown keys keep the raw key as the title and return null.
        title = keyRaw;
        var key = (keyRaw ?? "").Trim().ToLowerInvariant();

        switch (key)
        {
            case "pouch":
                title = pouchLabel;
                // The pouch comes from its own getter rather than an equipment slot.
                return playerInventory.GetPlayerPouch();
            case "belt":
                title = beltLabel;
                return playerInventory.GetContainer(EquipmentSlot.Belt);
            case "backpack":
                title = backpackLabel;
                return playerInventory.GetContainer(EquipmentSlot.Backpack);
            case "sidepouch":
                title = sidePouchLabel;
                return playerInventory.GetContainer(EquipmentSlot.SidePouch);
            case "vest":
                title = vestLabel;
                return playerInventory.GetContainer(EquipmentSlot.Vest);
            default:
                return null;
        }
    }

    private string KeyFromSlot(EquipmentSlot slot)
    {
        switch (slot)
        {
            case EquipmentSlot.Belt: return "belt";
            case EquipmentSlot.Backpack: return "backpack";
            case EquipmentSlot.SidePouch: return "sidepouch";
            case EquipmentSlot.Vest: return "vest";
            default: return null;
        }
    }

    private bool TryGetItemIconTexture(Item item, out Texture2D tex)
    {
        tex = null;
        if (item == null) return false;

        // The regular icon takes precedence, and the iso icon is used only when it is missing.
        if (item.Icon != null) { tex = item.Icon; return true; }
        if (item.IconIso != null) { tex = item.IconIso; return true; }
        return false;
    }

    private void OnItemClicked(Item item)
    {
        Debug.Log("[UIPlayerInventory] Clicked: " + (item?.DisplayName ?? item?.name));
    }
    
    public void OnInventoryRotate(InputAction.CallbackContext ctx)
    {
        // Only this object's own active flag is checked, and input is ignored while it is
        // inactive.
        if (!gameObject.activeSelf) return;
        // Acting only on the performed phase keeps the started and canceled callbacks from
        // rotating again.
        if (!ctx.performed) return;

        if (dragDrop != null) dragDrop.OnRotate();
    }
}

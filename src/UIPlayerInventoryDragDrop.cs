/*
 * Lets the player drag item tiles of a UI Toolkit inventory between grid sections, containers and
 * equipment slots. View code registers grid wrappers, slots and tiles here. Each registration
 * stores a small tag object in the element's userData, and tiles also get pointer callbacks. A
 * press fills the shared DragState in current, and a move past dragStartDistance creates a
 * floating ghost and a landing preview. On release, the element under the pointer is resolved by
 * walking up to the nearest tag, and the item is moved through GridContainer or PlayerInventory,
 * with partial steps undone on failure.
 */
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
[RequireComponent(typeof(UIPlayerInventory))]
public class UIPlayerInventoryDragDrop : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private UIDocument uiDocument;
    [SerializeField] private UIPlayerInventory uiInventory;
    [SerializeField] private PlayerInventory playerInventory;

    // --- CSS Klassen für Items ---
    [Header("CSS Klassen - Items")]
    [SerializeField] private string itemClassName = "inventory-item";
    /// <summary>
    /// Item classes: dragged marks the source tile from press to release, dragging marks the
    /// floating ghost, dropped marks the landing preview, and decline goes on either ghost when the
    /// hovered target refuses the item.
    /// </summary>
    [SerializeField] private string draggedClassName = "item-dragged";
    [SerializeField] private string draggingClassName = "item-dragging";
    [SerializeField] private string droppedClassName = "item-dropped";
    [SerializeField] private string itemDeclineClassName = "item-decline";

    // --- CSS Klassen für Slots / Inventare ---
    [Header("CSS Klassen - Slots / Inventare")]
    [SerializeField] private string slotAcceptClassName = "slot-accept";
    /// <summary>
    /// Accept and decline classes go on equipment slot elements and section grid wrappers during a
    /// press or drag; UpdateDropHighlights sets them and ClearDropHighlights strips them.
    /// </summary>
    [SerializeField] private string slotDeclineClassName = "slot-decline";
    [SerializeField] private string inventoryAcceptClassName = "inventory-accept";
    [SerializeField] private string inventoryDeclineClassName = "inventory-decline";

    /// <summary>
    /// Pointer travel in panel pixels before a press becomes a drag. It is compared squared, so the
    /// default 6 gives a threshold of 36; zero makes the first move start a drag.
    /// </summary>
    [Header("Drag Settings")]
    [SerializeField, Min(0f)] private float dragStartDistance = 6f;

    /// <summary>
    /// The single press or drag in progress, null when idle. Every pointer handler returns unless
    /// it is set and the event comes from its source tile, so only one drag exists at a time.
    /// </summary>
    private DragState current;

    /// <summary>
    /// Stored in a grid wrapper's userData so an element found under the pointer can be mapped back
    /// to its container and section.
    /// </summary>
    private class SectionTag
    {
        public GridContainer container;
        public string sectionId;
    }

    /// <summary>
    /// Stored in an equipment slot element's userData so it is recognised as a drop target.
    /// </summary>
    private class EquipmentSlotTag
    {
        public EquipmentSlot slot;
    }

    /// <summary>
    /// Stored in every draggable tile's userData; equipmentSlot is set only by
    /// RegisterEquipmentTile.
    /// </summary>
    private class TileTag
    {
        public Item item;
        public GridContainer container; // falls null → ausgerüstetes Item
        public string sectionId;        // falls null → ausgerüstetes Item
        public EquipmentSlot? equipmentSlot;
    }

    /// <summary>
    /// State captured at press time, plus the live drag visuals.
    /// </summary>
    private class DragState
    {
        public Item item;
        public GridContainer container;
        public string sectionId;
        /// <summary>
        /// Has a value only when the drag began on an equipped item; both drop handlers branch on
        /// it.
        /// </summary>
        public EquipmentSlot? fromEquipmentSlot;

        public VisualElement sourceTile;
        /// <summary>
        /// ghost follows the pointer under the document root; dropGhost shows the landing spot and
        /// is reparented into whichever slot or grid wrapper is hovered.
        /// </summary>
        public VisualElement ghost;
        public VisualElement dropGhost;

        /// <summary>
        /// rotated is the orientation used for the drop and differs from the item's Rotated once
        /// OnRotate has run; isDragging becomes true only after the threshold is passed.
        /// </summary>
        public bool rotated;
        public bool isDragging;
        public Vector2 pointerDownPos;
        public Vector2 pointerOffsetToTile; // Offset vom Zeiger zur Kachel (für präzises Ziehen)
        public Vector2 lastPointerPos;

        /// <summary>
        /// Position, section and rotation at press time, used to put the item back into its source
        /// container when a placement elsewhere fails.
        /// </summary>
        public Vector2Int originalPos;
        public string originalSectionId;
        public bool originalRotated;
    }

    /// <summary>
    /// Only fills references left empty in the Inspector; playerInventory stays null when the scene
    /// has no such object.
    /// </summary>
    void Awake()
    {
        if (!uiDocument) uiDocument = GetComponent<UIDocument>();
        if (!uiInventory) uiInventory = GetComponent<UIPlayerInventory>();
        if (!playerInventory) playerInventory = FindFirstObjectByType<PlayerInventory>();
    }

    /// <summary>
    /// Marks a grid wrapper as a drop target, replacing whatever its userData held. A null element
    /// or container is ignored, and an empty section id becomes "Main".
    /// </summary>
    public void RegisterSectionView(VisualElement gridWrap, GridContainer container, string sectionId)
    {
        if (gridWrap == null || container == null) return;
        if (string.IsNullOrEmpty(sectionId)) sectionId = "Main";

        gridWrap.userData = new SectionTag
        {
            container = container,
            sectionId = sectionId
        };
    }

    /// <summary>
    /// Makes an inventory tile draggable. The tag keeps the item, the container the item reports at
    /// this moment and the section id (empty becomes "Main"); the four pointer callbacks drive the
    /// drag.
    /// </summary>
    public void RegisterTile(VisualElement tile, Item item, string sectionId)
    {
        if (tile == null || item == null) return;

        tile.userData = new TileTag
        {
            item = item,
            container = item.Container,
            sectionId = string.IsNullOrEmpty(sectionId) ? "Main" : sectionId,
            equipmentSlot = null
        };

        tile.RegisterCallback<PointerDownEvent>(OnTilePointerDown);
        tile.RegisterCallback<PointerMoveEvent>(OnTilePointerMove);
        tile.RegisterCallback<PointerUpEvent>(OnTilePointerUp);
        tile.RegisterCallback<PointerCaptureOutEvent>(OnTilePointerCaptureOut);
    }

    /// <summary>
    /// Marks an equipment slot element as a drop target; only the element itself is checked for
    /// null.
    /// </summary>
    public void RegisterEquipmentSlot(VisualElement slotElement, EquipmentSlot slot)
    {
        if (slotElement == null) return;
        slotElement.userData = new EquipmentSlotTag { slot = slot };
    }

    /// <summary>
    /// Like RegisterTile, for an item shown in an equipment slot. The null container and section
    /// id, together with the slot, send its drops through the equipment branches.
    /// </summary>
    public void RegisterEquipmentTile(VisualElement tile, Item item, EquipmentSlot slot)
    {
        if (tile == null || item == null) return;

        tile.userData = new TileTag
        {
            item = item,
            container = null,
            sectionId = null,
            equipmentSlot = slot
        };

        tile.RegisterCallback<PointerDownEvent>(OnTilePointerDown);
        tile.RegisterCallback<PointerMoveEvent>(OnTilePointerMove);
        tile.RegisterCallback<PointerUpEvent>(OnTilePointerUp);
        tile.RegisterCallback<PointerCaptureOutEvent>(OnTilePointerCaptureOut);
    }

    /// <summary>
    /// Reacts to the primary button only. The ghost waits for OnTilePointerMove to pass the
    /// threshold, but the tile is styled at once. The pointer is also captured, so move and up
    /// events keep arriving at this tile after the pointer leaves it, and drop highlights appear
    /// right away.
    /// </summary>
    private void OnTilePointerDown(PointerDownEvent evt)
    {
        if (evt.button != 0) return;

        var tile = evt.currentTarget as VisualElement;
        if (tile == null) return;

        var tag = tile.userData as TileTag;
        if (tag == null || tag.item == null) return;

        Vector2 p = evt.position;

        // Both rotated and originalRotated start from the item's current Rotated; only rotated
        // changes later.
        current = new DragState
        {
            item = tag.item,
            container = tag.container,
            sectionId = tag.sectionId,
            fromEquipmentSlot = tag.equipmentSlot,
            sourceTile = tile,
            rotated = tag.item.Rotated,
            originalPos = tag.item.GridPos,
            originalSectionId = tag.item.SectionId,
            originalRotated = tag.item.Rotated,
            pointerDownPos = p,
            lastPointerPos = p
        };

        // Offset vom Zeiger zur Kachel berechnen
        var tileWorldBound = tile.worldBound;
        Vector2 tileWorldPos = tileWorldBound.position;
        // Example: a press at (110, 205) on a tile whose top-left is (100, 200) gives an offset of
        // (10, 5), so the ghost keeps the grab point under the pointer.
        current.pointerOffsetToTile = p - tileWorldPos;

        tile.AddToClassList(draggedClassName);
        tile.CapturePointer(evt.pointerId);

        // BeginDragging pairs with the EndDragging in CleanupDrag, which runs on every release, so
        // the pair also happens for a plain click.
        playerInventory?.BeginDragging(tag.item);
        UpdateDropHighlights();

        // Stopping propagation keeps ancestors such as the grid wrapper from also handling this
        // press.
        evt.StopPropagation();
    }

    /// <summary>
    /// Below the threshold it only records the position. Once the threshold is passed, StartDrag
    /// runs a single time, and each later move repositions the ghost and recomputes the preview.
    /// </summary>
    private void OnTilePointerMove(PointerMoveEvent evt)
    {
        if (current == null) return;

        var tile = evt.currentTarget as VisualElement;
        if (tile != current.sourceTile) return;

        Vector2 p = evt.position;
        current.lastPointerPos = p;

        if (!current.isDragging)
        {
            // Squared distance avoids a square root; a move of (4, 4) gives 32, below the default
            // 36, so no drag starts yet.
            if ((p - current.pointerDownPos).sqrMagnitude < dragStartDistance * dragStartDistance)
                return;

            StartDrag(p);
        }

        if (current.ghost != null)
        {
            UpdateGhostPosition(p);
        }

        UpdateDropGhost(p);
    }

    /// <summary>
    /// A release without a started drag counts as a click: no drop runs, only cleanup.
    /// </summary>
    private void OnTilePointerUp(PointerUpEvent evt)
    {
        if (current == null) return;

        var tile = evt.currentTarget as VisualElement;
        if (tile != current.sourceTile) return;

        tile.RemoveFromClassList(draggedClassName);

        var p = evt.position;

        if (current.isDragging)
        {
            HandleDrop(p);
        }

        // Cleanup runs after HandleDrop so the drop can still read the DragState; it also releases
        // capture and ends the inventory's dragging state.
        CleanupDrag(evt.pointerId);

        evt.StopPropagation();
    }

    /// <summary>
    /// Fires when the tile loses pointer capture; if a press is still recorded, it ends without any
    /// drop.
    /// </summary>
    private void OnTilePointerCaptureOut(PointerCaptureOutEvent evt)
    {
        if (current == null) return;

        var tile = evt.currentTarget as VisualElement;
        if (tile != current.sourceTile) return;

        tile.RemoveFromClassList(draggedClassName);
        CleanupDrag(evt.pointerId);
    }

    /// <summary>
    /// Builds the floating ghost as a visual copy of the source tile. It takes the tile's
    /// background image and its icon and rotation classes, a title copy only when the tile shows no
    /// icon, and a copy of the stack label.
    /// </summary>
    private void StartDrag(Vector2 pointerPos)
    {
        if (uiDocument == null || current == null || current.sourceTile == null)
            return;

        current.isDragging = true;

        var root = uiDocument.rootVisualElement;
        var source = current.sourceTile;

        var ghost = new VisualElement();
        ghost.AddToClassList(itemClassName);
        ghost.AddToClassList(draggingClassName);
        ghost.style.backgroundImage = source.resolvedStyle.backgroundImage;

        if (source.ClassListContains("inventory-item-hasicon"))
            ghost.AddToClassList("inventory-item-hasicon");

        if (current.rotated)
            ghost.AddToClassList("inventory-item-rotated");

        var titleSrc = source.Q<Label>(null, "inventory-item-title");
        if (titleSrc != null && !source.ClassListContains("inventory-item-hasicon"))
        {
            var titleCopy = new Label(titleSrc.text);
            titleCopy.AddToClassList("inventory-item-title");
            ghost.Add(titleCopy);
        }

        var stackSrc = source.Q<Label>(null, "inventory-item-stack");
        if (stackSrc != null)
        {
            var stackCopy = new Label(stackSrc.text);
            stackCopy.AddToClassList("inventory-item-stack");

            if (current.rotated)
                stackCopy.AddToClassList("inventory-item-stack-rotated");

            ghost.Add(stackCopy);
        }

        var sourceWorldBound = source.worldBound;
        float w = source.resolvedStyle.width;
        float h = source.resolvedStyle.height;

        // resolvedStyle can report zero before layout has run; the world bound size is used then.
        if (w <= 0f) w = sourceWorldBound.width;
        if (h <= 0f) h = sourceWorldBound.height;

        ghost.style.position = Position.Absolute;
        ghost.style.width = w;
        ghost.style.height = h;
        // Ignoring picking keeps panel.Pick from returning the ghost under the pointer, so the
        // targets beneath it are found.
        ghost.pickingMode = PickingMode.Ignore;

        // Added to the document root so it draws above every inventory panel and is positioned in
        // root coordinates.
        root.Add(ghost);
        current.ghost = ghost;

        UpdateGhostPosition(pointerPos);
    }

    /// <summary>
    /// Places the ghost's top-left at the root-local pointer position minus the grab offset taken
    /// at press time.
    /// </summary>
    private void UpdateGhostPosition(Vector2 pointerPos)
    {
        if (uiDocument == null || current == null || current.ghost == null)
            return;

        var root = uiDocument.rootVisualElement;

        // Zeigerposition in lokale Root-Koordinaten umrechnen
        var localPointer = root.WorldToLocal(pointerPos);

        // Offset berücksichtigen, damit das Item an der gleichen relativen Position gezogen wird
        float x = localPointer.x - current.pointerOffsetToTile.x;
        float y = localPointer.y - current.pointerOffsetToTile.y;

        current.ghost.style.left = x;
        current.ghost.style.top = y;
    }

    // ---------------------------------------------------------------------
    // Hilfsfunktion für Icon<->Texture Mapping
    // ---------------------------------------------------------------------

    private bool TryGetItemIconTexture(Item item, out Texture2D tex)
    {
        // Returns false with tex null when the item or both textures are null; callers then build
        // a text title instead.
        tex = null;
        if (item == null) return false;

        // Icon bevorzugt, sonst isometrisches Icon
        if (item.Icon != null)
        {
            tex = item.Icon;
            return true;
        }
        else if (item.IconIso != null)
        {
            tex = item.IconIso;
            return true;
        }
        return false;
    }

    // ---------------------------------------------------------------------
    // Drop-Highlight für Inventare + Equipment-Slots
    // ---------------------------------------------------------------------

    private void UpdateDropHighlights()
    {
        // Marks every registered section and slot as accepting or declining the dragged item. It
        // walks the whole visual tree and recognises targets only by their userData tags. Sections
        // are judged by Section.Allows alone, ignoring free space and position, and slots by
        // CanEquipAtSlot; with no playerInventory every slot shows decline.
        if (uiDocument == null) return;

        var root = uiDocument.rootVisualElement;
        if (root == null) return;

        // Clearing first means a call with no drag active only removes highlights.
        ClearDropHighlights();

        if (current == null || current.item == null)
            return;

        root.Query<VisualElement>().ForEach(ve =>
        {
            // Sections (Grid / Inventare)
            if (ve.userData is SectionTag secTag)
            {
                bool accept = false;

                // A missing container or unknown section id leaves accept false, so the wrapper
                // shows decline.
                GridContainer.Section sec =
                    (secTag.container != null) ? secTag.container.GetSection(secTag.sectionId) : null;

                if (sec != null)
                    accept = sec.Allows(current.item);

                ve.RemoveFromClassList(inventoryAcceptClassName);
                ve.RemoveFromClassList(inventoryDeclineClassName);

                if (accept)
                    ve.AddToClassList(inventoryAcceptClassName);
                else
                    ve.AddToClassList(inventoryDeclineClassName);

            }
            // Equipment Slots (PrimaryHand, SecondaryHand, Upper, Lower, …)
            else if (ve.userData is EquipmentSlotTag eqTag)
            {
                bool accept = false;

                if (playerInventory != null)
                    accept = playerInventory.CanEquipAtSlot(eqTag.slot, current.item);

                ve.RemoveFromClassList(slotAcceptClassName);
                ve.RemoveFromClassList(slotDeclineClassName);

                if (accept)
                    ve.AddToClassList(slotAcceptClassName);
                else
                    ve.AddToClassList(slotDeclineClassName);
            }
        });
    }

    /// <summary>
    /// Strips all four highlight classes from every element in the tree, tagged or not.
    /// </summary>
    private void ClearDropHighlights()
    {
        if (uiDocument == null) return;

        var root = uiDocument.rootVisualElement;
        if (root == null) return;

        root.Query<VisualElement>().ForEach(ve =>
        {
            // Sections
            ve.RemoveFromClassList(inventoryAcceptClassName);
            ve.RemoveFromClassList(inventoryDeclineClassName);

            // Equipment Slots
            ve.RemoveFromClassList(slotAcceptClassName);
            ve.RemoveFromClassList(slotDeclineClassName);
        });
    }

    /// <summary>
    /// Recomputes the landing preview for a pointer position. It picks the topmost pickable element
    /// and walks up to the first ancestor with an equipment or section tag. It then fills that slot
    /// with the preview or snaps the preview to the cell a drop would use; otherwise the preview is
    /// hidden.
    /// </summary>
    private void UpdateDropGhost(Vector2 mousePos)
    {
        if (uiDocument == null || current == null || current.item == null)
            return;

        var root = uiDocument.rootVisualElement;
        var panel = root.panel;
        if (panel == null)
            return;

        var hit = panel.Pick(mousePos);

        if (hit == null)
        {
            HideDropGhost();
            return;
        }

        // Wir suchen von hit nach oben, ob wir einen Section- oder Equipment-Slot finden
        var ve = hit;
        SectionTag sectionTag = null;
        EquipmentSlotTag eqTag = null;

        while (ve != null && sectionTag == null && eqTag == null)
        {
            // At each level the equipment tag is tested before the section tag. On a match ve
            // stays on the tagged element, which the branches below use as the preview's parent.
            if (ve.userData is EquipmentSlotTag t1)
                eqTag = t1;
            else if (ve.userData is SectionTag t2)
                sectionTag = t2;

            if (sectionTag != null || eqTag != null)
                break;

            ve = ve.parent;
        }

        // --- Drop über Equipment-Slot ---
        if (eqTag != null)
        {
            var slotElement = ve;

            // Erstes Mal: DropGhost im Slot anlegen
            if (current.dropGhost == null)
            {
                // The preview is created once per drag, on first hover over any target, then
                // reused and moved between slots and grids; its icon or title and its stack label
                // are fixed from that moment.
                var dg2 = new VisualElement();
                dg2.AddToClassList(itemClassName);
                dg2.AddToClassList(droppedClassName);
                dg2.style.position = Position.Absolute;
                dg2.pickingMode = PickingMode.Ignore;

                // -----------------------------
                // HIER: Icon- ODER Textbetrieb!
                // -----------------------------
                if (TryGetItemIconTexture(current.item, out var slotIcon))
                {
                    dg2.style.backgroundImage = new StyleBackground(slotIcon);
                    dg2.AddToClassList("inventory-item-hasicon");
                }
                else
                {
                    // The text fallback uses DisplayName, or the object name when DisplayName is
                    // empty.
                    string slotDisplayName = string.IsNullOrEmpty(current.item.DisplayName)
                        ? current.item.name
                        : current.item.DisplayName;

                    var title = new Label(slotDisplayName);
                    title.AddToClassList("inventory-item-title");
                    dg2.Add(title);
                }
                // -----------------------------

                if (current.item.IsStackable && current.item.StackSize > 1)
                {
                    // The count appears only for stackable items holding more than one.
                    var stack = new Label(current.item.StackSize.ToString());
                    stack.AddToClassList("inventory-item-stack");
                    dg2.Add(stack);
                }

                current.dropGhost = dg2;
            }

            if (slotElement != null)
            {
                // Reparenting happens only when the hovered target changed, so repeated moves over
                // one slot leave the hierarchy alone.
                if (current.dropGhost.parent != slotElement)
                {
                    current.dropGhost.RemoveFromHierarchy();
                    slotElement.Add(current.dropGhost);
                }

                // Größe des Slots an Ghost anpassen
                var wb = slotElement.worldBound;
                float w = slotElement.resolvedStyle.width;
                float h = slotElement.resolvedStyle.height;

                if (w <= 0f) w = wb.width;
                if (h <= 0f) h = wb.height;

                // In a slot the preview covers the whole slot from its origin and is never
                // rotated, whatever the drag orientation.
                current.dropGhost.style.width = w;
                current.dropGhost.style.height = h;
                current.dropGhost.style.left = 0f; // kein Versatz aus dem Grid
                current.dropGhost.style.top = 0f;
                current.dropGhost.style.display = DisplayStyle.Flex;

                // Moving it after the slot's other children makes it draw over a tile already
                // shown there.
                current.dropGhost.BringToFront();
                current.dropGhost.RemoveFromClassList("inventory-item-rotated");

                // Icon/Text-Okay-Check durch PlayerInventory (CanEquipAtSlot)
                if (playerInventory.CanEquipAtSlot(eqTag.slot, current.item))
                    current.dropGhost.RemoveFromClassList(itemDeclineClassName);
                else
                    current.dropGhost.AddToClassList(itemDeclineClassName);
            }

            // The floating ghost gets the same decline state, so the refusal also shows at the
            // pointer.
            if (current.ghost != null)
            {
                if (playerInventory.CanEquipAtSlot(eqTag.slot, current.item))
                    current.ghost.RemoveFromClassList(itemDeclineClassName);
                else
                    current.ghost.AddToClassList(itemDeclineClassName);
            }

            return;
        }

        // --- Drop über Section (Inventar/Grid) ---
        if (sectionTag == null || sectionTag.container == null)
        {
            // The preview is hidden rather than detached, so it can reappear without being
            // rebuilt.
            HideDropGhost();
            return;
        }

        var gridWrap = ve;
        var container = sectionTag.container;
        var section = container.GetSection(sectionTag.sectionId);

        if (section == null)
        {
            HideDropGhost();
            return;
        }

        // With no UIPlayerInventory linked, 40-pixel cells and no inset are used;
        // HandleDropOnSection uses the same 40, so preview and drop agree.
        int cellSize = (uiInventory != null) ? uiInventory.CellSizePx : 40;
        int inset = (uiInventory != null) ? uiInventory.ItemInsetPx : 0;

        // Footprint in cells for the drag orientation: a 1x3 item, when rotated, covers 3 cells
        // across and 1 down.
        int itemW = current.rotated ? current.item.Height : current.item.Width;
        int itemH = current.rotated ? current.item.Width : current.item.Height;

        // Same cell computation as the drop, so the preview shows exactly where
        // HandleDropOnSection will try to place the item.
        Vector2Int cell = GetDropCell(mousePos, gridWrap, section, cellSize);
        int gridX = cell.x;
        int gridY = cell.y;

        int itemCellW = Mathf.Max(1, current.item.Width);
        int itemCellH = Mathf.Max(1, current.item.Height);

        // The preview keeps the unrotated box size and is shifted so its centre matches the
        // rotated footprint's centre. With cellSize 40, inset 2 and a rotated 1x3 item: innerW 36,
        // innerH 116, rotW 116, rotH 36, giving offsets of +40 in x and -40 in y from the base
        // position.
        float innerW = itemCellW * cellSize - 2 * inset;
        float innerH = itemCellH * cellSize - 2 * inset;
        float rotW = itemW * cellSize - 2 * inset;
        float rotH = itemH * cellSize - 2 * inset;

        // Pixel origin of the target cell inside the grid wrapper, moved in by the inset.
        float baseLeft = gridX * cellSize + inset;
        float baseTop = gridY * cellSize + inset;

        float rotOffsetX = current.rotated ? (rotW - innerW) * 0.5f : 0f;
        float rotOffsetY = current.rotated ? (rotH - innerH) * 0.5f : 0f;

        // ----------- DROP GHOST ANZEIGEN -----------
        if (current.dropGhost == null)
        {
            var dg = new VisualElement();
            dg.AddToClassList(itemClassName);
            dg.AddToClassList(droppedClassName);
            dg.style.position = Position.Absolute;
            dg.pickingMode = PickingMode.Ignore;

            // -----------------------------
            // HIER: Icon- ODER Textbetrieb!
            // -----------------------------
            if (TryGetItemIconTexture(current.item, out var invIcon))
            {
                dg.style.backgroundImage = new StyleBackground(invIcon);
                dg.AddToClassList("inventory-item-hasicon");
            }
            else
            {
                string invDisplayName = string.IsNullOrEmpty(current.item.DisplayName)
                    ? current.item.name
                    : current.item.DisplayName;

                var title = new Label(invDisplayName);
                title.AddToClassList("inventory-item-title");
                dg.Add(title);
            }
            // -----------------------------

            if (current.item.IsStackable && current.item.StackSize > 1)
            {
                var stack = new Label(current.item.StackSize.ToString());
                stack.AddToClassList("inventory-item-stack");

                if (current.rotated)
                    stack.AddToClassList("inventory-item-stack-rotated");

                dg.Add(stack);
            }

            current.dropGhost = dg;
        }

        // The same element may be sitting in a slot or another grid, so it is moved here only when
        // its parent differs.
        if (current.dropGhost.parent != gridWrap)
        {
            current.dropGhost.RemoveFromHierarchy();
            gridWrap.Add(current.dropGhost);
        }

        current.dropGhost.BringToFront();
        current.dropGhost.style.left = baseLeft + rotOffsetX;
        current.dropGhost.style.top = baseTop + rotOffsetY;
        current.dropGhost.style.width = innerW;
        current.dropGhost.style.height = innerH;
        current.dropGhost.style.display = DisplayStyle.Flex;

        // The rotated class follows the drag orientation on every update, since the same element
        // may have been shown unrotated in a slot just before.
        if (current.rotated)
            current.dropGhost.AddToClassList("inventory-item-rotated");
        else
            current.dropGhost.RemoveFromClassList("inventory-item-rotated");

        // Allows judges only the item against the section, not whether the cells are free, so an
        // allowed preview can still end in a failed placement.
        bool allowed = section.Allows(current.item);
        if (allowed)
            current.dropGhost.RemoveFromClassList(itemDeclineClassName);
        else
            current.dropGhost.AddToClassList(itemDeclineClassName);
    }

    /// <summary>
    /// Hides without detaching; CleanupDrag is what removes the preview from the tree.
    /// </summary>
    private void HideDropGhost()
    {
        if (current == null || current.dropGhost == null)
            return;

        current.dropGhost.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Resolves the drop target with the same upward walk as UpdateDropGhost and hands off to the
    /// slot or section handler. Dropping on nothing, or on an untagged area, changes no data.
    /// </summary>
    private void HandleDrop(Vector2 mousePos)
    {
        if (uiDocument == null || current == null || current.item == null)
            return;

        var root = uiDocument.rootVisualElement;
        var panel = root.panel;
        if (panel == null)
            return;

        var hit = panel.Pick(mousePos);
        if (hit == null)
            return;

        VisualElement ve = hit;
        SectionTag sectionTag = null;
        EquipmentSlotTag eqTag = null;

        while (ve != null && sectionTag == null && eqTag == null)
        {
            if (ve.userData is EquipmentSlotTag t1)
                eqTag = t1;
            else if (ve.userData is SectionTag t2)
                sectionTag = t2;

            if (sectionTag != null || eqTag != null)
                break;

            ve = ve.parent;
        }

        // --- Drop über Equipment-Slot ---
        if (eqTag != null)
        {
            HandleDropOnEquipmentSlot(eqTag.slot);
            return;
        }

        // --- Drop über Section (Inventar) ---
        if (sectionTag == null || sectionTag.container == null)
            return;

        HandleDropOnSection(mousePos, sectionTag, ve);
    }

    /// <summary>Die Zelle unter dem Zeiger, so geklemmt, dass das (ggf. gedrehte) Item in die Section passt.</summary>
    private Vector2Int GetDropCell(Vector2 pointerPos, VisualElement gridWrap, GridContainer.Section section, int cellSize)
    {
        // The pointer is taken relative to the grid wrapper's top-left and turned into a cell.
        // Example: pointer (95, 30), 40-pixel cells, a 5x4 section and an unrotated 2x3 item give
        // floors 2 and 0 and upper bounds 3 and 1, so the cell is (2, 0). A footprint larger than
        // the section clamps to 0.
        Vector2 localMouse = pointerPos - gridWrap.worldBound.position;
        int itemW = current.rotated ? current.item.Height : current.item.Width;
        int itemH = current.rotated ? current.item.Width : current.item.Height;
        int gridX = Mathf.Clamp(Mathf.FloorToInt(localMouse.x / cellSize), 0, Mathf.Max(0, section.Size.x - itemW));
        int gridY = Mathf.Clamp(Mathf.FloorToInt(localMouse.y / cellSize), 0, Mathf.Max(0, section.Size.y - itemH));
        return new Vector2Int(gridX, gridY);
    }

    /// <summary>
    /// Tries to move the dragged item into the hovered section at the previewed cell. Each branch
    /// undoes its own removals when placement fails, and the UI refresh and dirty mark happen only
    /// after a successful move.
    /// </summary>
    private void HandleDropOnSection(Vector2 mousePos, SectionTag sectionTag, VisualElement gridWrap)
    {
        var container = sectionTag.container;
        var section = container.GetSection(sectionTag.sectionId);
        if (section == null)
            return;

        int cellSize = (uiInventory != null) ? uiInventory.CellSizePx : 40;

        // dieselbe Zelle wie die Vorschau
        Vector2Int targetPos = GetDropCell(mousePos, gridWrap, section, cellSize);

        GridContainer target = container;
        GridContainer from = current.container;

        bool rotation = current.rotated;
        bool moved = false;

        // --- Fall 1: Item kommt aus dem Anzug (Equipment) ---
        if (current.fromEquipmentSlot.HasValue)
        {
            if (playerInventory == null || target == null)
                return;

            var slot = current.fromEquipmentSlot.Value;

            // Mit PlayerInventory ausziehen (Slot leeren)
            Item removed = playerInventory.Unequip(slot, byPlayer: true);

            // Continues only if the unequipped object is the dragged item; anything else that came
            // out is equipped again and the drop is abandoned.
            if (removed != current.item)
            {
                // Sicherheitsnotbremse: falls sich was komisch verhält
                if (removed != null)
                    playerInventory.EquipAtSlot(slot, removed);
                return;
            }

            // Placement uses the drag orientation, which OnRotate may have changed.
            moved = target.TryPlace(current.item, sectionTag.sectionId, targetPos, rotation);

            if (!moved)
            {
                // Belegung fehlgeschlagen → zurück in den gleichen Slot
                playerInventory.EquipAtSlot(slot, current.item);
            }
        }
        else
        {
            // --- Fall 2: Item kommt aus einem sichtbaren Container ---
            if (target == from && target != null)
            {
                // Within one container, the container itself handles the move or section change
                // without a separate remove.
                if (sectionTag.sectionId == current.sectionId)
                {
                    moved = target.TryMove(current.item, targetPos, rotation);
                }
                else
                {
                    // Wechsel zwischen Sections (z.B. Front → Back)
                    moved = target.TryMoveToSection(current.item, sectionTag.sectionId, targetPos, rotation);
                }
            }
            else
            {
                // Zwischen unterschiedlichen Containern
                Vector2Int originalPos = current.originalPos;
                string originalSectionId = current.originalSectionId;
                bool originalRot = current.originalRotated;

                // Across containers the item is removed first. If TryPlace into the target fails,
                // the item sits in no container until it is put back at its press-time snapshot. A
                // null target skips placement and goes straight to that restore.
                if (from != null)
                    from.Remove(current.item);

                if (target != null)
                    moved = target.TryPlace(current.item, sectionTag.sectionId, targetPos, rotation);

                if (!moved && from != null)
                {
                    from.TryPlace(current.item, originalSectionId, originalPos, originalRot);
                }
            }
        }

        if (moved)
        {
            uiInventory?.RefreshAll();
            playerInventory?.MarkDirty();
        }
    }

    /// <summary>
    /// Equips the dragged item at the target slot, swapping with any occupant. Nothing happens when
    /// CanEquipAtSlot refuses the item, or when the drag came from neither a slot nor a container.
    /// </summary>
    private void HandleDropOnEquipmentSlot(EquipmentSlot targetSlot)
    {
        if (playerInventory == null || current == null || current.item == null)
            return;

        bool changed = false;

        // Prüfen: passt der Slot inhaltlich zum Item? (Waffe, Kleidung etc.)
        if (!playerInventory.CanEquipAtSlot(targetSlot, current.item))
            return;

        // Read before any change, so existing is the occupant to swap out.
        Item existing = playerInventory.Get(targetSlot);

        // --- Fall 1: Quelle ist ein Equipment-Slot (Anzug) ---
        if (current.fromEquipmentSlot.HasValue)
        {
            // Slot-to-slot swap: both slots are emptied, then each item is equipped in the other
            // slot. If either equip fails, both items are equipped back into their original slots.
            var sourceSlot = current.fromEquipmentSlot.Value;

            // Gleichen Slot ignorieren (Drop auf sich selbst)
            if (sourceSlot == targetSlot)
                return;

            Item myItem = current.item;
            Item otherItem = existing;

            // Prüfen, ob das andere Item in den Ursprungsslot dürfte (falls vorhanden)
            bool swapAllowed = (otherItem == null) ||
                               playerInventory.CanEquipAtSlot(sourceSlot, otherItem);

            // The swap is refused up front when the occupant may not go into the source slot.
            if (!swapAllowed)
                return;

            // Beide Items erstmal aus den Slots entfernen
            playerInventory.Unequip(sourceSlot, byPlayer: true);
            playerInventory.Unequip(targetSlot, byPlayer: true);

            // Mein Item in den Zielslot anziehen
            bool setTarget = playerInventory.EquipAtSlot(targetSlot, myItem);

            // Falls ein Item im Zielslot war → es kommt in den Ursprungsslot
            bool setSource = true;
            if (otherItem != null)
                setSource = playerInventory.EquipAtSlot(sourceSlot, otherItem);

            if (!setTarget || !setSource)
            {
                // Hart zurückrollen, falls etwas schiefging
                if (otherItem != null)
                    playerInventory.EquipAtSlot(targetSlot, otherItem);
                if (myItem != null)
                    playerInventory.EquipAtSlot(sourceSlot, myItem);
                return;
            }

            changed = true;
        }
        // --- Fall 2: Quelle ist ein sichtbarer Container ---
        else if (current.container != null)
        {
            // Container-to-slot: a spot for the occupant is searched before anything changes, so a
            // full container stops the equip before the dragged item is touched. The search runs
            // while the dragged item still fills its own cells.
            GridContainer from = current.container;
            Vector2Int originalPos = current.originalPos;
            string originalSectionId = current.originalSectionId;
            bool originalRot = current.originalRotated;

            // Platz für ggf. bereits im Slot liegendes Item suchen
            string spotSection = null;
            Vector2Int spotPos = default;
            bool spotRotated = false;

            if (existing != null)
            {
                bool hasSpot = from.TryFindSpot(existing, out spotSection, out spotPos, out spotRotated);
                if (!hasSpot)
                    return; // Kein Platz → nicht anziehen
            }

            // Item aus dem Container entfernen
            from.Remove(current.item);

            // Falls im Slot etwas liegt → dieses erst ausziehen
            if (existing != null)
            {
                playerInventory.Unequip(targetSlot, byPlayer: true);
            }

            // Neues Item anziehen
            bool equipped = playerInventory.EquipAtSlot(targetSlot, current.item);
            // If the equip fails, the occupant goes back into the slot and the dragged item
            // returns to its snapshot position.
            if (!equipped)
            {
                // Slot-Logic hat es nicht akzeptiert → Rollback
                if (existing != null)
                    playerInventory.EquipAtSlot(targetSlot, existing);

                from.TryPlace(current.item, originalSectionId, originalPos, originalRot);
                return;
            }

            // Vorher liegendes Item in den besten gefundenen Platz zurücklegen
            if (existing != null)
            {
                // If the occupant cannot go into the found spot, the slot is emptied. The dragged
                // item returns to its snapshot only when it was the item removed, and the occupant
                // is equipped again.
                bool replaced = from.TryPlace(existing, spotSection, spotPos, spotRotated);

                if (!replaced)
                {
                    // Inventar doch nicht aufnahmefähig → Anzug zurückrollen
                    var unequipResult = playerInventory.Unequip(targetSlot, byPlayer: true);

                    if (unequipResult == current.item)
                        from.TryPlace(current.item, originalSectionId, originalPos, originalRot);

                    playerInventory.EquipAtSlot(targetSlot, existing);
                    return;
                }
            }

            changed = true;
        }

        if (changed)
        {
            uiInventory?.RefreshAll();
            playerInventory.MarkDirty();
        }
    }
    /// <summary>
    /// Ends any press or drag: it releases capture if still held, detaches both ghosts, clears
    /// highlights, ends the inventory's dragging state and drops the DragState. With current
    /// already null it returns at once, so a repeated call does nothing.
    /// </summary>
    private void CleanupDrag(int pointerId)
    {
        if (current == null) return;

        if (current.sourceTile != null &&
            current.sourceTile.HasPointerCapture(pointerId))
            current.sourceTile.ReleasePointer(pointerId);

        if (current.ghost != null && current.ghost.parent != null)
            current.ghost.RemoveFromHierarchy();

        if (current.dropGhost != null && current.dropGhost.parent != null)
            current.dropGhost.RemoveFromHierarchy();

        ClearDropHighlights();
        HideDropGhost();

        playerInventory?.EndDragging(current.item);

        current = null;
    }

    // ----- Rotation während des Ziehens -----

    public void OnRotate()
    {
        // Works only during a drag past the threshold, so a plain press is never rotated. Only the
        // drag orientation flips; the item's own Rotated changes only if a drop places it with
        // this value.
        if (current == null || !current.isDragging || current.item == null)
            return;

        current.rotated = !current.rotated;

        if (current.ghost != null)
        {
            if (current.rotated)
                current.ghost.AddToClassList("inventory-item-rotated");
            else
                current.ghost.RemoveFromClassList("inventory-item-rotated");
        }

        // No pointer event comes with a rotation, so the preview is recomputed at the last
        // recorded pointer position; the new footprint can move the clamped cell.
        UpdateDropHighlights();
        UpdateDropGhost(current.lastPointerPos);
    }
}

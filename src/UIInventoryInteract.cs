/*
 * Opens a context menu of item interactions at the pointer when the Input System "Interact" action
 * fires over an inventory or equipment UI. Pointer events on the UIDocument root store the last
 * panel-space position, because the input callback itself carries no UI coordinates. OnInteract
 * picks the element under that position. TryResolveItemFromVisualTree turns element userData into
 * an Item plus an equipment flag. ShowPopup then instantiates the template and fills in the title
 * and one button per interaction. The current item, its Interactable and the popup parts are
 * shared fields that are valid only between ShowPopup and ClosePopup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class UIInventoryInteract : MonoBehaviour
{
    [Header("UI Refs")]
    [SerializeField] private UIDocument uiDocument;
    [SerializeField] private PlayerInventory playerInventory;

    [Tooltip("UXML-Template für das Inventar-Kontextmenü.")]
    [SerializeField] private VisualTreeAsset popupTemplate;

    [Tooltip("Name des Root-Elements im Popup-Tree (kann leer bleiben).")]
    [SerializeField] private string popupRootName = "InventoryPopup";

    [Tooltip("Name des Title-Labels im Popup.")]
    [SerializeField] private string titleLabelName = "Title";

    [Tooltip("Name des Button-Containers im Popup (VisualElement).")]
    [SerializeField] private string buttonContainerName = "Container";

    [Tooltip("Name des Close-Buttons im Popup (Button).")]
    [SerializeField] private string closeButtonName = "Close";

    [Header("Globale Interactions")]
    [Tooltip("Interaction, die 'Unequip' repräsentiert (nur bei Equipment-Items).")]
    [SerializeField] private Interaction unequipInteraction;

    [Tooltip("Interaction, die 'Drop' repräsentiert (für alle Items).")]
    [SerializeField] private Interaction dropInteraction;

    [Header("Exclusions (ScriptableObjects)")]
    [Tooltip("Interactions, die im normalen Inventar-Popup NICHT angezeigt werden sollen.")]
    [SerializeField] private List<Interaction_ScriptObj> inventoryExclusions = new List<Interaction_ScriptObj>();

    [Tooltip("Interactions, die im Equipment-Popup NICHT angezeigt werden sollen.")]
    [SerializeField] private List<Interaction_ScriptObj> equipmentExclusions = new List<Interaction_ScriptObj>();

    // Laufzeit-Daten zum aktuellen Item
    private Item currentItem;
    /// <summary>
    /// Chooses the exclusion list and whether Unequip is offered; ClosePopup leaves it as is, and
    /// the next ShowPopup overwrites it.
    /// </summary>
    private bool currentFromEquipment;
    /// <summary>
    /// Taken from the item's own GameObject in ShowPopup; when the item has none, only Unequip and
    /// Drop can appear and the title falls back to the item name.
    /// </summary>
    private Interactable currentInteractable;

    // Popup-Instanz & Teile
    private VisualElement popupInstance;
    private VisualElement popupRoot;
    private Label titleLabel;
    private VisualElement buttonContainer;

    // Letzte Pointer-Position (Panel-Space) von der UI
    private Vector2 lastPointerPanelPos;
    /// <summary>
    /// Stays false until the first pointer move or press on the panel, so OnInteract does nothing
    /// before the pointer has been over the UI.
    /// </summary>
    private bool hasPointerPos;

    /// <summary>
    /// Uses the serialized reference when it is assigned, otherwise the static
    /// PlayerInventory.instance.
    /// </summary>
    private PlayerInventory Inventory
        => playerInventory != null ? playerInventory : PlayerInventory.instance;

    private void Awake()
    {
        if (uiDocument == null)
            uiDocument = GetComponent<UIDocument>();
    }

    private void OnEnable()
    {
        if (uiDocument == null)
            uiDocument = GetComponent<UIDocument>();

        var root = uiDocument.rootVisualElement;
        if (root != null)
        {
            // Registered on the root so that moves and presses bubbling up from any child element
            // update the stored position.
            root.RegisterCallback<PointerMoveEvent>(OnPointerMove, TrickleDown.NoTrickleDown);
            root.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.NoTrickleDown);
        }

        // Both global interactions are prepared once per enable, and the calls are not awaited
        // here.
        dropInteraction.SetDataAsync();
        unequipInteraction.SetDataAsync();
    }

    private void OnDisable()
    {
        if (uiDocument != null && uiDocument.rootVisualElement != null)
        {
            var root = uiDocument.rootVisualElement;
            // Unregistering must use the same TrickleDown phase as the registration, otherwise the
            // callbacks would stay attached.
            root.UnregisterCallback<PointerMoveEvent>(OnPointerMove, TrickleDown.NoTrickleDown);
            root.UnregisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.NoTrickleDown);
        }

        // Disabling also removes any open popup and clears the current item.
        ClosePopup();
    }

    private void OnPointerMove(PointerMoveEvent evt)
    {
        lastPointerPanelPos = evt.position; // Panel-Space des UIDocuments
        hasPointerPos = true;
    }

    private void OnPointerDown(PointerDownEvent evt)
    {
        lastPointerPanelPos = evt.position;
        hasPointerPos = true;
    }

    /// <summary>
    /// Input-System-Callback (Action "Interact").
    /// </summary>
    public void OnInteract(InputAction.CallbackContext context)
    {
        // Only the performed phase opens the menu; started and canceled callbacks for the same
        // press are ignored.
        if (!context.performed) return;

        if (uiDocument == null || popupTemplate == null)
            return;

        var root = uiDocument.rootVisualElement;
        if (root == null || root.panel == null)
            return;

        if (!hasPointerPos)
            return;

        Vector2 panelPos = lastPointerPanelPos;

        // VisualElement unter dem Pointer finden
        var picked = root.panel.Pick(panelPos);
        if (picked == null)
            return;

        // Item anhand UserData aus dem Baum nach oben/unten auflösen
        if (!TryResolveItemFromVisualTree(picked, panelPos, out Item item, out bool fromEquipment))
            return;

        ShowPopup(item, fromEquipment, panelPos);
    }

    /// <summary>
    /// Versucht, anhand von VisualElement-UserData + optionaler Koordinaten
    /// ein Item + Equipment-Info zu bestimmen.
    /// Er akzeptiert unter anderem:
    /// - direkte Item-Referenzen
    /// - Interactable-UserData bzw. Components:
    ///   dann lösen wir das Item aus dessen GameObject auf.
    /// - andere Objekte mit Feld oder Property "item"
    ///   sowie optional "equipmentSlot" / "fromEquipment"
    /// </summary>
    private bool TryResolveItemFromVisualTree(VisualElement start, Vector2 panelPos, out Item item, out bool fromEquipment)
    {
        item = null;
        fromEquipment = false;

        // Walks from the picked element up to the root, trying each level's own userData first and
        // then its descendants under the pointer, so data placed on a parent, sibling or child of
        // the picked element is still found. For example, picking a label inside a tile checks the
        // label, then the tile, then the tile's children under the pointer.
        for (VisualElement current = start; current != null; current = current.parent)
        {
            if (TryResolveFromUserData(current.userData, out item, out fromEquipment))
                return true;

            if (TryResolveFromChildren(current, panelPos, out item, out fromEquipment))
                return true;
        }

        return false;
    }

    private bool TryResolveFromUserData(object ud, out Item item, out bool fromEquipment)
    {
        item = null;
        fromEquipment = false;

        // Empty userData ends this level; the caller then searches the children and moves on to
        // the parent.
        if (ud == null)
            return false;

        // 1) Direkt ein Item?
        if (ud is Item directItem && directItem != null)
        {
            item = directItem;
            return true;
        }

        // 2) Interactable – Item aus GO holen
        if (ud is Interactable interactable && interactable != null)
        {
            // An Interactable with no Item on its GameObject falls through to the later cases.
            item = interactable.GetComponent<Item>();
            if (item != null)
            {
                return true;
            }
        }

        // 3) MonoBehaviour / andere Components
        if (ud is Component comp && comp != null)
        {
            item = comp.GetComponent<Item>();
            if (item != null)
            {
                return true;
            }
        }

        // 4) Generisches Objekt (z.B. ItemButton/ItemSlotUI) per Reflection auswerten
        var type = ud.GetType();

        // --- Item-Feld suchen ---

        // 4a) Typed field: public Item item;
        var itemField = type.GetField("item", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        // The field must be typed as Item or a subtype; a field named item that is typed as object
        // is ignored even when it holds an Item.
        if (itemField != null && typeof(Item).IsAssignableFrom(itemField.FieldType))
        {
            item = itemField.GetValue(ud) as Item;
        }
        if (item == null)
        {
            // 4b) Typed property: public Item item { get; set; }
            var itemProp = type.GetProperty("item", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (itemProp != null && typeof(Item).IsAssignableFrom(itemProp.PropertyType))
            {
                item = itemProp.GetValue(ud) as Item;
            }
        }

        // Wenn wir immer noch kein Item haben → nutzlos
        if (item == null)
            return false;

        // Equipment-Info aus dem UserData raten:
        // 1) equipmentSlot (typisch für Equipment-UI-Slots)
        var equipSlotField = type.GetField("equipmentSlot", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        // Any equipmentSlot field whose value is not null marks the source as equipment. A
        // value-type field such as an enum is boxed by GetValue and is never null, so its mere
        // presence counts. The fromEquipment flag is read only when no equipmentSlot field exists.
        if (equipSlotField != null)
        {
            var slotValue = equipSlotField.GetValue(ud);
            // Falls es im UserData einen Slot-Wert gibt → Equipment
            if (slotValue != null)
            {
                fromEquipment = true;
            }
        }
        else
        {
            // 2) Optionales bool-Flag: fromEquipment
            var fromEqField = type.GetField("fromEquipment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (fromEqField != null && fromEqField.FieldType == typeof(bool))
            {
                fromEquipment = (bool)fromEqField.GetValue(ud);
            }
        }

        // An item found by reflection counts as resolved even without equipment information;
        // fromEquipment then stays false.
        return true;
    }

    private bool TryResolveFromChildren(VisualElement root, Vector2 panelPos, out Item item, out bool fromEquipment)
    {
        item = null;
        fromEquipment = false;

        // Only children whose worldBound contains the pointer are entered, depth-first in child
        // order, so the first matching child wins where siblings overlap.
        foreach (var child in root.Children())
        {
            // worldBound liegt im Panel-Space
            if (!child.worldBound.Contains(panelPos))
                continue;

            if (TryResolveFromUserData(child.userData, out item, out fromEquipment))
                return true;

            if (TryResolveFromChildren(child, panelPos, out item, out fromEquipment))
                return true;
        }

        return false;
    }

    // ================================================================
    // Popup
    // ================================================================

    public void ShowPopup(Item item, bool fromEquipment, Vector2 panelPos)
    {
        if (item == null || uiDocument == null || popupTemplate == null)
            return;

        var root = uiDocument.rootVisualElement;
        if (root == null)
            return;

        // Only one popup exists at a time: the previous one is removed and its state cleared
        // before the new item is stored.
        ClosePopup();

        currentItem = item;
        currentFromEquipment = fromEquipment;
        // Null is allowed here; it only changes where the title and buttons come from.
        currentInteractable = item.GetComponent<Interactable>();

        popupInstance = popupTemplate.Instantiate();

        // Root innerhalb des Popup-Trees ermitteln
        popupRoot = popupInstance;
        if (!string.IsNullOrEmpty(popupRootName))
        {
            var inner = popupInstance.Q<VisualElement>(popupRootName);
            if (inner != null) popupRoot = inner;
        }

        // Position setzen (links oben am Pointer)
        popupRoot.style.position = Position.Absolute;
        // Offsets the popup 4 units right and down from the pointer, so a pointer at (100, 50)
        // puts its corner at left 104, top 54. The offsets go on popupRoot, while popupInstance is
        // the element that gets added to the document root.
        popupRoot.style.left = panelPos.x + 4f;
        popupRoot.style.top = panelPos.y + 4f;

        root.Add(popupInstance);

        // Teile holen
        titleLabel = popupInstance.Q<Label>(titleLabelName);
        buttonContainer = popupInstance.Q<VisualElement>(buttonContainerName);

        // When the named container is missing, popupRoot is used instead, and BuildButtons clears
        // all of its children before adding buttons.
        if (buttonContainer == null)
            buttonContainer = popupRoot; // Fallback: alles direkt im Popup-Root

        // Close-Button optional verdrahten
        if (!string.IsNullOrEmpty(closeButtonName))
        {
            var closeButton = popupInstance.Q<Button>(closeButtonName);
            if (closeButton != null)
            {
                closeButton.clicked += ClosePopup;
            }
        }

        // Both steps read the current* fields set above.
        BuildTitle();
        BuildButtons();
    }

    private void BuildTitle()
    {
        if (titleLabel == null) return;

        string title = null;

        // Prio 1: Interactable.TitleItem
        if (currentInteractable != null && currentInteractable.TitleItem != null)
        {
            title = currentInteractable.TitleItem.GetName();
        }

        // Prio 2: Interactable.TitleOverride
        if (currentInteractable != null && string.IsNullOrEmpty(title) && !string.IsNullOrWhiteSpace(currentInteractable.TitleOverride))
        {
            title = currentInteractable.TitleOverride;
        }

        // Prio 3: Item-Name
        if (string.IsNullOrEmpty(title) && currentInteractable != null)
        {
            var item = currentInteractable.GetComponent<Item>();
            if (item != null) title = item.GetName();
        }
        // This step is also reached when the item has no Interactable at all.
        if (string.IsNullOrEmpty(title) && currentItem != null)
        {
            title = currentItem.GetName();
        }

        if (string.IsNullOrEmpty(title))
            title = "Interaction";

        titleLabel.text = title;
    }

    private void BuildButtons()
    {
        if (buttonContainer == null) return;

        // Removes leftovers before rebuilding, because the loop below only appends.
        buttonContainer.Clear();

        // Interaction-Quelle bestimmen
        List<Interaction> interactions = new List<Interaction>();

        // The interactable's list is copied, so appending Unequip and Drop below leaves it
        // unchanged; the buttons end up in the order own interactions, Unequip, Drop.
        if (currentInteractable != null && currentInteractable.Interactions != null && currentInteractable.Interactions.Count > 0)
        {
            interactions.AddRange(currentInteractable.Interactions);
        }

        // Falls aus Equipment: Unequip hinzufügen (falls definiert)
        if (currentFromEquipment && unequipInteraction != null)
        {
            interactions.Add(unequipInteraction);
        }

        // Drop immer als letzte Option hinzufügen (falls definiert)
        if (dropInteraction != null)
        {
            interactions.Add(dropInteraction);
        }

        // This happens with no interactable, no equipment origin and no drop interaction; the
        // container then stays empty.
        if (interactions.Count == 0)
            return;

        // Buttons bauen
        foreach (var inter in interactions)
        {
            // Entries are skipped in this order: null, excluded for the current popup kind, then
            // flagged hidden. Skipped entries leave no gap and no disabled button.
            if (inter == null) continue;

            // Exclusion prüfen
            if (IsExcluded(inter, currentFromEquipment))
            {
                continue;
            }

            // hidden-Flag berücksichtigen
            if (inter.state.HasFlag(Inter_State.hidden))
            {
                continue;
            }

            var btn = new Button();
            // Falls back to ToString when the interaction has no title.
            btn.text = string.IsNullOrEmpty(inter.Title) ? inter.ToString() : inter.Title;

            // USS-State-Klassen
            if (inter.state != Inter_State.none)
            {
                AddStateClasses(btn, inter.state);
            }

            // Aktivierbarkeit ableiten
            bool canExecute = !inter.state.HasFlag(Inter_State.disabled) && !inter.state.HasFlag(Inter_State.locked);
            // Disabled or locked interactions still appear with their state classes, but a
            // disabled button receives no clicks.
            btn.SetEnabled(canExecute);

            // Each lambda captures its own inter, because foreach declares a fresh variable per
            // iteration. The popup closes after the interaction runs, which also clears
            // currentItem.
            btn.clicked += () =>
            {
                inter.Execute(-1, -1f, "");
                ClosePopup();
            };

            buttonContainer.Add(btn);
        }
    }

    /// <summary>
    /// Adds one class per set flag, named state- plus the lowercase flag name; a state with locked
    /// and disabled gets state-locked and state-disabled. none is skipped because HasFlag(none) is
    /// true for every value.
    /// </summary>
    private void AddStateClasses(VisualElement element, Inter_State state)
    {
        // Wir gehen alle bekannten Flags durch und fügen eine passende USS-Klasse hinzu
        var values = Enum.GetValues(typeof(Inter_State));
        foreach (var v in values)
        {
            var flag = (Inter_State)v;
            if (flag == Inter_State.none)
                continue;

            if (state.HasFlag(flag))
            {
                // z.B. state-locked, state-disabled, state-important, ...
                string className = "state-" + flag.ToString().ToLower();
                element.AddToClassList(className);
            }
        }
    }

    private bool IsExcluded(Interaction interaction, bool fromEquipment)
    {
        if (interaction == null) return false;

        // Interactions without a resolvable Interaction_ScriptObj are never excluded.
        var scriptObj = GetInteractionScriptObj(interaction);
        if (scriptObj == null) return false;

        if (fromEquipment)
        {
            return equipmentExclusions != null && equipmentExclusions.Contains(scriptObj);
        }
        else
        {
            return inventoryExclusions != null && inventoryExclusions.Contains(scriptObj);
        }
    }

    // Cache für Reflection auf das Interaction_ScriptObj-Feld
    private static FieldInfo interactionScriptObjField;

    /// <summary>
    /// Versucht, aus einer Interaction-Instanz das zugrunde liegende Interaction_ScriptObj zu ermitteln.
    /// Funktioniert nur, wenn Interaction eine Referenz auf sein ScriptableObject hält.
    /// </summary>
    private Interaction_ScriptObj GetInteractionScriptObj(Interaction interaction)
    {
        if (interaction == null) return null;

        // The field is searched on the runtime type of the first interaction passed in, and the
        // FieldInfo is then reused for every later interaction across all instances, since it is
        // static. The first field whose type is Interaction_ScriptObj or derives from it is taken.
        if (interactionScriptObjField == null)
        {
            var type = interaction.GetType();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var f in fields)
            {
                if (typeof(Interaction_ScriptObj).IsAssignableFrom(f.FieldType))
                {
                    interactionScriptObjField = f;
                    break;
                }
            }
        }

        // When no such field exists, the cache stays null and the search repeats on the next call.
        if (interactionScriptObjField == null)
            return null;

        return interactionScriptObjField.GetValue(interaction) as Interaction_ScriptObj;
    }

    public void ClosePopup()
    {
        // Can be called with no popup open, in which case it only resets the fields; removal
        // happens only while the instance still has a parent.
        if (popupInstance != null && popupInstance.parent != null)
            popupInstance.RemoveFromHierarchy();

        popupInstance = null;
        popupRoot = null;
        titleLabel = null;
        buttonContainer = null;

        currentItem = null;
        currentInteractable = null;
    }

    // ================================================================
    // Buttons / Actions
    // ================================================================

    /// <summary>
    /// Wird vom Popup aufgerufen (oder per UI Button).
    /// </summary>
    public void OnDrop()
    {
        HandleDrop();
    }

    private void HandleDrop()
    {
        var inv = Inventory;
        // currentItem is set only by ShowPopup and cleared by ClosePopup, so these handlers act
        // only while a popup is open.
        if (inv == null || currentItem == null)
        {
            Debug.LogWarning("UIInventoryInteract: Drop ohne gültigen PlayerInventory oder Item.");
            return;
        }

        // The result of Drop is passed to SendDialog with dropInteraction; the popup is not closed
        // here.
        inv.Drop(currentItem).SendDialog(dropInteraction);
    }

    /// <summary>
    /// Wird vom Popup aufgerufen (oder per UI Button).
    /// </summary>
    public void OnUnequip()
    {
        HandleUnequip();
    }

    private void HandleUnequip()
    {
        var inv = Inventory;
        if (inv == null || currentItem == null)
        {
            Debug.LogWarning("UIInventoryInteract: Unequip ohne gültigen PlayerInventory oder Item.");
            return;
        }

        // Mirrors HandleDrop, with unequipInteraction passed to SendDialog.
        inv.UnequipToInventory(currentItem).SendDialog(unequipInteraction);
    }
}

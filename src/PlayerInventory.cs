/*
 * Keeps track of the player's equipment and fires events when it changes. There are seven direct
 * wearable slots, three gear slots whose wearables bring a GridContainer, four weapon slots and a
 * separate player pouch container. Equip picks a slot from the item's Wearable or from the weapon
 * rules. EquipAtSlot validates a requested slot. Both end in private setters that refuse occupied
 * slots and reparent the item under a slot anchor, and Unequip, DetachFromInventory and
 * UnequipToInventory undo this. Callers listen to OnInventoryChanged for any change,
 * OnContainerReplaced when a gear slot's container reference changes, and OnPouchChanged for the
 * pouch; MarkDirty batches changes into one event per frame.
 */
using System;
using UnityEngine;

/// <summary>
/// Zentrales Spieler-Inventar für BFW.
/// - Roots für Containment (Zentral-Parenting)
/// - Gear mit Container (Belt, Backpack, SidePouch)
/// - Direct-Slots für Waffen/Tools (zum Equippen)
/// - Funktionen zum Anlegen/Ablegen, Containerwechsel
/// </summary>
public class PlayerInventory : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; if a scene holds more than one PlayerInventory, this refers to the one
	/// whose Awake ran last.
	/// </summary>
	public static PlayerInventory instance;

	/// <summary>
	/// RegisterAnchors passes each new anchor set on to this controller, so it must be assigned
	/// before that call.
	/// </summary>
	[SerializeField]
	private WeaponSlotUseController slotUseController;

	// ───────────────────────────────────────
	// HEAD & PROTECTION (direkt, kein Container)
	// ───────────────────────────────────────

	[Header("Head & Protection")]
	[SerializeField] private Item helmet;
	/// <summary>
	/// Direct slots store only the item; unlike the gear slots, no container is bound alongside
	/// them.
	/// </summary>
	[SerializeField] private Item gogglesMask;
	[SerializeField] private Item vest;
	[SerializeField] private Item suit;
	[SerializeField] private Item gloves;
	[SerializeField] private Item pants;
	[SerializeField] private Item shoes;

	// ───────────────────────────────────────
	// GEAR MIT CONTAINER
	// ───────────────────────────────────────

	[Header("Gear with Container")]
	[SerializeField]
	private Item belt;
	/// <summary>
	/// Each gear item is paired with a runtime GridContainer field further down; Unequip and
	/// DetachEquipmentSlot clear both together.
	/// </summary>
	[SerializeField]
	private Item backpack;
	[SerializeField]
	private Item sidePouch;

	// ───────────────────────────────────────
	// WEAPONS / TOOLS (Direct-Slots)
	// ───────────────────────────────────────

	[Header("Weapons")]
	[SerializeField] private Item primaryA;

	/// <summary>
	/// Primary slots take two-hand and long-category items, secondary slots only one-hand or short
	/// ones; IsWeaponItemCompatible holds the exact rules.
	/// </summary>
	[SerializeField] private Item primaryB;

	[SerializeField] private Item secondaryA;

	[SerializeField] private Item secondaryB;

	// ───────────────────────────────────────
	// EQUIPMENT ANCHORS (für Slot-Anzeige / Mount)
	// ───────────────────────────────────────

	[Header("Equipment Slot Anchors (registriert zur Laufzeit)")]
	[SerializeField]
	private EquipmentAnchorSet anchors;

	// ───────────────────────────────────────
	// RUNTIME CONTAINERS
	// ───────────────────────────────────────

	[Header("Active Containers (runtime)")]

	[SerializeField]
	private GridContainer beltContainer;

	/// <summary>
	/// Set by BindWearableContainerToSlot or ReplaceContainer; can be null while the matching gear
	/// slot is filled, when the wearable supplied no GridContainer.
	/// </summary>
	[SerializeField]
	private GridContainer backpackContainer;

	[SerializeField]
	private GridContainer sidePouchContainer;

	// ───────────────────────────────────────
	// PLAYER POUCH (Root, kein Spieler-Bezug)
	// ───────────────────────────────────────

	[Header("Player Pouch (assign existing GridContainer in scene)")]
	[SerializeField]
	private GridContainer playerPouch;

	// ───────────────────────────────────────
	// OPTIONAL: Parent für Runtime-Containers
	// ───────────────────────────────────────

	[Header("Container Parent (optional for runtime-created gear containers)")]
	[SerializeField]
	private Transform containerParent;

	// ───────────────────────────────────────
	// EQUIPMENT PARENT
	// ───────────────────────────────────────

	[Tooltip("Parent-Transform für Items, die in Equipment-Slots ausgerüstet sind.")]
	[SerializeField]
	private Transform equipmentParent;

	// ───────────────────────────────────────
	// DRAGGING (optional)
	// ───────────────────────────────────────

	[SerializeField]
	private Item itemDragging;

	/// <summary>Feuert, wenn ein oder mehrere Items im Inventar geändert werden</summary>
	public event Action OnInventoryChanged;

	/// <summary>
	/// Raised with the gear slot whenever its container reference is set or cleared: on bind,
	/// ReplaceContainer, Unequip and DetachEquipmentSlot.
	/// </summary>
	public event Action<EquipmentSlot> OnContainerReplaced;

	/// <summary>
	/// Raised only from NotifyContainerContentsChanged, so code that edits a gear container's
	/// contents must call that method itself.
	/// </summary>
	public event Action<EquipmentSlot> OnContainerContentsChanged;

	/// <summary>
	/// Raised when MoveToPlayerPouch or UnequipToInventory places into the pouch, and when
	/// DetachFromInventory removes an item from it.
	/// </summary>
	public event Action OnPouchChanged;
	
	/// <summary>
	/// Set by BeginDragging and cleared by EndDragging only when the same item is passed.
	/// </summary>
	public Item ItemDragging => itemDragging;

	private void Awake()
	{
		instance = this;
	}

	// ───────────────────────────────────────
	// PUBLIC ACCESSORS
	// ───────────────────────────────────────

	public GridContainer GetPlayerPouch() => playerPouch;

	/// <summary>Get runtime container for a gear slot (Belt, Backpack, SidePouch).</summary>
	public GridContainer GetContainer(EquipmentSlot slot)
	{
		// Returns null for every non-gear slot, and UnequipToInventory relies on that null to mean
		// the slot has no container of its own.
		switch (slot)
		{
		case EquipmentSlot.Belt:
			return beltContainer;
		case EquipmentSlot.Backpack:
			return backpackContainer;
		case EquipmentSlot.SidePouch:
			return sidePouchContainer;
		default:
			return null;
		}
	}

	/// <summary>Get equipped item for any slot (direct or gear).</summary>
	public Item Get(EquipmentSlot slot)
	{
		// Null means either an empty slot or a slot value not listed here; for example,
		// Get(EquipmentSlot.Head) is always null.
		switch (slot)
		{
		// Direct slots
		case EquipmentSlot.Helmet:
			return helmet;
		case EquipmentSlot.GogglesMask:
			return gogglesMask;
		case EquipmentSlot.Vest:
			return vest;
		case EquipmentSlot.Suit:
			return suit;
		case EquipmentSlot.Gloves:
			return gloves;
		case EquipmentSlot.Pants:
			return pants;
		case EquipmentSlot.Shoes:
			return shoes;
		// Gear with Container
		case EquipmentSlot.Belt:
			return belt;
		case EquipmentSlot.Backpack:
			return backpack;
		case EquipmentSlot.SidePouch:
			return sidePouch;
		// Weapons
		case EquipmentSlot.PrimaryA:
			return primaryA;
		case EquipmentSlot.PrimaryB:
			return primaryB;
		case EquipmentSlot.SecondaryA:
			return secondaryA;
		case EquipmentSlot.SecondaryB:
			return secondaryB;
		default:
			return null;
		}
	}

	// ───────────────────────────────────────
	// PLAYER POUCH OPERATIONS
	// ───────────────────────────────────────

	/// <summary>Try to move item into PlayerPouch using auto-placement.</summary>
	public bool MoveToPlayerPouch(Item item)
	{
		// Does not clear any equipment slot that holds the item; UnequipToInventory does that and
		// then places the item.
		if (item == null || playerPouch == null)
			return false;
		// Placement takes two steps: TryFindSpot picks section, position and rotation, then
		// TryPlace commits them. No spot means false with no events.
		if (playerPouch.TryFindSpot(item, out string section, out Vector2Int pos, out bool rot))
		{
			bool ok = playerPouch.TryPlace(item, section, pos, rot);
			if (ok)
			{
				// Pouch listeners hear first, then the general inventory listeners.
				OnPouchChanged?.Invoke();
				OnInventoryChanged?.Invoke();
			}
			return ok;
		}
		return false;
	}

	// ───────────────────────────────────────
	// EQUIP / UNEQUIP
	// ───────────────────────────────────────

	/// <summary>Equip item to its automatic slot (Wearable.Slot or weapon logic).</summary>
	public bool Equip(Item item)
	{
		// The Wearable check comes first, so an item carrying both a Wearable and a Weapon goes to
		// wearable.Slot and never to a weapon slot.
		if (item == null)
			return false;
		Wearable wearable = item.GetComponent<Wearable>();
                if (wearable != null)
                {
                        bool ok = EquipWearableToSlot(item, wearable.Slot);
                        if (ok)
                                OnInventoryChanged?.Invoke();
                        return ok;
                }
                // Weapon-like only decides the routing; EquipWeaponAuto then checks each candidate
                // slot for compatibility.
                if (IsWeaponLikeItem(item))
                {
                        bool okWeapon = EquipWeaponAuto(item);
                        if (okWeapon)
                                OnInventoryChanged?.Invoke();
                        return okWeapon;
                }
                Debug.LogWarning("Equip: Item ist weder Wearable noch Weapon/Tool für Waffenslots.");
                return false;
	}

	/// <summary>Equip item to a specific slot.</summary>
	public bool EquipAtSlot(EquipmentSlot slot, Item item)
	{
		if (item == null)
			return false;
		Wearable wearable = item.GetComponent<Wearable>();
                // Weapon slots are checked before the Wearable, so for a weapon slot only the
                // weapon rules count, even for a wearable item.
                if (IsWeaponSlot(slot))
                {
                        if (!IsWeaponItemCompatible(item, slot))
                        {
                                Debug.LogWarning($"EquipAtSlot({slot}): Item ist für diesen Waffenslot nicht kompatibel.");
                                return false;
                        }
                        bool okWeapon = EquipWeaponAtSlot(item, slot);
                        if (okWeapon)
                                OnInventoryChanged?.Invoke();
                        return okWeapon;
                }
                if (wearable == null)
                {
                        Debug.LogWarning($"EquipAtSlot({slot}): Item ist kein Wearable.");
                        return false;
                }
                // The Wearable's own slot must match exactly; for example, a wearable for Backpack
                // requested at Belt is refused here.
                if (wearable.Slot != slot)
                {
                        Debug.LogWarning($"EquipAtSlot: Wearable ist für {wearable.Slot}, nicht {slot}.");
                        return false;
                }
                bool okWear = EquipWearableToSlot(item, slot);
                if (okWear)
                        OnInventoryChanged?.Invoke();
                return okWear;
	}

	/// <summary>
	/// Unequip an item from a specific slot. Does NOT destroy the Item.
	/// Containers are removed only if they are empty, unless force is set.
	/// Returns the unequipped item (or null).
	/// </summary>
	public Item Unequip(EquipmentSlot slot, bool force = false, bool byPlayer = false)
	{
		// removed stays null for an empty slot or an unlisted slot value; then nothing is
		// reparented and no event fires from the final checks.
		Item removed = null;
		switch (slot)
		{
		// Direct slots
		case EquipmentSlot.Helmet:
			removed = helmet;
			helmet = null;
			break;
		case EquipmentSlot.GogglesMask:
			removed = gogglesMask;
			gogglesMask = null;
			break;
		case EquipmentSlot.Vest:
			removed = vest;
			vest = null;
			break;
		case EquipmentSlot.Suit:
			removed = suit;
			suit = null;
			break;
		case EquipmentSlot.Gloves:
			removed = gloves;
			gloves = null;
			break;
		case EquipmentSlot.Pants:
			removed = pants;
			pants = null;
			break;
		case EquipmentSlot.Shoes:
			removed = shoes;
			shoes = null;
			break;
		// Gear with Container
		case EquipmentSlot.Belt:
			// A refusal returns null with nothing changed, the same return value as for an empty
			// slot.
			if (!CanRemoveContainerSlot(beltContainer, force, "Belt"))
				return null;
			removed = belt;
			belt = null;
			// Only the reference is dropped; the container's GameObject is not touched here.
			beltContainer = null;
			// These fire even when the slot was empty, because the container check passes for a
			// null container; Unequip(Belt) on an empty belt still raises both events.
			OnContainerReplaced?.Invoke(EquipmentSlot.Belt);
			OnInventoryChanged?.Invoke();
			break;
		case EquipmentSlot.Backpack:
			if (!CanRemoveContainerSlot(backpackContainer, force, "Backpack"))
				return null;
			removed = backpack;
			backpack = null;
			backpackContainer = null;
			OnContainerReplaced?.Invoke(EquipmentSlot.Backpack);
			OnInventoryChanged?.Invoke();
			break;
		case EquipmentSlot.SidePouch:
			if (!CanRemoveContainerSlot(sidePouchContainer, force, "SidePouch"))
				return null;
			removed = sidePouch;
			sidePouch = null;
			sidePouchContainer = null;
			OnContainerReplaced?.Invoke(EquipmentSlot.SidePouch);
			OnInventoryChanged?.Invoke();
			break;
		// Weapons
		case EquipmentSlot.PrimaryA:
			removed = primaryA;
			primaryA = null;
			break;
		case EquipmentSlot.PrimaryB:
			removed = primaryB;
			primaryB = null;
			break;
		case EquipmentSlot.SecondaryA:
			removed = secondaryA;
			secondaryA = null;
			break;
		case EquipmentSlot.SecondaryB:
			removed = secondaryB;
			secondaryB = null;
			break;
		}
		if (removed != null)
			MoveItemOutOfEquipmentRoot(removed);
		// Container slots already fired OnInventoryChanged inside the switch, so it is skipped
		// here to avoid firing twice.
		if (removed != null && !IsContainerSlot(slot))
			OnInventoryChanged?.Invoke();
		return removed;
	}

	// ───────────────────────────────────────
	// INTERNALS: Container management
	// ───────────────────────────────────────

	private bool CanRemoveContainerSlot(GridContainer cont, bool force, string label)
	{
		// A null container counts as removable. With force, the contents are not inspected at all.
		if (cont == null)
			return true;
		// Null Sections counts as empty. Otherwise one non-empty section is enough to refuse; for
		// example, section counts 0, 0, 2 log a warning and return false.
		if (!force && cont.Sections != null)
		{
			for (int i = 0; i < cont.Sections.Count; i++)
			{
				if (cont.Sections[i].Count > 0)
				{
					Debug.LogWarning(label + "-Container ist nicht leer. Unequip verweigert.");
					return false;
				}
			}
		}
		return true;
	}

        /// <summary>
        /// Does not compare wearable.Slot with slot; EquipAtSlot checks that, and Equip passes
        /// wearable.Slot itself.
        /// </summary>
        private bool EquipWearableToSlot(Item item, EquipmentSlot slot)
        {
                Wearable wearable = item.GetComponent<Wearable>();
                if (wearable == null)
                        return false;
                // No swapping: an occupied slot must be emptied first.
                if (Get(slot) != null)
                {
                        Debug.LogWarning($"EquipWearableToSlot: Slot {slot} ist bereits belegt.");
                        return false;
                }
                switch (slot)
                {
                case EquipmentSlot.Helmet:
                        helmet = item;
                        break;
                case EquipmentSlot.GogglesMask:
                        gogglesMask = item;
                        break;
                case EquipmentSlot.Vest:
                        vest = item;
                        break;
                case EquipmentSlot.Suit:
                        suit = item;
                        break;
                case EquipmentSlot.Gloves:
                        gloves = item;
                        break;
                case EquipmentSlot.Pants:
                        pants = item;
                        break;
                case EquipmentSlot.Shoes:
                        shoes = item;
                        break;
                case EquipmentSlot.Belt:
                        belt = item;
                        // When the wearable provides no container, the slot's container field
                        // keeps whatever value it had.
                        if (wearable.ProvidesContainer)
                                BindWearableContainerToSlot(EquipmentSlot.Belt, wearable, fireEvent: true);
                        break;
                case EquipmentSlot.Backpack:
                        backpack = item;
                        if (wearable.ProvidesContainer)
                                BindWearableContainerToSlot(EquipmentSlot.Backpack, wearable, fireEvent: true);
                        break;
                case EquipmentSlot.SidePouch:
                        sidePouch = item;
                        if (wearable.ProvidesContainer)
                                BindWearableContainerToSlot(EquipmentSlot.SidePouch, wearable, fireEvent: true);
                        break;
                default:
                        Debug.LogWarning($"EquipWearableToSlot: Slot {slot} nicht unterstützt.");
                        return false;
                }
                // Reparenting runs after the field is set, because MoveItemToEquipmentRoot finds
                // the anchor through TryFindEquipmentSlotOfItem, which reads these fields.
                MoveItemToEquipmentRoot(item);
                return true;
        }

        /// <summary>
        /// Prefers the wearable's RuntimeContainer and otherwise takes the first GridContainer
        /// found on the wearable or its children. If none is found it logs, leaves the field
        /// unchanged and fires nothing.
        /// </summary>
        private void BindWearableContainerToSlot(EquipmentSlot slot, Wearable wearable, bool fireEvent)
        {
                if (wearable == null)
                        return;
                GridContainer cont = null;
                if (wearable.RuntimeContainer != null)
                        cont = wearable.RuntimeContainer;
                else
                        cont = wearable.GetComponentInChildren<GridContainer>();
                if (cont == null)
                {
                        Debug.LogWarning($"PlayerInventory: Wearable {wearable.name} am Slot {slot} liefert keinen GridContainer.");
                        return;
                }
                switch (slot)
                {
                case EquipmentSlot.Belt:
                        beltContainer = cont;
                        break;
                case EquipmentSlot.Backpack:
                        backpackContainer = cont;
                        break;
                case EquipmentSlot.SidePouch:
                        sidePouchContainer = cont;
                        break;
                // A non-gear slot returns here without binding or events.
                default:
                        return;
                }
                if (fireEvent)
                {
                        OnContainerReplaced?.Invoke(slot);
                        OnInventoryChanged?.Invoke();
                }
        }

	private bool IsWeaponSlot(EquipmentSlot slot)
	{
		return slot == EquipmentSlot.PrimaryA || slot == EquipmentSlot.PrimaryB || slot == EquipmentSlot.SecondaryA || slot == EquipmentSlot.SecondaryB;
	}

        private bool IsContainerSlot(EquipmentSlot slot)
        {
                return slot == EquipmentSlot.Belt || slot == EquipmentSlot.Backpack || slot == EquipmentSlot.SidePouch;
        }

        /// <summary>
        /// True for any item with a Weapon component, or else for one of the four weapon or tool
        /// categories.
        /// </summary>
        private bool IsWeaponLikeItem(Item item)
        {
                if (item == null)
                        return false;
                bool hasWeapon = item.GetComponent<Weapon>() != null;
                if (hasWeapon)
                        return true;
                ItemCategory category = item.Category;
                return category == ItemCategory.Weapon
                        || category == ItemCategory.WeaponLong
                        || category == ItemCategory.Tool
                        || category == ItemCategory.ToolLong;
        }

        /// <summary>
        /// Worked cases: a WeaponLong item at SecondaryA fails right away; an item with no Weapon
        /// and category Tool fits any weapon slot; a TwoHand weapon fits only primaries; a OneHand
        /// weapon outside the four categories fits only secondaries.
        /// </summary>
        private bool IsWeaponItemCompatible(Item item, EquipmentSlot slot)
        {
                if (item == null || !IsWeaponSlot(slot))
                        return false;
                Weapon weapon = item.GetComponent<Weapon>();
                ItemCategory cat = item.Category;
                bool isLongWeaponCategory = cat == ItemCategory.WeaponLong || cat == ItemCategory.ToolLong;
                bool isShortWeaponCategory = cat == ItemCategory.Weapon || cat == ItemCategory.Tool;
                bool isPrimarySlot = slot == EquipmentSlot.PrimaryA || slot == EquipmentSlot.PrimaryB;
                bool isSecondarySlot = slot == EquipmentSlot.SecondaryA || slot == EquipmentSlot.SecondaryB;
                if (isLongWeaponCategory && !isPrimarySlot)
                        return false; // Rifles/LMGs nur in Primary
                // With no Weapon component, the category alone decides.
                if (weapon == null)
                {
                        if (!isLongWeaponCategory && !isShortWeaponCategory)
                                return false;
                        if (isShortWeaponCategory)
                                return isPrimarySlot || isSecondarySlot;
                        return isPrimarySlot;
                }
                if (weapon.HandType == WeaponHandType.TwoHand)
                {
                        return isPrimarySlot;
                }
                if (weapon.HandType == WeaponHandType.OneHand)
                {
                        if (isLongWeaponCategory)
                                return isPrimarySlot;
                        if (isShortWeaponCategory)
                                return isPrimarySlot || isSecondarySlot;
                        // One-hand items that are neither long nor short category go only to
                        // secondary slots.
                        return isSecondarySlot;
                }
                // Any other HandType value is incompatible everywhere.
                return false;
        }

        /// <summary>
        /// Long-category or two-hand items try only PrimaryA and then PrimaryB. Everything else
        /// tries SecondaryA, SecondaryB, PrimaryA, PrimaryB in that order; for example, a one-hand
        /// pistol with both secondaries taken lands in PrimaryA.
        /// </summary>
        private bool EquipWeaponAuto(Item item)
        {
                if (item == null)
                        return false;
                Weapon weapon = item.GetComponent<Weapon>();
                ItemCategory cat = item.Category;
                bool isLongWeaponCategory = cat == ItemCategory.WeaponLong || cat == ItemCategory.ToolLong;
                bool isShortWeaponCategory = cat == ItemCategory.Weapon || cat == ItemCategory.Tool;
                // The hand type counts only when a Weapon component exists; category-only items
                // prefer primary only if their category is long.
                bool preferPrimary = isLongWeaponCategory || (weapon != null && weapon.HandType == WeaponHandType.TwoHand);
                if (preferPrimary)
                {
                        if (primaryA == null && IsWeaponItemCompatible(item, EquipmentSlot.PrimaryA))
                                return EquipWeaponAtSlot(item, EquipmentSlot.PrimaryA);
                        if (primaryB == null && IsWeaponItemCompatible(item, EquipmentSlot.PrimaryB))
                                return EquipWeaponAtSlot(item, EquipmentSlot.PrimaryB);
                }
                else
                {
                        if (secondaryA == null && IsWeaponItemCompatible(item, EquipmentSlot.SecondaryA))
                                return EquipWeaponAtSlot(item, EquipmentSlot.SecondaryA);
                        if (secondaryB == null && IsWeaponItemCompatible(item, EquipmentSlot.SecondaryB))
                                return EquipWeaponAtSlot(item, EquipmentSlot.SecondaryB);
                        if (primaryA == null && IsWeaponItemCompatible(item, EquipmentSlot.PrimaryA))
                                return EquipWeaponAtSlot(item, EquipmentSlot.PrimaryA);
                        if (primaryB == null && IsWeaponItemCompatible(item, EquipmentSlot.PrimaryB))
                                return EquipWeaponAtSlot(item, EquipmentSlot.PrimaryB);
                }
                // Reached when every tried slot was occupied or incompatible.
                Debug.LogWarning("EquipWeaponAuto: Kein passender freier Waffen-Slot gefunden.");
                return false;
        }

        private bool EquipWeaponAtSlot(Item item, EquipmentSlot slot)
        {
                // Compatibility is checked again so that direct callers such as EquipAtSlot and
                // the rollback get the same rules.
                if (!IsWeaponItemCompatible(item, slot))
                        return false;
                // No swapping: an occupied weapon slot must be emptied first.
                if (Get(slot) != null)
                {
                        Debug.LogWarning($"EquipWeaponAtSlot: Slot {slot} ist bereits belegt.");
                        return false;
                }
                switch (slot)
                {
                case EquipmentSlot.PrimaryA:
                        primaryA = item;
                        break;
                case EquipmentSlot.PrimaryB:
                        primaryB = item;
                        break;
                case EquipmentSlot.SecondaryA:
                        secondaryA = item;
                        break;
                case EquipmentSlot.SecondaryB:
                        secondaryB = item;
                        break;
                default:
                        Debug.LogWarning($"EquipWeaponAtSlot: Slot {slot} nicht unterstützt.");
                        return false;
                }
                MoveItemToEquipmentRoot(item);
                return true;
        }

	// ───────────────────────────────────────
	// CONTAINER REPLACEMENT (workflow)
	// ───────────────────────────────────────

	/// <summary>
	/// Replace container at a gear slot.
	/// Triggers OnContainerReplaced event.
	/// </summary>
	public void ReplaceContainer(EquipmentSlot slot, GridContainer newContainer)
	{
		// Only the container reference changes; the gear item field stays as it is. Null clears
		// the container, and a non-gear slot returns without events.
		switch (slot)
		{
		case EquipmentSlot.Belt:
			beltContainer = newContainer;
			break;
		case EquipmentSlot.Backpack:
			backpackContainer = newContainer;
			break;
		case EquipmentSlot.SidePouch:
			sidePouchContainer = newContainer;
			break;
		default:
			return;
		}
		OnContainerReplaced?.Invoke(slot);
		OnInventoryChanged?.Invoke();
	}

	/// <summary>
	/// Call AFTER you mutated contents inside one of the Gear Containers.
	/// Triggers OnContainerContentsChanged.
	/// </summary>
	public void NotifyContainerContentsChanged(EquipmentSlot slot)
	{
		// The slot is passed through unchecked, so any slot value reaches listeners.
		OnContainerContentsChanged?.Invoke(slot);
		OnInventoryChanged?.Invoke();
	}

	/// <summary>
	/// Set by MarkDirty; many calls within one frame collapse into a single OnInventoryChanged in
	/// LateUpdate.
	/// </summary>
	private bool dirty;

	public void MarkDirty() => dirty = true;

	private void LateUpdate()
	{
		if (!dirty) return;
		// Cleared before invoking, so a handler that calls MarkDirty gets one more event next
		// frame instead of having its flag wiped.
		dirty = false;
		OnInventoryChanged?.Invoke();
	}

	// ───────────────────────────────────────
	// DRAGGING (optional)
	// ───────────────────────────────────────

	/// <summary>Start dragging an item (e.g. from slot preview).</summary>
	public void BeginDragging(Item item)
	{
		// Replaces any item already being dragged.
		itemDragging = item;
	}

	/// <summary>End dragging and clear if matching.</summary>
	public void EndDragging(Item item)
	{
		// A call for a different item leaves the current drag untouched.
		if (itemDragging == item)
			itemDragging = null;
	}
	
	/// <summary>
	/// Repeats EquipAtSlot's checks but ignores whether the slot is occupied, so true does not
	/// guarantee that EquipAtSlot succeeds.
	/// </summary>
	public bool CanEquipAtSlot(EquipmentSlot slot, Item item)
	{
		if (item == null)
			return false;
                if (IsWeaponSlot(slot))
                        return IsWeaponItemCompatible(item, slot);
                Wearable wearable = item.GetComponent<Wearable>();
                if (wearable == null)
                        return false;
                return wearable.Slot == slot;
	}
	
        private void MoveItemToEquipmentRoot(Item item)
        {
                if (item == null)
                        return;
                Transform parent = null;
                EquipmentSlot slot;
                // The parent is the registered anchor for the item's slot, then equipmentParent,
                // then this transform, each used only when the one before it is null.
                if (TryFindEquipmentSlotOfItem(item, out slot) && anchors != null)
                        parent = anchors.GetAnchor(slot);
                if (parent == null)
                        parent = equipmentParent != null ? equipmentParent : transform;
                Transform t = item.transform;
                // Local values are reset right after, so the item sits exactly at the parent's
                // origin with unit scale.
                t.SetParent(parent, false);
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                // Also reactivates items deactivated earlier, such as one re-equipped by the
                // rollback in UnequipToInventory.
                if (!item.gameObject.activeSelf)
                        item.gameObject.SetActive(true);
        }

        private void MoveItemOutOfEquipmentRoot(Item item)
        {
                if (item == null)
                        return;
                Transform t = item.transform;
                // Only items somewhere under equipmentParent are moved; an item under an anchor
                // outside that hierarchy stays where it is. The item stays active and is not
                // destroyed.
                if (equipmentParent != null && t.IsChildOf(equipmentParent))
                {
                        t.SetParent(transform, false);
                        t.localPosition = Vector3.zero;
                        t.localRotation = Quaternion.identity;
                        t.localScale = Vector3.one;
                }
        }

        /// <summary>
        /// Vollständiges Inventar des Spielers leeren: Container/Slots zerstören.
        /// </summary>
        public void Clear()
        {
                // Unequips everything with force first; unequipped items stay alive. Then the
                // GameObjects of any gear container still referenced and of the player pouch are
                // destroyed.
                UnequipAll();
                if (beltContainer != null)
                        Destroy(beltContainer.gameObject);
                if (backpackContainer != null)
                        Destroy(backpackContainer.gameObject);
                if (sidePouchContainer != null)
                        Destroy(sidePouchContainer.gameObject);
                beltContainer = null;
                backpackContainer = null;
                sidePouchContainer = null;
                if (playerPouch != null)
                        Destroy(playerPouch.gameObject);
                // After Clear, GetPlayerPouch returns null and MoveToPlayerPouch returns false
                // until a pouch is assigned again.
                playerPouch = null;
                OnInventoryChanged?.Invoke();
	}
	
	/// <summary>
	/// force defaults to true, so filled gear containers are removed too; with false they stay
	/// equipped. Each Unequip raises its own events, so one call can fire many OnInventoryChanged
	/// events.
	/// </summary>
	public void UnequipAll(bool force = true)
	{
		Unequip(EquipmentSlot.Helmet, force);
		Unequip(EquipmentSlot.GogglesMask, force);
		Unequip(EquipmentSlot.Vest, force);
		Unequip(EquipmentSlot.Suit, force);
		Unequip(EquipmentSlot.Gloves, force);
		Unequip(EquipmentSlot.Pants, force);
		Unequip(EquipmentSlot.Shoes, force);

		Unequip(EquipmentSlot.Belt, force);
		Unequip(EquipmentSlot.Backpack, force);
		Unequip(EquipmentSlot.SidePouch, force);

		Unequip(EquipmentSlot.PrimaryA, force);
		Unequip(EquipmentSlot.PrimaryB, force);
		Unequip(EquipmentSlot.SecondaryA, force);
		Unequip(EquipmentSlot.SecondaryB, force);
	}
	
	public bool TryFindEquipmentSlotOfItem(Item item, out EquipmentSlot slot)
	{
		// On failure slot is Head, a value that Get maps to null, so callers must check the return
		// value.
		slot = EquipmentSlot.Head;
		if (item == null)
			return false;
		EquipmentSlot[] all = new EquipmentSlot[]
		{
			EquipmentSlot.Helmet,
			EquipmentSlot.GogglesMask,
			EquipmentSlot.Vest,
			EquipmentSlot.Suit,
			EquipmentSlot.Gloves,
			EquipmentSlot.Pants,
			EquipmentSlot.Shoes,
			EquipmentSlot.Belt,
			EquipmentSlot.Backpack,
			EquipmentSlot.SidePouch,
			EquipmentSlot.PrimaryA,
			EquipmentSlot.PrimaryB,
			EquipmentSlot.SecondaryA,
			EquipmentSlot.SecondaryB
		};
		// Scans in a fixed order and returns the first slot holding the item, so if one item sits
		// in two slots the earlier one in this list wins.
		foreach (var s in all)
		{
			if (Get(s) == item)
			{
				slot = s;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clears the field only: no reparenting, no OnInventoryChanged and no emptiness check on
	/// containers. The callers decide those.
	/// </summary>
	private void DetachEquipmentSlot(EquipmentSlot slot)
	{
		switch (slot)
		{
		case EquipmentSlot.Helmet: helmet = null; break;
		case EquipmentSlot.GogglesMask: gogglesMask = null; break;
		case EquipmentSlot.Vest: vest = null; break;
		case EquipmentSlot.Suit: suit = null; break;
		case EquipmentSlot.Gloves: gloves = null; break;
		case EquipmentSlot.Pants: pants = null; break;
		case EquipmentSlot.Shoes: shoes = null; break;
		case EquipmentSlot.Belt:
			belt = null;
			beltContainer = null;
			OnContainerReplaced?.Invoke(EquipmentSlot.Belt);
			break;
		case EquipmentSlot.Backpack:
			backpack = null;
			backpackContainer = null;
			OnContainerReplaced?.Invoke(EquipmentSlot.Backpack);
			break;
		case EquipmentSlot.SidePouch:
			sidePouch = null;
			sidePouchContainer = null;
			OnContainerReplaced?.Invoke(EquipmentSlot.SidePouch);
			break;
		case EquipmentSlot.PrimaryA: primaryA = null; break;
		case EquipmentSlot.PrimaryB: primaryB = null; break;
		case EquipmentSlot.SecondaryA: secondaryA = null; break;
		case EquipmentSlot.SecondaryB: secondaryB = null; break;
		}
	}

        /// <summary>
        /// Does not clear an equipment slot or container entry; DetachFromInventory does that part.
        /// </summary>
        public bool Drop(Item item)
        {
                if (item == null)
                        return false;
                PlacementManager placement = PlacementManager.Instance;
                if (placement == null)
                {
                        Debug.LogWarning("PlayerInventory.Drop: PlacementManager.Instance ist null.");
                        return false;
                }
                // Falls back to this transform when the placement manager has no origin.
                Transform origin = placement.placementOrigin != null ? placement.placementOrigin : transform;
                bool alreadyHasRigidbody = item.GetComponent<Rigidbody>() != null;
                if (alreadyHasRigidbody)
                {
                        Vector3 dropPos = origin.position;
                        // Only the origin's yaw is kept, so the item lands upright whatever the
                        // origin's tilt.
                        Quaternion dropRot = Quaternion.Euler(0f, origin.eulerAngles.y, 0f);
                        item.Place(dropPos, dropRot);
                        Rigidbody rb = item.GetComponent<Rigidbody>();
                        if (rb != null)
                        {
                                rb.isKinematic = false;
                                rb.useGravity = true;
                                rb.constraints = RigidbodyConstraints.None;
                        }
                        // The true argument includes colliders on inactive children.
                        foreach (Collider c in item.GetComponentsInChildren<Collider>(true))
                                c.enabled = true;
                        return true;
                }
                // Items without a Rigidbody go through the placement preview, which is updated
                // from the origin and then confirmed or cancelled.
                placement.StartPlacing(item);
                placement.UpdatePreviewFromOrigin();
                if (!placement.IsValidPlacement)
                {
                        // An invalid spot cancels the preview and returns false, so the drop does
                        // not happen.
                        placement.Cancel();
                        return false;
                }
                placement.Confirm();
                return true;
        }

// ───────────────────────────────────────
// UNEQUIP NACH INVENTAR VERSCHIEBEN
// ───────────────────────────────────────

/// <summary>
/// Nimmt das gegebene Item aus dem Equipment und legt es in ein Inventar-
/// Container (Pouch, Belt, Backpack, SidePouch). Gibt true zurück, wenn
/// das Item in ein Inventar gelegt wurde, ansonsten false.
/// </summary>
public bool UnequipToInventory(Item item)
{
	if (item == null)
		return false;

	// 1) Equipment-Slot bestimmen (nur zum Loslassen, nicht zum Zerstören)
	EquipmentSlot slot;
	if (!TryFindEquipmentSlotOfItem(item, out slot))
	{
		Debug.LogWarning("UnequipToInventory: Item ist nicht in einem Equipment-Slot.");
		return false;
	}

	// eigener Container (Belt, Backpack, SidePouch): nur leer, und nie in sich selbst
	GridContainer own = GetContainer(slot);
	// The item's own container must be empty, and force is never used here.
	if (!CanRemoveContainerSlot(own, false, slot.ToString()))
		return false;

	// 2) Kandidaten-Container in sinnvoller Reihenfolge
	GridContainer[] candidates =
	{
		playerPouch,
		beltContainer,
		backpackContainer,
		sidePouchContainer
	};

	foreach (var cont in candidates)
	{
		// Skipping own keeps a bag from being placed inside itself.
		if (cont == null || cont == own)
			continue;

		// prüfe, ob das Item in diesen Container passt
		if (cont.TryFindSpot(item, out string section, out Vector2Int pos, out bool rot))
		{
			// wir haben einen Spot -> Slot lösen, Item deaktivieren und platzieren
			DetachEquipmentSlot(slot);
			// The slot is cleared and the item deactivated before TryPlace; this method does not
			// reparent the item itself.
			item.gameObject.SetActive(false);

			if (!cont.TryPlace(item, section, pos, rot))
			{
				Debug.LogWarning("UnequipToInventory: TryPlace schlug fehl, re-equip Item.");
				// Rollback
				EquipAtSlot(slot, item);
				item.gameObject.SetActive(true);
				return false;
			}

			if (cont == playerPouch)
				OnPouchChanged?.Invoke();

			// Any equipment slot cleared goes out only as this event; OnContainerReplaced already
			// fired inside DetachEquipmentSlot for gear slots.
			OnInventoryChanged?.Invoke();
			return true;
		}
	}

	// Kein freier Spot gefunden
	return false;
}

/// <summary>
/// Clears the equipment slot if the item has one and removes it from item.Container. Events fire
/// only for changes to slots or to the inventory's own containers.
/// </summary>
public void DetachFromInventory(Item item)
	{
		if (item == null)
			return;
		bool changed = false;
		bool pouchChanged = false;
		EquipmentSlot slot;
		if (TryFindEquipmentSlotOfItem(item, out slot))
		{
			DetachEquipmentSlot(slot);
			changed = true;
		}
		GridContainer cont = item.Container;
		if (cont != null)
		{
			// Only the inventory's own containers count as a change.
			if (cont == playerPouch || cont == beltContainer || cont == backpackContainer || cont == sidePouchContainer)
			{
				if (cont.Remove(item))
				{
					changed = true;
					if (cont == playerPouch)
						pouchChanged = true;
				}
			}
			else
			{
				// A container outside this inventory is emptied of the item silently; its result
				// is ignored and no event fires.
				cont.Remove(item);
			}
		}
		if (pouchChanged)
			OnPouchChanged?.Invoke();
		if (changed)
                	OnInventoryChanged?.Invoke();
	}
	
	/// <summary>
	/// Items already equipped stay under their old parents until MoveItemToEquipmentRoot runs for
	/// them again.
	/// </summary>
	public void RegisterAnchors(EquipmentAnchorSet set)
	{
		anchors = set;
		slotUseController.SetAnchors(set);
        }
}

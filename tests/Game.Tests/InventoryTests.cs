/*
 * Exercises the player inventory: grid placement and rotation in containers, taking items from the
 * world (equip, stack, stow or report full), equipment anchors and bag containers, the inventory
 * UI's tiles, drag and drop and pop-up, and drawing and holstering weapons. Boot builds the scene
 * holding PlayerInventory and its UI. Player adds a body whose anchor set registers the slots and
 * rigged hands. Item assembles an item GameObject with fields set by name through BootScene.Set.
 * The tests call inventory methods or simulate input and pointer events, then check containers,
 * grid positions, parents and UI classes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using S = EquipmentSlot;
using C = ItemCategory;

// Boot scene: PlayerInventory, pouch, inventory UI (host/InventoryScene.cs); level: the player's body, the items.
public class InventoryTests
{
    static PlayerInventory Inv => PlayerInventory.instance;
    /// <summary>
    /// Resolved on each access. After Inv.Clear it returns null, and Backpack returns null while no
    /// bag is worn.
    /// </summary>
    static GridContainer Pouch => Inv.GetPlayerPouch();
    static GridContainer Backpack => Inv.GetContainer(S.Backpack);
    static void Press(string action) => InputStandIn.Press(Object.FindFirstObjectByType<PlayerInput>().actions, action);
    static VisualElement Find(string name) => UIStandIn.Find(name);
    /// <summary>
    /// The Container child of a slot in the equipment view, where the empty, accept and decline
    /// classes land.
    /// </summary>
    static VisualElement Slot(string name) => Find("Equipment").Q(name).Q("Container");

    /// <summary>The player's body: an anchor per slot and rigged hands, registered by its EquipmentAnchorRegister.</summary>
    static EquipmentAnchorSet Player()
    {
        var body = new GameObject("Player");
        body.SetActive(false);
        var set = new EquipmentAnchorSet();
        // There are 18 anchors. Only the first two, the hands, get a Rig and position and rotation
        // constraints.
        var names = "handR handL handSlotR handSlotL helmet gogglesMask suit vest gloves pants shoes belt backpack sidePouch primaryA primaryB secondaryA secondaryB".Split(' ');
        for (int i = 0; i < names.Length; i++)
        {
            var a = BootScene.Obj(body, names[i], i < 2 ? new[] { typeof(Rig), typeof(PositionConstraint), typeof(RotationConstraint) } : new System.Type[0]);
            // Anchors are spaced 0.1 m apart in x. The hands and hand slots (indices 0-3) sit 0.4
            // m in front, the rest 0.3 m behind. For example, helmet (index 4) is at (0.4, 1,
            // -0.3).
            a.transform.localPosition = new Vector3(i * 0.1f, 1f, i < 4 ? 0.4f : -0.3f);
            BootScene.Set(set, names[i], a.transform);
        }
        // The register gets the filled set before the body activates, so it starts with every
        // anchor already set.
        BootScene.Set(body.AddComponent<EquipmentAnchorRegister>(), "anchors", set);
        body.SetActive(true);
        return set;
    }

    /// <summary>An item as its prefab is: Item, an Interactable whose Take calls OnTake, a Wearable (a bag with its container) or a Weapon.</summary>
    static Item Item(string id, C cat, int w = 1, int h = 1, int stack = 1, S? wear = null, string bag = null, WeaponHandType? hand = null)
    {
        var g = new GameObject(id);
        g.SetActive(false);
        var item = g.AddComponent<Item>();
        // Stackable items get a maximum of 20, others 1. Two stacks of 5 merge to 10, while 18
        // plus 5 fills to 20 and leaves 3.
        foreach (var (f, v) in new (string, object)[] { ("id", id), ("category", cat), ("width", w), ("height", h), ("stackSize", stack), ("stackMax", stack > 1 ? 20 : 1) })
            BootScene.Set(item, f, v);
        // Take comes from the Interactions/Take preset with OnTake as its callback, and is also
        // kept in the item's taking field.
        var take = InventoryScene.Interaction("Interactions/Take", item.OnTake);
        BootScene.Set(item, "taking", take);
        g.AddComponent<Interactable>().Interactions = new List<Interaction> { take };
        if (wear != null)
        {
            var wr = g.AddComponent<Wearable>();
            BootScene.Set(wr, "slot", wear.Value);
            if (bag != null) { BootScene.Set(wr, "providesContainer", true); BootScene.Set(wr, "containerDef", Resources.Load<ContainerDefinition>(bag)); }
        }
        if (hand != null)
        {
            BootScene.Set(g.AddComponent<Weapon>(), "handType", hand.Value);
            // The Animator needs an int State parameter, because the weapon tests read State for
            // the draw and holster steps.
            g.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            { parameters = new[] { new AnimatorControllerParameter { name = "State", type = AnimatorControllerParameterType.Int } } };
            // While the weapon is drawn, the left hand's PositionConstraint is pointed at this
            // HandR child.
            BootScene.Obj(g, "HandR");
        }
        g.SetActive(true);
        return item;
    }

    /// <summary>
    /// A 2x2 wearable for the Backpack slot. Its Inventory/Backpack definition gives a 5x4 Main
    /// section.
    /// </summary>
    static Item Bag() => Item("Backpack", C.Equipment, 2, 2, wear: S.Backpack, bag: "Inventory/Backpack");
    static Item Cap() => Item("Cap", C.Equipment, wear: S.Helmet);

    static void Boot()
    {
        BootScene.Build();
        Engine.Frames(1);
    }

    [Fact]
    public void GridFindsTurnedSpotsAndKeepsItemState()
    {
        Boot();
        Assert.Equal(new[] { "Main", "Quick" }, Pouch.Sections.Select(s => s.Id));
        // The rifle is 1x4: it only fits the 4x2 Main when turned, which makes it 4x1.
        var rifle = Item("Rifle", C.WeaponLong, 1, 4);   // fits the 4x2 Main only turned; Quick takes no long weapons
        Assert.True(Pouch.TryFindSpot(rifle, out var sec, out var pos, out var rot));
        Assert.Equal(("Main", Vector2Int.zero, true), (sec, pos, rot));
        Assert.True(Pouch.TryPlace(rifle, sec, pos, rot));
        Assert.Equal((4, 1), (rifle.W, rifle.H));

        var ore = Item("Ore", C.Resource, 2, 1);
        Assert.False(Pouch.TryPlace(ore, "Main", new Vector2Int(1, 0), false));   // overlaps the rifle
        Assert.False(Pouch.TryPlace(ore, "Main", new Vector2Int(3, 1), false));   // out of the grid
        Assert.False(Pouch.TryPlace(ore, "Quick", Vector2Int.zero, false));       // category not allowed
        // A refused placement leaves the item without a container.
        Assert.Null(ore.Container);
        Assert.True(Pouch.TryPlace(ore, "Main", new Vector2Int(0, 1), false));
        Assert.False(Pouch.TryMove(ore, Vector2Int.zero, true));                  // turned it would cover the rifle
        Assert.True(Pouch.TryMove(ore, new Vector2Int(2, 1), false));

        var knife = Item("Knife", C.Weapon);
        Assert.True(Pouch.TryPlace(knife, "Main", new Vector2Int(0, 1), false));
        // The knife moves to another section of the same container, at its given cell.
        Assert.True(Pouch.TryMoveToSection(knife, "Quick", new Vector2Int(1, 0), false));
        Assert.Equal("Quick", knife.SectionId);
        Assert.True(Pouch.Remove(rifle));
        Assert.Null(rifle.Container);
        // Removing the rifle clears its container and leaves only the ore in Main.
        Assert.Equal(1, Pouch.GetSection("Main").Count);
    }

    [Fact]
    public void TakingEquipsStacksStowsOrSaysFull()
    {
        Boot();
        var bag = Bag();
        // Taking a wearable equips it straight into its slot.
        bag.Taking.Execute();
        Assert.Same(bag, Inv.Get(S.Backpack));
        var ammo = Item("Ammo", C.Resource, stack: 5);
        ammo.Taking.Execute();
        var more = Item("Ammo", C.Resource, stack: 5);
        more.Taking.Execute();
        Engine.Frames(1);
        // Both stacks have 5 of a maximum of 20, so the second merges fully into the first, making
        // 10.
        Assert.Equal(10, ammo.StackSize);
        Assert.True(more == null);                          // stacked onto the first, then destroyed
        var chest = new GameObject("Chest").AddComponent<GridContainer>();
        chest.Initialize(Resources.Load<ContainerDefinition>("Inventory/Backpack"), "Chest");
        var loose = Item("Ammo", C.Resource, stack: 2);
        chest.TryPlace(loose, "Main", Vector2Int.zero, false);
        // Taking from another container removes the item from there too: 10 + 2 = 12, and the
        // chest's section is empty.
        loose.Taking.Execute();                             // out of the chest onto the stack
        Assert.Equal((12, 0), (ammo.StackSize, chest.Sections[0].Count));
        var box = Item("Box", C.Resource, 3, 2);
        box.Taking.Execute();
        var plank = Item("Plank", C.Resource, 2, 1);
        plank.Taking.Execute();                             // no 2 cells left in the pouch: into the backpack
        Assert.Same(Pouch, box.Container);
        Assert.Same(Backpack, plank.Container);
        // A stowed item's GameObject is deactivated.
        Assert.False(plank.gameObject.activeSelf);
        var crate = Item("Crate", C.Resource, 6, 6);
        // A 6x6 item fits nowhere, so it stays out and a full message is shown.
        crate.Taking.Execute();
        Assert.Null(crate.Container);
        Assert.Contains("Not enough space in Inventory", UIStandIn.Dump());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StackingOverTheMaximumStowsTheRest()
    {
        Boot();
        var ammo = Item("Ammo", C.Resource, stack: 18);
        ammo.Taking.Execute();
        var more = Item("Ammo", C.Resource, stack: 5);
        more.Taking.Execute();
        Engine.Frames(1);
        // 18 + 5 exceeds the maximum of 20, so 2 join the first stack and the other 3 stay as
        // their own stack in the pouch.
        Assert.Equal((20, 3), (ammo.StackSize, more.StackSize));
        Assert.Same(Pouch, more.Container);
        // The message reports the amount taken, 5, not the amount merged.
        Assert.Contains("Picking up 5 Ammo", UIStandIn.Dump());
    }

    [Fact]
    public void EquipmentHangsOnAnchorsBringsBagContainerAndDrops()
    {
        Boot();
        var anchors = Player();
        // Drop puts items at this origin, as the check at (5, 0, 5) shows.
        PlacementManager.Instance.placementOrigin = new GameObject("Placement").transform;
        PlacementManager.Instance.placementOrigin.position = new Vector3(5, 0, 5);
        // The inventory view is opened first so that the foldout checks can see the bag's
        // container appear.
        Press("Inventory");
        var cap = Cap();
        Assert.True(Inv.Equip(cap));
        Assert.Same(anchors.GetAnchor(S.Helmet), cap.transform.parent);
        var bag = Bag();
        Assert.False(Inv.EquipAtSlot(S.Helmet, bag));      // a backpack is no helmet
        Assert.True(Inv.EquipAtSlot(S.Backpack, bag));
        // Equipping the bag adds its container with the 5x4 Main section.
        Assert.Equal(new Vector2Int(5, 4), Backpack.Sections[0].Size);
        Assert.NotNull(Find("Foldout_backpack"));           // the view got the new container

        var ore = Item("Ore", C.Resource);
        Backpack.TryPlace(ore, "Main", Vector2Int.zero, false);
        Assert.Null(Inv.Unequip(S.Backpack));               // not empty: refused
        // The cap leaves its slot and goes into the pouch.
        Assert.True(Inv.UnequipToInventory(cap));
        Assert.Same(Pouch, cap.Container);
        Assert.Null(Inv.Get(S.Helmet));
        Backpack.Remove(ore);
        Assert.Same(bag, Inv.Unequip(S.Backpack));
        // Unequipping an empty bag removes its container from the inventory and from the view.
        Assert.Null(Backpack);
        Assert.Null(Find("Foldout_backpack"));
        Engine.Frames(1);
        Assert.True(Inv.EquipAtSlot(S.Backpack, bag));      // the bag keeps its grid
        Assert.Equal(new Vector2Int(5, 4), Backpack.Sections[0].Size);
        Backpack.TryPlace(ore, "Main", Vector2Int.zero, false);
        Assert.False(Inv.UnequipToInventory(bag));          // not empty: it stays on
        Backpack.Remove(ore);
        Assert.True(Inv.MoveToPlayerPouch(Item("Box", C.Resource, 3, 2)));
        // The 3x2 box fills the pouch, and the bag's own grid is not a target for itself.
        Assert.False(Inv.UnequipToInventory(bag));          // no room in the pouch, and never into its own grid
        Assert.Same(bag, Inv.Get(S.Backpack));

        Assert.True(Inv.Drop(cap));
        Assert.Null(cap.Container);
        Assert.Equal(new Vector3(5, 0, 5), cap.transform.position);
        Inv.Equip(cap);
        // Clear empties the slots and removes the pouch, so the Pouch getter returns null.
        Inv.Clear();
        Assert.Null(Inv.Get(S.Helmet));
        Assert.Null(Pouch);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InventoryActionShowsContainersTilesAndRotatesTheDraggedItem()
    {
        Boot();
        // The ammo stack of 7 takes pouch cell (0,0).
        Inv.MoveToPlayerPouch(Item("Ammo", C.Resource, stack: 7));
        var box = Item("Box", C.Resource, 2, 1);
        Inv.MoveToPlayerPouch(box);                         // cells (1,0)-(2,0)
        Assert.Null(Find("Foldout_pouch"));
        Press("Inventory");
        // The view and its grids are built only once Inventory is pressed. Grid names join the
        // section id and its index.
        Assert.NotNull(Find("Foldout_pouch"));
        Assert.NotNull(Find("Grid_Quick_1"));
        Assert.Equal("7", Find("Ammo").Q<Label>(className: "inventory-item-stack").text);
        // Rotating only affects an item being dragged.
        Press("InventoryRotate");                           // nothing dragged: nothing turns
        Assert.False(box.Rotated);
        var at = Find("Box").worldBound.center;
        UIStandIn.PointerDown(at);
        UIStandIn.PointerMove(at + new Vector2(0, 40));
        Press("InventoryRotate");
        // Main is 160 by 80 px for 4 by 2 cells, so a cell is 40 px. The point (125, 5) is cell
        // (3,0), and the turned 1x2 box covers (3,0) and (3,1).
        UIStandIn.PointerUp(new Vector2(125, 5));           // cell (3,0): turned it fits down to (3,1)
        Assert.Equal((true, new Vector2Int(3, 0)), (box.Rotated, box.GridPos));
        Assert.True(Find("Box").ClassListContains("inventory-item-rotated"));
        // A second press closes the view again.
        Press("Inventory");
        Assert.Null(Find("Foldout_pouch"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EquipmentViewShowsEachSlotsItemOrEmpty()
    {
        Boot();
        Press("Inventory");
        Inv.Equip(Cap());
        // The slot's Item label shows the item's name. Once empty it shows an empty string and the
        // slot gets the empty class.
        Assert.Equal("Cap", Find("Equipment").Q("Helmet").Q<Label>("Item").text);
        Assert.NotNull(Slot("Helmet").Q(className: "equipment-item"));
        Assert.False(Inv.EquipAtSlot(S.Vest, Cap()));       // a cap is no vest
        Assert.True(Slot("Vest").ClassListContains("equipment-slot-empty"));
        Inv.Unequip(S.Helmet);
        Assert.Equal("", Find("Equipment").Q("Helmet").Q<Label>("Item").text);
        Assert.True(Slot("Helmet").ClassListContains("equipment-slot-empty"));
        Assert.Null(Slot("Helmet").Q(className: "equipment-item"));
    }

    static void Drag(string tile, Vector2 to, System.Action whileDragging = null) => Drag(Find(tile).worldBound.center, to, whileDragging);
    /// <summary>
    /// Pointer down at the source, a move to the target, optional checks while the drag is held,
    /// then release at the target.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to, System.Action whileDragging = null)
    {
        UIStandIn.PointerDown(from);
        UIStandIn.PointerMove(to);
        whileDragging?.Invoke();
        UIStandIn.PointerUp(to);
    }

    [Fact]
    public void DragDropMovesItemsBetweenGridsAndSlotsOrPutsThemBack()
    {
        Boot();
        // The bag is equipped so that the backpack grid appears below the pouch in the list.
        Inv.Equip(Bag());
        var ore = Item("Ore", C.Resource, 2, 1);
        var cap = Cap();
        Inv.MoveToPlayerPouch(ore);                         // (0,0)
        Inv.MoveToPlayerPouch(cap);                         // (2,0)
        Press("Inventory");
        // the list stacks pouch Main 160x80 at y 0, pouch Quick 80x40 at y 80, backpack 200x160 at y 120
        Drag("Ore", new Vector2(45, 45), () =>
        {
            // While dragging, each grid and slot is marked as accepting or declining the dragged
            // resource.
            Assert.True(Find("Grid_Main_0").ClassListContains("inventory-accept"));
            Assert.True(Find("Grid_Quick_1").ClassListContains("inventory-decline"));
            Assert.True(Slot("Helmet").ClassListContains("slot-decline"));
        });
        // At 40 px per cell, (45, 45) is cell (1,1).
        Assert.Equal(new Vector2Int(1, 1), ore.GridPos);
        Drag("Ore", new Vector2(155, 45));                  // at the right edge: where the preview clamps it
        // Column 3 would push the 2-wide ore past the 4-cell row, so the drop lands at column 2.
        Assert.Equal(new Vector2Int(2, 1), ore.GridPos);
        Drag("Ore", new Vector2(5, 85));                    // Quick takes no resources: back
        Assert.Equal((new Vector2Int(2, 1), "Main"), (ore.GridPos, ore.SectionId));
        // The backpack starts at y 120, so (45, 125) is its cell (1,0).
        Drag("Ore", new Vector2(45, 125));
        Assert.Equal((Backpack, new Vector2Int(1, 0)), (ore.Container, ore.GridPos));

        var helmetSlot = new Vector2(645, 45);
        Drag("Cap", helmetSlot, () => Assert.True(Slot("Helmet").ClassListContains("slot-accept")));
        Assert.Equal((cap, null), (Inv.Get(S.Helmet), cap.Container));
        // Dropping the cap from the slot onto (5, 5) puts it in pouch cell (0,0), which is free
        // again now that the ore has left.
        Drag(helmetSlot, new Vector2(5, 5));
        Assert.Equal((null, Pouch), (Inv.Get(S.Helmet), cap.Container));
        Assert.Empty(Engine.Errors);
    }

    static string[] PopupButtons() => Find("InventoryPopup").Query<Button>().ToList().Select(b => b.text).ToArray();
    static void ClickPopup(string text) => UIStandIn.Click(Find("InventoryPopup").Query<Button>().ToList().First(b => b.text == text));

    [Fact]
    public void PopupOffersItemInteractionsUnequipAndDropAndReports()
    {
        Boot();
        var cap = Cap();
        var ore = Item("Ore", C.Resource);
        Inv.Equip(cap);
        Inv.MoveToPlayerPouch(ore);
        Press("Inventory");
        var reading = typeof(UIInventoryInteract).GetField("dropInteraction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // The private dropInteraction field is read through reflection. The test waits until its
        // preset has filled in the title.
        Assert.True(TestFrames.Until(() => ((Interaction)reading.GetValue(Object.FindFirstObjectByType<UIInventoryInteract>())).Title == "Drop")); // presets are read on a worker thread
        UIStandIn.PointerMove(new Vector2(300, 600));       // over no item: no pop-up
        Press("Interact");
        Assert.Null(Find("InventoryPopup"));
        // This is the helmet slot's screen point, where the cap is worn.
        UIStandIn.PointerMove(new Vector2(645, 45));
        Press("Interact");
        Assert.Equal("Cap", Find("InventoryPopup").Q<Label>("Title").text);
        // Only the worn cap gets Unequip. The loose ore later gets just Drop and Close.
        Assert.Equal(new[] { "Unequip", "Drop", "Close" }, PopupButtons());   // Take is excluded
        ClickPopup("Unequip");
        Assert.Same(Pouch, cap.Container);
        Assert.Contains("Item put away", UIStandIn.Dump());
        Assert.Null(Find("InventoryPopup"));

        UIStandIn.PointerMove(Find("Ore").worldBound.center);
        Press("Interact");
        Assert.Equal(new[] { "Drop", "Close" }, PopupButtons());
        UIStandIn.Click("Close");
        Assert.Null(Find("InventoryPopup"));
        // The pointer is still over the ore's tile, so Interact opens its pop-up again.
        Press("Interact");
        ClickPopup("Drop");
        Assert.Null(ore.Container);
        // A dropped item leaves its container and is active in the world.
        Assert.True(ore.gameObject.activeInHierarchy);
        Assert.Contains("Item dropped", UIStandIn.Dump());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WeaponKeysDrawToHandSwitchAndHolster()
    {
        Boot();
        var anchors = Player();
        var rifle = Item("Rifle", C.WeaponLong, 1, 4, hand: WeaponHandType.TwoHand);
        var shotgun = Item("Shotgun", C.WeaponLong, 1, 4, hand: WeaponHandType.TwoHand);
        Assert.False(Inv.EquipAtSlot(S.SecondaryA, rifle));  // long weapons go to primary slots only
        Assert.True(Inv.EquipAtSlot(S.PrimaryA, rifle) && Inv.EquipAtSlot(S.PrimaryB, shotgun));
        // The Rig sits on the right-hand anchor and the PositionConstraint on the left. The
        // asserts read the rig's weight and the constraint's source.
        var rig = anchors.HandR.GetComponent<Rig>();
        var hand = anchors.HandL.GetComponent<PositionConstraint>();
        int State(Item i) => i.GetComponent<Animator>().GetInteger("State");

        Press("EquipSecondaryA");                           // an empty slot: nothing moves
        Press("EquipPrimaryA");
        Engine.Frames(3);
        // Three frames in, the rifle is still parented to its slot anchor but has already moved
        // from it.
        Assert.Same(anchors.GetAnchor(S.PrimaryA), rifle.transform.parent);   // on its way
        Assert.NotEqual(anchors.GetAnchor(S.PrimaryA).position, rifle.transform.position);
        Engine.Frames(10);
        Assert.Same(anchors.HandSlotR, rifle.transform.parent);
        // Once drawn, it is parented to the right hand slot, its State is 1, and the left hand is
        // constrained to its HandR child.
        Assert.Equal(1, State(rifle));
        Assert.True(hand.constraintActive);
        Assert.Same(rifle.transform.Find("HandR"), hand.GetSource(0).sourceTransform);

        Press("EquipPrimaryB");                             // switching holsters the rifle first
        Engine.Frames(45);                                  // it goes back three times (the hand mirrors too), then the draw
        Assert.Same(anchors.GetAnchor(S.PrimaryA), rifle.transform.parent);
        // The rifle ends back on PrimaryA with State 3, and the rig weight stays 1 because the
        // shotgun is now in hand.
        Assert.Equal((3, 1f), (State(rifle), rig.weight));
        Assert.Same(anchors.HandSlotR, shotgun.transform.parent);
        Press("Holster");
        Engine.Frames(15);
        Assert.Same(anchors.GetAnchor(S.PrimaryB), shotgun.transform.parent);
        // Holstering returns the shotgun to PrimaryB and drops the rig weight to 0.
        Assert.Equal(0f, rig.weight);
        Assert.Empty(Engine.Errors);
    }
}

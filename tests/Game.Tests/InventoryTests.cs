using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

public class InventoryTests
{
    static PlayerInventory Inv => PlayerInventory.instance;
    static void Press(string action) => InputStandIn.Press(Object.FindFirstObjectByType<PlayerInput>().actions, action);

    static readonly string[] anchorNames = { "handR", "handL", "handSlotR", "handSlotL", "helmet", "gogglesMask", "suit", "vest",
        "gloves", "pants", "shoes", "belt", "backpack", "sidePouch", "primaryA", "primaryB", "secondaryA", "secondaryB" };

    /// <summary>The level's player body: an anchor per slot, rigged hands with constraints, registered by its EquipmentAnchorRegister.</summary>
    static EquipmentAnchorSet Player()
    {
        var body = new GameObject("Player");
        body.SetActive(false);
        var set = new EquipmentAnchorSet();
        for (int i = 0; i < anchorNames.Length; i++)
        {
            var a = BootScene.Obj(body, anchorNames[i], i < 2 ? new[] { typeof(Rig), typeof(PositionConstraint), typeof(RotationConstraint) } : new System.Type[0]);
            a.transform.localPosition = new Vector3(i * 0.1f, 1f, i < 4 ? 0.4f : -0.3f);
            BootScene.Set(set, anchorNames[i], a.transform);
        }
        BootScene.Set(body.AddComponent<EquipmentAnchorRegister>(), "anchors", set);
        body.SetActive(true);
        return set;
    }

    /// <summary>An item as its prefab is: Item, an Interactable whose Take calls OnTake, a Wearable (with a bag's container) or a Weapon.</summary>
    static Item Item(string id, ItemCategory cat, int w = 1, int h = 1, int stack = 1, EquipmentSlot? wear = null, string bag = null, WeaponHandType? hand = null)
    {
        var g = new GameObject(id);
        g.SetActive(false);
        var item = g.AddComponent<Item>();
        foreach (var (f, v) in new (string, object)[] { ("id", id), ("category", cat), ("width", w), ("height", h), ("stackSize", stack), ("stackMax", stack > 1 ? 20 : 1) })
            BootScene.Set(item, f, v);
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
            g.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            { parameters = new[] { new AnimatorControllerParameter { name = "State", type = AnimatorControllerParameterType.Int } } };
            BootScene.Obj(g, "HandR");
        }
        g.SetActive(true);
        return item;
    }

    static Item Bag() => Item("Backpack", ItemCategory.Equipment, 2, 2, wear: EquipmentSlot.Backpack, bag: "Inventory/Backpack");
    static GridContainer Backpack => Inv.GetContainer(EquipmentSlot.Backpack);

    [Fact]
    public void GridFindsTurnedSpotsAndKeepsItemState()
    {
        BootScene.Build();
        Engine.Frames(1);
        var pouch = Inv.GetPlayerPouch();
        Assert.Equal(new[] { "Main", "Quick" }, pouch.Sections.Select(s => s.Id));

        var rifle = Item("Rifle", ItemCategory.WeaponLong, 1, 4);   // 1x4 fits the 4x2 Main only turned; Quick takes no long weapons
        Assert.True(pouch.TryFindSpot(rifle, out var sec, out var pos, out var rot));
        Assert.Equal(("Main", Vector2Int.zero, true), (sec, pos, rot));
        Assert.True(pouch.TryPlace(rifle, sec, pos, rot));
        Assert.Same(pouch, rifle.Container);
        Assert.Equal((4, 1), (rifle.W, rifle.H));

        var ore = Item("Ore", ItemCategory.Resource, 2, 1);
        Assert.False(pouch.TryPlace(ore, "Main", new Vector2Int(1, 0), false));   // overlaps the rifle
        Assert.False(pouch.TryPlace(ore, "Main", new Vector2Int(3, 1), false));   // out of the grid
        Assert.False(pouch.TryPlace(ore, "Quick", Vector2Int.zero, false));       // category not allowed
        Assert.Null(ore.Container);
        Assert.True(pouch.TryPlace(ore, "Main", new Vector2Int(0, 1), false));
        Assert.False(pouch.TryMove(ore, new Vector2Int(0, 0), true));              // turned it would cover the rifle
        Assert.True(pouch.TryMove(ore, new Vector2Int(2, 1), false));
        Assert.Equal(new Vector2Int(2, 1), ore.GridPos);

        var knife = Item("Knife", ItemCategory.Weapon);
        Assert.True(pouch.TryPlace(knife, "Main", new Vector2Int(0, 1), false));
        Assert.True(pouch.TryMoveToSection(knife, "Quick", new Vector2Int(1, 0), false));
        Assert.Equal("Quick", knife.SectionId);
        Assert.DoesNotContain(knife, pouch.GetSection("Main").items);

        Assert.True(pouch.Remove(rifle));
        Assert.Null(rifle.Container);
        Assert.Equal(1, pouch.GetSection("Main").Count);
        Assert.True(pouch.TryFindSpot(rifle, out _, out pos, out _));              // the freed row takes it again
        Assert.Equal(0, pos.y);
    }

    [Fact]
    public void TakingEquipsStacksStowsOrSaysFull()
    {
        BootScene.Build();
        Engine.Frames(1);
        var bag = Item("Backpack", ItemCategory.Equipment, 2, 2, wear: EquipmentSlot.Backpack, bag: "Inventory/Backpack");
        bag.Taking.Execute();
        Assert.Same(bag, Inv.Get(EquipmentSlot.Backpack));

        var ammo = Item("Ammo", ItemCategory.Resource, stack: 5);
        ammo.Taking.Execute();
        var more = Item("Ammo", ItemCategory.Resource, stack: 5);
        more.Taking.Execute();
        Engine.Frames(1);
        Assert.Equal(10, ammo.StackSize);
        Assert.True(more == null);                         // stacked onto the first, then destroyed

        var box = Item("Box", ItemCategory.Resource, 3, 2);
        box.Taking.Execute();                              // the rest of the pouch's Main
        var plank = Item("Plank", ItemCategory.Resource, 2, 1);
        plank.Taking.Execute();                            // no 2 cells left in the pouch (Quick takes no resources): into the backpack
        Assert.Same(Inv.GetPlayerPouch(), box.Container);
        Assert.Same(Backpack, plank.Container);
        Assert.False(plank.gameObject.activeSelf);

        var crate = Item("Crate", ItemCategory.Resource, 6, 6);
        crate.Taking.Execute();
        Assert.Null(crate.Container);
        Assert.True(crate.gameObject.activeSelf);
        Assert.Contains("Not enough space in Inventory", UIStandIn.Dump());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EquipmentHangsOnAnchorsBringsBagContainerAndDrops()
    {
        BootScene.Build();
        var anchors = Player();
        var origin = new GameObject("Placement");
        origin.transform.position = new Vector3(5, 0, 5);
        PlacementManager.Instance.placementOrigin = origin.transform;
        Engine.Frames(1);
        Press("Inventory");

        var cap = Item("Cap", ItemCategory.Equipment, wear: EquipmentSlot.Helmet);
        Assert.True(Inv.Equip(cap));
        Assert.Same(anchors.GetAnchor(EquipmentSlot.Helmet), cap.transform.parent);
        var bag = Bag();
        Assert.False(Inv.EquipAtSlot(EquipmentSlot.Helmet, bag));   // a backpack is no helmet
        Assert.True(Inv.EquipAtSlot(EquipmentSlot.Backpack, bag));
        Assert.Equal(new Vector2Int(5, 4), Backpack.Sections[0].Size);
        Assert.NotNull(UIStandIn.Find("Foldout_backpack"));          // the view got the new container

        var ore = Item("Ore", ItemCategory.Resource);
        Assert.True(Backpack.TryPlace(ore, "Main", Vector2Int.zero, false));
        Assert.Null(Inv.Unequip(EquipmentSlot.Backpack));            // not empty: refused
        Assert.True(Inv.UnequipToInventory(cap));
        Assert.Same(Inv.GetPlayerPouch(), cap.Container);
        Assert.Null(Inv.Get(EquipmentSlot.Helmet));
        Backpack.Remove(ore);
        Assert.Same(bag, Inv.Unequip(EquipmentSlot.Backpack));
        Assert.Null(Backpack);
        Assert.Null(UIStandIn.Find("Foldout_backpack"));

        Assert.True(Inv.Drop(cap));
        Assert.Null(cap.Container);
        Assert.Null(cap.transform.parent);
        Assert.Equal(new Vector3(5, 0, 5), cap.transform.position);
        Assert.Empty(Inv.GetPlayerPouch().Sections[0].items);

        Inv.Equip(cap);
        Inv.Clear();
        Assert.Null(Inv.Get(EquipmentSlot.Helmet));
        Assert.Null(Inv.GetPlayerPouch());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InventoryActionShowsContainersTilesAndRotatesTheDraggedItem()
    {
        BootScene.Build();
        Engine.Frames(1);
        Inv.MoveToPlayerPouch(Item("Ammo", ItemCategory.Resource, stack: 7));
        var box = Item("Box", ItemCategory.Resource, 2, 1);
        Inv.MoveToPlayerPouch(box);
        Assert.Null(UIStandIn.Find("Foldout_pouch"));
        Press("Inventory");
        Assert.NotNull(UIStandIn.Find("Foldout_pouch"));
        Assert.NotNull(UIStandIn.Find("Grid_Quick_1"));
        Assert.Equal("7", UIStandIn.Find("Ammo").Q<Label>(className: "inventory-item-stack").text);

        var at = UIStandIn.Find("Box").worldBound.center;          // cells (1,0)-(2,0)
        UIStandIn.PointerDown(at);
        UIStandIn.PointerMove(at + new Vector2(0, 40));
        Press("InventoryRotate");
        UIStandIn.PointerUp(new Vector2(125, 5));                   // top-left cell (3,0), turned it fits down to (3,1)
        Assert.True(box.Rotated);
        Assert.Equal(new Vector2Int(3, 0), box.GridPos);
        Assert.True(UIStandIn.Find("Box").ClassListContains("inventory-item-rotated"));
        Press("Inventory");
        Assert.Null(UIStandIn.Find("Foldout_pouch"));
        Assert.Empty(Engine.Errors);
    }
}

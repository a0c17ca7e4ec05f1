// The player's inventory as Unity's boot scene holds it: GameManager.defaultInventory (a serialized reference of the
// boot scene, never set in code) names it, UIPlayerInventory references it and the PlayerInput wires its UI. The
// player's body with its EquipmentAnchorRegister comes with the level and registers through PlayerInventory.instance.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public static class InventoryScene
{
    /// <summary>Builds the inventory objects under the boot root; returns the handlers to wire once the scene is awake.</summary>
    public static MonoBehaviour[] Build(GameObject root, PlayerInput input, GameManager game)
    {
        var holder = BootScene.Obj(root, "PlayerInventory", typeof(PlayerInventory), typeof(WeaponSlotUseController));
        var pouch = BootScene.Obj(holder, "PlayerPouch", typeof(GridContainer)).GetComponent<GridContainer>();
        BootScene.Set(pouch, "profile", Resources.Load<ContainerProfile>("Inventory/PlayerPouch"));
        var inventory = holder.GetComponent<PlayerInventory>();
        var weapons = holder.GetComponent<WeaponSlotUseController>();
        BootScene.Set(inventory, "playerPouch", pouch);
        BootScene.Set(inventory, "slotUseController", weapons);
        BootScene.Set(weapons, "playerInventory", inventory);
        game.defaultInventory = inventory;

        var ui = BootScene.Doc(root, "Inventory", "UI/Inventory", typeof(UIPlayerInventory), typeof(UIPlayerInventoryDragDrop),
            typeof(UIPlayerEquipment), typeof(UIInventoryInteract));
        var doc = ui.GetComponent<UIDocument>();
        var view = ui.GetComponent<UIPlayerInventory>();
        var dragDrop = ui.GetComponent<UIPlayerInventoryDragDrop>();
        var equipment = ui.GetComponent<UIPlayerEquipment>();
        var interact = ui.GetComponent<UIInventoryInteract>();
        foreach (var c in new MonoBehaviour[] { view, dragDrop, equipment, interact })
        {
            BootScene.Set(c, "uiDocument", doc);
            BootScene.Set(c, "playerInventory", inventory);
        }
        BootScene.Set(view, "dragDrop", dragDrop);
        BootScene.Set(equipment, "dragDrop", dragDrop);
        BootScene.Set(dragDrop, "uiInventory", view);
        BootScene.Set(interact, "popupTemplate", Resources.Load<VisualTreeAsset>("UI/InventoryPopup"));
        BootScene.Set(interact, "dropInteraction", Interaction("Interactions/Drop", interact.OnDrop));
        BootScene.Set(interact, "unequipInteraction", Interaction("Interactions/Unequip", interact.OnUnequip));
        var take = new System.Collections.Generic.List<Interaction_ScriptObj> { Resources.Load<Interaction_ScriptObj>("Interactions/Take") };
        BootScene.Set(interact, "inventoryExclusions", take); // what is in the inventory is taken already
        BootScene.Set(interact, "equipmentExclusions", take);
        ui.SetActive(false);

        // The Inventory action (Tab) shows the inventory and hides it again.
        input.actionEvents.First(e => e.actionName == "Player/Inventory")
            .AddListener(c => { if (c.performed) ui.SetActive(!ui.activeSelf); });
        return new MonoBehaviour[] { view, interact, weapons };
    }

    /// <summary>An Interaction field as the scene serializes it: its preset asset and the method its event calls.</summary>
    public static Interaction Interaction(string preset, UnityAction call)
    {
        var i = new Interaction { Interact = new UnityEvent<int, float, string>() };
        BootScene.Set(i, "scriptObj", Resources.Load<Interaction_ScriptObj>(preset));
        i.Interact.AddListener((_, _, _) => call());
        return i;
    }
}

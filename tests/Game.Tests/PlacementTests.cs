using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class PlacementTests
{
    // The boot scene, New Game clicked, and the level built as its scene would: a floor, the player (its
    // Placement child looks 30° down from eye height), a chair and a lamp prefab in the PlacementManager.
    static PlacementManager Start()
    {
        BootScene.Build();
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "OutdoorsScene") Level(); };
        for (int i = 0; i < 600 && UIStandIn.Find("NewGame") == null; i++) Engine.Frame();
        UIStandIn.Click("NewGame");
        Engine.Frames(60);
        Assert.Empty(Engine.Errors);
        var pm = PlacementManager.Instance;
        pm.prefabLookup["chair"] = Prefab("chair", "Chair", ItemCategory.Furniture);
        pm.prefabLookup["lamp"] = Prefab("lamp", "Lamp", ItemCategory.Building);
        return pm;
    }

    static void Level()
    {
        var floor = new GameObject("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(20, 0.2f, 20);
        floor.transform.position = new Vector3(0, -0.1f, 0);

        var p = new GameObject("Player");
        p.SetActive(false);
        p.transform.position = new Vector3(0, 1, 0);
        var cc = p.AddComponent<CharacterController>();
        GameObject Child(GameObject parent, string name) { var g = new GameObject(name); g.transform.SetParent(parent.transform, false); return g; }
        var camX = Child(p, "Camera_X");
        camX.transform.localPosition = new Vector3(0, 0.6f, 0);
        var camY = Child(camX, "Camera_Y");
        camY.transform.localRotation = Quaternion.Euler(30, 0, 0);
        var cam = Child(camY, "Camera");
        cam.AddComponent<Camera>();
        var player = p.AddComponent<Player>();
        BootScene.Set(player, "player", p);
        BootScene.Set(player, "Camera", cam);
        BootScene.Set(player, "Camera_X", camX);
        BootScene.Set(player, "Camera_Y", camY);
        BootScene.Set(player, "Placement", Child(cam, "Placement"));
        BootScene.Set(player, "ViewPoint", Child(camY, "ViewPoint"));
        BootScene.Set(player, "controller", cc);
        p.SetActive(true);
    }

    static GameObject Prefab(string id, string title, ItemCategory category)
    {
        var g = new GameObject(id);
        g.SetActive(false);
        var item = g.AddComponent<Item>();
        BootScene.Set(item, "id", id);
        BootScene.Set(item, "displayName", title);
        BootScene.Set(item, "description", title + " info");
        BootScene.Set(item, "category", category);
        BootScene.Set(item, "iconIso", new Texture2D(8, 8));
        g.AddComponent<Furniture>();
        g.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        return Engine.AsPrefab(g);
    }

    static InputActionAsset Actions => ControlManager.instance.PlayerInput.actions;

    [Fact]
    public void FurnitureMenuListsByTabAndPlaceStartsPlacing()
    {
        var pm = Start();
        var menu = Object.FindFirstObjectByType<UIFurnitureMenu>(FindObjectsInactive.Include).gameObject;
        menu.SetActive(true);
        Engine.Frames(1);
        Assert.True(UIManager.InUse());
        Assert.Equal("Chair info", ((Label)UIStandIn.Find("Info")).text);
        Assert.Null(UIStandIn.Find("lamp"));
        UIStandIn.Click(UIStandIn.ShownElements().OfType<Button>().First(b => b.text == "Building"));
        Assert.Equal("Lamp", ((Label)UIStandIn.Find("lamp").Q("Title")).text);
        UIStandIn.Click("Place");
        Assert.False(menu.activeSelf);
        Assert.True(pm.HasActivePlacement);
        Assert.Same(pm.prefabLookup["lamp"], pm.CurrentPrefab);
        Assert.Empty(Engine.Errors);
    }
}

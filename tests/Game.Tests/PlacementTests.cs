/*
 * Tests furniture placement: the furniture menu, the preview that tracks the player's view,
 * rotation and height controls, hint labels that show rebound keys, and placing items taken from
 * the level or the inventory. Start boots the game and clicks New Game. While OutdoorsScene loads,
 * a sceneLoaded hook calls Level, which builds a floor and a wired-up player. The hook is removed
 * afterwards, so later loads do not build a second player. The tests then hold or press controls
 * through InputStandIn and step frames before each check.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class PlacementTests
{
    // The boot scene, New Game clicked, and the level built as its scene would: a floor, the player (its
    // Placement child looks 30° down from eye height); the PlacementManager brings the boot scene's chair and lamp.
    static PlacementManager Start()
    {
        BootScene.Build();
        // The handler reacts only to OutdoorsScene, so scenes loaded earlier in the boot do not
        // build a level.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> build = (scene, mode) => { if (scene.name == "OutdoorsScene") Level(); };
        SceneManager.sceneLoaded += build;
        try
        {
            // Both loops are capped, at 200 and 300 frames, and do not fail on timeout. A stalled
            // boot shows up in later assertions, for example an engine error or a missing
            // PlacementManager.
            for (int i = 0; i < 200 && UIStandIn.Find("NewGame") == null; i++) Engine.Frame();
            UIStandIn.Click("NewGame");
            for (int i = 0; i < 300 && GameManager.instance.IsMainMenu(); i++) Engine.Frame();
        }
        finally { SceneManager.sceneLoaded -= build; }
        Assert.Empty(Engine.Errors);
        return PlacementManager.Instance;
    }

    static void Level()
    {
        var floor = new GameObject("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(20, 0.2f, 20);
        floor.transform.position = new Vector3(0, -0.1f, 0);

        var p = new GameObject("Player");
        // The player stays inactive while its fields are filled through reflection. Because of
        // that, Player's Awake and OnEnable only run once every reference is set, when it is
        // activated at the end.
        p.SetActive(false);
        p.transform.position = new Vector3(0, 1, 0);
        var cc = p.AddComponent<CharacterController>();
        GameObject Child(GameObject parent, string name) { var g = new GameObject(name); g.transform.SetParent(parent.transform, false); return g; }
        var camX = Child(p, "Camera_X");
        camX.transform.localPosition = new Vector3(0, 0.6f, 0);
        var camY = Child(camX, "Camera_Y");
        // The eye sits at y 1.6: the player's 1 plus the 0.6 offset. The camera looks 30° down,
        // and the floor top is at y 0. The view ray therefore meets the floor at z = 1.6 / tan 30°
        // ≈ 2.77, which is the preview depth the tests expect.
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

    /// <summary>
    /// First throws if no shown button carries that text.
    /// </summary>
    static Button Tab(string text) => UIStandIn.ShownElements().OfType<Button>().First(b => b.text == text);

    [Fact]
    public void FurnitureMenuListsByTabAndPlaceStartsPlacing()
    {
        var pm = Start();
        var menu = Object.FindFirstObjectByType<UIFurnitureMenu>(FindObjectsInactive.Include).gameObject;
        // Activating the menu object directly stands in for the player opening it. The chair is
        // the first entry shown, so its info and icon are filled in, while the lamp is listed only
        // under the Building tab.
        menu.SetActive(true);
        Engine.Frames(1);
        Assert.True(UIManager.InUse());
        Assert.Equal("A wooden chair to sit on.", ((Label)UIStandIn.Find("Info")).text);
        Assert.Same(pm.prefabLookup["chair"].GetComponent<Item>().IconIso, UIStandIn.Find("Icon").style.backgroundImage.value.texture);
        Assert.Null(UIStandIn.Find("lamp"));
        UIStandIn.Click(Tab("Weapon"));
        // The Weapon tab lists no furniture here, so no Place button is built.
        Assert.Null(UIStandIn.Find("Place"));
        UIStandIn.Click(Tab("Building"));
        Assert.Equal("Lamp", ((Label)UIStandIn.Find("lamp").Q("Title")).text);
        UIStandIn.Click("Place");
        Assert.False(menu.activeSelf);
        Assert.True(pm.HasActivePlacement);
        Assert.Same(pm.prefabLookup["lamp"], pm.CurrentPrefab);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A control counts as held while it carries (1, 0) and as released at zero.
    /// </summary>
    static void Hold(string control, bool down) => InputStandIn.SetControl(control, down ? new Vector2(1, 0) : Vector2.zero);

    [Fact]
    public void PreviewFollowsRotatesRaisesAndConfirmsOrCancels()
    {
        var pm = Start();
        pm.StartPlacing(pm.prefabLookup["chair"]);
        Engine.Frames(1);
        var preview = pm.PreviewInstance;
        Assert.Equal(2.77f, preview.transform.position.z, 1);
        // Thirty frames of holding D strafe the player to the right, and the preview has to keep
        // the same x as the player.
        Hold("<Keyboard>/d", true); Engine.Frames(30); Hold("<Keyboard>/d", false);
        Engine.Frames(1);
        float x = Object.FindFirstObjectByType<Player>().transform.position.x;
        Assert.True(x > 1f);
        Assert.Equal(x, preview.transform.position.x, 2);

        var crate = new GameObject("Crate");
        crate.AddComponent<BoxCollider>();
        // A unit box half a metre up and to the side overlaps the chair preview. This makes the
        // spot invalid, so the left click below must not end the placement.
        crate.transform.position = preview.transform.position + new Vector3(0.5f, 0.5f, 0);
        Engine.Frames(1);
        Assert.False(pm.IsValidPlacement);
        InputStandIn.Key("<Mouse>/leftButton");
        Assert.True(pm.HasActivePlacement);
        Object.Destroy(crate);

        Hold("<Keyboard>/rightArrow", true);
        Engine.Frames(10);
        // Without the rotate modifier held, the arrow key is expected to leave the yaw at 0.
        Assert.Equal(0f, preview.transform.eulerAngles.y, 1);
        // Holding Ctrl enters rotation mode, which marks the game as using UI. The arrow and
        // scroll that are held next are expected to give a 90° yaw and a 0.5 height.
        Hold("<Keyboard>/leftCtrl", true);
        Engine.Frames(1);
        Assert.True(pm.IsRotating());
        Assert.True(GameManager.instance.UsingUI);
        InputStandIn.MouseScroll = new Vector2(0, 1);
        Engine.Frames(59);
        Hold("<Keyboard>/rightArrow", false); InputStandIn.MouseScroll = Vector2.zero;
        Hold("<Keyboard>/leftCtrl", false);
        Engine.Frames(1);
        Assert.False(GameManager.instance.UsingUI);
        Assert.True(pm.IsValidPlacement);
        InputStandIn.Key("<Mouse>/leftButton");
        Assert.False(pm.HasActivePlacement);
        Assert.Equal(0.5f, preview.transform.position.y, 1);
        Assert.Equal(90f, preview.transform.eulerAngles.y, 0);
        // Once placed, the object must no longer be on layer 2, Unity's built-in Ignore Raycast
        // layer.
        Assert.NotEqual(2, preview.layer);

        pm.StartPlacing(pm.prefabLookup["chair"]);
        var second = pm.PreviewInstance;
        // Right click cancels the placement and destroys the new preview, which the Unity null
        // check on second confirms.
        InputStandIn.Key("<Mouse>/rightButton");
        Engine.Frames(1);
        Assert.False(pm.HasActivePlacement);
        Assert.True(second == null);
        Assert.Empty(Engine.Errors);
    }

    static string Text(string name) => ((Label)UIStandIn.Find(name))?.text;

    [Fact]
    public void HintsShowTitleAndReboundKeysWhilePlacing()
    {
        string saved = Application.persistentDataPath; // the rebinding is saved: keep it out of the other tests
        Application.persistentDataPath = System.IO.Directory.CreateTempSubdirectory().FullName;
        try
        {
            var pm = Start();
            var cm = ControlManager.instance;
            // RebindAction waits for the next key press, so each call here is followed by the key
            // it should bind: R for StartRotate and E for Yaw Right.
            cm.RebindAction(cm.Settings.buttonBindings.First(e => e.actionName == "StartRotate"), null);
            InputStandIn.Key("r");
            cm.RebindAction(cm.Settings.buttonBindings.First(e => e.displayName == "Yaw Right"), null);
            InputStandIn.Key("e");

            pm.StartPlacing(pm.prefabLookup["chair"]);
            Engine.Frames(1);
            Assert.Equal("Chair", Text("PlaceTitle"));
            Assert.Equal("Hold R for rotation control", Text("StartRotate"));
            // The height hints appear only while the rotate key is held, which is why HighNeg is
            // absent at this point.
            Assert.Null(UIStandIn.Find("HighNeg"));
            Assert.Equal("E", Text("YawPos"));
            // Yaw Left was not rebound, so it still shows its default key.
            Assert.Equal("Left Arrow", Text("YawNeg"));
            var world = Object.FindFirstObjectByType<UIPlacementWorldSpace>().transform;
            Assert.Equal(pm.PreviewInstance.transform.position, world.position);

            Hold("<Keyboard>/r", true);
            Engine.Frames(1);
            Assert.Equal("Decrease height Scroll Down", Text("HighNeg"));
            Assert.Equal("Increase height Scroll Up", Text("HighPos"));
            Hold("<Keyboard>/r", false);

            // Cancelling clears the placement hints from the UI.
            InputStandIn.Key("<Mouse>/rightButton");
            Engine.Frames(1);
            Assert.Null(UIStandIn.Find("PlaceTitle"));
            Assert.Null(UIStandIn.Find("YawPos"));

            // Cycling the object's active state makes the UI document build a new tree. The hints
            // must still pick up the rebound key after that.
            world.gameObject.SetActive(false);
            world.gameObject.SetActive(true);               // the document builds a new tree
            pm.StartPlacing(pm.prefabLookup["chair"]);
            Engine.Frames(1);
            Assert.Equal("E", Text("YawPos"));
            pm.Cancel();
            Assert.Empty(Engine.Errors);
        }
        finally { Application.persistentDataPath = saved; }
    }

    [Fact]
    public void ItemFromTheLevelOrTheInventoryIsPlacedWhereItFits()
    {
        var pm = Start();
        var chair = Object.Instantiate(pm.prefabLookup["chair"], new Vector3(-3, 0, 0), Quaternion.identity);
        var item = chair.GetComponent<Item>();
        // OnPlace on an item already in the level makes that item the placement subject and moves
        // it to the view point. Cancelling puts it back at (-3, 0, 0).
        item.OnPlace();
        Engine.Frames(1);
        Assert.Same(item, pm.CurrentItem);
        Assert.Equal(2.77f, chair.transform.position.z, 1);
        InputStandIn.Key("<Mouse>/rightButton");
        Assert.False(pm.HasActivePlacement);
        Assert.Equal(new Vector3(-3, 0, 0), chair.transform.position);

        var inv = GameManager.instance.defaultInventory;
        // Take puts the chair into the inventory and deactivates it. Dropping it places it in
        // front of the player, outside any container.
        Assert.True(item.Take());
        Assert.False(chair.activeSelf);
        Assert.True(inv.Drop(item));
        Assert.True(chair.activeSelf);
        Assert.Null(item.Container);
        Assert.Equal(2.77f, chair.transform.position.z, 1);

        Assert.True(item.Take());
        var crate = new GameObject("Crate");
        // The collider is centred on the drop spot, so the drop finds no room. The item goes back
        // to the player's pouch and stays inactive.
        crate.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 2.77f);
        Assert.False(inv.Drop(item));
        Assert.False(pm.HasActivePlacement);
        Assert.Same(inv.GetPlayerPouch(), item.Container);
        Assert.False(chair.activeSelf);
        Assert.Empty(Engine.Errors);
    }
}

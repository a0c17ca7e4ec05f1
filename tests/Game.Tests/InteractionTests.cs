using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

public class InteractionTests
{
    static int Layer => LayerMask.NameToLayer("Interactable");
    static InputActionAsset Actions => UnityEngine.Object.FindFirstObjectByType<PlayerInput>().actions;
    static void Press(string action) => InputStandIn.Press(Actions, action);

    /// <summary>Frames until the condition holds (real time passes for Task.Delay); false after the time-out.</summary>
    static bool Until(Func<bool> done, int ms = 4000)
    {
        var sw = Stopwatch.StartNew();
        while (!done()) { if (sw.ElapsedMilliseconds > ms) return false; Engine.Frame(); System.Threading.Thread.Sleep(1); }
        return true;
    }
    static void RunFor(int ms) => Until(() => false, ms);

    /// <summary>The boot scene in a level: no menu open, the game camera at (20, 1.5, 0) looking along +z.</summary>
    static Camera Level()
    {
        BootScene.Build();
        Engine.Frames(3);
        UIManager.instance.CloseMenu();
        var cam = GameManager.instance.Cam;
        cam.transform.position = new Vector3(20, 1.5f, 0);
        cam.transform.rotation = Quaternion.identity;
        return cam;
    }

    static InteractionHandle Player(out UIInteractionPopUp popUp)
    {
        var hud = new GameObject("HUD");
        var doc = BootScene.Doc(hud, "InteractionPopUp", "UI/InteractionPopUp", typeof(UIInteractionPopUp));
        doc.SetActive(false);
        popUp = doc.GetComponent<UIInteractionPopUp>();
        BootScene.Set(popUp, "uiDocument", doc.GetComponent<UIDocument>());
        var handle = new GameObject("Player").AddComponent<InteractionHandle>();
        BootScene.Set(handle, "interactableLayer", (LayerMask)(1 << Layer));
        BootScene.Set(handle, "interactionPopUp", popUp);
        BootScene.Wire(handle);
        return handle;
    }

    static Interactable Thing(string name, Vector3 pos, params Interaction[] interactions)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        g.layer = Layer;
        g.transform.position = pos;
        g.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
        var i = g.AddComponent<Interactable>();
        i.Interactions = interactions.ToList();
        g.SetActive(true);
        return i;
    }

    static Interaction Act(string title, Action run = null, Inter_State state = Inter_State.none)
    {
        var a = new Interaction { Title = title, state = state, Interact = new UnityEvent<int, float, string>() };
        if (run != null) a.Interact.AddListener((i, f, s) => run());
        return a;
    }

    static Vector2 ScreenPoint(Camera c, Vector3 p)
    {
        var d = Quaternion.Inverse(c.transform.rotation) * (p - c.transform.position);
        float tan = Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector2((d.x / d.z / (tan * c.aspect) + 1) * c.pixelWidth / 2, (d.y / d.z / tan + 1) * c.pixelHeight / 2);
    }

    static VisualElement Root(Component c) => c.GetComponent<UIDocument>().rootVisualElement;
    static List<Button> Buttons(UIInteractionPopUp p) => Root(p).Q("Container").Query<Button>().ToList();

    static Item Torch(Vector3 pos)
    {
        var g = new GameObject("Torch");
        g.SetActive(false);
        g.layer = Layer;
        g.transform.position = pos;
        g.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.2f, 0.6f);
        var item = g.AddComponent<Item>();
        BootScene.Set(item, "displayName", "Torch");
        BootScene.Set(item, "description", "A hand torch.");
        BootScene.Set(item, "width", 2);
        BootScene.Set(item, "stackMax", 5);
        BootScene.Set(item, "stackSize", 3);
        BootScene.Set(item, "weightPerUnit", 0.5f);
        g.AddComponent<snapshot_data>();
        BootScene.Obj(g, "Model", typeof(Animator));
        item.Inspect.Title = "Inspect";
        item.Inspect.Interact.AddListener((a, b, c) => item.OnInspect());
        g.AddComponent<Interactable>().Interactions = new List<Interaction> { item.Inspect };
        g.SetActive(true);
        return item;
    }

    static string Text(string name) => ((TextElement)UIStandIn.Find(name)).text;

    [Fact]
    public void LookingSelectsTheInteractableInRangeAndLookAroundPicksByMouse()
    {
        var cam = Level();
        var handle = Player(out _);
        var crate = Thing("Crate", new Vector3(20, 1.5f, 1.2f), Act("Open"));
        var shelf = Thing("Shelf", new Vector3(21, 1.5f, 1.2f), Act("Search"));
        int selected = 0, deselected = 0;
        crate.OnSelected.AddListener(() => selected++);
        crate.OnDeselected.AddListener(() => deselected++);
        Engine.Frames(15);
        Assert.Same(crate, handle.currentInteractable);
        Assert.Equal(1, selected);

        InputStandIn.Hold(Actions, "Player/LookAround", true);
        InputStandIn.MousePosition = ScreenPoint(cam, shelf.transform.position);
        Engine.Frames(2);
        Assert.Same(shelf, handle.currentInteractable);
        Assert.Equal(1, deselected);
        InputStandIn.MousePosition = new Vector2(10, cam.pixelHeight - 10); // the ceiling: nothing there
        Engine.Frames(2);
        Assert.Null(handle.currentInteractable);
        InputStandIn.Hold(Actions, "Player/LookAround", false);

        Engine.Frames(15);
        Assert.Same(crate, handle.currentInteractable);
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        Engine.Frames(15);
        Assert.Null(handle.currentInteractable);
        Assert.Equal(2, deselected);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InteractingRunsQuickOrChosenInteractionsAndATimedOneShowsItsProgress()
    {
        Level();
        var handle = Player(out var popUp);
        int opened = 0;
        var repair = Act(null);
        BootScene.Set(repair, "scriptObj", Resources.Load<Interaction_ScriptObj>("Interactions/Repair"));
        var generator = Thing("Generator", new Vector3(20, 1.5f, 1.2f),
            Act("Open", () => opened++), Act("Unlock", null, Inter_State.locked), repair);
        Assert.True(Until(() => repair.Title == "Repair"));
        Engine.Frames(15);

        Press("Player/QuickInteract");
        Assert.Equal(1, opened);
        Press("Player/Interaction");
        Assert.True(popUp.gameObject.activeSelf);
        Assert.Equal("Generator", Root(popUp).Q<Label>("Title").text);
        var buttons = Buttons(popUp);
        Assert.Equal(new[] { "Open", "Unlock", "Repair" }, buttons.Select(b => b.text));
        Assert.True(buttons[1].ClassListContains("state-locked"));
        Assert.Throws<InvalidOperationException>(() => UIStandIn.Click(buttons[1])); // locked: the button is disabled
        UIStandIn.Click(buttons[2]);
        Assert.False(popUp.gameObject.activeSelf);
        Assert.True(InteractionSystem.instance.IsBusy());

        var dialog = Root(UIProgressBarSystem.Instance);
        Label text = dialog.Q<Label>("Text"), percent = dialog.Q<Label>("Percent");
        Engine.Frames(15);
        Assert.Equal("Repairing...", text.text);
        Assert.InRange(int.Parse(percent.text.TrimEnd('%')), 40, 60);
        Assert.True(Until(() => text.text == "Repaired"));
        Assert.Equal("100%", percent.text);
        Assert.True(Until(() => !InteractionSystem.instance.IsBusy() && !UIProgressBarSystem.Instance.gameObject.activeSelf));

        Press("Player/Interaction");
        UIStandIn.Click(Buttons(popUp)[2]);
        Engine.Frames(5);
        text = Root(UIProgressBarSystem.Instance).Q<Label>("Text"); // a fresh tree each time it shows
        UIStandIn.Click("Cancel");
        Assert.Equal("Stopping repair...", text.text);
        Assert.True(Until(() => text.text == "Repair stopped", 1000));
        Assert.True(Until(() => !InteractionSystem.instance.IsBusy()));
        Assert.False(repair.busy);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MessagesShowAToastAProgressDialogAndAConfirmation()
    {
        BootScene.Build();
        Engine.Frames(3);
        BootScene.Set(UIDialogSystem.Instance, "displayDuration", 0.1f);
        DialogSystem.instance.SendDialog("", Dialog_Type.error); // nothing to say: no toast
        Assert.False(UIDialogSystem.Instance.gameObject.activeSelf);
        DialogSystem.instance.SendDialog("Door jammed", Dialog_Type.warning);
        var label = Root(UIDialogSystem.Instance).Q<Label>("Text");
        Assert.Equal("Door jammed", label.text);
        Assert.True(label.parent.ClassListContains("inter-dialog-warning"));
        Assert.Equal(0f, label.style.opacity.value);
        Engine.Frames(30);
        Assert.InRange(label.style.opacity.value, 0.2f, 0.8f); // fading in
        Assert.True(Until(() => label.style.opacity.value == 1f));
        Assert.True(Until(() => !UIDialogSystem.Instance.gameObject.activeSelf));
        Assert.Equal(0f, label.style.opacity.value);

        var ds = DialogSystem.instance;
        ds.ShowProgressDialog("Loading", "Loaded", "Load aborted", "Aborting");
        ds.UpdateProgress(3, 4);
        var dialog = Root(UIProgressBarSystem.Instance);
        Assert.Equal("Loading", dialog.Q<Label>("Text").text);
        Assert.Equal("75%", dialog.Q<Label>("Percent").text);
        Assert.Equal(75f, dialog.Q<ProgressBar>("Progress").value);
        var hide = ds.HideProgressDialog(true);
        Assert.Equal("Loaded", dialog.Q<Label>("Text").text);
        Assert.Equal("100%", dialog.Q<Label>("Percent").text);
        Assert.True(Until(() => hide.IsCompleted && !UIProgressBarSystem.Instance.gameObject.activeSelf));

        var confirm = UIManager.instance.confirmPopUp;
        var yes = confirm.Show("Reset the controls?");
        Assert.Equal("Reset the controls?", ((Label)UIStandIn.Find("Info")).text);
        UIStandIn.Click("Confirm");
        Assert.True(yes.IsCompleted && yes.Result);
        Assert.False(confirm.gameObject.activeSelf);
        var no = confirm.Show("Reset the controls?");
        UIStandIn.Click("Cancel");
        Assert.True(no.IsCompleted && !no.Result);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InspectingAnItemShowsItsDataAndMovesTurnsResetsAndClosesTheCopy()
    {
        Level();
        Player(out var popUp);
        var item = Torch(new Vector3(20, 1.5f, 1.2f));
        Engine.Frames(15);
        Press("Player/Interaction");
        UIStandIn.Click(Buttons(popUp).Single(b => b.text == "Inspect"));
        Engine.Frames(2);
        Assert.Equal("Torch", Text("Title"));
        Assert.Equal("Amount: 3 --- (5)", Text("Amount"));
        Assert.Equal("Weight: 1.5 --- (0.5)", Text("Weight"));
        Assert.Equal("Grid: 2 x 1", Text("Grid"));
        Assert.Equal("A hand torch.", Text("text"));

        var pos = Inspector.instance.transform.Find("Pos");
        var copy = pos.GetChild(0).gameObject;
        Assert.NotSame(item.gameObject, copy);
        Assert.Equal(LayerMask.NameToLayer("Inspector"), copy.layer);
        item.OnInspect(); // already inspecting: no second copy
        Assert.Equal(1, pos.childCount);

        var opened = pos.localPosition;
        InputStandIn.Value(Actions, "Inspector/Move", new Vector2(1, 0));
        Engine.Frames(10);
        InputStandIn.Value(Actions, "Inspector/Move", Vector2.zero);
        Assert.True(pos.localPosition.z < opened.z - 0.5f);
        float x = pos.position.x;
        InputStandIn.Value(Actions, "Inspector/ScrollWheel", new Vector2(0, 1));
        Assert.True(pos.position.x < x);
        InputStandIn.MousePosition = new Vector2(100, 100);
        InputStandIn.Hold(Actions, "Inspector/Click", true);
        InputStandIn.MousePosition = new Vector2(160, 100);
        Engine.Frames(5);
        InputStandIn.Hold(Actions, "Inspector/Click", false);
        Assert.NotEqual(Quaternion.identity, pos.rotation);

        UIStandIn.Click("Change");
        Assert.Equal(100, copy.GetComponentInChildren<Animator>().GetInteger("State"));
        UIStandIn.Click("Reset");
        Assert.Equal(opened, pos.localPosition);
        Assert.Equal(Quaternion.identity, pos.rotation);
        UIStandIn.Click("Close");
        Engine.Frames(1);
        Assert.False(Inspector.instance.busy);
        Assert.True(copy == null);
        Assert.Null(UIStandIn.Find("Title"));
        Assert.True(item.gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InspectorWindowedRendersToATextureCapturesIconsAndSnapshotMeasuresTheItem()
    {
        BootScene.Build();
        Engine.Frames(3);
        var item = Torch(new Vector3(5, 0, 5));
        var ins = Inspector.instance;
        bool windowed = false;
        ins.Inspecting.AddListener((a, b, c, w) => windowed = w);
        ins.Inspect_Windowed(item.gameObject);
        Assert.True(windowed);
        var target = ins.transform.Find("cam").GetComponent<Camera>().targetTexture;
        Assert.Equal((Screen.width, Screen.height), (target.width, target.height));
        ins.Clear();

        var data = item.GetComponent<snapshot_data>();
        var sizing = data.Sizing();
        var sw = Stopwatch.StartNew(); int f0 = Time.frameCount;
        bool ok = Until(() => sizing.IsCompleted, 30000);
        Console.WriteLine($"SIZING {ok} {sw.ElapsedMilliseconds} ms {Time.frameCount - f0} frames {data.Size} {data.Offset}");
        Assert.True(ok);
        Assert.Equal(0.6f, data.Size.x, 2);
        Assert.Equal(0.2f, data.Size.y, 2);
        Assert.Equal(0.4f, data.Size.z, 2);
        Assert.Equal(0f, data.Offset.magnitude, 2);

        item.GenerateIcon();
        Assert.True(Until(() => item.IconIso != null));
        Assert.Equal((256, 256), (item.IconIso.width, item.IconIso.height));
        var iso = ins.CaptureIso(item.gameObject);
        Assert.True(Until(() => iso.IsCompleted));
        Assert.Equal(256, iso.Result.width);
        Engine.Frames(1);
        Assert.False(ins.busy);
        Assert.Equal(0, ins.transform.Find("Pos").childCount);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MouseTrackingFindsThePointersWorldPoint()
    {
        BootScene.Build();
        Engine.Frames(3);
        var cam = Camera.main;
        cam.transform.position = new Vector3(0, 10, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        var tracking = new GameObject("MouseTracking").AddComponent<MouseTracking>();
        BootScene.Wire(tracking);
        Engine.Frames(1);
        InputStandIn.MousePosition = ScreenPoint(cam, new Vector3(3, 0, 2));
        Assert.True(tracking.GetWorldSpace(out var p));
        Assert.Equal(3f, p.x, 2);
        Assert.Equal(0f, p.y, 2);
        Assert.Equal(2f, p.z, 2);
        cam.transform.rotation = Quaternion.identity; // the upper half of the screen is sky
        InputStandIn.MousePosition = new Vector2(cam.pixelWidth / 2f, cam.pixelHeight - 1);
        Assert.False(tracking.GetWorldSpace(out p));
        Assert.Equal(Vector3.zero, p);
    }

    [Fact]
    public void ElevatorSlidesBothDoorsAndSelectsALevel()
    {
        Level();
        Player(out var popUp);
        var elevator = new GameObject("Elevator");
        elevator.SetActive(false);
        Elevator_Door_Handle Door(string name)
        {
            var d = BootScene.Obj(elevator, name, typeof(Elevator_Door_Handle)).GetComponent<Elevator_Door_Handle>();
            var left = BootScene.Obj(d.gameObject, "Left"); BootScene.Obj(left, "LeftInner");
            var right = BootScene.Obj(d.gameObject, "Right"); BootScene.Obj(right, "RightInner");
            BootScene.Set(d, "Door_Main", left); BootScene.Set(d, "Door_Main_2", right);
            d.door_way = 1f; d.door_speed = 2f;
            return d;
        }
        var car = Door("CarDoor"); var floor = Door("FloorDoor");
        var display = BootScene.Obj(elevator, "Display", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var levelUi = BootScene.Doc(elevator, "LevelSelect", "UI/ElevatorLevel").GetComponent<UIDocument>();
        levelUi.enabled = false;
        var handle = elevator.AddComponent<Elevator_Handle>();
        BootScene.Set(handle, "Level", display); BootScene.Set(handle, "level_ui", levelUi);
        BootScene.Set(handle, "elv_door", car); BootScene.Set(handle, "flr_door", floor);
        var panel = Thing("Panel", new Vector3(20, 1.5f, 1.2f), Act("Doors", handle.Switch_Door), Act("Floor", handle.Level_Select));
        elevator.SetActive(true);
        Engine.Frames(15);

        Press("Player/QuickInteract");
        Engine.Frames(10);
        Press("Player/QuickInteract"); // still sliding: refused
        Assert.True(handle.state.HasFlag(Elevator_Handle.State.open | Elevator_Handle.State.busy));
        var left = car.transform.Find("Left");
        Assert.InRange(left.localPosition.x, -0.5f, -0.2f);
        Assert.True(Until(() => handle.state == Elevator_Handle.State.open));
        foreach (var d in new[] { car, floor })
        {
            Assert.Equal(-1f, d.transform.Find("Left").localPosition.x, 3);
            Assert.Equal(1f, d.transform.Find("Right").localPosition.x, 3);
            Assert.Equal(-1f, d.transform.Find("Left/LeftInner").localPosition.x, 3);
        }
        handle.Switch_Door();
        Assert.True(Until(() => handle.state == Elevator_Handle.State.none));
        Assert.Equal(0f, left.localPosition.x, 3);

        foreach (var (level, shown) in new[] { ("3", "03"), ("-2", "-02"), ("12", "12") })
        {
            Press("Player/Interaction");
            UIStandIn.Click(Buttons(popUp).Single(b => b.text == "Floor"));
            UIStandIn.SetValue("value", level);
            UIStandIn.Click("confirm");
            Assert.Equal(shown, display.text);
            Assert.False(levelUi.enabled);
        }
        handle.Level_Select();
        UIStandIn.SetValue("value", "5");
        UIStandIn.Click("abort");
        Assert.Equal("12", display.text);
        Assert.Null(UIStandIn.Find("confirm"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DisplayHandsItsTextureOnAndRefreshesAtItsRate()
    {
        BootScene.Build();
        var monitor = new GameObject("Monitor");
        monitor.SetActive(false);
        var screen = BootScene.Doc(monitor, "Screen", "UI/Terminal").GetComponent<UIDocument>();
        var target = new DisplayManager.DisplayTarget
        {
            panel = ScriptableObject.CreateInstance<PanelSettings>(), texture = new RenderTexture(512, 256, 0),
            material = new Material(), document = screen,
        };
        var display = monitor.AddComponent<DisplayManager>();
        BootScene.Set(display, "displayTargets", new List<DisplayManager.DisplayTarget> { target });
        BootScene.Set(display, "refreshRate", 20f);
        monitor.SetActive(true);
        Assert.Same(target.texture, target.panel.targetTexture);
        Assert.Same(target.texture, target.material.mainTexture);
        Assert.Same(target.panel, screen.panelSettings);
        Assert.Equal((512, 256), (target.liveTexture.width, target.liveTexture.height));
        RunFor(500);
        Assert.InRange(target.liveTexture.updateCount, 4u, 10u); // 50 ms apart
        display.enabled = false;
        uint count = target.liveTexture.updateCount;
        RunFor(200);
        Assert.Equal(count, target.liveTexture.updateCount);
    }

    [Fact]
    public void TerminalTypesItsLibraryWithEachCategorysSettingsUntilDisabled()
    {
        BootScene.Build();
        var room = new GameObject("Room");
        room.SetActive(false);
        var terminal = BootScene.Doc(room, "Terminal", "UI/Terminal", typeof(SnippetLibraryBehavior));
        var printer = terminal.GetComponent<SnippetLibraryBehavior>();
        BootScene.Set(printer, "library", Resources.Load<SnippetLibrary>("Terminal/SnippetLibrary"));
        BootScene.Set(printer, "uiDocument", terminal.GetComponent<UIDocument>());
        room.SetActive(true);
        var label = Root(printer).Q<Label>("Text");
        string Bars(int n) => "[" + new string('|', n) + "] " + n + "%";
        string round = "...\nBOOT OK" + "for i in 1..3\nnext\n" // start: dots, by char; loops: by line
            + "[] 0%\n" + Bars(33) + "\n" + Bars(67) + "\n" + Bars(100) + "\nSELECT 1"; // query: percent, instant
        Assert.True(Until(() => label.text.Length > round.Length + 1));
        Assert.StartsWith(round + ".", label.text); // math does not play on enable: the next round starts
        room.SetActive(false);
        string shown = label.text;
        RunFor(200);
        Assert.Equal(shown, label.text);
        Assert.Empty(Engine.Errors);
    }
}

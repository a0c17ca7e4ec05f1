/*
 * Drives the interaction, dialog, inspector, elevator, display and terminal components through a
 * built boot scene and checks what they show. The helpers at the top build a level camera, a
 * player carrying an InteractionHandle and its pop-up, and interactables placed on the camera's
 * view line. Input goes in as presses, holds and values on the PlayerInput's action asset, and UI
 * clicks go through UIStandIn. The tests then advance frames or poll with Until and assert on
 * selection, UI text, busy flags and transforms. Many of them end by requiring that Engine.Errors
 * stayed empty.
 */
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
using static TestFrames;

public class InteractionTests
{
    /// <summary>
    /// The layer is looked up by name on every use. Thing, Torch and the bridge knob put their
    /// colliders on it, and Player builds the handle's mask from it.
    /// </summary>
    static int Layer => LayerMask.NameToLayer("Interactable");
    /// <summary>
    /// The action asset is found again on each access from the first PlayerInput in the scene, so
    /// it only works once the boot scene is built.
    /// </summary>
    static InputActionAsset Actions => UnityEngine.Object.FindFirstObjectByType<PlayerInput>().actions;
    static void Press(string action) => InputStandIn.Press(Actions, action);

    /// <summary>
    /// The predicate never holds, so the call just lets the given milliseconds pass. Its false
    /// result is ignored.
    /// </summary>
    static void RunFor(int ms) => Until(() => false, ms);

    /// <summary>The boot scene in a level: no menu open, the game camera at (20, 1.5, 0) looking along +z.</summary>
    static Camera Level()
    {
        BootScene.Build();
        Assert.True(Until(() => GameManager.instance.IsMainMenu())); // the start has loaded the main menu
        // These run only after that wait, so the start's own menu step cannot run after the level
        // state set here.
        GameManager.instance.SetMainMenu(false);
        UIManager.instance.CloseMenu();
        var cam = GameManager.instance.Cam;
        // Thing places its box at (20, 1.5, 1.2), so from here it lies 1.2 m straight down the
        // view axis.
        cam.transform.SetPositionAndRotation(new Vector3(20, 1.5f, 0), Quaternion.identity);
        return cam;
    }

    static InteractionHandle Player(out UIInteractionPopUp popUp)
    {
        // The pop-up document starts inactive. The tests read its activeSelf as "pop-up open".
        var doc = BootScene.Doc(new GameObject("HUD"), "PopUp", "UI/InteractionPopUp", typeof(UIInteractionPopUp));
        doc.SetActive(false);
        popUp = doc.GetComponent<UIInteractionPopUp>();
        BootScene.Set(popUp, "uiDocument", doc.GetComponent<UIDocument>());
        var handle = new GameObject("Player").AddComponent<InteractionHandle>();
        // The mask is the single bit of the layer index. For example, layer index 8 gives 1 << 8 =
        // 256, so the handle only sees colliders on that layer.
        BootScene.Set(handle, "interactableLayer", (LayerMask)(1 << Layer));
        BootScene.Set(handle, "interactionPopUp", popUp);
        BootScene.Wire(handle);
        return handle;
    }

    static GameObject Box(string name, Vector3 pos, Vector3 size, int layer = 0)
    {
        // Layer 0 is Unity's Default layer, so plain boxes such as the wall can block the view
        // without being selectable.
        var g = new GameObject(name) { layer = layer };
        g.transform.position = pos;
        g.AddComponent<BoxCollider>().size = size;
        return g;
    }

    /// <summary>An interactable 1.2 m ahead of the level camera.</summary>
    static Interactable Thing(string name, params Interaction[] interactions)
    {
        // A 0.4 m cube centred on the level camera's view line.
        var g = Box(name, new Vector3(20, 1.5f, 1.2f), Vector3.one * 0.4f, Layer);
        // The object stays inactive while the component is added, so Interactable's Awake and
        // OnEnable run at SetActive(true), after Interactions has been assigned.
        g.SetActive(false);
        var i = g.AddComponent<Interactable>();
        i.Interactions = interactions.ToList();
        g.SetActive(true);
        return i;
    }

    static Interaction Act(string title, Action run = null, Inter_State state = 0, string asset = null)
    {
        // A fresh UnityEvent is needed so that the listener below has something to attach to.
        // State 0 means no flags set.
        var a = new Interaction { Title = title, state = state, Interact = new UnityEvent<int, float, string>() };
        // The event's int, float and string arguments are dropped. Only the callback runs.
        if (run != null) a.Interact.AddListener((i, f, s) => run());
        // The title can stay null here. Tests that use an asset wait until Title becomes "Repair",
        // so it arrives later from the loaded Interaction_ScriptObj.
        if (asset != null) BootScene.Set(a, "scriptObj", Resources.Load<Interaction_ScriptObj>(asset));
        return a;
    }

    static Item Torch(Vector3 pos)
    {
        // The collider is 0.4 by 0.2 by 0.6. The snapshot test expects a measured Size of (0.6,
        // 0.2, 0.4), with x and z swapped.
        var g = Box("Torch", pos, new Vector3(0.4f, 0.2f, 0.6f), Layer);
        g.SetActive(false);
        var item = g.AddComponent<Item>();
        // These values feed the inspector text. A stack of 3 with a maximum of 5 gives "Amount: 3
        // --- (5)", and 3 units at 0.5 give "Weight: 1.5 --- (0.5)". Width 2 with the default
        // height gives "Grid: 2 x 1".
        var fields = new Dictionary<string, object> { ["displayName"] = "Torch", ["description"] = "A hand torch.", ["width"] = 2,
            ["stackMax"] = 5, ["stackSize"] = 3, ["weightPerUnit"] = 0.5f };
        foreach (var f in fields) BootScene.Set(item, f.Key, f.Value);
        g.AddComponent<snapshot_data>();
        // The Animator on the Model child is where the inspector's Change button writes State 100
        // on the copy.
        BootScene.Obj(g, "Model", typeof(Animator));
        item.Inspect.Title = "Inspect";
        item.Inspect.Interact.AddListener((a, b, c) => item.OnInspect()); // as the scene wires it
        // Inspect is the item's only interaction, so the pop-up lists just that button.
        g.AddComponent<Interactable>().Interactions = new List<Interaction> { item.Inspect };
        g.SetActive(true);
        return item;
    }

    static Vector2 ScreenPoint(Camera c, Vector3 p)
    {
        // This is a pinhole projection. The point is moved into camera space, and d.z must be
        // positive, meaning the point is in front of the camera.
        var d = Quaternion.Inverse(c.transform.rotation) * (p - c.transform.position);
        float tan = Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // x/z is scaled by the half-width tangent (tan times aspect) and y/z by the half-height
        // tangent, then mapped from -1..1 to pixels. A point straight ahead gives (pixelWidth/2,
        // pixelHeight/2). The shelf, 1 m right at 1.2 m ahead, gives x/z = 0.83.
        return new Vector2((d.x / d.z / (tan * c.aspect) + 1) * c.pixelWidth / 2, (d.y / d.z / tan + 1) * c.pixelHeight / 2);
    }

    static VisualElement Root(Component c) => c.GetComponent<UIDocument>().rootVisualElement;
    static List<Button> Buttons(UIInteractionPopUp p) => Root(p).Q("Container").Query<Button>().ToList();
    /// <summary>
    /// Returns null when no element has that name, and also when the found element is not a
    /// TextElement.
    /// </summary>
    static string Text(string name) => ((TextElement)UIStandIn.Find(name))?.text;
    /// <summary>
    /// Returns null while the component's GameObject is inactive. A null Toast() or Progress()
    /// therefore means the toast or bar is hidden.
    /// </summary>
    static string Shown(Component c) => c.gameObject.activeSelf ? Root(c).Q<Label>("Text").text : null;
    static string Toast() => Shown(UIDialogSystem.Instance);
    static string Progress() => Shown(UIProgressBarSystem.Instance);

    [Fact]
    public void LookingSelectsTheInteractableInRangeAndLookAroundPicksByMouse()
    {
        var cam = Level();
        var handle = Player(out var popUp);
        var crate = Thing("Crate", Act("Open"));
        var shelf = Thing("Shelf", Act("Search"));
        // The shelf sits at x 21, off the centre ray, so the looking phase can only pick the
        // crate.
        shelf.transform.position += Vector3.right; // beside the view line
        int selected = 0;
        // The counter goes up on select and down on deselect. The later 0 proves the crate was
        // deselected exactly once when the mouse picked the shelf.
        crate.OnSelected.AddListener(() => selected++);
        crate.OnDeselected.AddListener(() => selected--);
        Engine.Frames(15);
        Assert.Equal((crate, 1), (handle.currentInteractable, selected));
        Press("Player/LookAlt"); // only while looking around
        Assert.False(popUp.gameObject.activeSelf);

        // While LookAround is held, selection follows the mouse ray, aimed here at the shelf's
        // projected centre.
        InputStandIn.Hold(Actions, "Player/LookAround", true);
        InputStandIn.MousePosition = ScreenPoint(cam, shelf.transform.position);
        Engine.Frames(2);
        Assert.Equal((shelf, 0), (handle.currentInteractable, selected));
        Press("Player/LookAlt"); // opens the pop-up of what the mouse picked
        Assert.True(popUp.gameObject.activeSelf);
        popUp.gameObject.SetActive(false);
        // Screen y grows upward, so this pixel is near the top-left corner, where the ray misses
        // both boxes.
        InputStandIn.MousePosition = new Vector2(10, cam.pixelHeight - 10); // nothing there
        Engine.Frames(2);
        Assert.Null(handle.currentInteractable);
        InputStandIn.Hold(Actions, "Player/LookAround", false);
        // Turned 180° the camera faces -z, away from both boxes, so the centre ray finds nothing.
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        Engine.Frames(15);
        Assert.Null(handle.currentInteractable);
    }

    [Fact]
    public void SelectionNeedsLineOfSightAnEnabledInteractableAndFollowsBridges()
    {
        Level();
        var handle = Player(out _);
        var safe = Thing("Safe", Act("Open"));
        // The wall is 2 m wide with its front face at z 0.85, between the camera at z 0 and the
        // safe's front face at z 1.0. It is on layer 0, so it blocks without being selectable.
        var wall = Box("Wall", new Vector3(20, 1.5f, 0.9f), new Vector3(2, 2, 0.1f));
        Engine.Frames(15);
        Assert.Null(handle.currentInteractable);
        // Destroy takes effect at the end of the frame. The following frames let the handle see
        // the cleared line.
        UnityEngine.Object.Destroy(wall);
        Engine.Frames(15);
        Assert.Same(safe, handle.currentInteractable);
        // Disabling only the Interactable component is enough to drop the selection.
        safe.enabled = false;
        Engine.Frames(15);
        Assert.Null(handle.currentInteractable);
        safe.enabled = true;
        safe.gameObject.layer = 0; // only its handle is on the interaction layer
        // The knob is a 0.1 m cube at z 0.95, in front of the safe and on the interaction layer.
        // Its bridge's target makes the handle report the safe, not the knob.
        var knob = Box("Knob", new Vector3(20, 1.5f, 0.95f), Vector3.one * 0.1f, Layer);
        BootScene.Set(knob.AddComponent<InteractableBridge>(), "target", safe);
        Engine.Frames(15);
        Assert.Same(safe, handle.currentInteractable);
    }

    [Fact]
    public void InteractingRunsQuickOrChosenInteractionsAndATimedOneShowsItsProgress()
    {
        Level();
        Player(out var popUp);
        int opened = 0;
        var repair = Act(null, null, 0, "Interactions/Repair");
        Thing("Generator", Act("Open", () => opened++), Act("Unlock", null, Inter_State.locked), repair);
        Assert.True(Until(() => repair.Title == "Repair"));
        Engine.Frames(15);

        // QuickInteract runs the first interaction in the list, here Open.
        Press("Player/QuickInteract");
        Assert.Equal(1, opened);
        Press("Player/Interaction");
        Assert.Equal("Generator", Text("Title"));
        var buttons = Buttons(popUp);
        // The buttons follow the list order, and each shows its Title.
        Assert.Equal(new[] { "Open", "Unlock", "Repair" }, buttons.Select(b => b.text));
        Assert.True(buttons[1].ClassListContains("state-locked"));
        // UIStandIn.Click throws on this button, which the test takes to mean the button is
        // disabled.
        Assert.Throws<InvalidOperationException>(() => UIStandIn.Click(buttons[1])); // locked: disabled
        UIStandIn.Click(buttons[2]);
        Assert.False(popUp.gameObject.activeSelf);
        // Starting the timed interaction closes the pop-up and marks the interaction system busy
        // until it ends.
        Assert.True(InteractionSystem.instance.IsBusy());
        Engine.Frames(15);
        Assert.Equal("Repairing...", Progress());
        // After 15 frames the bar is expected roughly halfway. The text is parsed with its
        // trailing % removed.
        Assert.InRange(int.Parse(Text("Percent").TrimEnd('%')), 40, 60);
        Assert.True(Until(() => Progress() == "Repaired"));
        Assert.Equal("100%", Text("Percent"));
        // Once finished the system stops being busy and the bar hides, so Progress() returns null.
        Assert.True(Until(() => !InteractionSystem.instance.IsBusy() && Progress() == null));

        Press("Player/Interaction");
        UIStandIn.Click(Buttons(popUp)[2]);
        Engine.Frames(5);
        // Cancel during a run switches the bar to a stopping text first, then to the stopped text
        // within a second.
        UIStandIn.Click("Cancel");
        Assert.Equal("Stopping repair...", Progress());
        Assert.True(Until(() => Progress() == "Repair stopped", 1000));
        Assert.True(Until(() => !InteractionSystem.instance.IsBusy()));
        // The Interaction's own busy flag must clear after a cancelled run, not only the system's.
        Assert.False(repair.busy);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LockedDisabledHiddenBusyAndUncancellableInteractionsKeepTheirRules()
    {
        Level();
        Player(out var popUp);
        int runs = 0;
        // Each callback bumps runs, so runs staying 0 proves that none of these interactions ran.
        var locked = Act("Unlock", () => runs++, Inter_State.locked);
        locked.info_text.tooltip = "Needs the red key";
        var broken = Act("Start", () => runs++, Inter_State.disabled);
        broken.info_text.error = "Fuse blown";
        var jammed = Act("Jam", () => runs++, Inter_State.locked | Inter_State.disabled); // no texts: shown, not run
        Thing("Switch", locked, broken, Act("Debug", () => runs++, Inter_State.hidden), jammed);
        Engine.Frames(15);
        Press("Player/QuickInteract"); // the first one is locked
        Assert.Equal(0, runs);
        Press("Player/Interaction");
        // The hidden Debug interaction gets no button. The other three keep their list order.
        Assert.Equal(new[] { "Unlock", "Start", "Jam" }, Buttons(popUp).Select(b => b.text));
        Assert.All(Buttons(popUp), b => Assert.False(b.enabledSelf));
        // Executing a locked interaction shows its tooltip as an info toast instead of running it.
        locked.Execute();
        Assert.Equal("Needs the red key", Toast());
        Assert.True(Root(UIDialogSystem.Instance).Q("Dialog").ClassListContains("inter-dialog-info"));
        // A disabled one shows its error text.
        broken.Execute();
        Assert.Equal("Fuse blown", Toast());
        // With no texts, both the combined locked-and-disabled state and plain disabled still do
        // not run.
        jammed.Execute();
        jammed.state = Inter_State.disabled;
        jammed.Execute();
        Assert.Equal(0, runs);

        var repair = Act(null, null, 0, "Interactions/Repair");
        // This interaction is on no Interactable, so its data is loaded by an explicit call before
        // the wait.
        repair.SetDataAsync();
        Assert.True(Until(() => repair.Title == "Repair"));
        // The nocancel bit is ORed into the asset's progress settings, keeping the others.
        repair.progress_set |= Progress_Setting.nocancel;
        repair.Execute();
        // A second Execute while the first run is still going only shows an "already busy" toast.
        repair.Execute();
        Assert.Equal("already busy", Toast());
        Assert.Null(UIStandIn.Find("Cancel"));
        Assert.True(Until(() => Progress() == "Repaired"));
    }

    [Fact]
    public void MessagesShowAFadingToastAndAConfirmationAnswers()
    {
        BootScene.Build();
        Engine.Frames(3);
        // A 0.1 s hold keeps the full show-and-hide cycle short.
        BootScene.Set(UIDialogSystem.Instance, "displayDuration", 0.1f);
        // An empty message leaves the toast object inactive.
        DialogSystem.instance.SendDialog("", Dialog_Type.error); // nothing to say: no toast
        Assert.False(UIDialogSystem.Instance.gameObject.activeSelf);
        DialogSystem.instance.SendDialog("Door jammed", Dialog_Type.warning);
        var label = Root(UIDialogSystem.Instance).Q<Label>("Text");
        // A new toast starts fully transparent, and its parent carries the per-type class.
        Assert.Equal(("Door jammed", 0f), (label.text, label.style.opacity.value));
        Assert.True(label.parent.ClassListContains("inter-dialog-warning"));
        Engine.Frames(30);
        // After 30 frames the fade-in is partway, between 0.2 and 0.8 opacity.
        Assert.InRange(label.style.opacity.value, 0.2f, 0.8f); // fading in
        Assert.True(Until(() => label.style.opacity.value == 1f));
        Assert.True(Until(() => Toast() == null));

        BootScene.Set(UIDialogSystem.Instance, "displayDuration", 0f); // fades in for a second, then out for one
        DialogSystem.instance.SendDialog("Door jammed", Dialog_Type.warning);
        label = Root(UIDialogSystem.Instance).Q<Label>("Text"); // the shown document's new tree
        Assert.True(Until(() => label.style.opacity.value == 1f));
        Engine.Frames(10);
        // The second message arrives while the first toast is fading out. The assertion below
        // checks that the first fade's end does not hide the new one.
        DialogSystem.instance.SendDialog("Power out", Dialog_Type.warning); // while the first fades out
        Engine.Frames(55);
        Assert.Equal("Power out", Toast()); // the first one's end leaves it shown
        Assert.True(Until(() => Toast() == null));

        // Show returns a task that the Confirm or Cancel click completes with true or false.
        var yes = UIManager.instance.confirmPopUp.Show("Reset the controls?");
        Assert.Equal("Reset the controls?", Text("Info"));
        UIStandIn.Click("Confirm");
        // After answering, the Info element is gone, so the pop-up has closed.
        Assert.True(yes.IsCompleted && yes.Result && Text("Info") == null);
        var no = UIManager.instance.confirmPopUp.Show("Reset the controls?");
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
        // Single also checks that there is exactly one Inspect button.
        UIStandIn.Click(Buttons(popUp).Single(b => b.text == "Inspect"));
        Engine.Frames(2);
        Assert.Equal(new[] { "Torch", "Amount: 3 --- (5)", "Weight: 1.5 --- (0.5)", "Grid: 2 x 1", "A hand torch." },
            new[] { "Title", "Amount", "Weight", "Grid", "text" }.Select(Text));
        // The inspector shows a copy parented under its Pos child and moved to the Inspector
        // layer. The world item is left where it is.
        var pos = Inspector.instance.transform.Find("Pos");
        var copy = pos.GetChild(0).gameObject;
        Assert.NotSame(item.gameObject, copy);
        Assert.Equal(LayerMask.NameToLayer("Inspector"), copy.layer);
        item.OnInspect(); // already inspecting: no second copy
        Assert.Equal(1, pos.childCount);

        var opened = pos.localPosition;
        // Moving along x for 10 frames must pull Pos back by more than 0.5 m in local z.
        InputStandIn.Value(Actions, "Inspector/Move", new Vector2(1, 0));
        Engine.Frames(10);
        InputStandIn.Value(Actions, "Inspector/Move", Vector2.zero);
        Assert.True(pos.localPosition.z < opened.z - 0.5f);
        float x = pos.position.x;
        // A single scroll step moves Pos toward lower world x at once, with no frame in between.
        InputStandIn.Value(Actions, "Inspector/ScrollWheel", new Vector2(0, 1));
        Assert.True(pos.position.x < x);
        InputStandIn.MousePosition = new Vector2(100, 100);
        // The mouse moves 60 px right while Click is held, and that drag turns Pos.
        InputStandIn.Hold(Actions, "Inspector/Click", true);
        InputStandIn.MousePosition = new Vector2(160, 100);
        Engine.Frames(5);
        var turned = pos.rotation;
        Assert.NotEqual(Quaternion.identity, turned);
        Engine.Frames(5); // held, but the mouse stays: no more turning
        Assert.Equal(turned, pos.rotation);
        InputStandIn.Hold(Actions, "Inspector/Click", false);

        // Change sets State 100 on the copy's Animator. Reset restores the opening position and a
        // zero rotation.
        UIStandIn.Click("Change");
        Assert.Equal(100, copy.GetComponentInChildren<Animator>().GetInteger("State"));
        UIStandIn.Click("Reset");
        Assert.Equal((opened, Quaternion.identity), (pos.localPosition, pos.rotation));
        UIStandIn.Click("Close");
        Engine.Frames(1);
        Assert.False(Inspector.instance.busy);
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null on the
        // reference would not see.
        Assert.True(copy == null);
        Assert.Null(UIStandIn.Find("Title"));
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
        // Windowed inspection reports w = true through the Inspecting event and renders into a
        // screen-sized texture.
        ins.Inspect_Windowed(item.gameObject);
        Assert.True(windowed);
        var target = ins.transform.Find("cam").GetComponent<Camera>().targetTexture;
        Assert.Equal((Screen.width, Screen.height), (target.width, target.height));
        ins.Clear();
        ins.Inspect(item.gameObject); // full screen again: no released texture left on the camera
        Assert.Null(ins.transform.Find("cam").GetComponent<Camera>().targetTexture);
        ins.Clear();

        var data = item.GetComponent<snapshot_data>();
        // Sizing returns a task. After it completes, the size error plus the offset must round to
        // 0 at two decimals.
        var sizing = data.Sizing();
        Assert.True(Until(() => sizing.IsCompleted));
        Assert.Equal(0f, (data.Size - new Vector3(0.6f, 0.2f, 0.4f)).magnitude + data.Offset.magnitude, 2);

        // The icon is produced later, so the test polls until IconIso is set and expects 256 by
        // 256.
        item.GenerateIcon();
        Assert.True(Until(() => item.IconIso != null));
        Assert.Equal((256, 256), (item.IconIso.width, item.IconIso.height));
        var iso = ins.CaptureIso(item.gameObject);
        Assert.True(Until(() => iso.IsCompleted) && iso.Result.width == 256);
        Engine.Frames(1);
        // After a capture the inspector is free again and holds no copy under Pos.
        Assert.Equal((false, 0), (ins.busy, ins.transform.Find("Pos").childCount));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MouseTrackingFindsThePointersWorldPoint()
    {
        BootScene.Build();
        Engine.Frames(3);
        var cam = Camera.main;
        // The camera is 10 m up with a 90° pitch, looking straight down.
        cam.transform.SetPositionAndRotation(new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));
        // The ground's top face is at y 0: the centre at -0.5 plus half of the 1 m height.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        var tracking = new GameObject("MouseTracking").AddComponent<MouseTracking>();
        BootScene.Wire(tracking);
        Engine.Frames(1);
        InputStandIn.MousePosition = ScreenPoint(cam, new Vector3(3, 0, 2));
        // The projected pointer must map back to (3, 0, 2) within 0.01 m.
        Assert.True(tracking.GetWorldSpace(out var p));
        Assert.Equal(0f, (p - new Vector3(3, 0, 2)).magnitude, 2);
        // With a level camera the top edge of the screen hits nothing. The method then returns
        // false and sets p to zero.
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
        // The elevator stays inactive until every child and field is set, so its components start
        // with the full wiring.
        elevator.SetActive(false);
        var doors = new[] { "CarDoor", "FloorDoor" }.Select(name =>
        {
            var d = BootScene.Obj(elevator, name, typeof(Elevator_Door_Handle)).GetComponent<Elevator_Door_Handle>();
            foreach (var side in new[] { "Door_Main", "Door_Main_2" })
            {
                var leaf = BootScene.Obj(d.gameObject, side);
                if (name == "CarDoor" || side == "Door_Main") BootScene.Obj(leaf, "Inner"); // the sub door; the floor's second leaf has none
                BootScene.Set(d, side, leaf);
            }
            // Opening slides each leaf out to door_way, 1 m: Door_Main to x -1 and Door_Main_2 to
            // x +1.
            d.door_way = 1f; d.door_speed = 2f;
            return d;
        }).ToArray();
        var display = BootScene.Obj(elevator, "Display", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var levelUi = BootScene.Doc(elevator, "LevelSelect", "UI/ElevatorLevel").GetComponent<UIDocument>();
        levelUi.enabled = false;
        var handle = elevator.AddComponent<Elevator_Handle>();
        var fields = new Dictionary<string, object> { ["Level"] = display, ["level_ui"] = levelUi, ["elv_door"] = doors[0], ["flr_door"] = doors[1] };
        foreach (var f in fields) BootScene.Set(handle, f.Key, f.Value);
        Thing("Panel", Act("Doors", handle.Switch_Door), Act("Floor", handle.Level_Select));
        elevator.SetActive(true);
        Engine.Frames(15);

        Press("Player/QuickInteract");
        Engine.Frames(10);
        // A second press while the doors slide is refused. The state keeps both the open and busy
        // flags.
        Press("Player/QuickInteract"); // still sliding: refused
        Assert.Equal(Elevator_Handle.State.open | Elevator_Handle.State.busy, handle.state);
        float X(int door, string leaf) => doors[door].transform.Find(leaf).localPosition.x;
        Assert.InRange(X(0, "Door_Main"), -0.5f, -0.2f);
        Assert.True(Until(() => handle.state == Elevator_Handle.State.open));
        // The car door's Inner sub door also reaches -1 in its leaf's local space, alongside the
        // floor door's leaf.
        Assert.Equal((-1f, -1f, 1f, -1f), (X(0, "Door_Main"), X(0, "Door_Main/Inner"), X(0, "Door_Main_2"), X(1, "Door_Main")));
        Press("Player/QuickInteract");
        Assert.True(Until(() => handle.state == Elevator_Handle.State.none));
        Assert.Equal((0f, 0f), (X(0, "Door_Main"), X(1, "Door_Main_2")));

        // The display pads to two digits and keeps the sign in front: "3" becomes "03", "-2"
        // becomes "-02", and "12" is unchanged.
        foreach (var (level, shown) in new[] { ("3", "03"), ("-2", "-02"), ("12", "12") })
        {
            Press("Player/Interaction");
            UIStandIn.Click(Buttons(popUp).Single(b => b.text == "Floor"));
            UIStandIn.SetValue("value", level);
            UIStandIn.Click("confirm");
            Assert.Equal((shown, false), (display.text, levelUi.enabled));
        }
        // Aborting keeps the last level shown, removes the level UI, and leaves the cursor locked.
        handle.Level_Select();
        UIStandIn.SetValue("value", "5");
        UIStandIn.Click("abort");
        Assert.Equal(("12", null), (display.text, UIStandIn.Find("confirm")));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DisplayHandsItsTextureOnAndRefreshesAtItsRate()
    {
        // Reset without the boot scene: only this monitor object exists.
        Engine.Reset();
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
        // Enabling the manager points the panel and the material at the target texture, and hands
        // the panel to the document.
        Assert.True(target.panel.targetTexture == target.texture && target.material.mainTexture == target.texture);
        Assert.Same(target.panel, screen.panelSettings);
        // The live texture copies the target's size, 512 by 256.
        Assert.Equal((512, 256), (target.liveTexture.width, target.liveTexture.height));
        var sw = Stopwatch.StartNew();
        Assert.True(Until(() => target.liveTexture.updateCount >= 5, 5000));
        Assert.True(sw.ElapsedMilliseconds >= 250); // 20 a second: 50 ms apart
        display.enabled = false;
        // Once disabled, at most one more copy may be counted over 200 ms.
        uint count = target.liveTexture.updateCount;
        RunFor(200);
        Assert.InRange(target.liveTexture.updateCount, count, count + 1); // a copy already due may still land
    }

    [Fact]
    public void TerminalTypesItsLibraryWithEachCategorysSettingsUntilDisabled()
    {
        Engine.Reset();
        var room = new GameObject("Room");
        room.SetActive(false);
        // The UI document and the printer component share one GameObject. uiDocument is set to
        // that document.
        var printer = BootScene.Doc(room, "Terminal", "UI/Terminal", typeof(SnippetLibraryBehavior)).GetComponent<SnippetLibraryBehavior>();
        BootScene.Set(printer, "library", Resources.Load<SnippetLibrary>("Terminal/SnippetLibrary"));
        BootScene.Set(printer, "uiDocument", printer.GetComponent<UIDocument>());
        room.SetActive(true);
        var label = Root(printer).Q<Label>("Text");
        // Bars(33) gives "[" plus 33 bars plus "] 33%", the form the query lines print at each
        // step.
        string Bars(int n) => "[" + new string('|', n) + "] " + n + "%";
        string round = "...\nBOOT OK" + "for i in 1..3\nnext\n" // start: dots, by char; loops: by line
            + "[] 0%\n" + Bars(33) + "\n" + Bars(67) + "\n" + Bars(100) + "\nSELECT 1"; // query: percent, instant
        // The wait goes until at least two characters past the first round have been printed.
        Assert.True(Until(() => label.text.Length > round.Length + 1));
        Assert.StartsWith(round + ".", label.text); // math does not play on enable: the next round starts
        printer.enabled = false;
        printer.enabled = true; // back on while the run still waits: it goes on printing
        int length = label.text.Length;
        Assert.True(Until(() => label.text.Length > length + 5));
        // Deactivating the room stops the printing. The text stays the same for 200 ms.
        room.SetActive(false);
        string shown = label.text;
        RunFor(200);
        Assert.Equal(shown, label.text);

        // With an empty library the run ends on the next enable, and the test expects no errors.
        BootScene.Set(printer, "library", ScriptableObject.CreateInstance<SnippetLibrary>()); // nothing to play: the run ends
        room.SetActive(true);
        Engine.Frames(2);
        Assert.Empty(Engine.Errors);
    }
}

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
}

/*
 * Shows an item inspector in one of two UI Toolkit documents, fullscreen or windowed, filled from
 * the item held by the Inspector singleton. Inspect turns on the chosen document, makes the mouse
 * visible and wires the Close, Reset and Change buttons. It then starts CreateUI, which waits
 * until the item has a name before writing the title, amount, weight, grid size and description
 * labels. Close hides both documents and clears the shared container and item fields, so
 * GetInfoLabel and SetInfoLabel work only between Inspect and Close.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class UI_Inspector : MonoBehaviour
{
    [SerializeField] UIDocument Fullscreen;
    [SerializeField] UIDocument Windowed;
    [SerializeField] RenderTexture texture;
    public static UI_Inspector instance;
    VisualElement container;
    Item item;

    void Awake()
    {
        // Every Awake overwrites instance, so the component that wakes last is the one other code
        // reaches.
        instance = this;
    }

    public void Inspect(bool windowed)
    {
        Inspector inspector = Inspector.instance;
        container = windowed ? StartWindowed() : StartFullScreen();

        container.Q<Button>("Close").RegisterCallback<ClickEvent>(ev => Close());
        container.Q<Button>("Reset").RegisterCallback<ClickEvent>(ev => inspector.ResetInspector());
        container.Q<Button>("Change").RegisterCallback<ClickEvent>(ev => inspector.ChangeState());

        CreateUI();
    }

    async void CreateUI()
    {
        while (Inspector.instance.GetItem().name == null) await Task.Yield();

        // The loop above yields until the held item's name is non-null; only then is its Item
        // component read.
        item = Inspector.instance.GetItem().GetComponent<Item>();
        container.Q("Head").Q<Label>("Title").text = item.DisplayName;

        VisualElement body = container.Q("Body");
        VisualElement view = container.Q("Viewer").Q("View");

        // Each label shows the current value followed by a reference value in parentheses, for
        // example "Amount: 3 --- (10)" for a stack of 3 with a maximum of 10.
        body.Q<Label>("Amount").text = $"Amount: {item.StackSize} --- ({item.StackMax})";
        body.Q<Label>("Weight").text = $"Weight: {item.WeightTotal} --- ({item.WeightPerUnit})";
        body.Q<Label>("Grid").text = $"Grid: {item.Width} x {item.Height}";
        body.Q("Description").Q<Label>("text").text = item.Description;
    }

    VisualElement StartFullScreen()
    {
        Fullscreen.gameObject.SetActive(true);
        MouseUtility.EnsureMouseVisible();
        return Fullscreen.rootVisualElement;
    }

    VisualElement StartWindowed()
    {
        Windowed.gameObject.SetActive(true);
        MouseUtility.EnsureMouseVisible();
        return Windowed.rootVisualElement;
    }
    public void Close()
    {
        // Also runs from the Close button callback. Both documents are turned off, whichever one
        // was opened.
        container = null;
        item = null;
        Inspector.instance.Clear();
        Fullscreen.gameObject.SetActive(false);
        Windowed.gameObject.SetActive(false);

    }

    public Label GetInfoLabel()
    {
        return container.Q<Label>("Title");
    }

    public Label SetInfoLabel(string text)
    {
        Label label = GetInfoLabel();
        label.text = text;
        return label;
    }
}

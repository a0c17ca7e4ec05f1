/*
 * Pop-up listing the interactions of one Interactable as buttons. Create stores the target and
 * either activates the object, whose OnEnable caches the title label and container and calls
 * Rebuild, or rebuilds at once when the object is already active. Rebuild fills the title through
 * a fallback chain and adds a button per visible interaction. Clicking a usable button executes it
 * and hides the pop-up, and OnDisable drops the target and buttons.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIInteractionPopUp : MonoBehaviour
{
    [Header("UI Refs")]
    [SerializeField] private UIDocument uiDocument;
    [SerializeField] private string titleLabelName = "Title";
    [SerializeField] private string buttonContainerName = "Container";

    private Interactable currentInteractable;

    private VisualElement root;
    private Label titleLabel;
    private VisualElement buttonContainer;

    private void Awake()
    {
        if (uiDocument == null)
            uiDocument = GetComponent<UIDocument>();
    }

    private void OnEnable()
    {
        if (uiDocument == null) return;
        root = uiDocument.rootVisualElement;
        if (root == null) return;

        titleLabel = root.Q<Label>(titleLabelName);
        // Falls back to the root when no element carries the container name.
        buttonContainer = root.Q<VisualElement>(buttonContainerName) ?? root;

        Rebuild();   // falls Interactable schon gesetzt ist
    }

    private void OnDisable()
    {
        // A later enable without a new Create call therefore shows no buttons.
        currentInteractable = null;
        buttonContainer?.Clear();
    }

    // === NEUER EINGANG ===

    public void Create(Interactable inter)
    {
        if (inter == null) return;
        currentInteractable = inter;

        // Activation runs OnEnable, which already rebuilds, so Rebuild is called directly only
        // when the object was already active.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        else
            Rebuild();
    }

    private void Rebuild()
    {
        if (currentInteractable == null) return;
        if (uiDocument == null) return;

        // Covers an OnEnable that returned early before root or container were cached.
        if (root == null)
            root = uiDocument.rootVisualElement;
        if (root == null) return;

        if (buttonContainer == null)
            buttonContainer = root.Q<VisualElement>(buttonContainerName) ?? root;

        buttonContainer.Clear();

        BuildTitle();
        BuildButtons();
    }

    private void BuildTitle()
    {
        if (titleLabel == null) return;

        // Title order: TitleItem name, then a non-blank TitleOverride, then an Item component's
        // name, and finally the GameObject name.
        string title = null;

        // Best: Interactable-Titlebild erkennt automatisch
        if (currentInteractable.TitleItem != null)
        {
            title = currentInteractable.TitleItem.GetName();
        }

        // Fallbacks
        if (string.IsNullOrEmpty(title) && !string.IsNullOrWhiteSpace(currentInteractable.TitleOverride))
        {
            title = currentInteractable.TitleOverride;
        }

        if (string.IsNullOrEmpty(title) && currentInteractable.TryGetComponent<Item>(out Item item))
            title = item.GetName();

        if (string.IsNullOrEmpty(title))
            title = currentInteractable.name;

        titleLabel.text = title;
    }

    private void BuildButtons()
    {
        if (currentInteractable.Interactions == null ||
            currentInteractable.Interactions.Count == 0)
            return;

        foreach (var interaction in currentInteractable.Interactions)
        {
            // Null and hidden entries produce no button at all, while disabled or locked ones show
            // as disabled buttons without a click handler.
            if (interaction == null) continue;

            // Hide Buttons welche hidden sind
            if (interaction.state.HasFlag(Inter_State.hidden))
                continue;

            var button = new Button
            {
                text = string.IsNullOrEmpty(interaction.Title)
                    ? interaction.ToString()
                    : interaction.Title
            };

            // Setze Stil der Buttons je nach Button-Status
            if (interaction.state != Inter_State.none)
                AddStateClasses(button, interaction.state);

            bool isUsable = !interaction.state.HasFlag(Inter_State.disabled) && !interaction.state.HasFlag(Inter_State.locked);

            // Deaktivierung des Buttons
            button.SetEnabled(isUsable);

            if (isUsable)
            {   // Interaktions-Trigger
                button.clicked += () =>
                {
                    interaction.Execute();   // Logik liegt im Interaction-Script
                    gameObject.SetActive(false); // Popup schließen
                };
            }
            buttonContainer.Add(button);
        }
    }
    private void AddStateClasses(VisualElement element, Inter_State state)
    {
        // Each flag set in state, except none, becomes a lower-case class for styling; for
        // example, the locked flag yields state-locked.
        var values = System.Enum.GetValues(typeof(Inter_State));

        foreach (Inter_State flag in values)
        {
            if (flag == Inter_State.none)
                continue;

            if (state.HasFlag(flag))
            {
                string className = "state-" + flag.ToString().ToLower();
                element.AddToClassList(className);
            }
        }
    }
}

/*
 * Shows one research entry with its requirements and costs. CreatePopUp stores the entry and asks
 * UIManager to open the popup. OnEnable then queries the UI elements, fills title, description and
 * level, adds a requirement line per prerequisite and a cost line per needed resource, and wires
 * Confirm and Cancel. OnDisable unhooks those handlers, so each enable subscribes afresh. Lines
 * that fall short get the notmet class, and every line gets line.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchPopUp : MonoBehaviour
{
    [SerializeField] private UIDocument uiDocument;

    private VisualElement root;
    private Label titleLabel;
    private Label descriptionLabel;
    private Label levelLabel;
    private VisualElement requireContainer;
    private VisualElement costContainer;
    private Button confirmButton;
    private Button cancelButton;

    private ResearchObj research;

    /// <summary>
    /// Must run before the popup is enabled, since OnEnable reads research.
    /// </summary>
    public void CreatePopUp(ResearchObj researchObj)
    {
        research = researchObj;
        UIManager.instance.OpenResearchPopUp();
    }

    private void OnEnable()
    {
        // Without a stored entry nothing is queried or filled, and the buttons stay unwired.
        if (uiDocument == null || research == null)
        {
            Debug.LogWarning("ResearchPopUp is missing UIDocument or ResearchObj");
            return;
        }

        root = uiDocument.rootVisualElement;

        // Hole UI-Elemente
        titleLabel = root.Q<Label>("Title");
        descriptionLabel = root.Q<Label>("Description");
        levelLabel = root.Q<Label>("Level");
        requireContainer = root.Q<VisualElement>("Require");
        costContainer = root.Q<VisualElement>("Cost");
        confirmButton = root.Q<Button>("Confirm");
        cancelButton = root.Q<Button>("Cancel");

        // Setze Daten
        titleLabel.text = research.displayName;
        descriptionLabel.text = research.description;
        // Single-level entries (levelMax 0 or 1) show no level; otherwise, for example, level 2 of
        // 5 shows 2/5.
        levelLabel.text = research.levelMax <= 1? "" : $"{research.level}/{research.levelMax}";

        // Requirements erstellen
        requireContainer.Clear();
        // Rebuilt from scratch on every enable so the lines reflect current progress.
        foreach (var req in research.require)
            requireContainer.Add(CreateRequirementElement(req));

        // Costs erstellen
        CostTable(research.cost, EconomyManager.Instance.current, costContainer);

        // Confirm sichtbar wenn requirements getroffen werden
        confirmButton.visible = research.RequirementsMet();

        // Button-Callbacks
        confirmButton.clicked += Confirm;
        confirmButton.Confirm();
        cancelButton.clicked += Cancel;
        cancelButton.Cancel();
    }

    private void OnDisable()
    {
        // Null checks cover a disable after OnEnable returned early, when the buttons were never
        // queried.
        if (confirmButton != null) confirmButton.clicked -= Confirm;
        if (cancelButton != null) cancelButton.clicked -= Cancel;
    }

    private void Confirm()
    {
        Debug.Log($"Research confirmed: {research.displayName}");
        // Closes by deactivating the object directly, while Cancel goes through UIManager.
        gameObject.SetActive(false);
    }

    private void Cancel()
    {
        UIManager.instance.CloseMenuOpenLast();
    }

    // === UI Element Helpers ===

    private VisualElement CreateRequirementElement(ResearchRequirement req)
    {
        VisualElement element = new VisualElement();

        // A requirement without a research entry shows an empty title and a level such as /3, and
        // never gets notmet.
        Label titleLabel = new Label(req.research?.displayName) { name = "Title" };
        Label levelLabel = new Label($"{req.research?.level}/{req.levelRequire}") { name = "Level" };

        element.Add(titleLabel);
        element.Add(levelLabel);
        if (req.research != null && req.research.level < req.levelRequire)
            element.AddToClassList("notmet");
        element.AddToClassList("line");
        return element;
    }

    private VisualElement CreateCostElement(string name, int required, int current)
    {
        VisualElement element = new VisualElement();

        Label titleLabel = new(name) { name = "Title" };
        Label levelLabel = new Label($"{current}/{required}") { name = "Level" };

        element.Add(titleLabel);
        element.Add(levelLabel);
        // For example, 30 metal held against 50 required shows 30/50 and is marked notmet.
        if (current < required)
            element.AddToClassList("notmet");
        element.AddToClassList("line");
        return element;
    }

    private void CostTable(ResourceBundle required, ResourceBundle current, VisualElement target)
    {
        target.Clear();

        // Only resources with a positive requirement get a line, so a cost of all zeros leaves the
        // container empty.
        if (required.metal > 0) target.Add(CreateCostElement("metal", required.metal, current.metal));
        if (required.rareMetal > 0) target.Add(CreateCostElement("rareMetal", required.rareMetal, current.rareMetal));
        if (required.fuel > 0) target.Add(CreateCostElement("fuel", required.fuel, current.fuel));
        if (required.ammoSmall > 0) target.Add(CreateCostElement("ammoSmall", required.ammoSmall, current.ammoSmall));
        if (required.ammoMedium > 0) target.Add(CreateCostElement("ammoMedium", required.ammoMedium, current.ammoMedium));
        if (required.ammoBig > 0) target.Add(CreateCostElement("ammoBig", required.ammoBig, current.ammoBig));
        if (required.explosives > 0) target.Add(CreateCostElement("explosives", required.explosives, current.explosives));
        if (required.construction > 0) target.Add(CreateCostElement("construction", required.construction, current.construction));
        if (required.food > 0) target.Add(CreateCostElement("food", required.food, current.food));
        if (required.energy > 0) target.Add(CreateCostElement("energy", required.energy, current.energy));
        if (required.people > 0) target.Add(CreateCostElement("people", required.people, current.people));
    }
}

/*
 * Fills a UI Toolkit placement panel from PlacementManager.Instance: an icon background, a title,
 * a rotate-key hint, and two height-adjust labels that appear only while the placement reports it
 * is rotating. OnEnable looks up the named elements, and Refresh writes the item data, so the icon
 * and title change only when Refresh is called. Update polls the rotation state every frame and
 * rewrites the height labels only when their visibility flips. Key names are read from input
 * bindings and fall back to "?" whenever a manager, action or composite part can't be resolved.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UIElements;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(UIDocument))]
public class UIPlacementManager : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private UIDocument uiDocument;

    [Header("UXML Names")]
    [SerializeField] private string placeContainerName = "PlaceContainer";
    [SerializeField] private string placeTitleName = "PlaceTitle";
    [SerializeField] private string startRotateName = "StartRotate";

    [Header("HeightAdjust Labels")]
    [SerializeField] private string highNegLabelName = "HighNeg";
    [SerializeField] private string highPosLabelName = "HighPos";

    [Header("Input (ActionMap + ActionName)")]
    [SerializeField] private string inputMapName = "Placement";
    [SerializeField] private string startRotateBindingName = "StartRotate";

    // Use PlacementOffset composite here
    [SerializeField] private string highAdjustActionName = "PlacementOffset";

    private VisualElement placeContainer;
    private Label placeTitle;
    private Label startRotate;

    private Label highNeg;
    private Label highPos;

    /// <summary>
    /// Visibility last applied to the height labels, so that a non-forced update can skip redundant
    /// writes. ClearUI resets it to false, which lets the next visible state redraw.
    /// </summary>
    private bool lastHighVisible;

    private void Awake()
    {
        if (!uiDocument) uiDocument = GetComponent<UIDocument>();
    }

    private void OnEnable()
    {
        // Any element whose name is missing stays null, and every later write checks for null
        // first.
        var root = uiDocument.rootVisualElement;

        placeContainer = root.Q<VisualElement>(placeContainerName);
        placeTitle = root.Q<Label>(placeTitleName);
        startRotate = root.Q<Label>(startRotateName);

        highNeg = root.Q<Label>(highNegLabelName);
        highPos = root.Q<Label>(highPosLabelName);

        Refresh();
        // Forced here as well because Refresh's early ClearUI exits skip its own forced call,
        // while rotation may already be active.
        UpdateHighAdjustVisibility(force: true);
    }

    private void Update()
    {
        UpdateHighAdjustVisibility(force: false);
    }

    /// <summary>
    /// Resolves the item from CurrentItem, or else from an Item component on PreviewInstance, and
    /// clears the panel when neither yields one.
    /// </summary>
    public void Refresh()
    {
        var placement = PlacementManager.Instance;
        if (placement == null || !placement.HasActivePlacement)
        {
            ClearUI();
            return;
        }

        Item item = placement.CurrentItem;
        if (item == null && placement.PreviewInstance != null)
            placement.PreviewInstance.TryGetComponent(out item);

        if (item == null)
        {
            ClearUI();
            return;
        }

        // Prefers IconIso and falls back to Icon; a missing or destroyed texture counts as false
        // here, and with no icon the background is removed.
        Texture2D icon = item.IconIso ? item.IconIso : item.Icon;
        if (placeContainer != null)
            placeContainer.style.backgroundImage = icon != null ? new StyleBackground(icon) : StyleKeyword.None;

        if (placeTitle != null)
            placeTitle.text = !string.IsNullOrEmpty(item.DisplayName) ? item.DisplayName : item.GetName();

        if (startRotate != null)
        {
            string key = "?";
            var control = ControlManager.instance;
            if (control != null)
                key = control.GetBindingInfo(inputMapName, startRotateBindingName).bindingDisplay;

            startRotate.text = $"Hold {key} for rotation control";
        }

        UpdateHighAdjustVisibility(force: true);
    }

    private void UpdateHighAdjustVisibility(bool force)
    {
        var placement = PlacementManager.Instance;
        bool show = placement != null && placement.HasActivePlacement && placement.IsRotating();

        // A non-forced call returns early unless the visibility has changed since the last apply.
        if (!force && show == lastHighVisible)
            return;

        lastHighVisible = show;

        SetDisplay(highNeg, show);
        SetDisplay(highPos, show);

        // Hidden labels are also emptied, so stale key text never reappears before the labels are
        // rewritten.
        if (!show)
        {
            if (highNeg != null) highNeg.text = string.Empty;
            if (highPos != null) highPos.text = string.Empty;
            return;
        }

        if (highNeg != null) highNeg.text = $"Decrease height {GetCompositePartKey(inputMapName, highAdjustActionName, "negative")}";
        if (highPos != null) highPos.text = $"Increase height {GetCompositePartKey(inputMapName, highAdjustActionName, "positive")}";
    }

    /// <summary>
    /// Looks up the action in the named map first and falls back to a search of the whole asset. It
    /// then returns the display string of the first composite part whose name matches
    /// case-insensitively, for example the "negative" part of an axis composite. The binding index
    /// i is passed on so that the string describes that part alone.
    /// </summary>
    private string GetCompositePartKey(string mapName, string actionName, string partName)
    {
        var playerInput = ControlManager.instance != null ? ControlManager.instance.PlayerInput : null;
        if (playerInput == null || playerInput.actions == null) return "?";

        var asset = playerInput.actions;
        var map = asset.FindActionMap(mapName, throwIfNotFound: false);
        var action = (map != null ? map.FindAction(actionName, throwIfNotFound: false) : null)
                     ?? asset.FindAction(actionName, throwIfNotFound: false);

        if (action == null) return "?";

        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            if (!b.isPartOfComposite) continue;

            if (!string.Equals(b.name, partName, StringComparison.OrdinalIgnoreCase))
                continue;

            return action.GetBindingDisplayString(i);
        }

        return "?";
    }

    private void SetDisplay(VisualElement ve, bool visible)
    {
        if (ve == null) return;
        // DisplayStyle.None removes the element from layout, so it takes no space, unlike a
        // visibility change.
        ve.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private void ClearUI()
    {
        if (placeContainer != null)
            placeContainer.style.backgroundImage = StyleKeyword.None;

        if (placeTitle != null) placeTitle.text = string.Empty;
        if (startRotate != null) startRotate.text = string.Empty;

        if (highNeg != null)
        {
            highNeg.text = string.Empty;
            highNeg.style.display = DisplayStyle.None;
        }

        if (highPos != null)
        {
            highPos.text = string.Empty;
            highPos.style.display = DisplayStyle.None;
        }

        lastHighVisible = false;
    }
}

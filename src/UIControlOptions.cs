/*
 * Builds the controls settings page. On enable it puts the control document's root into the parent
 * document's Container and fills five category pages with one row per button binding from
 * ControlManager settings. It also links two camera sensitivity sliders to ControlManager. Each
 * row shows the action's current binding text and a Rebind button; a finished rebind shows a
 * success panel for one second and rebuilds every row. Disabling clears the Container again.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.InputSystem;
using System;

public class UIControlOptions : MonoBehaviour
{
    [SerializeField] private UIDocument parentDocument;
    [SerializeField] private UIDocument controlDocument;
    [SerializeField] private GameObject rebindPromptDocument;
    [SerializeField] private GameObject rebindSuccessDocument;
    /// <summary>
    /// Cumulative 1-based upper row limits that split binding rows across the five pages in
    /// GenerateBindingUI; with fewer than five entries, the page selection can index past the array
    /// and throw.
    /// </summary>
    [SerializeField]
    private int[] brackets = new int[5];

    private void OnEnable()
    {
        VisualElement container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();
        container.Add(controlDocument.rootVisualElement);

        GenerateBindingUI();
        SliderBind();
    }

    private void OnDisable()
    {
        VisualElement container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();
    }

    private void SliderBind()
    {
        var root = controlDocument.rootVisualElement;

        var sliderCamX = root.Q<Slider>("CameraSensitivityX");
        var sliderCamY = root.Q<Slider>("CameraSensitivityY");

        // Initial values use SetValueWithoutNotify, so loading the saved sensitivities does not
        // call SetMouseSensitivity.
        sliderCamX.SetValueWithoutNotify(ControlManager.instance.Settings.CameraSensX);
        sliderCamY.SetValueWithoutNotify(ControlManager.instance.Settings.CameraSensY);

        // Each slider sends both axes, reading the other slider's current value, because
        // SetMouseSensitivity takes X and Y together.
        sliderCamX.RegisterValueChangedCallback(evt =>
        {
            ControlManager.instance.SetMouseSensitivity(evt.newValue, sliderCamY.value);
        });
        sliderCamY.RegisterValueChangedCallback(evt =>
        {
            ControlManager.instance.SetMouseSensitivity(sliderCamX.value, evt.newValue);
        });
        // Settings are saved only when the pointer is released, not on every value change during a
        // drag.
        sliderCamX.RegisterCallback<PointerUpEvent>(evt => ControlManager.instance.SaveCustomMapping());
        sliderCamY.RegisterCallback<PointerUpEvent>(evt => ControlManager.instance.SaveCustomMapping());
    }

    private void GenerateBindingUI()
    {
        VisualElement root = controlDocument.rootVisualElement;

        ScrollView scroll = root.Q<ScrollView>();
        VisualElement bindingsContainer = root.Q<VisualElement>("BindingsContainer");

        VisualElement page1 = bindingsContainer.Q<VisualElement>("menus");
        VisualElement page2 = bindingsContainer.Q<VisualElement>("movement");
        VisualElement page3 = bindingsContainer.Q<VisualElement>("weapon");
        VisualElement page4 = bindingsContainer.Q<VisualElement>("inspector");
        VisualElement page5 = bindingsContainer.Q<VisualElement>("placement");

        // Pages are emptied first, so regenerating after a rebind replaces the rows instead of
        // appending duplicates.
        page1.Clear(); page2.Clear(); page3.Clear(); page4.Clear(); page5.Clear();

        // Moves BindingsContainer under the ScrollView when it sits elsewhere; scroll.Clear drops
        // whatever the ScrollView held before.
        if (bindingsContainer.parent != scroll)
        {
            scroll.Clear();
            scroll.Add(bindingsContainer);
        }

        int index = 0;

        foreach (var entry in ControlManager.instance.Settings.buttonBindings)
        {
            var action = FindAction(entry);
            // Entries whose action cannot be found get no row and do not advance index, so later
            // rows shift toward earlier pages.
            if (action == null) continue;

            int bindingIndex = GetBindingIndex(action, entry.bindingPart);
            
            // The placeholder stays when no matching binding exists (index -1) or when
            // ToDisplayString throws; a throw is only logged.
            string displayText = "[Unbound]";
            if (bindingIndex >= 0 && bindingIndex < action.bindings.Count)
            {
                try
                {
                    displayText = action.bindings[bindingIndex].ToDisplayString();
                }
                catch
                {
                    Debug.LogWarning($"ToDisplayString() fehlgeschlagen für {entry.mapName}/{entry.actionName}");
                }
            }

            VisualElement item = new VisualElement
            {
                name = "Item_Container"
            };
            item.style.flexDirection = FlexDirection.Row;
            item.style.justifyContent = Justify.SpaceBetween;
            item.style.width = Length.Percent(100);

            Label nameLabel = new Label(entry.displayName)
            {
                name = entry.displayName
            };

            item.Add(nameLabel);

            VisualElement bindingAndReset = new VisualElement();
            bindingAndReset.style.flexDirection = FlexDirection.Row;
            bindingAndReset.style.justifyContent = Justify.SpaceBetween;
            bindingAndReset.style.width = Length.Percent(50);

            // Spaces are stripped for element names, e.g. displayName "Move Forward" gives
            // KeyDisplayMoveForward and RebindMoveForward.
            string keyDisplayName = "KeyDisplay" + entry.displayName.Replace(" ", "");
            Label bindingLabel = new Label(displayText)
            {
                name = keyDisplayName
            };
            string rebindName = "Rebind" + entry.displayName.Replace(" ", "");
            var rebindButton = new Button
            {
                name = rebindName,
                text = "Rebind"
            };
            // The lambda captures this iteration's entry, so each button rebinds its own row's
            // binding.
            rebindButton.clicked += () =>
            {
                rebindPromptDocument.SetActive(true);
                rebindSuccessDocument.SetActive(false);
                ControlManager.instance.RebindAction(entry, () =>
                {
                    rebindPromptDocument.SetActive(false);
                    rebindSuccessDocument.SetActive(true);
                    // Invoke finds HideRebindSuccess by its name string, so renaming that method
                    // silently stops the success panel from hiding.
                    Invoke("HideRebindSuccess", 1f);
                    // Rebuilding all rows makes the new binding text appear.
                    GenerateBindingUI();
                });
            };

            bindingAndReset.Add(bindingLabel);
            bindingAndReset.Add(rebindButton);

            item.Add(bindingAndReset);

            // index is incremented before the comparison, so it is 1-based: with brackets {3, 7,
            // …}, rows 1–3 go to page1 and rows 4–7 to page2. Rows past brackets[4] also go to
            // page5.
            index++;

            if (index <= brackets[0])
                page1.Add(item);
            else if (index <= brackets[1])
                page2.Add(item);
            else if (index <= brackets[2])
                page3.Add(item);
            else if (index <= brackets[3])
                page4.Add(item);
            else if (index <= brackets[4])
                page5.Add(item);
            else
                page5.Add(item);
        }
    }

    void HideRebindSuccess()
    {
        rebindSuccessDocument.SetActive(false);
    }

    /// <summary>
    /// Lookup order is the action inside the named map, then a "map/action" path, then the bare
    /// action name anywhere in the asset. Passing false makes each lookup return null instead of
    /// throwing. Without a map name, only the bare lookup runs.
    /// </summary>
    private InputAction FindAction(InputBindingEntry entry)
    {
        var asset = ControlManager.instance.PlayerInput.actions;
        if (asset == null) return null;

        if (!string.IsNullOrEmpty(entry.mapName))
        {
            var map = asset.FindActionMap(entry.mapName, false);
            if (map != null)
            {
                var overrideAction = map.FindAction(entry.actionName, false);
                if (overrideAction != null) return overrideAction;
            }

            var qualified = asset.FindAction($"{entry.mapName}/{entry.actionName}", false);
            if (qualified != null) return qualified;
        }

        return asset.FindAction(entry.actionName, false);
    }

    /// <summary>
    /// Returns the first binding that fits. For BindingPart.None that is the first non-composite
    /// binding; otherwise it is the first composite part whose name equals the enum member name in
    /// lower case. Returns -1 when nothing matches.
    /// </summary>
    private int GetBindingIndex(InputAction action, BindingPart part)
    {
        string componentName = part == BindingPart.None ? null : part.ToString().ToLower();

        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            if (part == BindingPart.None && !b.isPartOfComposite)
                return i;
            if (part != BindingPart.None && b.isPartOfComposite && b.name == componentName)
                return i;
        }

        return -1;
    }
}

/*
 * Shows research entries as a tree: one tab button per ResearchObj.Category, with entries loaded
 * from Addressables under the key "research". LoadCategory runs in two passes. The first clones
 * the template for each entry of the chosen category, fills its texts, arrows and requirement
 * styling, and keys it by asset name. The second nests each element under its parent's element or
 * adds it to the scroll view. An entry's Research button opens a pop-up, and Close asks UIManager
 * to close the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.AddressableAssets;
using System.Threading.Tasks;
using System.Linq;

public class UIResearchMenu : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private UIDocument uiDocument;
    [SerializeField] private VisualTreeAsset researchItemTemplate;

    // UI-Elements
    private VisualElement tabs;
    private VisualElement body;
    private ScrollView scroll;

    // Data
    List<ResearchObj> availableResearch = new();
    /// <summary>
    /// Holds only the current category's elements and is cleared on every load, keyed by asset
    /// name.
    /// </summary>
    private Dictionary<string, VisualElement> elementMap = new();

    private void OnEnable()
    {
        var root = uiDocument.rootVisualElement;

        // visual elements 
        tabs = root.Q<VisualElement>("Tabs");
        body = root.Q<VisualElement>("Body");
        // The first ScrollView found in the document.
        scroll = root.Q<ScrollView>();

        // just add tabs for all categories
        GenerateTabs();

        // now load research items
        LoadResearchAsync();

        // register close button
        var closeButton = root.Q<Button>("Close");
        closeButton.Hover();
        closeButton.Click();
        closeButton.RegisterCallback<ClickEvent>(evt =>
        {
            UIManager.instance.CloseMenu();
        });


    }

    private void GenerateTabs()
    {
        tabs.Clear();

        // One tab per enum value, in order of underlying value.
        foreach (ResearchObj.Category cat in Enum.GetValues(typeof(ResearchObj.Category)))
        {

            // The foreach variable is fresh on each iteration, so each button loads its own
            // category.
            var button = new Button(() => LoadCategory(cat));
            button.text = cat.ToString();
            button.Hover();
            tabs.Add(button);
        }
    }

    private async void LoadResearchAsync()
    {
        availableResearch.Clear();
        elementMap.Clear();

        var handle = Addressables.LoadAssetsAsync<ResearchObj>("research");
        // The menu stays empty until the load completes, and only then is Technology shown.
        await handle.Task;

        foreach (var research in handle.Result)
        {
            availableResearch.Add(research);

        }
        LoadCategory(ResearchObj.Category.Technology);
    }


    private void LoadCategory(ResearchObj.Category category)
    {
        // clear the scroll 
        scroll.Clear();
        elementMap.Clear();

        AudioManager.Instance.Play(UISoundType.ButtonClick);

        foreach (ResearchObj research in availableResearch)
        {

            if (research.category != category)
                continue;

            var item = new VisualElement() { name = research.name };
            researchItemTemplate.CloneTree(item);

            // The template's first child is taken as the entry's container.
            var container = item.ElementAt(0);
            var title = container.Q<Label>("Title");
            var levelLabel = container.Q<Label>("Level");
            var info = container.Q<Label>("Info");

            title.text = research.displayName;
            info.text = research.description;
            // For example, level 2 of 5 shows "2/5", while single-level research shows nothing.
            levelLabel.text = research.levelMax <= 1 ? "" : string.Format("{0}/{1}", research.level, research.levelMax);

            var arrowRoot = container.Q<VisualElement>("arrow-left");
            var arrowDown = container.Q<VisualElement>("arrow-down");

            // if this research has no parents.
            if (research.parent == null)
            {
                // Roots hide both arrows and get the "root" class for styling.
                arrowRoot.style.visibility = Visibility.Hidden;
                arrowDown.style.visibility = Visibility.Hidden;
                container.AddToClassList("root");
            }

            else
            {

                // A sub-tree child shows the down arrow; any other child shows the left arrow.
                if (research.subTree)
                {
                    arrowRoot.style.visibility = Visibility.Hidden;
                    arrowDown.style.visibility = Visibility.Visible;
                }

                else
                {
                    arrowRoot.style.visibility = Visibility.Visible;
                    arrowDown.style.visibility = Visibility.Hidden;
                }

            }

            if (!research.RequirementsMet())
            {
                // Unmet requirements add the "notmet" class to the entry's Background.
                var bg = item.Q<VisualElement>("Container").Q<VisualElement>("Background");
                bg.AddToClassList("notmet");
            }
            elementMap[research.name] = item;

            var button = item.Q<Button>("Research");

            button.RegisterCallback<ClickEvent>(evt =>
            {
                UIManager.instance.researchPopUp.CreatePopUp(research);
            });

        }

        // now attach each item to its parent element
        foreach (ResearchObj research in availableResearch)
        {

            if (research.category != category)
                continue;

            // Every entry of this category was added to the map in the first pass.
            var element = elementMap[research.name];

            if (research.parent == null)
            {
                scroll.Add(element);
            }

            else
            {

                // If the parent is in another category or was not loaded, the lookup fails and the
                // entry is never attached, so it stays hidden.
                if (elementMap.TryGetValue(research.parent.name, out VisualElement parentElement))
                {
                    VisualElement root = null;

                    if (research.subTree)
                    {
                        var group = parentElement.Q<VisualElement>("Group");
                        // Sub-tree entries go into the last child of the parent's Group; if Group
                        // is missing, nothing is attached.
                        root = group?.Children().Last();
                    }

                    else
                    {

                        // Other children nest inside the parent's Container, so chains of parents
                        // build nested elements.
                        root = parentElement.Q<VisualElement>("Container");
                    }

                    root?.Add(element);
                }
            }

        }

    }


}

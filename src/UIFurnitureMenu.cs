/*
 * Shows a closable list of placeable items, with one tab per item category. OnEnable looks up the
 * header, body, scroll view and close button, adds the tabs, then loads the Furniture category.
 * LoadCategory rebuilds the scroll view from the prefab lookup held by PlacementManager, keeping
 * only prefabs whose Item component has the chosen category. Each entry is cloned from the item
 * template and gets a place button that starts placement of that prefab and closes the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UIFurnitureMenu : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    UIDocument uiDocument;

    [SerializeField]
    VisualTreeAsset itemTemplate;

    VisualElement header;
    Label titleLabel;
    VisualElement body;
    ScrollView scroll;
    Button closeButton;

    /// <summary>
    /// Keyed by item ID and rebuilt on every LoadCategory; if two items share an ID, the later one
    /// replaces the earlier.
    /// </summary>
    Dictionary<string, VisualElement> elementMap = new Dictionary<string, VisualElement>();

    void OnEnable()
    {
        VisualElement root = uiDocument.rootVisualElement;

        header = root.Q<VisualElement>("Header");
        titleLabel = header.Q<Label>("Title");
        body = root.Q<VisualElement>("Body");
        scroll = root.Q<ScrollView>();
        closeButton = root.Q<Button>("Close");

        titleLabel.text = "Placables";

        closeButton.RegisterCallback<ClickEvent>(evt => gameObject.SetActive(false));

        GenerateTabs();
        LoadCategory(ItemCategory.Furniture);
    }

    void GenerateTabs()
    {
        body.Clear();

        foreach (ItemCategory cat in Enum.GetValues(typeof(ItemCategory)))
        {
            // None is skipped, so it never gets a tab.
            if (cat == ItemCategory.None)
                continue;

            // The foreach variable is a fresh copy on each pass, so every tab's lambda loads its
            // own category, not the last one.
            Button tab = new Button(() => LoadCategory(cat))
            {
                text = cat.ToString()
            };
            tab.Hover();

            body.Add(tab);
        }
    }

    void LoadCategory(ItemCategory category)
    {
        scroll.Clear();
        elementMap.Clear();
        // This also runs for the initial load in OnEnable, so opening the menu plays the click
        // sound.
        AudioManager.Instance.Play(UISoundType.ButtonClick);

        var items = PlacementManager.Instance.prefabLookup.Values;
        Debug.Log(items.Count);
        foreach (var prefab in items)
        {
            Item item = prefab.GetComponent<Item>();
            // Prefabs without an Item component are skipped rather than failing.
            if (item == null || item.Category != category)
                continue;

            VisualElement element = new VisualElement { name = item.ID };
            itemTemplate.CloneTree(element);

            // CloneTree places the template's contents under the wrapper, so its first child is
            // the entry whose named parts are filled in below.
            var entry = element.ElementAt(0);

            entry.Q<Label>("Title").text = item.DisplayName;
            entry.Q<Label>("Info").text = item.Description;
            VisualElement icon = entry.Q<VisualElement>("Icon");
            // Without an iso icon the template's own background is left as it is.
            if (item.IconIso != null)
                icon.style.backgroundImage = new StyleBackground(item.IconIso);

            Button place = entry.Q<Button>("Place");
            place.RegisterCallback<ClickEvent>(_ =>
            {
                PlacementManager.Instance.StartPlacing(prefab);
                UIManager.instance.CloseMenu();
            });
            place.Click();

            scroll.Add(element);

            elementMap[item.ID] = element;
        }
    }
}

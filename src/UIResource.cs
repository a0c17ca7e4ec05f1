/*
 * Lists ten resource amounts from EconomyManager as labels. OnEnable creates one label per
 * resource under the Background element, named by its display text, and Update rewrites them on a
 * fixed cadence by looking each label up by that name.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIResource : MonoBehaviour
{
    [SerializeField] private int interval = 30;

    private float timer;

    private void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        VisualElement background = root.Q<VisualElement>("Background");
        ResourceBundle bundle = EconomyManager.Instance.current;

        background.Add(NewInfo("Metal", bundle.metal));
        background.Add(NewInfo("Rare Metal", bundle.rareMetal));
        background.Add(NewInfo("Fuel", bundle.fuel));
        background.Add(NewInfo("Small Ammo", bundle.ammoSmall));
        background.Add(NewInfo("Medium Ammo", bundle.ammoMedium));
        background.Add(NewInfo("Big Ammo", bundle.ammoBig));
        background.Add(NewInfo("Explosives", bundle.explosives));
        background.Add(NewInfo("Food", bundle.food));
        background.Add(NewInfo("Energy", bundle.energy));
        // Labelled Personal but fed from people.
        background.Add(NewInfo("Personal", bundle.people));
    }

    private void Update()
    {
        // Refresh period in seconds: with interval 30 it is about 0.033 s, so the labels update
        // roughly 30 times a second, not every 30 seconds.
        float time = 1f / interval;
        if (time > timer)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer = 0f;
            ResourceBundle bundle = EconomyManager.Instance.current;

            UpdateInfo("Metal", bundle.metal);
            UpdateInfo("Rare Metal", bundle.rareMetal);
            UpdateInfo("Fuel", bundle.fuel);
            UpdateInfo("Small Ammo", bundle.ammoSmall);
            UpdateInfo("Medium Ammo", bundle.ammoMedium);
            UpdateInfo("Big Ammo", bundle.ammoBig);
            UpdateInfo("Explosives", bundle.explosives);
            UpdateInfo("Food", bundle.food);
            UpdateInfo("Energy", bundle.energy);
            UpdateInfo("Personal", bundle.people);
        }
    }
    private VisualElement NewInfo(string name, int value)
    {
        Label label = new()
        {
            name = name,
        };

        // The element name doubles as the lookup key for UpdateInfo, so the names here and in
        // Update must match exactly, including spaces such as Rare Metal.
        label.text = $"{name}: {value}";
        return label;
    }
    private void UpdateInfo(string name, int value)
    {
        // Root and label are queried on every call rather than cached.
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        Label label = root.Q<Label>(name);
        label.text = $"{name}: {value}";
    }
}

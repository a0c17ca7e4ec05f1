/*
 * Builds a row of four toggles inside the "DebugMenu" element of a UI document, each switching one
 * debug GameObject on or off. OnEnable fills the targets list in the same order that BuildUI
 * creates the toggles, so toggle index i always controls targets[i]. Each toggle stores its index
 * in userData, and one shared handler uses that index to find its target. After building, the
 * toggles are set to match the targets' current active state without raising change events, and
 * OnDisable detaches the handler from every toggle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UIDebugMenu : MonoBehaviour
{
    [SerializeField]
    UIDocument uiDocument;
    /// <summary>
    /// Filled in creation order by CreateToggle, so a toggle's position here equals its userData
    /// index.
    /// </summary>
    List<Toggle> toggles = new();
    /// <summary>
    /// Order here must match the indices passed in BuildUI: 0 enemyStats, 1 fpsCounter, 2 fpsGraph,
    /// 3 movement.
    /// </summary>
    List<GameObject> targets = new();
    VisualElement container;

    [Header("Debug Elemente")]
    [SerializeField]
    GameObject enemyStats;

    [SerializeField]
    GameObject fpsCounter;

    [SerializeField]
    GameObject fpsGraph;

    [SerializeField]
    GameObject movement;

    void OnEnable()
    {
        // Three targets are forced on here, but movement keeps whatever state it had, which
        // ApplyInitialStatesFromTargets then reflects in its toggle.
        uiDocument.gameObject.SetActive(true);
        enemyStats.SetActive(true);
        fpsCounter.SetActive(true);
        fpsGraph.SetActive(true);

        targets.Clear();

        targets.Add(enemyStats);
        targets.Add(fpsCounter);
        targets.Add(fpsGraph);
        targets.Add(movement);

        VisualElement root = uiDocument.rootVisualElement;
        container = root.Q<VisualElement>("DebugMenu");

        if (container == null)
        {
            Debug.LogWarning("VisualElement 'DebugMenu' nicht gefunden (UXML).");
            // Returning here leaves the toggles list empty, so no handlers are registered and
            // OnDisable has nothing to detach.
            return;
        }

        BuildUI();
        ApplyInitialStatesFromTargets();
    }

    void OnDisable()
    {
        foreach (Toggle t in toggles)
            t.UnregisterValueChangedCallback(OnToggleChanged);

        toggles.Clear();
    }

    void BuildUI()
    {
        // Clearing both first keeps repeated enables from adding a second row or stale toggles.
        container.Clear();
        toggles.Clear();

        VisualElement row = new VisualElement();
        row.style.flexDirection = FlexDirection.Row;
        row.style.width = Length.Percent(100);

        row.Add(CreateToggle("Enemy Stats", 0));
        row.Add(CreateToggle("FPS", 1));
        row.Add(CreateToggle("Graph", 2));
        row.Add(CreateToggle("Movement", 3));

        container.Add(row);
    }

    Toggle CreateToggle(string label, int index)
    {
        Toggle t = new Toggle(label);

        t.style.flexGrow = 1;
        t.style.unityTextAlign = TextAnchor.MiddleCenter;

        t.style.paddingLeft = 8;
        t.style.paddingRight = 8;
        t.style.height = 28;

        t.style.marginLeft = 3;
        t.style.marginRight = 3;

        t.userData = index;
        t.RegisterValueChangedCallback(OnToggleChanged);

        toggles.Add(t);
        return t;
    }

    void OnToggleChanged(ChangeEvent<bool> evt)
    {
        if (evt.target is not Toggle t)
            return;

        // userData always holds a boxed int here because CreateToggle is the only place that sets
        // it.
        int index = (int)t.userData;

        if (index >= 0
            && index < targets.Count
            && targets[index] != null)
        {
            targets[index].SetActive(evt.newValue);
        }
    }

    void ApplyInitialStatesFromTargets()
    {
        for (int i = 0; i < toggles.Count && i < targets.Count; i++)
        {
            bool isOn =
                targets[i] != null
                && targets[i].activeSelf;

            // Using SetValueWithoutNotify keeps OnToggleChanged from firing; for example, if
            // movement is inactive, toggle 3 shows off and movement is left unchanged.
            toggles[i].SetValueWithoutNotify(isOn);
        }
    }
}

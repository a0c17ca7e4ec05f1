/*
 * Lists the ScavengeManager's active missions in a ListView. Each row shows a progress bar while
 * its mission runs and a Complete button once progress reaches 100. Rows are rebuilt on each new
 * day reported by TimeManager and after a mission is completed. Completing resolves the mission
 * through ScavengeManager and hands the result to the UIMissionComplete panel.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.UIElements;

public class UIRunningMissions : MonoBehaviour
{
    private ListView listView;

    [SerializeField] private UIMissions ui;
    [SerializeField] private GameObject MissionComplete;

    private void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        var cancelButton = root.Q<Button>("Cancel");
        cancelButton.RegisterCallback<ClickEvent>(evt => ui.Reset());
        listView = root.Q<ListView>();

        // The manager's list is the source itself, so each rebuild shows its current contents.
        listView.itemsSource = ScavengeManager.Instance.activeMissions;

        // Define how to create a VisualElement for each item
        listView.makeItem = () =>
        {
            var element = new VisualElement();
            element.AddToClassList("mission-item");

            var title = new Label() { name = "title" };
            element.Add(title);

            var progress = new ProgressBar() { name = "progress" };
            element.Add(progress);

            var completeButton = new Button() { name = "complete-button", text = "Complete" };
            element.Add(completeButton);
            completeButton.RegisterCallback<ClickEvent>(evt => Complete((ScavengeMission)completeButton.userData));

            return element;
        };

        // Bind data (progress, title, etc.) to each element
        listView.bindItem = (element, index) =>
        {
            var mission = ScavengeManager.Instance.activeMissions[index];
            // Clamping keeps the bar in range; a value of 130, for example, is treated as done.
            int progress = Mathf.Clamp(mission.Progress(), 0, 100);

            var title = element.Q<Label>("title");
            var progressBar = element.Q<ProgressBar>("progress");
            var completeButton = element.Q<Button>("complete-button");

            // The title comes from the row position, not from the mission itself.
            title.text = $"Mission {index + 1}";

            bool done = progress >= 100;
            progressBar.style.display = done ? DisplayStyle.None : DisplayStyle.Flex;
            completeButton.style.display = done ? DisplayStyle.Flex : DisplayStyle.None;

            if (!done)
                progressBar.value = progress;

            completeButton.userData = mission; // eine recycelte Zeile bekommt nur ihre Mission, keinen weiteren Callback
        };

        // Optionally set selection type or other UI-specific things
        listView.selectionType = SelectionType.None;

        // Finally rebuild the ListView
        listView.Rebuild();


        // Subscribing here and unsubscribing in OnDisable means the list only rebuilds on new days
        // while the panel is enabled.
        TimeManager.instance.OnNewDay += OnNewDay;

    }


    private void OnDisable()
    {
        TimeManager.instance.OnNewDay -= OnNewDay;
    }

    private void OnNewDay()
    {
        listView?.Rebuild();
    }

    void Complete(ScavengeMission mission)
    {
        var scavengeManager = ScavengeManager.Instance;
        ScavengeMissionResult result = scavengeManager.ResolveMission(mission);

        MissionComplete.GetComponent<UIMissionComplete>().SetResult(result);
        // The rows are rebuilt so the list matches the manager's missions after resolving.
        listView?.Rebuild();
    }
}

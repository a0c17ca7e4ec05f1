/*
 * Builds the laptop menu when enabled: Furniture always gets a button, and the other four get one
 * only when RemoteAccessSysten reports their research unlocked. Each button clears the Container
 * element, deactivates all five panel objects and activates its own, so one panel shows at a time.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RemoteAccessLaptop : MonoBehaviour
{
    [SerializeField] private GameObject furniture;
    [SerializeField] private GameObject research;
    [SerializeField] private GameObject status;
    [SerializeField] private GameObject cameras;
    [SerializeField] private GameObject missions;
    private void OnEnable()
    {
        GameManager.instance.equipUI = true;
        RemoteAccessSysten remoteAccess = RemoteAccessSysten.instance;

        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        VisualElement container = root.Q("Body").Q("Container");
        VisualElement menu = root.Q("Body").Q("Menu");

        AddMenuButton(furniture, "Furniture");
        if (remoteAccess.GetResearch()) AddMenuButton(research, "Research");
        if (remoteAccess.GetStatus()) AddMenuButton(status, "Status");
        if (remoteAccess.GetCameras()) AddMenuButton(cameras, "Cameras");
        if (remoteAccess.GetMissions()) AddMenuButton(missions, "Missions");


        // Local function capturing container and menu. Every click handler calls SetActive on all
        // five panel fields, so each must be assigned even when its button is not added.
        void AddMenuButton(GameObject ui, string name)
        {
            Button button = new()
            {
                text = name
            };
            button.RegisterCallback<ClickEvent>((evt) =>
            {
                container.Clear();
                furniture.SetActive(false);
                research.SetActive(false);
                status.SetActive(false);
                cameras.SetActive(false);
                missions.SetActive(false);
                ui.SetActive(true);
            });
            menu.Add(button);
        }
    }
}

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
        RemoteAccessSysten ras = RemoteAccessSysten.instance;

        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        VisualElement container = root.Q("Body").Q("Container");
        VisualElement menu = root.Q("Body").Q("Menu");

        Function(furniture, "Furniture");
        if (ras.GetResearch()) Function(research, "Research");
        if (ras.GetStatus()) Function(status, "Status");
        if (ras.GetCameras()) Function(cameras, "Cameras");
        if (ras.GetMissions()) Function(missions, "Missions");


        void Function(GameObject ui, string name)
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

/*
 * Turns the Start and Cancel buttons of a mission form into actions. Start reads the People and
 * Days integer fields and passes them to ScavengeManager.StartScavenge, then calls Reset on the
 * linked UIMissions. Cancel only calls Reset.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.UIElements;


public class UICreateMission : MonoBehaviour
{
    [SerializeField] private UIMissions ui;

    private void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        var startButton = root.Q<Button>("Start");
        var cancelButton = root.Q<Button>("Cancel");

        // StartMission runs before Reset, so the field values are read before Reset is called.
        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            StartMission();
            ui.Reset();
        });

        cancelButton.RegisterCallback<ClickEvent>(evt =>
        {
            ui.Reset();
        });

    }

    private void StartMission()
    {
            VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        // The fields are read when the button is clicked, so the values typed last are the ones
        // sent.
        var peopleField = root.Q<IntegerField>("People");
        var daysField = root.Q<IntegerField>("Days");

        ScavengeManager.Instance.StartScavenge(peopleField.value, daysField.value);
    }
}

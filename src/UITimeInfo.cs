/*
 * Shows the current day and clock time from TimeManager in the first Label of the document,
 * refreshed at most interval times per second.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITimeInfo : MonoBehaviour
{
    [SerializeField] private GameObject TimeUI;
    private TimeManager timeManager;

    [SerializeField] private UIDocument dc;
    private VisualElement root;

    [SerializeField] private int interval;
    [SerializeField] private float timer;

    private bool enable;

    private void Start()
    {
        timeManager = TimeManager.instance;
        // enable starts false, so this first Toggle turns TimeUI on.
        Toggle();
    }

    private void Update()
    {
        float time = 1f / interval;
        if (time > timer)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer = 0f;
            // root is set in OnEnable, which runs before Start and Update.
            Label label = root.Q<Label>();
            label.text = $"Day {timeManager.currentDay} \n" + timeManager.GetDigitalClockTime();
        }
    }

    private void Toggle()
    {
        enable = !enable;
        if (TimeUI != null) TimeUI.SetActive(enable);
    }

    private void OnEnable()
    {
        root = dc.rootVisualElement;
    }
    private void OnDisable()
    {

    }
}

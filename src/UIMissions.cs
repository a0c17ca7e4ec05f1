/*
 * Switches between a missions hub and two sub-panels, "create" and "running". Start hides both
 * sub-panels; each button hides the hub and shows its panel, and Reset hides both panels and shows
 * the hub again.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIMissions : MonoBehaviour
{
    [SerializeField]
    GameObject create;

    [SerializeField]
    GameObject running;

    void Start()
    {
        // Only active panels are deactivated, so inactive ones are left untouched.
        if (create.activeSelf)
            create.SetActive(false);
        if (running.activeSelf)
            running.SetActive(false);
    }

    void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        Button createButton = root.Q<Button>("Create");
        Button runningButton = root.Q<Button>("Running");

        createButton.RegisterCallback<ClickEvent>(evt => Create());
        runningButton.RegisterCallback<ClickEvent>(evt => Running());
    }

    public void Create()
    {
        gameObject.SetActive(false);
        create.SetActive(true);
    }

    public void Running()
    {
        gameObject.SetActive(false);
        running.SetActive(true);
    }

    public void Reset()
    {
        if (create.activeSelf)
            create.SetActive(false);
        if (running.activeSelf)
            running.SetActive(false);

        // Reactivating this object runs OnEnable again, which looks up the buttons afresh.
        gameObject.SetActive(true);
    }
}

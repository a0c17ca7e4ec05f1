/*
 * Runs an options screen whose side buttons each show one of four panels while hiding the rest.
 * OnEnable looks up the buttons by name, attaches handlers, hides every panel and opens the
 * default one if it is set. Show is the single path for switching panels: it hides all, activates
 * the target, then makes the "Reset" button visible and clickable only while the controls panel is
 * active. Pressing Reset asks for confirmation through a pop-up and, when confirmed, restores
 * default controls and shows the controls panel again. Close returns to the previous screen
 * through UIManager.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIOptions : MonoBehaviour
{
    [Header("Option Panels")]
    [SerializeField]
    GameObject audioPanel;

    [SerializeField]
    GameObject videoPanel;

    [SerializeField]
    GameObject controlsPanel;

    [SerializeField]
    GameObject systemPanel;


    [Header("UIDocument")]
    [SerializeField]
    UIDocument ui;

    Button audioButton;
    Button videoButton;
    Button controlsButton;
    Button systemButton;
    Button closeButton;

    [Header("Default Start")]
    [SerializeField]
    GameObject defaultStartPanel;

    void OnEnable()
    {
        VisualElement root = ui.rootVisualElement;

        audioButton = root.Q<Button>("Audio");
        videoButton = root.Q<Button>("Video");
        controlsButton = root.Q<Button>("Controls");
        systemButton = root.Q<Button>("System");
        closeButton = root.Q<Button>("Close");

        // The null-conditional calls let a layout without one of these buttons still register the
        // others.
        audioButton?.RegisterCallback<ClickEvent>(OnAudioClicked);
        videoButton?.RegisterCallback<ClickEvent>(OnVideoClicked);
        controlsButton?.RegisterCallback<ClickEvent>(OnControlsClicked);
        systemButton?.RegisterCallback<ClickEvent>(OnSystemClicked);

        closeButton?.RegisterCallback<ClickEvent>(OnCloseClicked);

        audioButton.Hover();
        videoButton.Hover();
        controlsButton.Hover();
        systemButton.Hover();
        closeButton.Hover();

        Reset();
        if (defaultStartPanel != null)
            Show(defaultStartPanel);
    }

    void OnDisable()
    {
        audioButton?.UnregisterCallback<ClickEvent>(OnAudioClicked);
        videoButton?.UnregisterCallback<ClickEvent>(OnVideoClicked);
        controlsButton?.UnregisterCallback<ClickEvent>(OnControlsClicked);
        systemButton?.UnregisterCallback<ClickEvent>(OnSystemClicked);
    }

    /// <summary>
    /// async void is used because this is an event handler with no caller that could await it.
    /// </summary>
    async void OnReset(ClickEvent evt)
    {
        bool confirmed = await UIManager.instance.confirmPopUp.Show("Do you wanna reset the control settings");
        if (confirmed)
        {
            ControlManager.instance.ResetToDefault();
            // Showing the controls panel again reruns the visibility check, so the Reset button
            // stays visible.
            Show(controlsPanel);
        }
    }
    void OnAudioClicked(ClickEvent evt) => Show(audioPanel);
    void OnVideoClicked(ClickEvent evt) => Show(videoPanel);
    void OnControlsClicked(ClickEvent evt) => Show(controlsPanel);
    void OnSystemClicked(ClickEvent evt) => Show(systemPanel);
    void OnCloseClicked(ClickEvent evt)
    {
        UIManager.instance.OpenLast();
        AudioManager.Instance.Play(UISoundType.ButtonClick);
    }

    void Show(GameObject target)
    {
        // Hiding every panel first keeps at most one panel visible.
        Reset();
        if (target != null)
            target.SetActive(true);
        VisualElement root = ui.GetRoot();
        Button resetButton = root.Q<Button>("Reset");
        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            OnReset(evt);
        });
        // For example, clicking Audio leaves controlsPanel inactive, so Reset is hidden and set to
        // Ignore; clicking Controls makes it visible and clickable again.
        if (controlsPanel.activeSelf)
        {
            resetButton.visible = true;
            resetButton.pickingMode = PickingMode.Position;
        }
        else
        {
            resetButton.visible = false;
            // Ignore stops the hidden button from receiving pointer clicks, since being invisible
            // alone does not do that.
            resetButton.pickingMode = PickingMode.Ignore;
        }
        AudioManager.Instance.Play(UISoundType.ButtonClick);
    }

    void Reset()
    {
        // Unity's implicit bool check skips panels that are unassigned or destroyed.
        if (audioPanel) audioPanel.SetActive(false);
        if (videoPanel) videoPanel.SetActive(false);
        if (controlsPanel) controlsPanel.SetActive(false);
        if (systemPanel) systemPanel.SetActive(false);
    }
}

/*
 * Shows one short text message at a time in a UI document: the label fades in along alphaCurve,
 * stays for displayDuration seconds, then fades out along the same curve in reverse. Each call
 * takes a new number from dialogCount, and every wait checks that number, so a newer message cuts
 * short the fade and hide of an older one instead of both animating the label. The document's
 * GameObject is kept inactive while nothing is shown and is activated for each message.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class UIDialogSystem : MonoBehaviour
{
    [Header("UI"), SerializeField] private UIDocument uiDocument;
    [SerializeField] private string labelName = "Text";

    private Label label;
    private int dialogCount; // der neueste Dialog bestimmt über das Label

    [Header("Animation")]
    [SerializeField] private AnimationCurve alphaCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private float displayDuration = 1.5f;

    public static UIDialogSystem Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogError("UIDialogSystem can only exist once.");
            // A duplicate here removes its whole GameObject, not just the component.
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            if (uiDocument == null)
                uiDocument = GetComponent<UIDocument>();

            if (uiDocument != null)
                uiDocument.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Looks the label up again each time the document is shown or hidden.
    /// </summary>
    private void EnsureUI()
    {
        if (uiDocument == null) return;
        var root = uiDocument.rootVisualElement;
        if (root == null) return;

        label = root.Q<Label>(labelName);
    }

    public void SendDialog(string text, Dialog_Type type)
    {
        if (string.IsNullOrEmpty(text)) return;
        ShowDialogAsync(text, type);
    }

   

    public async Task ShowDialogAsync(string text, Dialog_Type type)
    {
        // Claiming a new number first means any older dialog that is still waiting sees a mismatch
        // and stops.
        int dialog = ++dialogCount;
        uiDocument.gameObject.SetActive(true);
        EnsureUI();

        if (label == null)
        {
            Debug.LogWarning("UIDialogSystem: Label konnte nicht gefunden werden.");
            uiDocument.gameObject.SetActive(false);
            return;
        }

        label.text = text;
        label.style.opacity = 0f;
        label.parent.AddToClassList("inter-dialog-" + type);

        // The fade length is the time of the curve's last key, so the default EaseInOut(0,0,1,1)
        // fades over 1 s.
        float duration = (alphaCurve != null && alphaCurve.length > 0) ? alphaCurve.keys[alphaCurve.length - 1].time : 0f;
        if (duration > 0f)
        {
            float startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < startTime + duration && dialog == dialogCount)
            {
                float t = Time.realtimeSinceStartup - startTime; // zentrale Zeit statt deltaTime
                label.style.opacity = alphaCurve.Evaluate(t);
                await Task.Yield();
            }
        }

        if (dialog != dialogCount) return; // ein neuerer Dialog zeigt sich
        label.style.opacity = 1f;

        if (displayDuration > 0f)
            await Task.Delay(Mathf.RoundToInt(displayDuration * 1000f));

        if (dialog != dialogCount) return;
        await HideDialogAsync();
    }

 

    public async Task HideDialogAsync()
    {
        if (uiDocument == null) uiDocument = GetComponent<UIDocument>();
        if (uiDocument == null) return;

        // Takes the current number without incrementing, so hiding stops only if a new dialog
        // starts during the fade.
        int dialog = dialogCount;
        EnsureUI();
        if (label == null)
        {
            uiDocument.gameObject.SetActive(false);
            return;
        }

        float duration = (alphaCurve != null && alphaCurve.length > 0) ? alphaCurve.keys[alphaCurve.length - 1].time : 0f;
        if (duration > 0f)
        {
            float startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < startTime + duration && dialog == dialogCount)
            {
                float t = Time.realtimeSinceStartup - startTime;
                // Runs the curve backwards: 0.25 s into a 1 s fade evaluates the curve at 0.75.
                float tRev = Mathf.Max(0f, duration - t);
                label.style.opacity = alphaCurve.Evaluate(tRev);
                await Task.Yield();
            }
        }

        if (dialog != dialogCount) return; // ein neuerer Dialog wird gerade gezeigt
        label.style.opacity = 0f;
        uiDocument.gameObject.SetActive(false);
    }
}

/*
 * Drives one UI Toolkit progress dialog. A Show call stores the texts and display flags of the
 * current job, activates the document's GameObject, looks up the named elements and resets the bar
 * to 0. Callers then push percentages through UpdateProgressUI and finish with
 * HideProgressDialogAsync, which shows the completion or cancel text for resultDisplayDuration
 * before hiding. Cancelling, by button or CancelProgress, only sets the canceling flag, so the
 * caller must still call HideProgressDialogAsync, which then reports failure. The shared version
 * counter stops a delayed hide from closing a dialog shown in the meantime.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Fortschritts-Dialog (UI Toolkit): Text, Balken, Prozent und Abbrechen-Knopf.
/// Beim Ausblenden steht kurz der Abschluss- bzw. Abbruchtext.
/// </summary>
public class UIProgressBarSystem : MonoBehaviour
{
    [Header("UI"), SerializeField] private UIDocument uiDocument;
    /// <summary>
    /// If no element has this name, the document's whole root is used as the dialog; the other
    /// names are searched below that root.
    /// </summary>
    [SerializeField] private string rootName = "ProgressDialog";
    [SerializeField] private string labelName = "Text";
    [SerializeField] private string progressBarName = "Progress";
    [SerializeField] private string percentName = "Percent";
    [SerializeField] private string cancelButtonName = "Cancel";

    [Header("Anzeige")]
    [Tooltip("Wie lange der Abschluss- oder Abbruchtext stehen bleibt (Sekunden).")]
    [SerializeField] private float resultDisplayDuration = 1f;

    public static UIProgressBarSystem Instance { get; private set; }

    private VisualElement root;
    private Label label;
    private ProgressBar bar;
    private Label percentLabel;
    private Button cancelButton;
    /// <summary>
    /// Button that already has OnCancelClicked registered: EnsureUI runs on every Show, and this
    /// check keeps one button from getting the callback twice, while a newly found button does get
    /// it.
    /// </summary>
    private Button registeredCancel;

    // Aktueller Auftrag
    private Interaction interaction;
    private string completionText, cancelText, cancelingText;
    private bool showPercent, showResult, canCancel;
    private bool canceling;
    private int version; // jede Anzeige zählt hoch: ein altes Hide blendet keine neue Anzeige aus

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogError("UIProgressBarSystem can only exist once.");
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            if (uiDocument == null)
                uiDocument = GetComponent<UIDocument>();

            // The dialog starts hidden; only Show activates the document.
            if (uiDocument != null)
                uiDocument.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called from Show after the document's GameObject is active; a missing element stays null,
    /// and every later use checks for that.
    /// </summary>
    private void EnsureUI()
    {
        if (uiDocument == null) return;
        var docRoot = uiDocument.rootVisualElement;
        if (docRoot == null) return;

        root = docRoot.Q<VisualElement>(rootName) ?? docRoot;
        label = root.Q<Label>(labelName);
        bar = root.Q<ProgressBar>(progressBarName);
        percentLabel = root.Q<Label>(percentName);
        cancelButton = root.Q<Button>(cancelButtonName);

        if (cancelButton != null && cancelButton != registeredCancel)
        {
            cancelButton.RegisterCallback<ClickEvent>(OnCancelClicked);
            registeredCancel = cancelButton;
        }
    }

    // ==========================
    // ANZEIGEN
    // ==========================

    /// <summary>Zeigt den Fortschritt einer Interaktion; ihre Progress_Setting-Flags steuern die Anzeige.</summary>
    public void ShowProgressDialog(Interaction interaction)
    {
        if (interaction == null) return;
        var set = interaction.progress_set;
        var info = interaction.info_text;

        // useText: info_text.progressBar auf dem Balken, sonst der Titel
        string text = set.HasFlag(Progress_Setting.useText) || string.IsNullOrEmpty(interaction.Title)
            ? info.progressBar
            : interaction.Title;

        Show(text, info.completion, info.cancel, info.canceling,
            set.HasFlag(Progress_Setting.showPercen),
            set.HasFlag(Progress_Setting.showComplete),
            !set.HasFlag(Progress_Setting.nocancel));
        // Show clears interaction, so the interaction has to be stored after Show, not before.
        this.interaction = interaction;
    }

    public void ShowProgressDialog(string progressText)
    {
        ShowProgressDialog(progressText, null, null, null);
    }

    /// <summary>Eigenständiger Fortschritt: abbrechbar nur, wenn es einen Text für das laufende Abbrechen gibt
    /// (cancelText ist auch der Fehlertext: das Level-Laden gibt ihn, kann aber nicht abbrechen).</summary>
    public void ShowProgressDialog(string progressText, string completionText, string cancelText, string cancelingText)
    {
        // Percent and result text are always on. Example: (text, null, "Failed", null) shows no
        // cancel button but shows "Failed" when hidden with completed false.
        Show(progressText, completionText, cancelText, cancelingText, true, true, !string.IsNullOrEmpty(cancelingText));
    }

    public async Task ShowProgressDialogAsync(Interaction interaction)
    {
        ShowProgressDialog(interaction);
        await Task.Yield(); // einen Frame warten, bis der Dialog steht
    }

    public async Task ShowProgressDialogAsync(string progressText)
    {
        ShowProgressDialog(progressText);
        await Task.Yield();
    }

    public async Task ShowProgressDialogAsync(string progressText, string completionText, string cancelText, string cancelingText)
    {
        ShowProgressDialog(progressText, completionText, cancelText, cancelingText);
        await Task.Yield();
    }

    private void Show(string progressText, string completion, string cancel, string cancelingMsg,
        bool percent, bool result, bool cancelable)
    {
        // Any hide that started before this Show now sees a different version and will not close
        // this dialog.
        version++;
        interaction = null;
        completionText = completion;
        cancelText = cancel;
        cancelingText = cancelingMsg;
        showPercent = percent;
        showResult = result;
        canCancel = cancelable;
        // A cancel of the previous job must not make the new one fail.
        canceling = false;

        if (uiDocument == null) uiDocument = GetComponent<UIDocument>();
        if (uiDocument == null)
        {
            Debug.LogWarning("UIProgressBarSystem: Kein UIDocument gefunden.");
            return;
        }

        // Activated before EnsureUI, so the elements are looked up in the shown document.
        uiDocument.gameObject.SetActive(true);
        EnsureUI();
        if (root == null)
        {
            Debug.LogWarning("UIProgressBarSystem: Dialog konnte nicht gefunden werden.");
            return;
        }

        root.style.display = DisplayStyle.Flex;
        if (label != null) label.text = progressText ?? string.Empty;
        if (percentLabel != null) percentLabel.style.display = showPercent ? DisplayStyle.Flex : DisplayStyle.None;
        if (cancelButton != null)
        {
            cancelButton.style.display = canCancel ? DisplayStyle.Flex : DisplayStyle.None;
            cancelButton.SetEnabled(true);
        }
        // Resets bar and percent text from the previous job.
        UpdateProgressUI(0f);
    }

    /// <summary>Setzt den Fortschritt in Prozent (0-100).</summary>
    public void UpdateProgressUI(float progressValue)
    {
        // Values are clamped, then floored for the text: 42.9 gives "42%", 130 gives 100 and
        // "100%".
        float percent = Mathf.Clamp(progressValue, 0f, 100f);
        if (bar != null) bar.value = percent;
        if (percentLabel != null) percentLabel.text = $"{Mathf.FloorToInt(percent)}%";
    }

    // ==========================
    // AUSBLENDEN / ABBRECHEN
    // ==========================

    /// <summary>
    /// Zeigt kurz den Abschluss- bzw. Abbruchtext und blendet den Dialog dann aus.
    /// </summary>
    public async Task HideProgressDialogAsync(bool completed)
    {
        // Version of the dialog this hide belongs to, taken before the await.
        int shown = version;
        // A job that reports completion after cancel was pressed still counts as cancelled and
        // shows cancelText.
        bool success = completed && !canceling;

        if (success) UpdateProgressUI(100f);
        if (cancelButton != null) cancelButton.style.display = DisplayStyle.None;

        string result = success ? completionText : cancelText;
        // The text only stays up when showResult is on, the text isn't empty and the duration is
        // positive; 1 second gives Task.Delay(1000). Otherwise the dialog hides at once.
        if (showResult && !string.IsNullOrEmpty(result) && label != null && resultDisplayDuration > 0f)
        {
            label.text = result;
            await Task.Delay(Mathf.RoundToInt(resultDisplayDuration * 1000f));
        }

        // If a Show ran during the delay, the new dialog is left open.
        if (shown != version) return; // inzwischen wurde ein neuer Fortschritt gezeigt

        interaction = null;
        canceling = false;
        if (root != null) root.style.display = DisplayStyle.None;
        if (uiDocument != null) uiDocument.gameObject.SetActive(false);
    }

    /// <summary>Markiert den Fortschritt als abgebrochen und zeigt den Abbruch-läuft-Text.</summary>
    public void CancelProgress()
    {
        // Ignored for jobs without a cancel button and for a second cancel of the same job.
        if (!canCancel || canceling) return;
        if (uiDocument == null || !uiDocument.gameObject.activeSelf) return;

        canceling = true;
        if (label != null && !string.IsNullOrEmpty(cancelingText)) label.text = cancelingText;
        // Disabling the button keeps further clicks from reaching this method.
        if (cancelButton != null) cancelButton.SetEnabled(false);
    }

    private void OnCancelClicked(ClickEvent evt)
    {
        // Interaktion: das InteractionSystem bricht ab und ruft über das DialogSystem CancelProgress
        if (interaction != null && InteractionSystem.instance != null)
            InteractionSystem.instance.Cancel();

        // If the InteractionSystem path has already called CancelProgress, this second call
        // returns at the canceling check.
        CancelProgress();
    }
}

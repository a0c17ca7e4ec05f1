/*
 * Gives the scene one entry point that forwards dialog and progress-bar requests to a
 * UIDialogSystem and a UIProgressBarSystem. Every forwarding method picks its target the same way:
 * the reference assigned in the inspector if there is one, otherwise that type's static Instance.
 * When neither exists, the asynchronous methods return an already completed Task, so callers can
 * still await them. In the same case some synchronous methods log a warning and others return
 * without one. Progress reaches the bar as a percentage through UpdateProgressUI, with two helpers
 * that convert fractions or current/max pairs first. Context-menu tests run a full show, update
 * and hide cycle.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DialogSystem : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to the first component that wakes; Interaction.Execute reaches dialogs
    /// through it as DialogSystem.instance.
    /// </summary>
    public static DialogSystem instance;

    [Header("Popup Systeme")]
    [SerializeField] private UIDialogSystem dialogSystem;
    [SerializeField] private UIProgressBarSystem progressBarSystem;

    private void Awake()
    {
        // A duplicate leaves the existing singleton in place. Destroy receives this rather than
        // gameObject, so only the duplicate component is removed and its GameObject stays.
        if (instance != null && instance != this)
        {
            Debug.LogError($"{nameof(DialogSystem)} can only exist once.");
            Destroy(this);
        }
        else instance = this;
    }

    public void SendDialog(string text, Dialog_Type type)
    {
        // The serialized reference takes precedence over the global UIDialogSystem.Instance, so a
        // scene can send its dialogs to a specific UI.
        var dialog = dialogSystem != null ? dialogSystem : UIDialogSystem.Instance;
        if (dialog == null)
        {
            Debug.LogWarning($"{nameof(DialogSystem)}: Kein UIDialogSystem gefunden.");
            return;
        }

        dialog.SendDialog(text, type);
    }

    public Task ShowDialogAsync(string text, Dialog_Type type)
    {
        var dialog = dialogSystem != null ? dialogSystem : UIDialogSystem.Instance;
        // A completed task is returned rather than null, so awaiting callers continue normally
        // when no dialog UI exists.
        if (dialog == null) return Task.CompletedTask;

        return dialog.ShowDialogAsync(text, type);
    }

    public Task HideDialogAsync()
    {
        var dialog = dialogSystem != null ? dialogSystem : UIDialogSystem.Instance;
        if (dialog == null) return Task.CompletedTask;

        return dialog.HideDialogAsync();
    }

    // ==========================
    // PROGRESS
    // ==========================

    public void ShowProgressDialog(Interaction interaction)
    {
        // The order is the same as for dialogs: the assigned bar first, then
        // UIProgressBarSystem.Instance.
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null)
        {
            Debug.LogWarning($"{nameof(DialogSystem)}: Kein UIProgressBarSystem gefunden.");
            return;
        }

        bar.ShowProgressDialog(interaction);
    }

    public Task ShowProgressDialogAsync(Interaction interaction)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return Task.CompletedTask;

        return bar.ShowProgressDialogAsync(interaction);
    }

    public void ShowProgressDialog(string progressText)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null)
        {
            Debug.LogWarning($"{nameof(DialogSystem)}: Kein UIProgressBarSystem gefunden.");
            return;
        }

        bar.ShowProgressDialog(progressText);
    }

    public void ShowProgressDialog(string progressText, string completionText, string cancelText, string cancelingText)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null)
        {
            Debug.LogWarning($"{nameof(DialogSystem)}: Kein UIProgressBarSystem gefunden.");
            return;
        }

        bar.ShowProgressDialog(progressText, completionText, cancelText, cancelingText);
    }

    public Task ShowProgressDialogAsync(string progressText)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return Task.CompletedTask;

        return bar.ShowProgressDialogAsync(progressText);
    }

    public Task ShowProgressDialogAsync(string progressText, string completionText, string cancelText, string cancelingText)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return Task.CompletedTask;

        return bar.ShowProgressDialogAsync(progressText, completionText, cancelText, cancelingText);
    }
    /// <summary>
    /// Takes a percentage and passes it on unclamped. A missing bar is ignored without a warning,
    /// unlike the ShowProgressDialog overloads.
    /// </summary>
    public void UpdateProgressUI(float progressValue)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return;

        bar.UpdateProgressUI(progressValue);
    }
    /// <summary>
    /// Turns a 0..1 fraction into a percentage after clamping: 0.42 becomes 42, 1.5 becomes 100 and
    /// -0.2 becomes 0.
    /// </summary>
    public void UpdateProgress01(float normalized)
    {
        float percent = Mathf.Clamp01(normalized) * 100f;
        UpdateProgressUI(percent);
    }

    public void UpdateProgress(float current, float max)
    {
        // A non-positive max becomes 1, so current is then read as the fraction itself: max 0 with
        // current 0.5 gives 50. Normal case: current 3 and max 4 give 0.75, which becomes 75.
        if (max <= 0f) max = 1f; // Division durch 0 vermeiden
        float normalized = Mathf.Clamp01(current / max); // Normalisieren: current / max
        float percent = normalized * 100f; // In Prozent umrechnen
        UpdateProgressUI(percent);
    }

    /// <summary>
    /// Returns the bar's hide task and passes completed through to HideProgressDialogAsync, so
    /// callers can await the bar closing.
    /// </summary>
    public Task HideProgressDialog(bool completed)
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return Task.CompletedTask;

        return bar.HideProgressDialogAsync(completed);
    }

    /// <summary>
    /// With no bar this returns without any warning.
    /// </summary>
    public void CancelProgress()
    {
        var bar = progressBarSystem != null ? progressBarSystem : UIProgressBarSystem.Instance;
        if (bar == null) return;

        bar.CancelProgress();
    }

    // ==========================
    // TESTS
    // ==========================

    [ContextMenu("Test Dialog Popup")]
    public void TestDialog()
    {
        SendDialog("Dies ist ein Testdialog aus UIInteractionSystem.", Dialog_Type.info);
    }

    [ContextMenu("Test Progress Popup (Interaction)")]
    public async void TestProgress()
    {
        // Runs from the context menu as async void. The loop sends 0 through 100 with 30 ms
        // between values, about three seconds in total, and then awaits the hide with completed
        // set to true.
        Interaction testInteraction = new Interaction();
        testInteraction.info_text.progressBar = "Test läuft...";
        testInteraction.info_text.completion = "Test erfolgreich beendet.";
        testInteraction.info_text.cancel = "Test abgebrochen.";
        testInteraction.info_text.canceling = "Breche Test ab...";

        ShowProgressDialog(testInteraction);

        for (int i = 0; i <= 100; i++)
        {
            UpdateProgressUI(i);
            await Task.Delay(30);
        }

        await HideProgressDialog(true);
    }

    [ContextMenu("Test Progress Popup (Standalone)")]
    public async void TestStandaloneProgress()
    {
        // Uses the four-string overload, so no Interaction object is needed. The update loop and
        // the hide match TestProgress.
        ShowProgressDialog("Lade Level...", "Level geladen!", "Laden abgebrochen.", "Breche Laden ab...");

        for (int i = 0; i <= 100; i++)
        {
            UpdateProgressUI(i);
            await Task.Delay(30);
        }

        await HideProgressDialog(true);
    }
}

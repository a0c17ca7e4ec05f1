/*
 * Describes one serializable interaction: title, info texts, lock key, state flags, progress
 * settings, duration, and a UnityEvent that carries out the action. SetDataAsync copies an
 * assigned Interaction_ScriptObj over the inline fields, so a preset overrides values typed in the
 * inspector. Execute checks busy, locked and disabled in that order and reports each refusal
 * through DialogSystem.instance. It hands timed interactions to
 * InteractionSystem.instance.Progression, then shows the general text and invokes Interact. The
 * busy flag turns away calls that arrive while a call is running, and the progress helpers only
 * read and write the private percentage.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class Interaction
{
    [Tooltip("The scriptable object containing preset interaction data.")]
    [SerializeField] Interaction_ScriptObj scriptObj;

    [Tooltip("The display title of the interaction.")]
    public string Title;

    [Tooltip("Array containing different informational texts related to the interaction.")]
    public InteractionInfo info_text;

    [Tooltip("Unique ID for locked state identification.")]
    public int key_id;

    [Tooltip("Current state of the interaction, determining its accessibility.")]
    public Inter_State state;

    [Tooltip("Flags determining the behavior of interaction progression.")]
    public Progress_Setting progress_set;

    [Tooltip("Time duration required for interaction completion.")]
    public float time;
    
    [Tooltip("The current progress of this interaction in percentage (0-100).")]
    private float progress;

    [Tooltip("Indicates whether the interaction is currently in execution.")]
    public bool busy;
    [Tooltip("Event triggered when the interaction executes with specified parameters.")]
    public UnityEvent<int, float, string> Interact;

    // Returns true if the interaction is done executing.
    public bool done => !busy;

    #region Function
    public async Task SetDataAsync()
    {
        if (scriptObj != null)
        {
            // The copy runs inside Task.Run, on a thread-pool thread. The awaiting caller
            // continues only after every field has been written.
            await Task.Run(() =>
            {
                Title = scriptObj.Title;
                info_text.general = scriptObj.info_text.general;
                info_text.tooltip = scriptObj.info_text.tooltip;
                info_text.progressBar = scriptObj.info_text.progressBar;
                info_text.completion = scriptObj.info_text.completion;
                info_text.canceling = scriptObj.info_text.canceling;
                info_text.cancel = scriptObj.info_text.cancel;
                info_text.error = scriptObj.info_text.error;
                key_id = scriptObj.key_id;
                state = scriptObj.state;
                progress_set = scriptObj.progress_set;
                time = scriptObj.time;
            });
        }
    }

    public void Execute(int input = -1, float timer = -1f, string text = "")
    {
        // A call that arrives while busy is rejected with an error dialog and does not change the
        // call already running.
        if (busy)
        {
            DialogSystem.instance.SendDialog("already busy", Dialog_Type.error);
            return;
        }

        busy = true;

        // Locked is checked before disabled, so a state with both flags shows the tooltip text,
        // not the error text. Each early exit clears busy again before returning.
        if (state.HasFlag(Inter_State.locked))
        {
            if (!string.IsNullOrEmpty(info_text.tooltip)) DialogSystem.instance.SendDialog(info_text.tooltip, Dialog_Type.info);
            busy = false;
            return;
        }

        if (state.HasFlag(Inter_State.disabled))
        {
            if (!string.IsNullOrEmpty(info_text.error)) DialogSystem.instance.SendDialog(info_text.error, Dialog_Type.error);
            busy = false;
            return;
        }

        // With a positive time, busy is cleared and the interaction goes to
        // InteractionSystem.Progression; the general text and Interact still run here afterwards.
        // With a time of 0 or less, busy is cleared only after Interact returns.
        if (time > 0) { busy = false; InteractionSystem.instance.Progression(this); }
        if (!string.IsNullOrEmpty(info_text.general)) DialogSystem.instance.SendDialog(info_text.general, Dialog_Type.text);
        Interact.Invoke(input, timer, text);
        if (time <= 0) busy = false;
    }

    // Adds a new state to the interaction.
    public void AddState(Inter_State newState) => state |= newState;

    // Removes a specific state from the interaction.
    public void RemoveState(Inter_State removeState) => state &= ~removeState;

    // Assigns a text to a specific category in the info_text struct.
    public void SetInfo(string text, string category)
    {
        // Matching ignores case because the category is lowercased first, so "progressBar" and
        // "PROGRESSBAR" both reach the progressbar case. An unknown name only logs a warning, and
        // a null category throws before the switch.
        switch (category.ToLower())
        {
            case "general": info_text.general = text; break;
            case "tooltip": info_text.tooltip = text; break;
            case "progressbar": info_text.progressBar = text; break;
            case "completion": info_text.completion = text; break;
            case "cancel": info_text.cancel = text; break;
            case "canceling": info_text.canceling = text; break;
            case "error": info_text.error = text; break;
            default: Debug.LogWarning("Invalid category specified in SetInfo."); break;
        }
    }

    // Resets the interaction progress to 0%.
    public void ResetProgress() => progress = 0;

    // Sets the progress percentage of the interaction.
    public float SetProgress(float pr) => progress = pr;

    // Gets the current progress of the interaction.
    public float GetProgress() => progress;
    #endregion Function
}

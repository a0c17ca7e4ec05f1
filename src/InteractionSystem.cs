/*
 * Runs timed interactions under one shared busy state. Progression starts ProgressionAsync, which
 * marks the interaction and the system busy and advances its progress from 0 to 100 percent each
 * frame over interaction.time seconds, optionally mirroring it in the dialog UI. Cancel sets a
 * shared canceling flag that ends the loop unless the interaction has the nocancel setting. When
 * the loop ends, progress, the busy flags and the running list entry are reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System.Threading.Tasks;

public class InteractionSystem : MonoBehaviour
{
    public static InteractionSystem instance;

    [SerializeField] DialogSystem interactionUI;  // Verknüpfung mit dem DialogSystem

    /// <summary>
    /// Set by each interaction that starts and cleared by each one that finishes, not counted per
    /// interaction.
    /// </summary>
    public bool busy;
    public bool canceling;

    [Tooltip("List of current running interactions.")]
    public List<Interaction> Current_interactions = new List<Interaction>();
    public List<int> keys = new List<int>();

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.LogError("Interaction_System can only exist once.");
            // Removes only this component; the GameObject stays.
            Destroy(this);
        }
    }

    public void Progression(Interaction interaction)
    {
        // An interaction that is already in progress is not started a second time.
        if (interaction.busy) return;
        ProgressionAsync(interaction);
    }

    private async Task ProgressionAsync(Interaction interaction)
    {
        interaction.busy = true;
        Current_interactions.Add(interaction);

        busy = true;
        canceling = false;

        bool showProgress = interaction.progress_set.HasFlag(Progress_Setting.progressbar);
        if (showProgress && interactionUI != null)
            interactionUI.ShowProgressDialog(interaction);

        float startTime = Time.realtimeSinceStartup;
        float duration = interaction.time;

        // Progress-Task auf dem Main-Thread (Unity-API ist nur dort erlaubt)
        Func<Task> progressLoop = async () =>
        {
            while (Time.realtimeSinceStartup < startTime + duration && (!canceling || interaction.progress_set.HasFlag(Progress_Setting.nocancel)))
            {
                // Percent of elapsed time: 1.5 s into a 3 s interaction gives 50.
                float t = (Time.realtimeSinceStartup - startTime) / duration * 100f;
                interaction.SetProgress(t);
                if (showProgress && interactionUI != null)
                    interactionUI.UpdateProgressUI(t);

                // Hands control back for the rest of the frame; the loop resumes later and
                // re-reads the clock.
                await Task.Yield();
            }
        };
        // auf Abschluss warten
        await progressLoop();

        // Abschluss-UI
        if (showProgress && interactionUI != null)
            await interactionUI.HideProgressDialog(!canceling);

        // finaler Zustand
        interaction.SetProgress(0f);
        interaction.busy = false;
        busy = false;
        canceling = false;

        Current_interactions.Remove(interaction);
    }

    public void Cancel()
    {
        if (Current_interactions.Count > 0)
        {
            canceling = true;
            if (interactionUI != null)
                interactionUI.CancelProgress();
        }
    }

    public bool IsBusy()
    {
        return busy;
    }
}

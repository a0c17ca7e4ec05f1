/*
 * Plays snippets from a SnippetLibrary into a UI Toolkit Label, walking the categories in a fixed
 * order and printing random snippets from each through StringPrinter. OnEnable resolves the label
 * once and may start the async loop; StartPrinting and StopPrinting share the cancelRequested flag
 * and runningTask. The loops, the print call and the waits all check that flag together with
 * isActiveAndEnabled, so disabling the component stops output cooperatively rather than by
 * aborting the task.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Steuert das Abspielen von SnippetCategoryConfigs aus einer SnippetLibrary
/// auf einem UI-Label (UI Toolkit).
/// Die Kategorien werden in fester Reihenfolge (CategoryOrder) abgespielt.
/// </summary>
public class SnippetLibraryBehavior : MonoBehaviour
{
    [Header("Quelle")]
    [SerializeField] private SnippetLibrary library;

    [Header("UI Toolkit")]
    [SerializeField] private UIDocument uiDocument;
    [Tooltip("Optional: Name des Labels. Leer = erstes Label im UIDocument.")]
    [SerializeField] private string labelName = "";

    [Header("Global")]
    [Tooltip("Beim Aktivieren automatisch starten.")]
    [SerializeField] private bool autoStartOnEnable = true;

    [Tooltip("Wenn true: Nach letztem Category-Durchlauf wieder bei Start beginnen.")]
    [SerializeField] private bool loopAllCategories = true;

    [Tooltip("Wenn true: Lauftext-Terminal. Snippets werden angehängt statt ersetzt.")]
    [SerializeField] private bool appendMode = true;

    // === STRICT CONSTANTS =====================================================

    private static readonly SnippetCategory[] CategoryOrder =
    {
        SnippetCategory.Start,
        SnippetCategory.Loops,
        SnippetCategory.Query,
        SnippetCategory.Math,
        SnippetCategory.Requests,
        SnippetCategory.Logs,
        SnippetCategory.Errors,
        SnippetCategory.Warnings,
        SnippetCategory.Glitched
    };
    // ==========================================================================

    private Label target;
    /// <summary>
    /// Set by StopPrinting (and so by OnDisable) and cleared by StartPrinting; the running task
    /// only notices it at its next check, not immediately.
    /// </summary>
    private bool cancelRequested = false;
    private Task runningTask;

    private void OnEnable()
    {
        // The label is looked up only while target is still null, so once found it is kept across
        // disable and enable cycles and later changes to labelName are not picked up.
        if (target == null && uiDocument != null)
        {
            VisualElement root = uiDocument.rootVisualElement;
            target = string.IsNullOrEmpty(labelName)
                ? root.Q<Label>()
                : root.Q<Label>(labelName);
        }

        if (autoStartOnEnable)
            StartPrinting();
    }

    private void OnDisable()
    {
        StopPrinting();
    }

    public void StartPrinting()
    {
        if (library == null)
        {
            Debug.LogWarning("[SnippetLibraryBehavior] No SnippetLibrary assigned.");
            return;
        }
        if (target == null)
        {
            Debug.LogWarning("[SnippetLibraryBehavior] No Label found.");
            return;
        }

        // If the previous task is still awaiting after a quick disable and re-enable, clearing the
        // flag lets it carry on, so a second loop is not started alongside it.
        if (runningTask != null && !runningTask.IsCompleted && !runningTask.IsCanceled && !runningTask.IsFaulted)
        {
            cancelRequested = false; // der noch wartende Task druckt weiter
            return;
        }

        cancelRequested = false;
        runningTask = RunAllCategoriesLoop();
    }

    public void StopPrinting()
    {
        cancelRequested = true;
    }

    private async Task RunAllCategoriesLoop()
    {
        if (library == null || target == null)
            return;

        // In replace mode the label is cleared once at the start; in append mode earlier output is
        // left as it is.
        if (!appendMode)
            target.text = "";

        do
        {
            bool played = false;
            foreach (var cat in CategoryOrder)
            {
                if (cancelRequested || !isActiveAndEnabled)
                    break;

                var cfg = library.GetConfig(cat);
                if (cfg == null) continue;
                if (cfg.snippetFiles == null || cfg.snippetFiles.Count == 0) continue;
                // Categories with no files or with autoPlayOnEnable off are skipped and do not
                // count toward played.
                if (!cfg.autoPlayOnEnable) continue;

                played = true;
                await RunCategorySequence(cfg);

                if (cancelRequested || !isActiveAndEnabled)
                    break;
            }

            if (cancelRequested || !isActiveAndEnabled)
                break;

            if (!loopAllCategories || !played) // ohne spielbare Kategorie nicht endlos weiterdrehen
                break;
        }
        while (!cancelRequested && isActiveAndEnabled);

        // Clearing runningTask lets the next StartPrinting start a fresh loop.
        runningTask = null;
    }

    private async Task RunCategorySequence(SnippetCategoryConfig cfg)
    {
        // loop and the delay bounds are read once per sequence, while the snippet and print
        // settings are fetched again on every pass.
        bool localLoop = cfg.loop;
        int minDelay = cfg.loopDelayMinMs;
        int maxDelay = cfg.loopDelayMaxMs;

        do
        {
            if (cancelRequested || !isActiveAndEnabled)
                break;

            string snippet = cfg.GetRandomSnippet();

            var printCfg = cfg.ToPrintConfig();
            printCfg.append = appendMode;
            // Passes the same stop condition the loops use, so StringPrinter can check it while
            // printing.
            printCfg.cancelCheck = () => cancelRequested || !isActiveAndEnabled;

            await StringPrinter.Print(target, snippet, printCfg);

            if (!localLoop || cancelRequested || !isActiveAndEnabled)
                break;

            int waitMs = GetRandomInRange(minDelay, maxDelay);
            if (waitMs > 0)
            {
                int elapsed = 0;
                // Waiting in slices of at most 50 ms lets a stop be noticed quickly; e.g. 120 ms
                // is waited as 50, 50 and 20.
                int step = 50;
                while (elapsed < waitMs && !cancelRequested && isActiveAndEnabled)
                {
                    int s = Mathf.Min(step, waitMs - elapsed);
                    await Task.Delay(s);
                    elapsed += s;
                }
            }
        }
        while (localLoop && !cancelRequested && isActiveAndEnabled);
    }

    /// <summary>
    /// Reversed bounds are swapped and max is inclusive: (2000, 1000) yields 1000 to 2000; a max of
    /// 0 or less yields 0, which skips the pause.
    /// </summary>
    private int GetRandomInRange(int min, int max)
    {
        if (max < min)
        {
            int t = min;
            min = max;
            max = t;
        }

        if (max <= 0) return 0;
        return UnityEngine.Random.Range(min, max + 1);
    }
}

/*
 * Swaps the single additively loaded level scene behind a loading screen and progress dialog.
 * LoadLevel unloads the previous level by its stored name, loads the new one additively and
 * reports that load in the 0 to 0.5 range. It can then poll the default Entities world each frame
 * until every SubScene found in the new scene has streamed, which fills 0.5 to 1. Only after that
 * does it set the GameManager's main-menu state, invoke SceneLoaded, hide the UI and call the
 * completion callback. The static instance, currentLoadedScene and subSceneLoadProgress are the
 * state shared by the load, unload and wait steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Entities;
using Unity.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies do not replace it.
    /// </summary>
    public static LevelManager instance;

    [Tooltip("Name der aktuell geladenen Levelszenen (nicht GameManager!)")]
    [SerializeField] private string currentLoadedScene;

    /// <summary>
    /// Turned on at the start of LoadLevel and off only at its very end, so it covers unloading,
    /// loading and SubScene streaming.
    /// </summary>
    [SerializeField] private GameObject loadingScreen;

    [Header("DOTS / SubScene Loading")]
    [Tooltip("Wenn aktiv, wartet der LevelManager, bis alle DOTS-SubScenes vollständig gestreamt sind.")]
    [SerializeField] private bool waitForSubScenes = true;

    [Tooltip("Nur Debug/Anzeige: 0 = nichts geladen, 1 = SubScenes komplett geladen.")]
    [SerializeField, Range(0f, 1f)] private float subSceneLoadProgress;

    /// <summary>
    /// Read-only view for UI: 0 to 0.5 while the scene loads, 0.5 to 1 while SubScenes stream.
    /// </summary>
    public float SubSceneLoadProgress => subSceneLoadProgress;

    // So viele Frames wird auf SubScenes bzw. ihre Scene-Entity gewartet
    private const int SubSceneWaitFrames = 60;

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.LogError("LevelManager darf nur einmal existieren.");
            // Destroy(this) removes only this component; the GameObject and its other components
            // stay.
            Destroy(this);
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await it; onCompleted is the only signal that
    /// loading, SubScene waiting and UI teardown are finished.
    /// </summary>
    public async void LoadLevel(string sceneName,System.Action onCompleted = null)
    {
        var progress = DialogSystem.instance;

        loadingScreen.SetActive(true);

        // WICHTIG:
        // Beim Szenenwechsel zurücksetzen, sonst wartet der neue Aufruf sofort mit 1.
        subSceneLoadProgress = 0f;

        // Unload old scene
        if (!string.IsNullOrEmpty(currentLoadedScene))
        {
            // A lookup by name finds only a scene in the loaded-scene list; otherwise isLoaded is
            // false and the unload is skipped.
            var oldScene = SceneManager.GetSceneByName(currentLoadedScene);
            if (oldScene.isLoaded)
            {
                // The old level is fully unloaded before the new one starts loading, so the two
                // never coexist.
                await SceneManager.UnloadSceneAsync(currentLoadedScene);
            }
        }

        // Load new scene (additive!)
        var asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // The dialog is started without awaiting it, so the progress loop below can run and feed
        // it updates.
        progress.ShowProgressDialogAsync("Loading current Level", "Level loaded!", "Something went wrong", "");

        // Scene-Load bleibt im unteren Bereich der Gesamtfortschrittsanzeige.
        // SubScene-Streaming übernimmt danach die letzten 50%.
        while (!asyncLoad.isDone)
        {
            // Scene loading fills only the lower half of the bar; for example, a load progress of
            // 0.6 shows as 0.3.
            subSceneLoadProgress = Mathf.Clamp01(asyncLoad.progress * 0.5f);
            progress.UpdateProgress01(subSceneLoadProgress);
            await Task.Yield();
        }

        // Recorded before the SubScene wait, so UnloadCurrentLevel and the next LoadLevel find
        // this scene by name.
        currentLoadedScene = sceneName;

        // Wichtig für Level 2:
        // Die neue Scene enthält eine SubScene. Placement darf erst starten, wenn
        // die DOTS-SubScene wirklich gestreamt/geladen ist.
        if (waitForSubScenes)
        {
            await WaitForSubScenesLoaded(sceneName);
        }
        else
        {
            // Without waiting, the bar jumps straight to full.
            subSceneLoadProgress = 1f;
        }

        // Any scene name other than exactly "MainMenu" counts as gameplay.
        if (sceneName != "MainMenu")
            GameManager.instance.SetMainMenu(false);
        else
        {
            OnMainMenu();
        }
        // Fires only after the SubScene wait, so with waiting enabled, listeners run once
        // streaming has finished.
        GameManager.instance.SceneLoaded.Invoke();
        progress.HideProgressDialog(true);

        loadingScreen.SetActive(false);
        onCompleted?.Invoke();
    }

    private void OnMainMenu()
    {
        GameManager.instance.SetMainMenu(true);
        // The UI is reset before OpenMainMenu, so the menu opens on cleared UI.
        UIManager.instance.Reset();
        UIManager.instance.OpenMainMenu();
        TimeManager.instance.timeOfDay = 6f;
        TimeManager.instance.currentDay = 28;
    }

    /// <summary>
    /// Async void; the name and progress are cleared after the unload finishes, and are also
    /// cleared when the named scene was not loaded.
    /// </summary>
    public async void UnloadCurrentLevel()
    {
        if (!string.IsNullOrEmpty(currentLoadedScene))
        {
            var scene = SceneManager.GetSceneByName(currentLoadedScene);
            if (scene.isLoaded)
            {
                await SceneManager.UnloadSceneAsync(scene);
            }
            currentLoadedScene = null;
            subSceneLoadProgress = 0f;
        }
    }

    /// <summary>
    /// Polls the default world once per frame until each SubScene of sceneName reaches a finished
    /// streaming state, writes progress from 0.5 to 1 and feeds it to the dialog; every exit path
    /// leaves progress at 1.
    /// </summary>
    private async Task WaitForSubScenesLoaded(string sceneName)
    {
        World world = World.DefaultGameObjectInjectionWorld;

        // With no default world there is nothing to stream, so the wait ends at full progress.
        if (world == null)
        {
            subSceneLoadProgress = 1f;
            return;
        }

        WorldUnmanaged worldUnmanaged = world.Unmanaged;

        // SubScenes der geladenen Szene suchen.
        // Kurz warten, damit OnLoad ausgeführt wurde und SubScene.SceneGUID bereit ist.
        SubScene[] targetSubScenes = null;

        // SubScenes are searched for up to SubSceneWaitFrames frames, because they may not be
        // found or ready right after the scene finishes loading.
        for (int i = 0; i < SubSceneWaitFrames; i++)
        {
            targetSubScenes = FindSubScenesForScene(sceneName);

            if (targetSubScenes.Length > 0)
                break;

            await Task.Yield();
        }

        // If the search finds no SubScenes, streaming is skipped.
        if (targetSubScenes == null || targetSubScenes.Length == 0)
        {
            subSceneLoadProgress = 1f;
            return;
        }

        bool allLoaded = false;
        int waitedFrames = 0;

        while (!allLoaded)
        {
            int loadedCount = 0;

            for (int i = 0; i < targetSubScenes.Length; i++)
            {
                SubScene sub = targetSubScenes[i];

                if (sub == null)
                {
                    // Zerstört: auf diese Scene gibt es nichts mehr zu warten.
                    loadedCount++;
                    continue;
                }

                Unity.Entities.Hash128 guid = sub.SceneGUID;

                if (!guid.IsValid)
                {
                    // Falls keine gültige GUID vorhanden ist, diese Scene nicht blockieren.
                    loadedCount++;
                    continue;
                }

                Entity sceneEntity = SceneSystem.GetSceneEntity(worldUnmanaged, guid);

                // The entity may appear some frames later; until SubSceneWaitFrames frames have
                // passed in this loop it holds the wait, and after that it counts as done.
                if (sceneEntity == Entity.Null)
                {
                    // Ohne Scene-Entity nach SubSceneWaitFrames Frames nicht weiter blockieren.
                    if (waitedFrames >= SubSceneWaitFrames) loadedCount++;
                    continue;
                }

                SceneSystem.SceneStreamingState state =
                    SceneSystem.GetSceneStreamingState(worldUnmanaged, sceneEntity);

                // FailedLoadingSceneHeader counts as finished, so a failed header ends the wait
                // instead of blocking forever.
                if (state == SceneSystem.SceneStreamingState.LoadedSuccessfully ||
                    state == SceneSystem.SceneStreamingState.Loaded ||
                    state == SceneSystem.SceneStreamingState.LoadedWithSectionErrors ||
                    state == SceneSystem.SceneStreamingState.FailedLoadingSceneHeader)
                {
                    loadedCount++;
                }
            }

            // Example: 1 of 2 SubScenes finished gives 0.5, so overall progress is 0.5 + 0.5 * 0.5
            // = 0.75.
            float dotSceneProgress = (float)loadedCount / targetSubScenes.Length;

            // Gesamtfortschritt:
            // 0% - 50% = komplette Scene laden
            // 50% - 100% = DOTS SubScene streamen / Entitys instanziieren
            subSceneLoadProgress = 0.5f + dotSceneProgress * 0.5f;
            DialogSystem.instance.UpdateProgress01(subSceneLoadProgress);

            allLoaded = loadedCount == targetSubScenes.Length;

            if (!allLoaded)
            {
                // Counts only frames spent in this loop, not the earlier search frames.
                waitedFrames++;
                await Task.Yield();
            }
        }

        subSceneLoadProgress = 1f;
    }

    /// <summary>
    /// Returns the active SubScenes whose GameObject belongs to the scene named sceneName, or an
    /// empty array; the search excludes inactive SubScenes.
    /// </summary>
    private SubScene[] FindSubScenesForScene( string sceneName)
    {
        SubScene[] allSubScenes = Object.FindObjectsByType<SubScene>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        if (allSubScenes == null || allSubScenes.Length == 0)
            return System.Array.Empty<SubScene>();

        List<SubScene> result = new List<SubScene>();

        for (int i = 0; i < allSubScenes.Length; i++)
        {
            SubScene sub = allSubScenes[i];

            // Unity's null check also skips destroyed objects.
            if (sub == null)
                continue;

            // Nur SubScenes, die zur neu geladenen Zielscene gehören.
            if (sub.gameObject.scene.name == sceneName)
                result.Add(sub);
        }

        return result.ToArray();
    }
}

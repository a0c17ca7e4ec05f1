using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class DisplayManager : MonoBehaviour
{
    /// <summary>
    /// Links one panel, render texture, material and document. Any field may be null, and each link
    /// is made only when both of its ends are set.
    /// </summary>
    [System.Serializable]
    public class DisplayTarget
    {
        public PanelSettings panel;       // UITK Panel
        public RenderTexture texture;     // RT (Backing)
        public Material material;         // WorldSpace (Emissions)
        public UIDocument document;       // UITK Root Element
        [HideInInspector] public Texture2D liveTexture; // Internal copy
    }

    [SerializeField] private List<DisplayTarget> displayTargets = new();

#region Settings
    [SerializeField, Tooltip("Anzahl Aktualisierungen pro Sekunde (0 = deaktiviert)")]
    private float refreshRate = 30f;
#endregion

    private CancellationTokenSource cancelToken;

    private void OnEnable()
    {
        foreach (var target in displayTargets)
        {
            if (target.panel != null && target.texture != null)
                target.panel.targetTexture = target.texture;

            if (target.material != null && target.texture != null)
                target.material.mainTexture = target.texture;

            if (target.document != null && target.panel != null)
                target.document.panelSettings = target.panel;

            // LiveTexture (writable copy)
            if (target.texture != null)
            {
                // Every enable replaces the copy, so its size follows the render texture's current
                // size.
                if (target.liveTexture != null) Destroy(target.liveTexture);
                // The size comes from the render texture because Graphics.CopyTexture needs
                // matching dimensions.
                target.liveTexture = new Texture2D(target.texture.width, target.texture.height, TextureFormat.RGBA32, false);
                target.liveTexture.Apply();
            }
        }

        // With a rate of 0 or below, no loop runs and the live copies are never updated after
        // creation.
        if (refreshRate > 0f)
        {
            cancelToken = new CancellationTokenSource();
            StartRefreshLoop(cancelToken.Token);
        }
    }

    private void OnDisable()
    {
        // Cancel comes before Dispose so the running delay ends through the token.
        cancelToken?.Cancel();
        cancelToken?.Dispose();
    }

    /// <summary>
    /// Runs only when refreshRate is above 0. A rate of 30 gives round(33.3) = 33 ms and 60 gives
    /// 17 ms. The extra frame yield makes the real rate slightly lower.
    /// </summary>
    private async void StartRefreshLoop(CancellationToken token)
    {
        //INFO: Okay, first thought probably was to use something like FPS, but this is simpler and more intuitive, you can think of it as if your screen is the rendering texture. The resolution is the width x height and the refresh rate is how many times per second the screen is updated. This is a very simple and efficient way to update the display management system, especially for large numbers of displays like 20-40, that would otherwise be heavily hit for performance.
        int delayMs = Mathf.RoundToInt(1000f / refreshRate);

        while (!token.IsCancellationRequested)
        {
            await Task.Yield(); // main thread update, first yield to avoid first frame spikes
            // Cancellation from OnDisable surfaces here as TaskCanceledException and ends the
            // loop.
            try { await Task.Delay(delayMs, token); } // Warten zwischen Frames
            catch (TaskCanceledException) { break; }

            foreach (var target in displayTargets)
            {
                if (target.texture == null || target.liveTexture == null) continue;

                Graphics.CopyTexture(target.texture, target.liveTexture);
            }
        }
    }
}

/*
 * Shows live frame-rate text in two labels of a UIDocument. On enable it finds or adds an
 * FpsCounter, waits for the document's panel to exist, and then looks up both labels by name.
 * Update writes text only after that binding succeeds, and only once per refreshRate of unscaled
 * time. Disabling cancels a pending wait and drops the bound labels, so the next enable binds
 * again from scratch.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// This order value is lower than the graph component's -4998, so this script's callbacks run
/// before the graph's in each frame.
/// </summary>
[DefaultExecutionOrder(-4999)]
public class UIDebugFPS : MonoBehaviour
{
    [SerializeField] private FpsCounter fps;

    [SerializeField] private string line1Name = "Line1";
    [SerializeField] private string line2Name = "Line2";
    [SerializeField] private float refreshRate = 0.25f;
    [SerializeField] private UIDocument doc;

    private Label line1;
    private Label line2;
    private VisualElement root;
    private bool bound = false;
    private float refreshTimer = 0;

    private System.Threading.CancellationTokenSource cts;

    private async void OnEnable()
    {
        // Uses an FpsCounter already in the scene if there is one, and adds one to this object
        // only when none is found.
        if (!fps) fps = FindAnyObjectByType<FpsCounter>() ?? gameObject.AddComponent<FpsCounter>();
        if (!doc) doc = GetComponent<UIDocument>();

        if (!doc)
        {
            enabled = false;
            return;
        }

        cts = new System.Threading.CancellationTokenSource();
        // Awaiting lets OnEnable return at once. If OnDisable cancels during the wait, the method
        // returns false and nothing is bound.
        bool ok = await WaitForUIDocumentAsync(cts.Token);
        if (!ok) return;

        TryBind();
    }

    private void OnDisable()
    {
        cts?.Cancel();
        cts?.Dispose();
        cts = null;

        bound = false;
        line1 = line2 = null;
        root = null;
    }

    private async Task<bool> WaitForUIDocumentAsync(System.Threading.CancellationToken token, int maxFrames = 30)
    {
        int frames = 0;

        while (!token.IsCancellationRequested)
        {
            root = doc.rootVisualElement;
            if (root != null && root.panel != null)
                return true; // Panel ist bereit

            // The check happens before the increment, so with maxFrames 30 the root is checked 31
            // times with 30 yields between the checks before giving up.
            if (frames++ >= maxFrames)
                break;

            await Task.Yield();
        }

        Debug.LogWarning("[UIDebugFPS] UIDocument war nach Wartezeit nicht bereit.");
        return false;
    }

    private void TryBind()
    {
        if (bound || root == null || root.panel == null) return;

        line1 = root.Q<Label>(line1Name);
        line2 = root.Q<Label>(line2Name);

        if (line1 == null || line2 == null)
        {
            Debug.LogWarning("[UIDebugFPS] Labels nicht gefunden (Line1/Line2).");
            return;
        }

        bound = true;
        refreshTimer = 0f;
    }

    private void Update()
    {
        if (!bound || fps == null) return;

        // Unscaled time keeps the text refreshing even when timeScale is 0. With refreshRate 0.25
        // the text updates about four times per second.
        refreshTimer += Time.unscaledDeltaTime;
        if (refreshTimer < refreshRate) return;
        refreshTimer = 0;

        // The alignment `,6:0.0` pads to width 6 with one decimal, so 59.94 is shown as "  59.9".
        line1.text = $"{fps.CurrentFps,6:0.0} fps  ({fps.CurrentMs,5:0.00} ms)";
        line2.text = $"avg {fps.AvgFps:0.0}   min {fps.MinFps:0.0}  max {fps.MaxFps:0.0}   1% {fps.OnePercentLowFps:0.0}  0.1% {fps.PointOnePercentLowFps:0.0}";
    }
}

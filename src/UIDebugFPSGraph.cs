/*
 * Draws a scrolling line graph of recent frame values into a named VisualElement. Update adds the
 * counter's fps or ms value, with its unscaled timestamp, to a fixed-size ring buffer, then
 * requests a repaint and refreshes the axis labels. The element's generateVisualContent callback
 * paints the background and grid, eases the y-axis top toward a target taken from the samples of
 * the last timeframeSeconds, and strokes and fills a polyline built from the ring. Binding waits
 * until the document's panel exists, and disabling unhooks the callback and drops the buffers.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

[DefaultExecutionOrder(-4998)]
public class UIDebugFPSGraph : MonoBehaviour
{
    /// <summary>
    /// FpsFixed plots against fixedFpsTop, while FpsAuto and MsAuto follow the largest sample in
    /// the window. MsAuto also records frame time instead of fps.
    /// </summary>
    public enum ScaleMode { FpsFixed, FpsAuto, MsAuto }

    [SerializeField] private FpsCounter fps;
    [SerializeField] private UIDocument doc;

    [SerializeField] private string graphName = "FpsGraph";
    [SerializeField] private string xLabelName = "FpsGraphXLabel";
    [SerializeField] private string yLabelName = "FpsGraphYLabel";

    [SerializeField] private ScaleMode yScaleMode = ScaleMode.FpsFixed;
    [SerializeField] private float fixedFpsTop = 240f;
    [SerializeField] private float timeframeSeconds = 5f;
    [SerializeField] private int maxSamples = 2048;

    [SerializeField] private Color bgColor = new Color(0, 0, 0, 0.35f);
    [SerializeField] private Color gridColor = new Color(1, 1, 1, 0.15f);
    [SerializeField] private Color lineColor = new Color(1, 1, 1, 0.9f);
    [SerializeField] private Color fillColor = new Color(1, 1, 1, 0.08f);
    [SerializeField] private float lineWidth = 2f;

    /// <summary>
    /// These are blend factors per repaint: the axis moves a quarter of the gap toward a higher
    /// target but only a twentieth of the gap back down.
    /// </summary>
    [SerializeField] private float yAutoLerpUp = 0.25f;
    [SerializeField] private float yAutoLerpDown = 0.05f;

    private VisualElement root;
    private VisualElement graph;
    private Label xLabel;
    private Label yLabel;
    private bool bound;

    /// <summary>
    /// These are parallel ring buffers. head is the next slot to write, and count is the number of
    /// valid samples, capped at the array length.
    /// </summary>
    private float[] values;
    private float[] times;
    private int head;
    private int count;

    /// <summary>
    /// poly is reused on every repaint, so drawing allocates no new point array. It has the same
    /// length as the ring, so every sample fits.
    /// </summary>
    private Vector2[] poly;
    private int polyCount;

    private System.Threading.CancellationTokenSource cts;
    /// <summary>
    /// yAutoTop holds the smoothed y-axis top between repaints.
    /// </summary>
    private float yAutoTop = 60f;

    private async void OnEnable()
    {
        if (!fps) fps = FindAnyObjectByType<FpsCounter>() ?? gameObject.AddComponent<FpsCounter>();
        if (!doc) doc = GetComponent<UIDocument>();
        if (!doc) { enabled = false; return; }

        cts = new System.Threading.CancellationTokenSource();
        bool ok = await WaitForUIDocumentAsync(cts.Token);
        if (!ok) return;

        TryBind();
    }

    private void OnDisable()
    {
        // The handler is removed only when bound, because only a successful TryBind added it.
        if (bound && graph != null) graph.generateVisualContent -= OnGenerateGraph;

        cts?.Cancel(); cts?.Dispose(); cts = null;

        bound = false;
        graph = null; xLabel = yLabel = null; root = null;
        values = times = null; poly = null;
        polyCount = count = head = 0;

    }

    private async Task<bool> WaitForUIDocumentAsync(System.Threading.CancellationToken token, int maxFrames = 30)
    {
        int frames = 0;
        while (!token.IsCancellationRequested)
        {
            root = doc.rootVisualElement;
            if (root != null && root.panel != null) return true;
            if (frames++ >= maxFrames) break;
            await Task.Yield();
        }
        Debug.LogWarning("[UIDebugFPSGraph] UIDocument war nach Wartezeit nicht bereit.");
        return false;
    }

    private void TryBind()
    {
        if (bound) return;
        // The assignment inside the condition fetches root from the document again before its
        // panel is checked.
        if (doc == null || (root = doc.rootVisualElement) == null || root.panel == null) return;

        graph = root.Q<VisualElement>(graphName);
        xLabel = root.Q<Label>(xLabelName);
        yLabel = root.Q<Label>(yLabelName);

        if (graph == null)
        {
            Debug.LogWarning("[UIDebugFPSGraph] Graph-Element nicht gefunden.");
            return;
        }

        // The field itself is overwritten, so any value below 128 is raised to 128 and stays that
        // way for later binds.
        maxSamples = Mathf.Max(128, maxSamples);
        values = new float[maxSamples];
        times = new float[maxSamples];
        poly = new Vector2[maxSamples];

        head = 0;
        count = 0;
        // FpsFixed starts at its final top (at least 30), so the first paint does not ease in from
        // 60. The auto modes start at 60.
        yAutoTop = (yScaleMode == ScaleMode.FpsFixed) ? Mathf.Max(30f, fixedFpsTop) : 60f;

        graph.generateVisualContent += OnGenerateGraph;
        bound = true;
    }

    private void Update()
    {
        if (!bound || fps == null) return;

        float now = Time.unscaledTime;
        float v = (yScaleMode == ScaleMode.MsAuto) ? fps.CurrentMs : fps.CurrentFps;

        values[head] = v;
        times[head] = now;
        // The modulo wraps head. With 2048 slots, writing index 2047 sends head back to 0, so the
        // oldest sample is overwritten next.
        head = (head + 1) % values.Length;
        if (count < values.Length) count++;

        // Requesting a repaint on every Update makes the graph scroll each frame.
        graph.MarkDirtyRepaint();

        if (xLabel != null)
            xLabel.text = string.Format("{0:0.#} s", timeframeSeconds);

        if (yLabel != null)
        {
            float shownTop = GetTargetYTop();
            if (yScaleMode == ScaleMode.FpsFixed) shownTop = fixedFpsTop;
            yLabel.text = string.Format("{0:0}", shownTop);
        }
    }

    /// <summary>
    /// The auto modes take the largest sample in the window, use a fallback when none is positive,
    /// and clamp the result. For example, in FpsAuto a peak of 144 returns 144, while a peak of 500
    /// returns 300.
    /// </summary>
    private float GetTargetYTop()
    {
        if (yScaleMode == ScaleMode.MsAuto)
        {
            float now = Time.unscaledTime;
            float oldest = now - timeframeSeconds;
            float maxMs = 0f;

            IterateWindow(now, oldest, i => { maxMs = Mathf.Max(maxMs, values[i]); });

            // An empty window gives 16 ms. A peak of 8 ms is also raised to 16, so the axis never
            // shows less than 16 ms.
            float autoMs = (maxMs <= 0f) ? 16f : maxMs;
            return Mathf.Clamp(autoMs, 16f, 100f);
        }
        else if (yScaleMode == ScaleMode.FpsAuto)
        {
            float now = Time.unscaledTime;
            float oldest = now - timeframeSeconds;
            float maxFps = 0f;

            IterateWindow(now, oldest, i => { maxFps = Mathf.Max(maxFps, values[i]); });

            float autoFps = (maxFps <= 0f) ? 60f : maxFps;
            return Mathf.Clamp(autoFps, 30f, 300f);
        }
        else // FpsFixed
        {
            return Mathf.Max(30f, fixedFpsTop);
        }
    }

    /// <summary>
    /// Walks from the newest sample to the oldest and stops at the first sample older than oldest.
    /// Timestamps grow in write order, so every sample after that one is older too.
    /// </summary>
    private void IterateWindow(float now, float oldest, System.Action<int> visitor)
    {
        int needed = count;
        for (int k = 0; k < needed; k++)
        {
            // With head 0 and 2048 slots, k 0 gives -1, which wraps to 2047, the newest sample.
            int idx = head - 1 - k;
            if (idx < 0) idx += values.Length;
            if (times[idx] < oldest) break;
            visitor(idx);
        }
    }

    /// <summary>
    /// Maps each sample in the window to a point inside the rect with a 2-pixel inset. x comes from
    /// the sample's time and y from its value clamped to yMin..yMax. baseY is the inner bottom
    /// edge, used later to close the fill.
    /// </summary>
    private int BuildPolyline(Rect r, float now, float oldest, float yMin, float yMax, out float baseY)
    {
        const int pad = 2;
        baseY = r.yMax - pad;

        // Fewer than two samples cannot form a line.
        if (count <= 1) { polyCount = 0; return 0; }

        int written = 0;

        for (int k = 0; k < count; k++)
        {
            int idx = head - 1 - k;
            if (idx < 0) idx += values.Length;

            float t = times[idx];
            if (t < oldest) break;

            // ut is 0 at the oldest edge (left) and 1 at now (right). A sample 1 s old in a 5 s
            // window gives 0.8.
            float ut = Mathf.InverseLerp(oldest, now, t);
            float x = Mathf.Lerp(r.xMin + pad, r.xMax - pad, ut);

            float clamped = Mathf.Clamp(values[idx], yMin, yMax);
            // The Max guards against division by zero when both bounds are equal. With yMin 0,
            // yMax 120 and a value of 60, un is 0.5, so the point lies halfway up.
            float un = (clamped - yMin) / Mathf.Max(1e-5f, (yMax - yMin));
            float y = Mathf.Lerp(r.yMax - pad, r.yMin + pad, un);

            if (written < poly.Length) poly[written++] = new Vector2(x, y);
        }

        // Points were written newest first. Reversing puts the oldest at poly[0], so the path runs
        // left to right.
        System.Array.Reverse(poly, 0, written);
        polyCount = written;
        return written;
    }

    private void OnGenerateGraph(MeshGenerationContext ctx)
    {
        var r = graph.contentRect;
        // Nothing is drawn, not even the background, until the element has a real size and at
        // least two samples exist.
        if (r.width <= 1f || r.height <= 1f || count <= 1) return;

        var p = ctx.painter2D;
        p.BeginPath();
        p.MoveTo(new Vector2(r.xMin, r.yMin));
        p.LineTo(new Vector2(r.xMax, r.yMin));
        p.LineTo(new Vector2(r.xMax, r.yMax));
        p.LineTo(new Vector2(r.xMin, r.yMax));
        p.ClosePath();
        p.fillColor = bgColor;
        p.Fill();

        float yMin = 0f;

        float target = GetTargetYTop();
        // With yAutoTop 60, target 144 and lerp 0.25, the new top is 60 + 0.25 × 84 = 81, and it
        // keeps approaching 144 on later repaints.
        float lerp = (target > yAutoTop) ? yAutoLerpUp : yAutoLerpDown;
        yAutoTop = Mathf.Lerp(yAutoTop, target, Mathf.Clamp01(lerp));
        // This keeps the axis top positive even if the smoothed value reaches zero.
        float yMax = Mathf.Max(0.001f, yAutoTop);

        p.strokeColor = gridColor;
        p.lineWidth = 1f;
        // Three horizontal and three vertical lines divide the area into quarters.
        for (int i = 1; i < 4; i++)
        {
            float u = i / 4f;
            float y = Mathf.Lerp(r.yMax, r.yMin, u);
            p.BeginPath();
            p.MoveTo(new Vector2(r.xMin, y));
            p.LineTo(new Vector2(r.xMax, y));
            p.Stroke();
        }
        for (int i = 1; i < 4; i++)
        {
            float u = i / 4f;
            float x = Mathf.Lerp(r.xMin, r.xMax, u);
            p.BeginPath();
            p.MoveTo(new Vector2(x, r.yMin));
            p.LineTo(new Vector2(x, r.yMax));
            p.Stroke();
        }

        float now = Time.unscaledTime;
        float oldest = now - timeframeSeconds;

        int n = BuildPolyline(r, now, oldest, yMin, yMax, out float baseY);
        // This is checked again because the window may hold fewer than two recent samples even
        // when count is above one.
        if (n < 2) return;

        p.BeginPath();
        p.MoveTo(poly[0]);
        for (int i = 1; i < n; i++) p.LineTo(poly[i]);
        p.lineWidth = lineWidth;
        p.strokeColor = lineColor;
        p.Stroke();

        // The fill repeats the line path, then drops to the baseline under the last and first
        // points, closing the area under the curve.
        p.BeginPath();
        p.MoveTo(poly[0]);
        for (int i = 1; i < n; i++) p.LineTo(poly[i]);
        p.LineTo(new Vector2(poly[n - 1].x, baseY));
        p.LineTo(new Vector2(poly[0].x, baseY));
        p.ClosePath();
        p.fillColor = fillColor;
        p.Fill();
    }
}

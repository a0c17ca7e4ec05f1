/*
 * Measures frame timing from unscaled delta time and exposes current, smoothed, min/max and 1% /
 * 0.1% low FPS as read-only properties. Awake must allocate the ring buffer before Update runs.
 * Each Update stores the frame time in the buffer. Once 64 samples exist, it copies them
 * oldest-first, sorts them and reads the slow-frame percentiles. The negative execution order runs
 * this before scripts with a higher order.
 */
using UnityEngine;

[DefaultExecutionOrder(-5000)]
public class FpsCounter : MonoBehaviour {
    [SerializeField] private int bufferSize = 512;        // Frames für Perzentile
    [SerializeField] private float smoothing = 0.1f;      // EMA α für glatte FPS-Anzeige

    // Buffer
    private float emaFps;                                   // exponentiell geglättet
    private float[] msBuffer;
    private int bufIndex, bufCount;

    public float CurrentFps { get; private set; }
    public float CurrentMs  { get; private set; }
    public float AvgFps     { get; private set; }          // geglättet (EMA)
    public float MinFps     { get; private set; }          // festgehalten seit letztem Reset
    public float MaxFps     { get; private set; }          // festgehalten seit letztem Reset
    public float OnePercentLowFps   { get; private set; }
    public float PointOnePercentLowFps { get; private set; }

    private void Awake() {
        bufferSize = Mathf.Max(32, bufferSize);
        msBuffer = new float[bufferSize];
        // Starting at float.MaxValue lets the first frame replace it; until then MinFps reads as
        // float.MaxValue.
        MinFps = float.MaxValue;
        MaxFps = 0f;
    }

    private void Update() {
        float dt = Time.unscaledDeltaTime;
        // A zero delta would divide by zero, so the frame is skipped and nothing is recorded.
        if (dt <= 0f) return;

        CurrentMs  = dt * 1000f;
        CurrentFps = 1f / dt;

        // EMA für glatte Anzeige
        float a = Mathf.Clamp01(smoothing);
        // A non-positive EMA means unseeded, so the first frame sets it directly; after that, e.g.
        // ema 60, current 30, a 0.1 gives 57.
        emaFps = emaFps <= 0f ? CurrentFps : Mathf.Lerp(emaFps, CurrentFps, a);
        AvgFps = emaFps;

        MinFps = Mathf.Min(MinFps, CurrentFps);
        MaxFps = Mathf.Max(MaxFps, CurrentFps);

        // Perzentile
        msBuffer[bufIndex] = CurrentMs;
        bufIndex = (bufIndex + 1) % bufferSize;
        // The count saturates at bufferSize, after which the oldest sample is overwritten.
        if (bufCount < bufferSize) bufCount++;

        if (bufCount >= 64) // minimaler Sample fürs 99% / 99.9%
        {
            // Für Haltbarkeit reicht: alle Frames kopieren + vollsortieren (bufCount ist begrenzt)
            var sorted = new float[bufCount];
            int idx = 0;
            // Index of the oldest sample, e.g. bufferSize 512, bufIndex 10, full buffer gives 10;
            // bufIndex 100 with 100 samples gives 0.
            int start = (bufIndex - bufCount + bufferSize) % bufferSize;
            for (int i = 0; i < bufCount; i++) {
                sorted[idx++] = msBuffer[start];
                start = (start + 1) % bufferSize;
            }
            System.Array.Sort(sorted);
            // Sorted ascending in ms, so high indices are the slowest frames; with 512 samples,
            // 506.88 rounds to 507, minus 1 gives 506, and i999 gives 510.
            int i99  = Mathf.Max(0, Mathf.RoundToInt(sorted.Length * 0.99f) - 1);
            int i999 = Mathf.Max(0, Mathf.RoundToInt(sorted.Length * 0.999f) - 1);

            // Millisekunden → FPS
            OnePercentLowFps      = 1000f / sorted[i99];
            PointOnePercentLowFps = 1000f / sorted[i999];
        }
    }

    /// <summary>
    /// Only min/max restart; the percentile buffer and the EMA keep their history.
    /// </summary>
    public void ResetStats() {
        MinFps = float.MaxValue;
        MaxFps = 0f;
        // Buffer bleibt gefüllt; AvgFps/EMA laufen weiter
    }
}

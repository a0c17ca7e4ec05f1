/*
 * Plays positional sound effects through a fixed pool of child AudioSources, using SoundObject
 * assets loaded by Addressables label into a table keyed by SoundType. Play weighs a near and a
 * far layer by listener distance and starts up to two one-shots. PlayLoopHandle reserves a pool
 * slot for a looping source and returns a 1-based handle for UpdateLoop and StopLoop. The lists
 * pool, busyUntil and slotIsLoop run in parallel by slot index. Until loading ends, Ready is false
 * and the play and lookup methods return without effect.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.AddressableAssets;

public class AudioManager3D : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; a manager that awakes later replaces the earlier reference.
    /// </summary>
    public static AudioManager3D Instance { get; private set; }

    [Header("Loading")]
    [SerializeField] private AssetLabelReference addressablesLabel;
    [SerializeField] private bool logLoading = true;

    [Header("Global")]
    [SerializeField] private AudioMixerGroup sfxGroup;
    /// <summary>
    /// Read only the first time the pool is built; one-shots and loops share these voices.
    /// </summary>
    [SerializeField] private int poolSize = 48;

    private readonly List<AudioSource> pool = new();
    /// <summary>
    /// DSP time until which the slot counts as busy; 0 means free, and double.MaxValue marks a
    /// running loop.
    /// </summary>
    private readonly List<double> busyUntil = new();
    private readonly List<bool> slotIsLoop = new(); // Slots, die für Loops reserviert sind

    private readonly Dictionary<SoundType, SoundObject> map = new();
    /// <summary>
    /// Last clip played per type for each layer, handed back to GetRandomNearClip or
    /// GetRandomFarClip on the next Play of that type.
    /// </summary>
    private readonly Dictionary<SoundType, AudioClip> lastNear = new();
    private readonly Dictionary<SoundType, AudioClip> lastFar = new();
    private int next;

    public bool Ready { get; private set; }

    [Header("Schalllaufzeit (optional)")]
    [SerializeField] private bool useSpeedOfSound = false;
    [SerializeField] private float speedOfSound = 343f;

    private void Awake()
    {
        Instance = this;
    }

    private async void OnEnable()
    {
        // The pool is built only on the first enable; later enables reuse the sources and only
        // reload the table.
        if (pool.Count == 0)
        {
            for (int i = 0; i < poolSize; i++)
            {
                var go = new GameObject($"SFX_{i}");
                go.transform.parent = transform;
                var src = go.AddComponent<AudioSource>();
                src.playOnAwake = false;
                src.loop = false; // WICHTIG: OneShots immer non-loop
                if (sfxGroup) src.outputAudioMixerGroup = sfxGroup;
                pool.Add(src);
                busyUntil.Add(0);
                slotIsLoop.Add(false); // anfangs nicht reserviert
            }
        }

        // Cleared first so Play and the loop methods return early while the asynchronous load
        // runs.
        Ready = false;
        map.Clear(); lastNear.Clear(); lastFar.Clear();

        var handle = Addressables.LoadAssetsAsync<SoundObject>(addressablesLabel, _ => { });
        IList<SoundObject> list = null;
        try { list = await handle.Task; }
        catch (System.Exception ex)
        {
            Debug.LogError($"[AudioManager3D] LoadAssetsAsync failed: {ex.Message}");
        }

        // If loading threw, list is null and the manager still becomes Ready with an empty table.
        if (list != null)
        {
            foreach (var so in list)
            {
                if (!so || !so.HasClip)
                {
                    if (logLoading) Debug.LogWarning($"[AudioManager3D] Ungültiges SoundObject: {(so ? so.name : "null")}");
                    continue;
                }

                // The first SoundObject loaded for a type is kept; later ones with the same type
                // are skipped.
                if (map.ContainsKey(so.type))
                {
                    if (logLoading) Debug.LogWarning($"[AudioManager3D] Doppelter SoundType {so.type}, überspringe {so.name}");
                    continue;
                }

                map[so.type] = so;
                // Seeded with null so Play can index lastNear and lastFar for every registered
                // type without a missing-key exception.
                lastNear[so.type] = null;
                lastFar[so.type] = null;

                if (logLoading) Debug.Log($"[AudioManager3D] Registriert: {so.type} ← {so.name}");
            }
        }

        Ready = true;
    }

    // -------- Helfer --------
    private AudioSource GrabOneShot(double now, out int index)
    {
        // Versuch 1: freien NICHT-Loop-Slot finden
        for (int k = 0; k < pool.Count; k++)
        {
            // Scans every slot once, starting at the cursor and wrapping, e.g. next 46 with 48
            // slots checks 46, 47, 0, 1 and so on.
            int idx = (next + k) % pool.Count;
            if (slotIsLoop[idx]) continue; // NIE Loop-Slots anfassen
            if (busyUntil[idx] <= now)
            {
                next = (idx + 1) % pool.Count;
                index = idx;
                return pool[idx];
            }
        }

        // Versuch 2: frühesten NICHT-Loop finden
        int earliest = FindEarliestNonLoopSlot();
        // No free slot: the non-loop source ending soonest is taken, and its current sound is cut
        // off when it is reconfigured and replayed.
        if (earliest < 0)
        {
            // Sicherheitsnetz: OneShot muss immer irgendwo hin → wenn kein anderer Slot existiert,
            // wird im Extremfall auch ein Loop-Slot genommen.
            earliest = 0;
        }
        index = earliest;
        next = (earliest + 1) % pool.Count;
        return pool[earliest];
    }

    private int FindFreeNonLoopSlot(double now)
    {
        for (int k = 0; k < pool.Count; k++)
        {
            int idx = (next + k) % pool.Count;
            if (slotIsLoop[idx]) continue;
            if (busyUntil[idx] <= now) return idx;
        }
        return -1;
    }

    /// <summary>
    /// Returns the non-loop slot with the smallest end time, the lowest index on ties, or -1 when
    /// every slot is a loop.
    /// </summary>
    private int FindEarliestNonLoopSlot()
    {
        int idx = -1;
        double best = double.MaxValue;
        for (int i = 0; i < pool.Count; i++)
        {
            if (slotIsLoop[i]) continue;
            if (busyUntil[i] < best)
            {
                best = busyUntil[i];
                idx = i;
            }
        }
        return idx;
    }

    /// <summary>
    /// Copies the SoundObject's 3D settings onto the source, then applies the given clip, volume
    /// and pitch; the low-pass filter is added once on first need and afterwards only toggled.
    /// </summary>
    private void ConfigureSource(
        AudioSource src,
        SoundObject so,
        Vector3 pos,
        AudioClip clip,
        float volume,
        float pitch,
        bool applyFarLPF,
        float farCutoff = 1200f)
    {
        src.transform.position = pos;
        src.clip = clip;

        src.spatialBlend = so.spatialBlend;
        src.minDistance = so.minDistance;
        src.maxDistance = so.maxDistance;
        src.dopplerLevel = so.dopplerLevel;
        src.spread = so.spread;
        src.rolloffMode = so.rolloff;

        src.volume = volume;
        src.pitch = pitch;

        var lpf = src.GetComponent<AudioLowPassFilter>();
        if (applyFarLPF)
        {
            if (!lpf) lpf = src.gameObject.AddComponent<AudioLowPassFilter>();
            lpf.cutoffFrequency = farCutoff;
            lpf.enabled = true;
        }
        else if (lpf)
        {
            lpf.enabled = false;
        }

        src.loop = false; // WICHTIG: OneShots non-loop
    }

    // -------- Öffentliche API: OneShot mit Crossfade --------
    public void Play(SoundType type, Vector3 pos, float volumeOverride = -1f, float pitchOverride = -1f)
    {
        if (!Ready) return;
        if (!map.TryGetValue(type, out var so) || !so.HasClip) return;

        var listener = FindAnyObjectByType<AudioListener>();
        if (!listener) return;

        float d = Vector3.Distance(pos, listener.transform.position);

        // ---- Crossfade-Gewichte ----
        float nearW = 0f, farW = 0f;

        if (so.HasNear)
        {
            // Near is full inside NearMaxDistance and fades linearly to 0 over CrossfadeWidth
            // beyond it, e.g. max 20, width 10, d 25 gives 0.5.
            if (d <= so.NearMaxDistance) nearW = 1f;
            else if (so.EnableCrossfade && so.CrossfadeWidth > 0f)
                nearW = 1f - Mathf.Clamp01((d - so.NearMaxDistance) / so.CrossfadeWidth);
        }

        // Far plays only up to FarMaxDistance and ramps from 0 to 1 over the CrossfadeWidth ending
        // at FarMinDistance, e.g. min 30, width 10, d 25 gives 0.5.
        if (so.HasFar && d <= so.FarMaxDistance)
        {
            if (d >= so.FarMinDistance) farW = 1f;
            else if (so.EnableCrossfade && so.CrossfadeWidth > 0f)
                farW = Mathf.Clamp01((d - (so.FarMinDistance - so.CrossfadeWidth)) / so.CrossfadeWidth);
        }

        if (!so.HasNear && so.HasFar && (nearW > 0f || farW > 0f)) { farW = Mathf.Max(farW, nearW); nearW = 0f; }
        if (!so.HasFar && so.HasNear && (nearW > 0f || farW > 0f)) { nearW = Mathf.Max(nearW, farW); farW = 0f; }
        if (nearW <= 0f && farW <= 0f) return;

        float sum = nearW + farW;
        // Weights are scaled only when they add up above 1, e.g. 0.5 and 1 become 0.33 and 0.67;
        // sums at or below 1 stay as computed.
        if (sum > 1f) { nearW /= sum; farW /= sum; }

        // ---- Timing ----
        double now = AudioSettings.dspTime;
        double delay = 0;
        if (useSpeedOfSound) delay = d / Mathf.Max(1f, speedOfSound);

        // A negative override selects the SoundObject default; volume is clamped to 0..1, pitch is
        // not.
        float baseVol = (volumeOverride >= 0f) ? Mathf.Clamp01(volumeOverride) : so.defaultVolume;
        float basePitch = (pitchOverride >= 0f) ? pitchOverride : so.defaultPitch;

        // Near (OneShot)
        if (nearW > 0f && so.HasNear)
        {
            var nearClip = so.GetRandomNearClip(lastNear[type]);
            if (nearClip != null)
            {
                var src = GrabOneShot(now, out int idx);
                ConfigureSource(src, so, pos, nearClip, baseVol * nearW, basePitch, applyFarLPF: false);

                if (delay > 0) src.PlayScheduled(now + delay);
                else src.Play();

                // Play time is clip length over absolute pitch, floored at 0.01, e.g. a 2 s clip
                // at pitch 2 keeps the slot busy for 1 s after its start.
                double playDur = nearClip.length / Mathf.Max(0.01f, Mathf.Abs(src.pitch));
                busyUntil[idx] = (delay > 0 ? now + delay : now) + playDur;

                lastNear[type] = nearClip;
            }
            else if (farW > 0f && so.HasFar)
            {
                // With no near clip available, the far layer takes the larger of the two weights
                // so the sound is not lost.
                farW = Mathf.Max(farW, nearW);
                nearW = 0f;
            }
        }

        // Far (OneShot)
        if (farW > 0f && so.HasFar)
        {
            var farClip = so.GetRandomFarClip(lastFar[type]);
            if (farClip != null)
            {
                var src = GrabOneShot(now, out int idx);
                ConfigureSource(src, so, pos, farClip, baseVol * farW, basePitch, applyFarLPF: so.farUseLowPass, farCutoff: so.farLowPassCutoff);

                if (delay > 0) src.PlayScheduled(now + delay);
                else src.Play();

                double playDur = farClip.length / Mathf.Max(0.01f, Mathf.Abs(src.pitch));
                busyUntil[idx] = (delay > 0 ? now + delay : now) + playDur;

                lastFar[type] = farClip;
            }
        }
    }
    public void Play(SoundType type, Unity.Mathematics.float3 pos, float volumeOverride = -1f, float pitchOverride = -1f)
    => Play(type, new Vector3(pos.x, pos.y, pos.z), volumeOverride, pitchOverride);

    // -------- Loop-Handle (1-basiert) --------
    /// <summary>
    /// Startet einen LOOPendes Sound-Handle. Rückgabe: 0 = fail, ansonsten 1-basiertes Slot-Handle.
    /// </summary>
    public int PlayLoopHandle(SoundType type, Vector3 pos, float volumeOverride = -1f, float pitchOverride = -1f)
    {
        if (!Ready) return 0;
        if (!map.TryGetValue(type, out var so) || !so.HasClip) return 0;

        // bevorzugt Near nehmen, sonst Far
        var clip = so.HasNear ? so.GetRandomNearClip(null) : so.GetRandomFarClip(null);
        // The clip is near if any near clips exist, else far, with no previous clip passed; no
        // clip gives the failure handle 0.
        if (!clip) return 0;

        double now = AudioSettings.dspTime;

        // 1) freien NICHT-Loop-Slot suchen
        int slot = FindFreeNonLoopSlot(now);
        // 2) falls keiner frei → frühesten NICHT-Loop zeitlich beenden
        if (slot < 0)
            slot = FindEarliestNonLoopSlot();
        // 3) extremes Fallback → irgendein Slot
        if (slot < 0) slot = 0;

        // Slot choice mirrors GrabOneShot without moving the cursor: a free non-loop slot, else
        // the earliest-ending non-loop slot, else slot 0.
        var src = pool[slot];
        ConfigureSource(
            src, so, pos, clip,
            volume: (volumeOverride >= 0f) ? Mathf.Clamp01(volumeOverride) : so.defaultVolume,
            pitch : (pitchOverride >= 0f) ? pitchOverride : so.defaultPitch,
            applyFarLPF: false
        );

        src.loop = true;
        src.Play();

        slotIsLoop[slot] = true;   // NIEMALS vom OneShot-System benutzen
        busyUntil[slot] = double.MaxValue; // bis explizit gestoppt

        return slot + 1; // 1-basiert
    }
    public int PlayLoopHandle(SoundType type, Unity.Mathematics.float3 pos, float volumeOverride = -1f, float pitchOverride = -1f)
    => PlayLoopHandle(type, new Vector3(pos.x, pos.y, pos.z), volumeOverride, pitchOverride);

    /// <summary>
    /// A handle maps back to slot = handle - 1; non-positive or out-of-range handles are ignored,
    /// and the slot's loop flag is not checked.
    /// </summary>
    public void UpdateLoop(int handle, Vector3 pos, float volume = -1f, float pitch = -1f)
    {
        if (handle <= 0) return;
        int slot = handle - 1;
        if (slot < 0 || slot >= pool.Count) return;
        var src = pool[slot];
        if (!src) return;

        src.transform.position = pos;
        if (volume >= 0f) src.volume = Mathf.Clamp01(volume);
        if (pitch >= 0f) src.pitch = pitch;
    }
    public void UpdateLoop(int handle, Unity.Mathematics.float3 pos, float volume = -1f, float pitch = -1f)
    => UpdateLoop(handle, new Vector3(pos.x, pos.y, pos.z), volume, pitch);

    public void StopLoop(int handle, float fadeOutSeconds = 0.05f)
    {
        if (handle <= 0) return;
        int slot = handle - 1;
        if (slot < 0 || slot >= pool.Count) return;
        var src = pool[slot];
        if (!src) { ReleaseSlot(slot); return; }

        // Stops at once when this object is inactive, the fade time is not positive, or the source
        // has already stopped.
        if (!gameObject.activeInHierarchy || fadeOutSeconds <= 0f || !src.isPlaying)
        {
            src.Stop();
            ReleaseSlot(slot);
            return;
        }

        // The fade runs without being awaited; the slot stays reserved for loops until the fade
        // finishes and releases it.
        _ = FadeAndStopAsync(slot, fadeOutSeconds);
    }
    public bool TryGet(SoundType type, out SoundObject so)
    {
        so = null;
        if (!Ready) return false;
        return map.TryGetValue(type, out so);
    }
    /// <summary>
    /// On failure the outputs are radius 0, one voice and no boost; maxVoices is never below 1.
    /// </summary>
    public bool TryGetClusterSettings(SoundType type, out float radius, out int maxVoices, out float boost)
    {
        radius = 0f; maxVoices = 1; boost = 0f;
        if (!Ready) return false;
        if (!map.TryGetValue(type, out var so) || !so) return false;
        radius = so.clusterRadius;
        maxVoices = Mathf.Max(1, so.maxVoicesPerFrame);
        boost = so.crowdingBoost;
        return true;
    }
    public AudioMixerGroup SFXGroup => sfxGroup;

    // -------- interne Helfer --------
    private async Task FadeAndStopAsync(int slot, float time)
    {
        var s = pool[slot];
        if (!s) { ReleaseSlot(slot); return; }

        // Fades linearly from the starting volume using Time.deltaTime, e.g. start 0.8 and time
        // 0.05 s gives 0.4 after 0.025 s; the fade ends early if the source stops.
        float start = s.volume, elapsed = 0f;
        while (elapsed < time && s.isPlaying)
        {
            await Task.Yield();
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / time);
            s.volume = Mathf.Lerp(start, 0f, t);
        }
        s.Stop();
        ReleaseSlot(slot);
    }

    private void ReleaseSlot(int slot)
    {
        // End time 0 makes the slot free to any search at once; resetting clip, loop and filter
        // leaves no loop state for the next one-shot.
        busyUntil[slot] = 0;
        slotIsLoop[slot] = false; // Slot ist wieder frei für OneShot-Nutzung
        var s = pool[slot];
        if (!s) return;
        s.loop = false;
        s.clip = null;
        var lpf = s.GetComponent<AudioLowPassFilter>();
        if (lpf) lpf.enabled = false;
    }
}

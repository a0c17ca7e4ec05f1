/*
 * Fades a looping siren in while the EnemyDirector reports active enemies and out when the count
 * drops to zero, each switch after a random delay. FixedUpdate only flips isActive and starts a
 * delayed task. That task rechecks isActive after waiting, so a reversal within the delay cancels
 * it. Both tasks share one fade through fadeTarget and isFading.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;

[RequireComponent(typeof(AudioSource))]
public class AlarmSirene : MonoBehaviour
{
    [Header("🔗 Integration")]
    [SerializeField] private EnemyDirector director;
    [SerializeField] private bool debug = false;

    [Header("⚙ Verhalten")]
    [SerializeField] private float minDelay = 0.3f;
    [SerializeField] private float maxDelay = 1f;
    [SerializeField] private float fadeSpeed = 2f;
    [SerializeField] private float maxVolume = 1f;

    private AudioSource source;
    private bool isActive = false;
    private bool isFading = false;
    private float fadeTarget;

    /// <summary>
    /// Starts silent and stopped so the first fade-in begins at volume 0. Without a director the
    /// component disables itself, so FixedUpdate never reads a null director.
    /// </summary>
    void Awake()
    {
        source = GetComponent<AudioSource>();
        source.loop = true;
        source.volume = 0f;
        source.Stop();

        if (!director)
        {
            director = FindFirstObjectByType<EnemyDirector>();
        }

        if (!director)
        {
            Debug.LogError("[AlarmSirene] Kein EnemyDirector gefunden – Script deaktiviert.");
            enabled = false;
        }
    }

    async void FixedUpdate()
    {
        await Task.Yield();
        int enemyCount = director.GetActiveEnemyCount();

        if (enemyCount > 0 && !isActive)
        {
            isActive = true;
            // Delay in seconds between minDelay and maxDelay; for example 0.75 becomes 750 ms in
            // ActivateAfterDelay.
            float delay = UnityEngine.Random.Range(minDelay, maxDelay);
            if (debug) Debug.Log($"[AlarmSirene] Aktivierung in {delay:F2}s (Enemies: {enemyCount})");
            _ = ActivateAfterDelay(delay);
        }
        else if (enemyCount == 0 && isActive)
        {
            isActive = false;
            float delay = UnityEngine.Random.Range(minDelay, maxDelay);
            if (debug) Debug.Log($"[AlarmSirene] Deaktivierung in {delay:F2}s");
            _ = DeactivateAfterDelay(delay);
        }
    }

    async Task ActivateAfterDelay(float delay)
    {
        await Task.Delay(Mathf.RoundToInt(delay * 1000));

        // isActive was cleared during the wait, so this activation is dropped.
        if (!isActive) return;

        if (!source.isPlaying)
            source.Play();

        await FadeTo(maxVolume);
    }

    async Task DeactivateAfterDelay(float delay)
    {
        await Task.Delay(Mathf.RoundToInt(delay * 1000));

        if (isActive) return;

        await FadeTo(0f);
        // Skipped if enemies returned during the fade-out, leaving playback running for the
        // fade-in.
        if (!isActive) source.Stop();
    }

    async Task FadeTo(float target)
    {
        fadeTarget = target; // ein laufender Fade folgt dem neuesten Ziel
        // A second caller only changes the target and waits until the running loop ends, so two
        // loops never write the volume at once.
        if (isFading)
        {
            while (isFading) await Task.Yield();
            return;
        }
        isFading = true;

        while (!Mathf.Approximately(source.volume, fadeTarget))
        {
            // With fadeSpeed 2, a full fade from 0 to 1 takes about half a second.
            source.volume = Mathf.MoveTowards(source.volume, fadeTarget, fadeSpeed * Time.deltaTime);
            await Task.Yield();
        }

        source.volume = fadeTarget;
        isFading = false;
    }
}

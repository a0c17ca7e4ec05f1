using System;
using UnityEngine;

/// <summary>
/// Spielzeit: Tageszeit in Stunden (0-24) und Tageszähler.
/// Die Zeit läuft nur, solange das Objekt aktiv ist (UIMainMenu aktiviert es beim Spielstart).
/// </summary>
public class TimeManager : MonoBehaviour
{
    public static TimeManager instance;

    [Header("Zeit")]
    [Tooltip("Aktuelle Tageszeit in Stunden (0-24).")]
    [Range(0f, 24f)] public float timeOfDay = 6f;

    [Tooltip("Aktueller Tag.")]
    public int currentDay = 1;

    [Tooltip("Echte Sekunden für einen ganzen Spieltag (24 Stunden).")]
    [SerializeField] private float realSecondsPerDay = 1200f;

    /// <summary>Wird bei jedem Tageswechsel (Mitternacht) ausgelöst.</summary>
    public event Action OnNewDay;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("TimeManager darf nur einmal existieren.");
            Destroy(this);
            return;
        }
        instance = this;
    }

    private void Update()
    {
        if (realSecondsPerDay <= 0f) return;

        // Skalierte Zeit: Pause (timeScale 0) hält auch die Spielzeit an
        timeOfDay += Time.deltaTime * 24f / realSecondsPerDay;

        // Über Mitternacht: neuer Tag
        while (timeOfDay >= 24f)
        {
            timeOfDay -= 24f;
            currentDay++;
            OnNewDay?.Invoke();
        }
    }

    /// <summary>Tageszeit als Digitaluhr, z.B. "06:30".</summary>
    public string GetDigitalClockTime()
    {
        int minutes = Mathf.FloorToInt(timeOfDay * 60f + 0.001f) % (24 * 60); // Epsilon gegen 05:59 bei 5.99999
        return $"{minutes / 60:00}:{minutes % 60:00}";
    }
}

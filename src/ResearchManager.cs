/*
 * Keeps a single research slot timed against TimeManager's in-game day counter. StartResearch
 * validates the request and fixes a duration scaled by worker count. CompleteIfReady must be
 * polled to raise the level once enough days have passed, and GetProgressPercent reports the
 * fraction done in the meantime. Save and Load persist every research level plus the running slot
 * in one binary layout, so both methods must keep their field order in step. Load also completes a
 * research whose time ran out while the game was closed.
 */
using UnityEngine;
using System;

/// <summary>
/// Verwaltet Forschungen: Start, Abschluss, Fortschritt und Speicherung.
/// </summary>
public class ResearchManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a later instance removes only its own component, not its GameObject.
    /// </summary>
    public static ResearchManager instance;

    [Header("Verfügbare Forschungen")]
    [SerializeField] public ResearchObj[] availableResearch;

    [Header("Speicherort")]
    [SerializeField] private FileManager researchFile;

    [Header("Arbeitskraft")]
    [Tooltip("Aktuell zugewiesene Anzahl an Arbeitern zur Forschung")]
    [SerializeField] private int assignedLabours = 0;

    private ResearchObj current;
    /// <summary>
    /// In-game day recorded from TimeManager at start; progress is counted from here.
    /// </summary>
    private int dayStarted;
    /// <summary>
    /// Days needed with the assigned workers, computed in StartResearch or Load.
    /// </summary>
    private int effectiveDuration;

    public ResearchObj Current => current;
    public bool IsResearching => current != null;
    public int AssignedLabours => assignedLabours;

    private void Awake()
    {
        if (instance == null) instance = this;
        else
        {
            Debug.LogError("Nur ein ResearchManager erlaubt.");
            Destroy(this);
        }
    }

    /// <summary>
    /// Startet eine neue Forschung mit angegebener Arbeitskraft.
    /// </summary>
    public bool StartResearch(ResearchObj research, int labours)
    {
        if (current != null)
        {
            Debug.LogWarning("Forschung läuft bereits.");
            return false;
        }

        if (!research.RequirementsMet())
        {
            Debug.LogWarning("Voraussetzungen nicht erfüllt: " + research.name);
            return false;
        }

        if (research.IsMaxed())
        {
            Debug.LogWarning("Forschung bereits abgeschlossen: " + research.name);
            return false;
        }

        if (labours <= 0)
        {
            Debug.LogWarning("Mindestens 1 Arbeiter erforderlich.");
            return false;
        }

        current = research;
        assignedLabours = labours;
        dayStarted = TimeManager.instance.currentDay;

        // The base workload (days times base labours) is spread over the assigned workers and
        // rounded up. Example: 10 days for 4 labours with 3 assigned gives ceil(40 / 3) = 14 days.
        effectiveDuration = Mathf.CeilToInt((research.days * research.labours) / (float)labours);

        Debug.Log($"Forschung gestartet: {research.name} (Level {research.level + 1}/{research.levelMax}, Dauer: {effectiveDuration} Tage)");
        return true;
    }

    /// <summary>
    /// Bricht aktuelle Forschung ab.
    /// </summary>
    public void CancelResearch()
    {
        if (current == null)
            return;

        Debug.Log("Forschung abgebrochen: " + current.name);
        current = null;
        assignedLabours = 0;
    }

    /// <summary>
    /// Prüft, ob Forschung abgeschlossen ist.
    /// </summary>
    public bool CompleteIfReady()
    {
        if (current == null)
            return false;

        int daysPassed = TimeManager.instance.currentDay - dayStarted;
        // Completes on the first poll where elapsed days reach the duration. The level rises by
        // exactly one, however many extra days have passed.
        if (daysPassed >= effectiveDuration)
        {
            current.level++;

            Debug.Log($"Forschung abgeschlossen: {current.name} Level {current.level}/{current.levelMax}");
            
            current = null;
            assignedLabours = 0;

            return true;
        }

        return  false;
    }

    /// <summary>
    /// Gibt den aktuellen Forschungsfortschritt in % zurück.
    /// </summary>
    public float GetProgressPercent()
    {
        if (current == null)
            return 0f;

        int daysPassed = TimeManager.instance.currentDay - dayStarted;
        // Example: 7 of 14 days gives 50. Clamping holds the value at 100 once the duration is
        // exceeded.
        return Mathf.Clamp01((float)daysPassed / effectiveDuration) * 100f;
    }

    /// <summary>
    /// Speichert Forschung + Level.
    /// </summary>
    public async void Save()
    {
        await researchFile.SaveAsync(writer =>
        {
            // Layout: research count, one level per entry in array order, then the index of the
            // running research or -1, its start day or -1, and the assigned labours.
            writer.Write((ushort)availableResearch.Length);
            foreach (var r in availableResearch)
                writer.Write(r.level);


            writer.Write(current ? Array.IndexOf(availableResearch, current) : -1);
            writer.Write(current ? dayStarted : -1);
            writer.Write(assignedLabours);
        });

        Debug.Log("Forschung + Level mit Versionskontrolle gespeichert.");
    }

    /// <summary>
    /// Lädt Forschung + Level.
    /// </summary>
    public async void Load()
    {
        if (!researchFile.Exists)
        {
            Debug.Log("Kein Forschungsspeicher gefunden.");
            return;
        }


        await researchFile.LoadAsync(reader =>
        {
            ushort count = reader.ReadUInt16();
            // Levels are matched by position, so reordering availableResearch hands saved levels
            // to other entries. Saved entries beyond the current array length are read and
            // discarded to keep the stream aligned.
            int safeCount = Mathf.Min(count, availableResearch.Length);

            for (int i = 0; i < safeCount; i++)
                availableResearch[i].level = reader.ReadInt32();
            for (int i = safeCount; i < count; i++)
                reader.ReadInt32(); // Forschungen, die es nicht mehr gibt

            int researchIndex = reader.ReadInt32();
            int savedDay = reader.ReadInt32();

            if (researchIndex >= 0 && researchIndex < availableResearch.Length)
            {
                current = availableResearch[researchIndex];
                dayStarted = savedDay;
                assignedLabours = reader.ReadInt32();
                // The duration is recomputed from the current asset values rather than read from
                // the save, so a changed days or labours setting changes the length of a loaded
                // research.
                effectiveDuration = Mathf.CeilToInt((current.days * current.labours) / (float)assignedLabours);

                int daysPassed = TimeManager.instance.currentDay - dayStarted;
                if (daysPassed >= effectiveDuration)
                {
                    current.level++;
                    Debug.Log("Offline-Forschung abgeschlossen: " + current.name + " +1 Level");
                    current = null;
                    assignedLabours = 0;
                }
            }
            else
            {
                // An index of -1 or one out of range leaves no research running.
                current = null;
            }
        });

        Debug.Log("Forschung geladen.");
    }

    /// <summary>
    /// Gibt aktuelle Forschungsinfos aus.
    /// </summary>
    public string Summarize()
    {
        string s = "== Forschungsstatus ==\n";
        foreach (var r in availableResearch)
            s += $"- {r.name}: Level {r.level}/{r.levelMax}\n";

        if (current)
            s += $"Aktiv: {current.name} ({GetProgressPercent():F1}%, {assignedLabours}/{current.labours} Arbeiter)\n";
        else
            s += "Keine aktive Forschung.\n";

        return s;
    }
}

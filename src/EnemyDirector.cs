using System.Collections.Generic;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Schedules waves by in-game hour and turns a threat-scaled point budget into SpawnRequest or
/// SpawnStreamRequest entities. Unspent points can carry over to the next wave.
/// </summary>
public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    
    #region SerializeField
    
    [Header("Wave Scheduling")]
    [SerializeField, Tooltip("Erste Welle (Stunde 0..24)")]
    private float firstWaveHour = 1f;
    
    [SerializeField, Tooltip("Ab diesem Tag (inkl.) dürfen überhaupt Wellen starten (0 = ab Tag 0)")]
    private int firstWaveDay = 0;

    [SerializeField, Tooltip("Stunden zwischen Wellen")]
    private float waveIntervalHours = 3f;

    [SerializeField, Tooltip("Max Wellen pro Tag (0=unbegrenzt)")]
    private int maxWavesPerDay = 0;

    [Header("Threat/Budget")]
    [SerializeField] private int startThreat = 0;
    [SerializeField] private int threatPerDay = 1;
    
    [SerializeField, Tooltip("Basisbudget je Welle (Punkte)")]
    private int baseBudget = 6;
    
    [SerializeField, Tooltip("Budget-PUNKTE pro Threat-Punkt (z.B. 1.25 = +1.25 Punkte je 1 Threat)")]
    private float budgetPerThreat = 1.25f;
    
    [Header("Budget Rollover")]
    [SerializeField] private bool useBudgetShares = true;
    
    [SerializeField, Tooltip("Nicht ausgegebenes Budget wird zur nächsten Welle addiert (und damit in den nächsten Tag mitgenommen).")]
    private bool rolloverEnabled = true;

    [SerializeField, Tooltip("Optionales Cap, damit es nicht unendlich anwächst (0 = unbegrenzt).")]
    private int rolloverCap = 0;

    [Header("Streaming")]
    [SerializeField, Tooltip("Ab dieser Gruppengröße als Stream (stückbasiert)")]
    private int streamThreshold = 5;
    
    [SerializeField, Tooltip("Standard-Rate (Einheiten/Sek)")]
    private float defaultStreamRate = 2f;

    [Header("Sättigung")]
    [SerializeField, Tooltip("Max Spawns pro Frame (0=unbegrenzt)")]
    private int saturationPerFrame = 150;
    
    [Header("Refs")]
    [SerializeField] private TimeManager timeManager;

    #endregion
    //-------------------------------------------------
    // --- Private members ---
    //-------------------------------------------------

    #region Private members
    
    private Entity catalogEntity = Entity.Null;
    
    /// <summary>
    /// Unspent points from the last wave. Only read when rolloverEnabled, and bounded by
    /// rolloverCap when the cap is above 0.
    /// </summary>
    private int rolloverBudget;

    // Zeitsteuerung
    private float nextWaveTime;
    private int wavesSpawnedToday;

    // ECS Zugriff
    private EntityManager em;
    private EntityQuery enemySpawnPointsQuery;
    private EntityQuery activeEnemiesQ;
    private EntityQuery streamReqQ;
    private EntityQuery burstReqQ;

    // Hilfsstruct, um Lambdas zu umgehen (Unity Compiler ist hier zickig).
    struct WaveContext
    {
        public Unity.Mathematics.Random rng;
        public List<SpawnPoint> lanes; // vorab sortiert/gefiltert
        public int laneCursor;
        public EnemyDirector director; // Verweis auf "this"
    }
    
    #endregion
    
    #region Unity Methods
    
    private void Awake()
    {
        instance = this;
        
        if (!timeManager) timeManager = TimeManager.instance;
        // The default world must exist at Awake, because all queries below are built on its
        // EntityManager.
        em = World.DefaultGameObjectInjectionWorld.EntityManager;

        // Singletons sicherstellen
        EnsureSingleton(new ThreatLevel { value = startThreat });
        // With saturationPerFrame 0, no SpawnSaturation singleton is created or updated here.
        if (saturationPerFrame > 0)
            EnsureSingleton(new SpawnSaturation { perFrame = saturationPerFrame });

        // Queries
        enemySpawnPointsQuery = em.CreateEntityQuery(ComponentType.ReadOnly<SpawnPoint>(), ComponentType.ReadOnly<EnemySpawnTag>());
        activeEnemiesQ = em.CreateEntityQuery(ComponentType.ReadOnly<Enemy>());
        streamReqQ     = em.CreateEntityQuery(ComponentType.ReadOnly<SpawnStreamRequest>());
        burstReqQ      = em.CreateEntityQuery(ComponentType.ReadOnly<SpawnRequest>());

        // Initiale Wellenzeit
        nextWaveTime = firstWaveHour;
        wavesSpawnedToday = 0;

        // TimeManager-Event abonnieren
        if (timeManager != null)
            timeManager.OnNewDay += OnNewDay;
    }

    private void OnDestroy()
    {
        if (timeManager != null)
            timeManager.OnNewDay -= OnNewDay;
    }

    private void Update()
    {
        // Polled every frame until found. ResetDirector clears it to force a new lookup.
        if (catalogEntity == Entity.Null) TryResolveCatalog();
        
        if (!timeManager) return;
        // Before firstWaveDay nothing is checked and nextWaveTime does not advance.
        if (timeManager.currentDay  < firstWaveDay) return;

        //--- Wave-Synchronisation an TimeManager ---
        if (timeManager.timeOfDay >= nextWaveTime)
        {
            // Prüfe, ob noch Wellen heute erlaubt sind
            if (maxWavesPerDay == 0 || wavesSpawnedToday < maxWavesPerDay)
            {
                // The wave counts toward today's limit even when TryTriggerWave returns early (no
                // catalog, no spawn points, zero budget).
                TryTriggerWave();
                wavesSpawnedToday++;
            }

            // nächste Welle planen
            nextWaveTime += waveIntervalHours;
        }
    }

    #endregion
    
    //-------------------------------------------------
    // --- Public members ---
    //-------------------------------------------------
    
    #region Public Members
    
    /// <summary>
    /// Beim Tageswechsel ThreatLevel erhöhen + Welle reset.
    /// </summary>
    private void OnNewDay()
    {
        var tEntity = GetSingletonEntity<ThreatLevel>();
        var t = em.GetComponentData<ThreatLevel>(tEntity);
        // Threat only grows through day changes. With the defaults 0 and 1 per day, the level is 3
        // after three day changes.
        t.value += threatPerDay;
        em.SetComponentData(tEntity, t);

        wavesSpawnedToday = 0;
        // The schedule restarts at firstWaveHour. rolloverBudget is kept, so unspent points carry
        // into the new day.
        nextWaveTime = firstWaveHour;
    }
    
    private void TryResolveCatalog()
    {
        using (var q = em.CreateEntityQuery(ComponentType.ReadOnly<EnemyCatalogTag>()))
        {
            var arr = q.ToEntityArray(Allocator.Temp);
            if (arr.Length == 0) return; // Catalog-System hat noch nicht gebaut/gebacken

            // When several catalog entities exist, only the first in query order is used.
            var e = arr[0];
            if (!em.HasBuffer<EnemyTypeEntry>(e)) return; // Blueprints noch nicht ins Buffer geschrieben
            catalogEntity = e;
        }
    }
    
    /// <summary>Building/Spielraum/Threat neu triggern.</summary>
    private void TryTriggerWave()
    {
        var ctx = new WaveContext();
        ctx.director = this;

        // Checked on every wave because the resolved entity may have been destroyed since.
        if (catalogEntity == Entity.Null || !em.Exists(catalogEntity)) return;
        if (!em.HasBuffer<EnemyTypeEntry>(catalogEntity)) return;

        // Wie viele Spawnpunkte haben wir?
        var spCount = enemySpawnPointsQuery.CalculateEntityCount();
        if (spCount == 0) return;
        
        // Glossar: 
        
        // list → Temporäre Kopie der Catalog-Buffer-Daten (EnemyTypeEntry), pro Welle gebaut.
        // remaining → Welche Menge der Budgetpunkte wurden noch nicht ausgegeben.
        // totalWeight → Summe aller Gewichtungen für die weighted Zufallsverteilung (Bsp: A:1, B:1, C:2 → total = 4).
        // slice → Der Anteil vom Budget, den der aktuell ausgewählte Gegnertyp verbrauchen darf (weight/total * remaining).
        
        // Catalog in temp list
        var buf = em.GetBuffer<EnemyTypeEntry>(catalogEntity);
        if (buf.Length == 0) return;
        var list = new List<EnemyTypeEntry>(buf.Length);
        // Copied out because CreateEntity below is a structural change, which invalidates the
        // DynamicBuffer.
        for (int i = 0; i < buf.Length; i++) list.Add(buf[i]);

        var spPts = enemySpawnPointsQuery.ToComponentDataArray<SpawnPoint>(Allocator.Temp);
        if (spPts.Length == 0) { spPts.Dispose(); return; }

        // Level aus ThreatLevel
        int level = em.GetComponentData<ThreatLevel>(GetSingletonEntity<ThreatLevel>()).value;

        // Budget für DIES Welle
        int thisWaveBudget = Mathf.Max(0, Mathf.RoundToInt(baseBudget + budgetPerThreat * level));

        // Rollover vom letzten Mal hinzufügen (Shares UND naiver Modus)
        int wavePool = rolloverEnabled ? rolloverBudget : 0;
        rolloverBudget = 0; // immer leeren; wir schreiben am Ende wieder rein falls nach der Welle budget übrig ist
        int waveBudget = thisWaveBudget + wavePool;

        if (waveBudget <= 0)
        {
            // nichts zu ausgeben -> nichts tun (behalte ggf. leeren rollover)
            spPts.Dispose();
            return;
        }

        // --- Kandidaten für diese Welle nach MinThreat filtern
        List<EnemyTypeEntry> ok = new List<EnemyTypeEntry>(list.Count);
        for (int i = 0; i < list.Count; i++)
            if (level >= list[i].ThreatMin) ok.Add(list[i]);

        if (ok.Count == 0)
        {
            // alle sind geblockt: ganzes Welle-Budget kann später ausgegeben werden
            if (rolloverEnabled)
            {
                // The whole budget is kept, up to the cap, so a later wave can spend it once a
                // type unlocks.
                rolloverBudget = waveBudget;
                if (rolloverCap > 0) rolloverBudget = Mathf.Min(rolloverBudget, rolloverCap);
            }
            spPts.Dispose();
            return;
        }

        // Lane-Reihenfolge aus SpawnPoints ableiten
        ctx.lanes = BuildLaneOrder(spPts); // Dist so, dass pro LaneId ein Punkt vorhanden ist
        // Seeded from the clock, so group sizes and picks differ between runs.
        ctx.rng = new Unity.Mathematics.Random((uint)System.DateTime.UtcNow.Ticks);
        ctx.laneCursor = 0;

        // =======================
        // Variante A: ANTEIL-VERTEILUNG (spielbarer Standard)
        // =======================
        if (useBudgetShares)
        {
            // Gesamtshare-Summe für Gewichtung
            int totalWeight = 0;
            // Weights below 1 count as 1, matching the clamp used when slicing.
            for (int k = 0; k < ok.Count; k++) totalWeight += Mathf.Max(1, ok[k].Weight);
            if (totalWeight <= 0)
            {
                // alles kaputt: ganzes Welle-Budget kann später ausgegeben werden
                if (rolloverEnabled)
                {
                    rolloverBudget = waveBudget;
                    if (rolloverCap > 0) rolloverBudget = Mathf.Min(rolloverBudget, rolloverCap);
                }
                spPts.Dispose();
                return;
            }

            // optional: etwas "mischen", damit man nicht immer denselben ersten Typen bekommt
            // (sortieren nach Weight/Cost, damit teure Bosse nicht als erstes alles fressen)
            ok.Sort((a, b) =>
            {
                float ratioA = Mathf.Max(1, a.Weight) / (float)Mathf.Max(1, a.Cost);
                float ratioB = Mathf.Max(1, b.Weight) / (float)Mathf.Max(1, b.Cost);
                return ratioB.CompareTo(ratioA);
            });

            int remainingWave = waveBudget;

            for (int i = 0; i < ok.Count && remainingWave > 0; i++)
            {
                var choice = ok[i];
                int w = Mathf.Max(1, choice.Weight);

                // Zielanteil über die Welle (floor => letzter Typ kümmert sich um den Rest)
                int slice = Mathf.FloorToInt(waveBudget * (float)w / totalWeight);
                // A type whose share floors to 0 spawns nothing in this wave.
                if (slice <= 0) continue;

                // effektives Slice kann niemals über das Restbudget gehen
                slice = Mathf.Min(slice, remainingWave);

                // Can be less than slice when cost does not divide it. The difference stays in
                // remainingWave.
                int usedInSlice = SpawnInBudget(choice, slice, ref ctx);
                remainingWave -= usedInSlice;
            }

            // was bis zum Ende der Welle übrig bleibt wird in den nächsten Tag verschoben
            if (rolloverEnabled)
            {
                // Floor losses and slice remainders both end up here.
                rolloverBudget = Mathf.Max(0, remainingWave);
                if (rolloverCap > 0) rolloverBudget = Mathf.Min(rolloverBudget, rolloverCap);
            }

            spPts.Dispose();
            return;
        }

        // =======================
        // Variante B: NAIV-WEIGHTING (alter Modus) plus inklusive des Rolloverbudgets im Poolverbrauch
        // =======================
        int totalWeightNaive = 0;
        for (int i = 0; i < ok.Count; i++) totalWeightNaive += Mathf.Max(1, ok[i].Weight);

        int remaining = waveBudget;

        while (remaining > 0 && ok.Count > 0)
        {
            // weighted pick
            int pick = ctx.rng.NextInt(1, totalWeightNaive + 1);
            EnemyTypeEntry choice = default;
            int run = 0;
            int indexInList = -1;

            for (int i = 0; i < ok.Count; i++)
            {
                run += Mathf.Max(1, ok[i].Weight);
                if (pick <= run)
                {
                    choice = ok[i];
                    indexInList = i;
                    break;
                }
            }

            int cost = Mathf.Max(1, choice.Cost);

            // wieviele Einheiten kann dieses Budget zulassen?
            int affordable = remaining / cost;

            // Gruppengröße sample und clamp auf bezahlbare Einheiten
            int count = affordable > 0 ? Mathf.Min(ctx.rng.NextInt(choice.GroupMin, choice.GroupMax + 1), affordable) : 0;
            if (count <= 0)
            {
                // Typ ist zu teuer für den Rest oder hat Gruppengröße 0 -> aus dieser WAVE entfernen
                // und erneut picken, sonst sinkt remaining nie
                totalWeightNaive -= Mathf.Max(1, ok[indexInList].Weight);
                ok.RemoveAt(indexInList);
                continue;
            }

            // Lane wählen für diese Spawn-Gruppe
            var pt = ctx.lanes[ctx.laneCursor % ctx.lanes.Count];
            ctx.laneCursor++;

            // Groups of streamThreshold or more are spawned over time at defaultStreamRate. A rate
            // of 0 forces a burst request.
            bool stream = (count >= streamThreshold && defaultStreamRate > 0f);
            if (stream)
            {
                var e = em.CreateEntity(typeof(SpawnStreamRequest));
                em.SetComponentData(e, new SpawnStreamRequest
                {
                    Prefab = choice.Prefab,
                    Remaining = count,
                    Center = pt.Position,
                    Radius = pt.Radius,
                    Rate = defaultStreamRate,
                    Cooldown = 0f,
                    HoverOffsetY = pt.HoverOffsetY,
                    FlyingOffsetY = pt.FlyingOffsetY
                });
            }
            else
            {
                var e = em.CreateEntity(typeof(SpawnRequest));
                em.SetComponentData(e, new SpawnRequest
                {
                    Prefab = choice.Prefab,
                    Count = count,
                    Center = pt.Position,
                    Radius = pt.Radius,
                    HoverOffsetY = pt.HoverOffsetY,
                    FlyingOffsetY = pt.FlyingOffsetY
                });
            }

            // Never goes below 0, because count is at most remaining / cost.
            remaining -= count * cost;

            // wenn wir unter den teuersten möglichen Typ fallen,
            // entfernen wir dynamisch denjenigen, der zu teuer ist,
            // damit es nicht bricht, wenn der Rest kaputt wird,
            // während er einen Typ holen will
            if (remaining < cost && indexInList >= 0 && indexInList < ok.Count)
            {
                totalWeightNaive -= Mathf.Max(1, ok[indexInList].Weight);
                ok.RemoveAt(indexInList);
            }
        }

        if (rolloverEnabled)
        {
            rolloverBudget = Mathf.Max(0, remaining);
            if (rolloverCap > 0) rolloverBudget = Mathf.Min(rolloverBudget, rolloverCap);
        }

        // spPts is disposed on every return path after it has been allocated.
        spPts.Dispose();
    }

    /// <summary>
    /// Baut eine Lane-Reihenfolge für diese Welle.
    /// Garantiert genau einen Punkt pro LaneId, beliebige Reihenfolge zwischen Lanes.
    /// </summary>
    List<SpawnPoint> BuildLaneOrder(NativeArray<SpawnPoint> pts)
    {
        // Grouped by LaneId. Dictionary enumeration order is unspecified, so lane order between
        // lanes is too.
        var byLane = new Dictionary<ushort, List<SpawnPoint>>();
        for (int k = 0; k < pts.Length; k++)
        {
            var s = pts[k];
            if (!byLane.TryGetValue(s.LaneId, out var l))
            {
                l = new List<SpawnPoint>();
                byLane[s.LaneId] = l;
            }
            l.Add(s);
        }

        var result = new List<SpawnPoint>();
        foreach (var kv in byLane)
        {
            // erster SpawnPoint pro LaneId
            if (kv.Value.Count > 0) result.Add(kv.Value[0]);
        }

        if (result.Count == 0) result.Add(pts[0]); // fallback
        
        return result;
    }

    /// <summary>
    /// Verbraucht ein CostBudget für einen einzelnen Typ (mit Lanes + Stream-Schwelle).
    /// Gibt die tatsächlich benutzten Budgetpunkte zurück.
    /// </summary>
    private int SpawnInBudget(EnemyTypeEntry choice, int slice, ref WaveContext ctx)
    {
        // Cost below 1 counts as 1, so every batch uses at least one point and the loop ends.
        int cost = Mathf.Max(1, choice.Cost);
        int used = 0;

        // used never exceeds slice. Example: slice 5, cost 2, groups 1..3: a batch of 2 uses 4,
        // then remain 1 is below cost and the loop stops.
        while (used < slice)
        {
            int remain = slice - used;
            int affordableCount = remain / cost;          // wie viele Einheiten passen noch in diesen Slice?
            if (affordableCount <= 0) break;

            // Stückzahl für diesen Batch
            int count = ctx.rng.NextInt(choice.GroupMin, choice.GroupMax + 1);
            count = Mathf.Min(count, affordableCount);
            if (count <= 0) break;

            // Lane wählen
            var pt = ctx.lanes[ctx.laneCursor % ctx.lanes.Count]; ctx.laneCursor++;

            // Same burst/stream rule as the naive mode.
            bool stream = (count >= streamThreshold && defaultStreamRate > 0f);
            if (stream)
            {
                var e = em.CreateEntity(typeof(SpawnStreamRequest));
                em.SetComponentData(e, new SpawnStreamRequest
                {
                    Prefab = choice.Prefab,
                    Remaining = count,
                    Center = pt.Position,
                    Radius = pt.Radius,
                    Rate = defaultStreamRate,
                    Cooldown = 0f,
                    HoverOffsetY = pt.HoverOffsetY,
                    FlyingOffsetY = pt.FlyingOffsetY
                });
            }
            else
            {
                var e = em.CreateEntity(typeof(SpawnRequest));
                em.SetComponentData(e, new SpawnRequest
                {
                    Prefab = choice.Prefab,
                    Count = count,
                    Center = pt.Position,
                    Radius = pt.Radius,
                    HoverOffsetY = pt.HoverOffsetY,
                    FlyingOffsetY = pt.FlyingOffsetY
                });
            }

            used += count * cost;
        }

        return used;
    }
    /// <summary>
    /// Minimaler SingleTon-Helfer ohne EntityQueryHelper-Extensions.
    /// </summary>
    private void EnsureSingleton<T>(T data) where T : unmanaged, IComponentData
    {
        var q = em.CreateEntityQuery(ComponentType.ReadOnly<T>());

        // Creates the entity only when none exists. An existing one is always overwritten with
        // data.
        if (q.CalculateEntityCount() == 0)
            em.CreateEntity(typeof(T));

        var entity = GetSingletonEntity<T>();
        em.SetComponentData(entity, data);

        q.Dispose();
    }
    /// <summary>Holt die Entity mit dem Singleton vom Typ T.</summary>
    private Entity GetSingletonEntity<T>() where T : unmanaged, IComponentData
    {
        using (var q = em.CreateEntityQuery(ComponentType.ReadOnly<T>()))
        {
            var arr = q.ToEntityArray(Allocator.Temp);
            // Entity.Null when no entity has T. With several, the first in query order is
            // returned.
            var e = arr.Length > 0 ? arr[0] : Entity.Null;
            arr.Dispose();
            
            return e;
        }
    }

    #region API (Call AFTERS)

    /// <summary> Veränderung von baseBudget zur Config </summary>
    public void AddToBaseBudget(int delta) => baseBudget = Mathf.Max(0, baseBudget + delta);
    /// <summary> Setzt baseBudget NACH dem Aufschlag </summary>
    public void SetBaseBudget(int value)   => baseBudget = Mathf.Max(0, value);
    /// <summary> Welle bei Stunde x innerhalb von den 24h. Am besten nutzen um SFX zu nutzen </summary>
    public float NextWaveHour => nextWaveTime;
    /// <summary> Gibt an wie viele Wellen heute stattgefunden haben </summary>
    public int WavesToday => wavesSpawnedToday;
    /// <summary>
    /// Returns true if there are more waves left today given the current config.
    /// Optional outs: remaining count and the hour of the next upcoming wave.
    /// </summary>
    public bool HasMoreWavesToday(out int remainingWaves, out float nextWaveHour)
    {
        remainingWaves = 0;
        nextWaveHour = -1f;

        if (timeManager == null)
            return false;

        // Noch nicht frei oder kein Intervall → keine weiteren Wellen
        if ((timeManager != null && timeManager.currentDay < firstWaveDay) || waveIntervalHours <= 0f)
            return false;

        float now = timeManager != null ? timeManager.timeOfDay : 0f;

        // Nächste Geplante Welle ggf. aus firstWaveHour / waveInterval ableiten
        float nextHour = nextWaveTime;
        while (nextHour <= now) nextHour += waveIntervalHours; // defensive catch-up

        // Brauchen wir die nachfolgenden Wellen hinter dem NextWaveHour?
        int scheduled = 0;
        float probe = nextHour;
        int requalified = wavesSpawnedToday;

        // Counts the slots before hour 24 that still fit under maxWavesPerDay. Example: now 5,
        // next 7, interval 3, no limit gives 7, 10, 13, 16, 19, 22 = 6 waves.
        while (probe < 24f && (maxWavesPerDay == 0 || requalified + scheduled < maxWavesPerDay))
        {
            if (scheduled == 0) nextWaveHour = probe; // first upcoming
            scheduled++;
            probe += waveIntervalHours;
        }

        remainingWaves = scheduled;

        return scheduled > 0;
    }
    //------------------------------
    //--- object counting - setup ---
    //------------------------------
    // Reale Gegner lebendig auf der Map?
    public int GetActiveEnemyCount() => activeEnemiesQ.CalculateEntityCount();
    // Vorhandene Spawnanfragen, noch nicht gemacht → Summe Remaining (Streams) + Count (Bursts).
    public int GetPendingSpawnCount()
    {
        int pending = 0;

        // The count check avoids allocating an array when no requests exist.
        if (streamReqQ.CalculateEntityCount() > 0)
        {
            var streams = streamReqQ.ToComponentDataArray<SpawnStreamRequest>(Allocator.Temp);
            for (int i = 0; i < streams.Length; i++)
                pending += math.max(0, streams[i].Remaining); // Sicherungsnetz
            streams.Dispose();
        }

        if (burstReqQ.CalculateEntityCount() > 0)
        {
            var bursts = burstReqQ.ToComponentDataArray<SpawnRequest>(Allocator.Temp);
            for (int i = 0; i < bursts.Length; i++)
                pending += math.max(0, bursts[i].Count); // Sicherungsnetz
            bursts.Dispose();
        }
        
        return pending;
    }
    // Gesamtwert Gegner zusammen
    public int GetEnemiesUnderwayTotal()
        => GetActiveEnemyCount() + GetPendingSpawnCount();

    // --- Returns total budget for the day by checking against current system design so it doesnt desync eventually

    /// Budget, das eine EINZELNE Welle heute bekommen würde
    private int ComputeWaveBudget(int threat)
    {
        // Same formula as in TryTriggerWave, so previews match the real per-wave budget apart from
        // rollover.
        int b = Mathf.RoundToInt(baseBudget + threat * budgetPerThreat);
        return Mathf.Max(0, b);
    }

    /// Wie viele Wellen sind heute nach deinen Regeln möglich?
    private int CountWavesScheduledPerDay()
    {
        if (waveIntervalHours <= 0f) return 0;
        int count = 0;
        // Counts from firstWaveHour regardless of the current hour. Example: first hour 1,
        // interval 3 gives 1, 4, ..., 22 = 8 waves.
        float probe = firstWaveHour;
        while (probe < 24f && (maxWavesPerDay == 0 || count < maxWavesPerDay))
        {
            count++;
            probe += waveIntervalHours;
        }
        return count;
    }

    /// Budget, das heute grob für alle Wellen zusammen geplant ist (ohne Rollover)
    public int GetDayTotalBudget()
    {
        if (timeManager != null && timeManager.currentDay < firstWaveDay) return 0;

        var tEntity = GetSingletonEntity<ThreatLevel>();
        // Threat reads as 0 when no ThreatLevel singleton exists.
        int threat = (tEntity == Entity.Null) ? 0 : em.GetComponentData<ThreatLevel>(tEntity).value;

        int waves = CountWavesScheduledPerDay();
        return waves * ComputeWaveBudget(threat);
    }

    /// Wieviel Budget ist heute noch nicht ausgegeben = Wellen-Rest × Budget/Welle (ohne Rollover)
    public int GetDayRemainingBudget()
    {
        if (timeManager != null && timeManager.currentDay < firstWaveDay) return 0;

        var tEntity = GetSingletonEntity<ThreatLevel>();
        int threat = (tEntity == Entity.Null) ? 0 : em.GetComponentData<ThreatLevel>(tEntity).value;

        int waves = CountWavesScheduledPerDay();
        // Waves already spawned today are subtracted. The clamp keeps the result from going
        // negative.
        int remainingWaves = Mathf.Max(0, waves - wavesSpawnedToday);
        int perWave = ComputeWaveBudget(threat);

        return remainingWaves * perWave;
    }
    
    //---------------
    //---- Reset ----
    //---------------
    
    public void SyncLevelLoaded()
    {
        ResetDirector(resetThreatLevel: false);
        Debug.Log("[EnemyDirector] SyncLevelLoaded: Levelwechsel synchronisiert (Soft Reset ausgeführt).");
    }
    
    /// <summary>
    /// Räumt Gegner & Spawn-Pipeline ab und plant die Wellen neu ein.
    /// </summary>
    public void ResetDirector(bool resetThreatLevel = false)
    {
        // 1) Alle aktiven Gegner entfernen
        if (!activeEnemiesQ.IsEmptyIgnoreFilter)
            em.DestroyEntity(activeEnemiesQ);

        // 2) Alle offenen SpawnRequests/Streams entfernen
        if (!streamReqQ.IsEmptyIgnoreFilter)
            em.DestroyEntity(streamReqQ);
        if (!burstReqQ.IsEmptyIgnoreFilter)
            em.DestroyEntity(burstReqQ);
        
        // Forces Update to look up the catalog again.
        catalogEntity = Entity.Null;
        
        // 3) Wellenzeitsteuerung zurücksetzen (frischer Tages-Start)
        wavesSpawnedToday = 0;
        nextWaveTime = firstWaveHour;
        
        // 4) Für ein völliges Level-Reset: optional auch Threat-Level zurück auf Start
        //    (falls dein Szenario das will; Standard = nein, damit die Schwierigkeit
        //     durch den Spielstand definiert wird).
        if (resetThreatLevel)
        {
            // Creates ThreatLevel if missing, otherwise overwrites it with startThreat.
            EnsureSingleton(new ThreatLevel { value = startThreat });
        }

        // Cleared in both modes, so the next wave starts from its own budget only.
        rolloverBudget = 0;
        
        Debug.Log($"[EnemyDirector] ResetDirector: enemies & spawn pipeline cleared, waves rescheduled (resetThreatLevel={resetThreatLevel}).");
    }
    
    /// <summary>Wann startet die erste Welle? (Stunde 0..24) </summary>
    public void SetFirstHour(int value)
    {
        // nextWaveTime is not moved here. The new hour applies from the next day change or reset.
        firstWaveHour = value;
    }

    /// <summary>Ab wann dürfen Wellen überhaupt starten? (Tag 0=…) </summary>
    public void SetFirstDay(int value)
    {
        // Read in every Update, so it applies immediately.
        firstWaveDay = value;
    }
 
    #endregion
    #endregion
}

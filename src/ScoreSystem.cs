using Unity.Collections;
using Unity.Entities;

/// <summary>
/// ScoreSystem
/// 
/// Zählt die Punkte der Runde: jede KillScoreEvent- und ScavengeScoreEvent-Entity wird
/// auf killScore bzw. scavengeScore und auf globalScore addiert und danach zerstört.
/// ScavengeManager liest scavengeScore beim Start einer Mission und zieht die Beute-Kosten wieder ab.
/// </summary>
public partial class ScoreSystem : SystemBase
{
    public int globalScore;
    public int killScore;
    public int scavengeScore;

    private EntityQuery killQuery;
    private EntityQuery scavengeQuery;

    protected override void OnCreate()
    {
        killQuery = GetEntityQuery(ComponentType.ReadOnly<KillScoreEvent>());
        scavengeQuery = GetEntityQuery(ComponentType.ReadOnly<ScavengeScoreEvent>());
    }

    protected override void OnUpdate()
    {
        int kills = Collect<KillScoreEvent>(killQuery, e => e.value);
        int scavenges = Collect<ScavengeScoreEvent>(scavengeQuery, e => e.value);
        killScore += kills;
        scavengeScore += scavenges;
        globalScore += kills + scavenges;
    }

    /// <summary>Summe der Punkte aller Events der Abfrage; die Events werden danach zerstört.</summary>
    private int Collect<T>(EntityQuery query, System.Func<T, int> points) where T : unmanaged, IComponentData
    {
        if (query.IsEmpty) return 0;
        var events = query.ToComponentDataArray<T>(Allocator.Temp);
        int sum = 0;
        for (int i = 0; i < events.Length; i++) sum += points(events[i]);
        events.Dispose();
        EntityManager.DestroyEntity(query);
        return sum;
    }
}

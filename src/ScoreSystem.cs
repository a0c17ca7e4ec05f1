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
        if (!killQuery.IsEmpty)
        {
            var kills = killQuery.ToComponentDataArray<KillScoreEvent>(Allocator.Temp);
            for (int i = 0; i < kills.Length; i++)
            {
                killScore += kills[i].value;
                globalScore += kills[i].value;
            }
            kills.Dispose();
            EntityManager.DestroyEntity(killQuery);
        }

        if (!scavengeQuery.IsEmpty)
        {
            var scavenges = scavengeQuery.ToComponentDataArray<ScavengeScoreEvent>(Allocator.Temp);
            for (int i = 0; i < scavenges.Length; i++)
            {
                scavengeScore += scavenges[i].value;
                globalScore += scavenges[i].value;
            }
            scavenges.Dispose();
            EntityManager.DestroyEntity(scavengeQuery);
        }
    }
}

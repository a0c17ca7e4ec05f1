using Unity.Entities;
using Unity.Scenes;
using UnityEngine;
using Xunit;

public class BakingTests
{
    [Fact]
    public void SubSceneBakesSpawnPointWithItsTag()
    {
        Engine.Reset();
        var sub = new GameObject("SubScene");
        sub.SetActive(false);
        sub.AddComponent<SubScene>();
        var point = new GameObject("Spawn");
        point.transform.SetParent(sub.transform);
        point.transform.position = new Vector3(3, 0, 4);
        point.AddComponent<SpawnPointAuthoring>();
        sub.SetActive(true);
        Engine.Frames(2);

        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        var query = em.CreateEntityQuery(typeof(SpawnPoint), typeof(EnemySpawnTag));
        var points = query.ToComponentDataArray<SpawnPoint>(Unity.Collections.Allocator.Temp);
        Assert.Equal(1, points.Length);
        Assert.Equal(4f, points[0].Position.z);
    }
}

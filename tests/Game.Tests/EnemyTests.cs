/*
 * Builds a level SubScene from authoring objects, lets the engine bake it into entities, and
 * checks the catalog, the wave director, the game counters, the alarm siren, 3D audio and the
 * combat maths that run on them. Level creates the SubScene inactive, adds its parts and the
 * caller's extra parts, and only then activates it. Start combines the boot scene with that level
 * and resets the director to threat 0. Checks read entities back through small query helpers over
 * the default world's EntityManager. Time is stepped by setting TimeManager.timeOfDay and running
 * single frames.
 */
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using Xunit;
using static TestFrames;

public class EnemyTests
{
    /// <summary>
    /// A property, not a field, so each use reads whatever the default world is at that moment,
    /// including after a rebuild or Engine.Reset.
    /// </summary>
    static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;
    static int Count(params ComponentType[] types) => Em.CreateEntityQuery(types).CalculateEntityCount();
    /// <summary>
    /// The query result is copied through a Temp NativeArray into a managed array, so callers can
    /// use LINQ and indexing.
    /// </summary>
    static T[] All<T>() where T : struct, IComponentData => Em.CreateEntityQuery(typeof(T)).ToComponentDataArray<T>(Allocator.Temp).ToArray();
    /// <summary>
    /// GetSingletonEntity throws unless exactly one entity matches, so this also checks that there
    /// is only one.
    /// </summary>
    static Entity One<T>() => Em.CreateEntityQuery(typeof(T)).GetSingletonEntity();

    static void Set(object o, string field, object v) => BootScene.Set(o, field, v);
    static T Add<T>(GameObject parent, string name, Vector3 pos = default) where T : Component => Part(parent, name, pos, typeof(T)).GetComponent<T>();
    static GameObject Part(GameObject parent, string name, Vector3 pos, params System.Type[] types)
    {
        var g = BootScene.Obj(parent, name, types);
        // The position is set after creation, so each part sits where the test places it,
        // independent of its parent.
        g.transform.position = pos;
        return g;
    }

    /// <summary>The level's SubScene: two enemy lanes, an enemy spawner, the enemy catalog, the base, and what more adds.</summary>
    static GameObject Level(System.Action<GameObject> more = null)
    {
        var sub = new GameObject("SubScene");
        // Every part, and whatever the more callback adds, is attached while the SubScene is
        // inactive. Activation comes last.
        sub.SetActive(false);
        sub.AddComponent<SubScene>();
        for (ushort lane = 0; lane < 2; lane++)
            Set(Add<SpawnPointAuthoring>(sub, "EnemySpawn" + lane, new Vector3(100, 0, lane * 50)), "laneId", lane);
        // The Walker prefab loaded here is the one the catalog later bakes as its second entry.
        Add<EnemySpawnerAuthoring>(sub, "EnemySpawner", new Vector3(100, 0, 0)).Prefab = Resources.Load<GameObject>("enemies/Walker");
        Set(Add<EnemyCatalogAuthoring>(sub, "EnemyCatalog"), "label", new AssetLabelReference { labelString = "enemies" });
        // The base at x 10 with health 250 is what GameManager reports and what enemies are sorted
        // by distance to.
        Set(Add<BaseAuthoring>(sub, "Base", new Vector3(10, 0, 0)), "health", 250);
        more?.Invoke(sub);
        sub.SetActive(true);
        return sub;
    }

    /// <summary>The boot scene with the level baked; the director starts the day afresh at threat 0.</summary>
    static (EnemyDirector, TimeManager) Start()
    {
        BootScene.Build();
        // NewGame is a main menu button, so its presence means the menu is up before the level is
        // added.
        Until(() => UnityEngine.UIElements.UIStandIn.Find("NewGame") != null); // the start's main menu has loaded
        Level();
        Engine.Frames(2);
        // Resetting with the threat level also clears whatever the first frames with the level
        // already scheduled.
        EnemyDirector.instance.ResetDirector(resetThreatLevel: true);
        return (EnemyDirector.instance, TimeManager.instance);
    }

    [Fact]
    public void LevelLoadWaitsForItsSubSceneWhoseAuthoringObjectsBakeToEntities()
    {
        BootScene.Build();
        bool done = false;
        // The handler builds the level content only when the scene named Level1 arrives, so other
        // scene loads are left alone.
        UnityAction<Scene, LoadSceneMode> build = (s, m) => { if (s.name == "Level1") Level(sub =>
        {
            Set(Add<SpawnPointAuthoring>(sub, "UnitSpawn"), "spawnType", SpawnType.Unit);
            Part(sub, "Ground", default, typeof(GroundAuthoring), typeof(PhysicsSettingsAuthoring), typeof(ExplosionVFXAuthoring));
            var box = Add<TriggerBoxAuthoring>(sub, "Wall");
            // The box's size comes from the two corner objects A at the origin and B at (4, 2, 6).
            Set(box, "refA", Part(box.gameObject, "A", Vector3.zero).transform);
            Set(box, "refB", Part(box.gameObject, "B", new Vector3(4, 2, 6)).transform);
            Set(box, "type", TriggerType.Climb | TriggerType.BaseDamageTrigger);
            Add<TriggerBoxAuthoring>(sub, "WallWithoutRefs"); // a forgotten reference: skipped
            var unit = new GameObject("Unit", typeof(UnitAuthoring), typeof(WeaponVFXAuthoring));
            foreach (var t in new[] { typeof(UnitHeadAuthoring), typeof(EntityHeadAuthoring), typeof(EntityBodyAuthoring) })
                Set(Part(unit, t.Name, default, t).GetComponent(t), "parent", unit);
            // Marking the unit as a prefab makes it bake with a Prefab component, which is checked
            // below.
            Engine.AsPrefab(unit);
            Add<UnitSpawnerAuthoring>(sub, "Units").unitPrefab = unit;
            Part(sub, "Rocket", default, typeof(TrailVFXAuthoring), typeof(TrailAutoPlayAuthoring));
        }); };
        // A request left before the load; after it, no request with Count 9 may remain.
        Em.AddComponentData(Em.CreateEntity(), new SpawnRequest { Count = 9 }); // the last level's
        SceneManager.sceneLoaded += build;
        // The finally block removes the handler even when the load throws. The engine world is
        // shared by all tests, and a leftover handler would rebuild the level in later loads.
        try { LevelManager.instance.LoadLevel("Level1", () => done = true); Engine.Frames(12); }
        finally { SceneManager.sceneLoaded -= build; }

        Assert.True(done);
        // The two enemy spawn points come from Level; the one unit spawn point comes from the
        // callback.
        Assert.Equal(2, Count(typeof(SpawnPoint), typeof(EnemySpawnTag)));
        Assert.Equal(1, Count(typeof(SpawnPoint), typeof(UnitSpawnTag)));
        foreach (var t in new[] { typeof(EnemySpawner), typeof(EnemyCatalogTag), typeof(Base), typeof(Ground), typeof(PhysicsSettings),
                     typeof(GlobalExplosionVFX), typeof(Box), typeof(Climb), typeof(BaseDamageTrigger), typeof(UnitSpawner), typeof(TrailVFXTemplate), typeof(TrailPlayRequest) })
            Assert.True(Count(t) == 1, t.Name);
        var unitPrefab = All<UnitSpawner>()[0].prefab;
        Assert.True(Em.HasComponent<Unit>(unitPrefab) && Em.HasComponent<WeaponVFX>(unitPrefab) && Em.HasComponent<Prefab>(unitPrefab));
        var parts = Em.CreateEntityQuery(typeof(EntityHead), typeof(Prefab)).ToComponentDataArray<EntityHead>(Allocator.Temp).Select(h => h.Parent)
            .Concat(Em.CreateEntityQuery(typeof(EntityBody), typeof(Prefab)).ToComponentDataArray<EntityBody>(Allocator.Temp).Select(b => b.Parent));
        // All three head and body parts name the unit prefab as their parent, which shows the
        // references were baked to the same entity.
        Assert.Equal(new[] { unitPrefab, unitPrefab, unitPrefab }, parts);
        // The corners (0,0,0) and (4,2,6) span 4 × 2 × 6, giving half extents of (2, 1, 3).
        Assert.Equal(new float3(2, 1, 3), All<Box>()[0].halfExtents);
        Assert.DoesNotContain(All<SpawnRequest>(), r => r.Count == 9); // the director started afresh

        // A SubScene destroyed while the load waits for it does not hold the load up.
        done = false;
        // The level for Level2 is destroyed right after it is built, so the load must finish
        // without ever seeing it baked.
        build = (s, m) => { if (s.name == "Level2") UnityEngine.Object.Destroy(Level()); };
        SceneManager.sceneLoaded += build;
        try { LevelManager.instance.LoadLevel("Level2", () => done = true); Engine.Frames(12); }
        finally { SceneManager.sceneLoaded -= build; }
        Assert.True(done);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheCatalogHoldsOneEntryPerEnemyPrefabOfItsLabel()
    {
        var (director, _) = Start();
        var entries = Em.GetBuffer<EnemyTypeEntry>(One<EnemyCatalogTag>());
        Assert.Equal(2, entries.Length);
        var (crawler, walker) = (entries[0], entries[1]); // the label's prefabs by path
        Assert.Equal((3, 1, 5, 5, 1), (crawler.Weight, crawler.ThreatMin, crawler.GroupMin, crawler.GroupMax, crawler.Cost));
        Assert.Equal((1, 0, 1, 3, 1), (walker.Weight, walker.ThreatMin, walker.GroupMin, walker.GroupMax, walker.Cost));
        Assert.True(Em.HasComponent<Enemy>(walker.Prefab) && Em.HasComponent<Prefab>(walker.Prefab));
        // The spawner and the catalog refer to the same baked Walker entity, not to two copies.
        Assert.Equal(walker.Prefab, All<EnemySpawner>()[0].Prefab); // the spawner's prefab is the same baked prefab
        Assert.Equal(0, director.GetActiveEnemyCount());           // prefabs are no enemies on the map
    }

    [Fact]
    public void AMistypedCatalogLabelGivesAnEmptyCatalogAndWavesWithoutEnemies()
    {
        BootScene.Build();
        // The label is changed to enemy, which does not match the enemies label of the prefabs.
        Level(sub => Set(sub.transform.Find("EnemyCatalog").GetComponent<EnemyCatalogAuthoring>(), "label", new AssetLabelReference { labelString = "enemy" }));
        Engine.Frames(2);
        Assert.Equal(0, Em.GetBuffer<EnemyTypeEntry>(One<EnemyCatalogTag>()).Length);
        Assert.Contains(Debug.Lines, l => l.StartsWith("Error: [Addressables]") && l.Contains("'enemy'"));
        EnemyDirector.instance.ResetDirector();
        TimeManager.instance.timeOfDay = 1f; Engine.Frame();
        // The wave still counts as fired but spawns nothing, because the catalog is empty.
        Assert.Equal((1, 0), (EnemyDirector.instance.WavesToday, EnemyDirector.instance.GetPendingSpawnCount()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WavesSpendTheirBudgetAtTheSpawnPointsAndANewDayRaisesTheThreat()
    {
        var (director, time) = Start();
        var walker = All<EnemySpawner>()[0].Prefab;
        time.timeOfDay = 1f; Engine.Frame(); // first wave at threat 0: budget 6, Walkers only
        var bursts = All<SpawnRequest>();
        Assert.Equal(6, bursts.Sum(r => r.Count));
        // Every burst uses the Walker prefab and is centred on one of the two lanes.
        Assert.All(bursts, r => { Assert.Equal(walker, r.Prefab); Assert.Contains(r.Center.z, new[] { 0f, 50f }); });
        Assert.Equal(6, director.GetEnemiesUnderwayTotal());
        // Eight waves of budget 6 give 48 for the day. After the first wave, 48 − 6 = 42 remain.
        Assert.Equal((48, 42), (director.GetDayTotalBudget(), director.GetDayRemainingBudget())); // 8 waves a day
        Assert.True(director.HasMoreWavesToday(out int left, out float next));
        // The next wave is three hours after the first one at 1 h.
        Assert.Equal((7, 4f), (left, next));

        time.timeOfDay = 23.9999f; Engine.Frame(); // midnight: threat 1 lets Crawlers in
        time.timeOfDay = 1f; Engine.Frame();      // budget 7: 5 Crawlers as a stream, 1 Walker, 1 point rolls over
        var stream = Assert.Single(All<SpawnStreamRequest>());
        Assert.Equal((5, 2f), (stream.Remaining, stream.Rate));
        // The 6 from the first day are still pending, plus 5 Crawlers and 1 Walker.
        Assert.Equal(12, director.GetPendingSpawnCount());
        time.timeOfDay = 4f; Engine.Frame();      // 7 + 1 rolled over
        // The wave at 4 h adds 7 + 1 = 8, so 12 + 8 = 20.
        Assert.Equal(20, director.GetPendingSpawnCount());

        director.ResetDirector();
        // A plain reset clears the enemies underway and the day's wave count.
        Assert.Equal((0, 0), (director.GetEnemiesUnderwayTotal(), director.WavesToday));

        // The naive weighting drops a type whose group size is 0 instead of picking it for ever.
        Set(director, "useBudgetShares", false);
        var entries = Em.GetBuffer<EnemyTypeEntry>(One<EnemyCatalogTag>());
        // Setting both group bounds to 0 on every entry gives each type a group size of 0.
        for (int i = 0; i < entries.Length; i++) { var e = entries[i]; e.GroupMin = e.GroupMax = 0; entries[i] = e; }
        time.timeOfDay = 1f; Engine.Frame();
        // The wave fires and spawns nothing, instead of looping on a type that can never fill its
        // budget.
        Assert.Equal((1, 0), (director.WavesToday, director.GetPendingSpawnCount()));
    }

    [Fact]
    public void AfterTheLastWaveOfTheDayAndBeforeTheFirstWaveDayNoWaveFires()
    {
        var (director, time) = Start();
        // With the first wave at 22 h only one wave fits into the day, so none is left after it.
        director.SetFirstHour(22); director.ResetDirector();
        time.timeOfDay = 22f; Engine.Frames(5);
        Assert.Equal((1, 6), (director.WavesToday, director.GetPendingSpawnCount()));
        Assert.False(director.HasMoreWavesToday(out _, out _));
        time.timeOfDay = 23.9999f; Engine.Frame();
        time.timeOfDay = 22f; Engine.Frames(5);     // the next day's one wave, at threat 1
        Assert.Equal((1, 12), (director.WavesToday, director.GetPendingSpawnCount()));

        // Moving the first wave day to tomorrow leaves today with no waves and a budget of 0.
        director.SetFirstDay(time.currentDay + 1); director.ResetDirector();
        time.timeOfDay = 22f; Engine.Frames(2);
        Assert.Equal((0, 0, 0), (director.WavesToday, director.GetPendingSpawnCount(), director.GetDayTotalBudget()));
    }

    [Fact]
    public void GameManagerCountsSpawnedEnemiesLiveEnemiesAndBaseHealth()
    {
        BootScene.Build();
        Level(sub => Add<EnemySpawnerAuthoring>(sub, "EnemySpawner2"));
        Engine.Frames(2);
        var spawners = Em.CreateEntityQuery(typeof(EnemySpawner)).ToEntityArray(Allocator.Temp);
        for (int i = 0; i < spawners.Length; i++) // what the spawn system counts
        { var s = Em.GetComponentData<EnemySpawner>(spawners[i]); s.spawned = 3 + i; Em.SetComponentData(spawners[i], s); }
        // Enemies at x 40, 15 and 25 are 30, 5 and 15 from the base at x 10.
        var enemies = new[] { 40f, 15f, 25f }.Select(x =>
        {
            var e = Em.CreateEntity(typeof(Enemy));
            Em.AddComponentData(e, new LocalTransform { Position = new float3(x, 0, 0), Scale = 1 });
            return e;
        }).ToArray();
        Engine.Frames(3);

        var game = GameManager.instance;
        // Three live enemies and the base health of 250 set in Level.
        Assert.Equal((7, 3, 250), (game.currentEnemiesSpawned, game.currentEnemies, game.baseHealth));
        var sorted = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<EnemySortingSystem>().SortedEnemies;
        Assert.Equal(new[] { enemies[1], enemies[2], enemies[0] }, sorted.ToArray()); // nearest to the base first
    }

    [Fact]
    public void TheSirenFadesInWhileEnemiesAreActiveAndOutWhenNoneAre()
    {
        Start();
        var siren = new GameObject("Siren");
        siren.SetActive(false);
        var source = siren.AddComponent<AudioSource>();
        // The source gets a clip, so playing has something to play.
        source.clip = new AudioClip { name = "siren" };
        siren.AddComponent<AlarmSirene>();
        // The siren's components are all added before the object is activated.
        siren.SetActive(true);
        Engine.Frames(5);
        Assert.False(source.isPlaying);

        var enemy = Em.CreateEntity(typeof(Enemy));
        // The volume rises to 1 over frames while an enemy exists, and the source loops.
        Until(() => source.volume == 1f);
        Assert.True(source.isPlaying && source.loop);
        Em.DestroyEntity(enemy);
        Until(() => !source.isPlaying);
        // Once no enemies remain, the siren fades to 0 and stops.
        Assert.Equal(0f, source.volume);

        // An enemy count that drops while the siren still fades in turns the fade around before the siren stops.
        Set(siren.GetComponent<AlarmSirene>(), "fadeSpeed", 0.02f);
        enemy = Em.CreateEntity(typeof(Enemy));
        Until(() => source.volume > 0f);
        Em.DestroyEntity(enemy);
        Until(() => !source.isPlaying);
        Assert.Equal(0f, source.volume);
    }

    [Fact]
    public void ASirenWithoutDirectorSwitchesItselfOff()
    {
        // A fresh engine has no EnemyDirector for the siren to find.
        Engine.Reset();
        var siren = new GameObject("Siren", typeof(AudioSource), typeof(AlarmSirene));
        Engine.Frames(2);
        Assert.False(siren.GetComponent<AlarmSirene>().enabled);
        // The siren logs a message and disables itself, and this counts as no error.
        Assert.Contains(Debug.Lines, l => l.Contains("[AlarmSirene] Kein EnemyDirector"));
        Assert.Empty(Engine.Errors);
    }

    static AudioSource[] Playing(AudioManager3D audio) => audio.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToArray();

    [Fact]
    public void AudioManager3DPlaysNearOrFarClipsByDistanceKeepsLoopsAndSoundRequestsAreWritten()
    {
        BootScene.Build();
        Engine.Frames(3);
        var audio = AudioManager3D.Instance;
        var ear = Object.FindAnyObjectByType<AudioListener>().transform.position;
        Assert.True(audio.Ready);
        audio.Play(SoundType.ExplosionSmall, ear + new Vector3(10, 0, 0));
        audio.Play(SoundType.ExplosionSmall, ear + new Vector3(0, 0, 100));
        audio.Play(SoundType.ExplosionSmall, ear + new Vector3(0, 35, 0), 0.9f); // near fades out 30..40 m, far is full from 25 m
        audio.Play(SoundType.WeaponFire, ear); // no sound object of that type: nothing plays
        var playing = Playing(audio);
        // Only the part of each clip name from index 16 on is compared. The 10 m sound uses the
        // near clip, the 100 m sound the far clip, and the 35 m sound plays both.
        Assert.Equal(new[] { "near", "far", "near", "far" }, playing.Select(s => s.clip.name.Substring(16)));
        // The far clip at 100 m plays through an enabled low-pass filter.
        Assert.True(playing[1].GetComponent<AudioLowPassFilter>().enabled);
        Assert.Equal((0.3f, 0.6f), (playing[2].volume, playing[3].volume));

        int handle = audio.PlayLoopHandle(SoundType.CruiseMissileEngine, ear);
        // In this test the handle is one more than the loop source's child index.
        var loop = audio.transform.GetChild(handle - 1).GetComponent<AudioSource>();
        Assert.True(loop.loop && loop.isPlaying && loop.clip.name == "cruise_missile_engine");
        audio.UpdateLoop(handle, ear + Vector3.one, 0.5f);
        Assert.Equal((ear + Vector3.one, 0.5f), (loop.transform.position, loop.volume));
        audio.StopLoop(handle, 0.1f);
        Engine.Frames(12);
        // Twelve frames are 0.2 s, more than the 0.1 s fade, so the loop has stopped and its clip
        // is cleared.
        Assert.False(loop.isPlaying);
        Assert.Null(loop.clip);

        var ecb = new EntityCommandBuffer(Allocator.Temp);
        SoundRequestAPI.OneShot(ref ecb, SoundType.ExplosionBig, new float3(1, 2, 3), 0.5f);
        // Playback creates the request entity in the default world. The pitch was not given and
        // comes out as 1.
        ecb.Playback(Em);
        var request = All<SoundRequest>().Single();
        Assert.Equal((SoundType.ExplosionBig, new float3(1, 2, 3), 0.5f, 1f), (request.type, request.position, request.volume, request.pitch));
    }

    [Fact]
    public void CombatMathsGiveTheirResultsFromTheirInputs()
    {
        Assert.Equal(11, DamageMath.Calculate(new Damage { kinetic = 10, piercing = 5, fire = 1, stun = 4 }, new Resistance { armor = 2, kinetic = 3, stun = 1 }));
        // Reducing 5 armour by 8 stops at 0 instead of going negative.
        int armor = 5; DamageMath.ReduceArmor(ref armor, 8); Assert.Equal(0, armor);
        Assert.Equal((75, 100), (DamageMath.ExplosiveFalloff(100, 25f, 100f), DamageMath.ExplosiveFalloff(100, 25f, 0f)));

        var range = new Range { min = 10, max = 110 };
        // The chance is 1 inside range.min and 0.5 beyond range.max. At 60, halfway between 10 and
        // 110, it is 0.75.
        Assert.Equal((1f, 0.75f, 0.5f), (AccuracyMath.HitChance(5, range, 0.5f), AccuracyMath.HitChance(60, range, 0.5f), AccuracyMath.HitChance(200, range, 0.5f)));
        var rng = new Unity.Mathematics.Random(7);
        Assert.True(AccuracyMath.Hitting(5, range, 0f, ref rng)); // within range.min every shot hits
        Assert.True(WeaponMath.CanFire(50, 0.9f, range, 0.8f, 1));
        // Firing is refused when the last argument is 0, when the distance of 120 is past
        // range.max of 110, or when 0.5 is below 0.8.
        Assert.False(WeaponMath.CanFire(50, 0.9f, range, 0.8f, 0) || WeaponMath.CanFire(120, 0.9f, range, 0.8f, 1) || WeaponMath.CanFire(50, 0.5f, range, 0.8f, 1));
        float cooldown = 0.01f; // ready, then locked for 60/rpm s
        Assert.Equal((false, true), (WeaponMath.InCooldown(ref cooldown, 0.02f, 600), WeaponMath.InCooldown(ref cooldown, 0.02f, 600)));
        // 600 rpm gives a 0.1 s lock. The second call takes off 0.02, leaving 0.08.
        Assert.Equal(0.08f, cooldown, 4);
        float reloading = 0f; int ammo = 50, mag = 0;
        Assert.True(WeaponMath.InReload(ref reloading, 1f, 2f, 0, 30, ref ammo, ref mag));
        Assert.False(WeaponMath.InReload(ref reloading, 1f, 2f, 0, 30, ref ammo, ref mag));
        // The reload fills the magazine to 30 from the 50 in reserve, leaving 20.
        Assert.Equal((30, 20), (mag, ammo));

        // Rotating the forward axis (0, 0, 1) by q must land on dir.
        void Looks(float3 dir, quaternion q) => Assert.Equal(0f, math.distance(dir, math.rotate(q, new float3(0, 0, 1))), 4);
        // The horizontal look ignores the y part of (2, 5, 0) and faces +x.
        Looks(new float3(1, 0, 0), RotationMath.NormalizedHorizontalLook(new float3(2, 5, 0)));
        Looks(new float3(0, 0.7071068f, 0.7071068f), RotationMath.VerticalPitchRotation(new float3(0, 1, 1)));
        Looks(new float3(0, 1, 0), RotationMath.FullLookRotation(new float3(0, 3, 0)));
        // At 180 degrees per second over 1 s, the turn covers the full 180 degrees from +z to −x.
        Looks(new float3(-1, 0, 0), RotationMath.SmoothHorizontalRotateTo(quaternion.identity, new float3(-1, 0, 0), 1f, 180f));

        Assert.Equal(new int2(-1, 2), EnemyGrid.GetCellIndex(new float3(-5, 0, 45)));

        Engine.Reset();
        var bridge = new GameObject("Unit").AddComponent<UnitVFXBridge>();
        var flash = bridge.muzzleFlash = bridge.gameObject.AddComponent<VisualEffect>();
        bridge.SetFiring(true); bool firing = flash.GetBool("Firing");
        bridge.SetFiring(false);
        // SetFiring writes the Firing bool on the muzzle flash effect, true and then false.
        Assert.Equal((true, false), (firing, flash.GetBool("Firing")));
    }
}

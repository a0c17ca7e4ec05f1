/*
 * Drives the economy, the day clock, ammo conversion, scavenge missions, scoring and the debug
 * overlays through the engine's frame loop, then checks their results on the objects and in the
 * UI. Most tests begin with Continue, which builds the boot scene, waits for the main menu and
 * clicks Continue so the economy and time HUD appear. NextDay pushes the clock past midnight so
 * that every day-change handler runs. Tests set fields on TimeManager, EconomyManager,
 * ConvertManager and ScavengeManager directly, then read state back from those singletons or from
 * UI text found by element name. Score events are plain entities in the default world, which
 * ScoreSystem picks up on later frames.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static TestFrames;

public class EconomyTests
{
    // The boot scene, the main menu loaded, Continue clicked (it shows the economy and the time HUD).
    static void Continue()
    {
        BootScene.Build();
        // The menu loads over several frames, so a click issued before the Continue element exists
        // would have nothing to hit.
        Until(() => UIStandIn.Find("Continue") != null);
        UIStandIn.Click("Continue");
        Engine.Frames(2);
        // Fails the test if anything logged an engine error during the boot or the frames after
        // the click.
        Assert.Empty(Engine.Errors);
    }

    // Runs the clock over midnight (LevelManager sets the time of day as well).
    static void NextDay()
    {
        // At 0.02 game hours per second (10 s moves the clock 0.2 h in the first test), the 0.01 h
        // left before midnight takes 0.5 s, which is 30 frames. Sixty frames therefore cross
        // midnight and end a little after 00:00.
        TimeManager.instance.timeOfDay = 23.99f;
        Engine.Frames(60);
    }

    /// <summary>
    /// Find returns null for a missing element, and reading .text on that null throws, so a wrong
    /// name fails right at the lookup.
    /// </summary>
    static string Text(string name) => ((TextElement)UIStandIn.Find(name)).text;

    static void Score(int kill, int scavenge)
    {
        // Each score value goes on a fresh entity of its own. Nothing is counted until ScoreSystem
        // runs on a later frame.
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        em.AddComponentData(em.CreateEntity(), new KillScoreEvent { value = kill });
        em.AddComponentData(em.CreateEntity(), new ScavengeScoreEvent { value = scavenge });
    }

    [Fact]
    public void DayCycleAdvancesTheClockAndRaisesNewDay()
    {
        Continue();
        var tm = TimeManager.instance;
        // Day 28 is the day the game reached by Continue starts on.
        Assert.Equal(28, tm.currentDay);
        float start = tm.timeOfDay;
        // 24 h spread over 1200 s gives 24 × 10 / 1200 = 0.2 h for these 600 frames.
        Engine.Frames(600); // 10 s of a 1200 s day
        Assert.Equal(0.2f, tm.timeOfDay - start, 3);

        int newDays = 0;
        // The handler is added only after Continue, so it counts just the day change caused by
        // NextDay.
        tm.OnNewDay += () => newDays++;
        NextDay();
        Assert.Equal(29, tm.currentDay);
        Assert.Equal(1, newDays);
        Assert.InRange(tm.timeOfDay, 0f, 0.1f);
        // The HUD puts the day and the clock on two lines. Just after midnight the clock reads
        // 00:0x.
        Assert.StartsWith("Day 29 \n00:0", Text("Time"));

        tm.timeOfDay = 13.5f;
        // The fraction of the hour becomes minutes: 0.5 × 60 = 30, and 0.75 × 60 = 45. The hour is
        // padded to two digits, as in 09.
        Assert.Equal("13:30", tm.GetDigitalClockTime());
        tm.timeOfDay = 9.75f;
        Assert.Equal("09:45", tm.GetDigitalClockTime());
    }

    [Fact]
    public void EconomyStartsWithThePresetAndProducesEachDayOnlyWhileShown()
    {
        BootScene.Build();
        Until(() => UIStandIn.Find("Continue") != null);
        var eco = EconomyManager.Instance;
        var start = Resources.Load<ResourcePreset>("Economy/StartPreset").resources;
        NextDay(); // in the main menu the economy object is off: no production
        Assert.Equal(start, eco.current);

        UIStandIn.Click("Continue");
        Engine.Frames(2);
        // Showing the economy does not produce anything by itself; production comes only at a day
        // change.
        Assert.Equal(start, eco.current);
        Assert.Equal($"Personal: {start.people}", Text("Personal"));

        var workshop = new ResourceBundle { metal = 3, ammoSmall = 7 };
        eco.AddProduction(workshop);
        NextDay();
        // One day adds the base production plus every bundle registered with AddProduction, summed
        // with ResourceBundle's + operator.
        var expected = start + eco.baseProduction + workshop;
        Assert.Equal(expected, eco.current);
        Assert.Equal($"Food: {expected.food}", Text("Food"));
        Assert.Equal($"Small Ammo: {expected.ammoSmall}", Text("Small Ammo"));

        eco.RemoveProduction(workshop);
        NextDay();
        // Once the workshop is removed, the next day adds only the base production to what was
        // there before.
        Assert.Equal(expected + eco.baseProduction, eco.current);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConvertChangesAmmoAtTheLossRateAndRefusesWithoutEnough()
    {
        Continue();
        var eco = EconomyManager.Instance;
        var convert = ConvertManager.Instance;
        var before = eco.current; // 200 small, 80 medium, 20 big

        Assert.True(convert.Convert(AmmoConversion.SmallToMedium, 10)); // 2 small -> 1 medium, 25 % loss rounds to 0
        // Ten medium at two small each costs 20 small, and the full 10 medium arrive.
        Assert.Equal(before.ammoSmall - 20, eco.current.ammoSmall);
        Assert.Equal(before.ammoMedium + 10, eco.current.ammoMedium);

        convert.SetLossRate(0.5f);
        // Four big become eight medium; the 0.5 loss rate halves that to the 4 expected below.
        Assert.True(convert.Convert(AmmoConversion.BigToMedium, 4)); // 1 big -> 2 medium, half lost
        Assert.Equal(before.ammoBig - 4, eco.current.ammoBig);
        Assert.Equal(before.ammoMedium + 10 + 4, eco.current.ammoMedium);
        Assert.True(convert.Convert(AmmoConversion.MediumToSmall, 2));
        // The loss rate is still 0.5 here, and converting 2 medium adds 2 small.
        Assert.Equal(before.ammoSmall - 20 + 2, eco.current.ammoSmall);

        eco.current.ammoBig = 0;
        var empty = eco.current;
        Assert.False(convert.Convert(AmmoConversion.BigToMedium, 1));
        // Equal compares the whole bundle, so a refused conversion must leave every resource
        // untouched, not just big ammo.
        Assert.Equal(empty, eco.current);
    }

    [Fact]
    public void ScavengeMissionIsSentRunsAndCompletesWithLootAndSummary()
    {
        Continue();
        var eco = EconomyManager.Instance;
        var scavenge = ScavengeManager.Instance;
        new GameObject("SecondScavengeManager").AddComponent<ScavengeManager>(); // a duplicate goes, the first stays
        // One frame lets the second manager run its start-up, after which Instance must still be
        // the first one.
        Engine.Frames(1);
        Assert.Same(scavenge, ScavengeManager.Instance);
        // With every loss chance at zero the result is fixed: all 3 members return.
        scavenge.lossChanceAtOne = scavenge.lossChanceAtMax = 0f; // no losses in this run
        scavenge.dailyLossIncrease = 0f;
        int people = eco.current.people;

        UIStandIn.Click("Create");
        UIStandIn.SetValue("People", "0"); // a mistake: refused
        UIStandIn.Click("Start");
        UIStandIn.Click("Create");
        UIStandIn.SetValue("People", (people + 1).ToString()); // more than there are: refused
        UIStandIn.Click("Start");
        Assert.Empty(scavenge.activeMissions);
        // Both refused starts leave no mission behind and take nobody from the base.
        Assert.Equal(people, eco.current.people);

        UIStandIn.Click("Create");
        UIStandIn.SetValue("People", "3");
        UIStandIn.SetValue("Days", "1");
        UIStandIn.Click("Start");
        Assert.Single(scavenge.activeMissions);
        Assert.Equal(people - 3, eco.current.people);
        // A successful Start switches the panel to the mission list.
        Assert.NotNull(UIStandIn.Find("Missions"));

        UIStandIn.Click("Running");
        Assert.Equal(0f, ((ProgressBar)UIStandIn.Find("progress")).value);
        // The complete button appears only once the mission's days are over.
        Assert.Null(UIStandIn.Find("complete-button"));
        NextDay();
        // A one-day mission finishes at the next midnight, and its progress bar is replaced.
        Assert.Null(UIStandIn.Find("progress"));

        var before = eco.current;
        UIStandIn.Click("complete-button");
        Assert.Empty(scavenge.activeMissions);
        // Bundle subtraction gives exactly what completing the mission added.
        var gained = eco.current - before;
        Assert.Equal(3, gained.people); // the survivors are back

        var info = (Label)UIStandIn.Find("Info");
        // The summary text is filled in over several frames, so the test waits for the loot part
        // before checking the whole text.
        Until(() => info.text.Contains("Found resources:"));
        Assert.StartsWith("Mission Complete!\nPeople survived: 3\n", info.text);
        // The loot value is the total gain minus the 3 returning people.
        Assert.Contains($"Loot value: {gained.Total() - 3}\n", info.text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachNewDayRollsLossesByTeamSizeAndDurationAndAMissionWithoutSurvivorsEnds()
    {
        Continue();
        var scavenge = ScavengeManager.Instance;
        scavenge.lossChanceAtOne = 1f;
        scavenge.lossChanceAtMax = 0f;
        // With peopleForMinLoss at 4, a team of 4 gets lossChanceAtMax (0), while smaller teams
        // move toward lossChanceAtOne (1).
        scavenge.peopleForMinLoss = 4;
        Assert.True(scavenge.StartScavenge(4, 1));  // a full team: the lowest chance, 0
        Assert.True(scavenge.StartScavenge(2, 21)); // 20 extra days: +100 %
        var safe = scavenge.activeMissions[0];
        var risky = scavenge.activeMissions[1];
        int atBase = EconomyManager.Instance.current.people;

        NextDay();
        Assert.Equal(0, safe.peopleLost);
        // The 2-person team loses one member each day.
        Assert.Equal(1, risky.peopleLost);
        Assert.Equal(100, safe.Progress());
        // Progress is a whole percentage of the planned days. One day of 21 is 4.76 %, which shows
        // as 4; the one-day mission is at 100.
        Assert.Equal(4, risky.Progress());

        NextDay();
        Assert.Equal(0, safe.peopleLost);
        Assert.Equal(2, risky.peopleLost);
        // The risky mission has lost both members and is removed. The finished safe mission stays
        // until it is completed.
        Assert.Equal(new[] { safe }, scavenge.activeMissions);
        Assert.Equal(atBase, EconomyManager.Instance.current.people); // a loss counts on the mission only
    }

    [Fact]
    public void ScoreEventsAddUpAndScavengeSpendsTheScavengeScore()
    {
        Continue();
        // ScoreSystem is a managed system of the default world, so its totals can be read
        // directly.
        var score = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ScoreSystem>();
        Score(5, 100);
        Engine.Frames(2); // the events count once
        Assert.Equal(5, score.killScore);
        Assert.Equal(100, score.scavengeScore);
        // The global score is the sum of both: 5 + 100.
        Assert.Equal(105, score.globalScore);

        var scavenge = ScavengeManager.Instance;
        Assert.True(scavenge.StartScavenge(4, 1));
        var mission = scavenge.activeMissions[0];
        // The mission records the scavenge score it started with, which its loot spending is taken
        // from.
        Assert.Equal(100, mission.startingScavengeScore);
        scavenge.lossChanceAtOne = scavenge.lossChanceAtMax = 0f;
        NextDay();
        var loot = scavenge.ResolveMission(mission).loot;
        int cost = loot.metal + loot.food + 2 * loot.fuel + loot.ammoSmall + 5 * loot.rareMetal; // the loot table's costs
        // Resolving spends the loot's cost from the scavenge score, which never goes below 0. The
        // global score stays at 105, so this spending does not lower it.
        Assert.Equal(Mathf.Max(0, 100 - cost), score.scavengeScore);
        Assert.Equal(105, score.globalScore);
    }

    [Fact]
    public void DebugMenuTogglesTheOverlaysThatShowFpsScoresAndMovement()
    {
        Continue();
        Score(7, 0);
        // Thirty frames let the overlays refresh their text from the current scores and frame
        // times.
        Engine.Frames(30);
        Assert.Equal("Killscore: 7", Text("KillScore"));
        Assert.Equal($"Current Base Health: {GameManager.instance.baseHealth}", Text("HealthCurrent"));
        // At 60 fps one frame takes 1000 / 60 = 16.67 ms.
        Assert.Equal("  60.0 fps  (16.67 ms)", Text("Line1"));
        Assert.StartsWith("avg 60.0   min 60.0  max 60.0", Text("Line2"));
        Assert.Equal("240", Text("FpsGraphYLabel"));

        UIStandIn.Click("Enemy Stats");
        UIStandIn.Click("Graph");
        // Each button toggles its own overlay. Hiding Enemy Stats and Graph removes their elements
        // but leaves the FPS lines.
        Assert.Null(UIStandIn.Find("KillScore"));
        Assert.Null(UIStandIn.Find("FpsGraph"));
        Assert.NotNull(UIStandIn.Find("Line1"));
        UIStandIn.Click("Enemy Stats");
        Engine.Frames(30);
        // A second click brings Enemy Stats back, and after a refresh it shows the kill score
        // again.
        Assert.Equal("Killscore: 7", Text("KillScore"));

        // PlayerControl keeps its movement debug flag in a non-public field, so the test reads it
        // by reflection.
        var debug = typeof(PlayerControl).GetField("debug", BindingFlags.Instance | BindingFlags.NonPublic);
        var control = Object.FindFirstObjectByType<PlayerControl>();
        UIStandIn.Click("Movement");
        Assert.True((bool)debug.GetValue(control));
        UIStandIn.Click("Movement");
        // Each Movement click flips the flag, so two clicks return it to off.
        Assert.False((bool)debug.GetValue(control));
        Assert.Empty(Engine.Errors);
    }
}

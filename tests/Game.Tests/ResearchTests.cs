/*
 * Tests research and skills: the research menu and its pop-up, the day-based progress of
 * ResearchManager and its save file, skill training and its save file, upgrade objects gated by
 * research, and the remote access laptop's menu. Start boots on a save folder, clicks New Game and
 * waits for the level. Sessions within one test reuse the same folder, so Load reads what the last
 * Save wrote. NextDay pushes the clock past midnight. Research uses it to run a research to
 * completion through StartResearch and CompleteIfReady.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using Xunit;

public class ResearchTests
{
    /// <summary>
    /// Research assets are loaded by name from the research folder under Resources.
    /// </summary>
    static ResearchObj R(string name) => Resources.Load<ResearchObj>("research/" + name);
    /// <summary>
    /// Unlike a bare path, CreateTempSubdirectory creates the folder, adding the "research" prefix
    /// to a random name.
    /// </summary>
    static string NewSaves() => Directory.CreateTempSubdirectory("research").FullName;

    // The boot scene on a save folder, New Game clicked and the level loaded.
    static void Start(string saves = null)
    {
        // Passing no folder gives the session a new, empty save folder.
        Application.persistentDataPath = saves ?? NewSaves();
        BootScene.Build();
        Until(() => UIStandIn.Find("NewGame") != null);
        UIStandIn.Click("NewGame");
        Loaded();
    }

    // Frames until LevelManager has loaded the level (and raised SceneLoaded).
    static void Loaded()
    {
        Until(() => LevelManager.instance.SubSceneLoadProgress == 1f);
        // The extra frames let SceneLoaded handlers run after the progress reaches 1.
        Engine.Frames(3);
    }

    // Frames across midnight: TimeManager counts the day and raises OnNewDay.
    static void NextDay()
    {
        var t = TimeManager.instance;
        int day = t.currentDay;
        // Setting the time just short of 24 lets the next frames cross midnight. The loop gives up
        // after 100 frames, and the assertion then fails the test.
        t.timeOfDay = 23.999f;
        for (int i = 0; i < 100 && t.currentDay == day; i++) Engine.Frame();
        Assert.Equal(day + 1, t.currentDay);
    }

    // Frames until done (level loading, async file work).
    static void Until(Func<bool> done) => Assert.True(TestFrames.Until(done));

    // A research with full labour, through the ResearchManager, until it completes.
    static void Research(ResearchObj r)
    {
        // Full labour means the research's own labour count, so it takes exactly r.days days: one
        // NextDay each.
        Assert.True(ResearchManager.instance.StartResearch(r, r.labours));
        for (int d = 0; d < r.days; d++) NextDay();
        Assert.True(ResearchManager.instance.CompleteIfReady());
    }

    // The level's research terminal: its interaction calls SimpleResearchSetup.OnResearch, as the scene wires it.
    static void OpenResearchMenu()
    {
        var setup = new GameObject("ResearchTerminal").AddComponent<SimpleResearchSetup>();
        // The Interaction is wired as in the scene, and Execute raises Interact, which opens the
        // menu through OnResearch.
        var interaction = new Interaction { Title = "Research", Interact = new UnityEvent<int, float, string>() };
        interaction.Interact.AddListener((i, f, s) => setup.OnResearch());
        interaction.Execute();
        Engine.Frames(3);
    }

    // Runs the save and waits until it has written that file anew.
    static void Saves(string saves, string file, Action save)
    {
        string path = Path.Combine(saves, file);
        // A missing file counts as DateTime.MinValue, so its first write passes. A file left by an
        // earlier save only passes once it is rewritten.
        var before = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        save();
        Until(() => File.Exists(path) && File.GetLastWriteTimeUtc(path) > before);
    }

    /// <summary>
    /// This returns null when no shown button carries that text.
    /// </summary>
    static Button ByText(string text) => UIStandIn.ShownElements().OfType<Button>().FirstOrDefault(b => b.text == text);
    static string Text(VisualElement e, string name) => e.Q<Label>(name).text;
    static VisualElement Bg(string item) => UIStandIn.Find(item).Q("Background");

    [Fact]
    public void ResearchMenuShowsCategoryTabsAndItems()
    {
        Start();
        OpenResearchMenu();
        Assert.NotNull(UIStandIn.Find("ResearchMenu"));
        // One tab is built per Category enum name, in declaration order.
        Assert.Equal(Enum.GetNames(typeof(ResearchObj.Category)), UIStandIn.Find("Tabs").Children().Select(b => ((Button)b).text));
        Assert.Same(UIStandIn.Find("Body"), UIStandIn.Find("Items").parent); // the tabs leave the body's items alone

        // Technology first: the root, its child beside it, the grandchild in the child's sub-tree
        var electronics = UIStandIn.Find("Electronics");
        Assert.Equal("Electronics", Text(electronics, "Title"));
        // The level label reads current/maximum, so Electronics starts at 0 of 3.
        Assert.Equal("0/3", Text(electronics, "Level"));
        // The "notmet" class marks a research whose requirements are unmet. The root has none, so
        // it is clear.
        Assert.False(Bg("Electronics").ClassListContains("notmet"));
        var remote = UIStandIn.Find("RemoteAccess");
        Assert.Same(electronics.Q("Container"), remote.parent);
        Assert.True(Bg("RemoteAccess").ClassListContains("notmet"));
        Assert.Same(remote.Q("SubTree"), UIStandIn.Find("SecurityCameras").parent);
        // Fortification belongs to another category and is not built on the Technology tab.
        Assert.Null(UIStandIn.Find("Fortification"));

        UIStandIn.Click(ByText("Military"));
        Assert.Null(UIStandIn.Find("Electronics"));
        Assert.True(Bg("FieldOperations").ClassListContains("notmet"));
        UIStandIn.Click(ByText("Engineering"));
        Assert.Equal("0/2", Text(UIStandIn.Find("Fortification"), "Level"));

        UIStandIn.Click("Close");
        Assert.Null(UIStandIn.Find("ResearchMenu"));
        Assert.False(UIManager.InUse());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ResearchPopUpShowsRequirementsAndCostsAgainstResources()
    {
        Start();
        OpenResearchMenu();
        // a research whose requirement is not met: the pop-up shows why and offers no Confirm
        UIStandIn.Click(UIStandIn.Find("RemoteAccess").Q<Button>("Research"));
        var pop = UIStandIn.Find("ResearchPopUp");
        Assert.Equal("Remote Access", Text(pop, "Title"));
        Assert.Equal(R("RemoteAccess").description, Text(pop, "Description"));
        Assert.Equal("", Text(pop, "Level"));
        var req = pop.Q("Require").Children().Single();
        Assert.Equal(("Electronics", "0/1"), (Text(req, "Title"), Text(req, "Level")));
        Assert.True(req.ClassListContains("notmet"));
        var cost = pop.Q("Cost").Children().ToList();   // start resources: rareMetal 10, energy 20
        Assert.Equal(new[] { "rareMetal 10/15", "energy 20/10" }, cost.Select(c => Text(c, "Title") + " " + Text(c, "Level")));
        // Only rareMetal is marked "notmet", because 10 is below its 15 while energy's 20 covers
        // 10.
        Assert.Equal(new[] { true, false }, cost.Select(c => c.ClassListContains("notmet")));
        Assert.Null(UIStandIn.Find("Confirm"));

        UIStandIn.Click("Cancel");
        Assert.Null(UIStandIn.Find("ResearchPopUp"));
        Assert.NotNull(UIStandIn.Find("ResearchMenu"));

        // Electronics has no unmet requirement, so its pop-up offers Confirm, which closes back to
        // the menu.
        UIStandIn.Click(UIStandIn.Find("Electronics").Q<Button>("Research"));
        Assert.Equal("0/3", Text(UIStandIn.Find("ResearchPopUp"), "Level"));
        UIStandIn.Click("Confirm");
        Assert.Null(UIStandIn.Find("ResearchPopUp"));
        Assert.NotNull(UIStandIn.Find("ResearchMenu"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ResearchRunsItsEffectiveDaysAndSurvivesSaveAndLoad()
    {
        string saves = NewSaves();
        Start(saves);
        var rm = ResearchManager.instance;
        Assert.False(rm.StartResearch(R("RemoteAccess"), 1));   // Electronics not researched yet
        Assert.False(rm.StartResearch(R("Electronics"), 0));    // no labour
        Assert.True(rm.StartResearch(R("Electronics"), 1));     // 2 days for 2 labours: 4 days for one
        Assert.False(rm.StartResearch(R("Fortification"), 3));  // one at a time
        NextDay();
        // One day of four effective days is 25%.
        Assert.Equal(25f, rm.GetProgressPercent());
        // Summarize builds German text, and the assertion matches it exactly, including the labour
        // count of 1 out of 2.
        Assert.Contains("Aktiv: Electronics (25.0%, 1/2 Arbeiter)", rm.Summarize());
        int day = TimeManager.instance.currentDay;
        rm.Save();
        Until(() => File.Exists(Path.Combine(saves, "research.dat")));

        // a new session on that save, a day later: 2 of its 4 days
        Start(saves);
        rm = ResearchManager.instance;
        // Moving the day on by one before loading makes two of the four days elapsed, so progress
        // is 50%.
        TimeManager.instance.currentDay = day + 1;
        rm.Load();
        Until(() => rm.IsResearching);
        Assert.Same(R("Electronics"), rm.Current);
        Assert.Equal(50f, rm.GetProgressPercent());
        NextDay();
        // That adds a third day, so the research is still not ready.
        Assert.False(rm.CompleteIfReady());

        // loaded once its 4 days have passed, it completes at once
        TimeManager.instance.currentDay = day + 3;
        rm.Load();
        Until(() => R("Electronics").level == 1);
        Assert.False(rm.IsResearching);
        Assert.Equal(0, rm.AssignedLabours);
        Assert.Contains("- Electronics: Level 1/3\n", rm.Summarize());
        Assert.EndsWith("Keine aktive Forschung.\n", rm.Summarize());

        // With Electronics at level 1, Remote Access's requirement is met.
        Research(R("RemoteAccess"));
        Assert.False(rm.StartResearch(R("RemoteAccess"), 1));   // maxed

        // a save with one research more than the next session knows: its level is skipped
        Assert.True(rm.StartResearch(R("Electronics"), 1));
        day = TimeManager.instance.currentDay;
        Saves(saves, "research.dat", rm.Save);
        Start(saves);
        rm = ResearchManager.instance;
        // Dropping the last research makes the saved file list one entry more than this session
        // has. Load must skip it and still resume Electronics.
        rm.availableResearch = rm.availableResearch.Take(rm.availableResearch.Length - 1).ToArray();
        TimeManager.instance.currentDay = day;
        rm.Load();
        Until(() => rm.IsResearching);
        Assert.Same(R("Electronics"), rm.Current);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SkillTrainingAddsExperienceAndSurvivesSaveAndLoad()
    {
        string saves = NewSaves();
        Start(saves);
        var sm = SkillManager.instance;
        var marks = Resources.Load<SkillObj>("skills/Marksmanship");
        var mech = Resources.Load<SkillObj>("skills/Mechanics");
        marks.exp = 71.9f;                          // 36 s a level: just short of level 2
        Assert.Equal(1, marks.level);

        Assert.True(sm.StartTraining(marks));
        Assert.False(sm.StartTraining(mech));       // one at a time
        sm.CancelTraining();
        Assert.False(sm.IsTraining);
        Assert.Equal(71.9f, marks.exp);

        Assert.True(sm.StartTraining(marks));
        // About 0.3 seconds of real time adds roughly 0.3 experience. That lifts 71.9 past 72 and
        // into level 2.
        Thread.Sleep(300);
        sm.CompleteTraining();
        Assert.InRange(marks.exp, 72.2f, 80f);
        Assert.Equal(2, marks.level);
        Assert.Equal(1.5f, marks.boost);

        Assert.True(sm.StartTraining(mech));        // saved while training: applied on load
        float saved = marks.exp;
        sm.Save();
        Until(() => File.Exists(Path.Combine(saves, "skills.dat")));

        Start(saves);
        sm = SkillManager.instance;
        marks = Resources.Load<SkillObj>("skills/Marksmanship");
        mech = Resources.Load<SkillObj>("skills/Mechanics");
        // Mechanics was saved mid-training, so Load adds its elapsed experience and leaves no
        // training running.
        sm.Load();
        Until(() => mech.exp > 0);
        Assert.Equal(saved, marks.exp);
        Assert.Equal(2, marks.level);
        Assert.False(sm.IsTraining);

        // a save with one skill more than the next session knows: its experience is skipped
        Assert.True(sm.StartTraining(marks));
        saved = marks.exp;
        Saves(saves, "skills.dat", sm.Save);
        Start(saves);
        sm = SkillManager.instance;
        marks = Resources.Load<SkillObj>("skills/Marksmanship");
        // Keeping only Marksmanship means the saved file lists one skill more than this session
        // has.
        BootScene.Set(sm, "allSkills", new List<SkillObj> { marks });
        sm.Load();
        Until(() => marks.exp > saved);
        Assert.Empty(Engine.Errors);
    }

    static UpgradeGroupActivator.UpgradeEntry Upgrade(GameObject target, UpgradeGroupActivator.RequirementOperator mode)
        => new UpgradeGroupActivator.UpgradeEntry
        {
            name = target.name, target = target, conditionMode = mode,
            conditions = new List<UpgradeGroupActivator.UpgradeCondition>
            {
                new UpgradeGroupActivator.UpgradeCondition { research = R("Electronics"), requiredLevel = 1 },
                new UpgradeGroupActivator.UpgradeCondition { research = R("Fortification"), requiredLevel = 1 },
            },
        };

    [Fact]
    public void UpgradesFollowResearchAtEnableNewDayAndSceneLoad()
    {
        Start();
        var workshop = new GameObject("Workshop");
        var antenna = new GameObject("Antenna");
        var go = new GameObject("Upgrades");
        // The object stays inactive while the list is set through reflection, so its enable-time
        // check sees both entries.
        go.SetActive(false);
        var activator = go.AddComponent<UpgradeGroupActivator>();
        BootScene.Set(activator, "upgrades", new List<UpgradeGroupActivator.UpgradeEntry>
            { Upgrade(workshop, UpgradeGroupActivator.RequirementOperator.All), Upgrade(antenna, UpgradeGroupActivator.RequirementOperator.Any) });
        go.SetActive(true);
        Engine.Frame();
        Assert.False(workshop.activeSelf);
        Assert.False(antenna.activeSelf);

        Research(R("Electronics"));
        // Completing a research does not trigger the check by itself. It runs again on the next
        // new day.
        Assert.False(antenna.activeSelf);            // shown on the next day's check
        NextDay();
        Assert.True(antenna.activeSelf);
        Assert.False(workshop.activeSelf);

        Research(R("Fortification"));
        Assert.False(workshop.activeSelf);
        // Reloading the level triggers the check too, without waiting for a new day.
        LevelManager.instance.LoadLevel("OutdoorsScene");
        Loaded();
        Assert.True(workshop.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void RemoteAccessLaptopOffersResearchedFunctionsAndSwitchesPanels()
    {
        Start();
        Research(R("Electronics"));
        var level = new GameObject("Level");
        var ras = BootScene.Obj(level, "RemoteAccessSystem", typeof(RemoteAccessSysten)).GetComponent<RemoteAccessSysten>();
        BootScene.Set(ras, "research", R("RemoteAccess"));
        BootScene.Set(ras, "status", R("Electronics"));
        BootScene.Set(ras, "cameras", R("SecurityCameras"));
        BootScene.Set(ras, "missions", R("FieldOperations"));
        var laptop = BootScene.Doc(level, "Laptop", "UI/RemoteAccessLaptop", typeof(RemoteAccessLaptop));
        // The laptop stays inactive while its panels are assigned. Activating it later stands for
        // picking it up.
        laptop.SetActive(false);
        var panels = new Dictionary<string, GameObject>();
        foreach (var p in new[] { "furniture", "research", "status", "cameras", "missions" })
        {
            panels[p] = BootScene.Obj(level, p);
            BootScene.Set(laptop.GetComponent<RemoteAccessLaptop>(), p, panels[p]);
        }
        Engine.Frame();

        laptop.SetActive(true);                   // the laptop is taken up
        Engine.Frame();
        Assert.True(GameManager.instance.equipUI);
        // With only Electronics researched, the menu offers Furniture and Status. The tabs for
        // Research, Cameras and Missions stay hidden until their researches are done.
        Assert.Equal(new[] { "Furniture", "Status" }, UIStandIn.Find("Menu").Children().Select(b => ((Button)b).text));
        UIStandIn.Click(ByText("Status"));
        // Clicking a tab leaves only its own panel active.
        Assert.Equal(new[] { "status" }, panels.Where(p => p.Value.activeSelf).Select(p => p.Key));
        UIStandIn.Click(ByText("Furniture"));
        Assert.Equal(new[] { "furniture" }, panels.Where(p => p.Value.activeSelf).Select(p => p.Key));

        Research(R("RemoteAccess"));
        // Turning the laptop off and on again rebuilds the menu, so the newly researched Research
        // tab appears.
        laptop.SetActive(false);
        laptop.SetActive(true);
        Engine.Frame();
        Assert.Equal(new[] { "Furniture", "Research", "Status" }, UIStandIn.Find("Menu").Children().Select(b => ((Button)b).text));
        UIStandIn.Click(ByText("Research"));
        Assert.Equal(new[] { "research" }, panels.Where(p => p.Value.activeSelf).Select(p => p.Key));
        Assert.Empty(Engine.Errors);
    }
}

/*
 * Drives the game's menus end to end: it builds the boot scene, feeds clicks, hovers, keys and
 * slider values through UIStandIn and InputStandIn, then steps frames until the expected element,
 * scene or file appears. Every test starts on a new temporary save folder through Start. Settings
 * written there are only read back by a later Start in the same test that is given the same
 * folder. Saves waits for a newer write time on a settings file, so a restart is only made after
 * that file exists. Every test ends by asserting that the engine logged no errors.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using static TestFrames;

public class MenuTests
{
    // The boot scene with its save folder, run until the main menu shows.
    static void Start(string data)
    {
        // The folder must be set before Build, because the managers the boot scene creates read
        // and write their settings files under this path. Calling Start again with the same folder
        // therefore reloads what an earlier session saved.
        Application.persistentDataPath = data;
        BootScene.Build();
        // The NewGame button is the last thing to appear on the main menu, so its presence is the
        // readiness signal.
        Until(() => Shown("NewGame"));
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each call names a different folder
    /// under the temp path. The folder itself is not created here.
    /// </summary>
    static string Fresh() => Path.Combine(Path.GetTempPath(), "menus-" + Guid.NewGuid().ToString("N"));
    static bool Shown(string name) => UIStandIn.Find(name) != null;
    static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;
    /// <summary>
    /// FindObjectsInactive.Include is needed because the pause menu object stays inactive while it
    /// is closed. Without it the lookup returns null and .gameObject throws.
    /// </summary>
    static GameObject Pause() => UnityEngine.Object.FindFirstObjectByType<UIPauseMenu>(FindObjectsInactive.Include).gameObject;
    /// <summary>
    /// The success result of GetFloat is ignored, so an unknown parameter name reads as 0 instead
    /// of failing.
    /// </summary>
    static float Mixer(string param) { AudioManager.Instance.audioMixer.GetFloat(param, out var v); return v; }

    // Runs the action and waits until it has written that save file (the write finishes on the main loop).
    static void Saves(string file, Action act)
    {
        string path = Path.Combine(Application.persistentDataPath, file);
        // A missing file counts as DateTime.MinValue, so its first write passes the wait. A file
        // left by an earlier save only passes once it is rewritten.
        var before = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        act();
        Until(() => File.Exists(path) && File.GetLastWriteTimeUtc(path) > before);
    }

    // Clicks and waits a few frames (saves and scene loads finish on the main loop).
    static void Click(string name, int frames = 2) { UIStandIn.Click(name); Engine.Frames(frames); }

    [Fact]
    public void MainMenuButtonsPlaySoundsOpenMenusLoadLevelsAndQuit()
    {
        Start(Fresh());
        Assert.True(Loaded("MainMenu"));
        var sound = AudioManager.Instance.UISource;
        Assert.False(sound.isPlaying);
        // Hovering a button starts the UI click sound on the shared UI source. The ten frames that
        // follow are expected to be enough for the clip to end.
        UIStandIn.Hover("NewGame");
        Assert.True(sound.isPlaying);
        Engine.Frames(10);
        Assert.False(sound.isPlaying);

        Click("LoadGame");
        Assert.True(Shown("LoadMenu"));
        Assert.False(Shown("NewGame"));
        Assert.True(sound.isPlaying);
        // The load menu has no Close button of its own, so the test goes back through UIManager's
        // previous-menu call.
        UIManager.instance.OpenLast(); // the load menu's way back

        // The economy and time managers stay inactive on the main menu. Continue is what switches
        // them on.
        Assert.False(EconomyManager.Instance.gameObject.activeSelf);
        Click("Continue");
        Assert.False(Shown("NewGame"));
        Assert.True(EconomyManager.Instance.gameObject.activeSelf && TimeManager.instance.gameObject.activeSelf);
        LevelManager.instance.LoadLevel("MainMenu"); // back, as the pause menu's Menu does
        Until(() => Shown("NewGame"));

        // Only one frame is stepped here, so the progress dialog is still up when it is checked,
        // before the level load finishes.
        Click("NewGame", 1);
        Assert.True(Shown("ProgressDialog"));
        Until(() => !Shown("ProgressDialog"));
        Assert.True(Loaded("OutdoorsScene"));
        Assert.False(Loaded("MainMenu"));
        Assert.True(GameManager.instance.newGame);
        Assert.False(GameManager.instance.IsMainMenu() || Shown("NewGame"));
        // The unload completes on the main loop, which is why two frames are stepped before the
        // scene is checked.
        LevelManager.instance.UnloadCurrentLevel();
        Engine.Frames(2);
        Assert.False(Loaded("OutdoorsScene"));

        LevelManager.instance.LoadLevel("MainMenu");
        Until(() => Shown("NewGame"));
        Assert.False(Engine.QuitRequested);
        Click("Exit");
        Assert.True(Engine.QuitRequested);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PauseActionStopsTimeAndTheMenuClearsInventoryAndGoesToMainMenu()
    {
        Start(Fresh());
        Click("NewGame");
        Until(() => Loaded("OutdoorsScene") && !Shown("ProgressDialog"));
        var pause = Pause();
        Assert.False(pause.activeSelf);
        // Escape toggles the pause menu: opening it sets timeScale to 0, and closing it sets
        // timeScale back to 1.
        InputStandIn.Key("escape");
        Engine.Frame();
        Assert.True(Shown("PauseMenu"));
        Assert.Equal(0f, Time.timeScale);
        InputStandIn.Key("escape");
        Engine.Frame();
        Assert.False(pause.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        InputStandIn.Key("escape");
        // Continue has to restore time just as a second Escape does.
        Click("Continue");
        Assert.False(pause.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        // The pouch is taken before leaving, so the test can check that going to the menu destroys
        // it.
        var pouch = PlayerInventory.instance.GetComponentInChildren<GridContainer>();
        InputStandIn.Key("escape");
        Click("Menu");
        Until(() => Loaded("MainMenu") && !Shown("ProgressDialog"));
        // This compares with == so that Unity's overloaded equality reports a destroyed object as
        // null. Assert.Null would see the C# reference, which is still set.
        Assert.True(pouch == null);
        Assert.True(Loaded("MainMenu"));
        Assert.False(Loaded("OutdoorsScene"));
        Assert.True(Shown("NewGame"));
        Assert.False(pause.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OptionsTabsShowTheirPanelsResetAsksAndCloseGoesBack()
    {
        Start(Fresh());
        // Options opens on the audio panel, which holds Master. Reset exists only on the Controls
        // tab.
        Click("Options");
        Assert.True(Shown("Master"));
        Assert.False(Shown("Reset") || Shown("NewGame"));
        Click("Video");
        Assert.True(Shown("FOV"));
        Assert.False(Shown("Master") || Shown("Reset"));
        Click("System");
        Assert.False(Shown("FOV") || Shown("Reset"));
        Click("Controls");
        Assert.True(Shown("CameraSensitivityX") && Shown("Reset"));

        UIStandIn.SetValue("CameraSensitivityX", "2");
        // Cancel on the confirmation must leave the changed sensitivity of 2 in place.
        Click("Reset");
        Assert.Equal("Do you wanna reset the control settings", ((Label)UIStandIn.Find("Info")).text);
        Click("Cancel");
        Assert.False(Shown("Info"));
        Assert.Equal(2f, ControlManager.instance.Settings.CameraSensX);

        Click("Close");
        Assert.True(Shown("NewGame"));
        Assert.False(Shown("Close"));

        Click("NewGame");
        Until(() => Loaded("OutdoorsScene") && !Shown("ProgressDialog"));
        InputStandIn.Key("escape");
        // When Options is opened from the pause menu, it hides that menu. Close returns to the
        // pause menu, and the game stays paused with timeScale still 0.
        Click("Options");
        Assert.False(Shown("PauseMenu"));
        Click("Close");
        Assert.True(Shown("PauseMenu"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AudioSlidersSetMixerVolumesSavedOnCloseAndLoadedAtNextStart()
    {
        string data = Fresh();
        Start(data);
        Click("Options");
        // Each entry holds a slider name, its mixer parameter and the value to set, which covers
        // both ends of the 0 to 1 range.
        var sliders = new[] { ("Master", "MasterVolume", 0.1f), ("SFX", "SFXVolume", 0.3f), ("UI", "UIVolume", 0.7f),
            ("Background", "BackgroundVolume", 1f), ("Music", "MusicVolume", 0f) };
        foreach (var (slider, param, value) in sliders)
        {
            // InvariantCulture keeps the decimal point a '.' whatever culture the test runs under.
            UIStandIn.SetValue(slider, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // The mixer holds decibels, 20·log10(v). For example 0.1 gives -20 dB and 0.7 gives
            // about -3.098 dB. These are compared to three decimals.
            Assert.Equal(Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f, Mixer(param), 3); // 0 is -80 dB, not -infinity
        }
        // Closing the options is what writes audio.dat.
        Saves("audio.dat", () => Click("Close"));

        // After the restart the mixer already holds the saved levels, before Options is opened
        // again.
        Start(data);
        foreach (var (slider, param, value) in sliders)
            Assert.Equal(Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f, Mixer(param), 3);
        Click("Options");
        Assert.Equal(0.7f, ((Slider)UIStandIn.Find("UI")).value);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void VideoSettingsReachScreenQualityCameraAndVolumeAndLoadAtNextStart()
    {
        string data = Fresh();
        Start(data);
        Click("Options");
        Click("Video");
        // Values go in as the strings a user would choose. The quality name "Performant" is
        // expected to map to quality level 0.
        var set = new[] { ("Fullscreen", "false"), ("VSync", "false"), ("Bloom", "true"), ("MotionBlur", "true"), ("FSR", "true"),
            ("VolumetricFog", "true"), ("Gamma", "0.5"), ("Brightness", "-0.25"), ("FOV", "90"), ("Resolution", "1280x720 @60Hz"),
            ("Quality", "Performant") };
        foreach (var (name, value) in set) UIStandIn.SetValue(name, value);
        // Applied checks that each choice reached its engine API: the screen, the quality level
        // and vSync, the camera's FOV and FSR flag, and the Volume profile overrides. Gamma and
        // gain are read from the w component of each.
        void Applied()
        {
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal((0, 0), (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount));
            var cam = Camera.main;
            Assert.Equal(90f, cam.fieldOfView);
            Assert.True(cam.GetComponent<HDAdditionalCameraData>().allowFidelityFX2SuperResolution);
            var profile = UnityEngine.Object.FindFirstObjectByType<Volume>().profile;
            Assert.True(profile.TryGet(out Bloom bloom) && bloom.active);
            Assert.True(profile.TryGet(out MotionBlur blur) && blur.active);
            Assert.True(profile.TryGet(out Fog fog) && fog.enableVolumetricFog.value);
            Assert.True(profile.TryGet(out LiftGammaGain lgg));
            Assert.Equal((0.5f, -0.25f), (lgg.gamma.value.w, lgg.gain.value.w));
        }
        Applied();
        Saves("video.dat", () => Click("Close"));

        Start(data);
        Until(() => Screen.width == 1280); // the file read comes back on the main loop
        Applied(); // the loaded resolution too
        Click("Options");
        Click("Video");
        Assert.Equal("1280x720 @60Hz", ((DropdownField)UIStandIn.Find("Resolution")).value);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ControlPagesListBindingsRebindWaitsForAKeyAndIsSavedUntilReset()
    {
        string data = Fresh();
        Start(data);
        Click("Options");
        Click("Controls");
        // Each binding row shows its key in a label named "KeyDisplay" followed by the entry's
        // name.
        string Key(string entry) => ((Label)UIStandIn.Find("KeyDisplay" + entry)).text;
        // Each entry gives a control page, its expected number of rows, and one entry with its
        // default key.
        var pages = new[] { ("menus", 2, "Pause", "Escape"), ("movement", 9, "LeanRight", "E"), ("weapon", 6, "Reload", "R"),
            ("inspector", 5, "InspectUp", "W"), ("placement", 7, "PitchDown", "Down Arrow") };
        foreach (var (page, rows, entry, key) in pages)
        {
            Assert.Equal(rows, UIStandIn.Find(page).childCount);
            Assert.Equal(key, Key(entry));
        }
        // A change to a sensitivity slider saves controls.dat by itself, without a Close.
        Saves("controls.dat", () => UIStandIn.SetValue("CameraSensitivityY", "3"));
        Assert.Equal(3f, ControlManager.instance.Settings.CameraSensY);

        Click("RebindPause");
        Assert.True(Shown("RebindPrompt"));
        // The rebind prompt waits for input, so the shown key stays Escape until a key is pressed.
        Assert.Equal("Escape", Key("Pause"));
        Saves("controls.dat", () =>
        {
            InputStandIn.Key("p");
            Assert.False(Shown("RebindPrompt"));
            Assert.True(Shown("RebindSuccess")); // for a second of game time, while the save goes on
        });
        Assert.Equal("P", Key("Pause"));
        // Seventy frames are expected to outlast the success notice.
        Engine.Frames(70);
        Assert.False(Shown("RebindSuccess"));

        Start(data);
        // The sensitivity becomes 3 once controls.dat has been read, so it serves as the sign that
        // the load has finished.
        Assert.True(Until(() => ControlManager.instance.Settings.CameraSensY == 3f)); // once its file has loaded
        // Pause is now bound to P, so Escape must leave the pause menu shut while P opens it.
        InputStandIn.Key("escape");
        Assert.False(Pause().activeSelf);
        InputStandIn.Key("p");
        Assert.True(Pause().activeSelf);
        InputStandIn.Key("p");
        Click("Options");
        Click("Controls");
        Assert.Equal("P", Key("Pause"));
        Click("Reset");
        // Confirming the reset restores the default bindings and a sensitivity of 1, and writes
        // the file again.
        Saves("controls.dat", () => Click("Confirm"));
        Assert.Equal("Escape", Key("Pause"));
        Assert.Equal(1f, ControlManager.instance.Settings.CameraSensY);

        // The third session reads the reset file, so Escape opens the pause menu again.
        Start(data);
        Assert.Equal(1f, ControlManager.instance.Settings.CameraSensY);
        InputStandIn.Key("escape");
        Assert.True(Pause().activeSelf);
        Assert.Empty(Engine.Errors);
    }
}

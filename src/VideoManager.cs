/*
 * Holds display and HDRP post-processing settings, applies each through a setter to Screen,
 * QualitySettings, a camera or components of a global Volume profile, and saves them in binary
 * through a FileManager. Awake fills the resolution and quality option lists. Start reads the
 * current engine state into the fields, then loads the saved file, whose values overwrite the
 * fields and are pushed back through the same setters. The fields are the shared state: getters
 * report them to the UI, and SaveVideoSettings writes them in a fixed order that LoadVideoSettings
 * must read exactly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class VideoManager : MonoBehaviour
{
    [Header("Global HDRP Volume")]
    [SerializeField] private Volume globalVolume;
    [field: SerializeField] public List<string> Resolutions { get; private set; } = new();
    /// <summary>
    /// Filled from QualitySettings.names; SetQuality uses a name's position here as the quality
    /// level index, which lines up only while the list holds just those names in order.
    /// </summary>
    [field: SerializeField] public List<string> QualityLevels { get; private set; } = new();

    [Header("Save/Load")]
    [SerializeField] private FileManager fileManager = new FileManager();

    // ------------------ PRIVATE VARIABLES ------------------
    [SerializeField] private bool fullscreen;
    [SerializeField] private bool vSync;
    [SerializeField] private bool bloom;
    /// <summary>
    /// Drives dynamic resolution and upscaling through UpdateCamera, not through a volume
    /// component.
    /// </summary>
    [SerializeField] private bool FSR;
    [SerializeField] private bool volumetricFog;
    [SerializeField] private bool motionBlur;
    [SerializeField] private string resolution;
    [SerializeField] private string quality;

    /// <summary>
    /// Written into the w component of the Lift Gamma Gain gain; gamma goes into gamma.w in the
    /// same way.
    /// </summary>
    [SerializeField] private float brightness = 0f;
    [SerializeField] private float gamma = 0f;
    [SerializeField] private float fov = 60f;

    public static VideoManager instance { get; private set; }

    void Awake()
    {
        // Every Awake overwrites the instance, so the last object to wake wins.
        instance = this;

        foreach (var res in Screen.resolutions)
            Resolutions.Add($"{res.width}x{res.height} @{res.refreshRateRatio}Hz");

        QualityLevels.AddRange(QualitySettings.names);

        if (globalVolume == null)
            Debug.LogWarning("VideoManager: Kein globalVolume referenziert.");
    }

    void Start()
    {
        fullscreen = Screen.fullScreen;
        vSync = QualitySettings.vSyncCount > 0;
        resolution = $"{Screen.currentResolution.width}x{Screen.currentResolution.height} @{Screen.currentResolution.refreshRateRatio}Hz";
        // The engine state is read before loading, so without a save file these values stay as
        // they are.
        quality = QualitySettings.names[QualitySettings.GetQualityLevel()];
        LoadVideoSettings();
    }

    // ------------------ BASIC SETTERS ------------------
    public void SetFullscreen(bool value)
    {
        fullscreen = value;
        Screen.fullScreen = value;
    }

    public void SetVSync(bool value)
    {
        vSync = value;
        QualitySettings.vSyncCount = value ? 1 : 0;
    }

    public void SetResolution(string resString)
    {
        // Returns early when the string equals the stored one, so the screen is not set again.
        if (resolution == resString) return;

        resolution = resString;

        // Example: "1920x1080 @60Hz" splits into "1920", "1080 " and "60Hz"; the height part is
        // cut at 'H' and trimmed to 1080, and the refresh rate is not passed on. A string that
        // fails to parse is still stored but not applied.
        string[] split = resString.Split(new char[] { 'x', '@' });
        if (split.Length >= 2 && int.TryParse(split[0], out int width) && int.TryParse(split[1].Split('H')[0].Trim(), out int height))
        {
            Screen.SetResolution(width, height, fullscreen);
        }
    }

    public void SetQuality(string q)
    {
        quality = q;

        int idx = QualityLevels.IndexOf(q);
        // An unknown name is stored but leaves the engine quality level unchanged.
        if (idx >= 0)
            QualitySettings.SetQualityLevel(idx);
    }

    public void SetFOV(float value)
    {
        fov = value;
        // Camera.main is null when no camera tagged MainCamera is active; then only the field
        // changes.
        if (Camera.main != null)
            Camera.main.fieldOfView = value;
    }

    public void SetBrightness(float sliderValue)
    {
        brightness = sliderValue;
        // Only the fourth component changes, so the colour channels of gain are kept; Override
        // marks the parameter as overridden.
        if (TryGet(out LiftGammaGain liftGammaGain))
        {
            Vector4 v = liftGammaGain.gain.value;
            v.w = brightness;
            liftGammaGain.gain.Override(v);
        }
    }

    public void SetGamma(float sliderValue)
    {
        gamma = sliderValue;
        if (TryGet(out LiftGammaGain liftGammaGain))
        {
            Vector4 v = liftGammaGain.gamma.value;
            v.w = gamma;
            liftGammaGain.gamma.Override(v);
        }
    }

    public void SetBloom(bool value)
    {
        bloom = value;

        if (TryGet(out Bloom bloomComponent))
        {
            // Toggles the whole volume component, not its intensity.
            bloomComponent.active = value;
        }
    }

    public void SetMotionBlur(bool value)
    {
        motionBlur = value;

        if (TryGet(out MotionBlur blurComponent))
        {
            blurComponent.active = value;
        }
    }

    public void SetFSR(bool value)
    {
        Debug.Log(value ? "FSR enabled" : "FSR disabled");
        FSR = value;

        var game = GameManager.instance;
        // Applies only to GameManager's camera; other cameras keep their settings until
        // UpdateCamera is called for them.
        if (game.Cam != null)
        {
            UpdateCamera(game.Cam);
        }
    }

    public void SetVolumetricFog(bool value)
    {
        volumetricFog = value;

        if (TryGet(out Fog fog))
        {
            fog.enableVolumetricFog.Override(value);
        }
    }

    /// <summary>
    /// A camera without HDRP's additional data gets only the plain dynamic-resolution flag. With
    /// it, FSR on enables dynamic resolution and FidelityFX super resolution with the edge-adaptive
    /// upscale filter, and FSR off switches back to TAAU.
    /// </summary>
    internal void UpdateCamera(Camera cam)
    {
        bool value = FSR;

        if (!cam.TryGetComponent(out HDAdditionalCameraData data))
        {
            cam.allowDynamicResolution = value;
            return;
        }
        data.allowDynamicResolution = value;
        data.allowFidelityFX2SuperResolution = value;

        DynamicResUpscaleFilter filter = value
            ? DynamicResUpscaleFilter.EdgeAdaptiveScalingUpres
            : DynamicResUpscaleFilter.TAAU;
        DynamicResolutionHandler.SetUpscaleFilter(cam, filter);
    }

    // ------------------ HELPERS ------------------
    private bool TryGet<T>(out T component) where T : VolumeComponent
    {
        component = null;
        // Returns false when the volume, its profile or the component is missing, so the setters
        // only store the field.
        return globalVolume != null && globalVolume.profile != null && globalVolume.profile.TryGet(out component);
    }

    // ------------------ SAVE / LOAD (FileManager) ------------------

    public async void SaveVideoSettings()
    {
        // This write order is the file format: LoadVideoSettings reads the same eleven values in
        // the same order, so a new field must go at the same position in both. Null strings are
        // stored as empty.
        await fileManager.SaveAsync(writer =>
        {
            writer.Write(fullscreen);
            writer.Write(vSync);
            writer.Write(bloom);
            writer.Write(motionBlur);
            writer.Write(brightness);
            writer.Write(gamma);
            writer.Write(fov);
            writer.Write(resolution ?? "");
            writer.Write(quality ?? "");
            writer.Write(FSR);
            writer.Write(volumetricFog);
        });

        Debug.Log("Video settings saved.");
    }

    public async void LoadVideoSettings()
    {
        if (!fileManager.Exists)
        {
            Debug.Log("No video settings file found, using defaults.");
            return;
        }

        // Read into a local rather than into resolution, because SetResolution returns early when
        // the string equals the stored value and would then skip applying it.
        string loadedResolution = resolution;
        await fileManager.LoadAsync(reader =>
        {
            fullscreen = reader.ReadBoolean();
            vSync = reader.ReadBoolean();
            bloom = reader.ReadBoolean();
            motionBlur = reader.ReadBoolean();
            brightness = reader.ReadSingle();
            gamma = reader.ReadSingle();
            fov = reader.ReadSingle();
            loadedResolution = reader.ReadString();
            quality = reader.ReadString();
            FSR = reader.ReadBoolean();
            volumetricFog = reader.ReadBoolean();
        });

        // Each loaded value goes through its setter, so the engine, camera and volume match the
        // file and not just the fields.
        SetFullscreen(fullscreen);
        SetVSync(vSync);
        SetBloom(bloom);
        SetMotionBlur(motionBlur);
        SetBrightness(brightness);
        SetGamma(gamma);
        SetFOV(fov);
        SetResolution(loadedResolution);
        SetQuality(quality);
        SetFSR(FSR);
        SetVolumetricFog(volumetricFog);
    }

    // ------------------ GETTERS ------------------
    public bool GetFullscreen() => fullscreen;
    public bool GetVSync() => vSync;
    public bool GetBloom() => bloom;
    public bool GetMotionBlur() => motionBlur;
    public float GetBrightness() => brightness;
    public float GetGamma() => gamma;
    public float GetFOV() => fov;
    public string GetResolution() => resolution;
    public string GetQuality() => quality;
    /// <summary>
    /// Returns the same value as GetGamma.
    /// </summary>
    public float GetGammaSliderValue() => gamma;
    public bool GetFSR() => FSR;
    public bool GetVolumetricFog() => volumetricFog;
}

/*
 * Plays UI sound clips and drives five exposed mixer volume parameters from linear 0..1 values. It
 * keeps the last value of each volume so it can be saved to and loaded from a binary file. Awake
 * makes the first instance the shared one and builds the clip lookup. Start then loads saved
 * settings, which pushes each volume into the mixer. Hover sounds pass a short cooldown before
 * reaching the same one-shot playback as other UI sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("Mixer")]
    public AudioMixer audioMixer;

    [Header("Audio Sources")]
    public AudioSource UISource;
    public AudioSource MusicSource;
    public AudioSource BackgroundSource;

    [Header("Clips")]
    public SoundEntry[] soundEntries;
    /// <summary>
    /// Filled in Awake from soundEntries; when two entries share a type, the later one wins.
    /// </summary>
    private Dictionary<UISoundType, AudioClip> soundDict;

    private float lastHoverTime;
    /// <summary>
    /// Minimum gap in seconds between hover sounds, measured in unscaled time so it still works
    /// when the time scale is zero.
    /// </summary>
    private float hoverCooldown = 0.07f;

    [Header("Save/Load")]
    [SerializeField] private FileManager fileManager = new FileManager();

    // Saved volumes
    private float savedMasterVolume = 0.5f;
    private float savedSFXVolume = 0.5f;
    private float savedUIVolume = 0.5f;
    private float savedBackgroundVolume = 0.5f;
    private float savedMusicVolume = 0.5f;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        soundDict = new Dictionary<UISoundType, AudioClip>();
        foreach (var entry in soundEntries)
            soundDict[entry.type] = entry.clip;
    }

    private void Start()
    {
        LoadAudioSettings();
    }

    public void Play(UISoundType type)
    {
        if (soundDict.TryGetValue(type, out var clip) && clip != null)
            UISource.PlayOneShot(clip);
    }

    public void PlayHover(UISoundType type)
    {
        // Example: hovers at 1.00 s and 1.05 s produce one sound, since 0.05 is under 0.07; the
        // dropped call does not move lastHoverTime.
        if (Time.unscaledTime - lastHoverTime < hoverCooldown) return;
        lastHoverTime = Time.unscaledTime;
        Play(type);
    }

    #region Volume Setters
    public void SetMasterVolume(float volume)
    {
        savedMasterVolume = volume;
        SetVolume("MasterVolume", volume);
    }

    public void SetSFXVolume(float volume)
    {
        savedSFXVolume = volume;
        SetVolume("SFXVolume", volume);
    }

    public void SetUIVolume(float volume)
    {
        savedUIVolume = volume;
        SetVolume("UIVolume", volume);
    }

    public void SetBackgroundVolume(float volume)
    {
        savedBackgroundVolume = volume;
        SetVolume("BackgroundVolume", volume);
    }

    public void SetMusicVolume(float volume)
    {
        savedMusicVolume = volume;
        SetVolume("MusicVolume", volume);
    }

    private void SetVolume(string exposedParam, float volume)
    {
        // Converts linear gain to decibels: 0.5 gives about -6 dB and 1 gives 0 dB, while 0 is
        // clamped to 0.0001 so the log stays finite, giving -80 dB.
        float dB = Mathf.Log10(Mathf.Clamp(volume, 0.0001f, 1f)) * 20f;
        audioMixer.SetFloat(exposedParam, dB);

        Debug.Log($"{exposedParam} volume set to {volume} ({dB} dB)");
    }
    #endregion

    #region Save/Load
    public async void SaveAudioSettings()
    {
        // Writes five floats in a fixed order that LoadAudioSettings reads back in the same order;
        // changing one requires changing the other.
        await fileManager.SaveAsync(writer =>
        {
            writer.Write(savedMasterVolume);
            writer.Write(savedSFXVolume);
            writer.Write(savedUIVolume);
            writer.Write(savedBackgroundVolume);
            writer.Write(savedMusicVolume);
        });
    }

    public async void LoadAudioSettings()
    {
        // Without a file the saved fields keep their initial 0.5 values.
        if (!fileManager.Exists)
        {
            Debug.Log("No audio settings file found, using defaults.");
            return;
        }

        float master = 0f, sfx = 0f, ui = 0f, background = 0f, music = 0f;

        await fileManager.LoadAsync(reader =>
        {
            master = reader.ReadSingle();
            sfx = reader.ReadSingle();
            ui = reader.ReadSingle();
            background = reader.ReadSingle();
            music = reader.ReadSingle();
        });

        savedMasterVolume = master;
        savedSFXVolume = sfx;
        savedUIVolume = ui;
        savedBackgroundVolume = background;
        savedMusicVolume = music;

        // Each setter stores the value again and converts it to decibels for the mixer; this runs
        // only after the awaited load has finished.
        SetMasterVolume(master);
        SetSFXVolume(sfx);
        SetUIVolume(ui);
        SetBackgroundVolume(background);
        SetMusicVolume(music);
    }
    #endregion

    #region Getters
    public float GetSavedMasterVolume() => savedMasterVolume;
    public float GetSavedSFXVolume() => savedSFXVolume;
    public float GetSavedUIVolume() => savedUIVolume;
    public float GetSavedBackgroundVolume() => savedBackgroundVolume;
    public float GetSavedMusicVolume() => savedMusicVolume;
    #endregion
}

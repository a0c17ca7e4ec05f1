/*
 * While enabled, mounts the audio settings document's root in the parent document's "Container"
 * and binds five volume sliders to the AudioManager singleton. Disabling empties the container and
 * saves the settings. Saved values load without notification, so opening the panel calls no
 * setters. Change callbacks then apply each user change live.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIAudioControl : MonoBehaviour
{

    [SerializeField] private UIDocument parentDocument;
    [SerializeField] private UIDocument audioDocument;

    void OnEnable()
    {
        var container = parentDocument.rootVisualElement.Q("Container");
        // Clearing first removes whatever panel was shown, so only the audio panel remains.
        container.Clear();
        container.Add(audioDocument.rootVisualElement);

        BindSliders();
    }

    void OnDisable()
    {
        var container = parentDocument.rootVisualElement.Q("Container");
        // This detaches the audio root again; persisting happens here, not on each slider change.
        container.Clear();

        AudioManager.Instance.SaveAudioSettings();
    }

    private void BindSliders()
    {
        var root = audioDocument.rootVisualElement;

        var master   = root.Q<Slider>("Master");
        var sfx      = root.Q<Slider>("SFX");
        var ui       = root.Q<Slider>("UI");
        var bg       = root.Q<Slider>("Background");
        var music    = root.Q<Slider>("Music");

        // Values are set before callbacks are registered, so loading triggers no volume setter.
        master.SetValueWithoutNotify(AudioManager.Instance.GetSavedMasterVolume());
        sfx.SetValueWithoutNotify(AudioManager.Instance.GetSavedSFXVolume());
        ui.SetValueWithoutNotify(AudioManager.Instance.GetSavedUIVolume());
        bg.SetValueWithoutNotify(AudioManager.Instance.GetSavedBackgroundVolume());
        music.SetValueWithoutNotify(AudioManager.Instance.GetSavedMusicVolume());

        // Each change applies its volume at once; nothing is saved until OnDisable.
        master.RegisterValueChangedCallback(evt => AudioManager.Instance.SetMasterVolume(evt.newValue));
        sfx.RegisterValueChangedCallback(evt => AudioManager.Instance.SetSFXVolume(evt.newValue));
        ui.RegisterValueChangedCallback(evt => AudioManager.Instance.SetUIVolume(evt.newValue));
        bg.RegisterValueChangedCallback(evt => AudioManager.Instance.SetBackgroundVolume(evt.newValue));
        music.RegisterValueChangedCallback(evt => AudioManager.Instance.SetMusicVolume(evt.newValue));
    }
}

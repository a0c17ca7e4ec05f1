/*
 * Shows the video settings page. On enable it places the video document's root in the parent
 * document's Container and loads each toggle, slider and dropdown from VideoManager. It then
 * registers callbacks that pass every later change straight to the matching VideoManager setter.
 * Disabling clears the Container and calls SaveVideoSettings, so changes apply live but are saved
 * only when the page is disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class UIVideoControl : MonoBehaviour
{
    [SerializeField] private UIDocument parentDocument;
    [SerializeField] private UIDocument videoDocument;

    private void OnEnable()
    {
        VisualElement container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();
        container.Add(videoDocument.rootVisualElement);

        var videoRoot = videoDocument.rootVisualElement;

        var fullscreen = videoRoot.Q<Toggle>("Fullscreen");
        var vsync = videoRoot.Q<Toggle>("VSync");
        var bloom = videoRoot.Q<Toggle>("Bloom");
        var motionBlur = videoRoot.Q<Toggle>("MotionBlur");
        var gamma = videoRoot.Q<Slider>("Gamma");
        var brightness = videoRoot.Q<Slider>("Brightness");
        var fov = videoRoot.Q<Slider>("FOV");
        var fsr = videoRoot.Q<Toggle>("FSR");
        var volumetricFog = videoRoot.Q<Toggle>("VolumetricFog");

        // Values are filled before the callbacks are registered and without notification, so
        // loading saved settings sends nothing back to VideoManager.
        fullscreen.SetValueWithoutNotify(VideoManager.instance.GetFullscreen());
        vsync.SetValueWithoutNotify(VideoManager.instance.GetVSync());
        bloom.SetValueWithoutNotify(VideoManager.instance.GetBloom());
        motionBlur.SetValueWithoutNotify(VideoManager.instance.GetMotionBlur());

        brightness.SetValueWithoutNotify(VideoManager.instance.GetBrightness());
        // Gamma is read through GetGammaSliderValue, while changes go to SetGamma as the raw
        // slider value.
        gamma.SetValueWithoutNotify(VideoManager.instance.GetGammaSliderValue());
        fov.SetValueWithoutNotify(VideoManager.instance.GetFOV());
        fsr.SetValueWithoutNotify(VideoManager.instance.GetFSR());
        volumetricFog.SetValueWithoutNotify(VideoManager.instance.GetVolumetricFog());

        fullscreen.RegisterValueChangedCallback(evt => VideoManager.instance.SetFullscreen(evt.newValue));
        vsync.RegisterValueChangedCallback(evt => VideoManager.instance.SetVSync(evt.newValue));
        bloom.RegisterValueChangedCallback(evt => VideoManager.instance.SetBloom(evt.newValue));
        motionBlur.RegisterValueChangedCallback(evt => VideoManager.instance.SetMotionBlur(evt.newValue));

        brightness.RegisterValueChangedCallback(evt => VideoManager.instance.SetBrightness(evt.newValue));
        gamma.RegisterValueChangedCallback(evt => VideoManager.instance.SetGamma(evt.newValue));
        fov.RegisterValueChangedCallback(evt => VideoManager.instance.SetFOV(evt.newValue));
        fsr.RegisterValueChangedCallback(evt => VideoManager.instance.SetFSR(evt.newValue));
        volumetricFog.RegisterValueChangedCallback(evt => VideoManager.instance.SetVolumetricFog(evt.newValue));

        var resolutionDropdown = videoRoot.Q<DropdownField>("Resolution");
        var qualityDropdown = videoRoot.Q<DropdownField>("Quality");

        // Choices must be set before the saved values are checked against them below.
        resolutionDropdown.choices = VideoManager.instance.Resolutions;
        qualityDropdown.choices = VideoManager.instance.QualityLevels;

        var savedResolution = VideoManager.instance.GetResolution();
        // A saved resolution missing from the choices falls back to the first choice, or to null
        // when the list is empty; quality follows the same rule below.
        resolutionDropdown.SetValueWithoutNotify(
            resolutionDropdown.choices.Contains(savedResolution)
                ? savedResolution
                : resolutionDropdown.choices.FirstOrDefault()
        );

        var savedQuality = VideoManager.instance.GetQuality();
        qualityDropdown.SetValueWithoutNotify(
            qualityDropdown.choices.Contains(savedQuality)
                ? savedQuality
                : qualityDropdown.choices.FirstOrDefault()
        );

        resolutionDropdown.RegisterValueChangedCallback(evt =>
        {
            VideoManager.instance.SetResolution(evt.newValue);
        });

        qualityDropdown.RegisterValueChangedCallback(evt =>
        {
            VideoManager.instance.SetQuality(evt.newValue);
        });
    }

    private void OnDisable()
    {
        VisualElement container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();

        VideoManager.instance.SaveVideoSettings();
    }
}

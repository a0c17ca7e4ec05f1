/*
 * Extension methods that reach the root VisualElement of a UIDocument from the document itself, a
 * GameObject, or any Component, and attach UI sound playback to element events through
 * AudioManager.
 */
using UnityEngine;
using UnityEngine.UIElements;

public static class UIToolkitExtension
{
    public static VisualElement GetRoot(this UIDocument document)
    {
        return document.rootVisualElement;
    }

    /// <summary>
    /// Requires a UIDocument on the same GameObject.
    /// </summary>
    public static VisualElement GetRoot(this GameObject obj)
    {
        return obj.GetComponent<UIDocument>().GetRoot();
    }

    public static VisualElement GetRoot(this Component component)
    {
        return component.GetComponent<UIDocument>().GetRoot();
    }

    public static void Click(this VisualElement element)
    {
        // The AudioManager instance is captured when the callback is registered, not when the
        // click happens.
        var audio = AudioManager.Instance;
        // Each call adds another callback, so calling Click twice on one element plays the sound
        // twice per click.
        element.RegisterCallback<ClickEvent>(evt => audio.Play(UISoundType.ButtonClick));
    }

    public static void Hover(this VisualElement element)
    {
        var audio = AudioManager.Instance;
        element.RegisterCallback<PointerEnterEvent>(evt => audio.Play(UISoundType.ButtonHover));
    }

    public static void Confirm(this VisualElement element)
    {
        var audio = AudioManager.Instance;
        element.RegisterCallback<ClickEvent>(evt => audio.Play(UISoundType.Confirm));
    }

    public static void Cancel(this VisualElement element)
    {
        var audio = AudioManager.Instance;
        element.RegisterCallback<ClickEvent>(evt => audio.Play(UISoundType.Cancel));
    }
}

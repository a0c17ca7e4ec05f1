// Stand-in for Unity's UnityEngine.InputSystem (Mouse.current and its controls): not Unity's code, written from the game's calls.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The one mouse; its controls read the values that InputStandIn sets.</summary>
    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control("<Mouse>/position");
        public Vector2Control delta { get; } = new Vector2Control("<Mouse>/delta");
        public Vector2Control scroll { get; } = new Vector2Control("<Mouse>/scroll");
        public ButtonControl leftButton { get; } = new ButtonControl("<Mouse>/leftButton");
        public ButtonControl rightButton { get; } = new ButtonControl("<Mouse>/rightButton");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class Vector2Control
    {
        internal Vector2Control(string path) { this.path = path; }
        public string path { get; }
        public Vector2 ReadValue() => InputStandIn.Read(path);
    }

    public sealed class ButtonControl
    {
        internal ButtonControl(string path) { this.path = path; }
        public string path { get; }
        public float ReadValue() => InputStandIn.Read(path).magnitude;
        public bool isPressed => ReadValue() >= 0.5f;
    }
}

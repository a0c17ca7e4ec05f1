// Stand-in for the keyboard and mouse of a Unity player (not a Unity API): the host and the tests type through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Input without hardware. Controls are named by Unity's control paths ("&lt;Keyboard&gt;/k", "&lt;Mouse&gt;/position");
    /// a control change re-reads every enabled action bound to it. Actions can also be driven directly.
    /// </summary>
    public static class InputStandIn
    {
        static readonly Dictionary<string, Vector2> s_Controls = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Started and performed, then canceled at once ("Map/Action" or "Action"). False when the action is disabled.</summary>
        public static bool Press(InputActionAsset asset, string action, float value = 1f)
        {
            var a = Find(asset, action);
            if (!a.enabled) return false;
            a.SetValue(new Vector2(value, 0f));
            a.SetValue(Vector2.zero);
            return true;
        }

        /// <summary>Holds a button down (value 1) until Hold(.., false).</summary>
        public static bool Hold(InputActionAsset asset, string action, bool held) => Value(asset, action, held ? new Vector2(1f, 0f) : Vector2.zero);

        /// <summary>Sets the value of an axis (x) or vector action and keeps it; zero ends it (canceled).</summary>
        public static bool Value(InputActionAsset asset, string action, Vector2 value)
        {
            var a = Find(asset, action);
            if (!a.enabled) return false;
            a.SetValue(value);
            return true;
        }

        /// <summary>
        /// A key typed in ("&lt;Keyboard&gt;/k"; a bare "k" means the keyboard): it completes a pending interactive
        /// rebinding, else it is pressed and released on every enabled action bound to it. False when nothing took it.
        /// </summary>
        public static bool Key(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath)) return false;
            if (!controlPath.StartsWith("<")) controlPath = "<Keyboard>/" + controlPath;
            var pending = InputActionRebindingExtensions.RebindingOperation.s_Pending;
            if (pending != null && pending.Offer(controlPath)) return true;
            bool any = InputAction.s_Enabled.Any(a => a.Uses(controlPath));
            SetControl(controlPath, new Vector2(1f, 0f));
            SetControl(controlPath, Vector2.zero);
            return any;
        }

        /// <summary>Sets a control's value and keeps it (a held key: (1,0)); bound actions follow.</summary>
        public static void SetControl(string controlPath, Vector2 value)
        {
            s_Controls[controlPath] = value;
            foreach (var a in InputAction.s_Enabled.Where(a => a.Uses(controlPath)).ToList()) a.Evaluate();
        }

        public static Vector2 MousePosition { get => Read("<Mouse>/position"); set => SetControl("<Mouse>/position", value); }
        public static Vector2 MouseScroll { get => Read("<Mouse>/scroll"); set => SetControl("<Mouse>/scroll", value); }

        /// <summary>Forgets control values, enabled actions and a pending rebinding (for Engine.Reset / a new test).</summary>
        public static void Reset()
        {
            s_Controls.Clear();
            InputAction.s_Enabled.Clear();
            InputActionRebindingExtensions.RebindingOperation.s_Pending = null;
        }

        /// <summary>A control's value; "/x", "/y", "/up", "/down", "/left", "/right" read a part of a vector control.</summary>
        internal static Vector2 Read(string path)
        {
            if (string.IsNullOrEmpty(path)) return Vector2.zero;
            if (s_Controls.TryGetValue(path, out var v)) return v;
            int slash = path.LastIndexOf('/');
            if (slash <= 0 || path.IndexOf('/') == slash) return Vector2.zero;
            var p = Read(path.Substring(0, slash));
            switch (path.Substring(slash + 1).ToLowerInvariant())
            {
                case "x": return new Vector2(p.x, 0f);
                case "y": return new Vector2(p.y, 0f);
                case "up": return new Vector2(Math.Max(0f, p.y), 0f);
                case "down": return new Vector2(Math.Max(0f, -p.y), 0f);
                case "left": return new Vector2(Math.Max(0f, -p.x), 0f);
                case "right": return new Vector2(Math.Max(0f, p.x), 0f);
                default: return Vector2.zero;
            }
        }

        static InputAction Find(InputActionAsset asset, string action)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            return asset.FindAction(action) ?? throw new ArgumentException($"No input action '{action}' in '{asset.name}'", nameof(action));
        }
    }
}

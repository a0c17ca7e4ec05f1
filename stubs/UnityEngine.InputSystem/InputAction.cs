// Stand-in for Unity's UnityEngine.InputSystem (InputAction, its phases, callbacks and binding overrides): not Unity's code, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An action with its bindings. Its value is a Vector2 (x alone for buttons and axes); it comes from the
    /// controls its bindings name (see InputStandIn) or is set on the action directly by InputStandIn.
    /// </summary>
    public sealed class InputAction
    {
        /// <summary>
        /// Fixed here; Unity takes the default press point from its input settings and can change
        /// it per binding with a Press interaction.
        /// </summary>
        const float PressPoint = 0.5f;
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        InputActionPhase m_Phase = InputActionPhase.Waiting;
        Vector2 m_Value;

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? m_Phase : InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name ?? "";
            this.type = type;
            if (binding != null) m_Bindings.Add(new InputBinding(binding, this.name) { id = Guid.NewGuid() });
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            m_Phase = InputActionPhase.Waiting;
            s_Enabled.Add(this);
        }

        /// <summary>An action in progress is canceled first, as Unity does.</summary>
        public void Disable()
        {
            if (!enabled) return;
            SetValue(Vector2.zero);
            enabled = false;
            s_Enabled.Remove(this);
        }

        // ---- reading ----
        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, this);

        internal static TValue Convert<TValue>(Vector2 v, InputAction a) where TValue : struct
        {
            // Here a float or double reads x even from a Vector2 action; Unity throws when the
            // requested type differs from the bound control's value type.
            if (typeof(TValue) == typeof(float)) return (TValue)(object)v.x;
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (typeof(TValue) == typeof(double)) return (TValue)(object)(double)v.x;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{a}' ({a?.expectedControlType})");
        }

        // ---- the value changes: started / performed / canceled ----
        internal void SetValue(Vector2 v)
        {
            if (!enabled) return;
            Vector2 old = m_Value;
            if (old == v) return;
            m_Value = v;
            bool wasActive = old.sqrMagnitude > 0f, isActive = v.sqrMagnitude > 0f;
            bool wasPressed = old.magnitude >= PressPoint, isPressed = v.magnitude >= PressPoint;

            if (type == InputActionType.PassThrough) { Fire(InputActionPhase.Performed, v); m_Phase = InputActionPhase.Waiting; return; }
            if (!wasActive && isActive) Fire(InputActionPhase.Started, v);
            if (type == InputActionType.Button ? !wasPressed && isPressed : isActive) Fire(InputActionPhase.Performed, v);
            if (wasActive && !isActive) { Fire(InputActionPhase.Canceled, v); m_Phase = InputActionPhase.Waiting; }
        }

        void Fire(InputActionPhase p, Vector2 v)
        {
            m_Phase = p;
            var handler = p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled;
            if (handler == null) return;
            var ctx = new CallbackContext(this, p, v);
            foreach (Action<CallbackContext> h in handler.GetInvocationList()) Engine.Safe(() => h(ctx));
        }

        /// <summary>Reads the controls of every binding; the strongest binding gives the value.</summary>
        internal void Evaluate()
        {
            Vector2 best = Vector2.zero;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                Vector2 v = b.isComposite ? Composite(i) : InputStandIn.Read(b.effectivePath);
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            SetValue(best);
        }

        Vector2 Composite(int index)
        {
            float Part(string part)
            {
                float m = 0f;
                for (int i = index + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
                    if (string.Equals(m_Bindings[i].name, part, StringComparison.OrdinalIgnoreCase))
                        m = Math.Max(m, InputStandIn.Read(m_Bindings[i].effectivePath).magnitude);
                return m;
            }
            string kind = (m_Bindings[index].path ?? "").ToLowerInvariant();
            if (kind == "1daxis" || kind == "axis") return new Vector2(Part("positive") - Part("negative"), 0f);
            if (kind == "2dvector" || kind == "dpad")
            {
                // Parts keep their analog strength, and the vector is shortened only past length
                // 1; Unity's 2DVector by default counts each part as pressed or not and normalizes
                // the result.
                var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                return v.magnitude > 1f ? v.normalized : v;
            }
            // Other composite kinds, such as Unity's modifier composites, read as zero here.
            return Vector2.zero;
        }

        /// <summary>True when a binding (or a composite part) of this action reads the given control or one inside it.</summary>
        internal bool Uses(string controlPath) => m_Bindings.Any(b => !b.isComposite && Related(b.effectivePath, controlPath));

        static bool Related(string a, string b) => !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) &&
            (string.Equals(a, b, StringComparison.OrdinalIgnoreCase) ||
             a.StartsWith(b + "/", StringComparison.OrdinalIgnoreCase) || b.StartsWith(a + "/", StringComparison.OrdinalIgnoreCase));

        // ---- display strings ----
        /// <summary>A composite shows its parts joined by "/", e.g. "W/A/S/D".</summary>
        public string GetBindingDisplayString(int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            if (bindingIndex < 0 || bindingIndex >= m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            if (!m_Bindings[bindingIndex].isComposite) return m_Bindings[bindingIndex].ToDisplayString(options);
            var parts = new List<InputBinding>();
            for (int i = bindingIndex + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++) parts.Add(m_Bindings[i]);
            string[] order = { "up", "left", "down", "right" }; // a 2D vector reads "W/A/S/D"
            return string.Join("/", parts.OrderBy(b => Array.IndexOf(order, (b.name ?? "").ToLowerInvariant())).Select(b => b.ToDisplayString(options)));
        }

        /// <summary>Every binding (of the group, if given), joined by " | ".</summary>
        public string GetBindingDisplayString(InputBinding.DisplayStringOptions options = default, string group = null)
        {
            var shown = new List<string>();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                if (m_Bindings[i].isPartOfComposite) continue;
                if (group != null && !new InputBinding { groups = group }.Matches(m_Bindings[i])) continue;
                string s = GetBindingDisplayString(i, options);
                if (s.Length > 0) shown.Add(s);
            }
            return string.Join(" | ", shown);
        }

        // ---- overrides ----
        /// <summary>The fields set in <paramref name="binding"/> select bindings (see InputBinding.Matches); they get its overridePath.</summary>
        public void ApplyBindingOverride(InputBinding binding)
        {
            for (int i = 0; i < m_Bindings.Count; i++)
                if (binding.Matches(m_Bindings[i])) SetOverride(i, binding.overridePath);
        }

        public void ApplyBindingOverride(int bindingIndex, string path) => SetOverride(bindingIndex, path);
        public void ApplyBindingOverride(int bindingIndex, InputBinding binding) => SetOverride(bindingIndex, binding.overridePath);
        public void RemoveAllBindingOverrides() { for (int i = 0; i < m_Bindings.Count; i++) SetOverride(i, null); }

        internal void SetOverride(int index, string path)
        {
            if (index < 0 || index >= m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(index));
            var b = m_Bindings[index];
            b.overridePath = path;
            m_Bindings[index] = b;
            if (enabled) Evaluate();
        }

        /// <summary>Starts nothing by itself: call Start() on the result; the next key typed (InputStandIn.Key) completes it.</summary>
        public InputActionRebindingExtensions.RebindingOperation PerformInteractiveRebinding(int bindingIndex = -1)
            => new InputActionRebindingExtensions.RebindingOperation(this, bindingIndex);

        /// <summary>What a callback receives: the action, the phase, and the value at that moment.</summary>
        public readonly struct CallbackContext
        {
            readonly Vector2 m_Value;
            internal CallbackContext(InputAction action, InputActionPhase phase, Vector2 value) { this.action = action; this.phase = phase; m_Value = value; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, action);
        }
    }
}

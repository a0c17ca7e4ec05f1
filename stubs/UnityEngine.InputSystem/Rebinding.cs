// Stand-in for Unity's UnityEngine.InputSystem (interactive rebinding): not Unity's code, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// Waits, once started, for the next key typed in (InputStandIn.Key): that key becomes the override path of
        /// the target binding (the given index, else the action's first binding that is not a composite).
        /// </summary>
        public sealed class RebindingOperation : IDisposable
        {
            internal static RebindingOperation s_Pending;

            readonly List<string> m_Excluded = new List<string>();
            readonly List<string> m_CancelWith = new List<string>();
            Action<RebindingOperation> m_OnComplete, m_OnCancel;
            int m_BindingIndex;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; m_BindingIndex = bindingIndex; }

            public InputAction action { get; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }
            /// <summary>The control path that completed the operation.</summary>
            public string selectedControlPath { get; private set; }

            public RebindingOperation WithTargetBinding(int bindingIndex) { m_BindingIndex = bindingIndex; return this; }
            /// <summary>A path or a device ("&lt;Mouse&gt;") whose controls are ignored.</summary>
            public RebindingOperation WithControlsExcluding(string path) { m_Excluded.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string path) { m_CancelWith.Add(path); return this; }
            /// <summary>No second control can come in the stand-in: the first match completes at once.</summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (s_Pending != null && s_Pending != this) s_Pending.Cancel();
                started = true; completed = canceled = false;
                s_Pending = this;
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true; started = false;
                if (s_Pending == this) s_Pending = null;
                if (m_OnCancel != null) Engine.Safe(() => m_OnCancel(this));
            }

            public void Dispose() { if (s_Pending == this) s_Pending = null; started = false; }

            static bool Under(string path, string prefix) =>
                string.Equals(path, prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);

            /// <summary>A key typed while pending: false when it is excluded (the operation keeps waiting).</summary>
            internal bool Offer(string path)
            {
                if (m_CancelWith.Any(c => Under(path, c))) { Cancel(); return true; }
                if (m_Excluded.Any(c => Under(path, c))) return false;
                int index = m_BindingIndex;
                if (index < 0) index = action.m_Bindings.FindIndex(b => !b.isComposite);
                if (index < 0) return false;
                selectedControlPath = path;
                action.ApplyBindingOverride(index, path);
                completed = true; started = false;
                if (s_Pending == this) s_Pending = null;
                if (m_OnComplete != null) Engine.Safe(() => m_OnComplete(this));
                return true;
            }
        }
    }
}

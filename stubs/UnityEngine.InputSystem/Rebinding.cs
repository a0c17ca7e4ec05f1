// Stand-in for Unity's UnityEngine.InputSystem (interactive rebinding): not Unity's code, written from the game's calls.
using System;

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

            Action<RebindingOperation> m_OnComplete;
            readonly int m_BindingIndex;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; m_BindingIndex = bindingIndex; }

            public InputAction action { get; }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }

            public RebindingOperation Start() { s_Pending = this; return this; }

            public void Dispose() { if (s_Pending == this) s_Pending = null; }

            /// <summary>A key typed while pending: false when the action has no binding to take it.</summary>
            internal bool Offer(string path)
            {
                int index = m_BindingIndex;
                if (index < 0) index = action.m_Bindings.FindIndex(b => !b.isComposite);
                if (index < 0) return false;
                action.ApplyBindingOverride(index, path);
                if (s_Pending == this) s_Pending = null;
                if (m_OnComplete != null) Engine.Safe(() => m_OnComplete(this));
                return true;
            }
        }
    }
}

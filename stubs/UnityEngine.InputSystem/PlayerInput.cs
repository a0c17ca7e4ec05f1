// Stand-in for Unity's UnityEngine.InputSystem (PlayerInput invoking Unity events): not Unity's code, written from the game's calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds the actions; while enabled it enables them and forwards each started/performed/canceled to the
    /// ActionEvent of that action, where the scene (here: the host) adds the game's handlers.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            public ActionEvent() { }
            public ActionEvent(InputAction action) { actionId = action.id.ToString(); actionName = action.ToString(); }
            public string actionId { get; set; }
            /// <summary>"Map/Action".</summary>
            public string actionName { get; set; }
        }

        [SerializeField] InputActionAsset m_Actions;
        readonly List<ActionEvent> m_ActionEvents = new List<ActionEvent>();
        readonly List<InputAction> m_Hooked = new List<InputAction>();
        bool m_Active;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value) return;
                if (m_Active) Deactivate();
                m_Actions = value;
                Hook();
                if (m_Active) Activate();
            }
        }

        /// <summary>One event per action of the asset (made when the actions are set).</summary>
        public IReadOnlyList<ActionEvent> actionEvents { get { Hook(); return m_ActionEvents; } }

        void OnEnable() { m_Active = true; Hook(); Activate(); }
        void OnDisable() { Deactivate(); m_Active = false; }

        void Activate() { if (m_Actions != null) m_Actions.Enable(); }
        void Deactivate() { if (m_Actions != null) m_Actions.Disable(); }

        void Hook()
        {
            var now = m_Actions != null ? m_Actions.ToList() : new List<InputAction>();
            if (now.SequenceEqual(m_Hooked)) return;
            foreach (var a in m_Hooked) { a.started -= Forward; a.performed -= Forward; a.canceled -= Forward; }
            m_Hooked.Clear();
            m_ActionEvents.Clear();
            foreach (var a in now)
            {
                a.started += Forward; a.performed += Forward; a.canceled += Forward;
                m_Hooked.Add(a);
                m_ActionEvents.Add(new ActionEvent(a));
            }
        }

        void Forward(InputAction.CallbackContext context)
        {
            if (!isActiveAndEnabled) return;
            string id = context.action.id.ToString();
            m_ActionEvents.FirstOrDefault(e => e.actionId == id)?.Invoke(context);
        }
    }
}

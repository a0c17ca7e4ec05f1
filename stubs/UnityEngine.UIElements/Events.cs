// Stand-in for Unity's UnityEngine.UIElements events (EventBase, pointer/click/change events, dispatch, pointer
// capture): not Unity's code, written from the game's calls. An event trickles down from the top-most ancestor to
// the target and bubbles back up; an event sent while another is being handled waits for it, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public abstract class EventBase
    {
        public IEventHandler target { get; internal set; }
        public IEventHandler currentTarget { get; internal set; }
        internal bool stopped;
        public void StopPropagation() => stopped = true;
        internal virtual bool bubbles => true;
    }

    /// <summary>Pointer events (the mouse is pointer 0, the left button 0). position is in panel space.</summary>
    public abstract class PointerEventBase : EventBase
    {
        public Vector2 position { get; internal set; }
        public int button { get; internal set; }
        public int pointerId { get; internal set; }
    }

    public class ClickEvent : PointerEventBase { }
    public class PointerDownEvent : PointerEventBase { }
    public class PointerMoveEvent : PointerEventBase { }
    public class PointerUpEvent : PointerEventBase { }
    public class PointerEnterEvent : PointerEventBase { internal override bool bubbles => false; }

    public class PointerCaptureOutEvent : EventBase
    {
        public int pointerId { get; internal set; }
        internal override bool bubbles => false;
    }

    public class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; internal set; }
        public T newValue { get; internal set; }
    }

    internal static class EventDispatcher
    {
        static readonly Queue<(VisualElement target, EventBase evt)> queue = new();
        static readonly Dictionary<int, VisualElement> captures = new();
        static bool busy;

        internal static VisualElement Captured(int pointerId)
            => captures.TryGetValue(pointerId, out var e) && e.panel != null ? e : null;

        internal static void Capture(int pointerId, VisualElement element)
        {
            var old = Captured(pointerId);
            if (element == null) captures.Remove(pointerId); else captures[pointerId] = element;
            if (old != null && old != element) Send(old, new PointerCaptureOutEvent { pointerId = pointerId });
        }

        /// <summary>Events to elements outside a panel are dropped, as in Unity.</summary>
        internal static void Send(VisualElement target, EventBase evt)
        {
            if (target == null || evt == null || target.panel == null) return;
            queue.Enqueue((target, evt));
            if (busy) return;
            busy = true;
            try { while (queue.Count > 0) { var (t, e) = queue.Dequeue(); Dispatch(t, e); } }
            finally { busy = false; }
        }

        static void Dispatch(VisualElement target, EventBase evt)
        {
            evt.target = target;
            var path = new List<VisualElement>();
            for (var p = target.parent; p != null; p = p.parent) path.Add(p);
            if (evt.bubbles)
                for (int i = path.Count - 1; i >= 0 && !evt.stopped; i--) Invoke(path[i], evt, TrickleDown.TrickleDown);
            if (!evt.stopped) Invoke(target, evt, null);
            if (evt.bubbles)
                foreach (var p in path) { if (evt.stopped) break; Invoke(p, evt, TrickleDown.NoTrickleDown); }
            evt.currentTarget = null;
        }

        static void Invoke(VisualElement element, EventBase evt, TrickleDown? phase)
        {
            if (evt is PointerEventBase && !element.enabledInHierarchy) return;   // disabled elements get no pointer events
            var type = evt.GetType();
            foreach (var c in element.callbacks.ToArray())
            {
                if (c.type != type || (phase != null && c.phase != phase)) continue;
                evt.currentTarget = element;
                Engine.Safe(() => c.call(evt));
            }
        }
    }
}

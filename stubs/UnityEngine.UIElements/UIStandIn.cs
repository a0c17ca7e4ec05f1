// Stand-in helper (not a Unity API) for UnityEngine.UIElements: lets the host and the tests act as a user on the
// shown UI documents: find an element by name, click it, set a value, use the pointer, print the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public static class UIStandIn
    {
        /// <summary>The enabled documents whose root is still on its panel (not moved into another tree), lowest sortingOrder first.</summary>
        public static IEnumerable<UIDocument> Documents()
            => Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.InstanceID)
                .Where(d => d.rootVisualElement?.ownPanel != null)
                .OrderBy(d => d.sortingOrder).ToList();

        /// <summary>Shown: in an enabled document, the element and all its ancestors displayed, and the element visible.</summary>
        public static bool IsShown(VisualElement e)
        {
            if (e == null || e.panel == null || !e.visible) return false;
            for (var p = e; p != null; p = p.parent)
                if (p.resolvedStyle.display == DisplayStyle.None) return false;
            return true;
        }

        public static IEnumerable<VisualElement> ShownElements()
            => Documents().SelectMany(d => d.rootVisualElement.SelfAndDescendants()).Where(IsShown);

        /// <summary>The first shown element of that name, else the first shown toggle of that label (toggles made in code
        /// often have no name), or null.</summary>
        public static VisualElement Find(string name) => ShownElements().FirstOrDefault(e => e.name == name)
            ?? ShownElements().FirstOrDefault(e => e is Toggle t && t.label == name);

        static VisualElement Need(string name)
            => Find(name) ?? throw new InvalidOperationException($"no shown element named '{name}'");

        static void CheckUsable(VisualElement e)
        {
            if (!IsShown(e)) throw new InvalidOperationException($"'{e.name}' is not shown");
            if (!e.enabledInHierarchy) throw new InvalidOperationException($"'{e.name}' is disabled");
        }

        /// <summary>A click: a ClickEvent sent to the element (a Button raises clicked, a Toggle or Foldout flips).</summary>
        public static void Click(string name) => Click(Need(name));
        public static void Click(VisualElement e)
        {
            CheckUsable(e);
            if (e.pickingMode == PickingMode.Ignore) throw new InvalidOperationException($"'{e.name}' cannot be clicked (picking mode Ignore)");
            e.SendEvent(new ClickEvent { position = e.worldBound.center });
        }

        /// <summary>The pointer moved onto the element: a PointerEnterEvent to it.</summary>
        public static void Hover(string name) { var e = Need(name); CheckUsable(e); e.SendEvent(new PointerEnterEvent { position = e.worldBound.center }); }

        /// <summary>Sets a field, slider, toggle, foldout or dropdown as a user would (a ChangeEvent follows a change;
        /// a slider also gets the PointerDownEvent and PointerUpEvent of the drag).</summary>
        public static void SetValue(string name, string value) => SetValue(Need(name), value);
        public static void SetValue(VisualElement e, string value)
        {
            CheckUsable(e);
            if (!(e is IValueText v)) throw new InvalidOperationException($"'{e.name}' ({e.GetType().Name}) has no value to set");
            bool drag = e is Slider || e is SliderInt;   // a slider is dragged: pointer down and up on it
            var at = e.worldBound.center;
            if (drag) e.SendEvent(new PointerDownEvent { position = at });
            v.SetValueText(value);
            if (drag) e.SendEvent(new PointerUpEvent { position = at });
        }

        /// <summary>Pointer 0 (the mouse) at a panel position: to the element capturing it, else to the top-most element there.</summary>
        public static void PointerDown(Vector2 position, int button = 0) => Pointer(new PointerDownEvent { position = position, button = button });
        public static void PointerMove(Vector2 position) => Pointer(new PointerMoveEvent { position = position });
        public static void PointerUp(Vector2 position, int button = 0) => Pointer(new PointerUpEvent { position = position, button = button });
        static void Pointer(PointerEventBase evt)
        {
            var target = EventDispatcher.Captured(0) ?? Pick(evt.position);
            target?.SendEvent(evt);
        }

        /// <summary>The top-most shown element under a panel position, over all documents.</summary>
        public static VisualElement Pick(Vector2 position)
        {
            foreach (var d in Documents().Reverse())
                if (Panel.PickIn(d.rootVisualElement, position) is VisualElement hit) return hit;
            return null;
        }

        /// <summary>The shown documents as an indented tree: type, #name, "text", = value, (disabled).</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (var d in Documents())
            {
                if (d.rootVisualElement.resolvedStyle.display == DisplayStyle.None) continue; // a hidden document
                sb.Append("UIDocument ").Append(d.name).Append('\n');
                foreach (var k in d.rootVisualElement.kids) Dump(k, 1, sb);
            }
            return sb.ToString();
        }

        static void Dump(VisualElement e, int depth, StringBuilder sb)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) return;
            bool visible = e.visible;
            if (visible)
            {
                sb.Append(' ', depth * 2).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
                string text = e is TextElement t ? t.text : e is Foldout f ? f.text : e is Toggle tg ? tg.label : null;
                if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                if (e is IValueText v) sb.Append(" = ").Append(v.ValueText);
                if (!e.enabledInHierarchy) sb.Append(" (disabled)");
                sb.Append('\n');
            }
            var content = e.contentContainer;
            if (content != e && content.resolvedStyle.display == DisplayStyle.None) return;
            foreach (var k in content.kids) Dump(k, visible ? depth + 1 : depth, sb);
        }
    }
}

// Stand-in for Unity's UnityEngine.UIElements (VisualElement tree, styles, queries): not Unity's code, written
// from the game's calls. No layout engine: sizes and positions are the style values set (inline, else a class rule of
// a stylesheet that the view references), in-flow elements stack in a column.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum PickingMode { Position, Ignore }
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value; public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
    }

    // A style value is "set" when made from a value or a keyword; default(...) is unset (keyword Null).
    public struct StyleLength
    {
        bool set; StyleKeyword kw;
        public Length value;
        public StyleKeyword keyword => set ? kw : StyleKeyword.Null;
        public StyleLength(Length v) { value = v; kw = StyleKeyword.Undefined; set = true; }
        public StyleLength(StyleKeyword k) { value = default; kw = k; set = true; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
    }

    public struct StyleFloat
    {
        bool set; StyleKeyword kw;
        public float value;
        public StyleKeyword keyword => set ? kw : StyleKeyword.Null;
        public StyleFloat(float v) { value = v; kw = StyleKeyword.Undefined; set = true; }
        public StyleFloat(StyleKeyword k) { value = 0; kw = k; set = true; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        bool set; StyleKeyword kw;
        public T value;
        public StyleKeyword keyword => set ? kw : StyleKeyword.Null;
        public StyleEnum(T v) { value = v; kw = StyleKeyword.Undefined; set = true; }
        public StyleEnum(StyleKeyword k) { value = default; kw = k; set = true; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
    }

    public struct Background
    {
        public Texture2D texture;
    }

    public struct StyleBackground
    {
        bool set; StyleKeyword kw;
        public Background value;
        public StyleKeyword keyword => set ? kw : StyleKeyword.Null;
        public StyleBackground(Texture2D t) : this(new Background { texture = t }) { }
        public StyleBackground(Background v) { value = v; kw = StyleKeyword.Undefined; set = true; }
        public StyleBackground(StyleKeyword k) { value = default; kw = k; set = true; }
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    /// <summary>The inline style of an element (Unity's IStyle): the values set, nothing computed from USS.</summary>
    public sealed class InlineStyle
    {
        public StyleBackground backgroundImage { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }

        /// <summary>Reads a UXML style="..." attribute or a USS rule's body (the properties above that matter for showing and size).</summary>
        internal void Parse(string css)
        {
            // Only display, visibility, position, opacity, flex-grow, width, height, left and top
            // are read from the declarations; every other property, such as margins, padding,
            // flex-direction or justify-content, is skipped here, while Unity's USS reader takes
            // them all.
            foreach (var decl in css.Split(';'))
            {
                var kv = decl.Split(':', 2);
                if (kv.Length < 2) continue;
                string v = kv[1].Trim().ToLowerInvariant();
                switch (kv[0].Trim().ToLowerInvariant())
                {
                    case "display": display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "position": position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                    case "opacity": opacity = F(v); break;
                    case "flex-grow": flexGrow = F(v); break;
                    case "width": width = L(v); break;
                    case "height": height = L(v); break;
                    case "left": left = L(v); break;
                    case "top": top = L(v); break;
                }
            }
        }
        static float F(string v) => float.Parse(v, CultureInfo.InvariantCulture);
        static StyleLength L(string v) => v == "auto" ? StyleKeyword.Auto
            : v.EndsWith("%") ? Length.Percent(F(v[..^1])) : new Length(F(v.Replace("px", "")));
    }

    /// <summary>Unity's IResolvedStyle: here the inline values, and the size of the stand-in's layout.</summary>
    public readonly struct ResolvedStyle
    {
        readonly VisualElement e;
        internal ResolvedStyle(VisualElement e) { this.e = e; }
        public float width => e.layout.width;
        public float height => e.layout.height;
        /// <summary>
        /// Only the inline style counts here, so a value that a stylesheet class rule sets is
        /// ignored, while Unity's resolved style includes values from USS.
        /// </summary>
        public Background backgroundImage => e.style.backgroundImage.keyword == StyleKeyword.Undefined ? e.style.backgroundImage.value : default;
        public DisplayStyle display => e.style.display.keyword == StyleKeyword.Undefined ? e.style.display.value : DisplayStyle.Flex;
        // visibility is inherited: the nearest value set on the element or an ancestor
        public Visibility visibility
        {
            get
            {
                for (var p = e; p != null; p = p.parent)
                    if (p.style.visibility.keyword == StyleKeyword.Undefined) return p.style.visibility.value;
                return Visibility.Visible;
            }
        }
    }

    public interface IEventHandler { }

    public interface IPanel
    {
        VisualElement Pick(Vector2 point);
    }

    public class VisualElement : IEventHandler
    {
        internal readonly List<VisualElement> kids = new List<VisualElement>();
        internal readonly List<(Type type, Delegate cb, Action<EventBase> call, TrickleDown phase)> callbacks = new();
        readonly List<string> classes = new List<string>();
        internal readonly List<(string cls, InlineStyle style)> styleRules = new();   // the class rules of the stylesheets a view references here
        internal IPanel ownPanel;   // set on a UIDocument's root while the document is enabled
        bool repaintQueued;

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public InlineStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle => new ResolvedStyle(this);
        public VisualElement parent { get; private set; }
        public IPanel panel { get { var t = this; while (t.parent != null) t = t.parent; return t.ownPanel; } }

        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;
        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // ---- tree (Add/Insert/Remove/indexer go to contentContainer, as in Unity) ----
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer.kids.Count;
        public VisualElement this[int index] => contentContainer.kids[index];
        public VisualElement ElementAt(int index) => this[index];
        public int IndexOf(VisualElement element) => contentContainer.kids.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer.kids.ToArray();
        public void Add(VisualElement child) => Insert(int.MaxValue, child);
        public void Insert(int index, VisualElement child) => contentContainer.HierarchyInsert(index, child);
        public void RemoveAt(int index) => this[index].RemoveFromHierarchy();
        public void Clear() { foreach (var k in contentContainer.kids.ToArray()) k.RemoveFromHierarchy(); }
        public void Remove(VisualElement child)
        {
            if (child == null || child.parent != contentContainer) throw new ArgumentException("element is not a child of this element");
            child.RemoveFromHierarchy();
        }
        public void RemoveFromHierarchy() { parent?.kids.Remove(this); parent = null; }
        public void BringToFront() { var p = parent; if (p != null) { p.kids.Remove(this); p.kids.Add(this); } }

        internal void HierarchyInsert(int index, VisualElement child)
        {
            if (child == null || child == this) return;
            child.RemoveFromHierarchy();
            child.ownPanel = null;   // a document's root moved into another tree leaves its panel
            kids.Insert(Math.Clamp(index, 0, kids.Count), child);
            child.parent = this;
            if (panel != null) MarkTree(child);
        }

        // ---- classes ----
        public void AddToClassList(string className) { if (!classes.Contains(className)) classes.Add(className); }
        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);

        // ---- geometry: the style values set (left/top/width/height in px or % of the parent) ----
        // Elements in the flow (not absolute, displayed) stack in a column below their earlier siblings in the flow, as
        // Unity's default column layout does; an unset height is the sum of the children in the flow.
        public Rect layout => new Rect(Px(Css(s => s.left), true), FlowTop() + Px(Css(s => s.top), false), Px(Css(s => s.width), true), H());
        bool InFlow => Styles().Select(s => s.position).FirstOrDefault(v => v.keyword != StyleKeyword.Null).value != Position.Absolute
            && resolvedStyle.display != DisplayStyle.None;
        // A value: the inline one, else the last class rule setting it in the stylesheets of the element or an ancestor.
        StyleLength Css(Func<InlineStyle, StyleLength> get) => Styles().Select(get).FirstOrDefault(v => v.keyword != StyleKeyword.Null);
        IEnumerable<InlineStyle> Styles()
        {
            yield return style;
            for (var p = this; p != null; p = p.parent)
                for (int i = p.styleRules.Count - 1; i >= 0; i--)
                    if (ClassListContains(p.styleRules[i].cls)) yield return p.styleRules[i].style;
        }
        float FlowTop()
        {
            float y = 0f;
            if (parent == null || !InFlow) return y;
            foreach (var s in parent.kids) { if (s == this) break; if (s.InFlow) y += s.H(); }
            return y;
        }
        float H()
        {
            var h = Css(s => s.height);
            if (h.keyword == StyleKeyword.Undefined && h.value.unit == LengthUnit.Pixel) return h.value.value;
            if (h.keyword == StyleKeyword.Undefined) return parent == null ? 0f : parent.H() * h.value.value / 100f;
            return kids.Where(k => k.InFlow && !(k.Css(s => s.height) is var kh && kh.keyword == StyleKeyword.Undefined && kh.value.unit == LengthUnit.Percent)).Sum(k => k.H());
        }
        float Px(StyleLength l, bool horizontal)
        {
            // Auto or unset gives 0 here, so an element without a width has width 0, whereas
            // Unity's default column layout stretches it to the parent's width.
            if (l.keyword != StyleKeyword.Undefined) return 0f;
            if (l.value.unit == LengthUnit.Pixel) return l.value.value;
            var p = parent == null ? default : parent.layout;
            return (horizontal ? p.width : p.height) * l.value.value / 100f;
        }
        public Rect worldBound
        {
            get
            {
                var l = layout;
                if (parent == null) return l;
                var p = parent.worldBound;
                return new Rect(p.x + l.x, p.y + l.y, l.width, l.height);
            }
        }
        public Rect contentRect => new Rect(0, 0, layout.width, layout.height);
        public Vector2 WorldToLocal(Vector2 p) => p - worldBound.position;

        // ---- drawing: the game's generateVisualContent runs on a repaint; its Painter2D draws nothing ----
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public void MarkDirtyRepaint()
        {
            if (repaintQueued) return;
            repaintQueued = true;
            Engine.Post(() =>
            {
                repaintQueued = false;
                if (panel != null) Engine.Safe(() => generateVisualContent?.Invoke(new MeshGenerationContext()));
            });
        }
        internal static void MarkTree(VisualElement e)
        {
            if (e.generateVisualContent != null) e.MarkDirtyRepaint();
            foreach (var k in e.kids) MarkTree(k);
        }

        // ---- events ----
        public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
        {
            if (callbacks.Any(c => c.cb.Equals(callback) && c.phase == useTrickleDown)) return;   // Unity ignores a repeat
            callbacks.Add((typeof(T), callback, e => callback((T)e), useTrickleDown));
        }
        public void UnregisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
            => callbacks.RemoveAll(c => c.cb.Equals(callback) && c.phase == useTrickleDown);
        public void SendEvent(EventBase e) => EventDispatcher.Send(this, e);

        public void CapturePointer(int pointerId) => EventDispatcher.Capture(pointerId, this);
        public bool HasPointerCapture(int pointerId) => EventDispatcher.Captured(pointerId) == this;
        public void ReleasePointer(int pointerId) { if (HasPointerCapture(pointerId)) EventDispatcher.Capture(pointerId, null); }

        internal IEnumerable<VisualElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var k in kids.ToArray())
                foreach (var d in k.SelfAndDescendants()) yield return d;
        }
    }

    public class TemplateContainer : VisualElement { }

    // ---- queries (the element itself and its descendants, depth first) ----
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => e.Query<T>(name, className).First();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
            => e.Query<VisualElement>(name, className).First();
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className);
    }

    public readonly struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root; readonly string name, className;
        internal UQueryBuilder(VisualElement root, string name, string className) { this.root = root; this.name = name; this.className = className; }
        IEnumerable<T> Matches()
        {
            string n = name, c = className;
            return root.SelfAndDescendants().OfType<T>().Where(e => (n == null || e.name == n) && (c == null || e.ClassListContains(c)));
        }
        public T First() => Matches().FirstOrDefault();
        public List<T> ToList() => Matches().ToList();
        public void ForEach(Action<T> action) { foreach (var e in Matches().ToList()) action(e); }
    }

    // ---- drawing context (keeps the values set, draws nothing) ----
    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }

    public class Painter2D
    {
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = Color.black;
        public Color fillColor { get; set; } = Color.white;
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void ClosePath() { }
        public void Stroke() { }
        public void Fill() { }
    }
}

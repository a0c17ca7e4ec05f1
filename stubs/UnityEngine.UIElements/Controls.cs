// Stand-in for Unity's UnityEngine.UIElements controls (Label, Button, Toggle, Slider, fields, Foldout, ScrollView,
// ListView, ProgressBar): not Unity's code, written from the game's calls. Controls keep their values and send
// ChangeEvent<T> when a value changes (not from SetValueWithoutNotify).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum SelectionType { None, Single, Multiple }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.RegisterCallback(callback);
            return true;
        }
        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.UnregisterCallback(callback);
            return true;
        }
    }

    /// <summary>What the stand-in helper reads and sets on any value control (the value as text).</summary>
    internal interface IValueText
    {
        string ValueText { get; }
        void SetValueText(string text);
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    /// <summary>A click on the button (or on an element inside it) raises clicked, unless it is disabled.</summary>
    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { RegisterCallback<ClickEvent>(OnClick); }
        public Button(Action clickEvent) : this() { clicked += clickEvent; }
        void OnClick(ClickEvent evt) => clicked?.Invoke();
    }

    public abstract class BaseField<T> : VisualElement, INotifyValueChanged<T>, IValueText
    {
        T current;
        /// <summary>
        /// Only the string is kept here: Unity's BaseField shows the label in a Label child
        /// (labelElement), but this stub adds no such element to the hierarchy.
        /// </summary>
        public string label { get; set; }
        public T value
        {
            get => current;
            set
            {
                var previous = current;
                SetValueWithoutNotify(value);
                if (!EqualityComparer<T>.Default.Equals(previous, current))
                    SendEvent(new ChangeEvent<T> { previousValue = previous, newValue = current });
            }
        }
        public virtual void SetValueWithoutNotify(T newValue) { current = Coerce(newValue); OnValueSet(); }
        internal virtual T Coerce(T v) => v;
        internal virtual void OnValueSet() { }
        internal virtual T Parse(string text) => (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
        string IValueText.ValueText => current is bool b ? (b ? "true" : "false") : Convert.ToString(current, CultureInfo.InvariantCulture);
        void IValueText.SetValueText(string text) => value = Parse(text);
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() { RegisterCallback<ClickEvent>(OnClick); }
        public Toggle(string label) : this() { this.label = label; }
        void OnClick(ClickEvent evt) => value = !value;
        internal override bool Parse(string text) => text.Trim() == "1" || (text.Trim() != "0" && bool.Parse(text.Trim()));
    }

    public abstract class BaseSlider<T> : BaseField<T> where T : IComparable<T>
    {
        T low, high;
        public T lowValue { get => low; set { low = value; SetValueWithoutNotify(this.value); } }
        public T highValue { get => high; set { high = value; SetValueWithoutNotify(this.value); } }
        internal override T Coerce(T v)
        {
            T lo = low, hi = high;
            if (lo.CompareTo(hi) > 0) (lo, hi) = (hi, lo);
            return v.CompareTo(lo) < 0 ? lo : v.CompareTo(hi) > 0 ? hi : v;
        }
    }

    public class Slider : BaseSlider<float> { public Slider() { highValue = 10f; } }
    public class SliderInt : BaseSlider<int> { public SliderInt() { highValue = 10; } }
    public class IntegerField : BaseField<int> { }
    /// <summary>
    /// Unlike Unity's ProgressBar, this one is a plain float field, with no title, lowValue or
    /// highValue.
    /// </summary>
    public class ProgressBar : BaseField<float> { }

    /// <summary>value is one of choices (or any string set by code); index is its place in choices.</summary>
    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();
        public int index
        {
            get => value == null || choices == null ? -1 : choices.IndexOf(value);
            set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
        }
        internal override string Parse(string text)
        {
            if (choices.Contains(text)) return text;
            if (int.TryParse(text, out int i) && i >= 0 && i < choices.Count) return choices[i];
            throw new ArgumentException($"'{text}' is not one of the choices: {string.Join(", ", choices)}");
        }
    }

    /// <summary>Children go into its content, which is hidden while the foldout is closed (value false).</summary>
    public class Foldout : BaseField<bool>
    {
        readonly VisualElement content = new VisualElement { name = "unity-content" };
        /// <summary>
        /// Kept as a string only: Unity's Foldout holds a Toggle child that shows this text and
        /// takes the clicks, but this stub has no such child, and the foldout itself takes the
        /// clicks.
        /// </summary>
        public string text { get; set; } = "";
        public override VisualElement contentContainer => content;
        public Foldout()
        {
            HierarchyInsert(0, content);
            SetValueWithoutNotify(true);
            RegisterCallback<ClickEvent>(OnClick);
        }
        void OnClick(ClickEvent evt) { if (evt.target == this) value = !value; }
        internal override void OnValueSet() => content.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement { name = "unity-content-container" };
        public override VisualElement contentContainer => content;
        public ScrollView() { HierarchyInsert(0, content); }
        /// <summary>
        /// The mode argument is ignored in this stub, whereas Unity's constructor sets the view's
        /// scroll mode from it.
        /// </summary>
        public ScrollView(ScrollViewMode scrollViewMode) : this() { }
    }

    /// <summary>Rebuild makes one element per item of itemsSource with makeItem and fills it with bindItem.</summary>
    public class ListView : VisualElement
    {
        readonly ScrollView scroll = new ScrollView();
        public override VisualElement contentContainer => scroll.contentContainer;
        public IList itemsSource { get; set; }
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public SelectionType selectionType { get; set; } = SelectionType.Single;
        public ListView() { HierarchyInsert(0, scroll); }
        public void Rebuild()
        {
            var made = new List<VisualElement>(Children()); // rows are recycled and bound again
            Clear();
            if (itemsSource == null || makeItem == null) return;
            for (int i = 0; i < itemsSource.Count; i++)
            {
                var item = i < made.Count ? made[i] : makeItem();
                bindItem?.Invoke(item, i);
                Add(item);
            }
        }
    }
}

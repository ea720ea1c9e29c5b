// Stand-in for the Unity engine API: the UI Toolkit element tree. Elements keep their children,
// names, classes, enabled state and style values; Q finds by name and class; layout is the
// plainest form (an element sits at its left/top and takes its width/height, in pixels or percent
// of its parent, or fills its parent), which is what Pick and the panel conversions work on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
    public enum DisplayStyle { Flex, None }
    public enum LengthUnit { Pixel, Percent }
    public enum AngleUnit { Degree, Gradian, Radian, Turn }

    public struct Length
    {
        public float value; public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float v) => new Length(v);
        internal float Resolve(float parent) => unit == LengthUnit.Percent ? parent * value / 100f : value;
    }

    public struct Angle
    {
        public float value; public AngleUnit unit;
        public Angle(float value, AngleUnit unit = AngleUnit.Degree) { this.value = value; this.unit = unit; }
    }
    public struct Rotate { public Angle angle; public Rotate(Angle angle) { this.angle = angle; } }
    public struct Scale { public Vector3 value; public Scale(Vector3 value) { this.value = value; } }

    /// <summary>A style value that is either set or left to the element's default.</summary>
    public struct StyleLength
    {
        public Length value; public bool isSet;
        public StyleLength(Length v) { value = v; isSet = true; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
    }
    public struct StyleFloat { public float value; public StyleFloat(float v) { value = v; } public static implicit operator StyleFloat(float v) => new StyleFloat(v); }
    public struct StyleColor { public Color value; public StyleColor(Color v) { value = v; } public static implicit operator StyleColor(Color v) => new StyleColor(v); }
    public struct StyleEnum<T> where T : struct { public T value; public StyleEnum(T v) { value = v; } public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v); }
    public struct StyleRotate { public Rotate value; public static implicit operator StyleRotate(Rotate v) => new StyleRotate { value = v }; }
    public struct StyleScale { public Scale value; public static implicit operator StyleScale(Scale v) => new StyleScale { value = v }; }

    public class InlineStyle
    {
        public StyleLength left, top, right, bottom, width, height, marginLeft;
        public StyleColor color, backgroundColor, borderRightColor, borderTopColor;
        public StyleFloat opacity = 1f;
        public StyleEnum<DisplayStyle> display;
        public StyleEnum<TextAnchor> unityTextAlign;
        public StyleRotate rotate;
        public StyleScale scale = new Scale(Vector3.one);
    }

    public sealed class ResolvedStyle
    {
        readonly VisualElement e;
        internal ResolvedStyle(VisualElement e) { this.e = e; }
        /// <summary>
        /// Returns the inline display value only; Unity's resolved style also takes in style sheets
        /// and classes, so display None set in USS would read Flex here.
        /// </summary>
        public DisplayStyle display => e.style.display.value;
    }

    public class EventBase { public VisualElement target { get; internal set; } }
    public class GeometryChangedEvent : EventBase { }
    public class ChangeEvent<T> : EventBase { public T previousValue { get; internal set; } public T newValue { get; internal set; } }
    public delegate void EventCallback<in T>(T evt);

    public class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly HashSet<string> classes = new HashSet<string>();
        readonly List<(Type type, Delegate cb)> callbacks = new List<(Type, Delegate)>();
        internal Panel ownPanel;
        public string name { get; set; } = "";
        public VisualElement parent { get; private set; }
        public InlineStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle { get; }
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public VisualElement() { resolvedStyle = new ResolvedStyle(this); }

        public IEnumerable<VisualElement> Children() => children;
        public int childCount => children.Count;
        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this; children.Add(child);
        }
        public void Clear() { foreach (var c in children) c.parent = null; children.Clear(); }
        public void RemoveFromHierarchy() { parent?.children.Remove(this); parent = null; }
        public bool Contains(VisualElement child) { for (var e = child; e != null; e = e.parent) if (e == this) return true; return false; }
        public void SetEnabled(bool value) => enabledSelf = value;

        public void AddToClassList(string c) => classes.Add(c);
        public void RemoveFromClassList(string c) => classes.Remove(c);
        public bool ClassListContains(string c) => classes.Contains(c);
        public void EnableInClassList(string c, bool enable) { if (enable) classes.Add(c); else classes.Remove(c); }

        public IPanel panel { get { var e = this; while (e.parent != null) e = e.parent; return e.ownPanel; } }

        /// <summary>This element and all below it, depth first.</summary>
        internal IEnumerable<VisualElement> Descendants()
        {
            yield return this;
            foreach (var c in children.ToArray()) foreach (var d in c.Descendants()) yield return d;
        }
        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);
        public T Q<T>(string name = null, string className = null) where T : VisualElement
            => Descendants().OfType<T>().FirstOrDefault(e => (name == null || e.name == name) && (className == null || e.classes.Contains(className)));

        /// <summary>Shown when neither it nor an ancestor has display None.</summary>
        internal bool Visible => style.display.value != DisplayStyle.None && (parent == null || parent.Visible);

        /// <summary>
        /// Each call appends, so registering the same callback twice runs it twice, where Unity
        /// ignores a repeat registration for the same phase.
        /// </summary>
        public void RegisterCallback<T>(EventCallback<T> callback) where T : EventBase => callbacks.Add((typeof(T), callback));
        /// <summary>
        /// Only this element's own callbacks run, so a parent never sees an event sent to a child,
        /// unlike Unity, where ChangeEvent bubbles up through the parents.
        /// </summary>
        internal void Send<T>(T evt) where T : EventBase
        {
            evt.target = this;
            foreach (var (t, cb) in callbacks.ToArray()) if (t == typeof(T)) ((EventCallback<T>)cb)(evt);
        }

        /// <summary>Position and size within the parent.</summary>
        public Rect layout
        {
            get
            {
                if (parent == null) return ownPanel != null ? new Rect(0, 0, ownPanel.Size.x, ownPanel.Size.y) : new Rect(0, 0, float.NaN, float.NaN);
                var p = parent.layout;
                // Unity lays children out with flexbox, stacking them in a column by default; here
                // a child without left or top sits at the parent's origin, so unpositioned
                // siblings overlap.
                float x = style.left.isSet ? style.left.value.Resolve(p.width) : 0f, y = style.top.isSet ? style.top.value.Resolve(p.height) : 0f;
                float w = style.width.isSet ? style.width.value.Resolve(p.width)
                    : p.width - x - (style.right.isSet ? style.right.value.Resolve(p.width) : 0f);
                float h = style.height.isSet ? style.height.value.Resolve(p.height)
                    : p.height - y - (style.bottom.isSet ? style.bottom.value.Resolve(p.height) : 0f);
                return new Rect(x, y, w, h);
            }
        }
        public Rect worldBound
        {
            get
            {
                var l = layout; if (parent == null) return l;
                var pb = parent.worldBound;
                return new Rect(pb.x + l.x, pb.y + l.y, l.width, l.height);
            }
        }
    }

    public class TemplateContainer : VisualElement { }

    public class TextElement : VisualElement { public string text { get; set; } = ""; }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }
        /// <summary>A click as the pointer gives it: only an enabled button answers.</summary>
        internal bool Click() { if (!enabledInHierarchy) return false; clicked?.Invoke(); return true; }
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class ScrollView : VisualElement
    {
        public ScrollViewMode mode { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
    }

    public interface INotifyValueChanged<T> { T value { get; set; } void SetValueWithoutNotify(T newValue); }

    public static class NotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.RegisterCallback(callback); return true;
        }
    }

    /// <summary>A labelled field whose value change sends a ChangeEvent.</summary>
    public abstract class BaseField<T> : VisualElement, INotifyValueChanged<T>
    {
        T v;
        public string label { get; set; }
        protected BaseField(string label) { this.label = label; }
        public virtual T value
        {
            get => v;
            set
            {
                if (EqualityComparer<T>.Default.Equals(v, value)) return;
                var old = v; SetValueWithoutNotify(value);
                Send(new ChangeEvent<T> { previousValue = old, newValue = v });
            }
        }
        public virtual void SetValueWithoutNotify(T newValue) => v = newValue;
        /// <summary>Sets the value from the text a player would pick or type.</summary>
        internal abstract bool SetFromText(string text);
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label) { }
        internal override bool SetFromText(string text)
        {
            if (!bool.TryParse(text, out var b)) return false;
            value = b; return true;
        }
    }

    public enum SliderDirection { Horizontal, Vertical }

    public class Slider : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; }
        /// <summary>
        /// direction and pageSize are ignored; Unity's Slider keeps both.
        /// </summary>
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : base(null)
        { lowValue = start; highValue = end; }
        public override void SetValueWithoutNotify(float newValue) => base.SetValueWithoutNotify(Mathf.Clamp(newValue, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue)));
        internal override bool SetFromText(string text)
        {
            if (!float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f)) return false;
            value = f; return true;
        }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; }
        public DropdownField(string label, List<string> choices, int defaultIndex) : base(label)
        {
            this.choices = choices;
            if (defaultIndex >= 0 && defaultIndex < choices.Count) SetValueWithoutNotify(choices[defaultIndex]);
        }
        public int index { get => choices.IndexOf(value); set => this.value = value >= 0 && value < choices.Count ? choices[value] : null; }
        internal override bool SetFromText(string text)
        {
            int i = choices.IndexOf(text);
            if (i < 0 && !(int.TryParse(text, out i) && i >= 0 && i < choices.Count)) return false;
            index = i; return true;
        }
    }
}

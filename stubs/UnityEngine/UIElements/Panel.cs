// Stand-in for the Unity engine API: UI Toolkit panels and documents. A UIDocument, when enabled,
// clones its VisualTreeAsset (parsed from the .uxml file with System.Xml) under its root and hangs
// it on the panel of its PanelSettings, whose size follows the screen and the scale mode.
// UIStandIn is the player program's hand on the UI: it lists what is shown, presses buttons and
// sets fields, as a pointer on the real UI would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }
    public enum PanelScreenMatchMode { MatchWidthOrHeight, Shrink, Expand }

    public class StyleSheet : Object { }
    public class ThemeStyleSheet : StyleSheet { }

    public class PanelSettings : ScriptableObject
    {
        internal Panel panel;
        public ThemeStyleSheet themeStyleSheet { get; set; }
        public PanelScaleMode scaleMode { get; set; }
        public PanelScreenMatchMode screenMatchMode { get; set; }
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public float match { get; set; }
        public float scale { get; set; } = 1f;

        /// <summary>Screen pixels per panel unit.</summary>
        internal float PixelsPerUnit
        {
            get
            {
                // ConstantPhysicalSize is treated like ConstantPixelSize here and returns scale,
                // whereas Unity also scales by the screen's DPI against a reference DPI.
                if (scaleMode != PanelScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0 || referenceResolution.y <= 0) return scale;
                float w = (float)Screen.width / referenceResolution.x, h = (float)Screen.height / referenceResolution.y;
                return screenMatchMode switch
                {
                    PanelScreenMatchMode.Shrink => Mathf.Min(w, h),
                    PanelScreenMatchMode.Expand => Mathf.Max(w, h),
                    _ => Mathf.Pow(2, Mathf.Lerp((float)Math.Log(w, 2), (float)Math.Log(h, 2), match)),
                };
            }
        }
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        VisualElement Pick(Vector2 point);
    }

    internal sealed class Panel : IPanel
    {
        readonly PanelSettings settings;
        public VisualElement visualTree { get; }
        public Panel(PanelSettings settings)
        {
            this.settings = settings;
            visualTree = new VisualElement { name = "panel", pickingMode = PickingMode.Ignore, ownPanel = this };
        }
        internal float Scale => settings.PixelsPerUnit;
        internal Vector2 Size => new Vector2(Screen.width / Scale, Screen.height / Scale);

        /// <summary>The topmost shown element under the point that takes pointer input.</summary>
        public VisualElement Pick(Vector2 point) => Pick(visualTree, point);
        static VisualElement Pick(VisualElement e, Vector2 point)
        {
            if (e.style.display.value == DisplayStyle.None) return null;
            foreach (var c in e.Children().Reverse()) { var hit = Pick(c, point); if (hit != null) return hit; }
            return e.pickingMode == PickingMode.Position && e.worldBound.Contains(point) ? e : null;
        }
    }

    public static class RuntimePanelUtils
    {
        /// <summary>Screen position, measured from the top left, in panel units.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition / ((Panel)panel).Scale;
        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            var s = camera.WorldToScreenPoint(worldPosition);
            return ScreenToPanel(panel, new Vector2(s.x, Screen.height - s.y));
        }
    }

    public class VisualTreeAsset : Object
    {
        XElement root;

        /// <summary>Reads a .uxml file; Resources.Load comes here.</summary>
        public static VisualTreeAsset LoadFromFile(string path) => new VisualTreeAsset { root = XDocument.Load(path).Root };

        public TemplateContainer Instantiate() { var t = new TemplateContainer(); CloneTree(t); return t; }
        public void CloneTree(VisualElement target) { foreach (var x in root.Elements()) { var e = Build(x); if (e != null) target.Add(e); } }

        static VisualElement Build(XElement x)
        {
            string text = (string)x.Attribute("text") ?? "", label = (string)x.Attribute("label");
            // Only these six tags are built; any other tag gives null and is dropped with
            // everything inside it, where Unity builds many more element types.
            VisualElement e = x.Name.LocalName switch
            {
                "VisualElement" => new VisualElement(),
                "Label" => new Label(text),
                "Button" => new Button { text = text },
                "ScrollView" => new ScrollView(),
                "Toggle" => new Toggle(label),
                "Slider" => new Slider(F(x, "low-value", 0f), F(x, "high-value", 10f)),
                _ => null,
            };
            if (e == null) return null;
            e.name = (string)x.Attribute("name") ?? "";
            foreach (var c in ((string)x.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
            if ((string)x.Attribute("picking-mode") == "Ignore") e.pickingMode = PickingMode.Ignore;
            if ((string)x.Attribute("enabled") == "false") e.SetEnabled(false);
            foreach (var decl in ((string)x.Attribute("style") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = decl.Split(':'); if (kv.Length != 2) continue;
                string v = kv[1].Trim();
                float.TryParse(v.TrimEnd('%').Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var n);
                var len = v.EndsWith('%') ? Length.Percent(n) : new Length(n);
                // Only these six style properties are read and other declarations are skipped,
                // while Unity applies any style property written in the attribute.
                switch (kv[0].Trim())
                {
                    case "left": e.style.left = len; break;
                    case "top": e.style.top = len; break;
                    case "right": e.style.right = len; break;
                    case "bottom": e.style.bottom = len; break;
                    case "width": e.style.width = len; break;
                    case "height": e.style.height = len; break;
                }
            }
            foreach (var cx in x.Elements()) { var c = Build(cx); if (c != null) e.Add(c); }
            return e;
        }
        static float F(XElement x, string attr, float def)
            => float.TryParse((string)x.Attribute(attr), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
    }

    public class UIDocument : MonoBehaviour
    {
        Vector2 laidOut;
        public PanelSettings panelSettings { get; set; }
        public VisualTreeAsset visualTreeAsset { get; set; }
        public float sortingOrder { get; set; }
        public VisualElement rootVisualElement { get; private set; }

        void OnEnable()
        {
            if (panelSettings == null) return;
            if (panelSettings.panel == null) panelSettings.panel = new Panel(panelSettings);
            rootVisualElement = new TemplateContainer { name = gameObject.name + "-container" };
            visualTreeAsset?.CloneTree(rootVisualElement);
            panelSettings.panel.visualTree.Add(rootVisualElement);
            laidOut = Vector2.zero;
        }

        void OnDisable() { rootVisualElement?.RemoveFromHierarchy(); }
        void OnDestroy() { rootVisualElement?.RemoveFromHierarchy(); }

        /// <summary>Sends GeometryChangedEvent through the tree whenever the panel's size changes.</summary>
        void Update()
        {
            // Unity sends GeometryChangedEvent to an element when its own layout changes; here
            // every element of the document gets one on the first update after enabling and on
            // each later change of panel size, and none otherwise.
            if (rootVisualElement?.panel is not Panel p || p.Size == laidOut) return;
            laidOut = p.Size;
            foreach (var e in rootVisualElement.Descendants()) e.Send(new GeometryChangedEvent());
        }
    }

    /// <summary>The player program's view of the shown UI and its hand on it.</summary>
    public static class UIStandIn
    {
        static IEnumerable<UIDocument> Docs()
            => Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
                .Where(d => d.isActiveAndEnabled && d.rootVisualElement?.panel != null).OrderByDescending(d => d.sortingOrder);
        static IEnumerable<VisualElement> Shown() => Docs().SelectMany(d => d.rootVisualElement.Descendants()).Where(e => e.Visible);
        static string Plain(string s) => Regex.Replace(s ?? "", "<[^>]*>", "").Replace('\n', ' ').Trim();

        /// <summary>Each shown document, top first, with the text of its shown labels, buttons and fields.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (var d in Docs())
            {
                sb.Append("[").Append(d.gameObject.name).Append("]\n");
                foreach (var e in d.rootVisualElement.Descendants().Where(e => e.Visible))
                {
                    string line = e switch
                    {
                        Button b => "  button" + Named(b) + (b.enabledInHierarchy ? "" : " (off)") + ": " + Plain(b.text),
                        TextElement t when Plain(t.text).Length > 0 => "  label" + Named(t) + ": " + Plain(t.text),
                        Toggle t => $"  toggle {Key(t)} = {t.value}",
                        Slider s => $"  slider {Key(s)} = {s.value.ToString("0.##", CultureInfo.InvariantCulture)}",
                        DropdownField f => $"  dropdown {Key(f)} = {f.value} [{string.Join(" | ", f.choices)}]",
                        _ => null,
                    };
                    if (line != null) sb.Append(line).Append('\n');
                }
            }
            return sb.ToString();
        }

        static string Named(VisualElement e) => e.name.Length > 0 ? " " + e.name : "";

        /// <summary>Clicks the topmost shown, enabled button whose text is this, or else holds it, or else is so named.</summary>
        public static bool Press(string text)
        {
            var buttons = Shown().OfType<Button>().Where(b => b.enabledInHierarchy).ToList();
            var b = buttons.FirstOrDefault(x => string.Equals(Plain(x.text), text, StringComparison.OrdinalIgnoreCase))
                ?? buttons.FirstOrDefault(x => Plain(x.text).Contains(text, StringComparison.OrdinalIgnoreCase))
                ?? buttons.FirstOrDefault(x => x.name == text);
            return b != null && b.Click();
        }

        /// <summary>A pointer press at a screen point (Y from the bottom): clicks the button under it, as the UI event system does.</summary>
        public static bool PointerPress(Vector2 screen)
        {
            foreach (var d in Docs())
            {
                var panel = d.rootVisualElement.panel;
                var hit = panel.Pick(RuntimePanelUtils.ScreenToPanel(panel, new Vector2(screen.x, Screen.height - screen.y)));
                for (var e = hit; e != null; e = e.parent)
                    if (e is Button b) return b.Click();
                if (hit != null) return false;
            }
            return false;
        }

        /// <summary>A field's name: its label, or else the text of the label just before it.</summary>
        static string Key<T>(BaseField<T> f)
        {
            if (!string.IsNullOrEmpty(f.label)) return f.label;
            var sib = f.parent?.Children().TakeWhile(c => c != f).OfType<Label>().LastOrDefault();
            return sib != null ? Plain(sib.text) : f.name;
        }

        /// <summary>Sets the shown, enabled field of that name (label or element name) from text.</summary>
        public static bool Set(string key, string value)
        {
            foreach (var e in Shown().Where(e => e.enabledInHierarchy))
            {
                bool hit = e switch
                {
                    Toggle t => Is(Key(t), t.name, key) && t.SetFromText(value),
                    Slider s => Is(Key(s), s.name, key) && s.SetFromText(value),
                    DropdownField f => Is(Key(f), f.name, key) && f.SetFromText(value),
                    _ => false,
                };
                if (hit) return true;
            }
            return false;
        }
        static bool Is(string label, string name, string key)
            => string.Equals(label, key, StringComparison.OrdinalIgnoreCase) || string.Equals(name, key, StringComparison.OrdinalIgnoreCase);
    }
}

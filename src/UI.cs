/*
 * Static helpers every UI Toolkit screen uses to obtain its UIDocument, build labels and buttons,
 * and fit itself to the device. Doc attaches a document whose PanelSettings come from Panel, and
 * Configure derives the reference resolution from a design size and the player's interface scale;
 * ApplyUserScale later rescales the shared asset loaded from Resources. Buttons made by B or wired
 * by Bind play a click sound before running their action. PointerOver and ScreenToPanel turn
 * bottom-up screen coordinates into panel space, and ApplySafeArea insets an element by the
 * screen's safe area in panel units.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace RALMELIO
{
    /// <summary>
    /// UI 100% em UI Toolkit: estilo pelo tema (Resources/UI/R645Theme),
    /// estrutura em UXML. Este arquivo só constrói os documentos e conecta os eventos.
    /// Safe-area via Screen.safeArea.
    /// </summary>
    public static class UIT
    {
        /// <summary>
        /// Uses the shared asset when it exists; otherwise builds a runtime PanelSettings with the
        /// theme stylesheet, configured at scale 1. The shared asset keeps the scale that
        /// ApplyUserScale gave it.
        /// </summary>
        public static PanelSettings Panel()
        {
            var ps = Resources.Load<PanelSettings>("UI/R645Panel");
            if (ps == null) { ps = ScriptableObject.CreateInstance<PanelSettings>(); ps.themeStyleSheet = Resources.Load<ThemeStyleSheet>("UI/R645Theme"); Configure(ps, 1f); }
            return ps;
        }

        /// <summary>
        /// A larger reference resolution draws elements physically smaller, so the smaller mobile
        /// size makes the same layout larger on phones.
        /// </summary>
        public readonly static Vector2Int DesignSize = new Vector2Int(1600, 900);
        public readonly static Vector2Int MobileDesignSize = new Vector2Int(1440, 810);
        public const float MinUserScale = 0.8f, MaxUserScale = 1.1f;

        /// <summary>Configura como a interface escala numa tela de qualquer resolução. Celular usa um
        /// referencial menor, o que deixa os elementos maiores.</summary>
        public static void Configure(PanelSettings ps, float userScale)
        {
            if (ps == null) return;
            // Example: on desktop, k 0.8 gives a reference of 2000 x 1125 and k 1.1 gives 1455 x
            // 818; the value is clamped first, so the reference stays inside those limits.
            float k = Mathf.Clamp(userScale, MinUserScale, MaxUserScale);
            ps.scaleMode = PanelScaleMode.ScaleWithScreenSize;
            ps.screenMatchMode = PanelScreenMatchMode.MatchWidthOrHeight;
            Vector2Int design = Application.isMobilePlatform ? MobileDesignSize : DesignSize;
            // UI Scale 80% = referência maior = elementos fisicamente menores no monitor; 110% = maiores.
            ps.referenceResolution = new Vector2Int(Mathf.RoundToInt(design.x / k), Mathf.RoundToInt(design.y / k));
        }

        /// <summary>
        /// Aplica o tamanho de interface escolhido pelo jogador no PanelSettings compartilhado
        /// carregado de Resources.
        /// </summary>
        public static void ApplyUserScale(float userScale)
        {
            // Only the asset in Resources is rescaled; if it cannot be loaded, Configure receives
            // null and returns without changes.
            Configure(Resources.Load<PanelSettings>("UI/R645Panel"), userScale);
        }

        /// <summary>Cria (ou reaproveita) um UIDocument com o UXML indicado.</summary>
        public static UIDocument Doc(GameObject go, string uxml, float order)
        {
            // Existing component and assets are reused; if anything had to be added, the component
            // is disabled and re-enabled so it rebuilds its tree with the new assets.
            bool recreate = false;
            if (!go.TryGetComponent(out UIDocument d)) { d = go.AddComponent<UIDocument>(); recreate = true; }
            if (d.panelSettings == null) { d.panelSettings = Panel(); recreate = true; }
            if (d.visualTreeAsset == null) { d.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/" + uxml); recreate = true; }
            d.sortingOrder = order;
            if (recreate) { d.enabled = false; d.enabled = true; }
            return d;
        }

        public static VisualElement E(VisualElement parent, params string[] classes)
        { var e = new VisualElement(); foreach (var c in classes) e.AddToClassList(c); parent?.Add(e); return e; }

        public static Label L(VisualElement parent, string text, params string[] classes)
        { var l = new Label(text); foreach (var c in classes) l.AddToClassList(c); parent?.Add(l); return l; }

        public static Button B(VisualElement parent, string text, System.Action click, params string[] classes)
        {
            var b = new Button(() => { AudioManager.Play2D("ui_click", 0.6f); click?.Invoke(); }) { text = text };
            // Any explicit class replaces the default "btn" style instead of adding to it.
            if (classes.Length == 0) b.AddToClassList("btn"); else foreach (var c in classes) b.AddToClassList(c);
            parent?.Add(b); return b;
        }

        public static void Show(VisualElement e, bool on) { if (e != null) e.style.display = on ? DisplayStyle.Flex : DisplayStyle.None; }

        /// <summary>
        /// Does nothing when no button has that name.
        /// </summary>
        public static void Bind(VisualElement root, string name, System.Action click)
        {
            var b = root.Q<Button>(name);
            if (b != null) b.clicked += () => { AudioManager.Play2D("ui_click", 0.6f); click?.Invoke(); };
        }

        /// <summary>True quando o cursor (coords. de tela, Y de baixo) está sobre algum elemento visível deste UIDocument.</summary>
        public static bool PointerOver(UIDocument d, Vector2 screen)
        {
            if (d == null || !d.isActiveAndEnabled) return false;
            var root = d.rootVisualElement; if (root == null || root.panel == null) return false;
            // Screen input measures Y from the bottom while panel coordinates measure it from the
            // top, hence the flip against Screen.height.
            var panelPos = RuntimePanelUtils.ScreenToPanel(root.panel, new Vector2(screen.x, Screen.height - screen.y));
            var el = root.panel.Pick(panelPos);
            // Because menu roots ignore picking, a hit here means a real element, and hidden
            // elements do not count.
            return el != null && root.Contains(el) && el.resolvedStyle.display != DisplayStyle.None;
        }

        public static Vector2 ScreenToPanel(VisualElement root, Vector2 screen)
            => RuntimePanelUtils.ScreenToPanel(root.panel, new Vector2(screen.x, Screen.height - screen.y));

        public static void ApplySafeArea(VisualElement el, VisualElement undo = null)
        {
            if (el == null || el.panel == null || Screen.width <= 0) return;
            // Skips the call while the panel has no usable layout width yet; a later geometry
            // event retries it.
            float w = el.panel.visualTree.layout.width; if (float.IsNaN(w) || w <= 1) return;
            // f converts pixels into panel units; with a 1600-unit panel on a 3200-pixel screen, f
            // is 0.5 and a 88-pixel left inset becomes 44.
            var sa = Screen.safeArea; float f = w / Screen.width;
            // Screen Y runs upward, so the inset at the top is the height minus yMax and the one
            // at the bottom is yMin.
            float left = sa.xMin * f, right = (Screen.width - sa.xMax) * f, top = (Screen.height - sa.yMax) * f, bottom = sa.yMin * f;
            // Returns when all four insets already match, so reapplying from a geometry callback
            // does not trigger further layout.
            if (Mathf.Approximately(el.style.left.value.value, left) && Mathf.Approximately(el.style.right.value.value, right)
                && Mathf.Approximately(el.style.top.value.value, top) && Mathf.Approximately(el.style.bottom.value.value, bottom)) return;
            el.style.left = left; el.style.right = right; el.style.top = top; el.style.bottom = bottom;
            // The optional second element gets the negated insets, so its content cancels the
            // shift and can still reach the screen edges.
            if (undo != null) { undo.style.left = -left; undo.style.right = -right; undo.style.top = -top; undo.style.bottom = -bottom; }
        }

        /// <summary>
        /// Returns the colour as "#RRGGBB", without alpha.
        /// </summary>
        public static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);
    }
}

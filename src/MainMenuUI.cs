/*
 * Builds the main and in-game menu inside one UIDocument: a "menu" panel holding a scrolling
 * "page" that is cleared and refilled whenever the player moves between Home, Start, Difficulty,
 * Load, Help, Credits and Options. Show reveals the panel, refreshes the side summary from the
 * save and opens Home. Each choice either starts a level through GameRoot, creates a save through
 * SaveSystem, or changes a setting that is written back to the save at once. The live instance is
 * kept in a static field so other code can reach it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace RALMELIO
{
    /// <summary>Menu principal e menu do jogo. UI Toolkit com safe-area.</summary>
    public class MainMenuUI : MonoBehaviour
    {
        /// <summary>
        /// Set in both Awake and OnEnable, so it points at the most recently enabled menu.
        /// </summary>
        public static MainMenuUI I;
        UIDocument doc;
        VisualElement root, menu;
        ScrollView page;
        Label sideTitle, sideText;

        /// <summary>
        /// Clears the static instance at subsystem registration so a reference from an earlier play
        /// session does not linger when domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => I = null;

        /// <summary>
        /// Sorting order 20 decides which panels this document draws above.
        /// </summary>
        void Awake() { I = this; doc = UIT.Doc(gameObject, "MainMenu", 20); }
        void OnEnable()
        {
            I = this;
            // Fetches the document again if it is missing, then stops early when the UXML has no
            // "menu" element, which leaves menu null so Show and PointerOver do nothing.
            if (doc == null) doc = UIT.Doc(gameObject, "MainMenu", 20);
            root = doc.rootVisualElement; if (root == null || root.Q("menu") == null) return;
            // With the root ignoring picks, clicks on empty screen reach the game and only the
            // menu's own elements block input.
            root.pickingMode = PickingMode.Ignore;
            menu = root.Q("menu"); page = root.Q<ScrollView>("page");
            // Reapplies the safe area after every layout change; ApplySafeArea returns without
            // writing when the insets are unchanged, so its own style writes do not set off an
            // endless cycle of geometry events.
            menu?.RegisterCallback<GeometryChangedEvent>(_ => UIT.ApplySafeArea(menu));
            // Only the scrollbars are hidden; the page still scrolls vertically.
            if (page != null) { page.mode = ScrollViewMode.Vertical; page.horizontalScrollerVisibility = ScrollerVisibility.Hidden; page.verticalScrollerVisibility = ScrollerVisibility.Hidden; }
            sideTitle = root.Q<Label>("side-title"); sideText = root.Q<Label>("side-text");
            // The menu starts hidden and appears only through Show.
            UIT.Show(menu, false);
        }
        /// <summary>True quando o cursor do mouse está sobre a área visível do menu.</summary>
        public bool PointerOver(Vector2 screen) => menu != null && menu.resolvedStyle.display != DisplayStyle.None
                                                   && UIT.PointerOver(doc, screen);

        /// <summary>
        /// Showing always returns to the Home page and recomputes the side text, so the menu never
        /// reopens on a stale sub-page.
        /// </summary>
        public void Show(bool on)
        {
            if (menu == null) return;
            UIT.Show(menu, on); if (on) { RefreshSide(); Home(); }
        }

        void RefreshSide()
        {
            var save = SaveSystem.Data; var levels = GameRoot.I.content.levels;
            // The current level is clamped into 1..Count before it is used as an index; a save
            // with currentLevel 0 shows level 1, and one with 12 in an eight-level list shows
            // level 8.
            int i = Mathf.Clamp(save.currentLevel, 1, levels.Count);
            sideTitle.text = $"Fase {i} — {levels[i - 1].title}";
            sideText.text = SaveSystem.HasProgress
                ? $"Dificuldade {Util.DiffName(save.difficulty)} · {save.highestUnlocked} de {levels.Count} fases liberadas."
                : "Karl e a Resistência 645 precisam atravessar oito regiões devastadas até o Representante Supremo Rark.";
        }

        // -------- páginas --------
        void Clear() => page.Clear();
        void Section(string s) => UIT.L(page, s, "menu-section");
        void Text(string s) => UIT.L(page, s, "menu-text");
        /// <summary>
        /// "menu-item" is always the first class, so UIT.B never falls back to its default "btn"
        /// class; the extra classes follow it.
        /// </summary>
        Button Item(string label, Action a, params string[] extra)
        {
            var cls = new List<string> { "menu-item" }; cls.AddRange(extra);
            return UIT.B(page, label, a, cls.ToArray());
        }
        void Back(Action a) => Item("‹  VOLTAR", a, "back");

        void Home()
        {
            Clear();
            // With progress, the primary button resumes the saved level; without it, the button
            // opens difficulty selection. The method group is wrapped in new Action so both
            // branches of the conditional share a delegate type.
            Item(SaveSystem.HasProgress ? "CONTINUAR" : "INICIAR JOGO", SaveSystem.HasProgress
                ? () => GameRoot.I.StartLevel(SaveSystem.Data.currentLevel) : new Action(NewGame), "primary");
            // This second start entry is shown only when a save has progress, because without
            // progress the primary button already starts a new game.
            Item("INICIAR JOGO", () => StartMenu()).style.display = SaveSystem.HasProgress ? DisplayStyle.Flex : DisplayStyle.None;
            Item("AJUDA / CONTROLES", Help);
            Item("OPÇÕES", Options);
            Item("CRÉDITOS", Credits);
            Item("SAIR", () => Application.Quit());
        }

        void StartMenu()
        {
            Clear();
            Section("INICIAR JOGO");
            Item("CRIAR NOVO JOGO", NewGame, "primary");
            Item("CARREGAR JOGO", LoadGame).SetEnabled(SaveSystem.HasProgress);
            Back(Home);
        }

        void NewGame()
        {
            Clear(); Section("DIFICULDADE");
            Text("Multiplica a vida e o dano dos inimigos.");
            Item("FÁCIL", () => Begin(Dificuldade.Facil), "small");
            Item("NORMAL", () => Begin(Dificuldade.Normal), "small", "primary");
            Item("DIFÍCIL", () => Begin(Dificuldade.Dificil), "small");
            Back(Home);
        }
        /// <summary>
        /// Creates the new save with the chosen difficulty before starting level 1, so the level
        /// runs against fresh save data.
        /// </summary>
        static void Begin(Dificuldade d) { SaveSystem.NewGame(d); GameRoot.I.StartLevel(1); }

        void LoadGame()
        {
            Clear(); Section("CARREGAR · " + Util.DiffName(SaveSystem.Data.difficulty).ToUpper());
            var save = SaveSystem.Data; var levels = GameRoot.I.content.levels;
            for (int i = 0; i < levels.Count; i++)
            {
                // num is declared inside the loop, so each button's closure captures its own level
                // number. A level is playable when its number is at most highestUnlocked; with 3
                // unlocked, levels 1 to 3 are enabled and the rest show dashes.
                int num = i + 1; bool unlocked = num <= save.highestUnlocked;
                // bestScores is indexed by level position; the record suffix appears only for
                // scores above zero and uses thousands separators.
                string best = save.bestScores[i] > 0 ? $"  <size=16><color=#8F8A80>recorde {save.bestScores[i]:N0}</color></size>" : "";
                Item(unlocked ? $"{num}. {levels[i].title.ToUpper()}{best}" : $"{num}. ———", () => GameRoot.I.StartLevel(num), "small").SetEnabled(unlocked);
            }
            Back(StartMenu);
        }

        void Help()
        {
            Clear(); Section("AJUDA / CONTROLES");
            Text("Karl e sua equipe de cientistas precisam sobreviver às hordas noturnas e manter os geradores funcionando — geradores danificados reduzem a eficiência de todas as torres. Prisioneiros salvos viram recursos na próxima fase; se os zumbis chegarem antes, viram zumbis.");
            Text("<color=#F2A830>ESC</color> pausa / cancelar   ·   <color=#F2A830>ESPAÇO</color> acelera o tempo\n<color=#F2A830>C</color> cientista ocioso   ·   <color=#F2A830>B</color> melhoria   ·   <color=#F2A830>1-5</color> construir torre\n<color=#F2A830>V</color> visão interna da torre   ·   <color=#F2A830>X</color> desmontar   ·   <color=#F2A830>N</color> antecipar a noite\n<color=#F2A830>WASD / borda</color> mover câmera   ·   <color=#F2A830>Q / E / botão do meio</color> girar   ·   <color=#F2A830>roda</color> zoom\n<color=#F2A830>Botão direito</color> mover cientistas ou mandá-los ajudar numa obra");
            Back(Home);
        }

        void Credits()
        {
            Clear(); Section("CRÉDITOS");
            Text("<color=#F2A830>Game design e programação</color>\nRafael Costa Lima\n\nGDD original \"Resistência 645\" — Estúdio Horizonte, São Paulo, 2011\nProtótipo mobile 2013 · Remake Unity 6.7 (URP) 2026\n\n<color=#F2A830>Áudio</color>\nThe Sound Kit (TSK-01 a TSK-07) · freeSFX.co.uk · Nosoapradio (DST)\n\n<color=#F2A830>Fontes</color>\nOswald e Barlow Condensed (SIL Open Font License)");
            Back(Home);
        }

        /// <summary>
        /// Every control applies its change immediately; quality and the two scale sliders also
        /// store the value in the save and write it out.
        /// </summary>
        void Options()
        {
            Clear(); Section("OPÇÕES");
            var save = SaveSystem.Data;
            // qualidade
            var q = new DropdownField("Qualidade", new List<string>(QualitySettings.names), QualitySettings.GetQualityLevel());
            q.AddToClassList("dropdown");
            // The selected index is read from the dropdown rather than the event string and passed
            // to QualitySettings with expensive changes applied.
            q.RegisterValueChangedCallback(e => { int idx = q.index; QualitySettings.SetQualityLevel(idx, true); save.quality = idx; SaveSystem.Save(); });
            page.Add(q);
            // resolução & tela cheia
            var res = Screen.resolutions; var names = new List<string>(); int cur = 0;
            // The current entry is the last resolution whose width and height match the screen; if
            // none matches, the dropdown shows the first one.
            for (int i = 0; i < res.Length; i++) { names.Add($"{res[i].width} x {res[i].height}"); if (res[i].width == Screen.width && res[i].height == Screen.height) cur = i; }
            if (names.Count > 0)
            {
                var r = new DropdownField("Resolução", names, cur); r.AddToClassList("dropdown");
                // res is captured by the callback, so the chosen index maps to the same array that
                // built the list; the current fullscreen mode is kept and nothing is stored in the
                // save.
                r.RegisterValueChangedCallback(e => { var rr = res[r.index]; Screen.SetResolution(rr.width, rr.height, Screen.fullScreenMode); });
                page.Add(r);
            }
            var full = new Toggle("Tela cheia") { value = Screen.fullScreen };
            full.RegisterValueChangedCallback(e => Screen.fullScreen = e.newValue); page.Add(full);
            // interface
            AddSlider(page, "TAMANHO DA INTERFACE", Mathf.InverseLerp(UIT.MinUserScale, UIT.MaxUserScale,
                save.uiScale <= 0 ? 1 : save.uiScale), v => { save.uiScale = Mathf.Lerp(UIT.MinUserScale, UIT.MaxUserScale, v); UIT.ApplyUserScale(save.uiScale); SaveSystem.Save(); });
            // Scalable Buffer (render scale) — performance
            AddSlider(page, "ESCALA DE RENDERIZAÇÃO (DESEMPENHO)",
                Mathf.InverseLerp(0.5f, 1.5f, save.renderScale), v => { save.renderScale = Mathf.Lerp(0.5f, 1.5f, v); ApplyRenderScale(save.renderScale); SaveSystem.Save(); });
            // áudio
            var am = AudioManager.I;
            // Each volume slider passes the other two current values unchanged, so moving one
            // channel leaves the rest as they were.
            if (am != null)
            {
                AddSlider(page, "VOLUME GERAL", am.master, v => am.ApplyVolumes(v, am.music, am.sfx));
                AddSlider(page, "MÚSICA", am.music, v => am.ApplyVolumes(am.master, v, am.sfx));
                AddSlider(page, "EFEITOS", am.sfx, v => am.ApplyVolumes(am.master, am.music, v));
            }
            Back(Home);
        }
        /// <summary>
        /// Every slider is normalised to 0..1; callers convert to and from their real ranges.
        /// </summary>
        static void AddSlider(VisualElement parent, string label, float value, Action<float> onChange)
        {
            UIT.L(parent, label, "opt-label");
            var s = new Slider(0, 1, SliderDirection.Horizontal, 0f) { value = value };
            s.RegisterValueChangedCallback(e => onChange(e.newValue));
            parent.Add(s);
        }

        /// <summary>
        /// Writes straight to the active URP asset, clamped to 0.5..2, and does nothing when the
        /// active pipeline is not URP.
        /// </summary>
        public static void ApplyRenderScale(float s)
        {
            var urp = GraphicsSettings.currentRenderPipeline as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
            if (urp != null) urp.renderScale = Mathf.Clamp(s, 0.5f, 2f); // Dynamic Resolution/Buffer
        }
    }
}

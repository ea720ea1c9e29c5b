/*
 * Builds and drives the in-level UI Toolkit overlay. OnEnable looks up the named elements of the
 * HUD document, binds its buttons to LevelSession, PlayerController and RTSCamera actions, and
 * creates fixed pools of hidden elements: edge indicators, timeline pips, world bars and speech
 * bubbles. Each Update, when a session exists and the HUD is displayed, refreshes the header text
 * from the session and Registry. It then runs the timeline, cards, selection, bars (which ends
 * with the edge markers), barks and touch passes, and fades the toast and banner by their timers.
 * Other scripts push messages, hints, the drag box and the crosshair, and open dialogs that all
 * share one overlay and one scroll body.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.InputSystem;
using System.Collections.Generic;

namespace RALMELIO
{
    /// <summary>In-level HUD built on runtime UI Toolkit.</summary>
    public class HUD : MonoBehaviour
    {
        /// <summary>
        /// Set in both Awake and OnEnable, so it points at the latest enabled HUD; the static
        /// PointerOverUI and the dialog calls elsewhere reach the HUD through it.
        /// </summary>
        public static HUD I;

        /// <summary>
        /// Runs at subsystem registration, before any scene loads, so a HUD reference left in the
        /// static from a previous play session is cleared.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => I = null;

        private UIDocument doc;
        private VisualElement root;
        private VisualElement hud;
        private VisualElement world;
        private VisualElement overlay;

        // refs
        private Label res, sci, work, time, power, phase, bfg, selLetter, selTitle, selSub, selStatus, selHint, hint, toast, bannerTitle, bannerSub, fpLine;
        private VisualElement powerFill, timeline, selPanel, selPortrait, selStats, drag, crosshair, banner;
        private ScrollView modal;
        private VisualElement tPlace, tExit, tCancel;
        private Button tConfirm;
        /// <summary>
        /// Number of direction sectors for off-screen markers; each covers 360/16 = 22.5 degrees
        /// around the screen centre.
        /// </summary>
        const int EdgeBuckets = 16;
        const float TLWidth = 740f;
        /// <summary>
        /// Panel x of a pip whose spawn is due now; later spawns sit further right.
        /// </summary>
        const float TLGate = 110f;
        /// <summary>
        /// Seconds of upcoming spawns drawn on the timeline. A spawn 15 s away lands at 110 + 15/30
        /// × 610 = 415.
        /// </summary>
        const float TLWindow = 30f;

        /// <summary>
        /// Indexed like Kinds: cards[0] is the element "card-1" and starts placement of Kinds[0].
        /// </summary>
        private readonly Button[] cards = new Button[9];
        private readonly List<Label> pips = new List<Label>();
        private readonly List<VisualElement> bars = new List<VisualElement>();
        private readonly List<VisualElement> fills = new List<VisualElement>();
        private readonly List<VisualElement> edges = new List<VisualElement>();
        private readonly List<VisualElement> chevrons = new List<VisualElement>();
        private readonly List<Label> edgeCounts = new List<Label>();
        /// <summary>
        /// Per-bucket scratch data, reset every frame in UpdateEdges: enemy count, summed unit
        /// direction, and whether any enemy in the bucket flies.
        /// </summary>
        private readonly int[] edgeN = new int[EdgeBuckets];
        private readonly Vector2[] edgeDir = new Vector2[EdgeBuckets];
        private readonly bool[] edgeAir = new bool[EdgeBuckets];
        private readonly List<BarkSlot> barks = new List<BarkSlot>();
        private Button btnNight, btnSpeed, btnUpgrade, btnView, btnFire, btnSell;

        /// <summary>
        /// The order here fixes which card element builds which tower kind.
        /// </summary>
        static readonly TowerKind[] Kinds =
        {
            TowerKind.Metralhadora, TowerKind.Incendiaria, TowerKind.Tesla, TowerKind.AntiAerea, TowerKind.Experimental9000,
            TowerKind.Holofote, TowerKind.Morteiro, TowerKind.Criogenica, TowerKind.Railgun
        };

        /// <summary>
        /// toastT and bannerT count down in seconds and double as opacity once below 1. fpT is the
        /// time until the next operator line. pulse runs from 0 to 1 and scales the resources
        /// label.
        /// </summary>
        float toastT, bannerT, fpT, pulse;

        void Awake()
        {
            I = this;
            // Fetches the UIDocument early so OnEnable can read its root.
            doc = UIT.Doc(gameObject, "HUD", 10);
        }

        void OnEnable()
        {
            I = this;
            // Falls back to fetching the document if the reference from Awake is missing.
            if (doc == null) doc = UIT.Doc(gameObject, "HUD", 10);
            root = doc.rootVisualElement;
            // Stops before any lookup when the layout has no "hud" element. On the first enable
            // hud then stays null, and SetVisible and Update both check for that.
            if (root == null || root.Q("hud") == null) return;
            // Drags must reach the 3D world, so the root itself ignores picking.
            root.pickingMode = PickingMode.Ignore;
            hud = root.Q("hud");
            world = root.Q("world-layer");
            overlay = root.Q("overlay");
            modal = root.Q<ScrollView>("modal"); // created empty in UXML — the scrollable body
            // Vertical-only scrolling with both scrollbars hidden, so long dialogs scroll by drag
            // without visible bars.
            if (modal != null) { modal.mode = ScrollViewMode.Vertical; modal.horizontalScrollerVisibility = ScrollerVisibility.Hidden; modal.verticalScrollerVisibility = ScrollerVisibility.Hidden; }

            res = root.Q<Label>("res"); sci = root.Q<Label>("sci"); work = root.Q<Label>("work"); time = root.Q<Label>("time");
            power = root.Q<Label>("power"); powerFill = root.Q("power-fill"); phase = root.Q<Label>("phase"); timeline = root.Q("timeline"); bfg = root.Q<Label>("bfg");
            selPanel = root.Q("panel-sel"); selPortrait = root.Q("sel-portrait"); selLetter = root.Q<Label>("sel-letter"); selTitle = root.Q<Label>("sel-title");
            selSub = root.Q<Label>("sel-sub"); selStatus = root.Q<Label>("sel-status"); selStats = root.Q("sel-stats"); selHint = root.Q<Label>("sel-hint");
            hint = root.Q<Label>("hint"); toast = root.Q<Label>("toast"); banner = root.Q("banner"); bannerTitle = root.Q<Label>("banner-title"); bannerSub = root.Q<Label>("banner-sub");
            fpLine = root.Q<Label>("fp-line"); drag = root.Q("drag"); crosshair = root.Q("crosshair");
            btnNight = root.Q<Button>("btn-night"); btnSpeed = root.Q<Button>("btn-speed"); btnUpgrade = root.Q<Button>("btn-upgrade");
            btnView = root.Q<Button>("btn-view"); btnFire = root.Q<Button>("btn-fire"); btnSell = root.Q<Button>("btn-sell");

            // Each handler goes through a null-conditional singleton, so a press with no session,
            // controller or camera does nothing.
            UIT.Bind(root, "btn-night", () => LevelSession.I?.StartNight());
            UIT.Bind(root, "btn-speed", () => LevelSession.I?.CycleSpeed());
            UIT.Bind(root, "btn-pause", () => LevelSession.I?.SetPaused(true));
            UIT.Bind(root, "btn-upgrade", () => PlayerController.I?.UpgradeSelected());
            UIT.Bind(root, "btn-view", () => PlayerController.I?.ToggleTowerView());
            UIT.Bind(root, "btn-fire", () => PlayerController.I?.BeginTargeting9000());
            UIT.Bind(root, "btn-sell", () => PlayerController.I?.SellSelected());
            // Mobile/stylus has no right-button and no C/X/B keys — every action needs a button.
            UIT.Bind(root, "t-idle", () => PlayerController.I?.SelectIdleScientist());
            UIT.Bind(root, "t-all", () => PlayerController.I?.SelectAllScientists());
            UIT.Bind(root, "t-cancel", () => PlayerController.I?.CancelOrDeselect());
            UIT.Bind(root, "t-confirm", () => PlayerController.I?.ConfirmPlacement());
            UIT.Bind(root, "t-place-cancel", () => PlayerController.I?.CancelMode());
            UIT.Bind(root, "t-exitview", () => RTSCamera.I?.ExitTowerView());
            tPlace = root.Q("t-place"); tConfirm = root.Q<Button>("t-confirm"); tExit = root.Q("t-exitview"); tCancel = root.Q("t-cancel");

            for (int i = 0; i < Kinds.Length; i++)
            {
                // The loop copies the kind into a fresh local. The lambda captures that copy, so
                // each card keeps its own kind instead of all reading the final loop index.
                TowerKind k = Kinds[i];
                cards[i] = root.Q<Button>("card-" + (i + 1));
                UIT.Bind(root, "card-" + (i + 1), () => PlayerController.I?.BeginPlacement(k));
            }

            // Emptying the pools before refilling means a second OnEnable starts the lists fresh
            // rather than appending to entries from the earlier pass.
            pips.Clear(); bars.Clear(); fills.Clear(); barks.Clear(); edges.Clear(); chevrons.Clear(); edgeCounts.Clear();

            // Edge indicators for off-screen enemies.
            for (int i = 0; i < EdgeBuckets; i++)
            {
                // Indicators live in the world layer with picking off at every level, so they
                // never swallow clicks or drags meant for the map.
                var e = UIT.E(world, "edge-ind");
                e.pickingMode = PickingMode.Ignore;
                var chev = UIT.E(e, "edge-chevron");
                chev.pickingMode = PickingMode.Ignore;
                var n = UIT.L(e, "", "edge-count");
                n.pickingMode = PickingMode.Ignore;
                UIT.Show(e, false);
                edges.Add(e); chevrons.Add(chev); edgeCounts.Add(n);
            }

            // Wave timeline pips
            for (int i = 0; i < 60; i++)
            {
                var p = UIT.L(timeline, "", "tl-pip");
                p.pickingMode = PickingMode.Ignore;
                UIT.Show(p, false);
                pips.Add(p);
            }

            // World bars
            for (int i = 0; i < 160; i++)
            {
                var bar = UIT.E(world, "bar");
                bar.pickingMode = PickingMode.Ignore;
                var fill = UIT.E(bar, "bar-fill");
                fill.pickingMode = PickingMode.Ignore;
                UIT.Show(bar, false);
                bars.Add(bar); fills.Add(fill);
            }

            // Six speech-bubble labels; Bark reuses a free one or overwrites the first.
            for (int i = 0; i < 6; i++)
            {
                var bark = UIT.L(world, "", "bark");
                bark.pickingMode = PickingMode.Ignore;
                UIT.Show(bark, false);
                barks.Add(new BarkSlot { label = bark });
            }
            UIT.Show(drag, false);
            UIT.Show(crosshair, false);
            UIT.Show(overlay, false);
            // Toast and banner stay invisible anyway, because their timers start at 0 and so their
            // opacity is 0.
            toast.text = ""; bannerTitle.text = ""; bannerSub.text = ""; fpLine.text = ""; hint.text = "";
            // The HUD starts hidden; ShowIntro later calls SetVisible(true).
            SetVisible(false);
        }

        // Is the mouse over a HUD element?
        public static bool PointerOverUI()
        {
            // With no mouse device, for example touch only, this reports false.
            var m = Mouse.current;
            return m != null && PointerOverUI(m.position.ReadValue());
        }

        // Screen point covered by the HUD or the main menu.
        public static bool PointerOverUI(Vector2 pos)
        {
            // Checks the HUD document first, then the main menu, so a point over either counts as
            // covered.
            if (I != null && UIT.PointerOver(I.doc, pos)) return true;
            return MainMenuUI.I != null && MainMenuUI.I.PointerOver(pos);
        }

        public void SetVisible(bool v)
        {
            // Nothing to show before OnEnable has found the "hud" element.
            if (hud == null) return;
            UIT.Show(hud, v);
            // Hiding the HUD also closes any open dialog, so no modal is left over the map.
            if (!v) CloseOverlay();
        }

        void Update()
        {
            // Called before the early return, so the safe-area inset runs every frame even while
            // the HUD is hidden.
            UIT.ApplySafeArea(hud, world);
            var s = LevelSession.I;
            // A HUD hidden through SetVisible resolves to display None, which skips all per-frame
            // refresh work.
            if (s == null || hud == null || hud.resolvedStyle.display == DisplayStyle.None) return;
            // Unscaled time keeps fades, pulses and the operator timer independent of
            // Time.timeScale.
            float dt = Time.unscaledDeltaTime;

            res.text = s.Resources.ToString();
            // pulse drops by 2 per second, so a bump from PulseResources lasts 0.5 s and starts at
            // 1.12× scale.
            pulse = Mathf.MoveTowards(pulse, 0, dt * 2);
            res.style.scale = new Scale(Vector3.one * (1 + pulse * 0.12f));
            // Counts how many registered scientists report IsWorking; the work label stays empty
            // when none do.
            int sc = Registry.Scientists.Count, busy = 0;
            foreach (var scientist in Registry.Scientists) if (scientist.IsWorking) busy++;
            sci.text = $"Cientistas {sc}/{s.ScientistsTotal}";
            work.text = busy > 0 ? $"{busy} trabalhando" : "";
            time.text = "Tempo na fase  " + Util.Time(s.Elapsed);
            // Efficiency is clamped for the bar width. At 0.5 the fill is 50% wide and its colour
            // sits halfway between red and blue; Color.Lerp clamps its own factor.
            powerFill.style.width = Length.Percent(Mathf.Clamp01(s.PowerEfficiency) * 100);
            powerFill.style.backgroundColor = Color.Lerp(new Color(0.91f, 0.28f, 0.23f), new Color(0.37f, 0.83f, 1f), s.PowerEfficiency);
            power.text = $"ENERGIA {Mathf.RoundToInt(s.PowerEfficiency * 100)}%";
            // A day with a positive dayDuration shows a countdown clamped at zero; otherwise it
            // shows an untimed prompt. The night text adds enemies on the map and those still to
            // spawn.
            if (s.phase == LevelSession.Phase.Dia)
                phase.text = s.def.dayDuration > 0
                    ? $"DIA {s.NightIndex + 1}  ·  A NOITE CHEGA EM {Util.Time(Mathf.Max(0, s.DayTimer))}"
                    : $"DIA {s.NightIndex + 1}  ·  PREPARE A DEFESA";
            else if (s.phase == LevelSession.Phase.Noite)
                phase.text = $"NOITE {s.NightIndex + 1}/{s.NightsTotal}  ·  {Registry.Enemies.Count} NO MAPA  ·  {s.Spawner.Remaining} A CAMINHO";
            UIT.Show(btnNight, s.phase == LevelSession.Phase.Dia);     // starting the night moots the button
            // The speed label shows the current multiplier with no decimals, plus the Space key
            // hint when not on touch UI.
            btnSpeed.text = $"VELOCIDADE {LevelSession.Speeds[s.SpeedIndex]:0}X{K("ESPAÇO")}";
            bool bf = false, rdy = false;
            // bf becomes true if any built Experimental9000 exists, and rdy if any built one is
            // Ready; with none built the label is empty.
            foreach (var t in Registry.Towers) if (t is Experimental9000Tower e && e.built) { bf = true; rdy |= e.Ready; }
            bfg.text = bf ? $"EXPERIMENTAL 9000 · {s.BfgUsesLeft} DISPARO(S){(rdy ? " · PRONTA" : "")}" : "";

            UpdateTimeline(s);
            UpdateCards(s);
            UpdateSelection(s);
            UpdateBars();
            UpdateBarks(dt);
            UpdateTouch();

            // After Toast sets 3.5 s, opacity stays 1 for 2.5 s and then fades over the last
            // second; the banner works the same way.
            toastT -= dt; toast.style.opacity = Mathf.Clamp01(toastT);
            bannerT -= dt; banner.style.opacity = Mathf.Clamp01(bannerT);

            // First person overlay line.
            var inside = RTSCamera.I != null ? RTSCamera.I.ViewedTower : null;
            // Only while viewing from inside a tower. fpT reset to 0 on exit makes the first line
            // appear on the first frame after entering; later lines come every 4 to 8 s.
            if (inside != null)
            {
                fpT -= dt;
                if (fpT <= 0) { fpT = Random.Range(4f, 8f); fpLine.text = "Operador: “" + inside.OperatorLine() + "”\n<size=16><color=#8F8A80>ESC ou V para sair · botão direito para olhar</color></size>"; }
            }
            else { fpLine.text = ""; fpT = 0; }
        }

        /// <summary>
        /// Key hints such as "  [N]" are dropped on touch UI, where there are no hotkeys.
        /// </summary>
        static string K(string key) => TouchControls.IsTouchUI ? "" : "  [" + key + "]";

        // One hand, no hover, no right button, no hotkeys: everything must have a button.
        void UpdateTouch()
        {
            bool touch = TouchControls.IsTouchUI;
            // The "touch" class records the last mode, so button labels are rewritten only when
            // the input mode flips, not every frame.
            if (hud.ClassListContains("touch") != touch)
            {
                hud.EnableInClassList("touch", touch);
                if (btnNight != null) btnNight.text = "INICIAR NOITE" + K("N");
                if (btnView != null) btnView.text = "VISÃO INTERNA" + K("V");
                var pz = hud.Q<Button>("btn-pause");
                if (pz != null) pz.text = "PAUSA" + K("ESC");
            }
            var pc = PlayerController.I;
            var cam = RTSCamera.I;
            bool inTower = cam != null && cam.InTowerView;
            // Confirm and cancel for placement show only on touch UI, in Construindo mode and
            // outside tower view. Confirm stays disabled until the ghost reports ready.
            UIT.Show(tPlace, touch && pc != null && pc.mode == PlayerController.Mode.Construindo && !inTower);
            if (tConfirm != null) tConfirm.SetEnabled(pc != null && pc.GhostReady);
            UIT.Show(tExit, touch && inTower);
            // Cancel shows on any input type whenever scientists or a tower are selected or the
            // controller is in any mode other than Normal.
            UIT.Show(tCancel, pc != null && (pc.selected.Count > 0 || pc.selectedTower != null || pc.mode != PlayerController.Mode.Normal));
        }

        // ---------------- Timeline ----------------

        void UpdateTimeline(LevelSession s)
        {
            // used counts pips placed this frame; every pip from there on is hidden, so outside
            // the night all pips disappear.
            int used = 0;
            if (s.phase == LevelSession.Phase.Noite)
            {
                foreach (var (ev, wait) in s.Spawner.Upcoming(TLWindow))
                {
                    if (used >= pips.Count) break;
                    var p = pips[used++];
                    UIT.Show(p, true);
                    // Negative waits are clamped to the gate. A wait of 30 s reaches 110 + 610 =
                    // 720.
                    p.style.left = TLGate + Mathf.Max(0, wait) / TLWindow * 610;
                    p.style.backgroundColor = IconColor(ev.def.kind);
                    p.text = IconLetter(ev.def.kind);
                }
            }
            for (; used < pips.Count; used++) UIT.Show(pips[used], false);
        }

        /// <summary>
        /// Colour per enemy kind, shared by the timeline pips; any kind not listed falls to red.
        /// </summary>
        public static Color IconColor(EnemyKind k)
        {
            switch (k)
            {
                case EnemyKind.Zumbi: return new Color(0.55f, 0.75f, 0.45f);
                case EnemyKind.ZumbiMutante: return new Color(0.95f, 0.40f, 0.30f);
                case EnemyKind.AlienSoldado: return new Color(0.70f, 0.50f, 1f);
                case EnemyKind.AlienRobo: return new Color(0.72f, 0.76f, 0.82f);
                case EnemyKind.NaveAlien: return new Color(1f, 0.45f, 0.85f);
                default: return new Color(1f, 0.20f, 0.30f);
            }
        }

        static string IconLetter(EnemyKind k)
        {
            switch (k)
            {
                case EnemyKind.Zumbi: return "Z";
                case EnemyKind.ZumbiMutante: return "M";
                case EnemyKind.AlienSoldado: return "S";
                case EnemyKind.AlienRobo: return "R";
                case EnemyKind.NaveAlien: return "N";
                default: return "C";
            }
        }

        // ---------------- Tower cards ----------------

        void UpdateCards(LevelSession s)
        {
            // Null card elements are skipped, and a card whose tower has no definition is hidden.
            for (int i = 0; i < cards.Length; i++)
            {
                var c = cards[i]; if (c == null) continue;
                var def = s.content.Tower(Kinds[i]);
                if (def == null) { UIT.Show(c, false); continue; }
                // Locked when the tower unlocks on a later level number. Unlocked but unaffordable
                // cards are disabled without the locked class; for example cost 150 with 120
                // resources.
                bool locked = def.unlockLevel > s.def.number;
                c.SetEnabled(!locked && s.Resources >= def.cost);
                c.EnableInClassList("card-locked", locked);
                // Child labels "name" and "cost" are looked up and rewritten every frame.
                c.Q<Label>("name").text = def.displayName;
                c.Q<Label>("cost").text = locked ? $"LIBERA NA FASE {def.unlockLevel}" : def.cost.ToString();
            }
        }

        // ---------------- Selection panel ----------------

        void StatRow(string k, string v)
        {
            // Adds a key/value row to selStats. UpdateSelection clears selStats each frame, so
            // rows are rebuilt every frame rather than accumulating.
            var row = UIT.E(selStats, "stat-row");
            UIT.L(row, k, "stat-key");
            UIT.L(row, v, "stat-val");
        }

        void UpdateSelection(LevelSession s)
        {
            // A selected tower takes precedence over selected scientists; with neither, the panel
            // is hidden.
            var pc = PlayerController.I;
            var tw = pc != null ? pc.selectedTower : null;
            selStats.Clear();
            if (tw != null)
            {
                UIT.Show(selPanel, true);
                selPortrait.style.backgroundColor = tw.def.color;
                selLetter.text = tw.def.displayName.Substring(0, 1);
                selTitle.text = tw.def.displayName;
                // level is zero-based, so it is shown plus one; the tag reads air and ground, air
                // only, or ground from the def flags.
                selSub.text = $"NÍVEL {tw.level + 1}  ·  {(tw.def.hitsAir ? (tw.def.hitsGround ? "AR E TERRA" : "AÉREO") : "TERRESTRE")}";
                selStatus.text = !tw.built ? $"Construindo {Mathf.RoundToInt(tw.progress * 100)}% · {tw.WorkerCount} cientista(s)"
                    : tw.upgrading ? $"Melhorando {Mathf.RoundToInt(tw.progress * 100)}% · {tw.WorkerCount} cientista(s)"
                    : "Operacional";
                var cur = tw.Cur;
                // Levels run 0 to 2. Next-level stats exist only below 2, so at level 2 up is null
                // and every Diff returns an empty string.
                var up = tw.level < 2 ? tw.def.levels[tw.level + 1] : null;
                // Shows the change to the next level in green. Range 12 to 14 gives "  +2.0"; a
                // lower value gets its minus sign from ToString; equal values show nothing.
                string Diff(float a, float b, string f) => up == null || Mathf.Approximately(a, b) ? "" : $"  <color=#6FE38C>{(b > a ? "+" : "")}{(b - a).ToString(f)}</color>";
                StatRow("Abates", tw.kills.ToString());
                if (tw is Experimental9000Tower bfg)
                {
                    StatRow("Recarga", bfg.Ready ? "PRONTA" : Util.Time(bfg.SecondsToReady));
                    // The total of 2 is written into the text; the remaining uses come from the
                    // session.
                    StatRow("Usos nesta fase", $"{s.BfgUsesLeft}/2");
                }
                else if (tw is SpotlightTower)
                {
                    // For the spotlight, damage is a fraction shown as a bonus percent: 0.25 reads
                    // "+25%", followed by the next level's value when one exists.
                    StatRow("Dano extra no facho", $"+{cur.damage * 100:0}%" + (up != null ? $"  → +{up.damage * 100:0}%" : ""));
                    StatRow("Alcance", $"{cur.range:0.0} m{Diff(cur.range, up != null ? up.range : 0, "0.0")}");
                    StatRow("Fachos", $"{cur.multi}");
                }
                else
                {
                    StatRow("Dano", $"{cur.damage:0}{Diff(cur.damage, up != null ? up.damage : 0, "0")}");
                    StatRow("Alcance", $"{cur.range:0.0} m{Diff(cur.range, up != null ? up.range : 0, "0.0")}");
                    StatRow("Cadência", $"{cur.interval:0.00} s{Diff(cur.interval, up != null ? up.interval : 0, "0.00")}");
                }
                StatRow("Eficiência", $"{Mathf.RoundToInt(tw.Power * 100)}%");
                selHint.text = tw.def.description;

                UIT.Show(btnUpgrade, true); UIT.Show(btnView, true); UIT.Show(btnSell, true);
                // At level 2 the label is only the max-level text; otherwise it shows the key hint
                // and the upgrade cost.
                btnUpgrade.text = tw.level >= 2 ? "NÍVEL MÁXIMO" : "MELHORAR" + K("B") + "  ·  " + tw.UpgradeCost;
                // Upgrading needs all four conditions: below max level, construction finished, no
                // upgrade already running, and enough resources.
                btnUpgrade.SetEnabled(tw.level < 2 && tw.built && !tw.upgrading && s.Resources >= tw.UpgradeCost);
                btnView.SetEnabled(tw.built);
                btnSell.text = $"DESMONTAR{K("X")}  ·  +{tw.SellValue}";
                // The fire button exists only for the Experimental9000 and is enabled only when
                // that tower is Ready.
                UIT.Show(btnFire, tw is Experimental9000Tower);
                if (tw is Experimental9000Tower b9)
                {
                    btnFire.text = b9.Ready ? "DISPARAR (MIRA)" : "CARREGANDO " + Util.Time(b9.SecondsToReady);
                    btnFire.SetEnabled(b9.Ready);
                }
            }
            else if (pc != null && pc.selected.Count > 0)
            {
                UIT.Show(selPanel, true);
                UIT.Show(btnUpgrade, false); UIT.Show(btnView, false); UIT.Show(btnFire, false); UIT.Show(btnSell, false);
                selPortrait.style.backgroundColor = new Color(0.9f, 0.9f, 0.88f);
                if (pc.selected.Count == 1)
                {
                    var scientist = pc.selected[0];
                    // The honorific prefix is stripped before taking the first letter, so the
                    // portrait shows the name's initial.
                    selLetter.text = scientist.displayName.Replace("Dr. ", "").Replace("Dra. ", "").Substring(0, 1);
                    selTitle.text = scientist.displayName;
                    selSub.text = "CIENTISTA";
                    // Moving with a job reads as heading to a site, moving without one as plain
                    // moving, building as working on the tower, and any other state as idle.
                    selStatus.text = scientist.state == Scientist.State.Movendo ? (scientist.job != null ? "A caminho da obra" : "Movendo")
                        : scientist.state == Scientist.State.Construindo ? "Trabalhando na torre" : "Ocioso";
                    StatRow("Saúde", $"{Mathf.RoundToInt(scientist.hp)}%");
                }
                else
                {
                    // With several scientists the portrait letter is the count.
                    selLetter.text = pc.selected.Count.ToString();
                    selTitle.text = $"{pc.selected.Count} cientistas";
                    selSub.text = "EQUIPE DE KARL";
                    selStatus.text = "Mais cientistas na mesma obra = mais rápido (+10% do custo por cientista extra).";
                }
                selHint.text = TouchControls.IsTouchUI
                    ? "Toque no chão: ir até lá · toque numa obra: ajudar\nToque em outro cientista para somar · segure: soltar seleção"
                    : "Botão direito: mover / ajudar obra\n1-9: construir torre   ·   C: próximo ocioso";
            }
            else UIT.Show(selPanel, false);
        }

        // ---------------- World bars ----------------

        void UpdateBars()
        {
            // bi is the next free pool slot. The local Bar function captures it and advances it
            // for each bar drawn.
            var cam = RTSCamera.I != null ? RTSCamera.I.cam : null;
            int bi = 0;

            if (cam != null && world.panel != null)
            {
                void Bar(Vector3 w, float v, Color c, float width)
                {
                    if (bi >= bars.Count) return;
                    var wp = cam.WorldToViewportPoint(w);
                    // Points behind the camera, deeper than 95 units, or outside the viewport are
                    // skipped without using a slot.
                    if (wp.z <= 0 || wp.z > 95 || wp.x < 0 || wp.x > 1 || wp.y < 0 || wp.y > 1) return;
                    // Converts the world point to panel coordinates; the bar is then centred
                    // horizontally on it.
                    var p = RuntimePanelUtils.CameraTransformWorldToPanel(world.panel, w, cam);
                    var bar = bars[bi]; var fill = fills[bi]; bi++;
                    UIT.Show(bar, true);
                    bar.style.left = p.x - width * 0.5f;
                    bar.style.top = p.y;
                    bar.style.width = width;
                    fill.style.width = Length.Percent(Mathf.Clamp01(v) * 100);
                    fill.style.backgroundColor = c;
                }

                foreach (var e in Registry.Enemies)
                {
                    if (!e.IsAlive) continue;
                    // Air enemies get a fixed 3.0 height and a wider bar. Ground enemies use 2.4
                    // times their def scale, or 1 without a def. A shield bar sits 0.30 above the
                    // health bar.
                    float barHeight = e.IsAir ? 3.0f : 2.4f * (e.def != null ? e.def.scale : 1);
                    float barWidth = e.IsAir ? 64 : 42;
                    // Enemies are drawn first, so with crowded waves the pool may run out before
                    // generators, cages or towers get bars.
                    if (e.Shield01 > 0) Bar(e.transform.position + Vector3.up * (barHeight + 0.30f), e.Shield01, new Color(0.37f, 0.83f, 1f), barWidth);
                    Bar(e.transform.position + Vector3.up * barHeight, e.Health01, new Color(1f, 0.25f, 0.18f), barWidth);
                }
                // Generators and cages show a bar only when damaged and alive.
                foreach (var g in Registry.Generators)
                    if (g.IsAlive && g.Health01 < 1) Bar(g.transform.position + Vector3.up * 3.4f, g.Health01, new Color(0.37f, 0.83f, 1f), 70);
                foreach (var cg in Registry.Cages)
                    if (cg.IsAlive && cg.Health01 < 1) Bar(cg.transform.position + Vector3.up * 3.4f, cg.Health01, new Color(1f, 0.8f, 0.4f), 60);
                foreach (var t in Registry.Towers)
                {
                    // Towers needing work show build progress in orange; otherwise a bar appears
                    // only when hp is below max.
                    if (t.NeedsWork) Bar(t.transform.position + Vector3.up * 4.8f, t.progress, new Color(0.95f, 0.66f, 0.19f), 70);
                    else if (t.hp < t.def.maxHP) Bar(t.transform.position + Vector3.up * 4.8f, t.hp / t.def.maxHP, new Color(0.91f, 0.28f, 0.23f), 60);
                }
            }
            // Unused bars are hidden. UpdateEdges runs even with no camera so its markers can hide
            // too.
            for (; bi < bars.Count; bi++) UIT.Show(bars[bi], false);
            UpdateEdges(cam);
        }

        // ---------------- Edge direction ----------------

        // Off-screen enemies are grouped by direction; each group shows a chevron and a count at the screen edge.
        void UpdateEdges(Camera cam)
        {
            for (int i = 0; i < EdgeBuckets; i++) { edgeN[i] = 0; edgeDir[i] = Vector2.zero; edgeAir[i] = false; }
            // Uses the laid-out size of the world layer; before layout gives a real size, markers
            // stay hidden.
            float W = world.layout.width, H = world.layout.height;
            // Markers are suppressed while inside a tower view.
            bool show = cam != null && W > 10 && H > 10 && (RTSCamera.I == null || !RTSCamera.I.InTowerView);
            if (show)
                foreach (var e in Registry.Enemies)
                {
                    if (e == null || !e.IsAlive) continue;
                    var wp = cam.WorldToViewportPoint(e.Position);
                    bool behind = wp.z < 0;
                    // Enemies inside the viewport, less a 3% side margin and a 5% top and bottom
                    // margin, need no marker.
                    if (!behind && wp.x > 0.03f && wp.x < 0.97f && wp.y > 0.05f && wp.y < 0.95f) continue;
                    Vector2 d = new Vector2(wp.x - 0.5f, wp.y - 0.5f);
                    // For points behind the camera the projected offset is mirrored, so it is
                    // flipped to point the right way.
                    if (behind) d = -d;
                    // An offset of exactly zero has no direction, so it defaults to straight down.
                    if (d.sqrMagnitude < 1e-6f) d = Vector2.down;
                    d.Normalize();
                    // Atan2 in −π..π is mapped to 0..1 and then to 16 sectors. (1,0) gives 0.5×16
                    // = 8. (−1,0) gives 16, which the clamp moves into sector 15.
                    int bucket = Mathf.Clamp(Mathf.FloorToInt(((Mathf.Atan2(d.y, d.x) + Mathf.PI) / (Mathf.PI * 2)) * EdgeBuckets), 0, EdgeBuckets - 1);
                    edgeN[bucket]++; edgeDir[bucket] += d; edgeAir[bucket] |= e.IsAir;
                }

            // Opacity swings between 0.4 and 1.0 at 6 radians per second.
            float edgeAlpha = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 6);
            for (int i = 0; i < edges.Count; i++)
            {
                var ind = edges[i];
                if (!show || edgeN[i] == 0) { UIT.Show(ind, false); continue; }

                // The summed directions are normalised to give the average heading of the bucket.
                Vector2 d = edgeDir[i].normalized;
                float maxX = W * 0.5f - 56f, maxY = H * 0.5f - 64f;
                // Scales the direction until it meets the nearer edge of the inset rectangle. With
                // W=1000, H=600 and d=(0.8,0.6): maxX=444, maxY=236, t=min(555,393)=393, so x=814
                // and y=64.
                float t = Mathf.Min(maxX / Mathf.Max(Mathf.Abs(d.x), .0001f), maxY / Mathf.Max(Mathf.Abs(d.y), .0001f));
                float x = W * 0.5f + d.x * t;
                // Viewport y grows upward but panel y grows downward, hence the subtraction.
                float y = H * 0.5f - d.y * t;

                UIT.Show(ind, true);
                ind.style.left = x - 22; ind.style.top = y - 22; ind.style.opacity = edgeAlpha;
                // The y is negated for the downward panel axis. The extra 45° turns the corner
                // made by the top and right borders, coloured below, toward the heading.
                float a = Mathf.Atan2(-d.y, d.x) * Mathf.Rad2Deg + 45f;
                chevrons[i].style.rotate = new Rotate(new Angle(a, AngleUnit.Degree));
                // A bucket turns purple if any enemy in it flies, otherwise red.
                Color tint = edgeAir[i] ? new Color(0.75f, 0.45f, 1f) : new Color(1f, .23f, .12f);
                chevrons[i].style.borderTopColor = tint; chevrons[i].style.borderRightColor = tint;
                edgeCounts[i].text = edgeN[i].ToString();
                edgeCounts[i].style.backgroundColor = tint * .8f;
            }
        }

        /// <summary>
        /// One speech bubble: its label, the transform it follows, and seconds left. A life of 0 or
        /// less marks the slot as free.
        /// </summary>
        class BarkSlot { public Label label; public Transform follow; public float life; }

        /// <summary>
        /// Each live bark counts down, tracks its target 2.6 units above it and 28 px higher, and
        /// fades over its final second. It is hidden and freed when time runs out, the target is
        /// destroyed, or there is no camera or panel.
        /// </summary>
        void UpdateBarks(float dt)
        {
            var cam = RTSCamera.I != null ? RTSCamera.I.cam : null;
            foreach (var b in barks)
            {
                if (b.life <= 0) continue;
                b.life -= dt;
                if (b.life <= 0 || b.follow == null || cam == null || world.panel == null) { UIT.Show(b.label, false); b.life = 0; continue; }
                var p = RuntimePanelUtils.CameraTransformWorldToPanel(world.panel, b.follow.position + Vector3.up * 2.6f, cam);
                b.label.style.left = p.x; b.label.style.top = p.y - 28;
                b.label.style.opacity = Mathf.Clamp01(b.life);
            }
        }

        // ---------------- Public pushes ----------------

        public void Toast(string msg, Color c)
        {
            // Does nothing until OnEnable has found the toast label. Opacity fades through toastT
            // in Update.
            if (toast == null) return;
            toast.text = msg; toast.style.color = c; toastT = 3.5f;
        }

        public void Banner(string title, string sub)
        {
            if (banner == null) return;
            // Stays fully visible for 2.5 s, then fades in Update over the last second.
            bannerTitle.text = title; bannerSub.text = sub; bannerT = 3.5f;
        }

        /// <summary>
        /// Only positive gains start the scale bump on the resources label.
        /// </summary>
        public void PulseResources(int n) { if (n > 0) pulse = 1f; }

        public void Ping(Vector3 w) => FX.Flash(w + Vector3.up * 4f, new Color(0.91f, 0.28f, 0.23f), 10f, 14f, 1f);

        public void Bark(Transform who, string line)
        {
            if (barks.Count == 0) return;
            // Prefers a bubble whose life has run out; if all six are busy, the first one is taken
            // over.
            var b = barks.Find(x => x.life <= 0) ?? barks[0];
            b.label.text = "“" + line + "”"; b.follow = who; b.life = 2.8f; UIT.Show(b.label, true);
        }

        public void SetPlacementHint(string s, bool ok)
        {
            if (hint == null) return;
            // A null message clears the hint. ok chooses the normal text colour or the red error
            // colour.
            hint.text = s ?? ""; hint.style.color = ok ? new Color(0.91f, 0.89f, 0.85f) : new Color(0.91f, 0.28f, 0.23f);
        }

        public void SetDragRect(bool on, Vector2 a, Vector2 b)
        {
            if (drag == null) return;
            UIT.Show(drag, on);
            if (!on || drag.panel == null) return;
            // Corners are converted to panel space. Min and Abs give a positive box whichever way
            // the drag runs.
            Vector2 p0 = UIT.ScreenToPanel(drag, a), p1 = UIT.ScreenToPanel(drag, b);
            drag.style.left = Mathf.Min(p0.x, p1.x); drag.style.top = Mathf.Min(p0.y, p1.y);
            drag.style.width = Mathf.Abs(p0.x - p1.x); drag.style.height = Mathf.Abs(p0.y - p1.y);
        }

        public void SetCrosshair(bool on, Vector2 screen)
        {
            if (crosshair == null) return;
            UIT.Show(crosshair, on);
            if (!on || crosshair.panel == null) return;
            Vector2 p = UIT.ScreenToPanel(crosshair, screen);
            crosshair.style.left = p.x;
            crosshair.style.top = p.y;
            // Spins at 60 degrees per second of unscaled time.
            crosshair.style.rotate = new Rotate(new Angle(Time.unscaledTime * 60f, AngleUnit.Degree));
        }

        // ---------------- Modals ----------------

        VisualElement OpenOverlay(bool small)
        {
            // Every dialog wipes the shared body first, so opening one replaces whatever was
            // shown. small toggles the narrower style.
            modal.Clear();
            modal.EnableInClassList("modal-small", small);
            UIT.Show(overlay, true);
            return modal;
        }

        public void CloseOverlay() { if (overlay != null) UIT.Show(overlay, false); }

        static VisualElement Buttons(VisualElement parent) => UIT.E(parent, "modal-buttons");

        public void ShowIntro(LevelSession s)
        {
            // Makes the HUD visible first, since it starts hidden after OnEnable.
            SetVisible(true);
            var m = OpenOverlay(false);
            UIT.L(m, $"FASE {s.def.number} DE {s.content.levels.Count}  ·  {s.def.region.ToUpper()}  ·  {s.NightsTotal} NOITES  ·  {Util.DiffName(s.difficulty).ToUpper()}", "modal-kicker");
            UIT.L(m, s.def.title.ToUpper(), "modal-title");
            MapProgress(m, s.def.number, s.content.levels.Count);
            UIT.L(m, s.def.story, "modal-text");
            UIT.L(m, TouchControls.IsTouchUI
                ? "Toque seleciona cientistas e torres · toque no chão manda ir / numa obra manda ajudar · cartas embaixo constroem · arraste move o mapa · pinça dá zoom · dois dedos girando rotacionam"
                : "Clique/arraste seleciona cientistas · Botão direito move ou manda ajudar numa obra · 1-9 constrói · B melhora · C cientista ocioso · V visão interna · Espaço acelera · Esc pausa · WASD/Q/E/roda: câmera",
                "modal-text-small");
            var b = Buttons(m);
            UIT.B(b, "MENU PRINCIPAL", () => GameRoot.I.ShowMenu());
            // Closes the overlay before handing control to the session.
            UIT.B(b, "COMEÇAR", () => { CloseOverlay(); s.StartPlaying(); }, "btn", "btn-primary");
        }

        void MapProgress(VisualElement parent, int current, int total)
        {
            // Draws a level path with one node per level. Earlier levels are marked done and the
            // current one now.
            var map = UIT.E(parent, "map");
            UIT.E(map, "map-line");
            for (int i = 1; i <= total; i++)
            {
                // Nodes spread from 3% to 97%; with 5 levels they sit at 3, 26.5, 50, 73.5 and 97.
                // The Max guard keeps a single level at 3% instead of dividing by zero.
                float x = 3 + (i - 1) * 94f / Mathf.Max(1, total - 1);
                var dot = UIT.E(map, "map-node"); dot.style.left = Length.Percent(x);
                dot.EnableInClassList("done", i < current);
                dot.EnableInClassList("now", i == current);
                var lab = UIT.L(map, i == 1 ? "Fábrica" : i == total ? "Nave-mãe" : i.ToString(), "map-label");
                lab.style.left = Length.Percent(x);
                lab.EnableInClassList("now", i == current);
                // The first and last labels are aligned left and right with negative margins so
                // they stay near the map's ends.
                if (i == 1) { lab.style.marginLeft = -10; lab.style.unityTextAlign = TextAnchor.UpperLeft; }
                else if (i == total) { lab.style.marginLeft = -110; lab.style.unityTextAlign = TextAnchor.UpperRight; }
            }
        }

        public void ShowPause(bool on)
        {
            // Unpausing only closes the overlay; this method does not unpause by itself.
            if (!on) { CloseOverlay(); return; }
            var m = OpenOverlay(true);
            UIT.L(m, "PAUSA", "modal-title");
            var a = AudioManager.I;
            if (a != null)
            {
                UIT.L(m, "MÚSICA", "opt-label");
                var musicSlider = new Slider(0, 1) { value = a.music };
                // Each slider passes its new value with the other two current volumes, so moving
                // one leaves the rest unchanged.
                musicSlider.RegisterValueChangedCallback(e => a.ApplyVolumes(a.master, e.newValue, a.sfx));
                m.Add(musicSlider);
                UIT.L(m, "EFEITOS", "opt-label");
                var sfxSlider = new Slider(0, 1) { value = a.sfx };
                sfxSlider.RegisterValueChangedCallback(e => a.ApplyVolumes(a.master, a.music, e.newValue));
                m.Add(sfxSlider);
            }
            var b = Buttons(m);
            UIT.B(b, "MENU", () => GameRoot.I.ShowMenu());
            UIT.B(b, "REINICIAR", () => GameRoot.I.RestartLevel());
            UIT.B(b, "CONTINUAR", () => LevelSession.I?.SetPaused(false), "btn", "btn-primary");
        }

        public void ShowWin(LevelSession s)
        {
            // Win dialog: score totals from the session's last score, prisoner bonus and kills.
            // The next-level button appears only when this is not the final level.
            var sc = s.LastScore;
            var m = OpenOverlay(false);
            UIT.L(m, s.IsLastLevel ? "FIM DA GUERRA" : $"FASE {s.def.number} CONCLUÍDA", "modal-kicker");
            UIT.L(m, s.IsLastLevel ? "A RESISTÊNCIA VENCEU" : "SOBREVIVEMOS", "modal-title");
            if (s.IsLastLevel)
                UIT.L(m, "O Primeiro Comandante caiu. Com os fatos expostos ao Representante Supremo, as armas silenciaram. Humanos e Rarks recomeçam — desta vez, juntos.", "modal-text");
            UIT.L(m, sc.total.ToString("N0"), "score");
            UIT.L(m, $"Tempo {sc.time}  ·  Recursos {sc.resources}  ·  Geradores {sc.generators}  ·  Jaulas {sc.cages}", "modal-text-small");
            UIT.L(m, sc.prisonerBonus > 0 ? $"Prisioneiros salvos: +{sc.prisonerBonus} recursos na próxima fase." : "Nenhum prisioneiro sobreviveu.", "modal-text", sc.prisonerBonus > 0 ? "good" : "muted");
            UIT.L(m, $"Inimigos abatidos {s.EnemiesKilled}  ·  Tempo {Util.Time(s.Elapsed)}", "modal-text-small");
            var b = Buttons(m);
            UIT.B(b, "MENU", () => GameRoot.I.ShowMenu());
            UIT.B(b, "JOGAR DE NOVO", () => GameRoot.I.RestartLevel());
            if (!s.IsLastLevel) UIT.B(b, "PRÓXIMA FASE", () => GameRoot.I.StartLevel(s.def.number + 1), "btn", "btn-primary");
        }

        public void ShowLose(string reason)
        {
            var m = OpenOverlay(true);
            // Defeat dialog with the caller's reason and restart or menu buttons, in the smaller
            // modal style.
            UIT.L(m, "DERROTA", "modal-title", "bad");
            UIT.L(m, reason, "modal-text");
            var b = Buttons(m);
            UIT.B(b, "MENU", () => GameRoot.I.ShowMenu());
            UIT.B(b, "TENTAR DE NOVO", () => GameRoot.I.RestartLevel(), "btn", "btn-primary");
        }
    }
}

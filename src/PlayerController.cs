/*
 * Turns keyboard, mouse and touch input into selection, movement, tower placement, upgrades, sales
 * and aiming, through one scene instance reached as I. Each frame Update does nothing unless the
 * level session is in play. It then handles tower view, pause and the hotkeys, and finally acts on
 * the current Mode. The public touch methods work on the same selection list, selected tower, mode
 * and ghost as the mouse path. BeginPlacement and BeginTargeting9000 leave Normal mode. Only
 * CancelMode returns to it, also removing the ghost and the HUD placement hint and crosshair.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace RALMELIO
{
    /// <summary>Controle do jogador com toque + mouse.</summary>
    public class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// Construindo places a tower with a snapped ghost preview. Mirando9000 waits for a ground
        /// point to fire the selected Experimental9000Tower at.
        /// </summary>
        public enum Mode { Normal, Construindo, Mirando9000 }

        /// <summary>
        /// Set in Awake and reset to null at subsystem registration, so a reference from an earlier
        /// play session is not kept when domain reload is skipped.
        /// </summary>
        public static PlayerController I;

        /// <summary>
        /// Select drops the selected tower before adding a scientist. The click and tap paths clear
        /// this list before SelectTower, so scientists and a tower are normally not selected
        /// together.
        /// </summary>
        public readonly List<Scientist> selected = new List<Scientist>();
        public Tower selectedTower;
        public Mode mode = Mode.Normal;
        public TowerDefinition placing;

        /// <summary>
        /// The placement preview exists only between BuildGhost and DestroyGhost. ghostValid and
        /// ghostReason cache the last ValidSpot result from UpdateGhost, which the tap-to-confirm
        /// path and ConfirmPlacement read.
        /// </summary>
        GameObject ghost;
        LineRenderer ghostRing;
        Material ghostMatOk, ghostMatBad;
        bool ghostValid;
        string ghostReason;

        /// <summary>
        /// dragStart is in screen pixels. mouseDownWorld is set only when the left press starts off
        /// the UI, so a drag begun on the HUD never selects.
        /// </summary>
        Vector2 dragStart;
        bool mouseDownWorld;
        /// <summary>
        /// Increments on every C press and is taken modulo the current idle count to rotate through
        /// idle scientists.
        /// </summary>
        int idleCycle;
        /// <summary>
        /// Holds at most the last 16 typed characters, lowercased.
        /// </summary>
        string cheat = "";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; }

        /// <summary>
        /// Both are looked up on every access. S can be null, which Update and the touch entry
        /// points check before doing anything.
        /// </summary>
        Camera Cam => RTSCamera.I.cam;
        LevelSession S => LevelSession.I;

        void Awake() { I = this; }

        /// <summary>
        /// Paired with the unsubscribe in OnDisable, so OnText is registered only while this
        /// component is enabled.
        /// </summary>
        void OnEnable()
        {
            if (Keyboard.current != null) Keyboard.current.onTextInput += OnText;
        }

        void OnDisable()
        {
            if (Keyboard.current != null) Keyboard.current.onTextInput -= OnText;
            DestroyGhost();
        }

        /// <summary>
        /// When the buffer ends with "karl" followed by one of the three words, that word is passed
        /// to S.Cheat and the buffer is emptied. The longest match, "karlamanhecer", is 13
        /// characters, so it fits in the 16-character window.
        /// </summary>
        void OnText(char c)
        {
            if (S == null || !S.InPlay) return;
            cheat += char.ToLowerInvariant(c);
            if (cheat.Length > 16) cheat = cheat.Substring(cheat.Length - 16);
            foreach (var cmd in new[] { "verba", "pular", "amanhecer" })
                if (cheat.EndsWith("karl" + cmd)) { S.Cheat(cmd); cheat = ""; }
        }

        void Update()
        {
            if (S == null || !S.InPlay) return;
            var kb = Keyboard.current;
            var mouse = Mouse.current;
            if (kb == null || mouse == null) return;


            // While TouchControls.Recent is true, all keyboard and mouse handling is skipped for
            // this frame.
            if (TouchControls.Recent) return;
            // In tower view only Escape or V do anything, and both leave the view.
            if (RTSCamera.I.InTowerView)
            {
                if (kb.escapeKey.wasPressedThisFrame || kb.vKey.wasPressedThisFrame)
                    RTSCamera.I.ExitTowerView();
                return;
            }

            // While paused only Escape works, unpausing. No hotkey or mouse action below runs.
            if (S.Paused)
            {
                if (kb.escapeKey.wasPressedThisFrame) S.SetPaused(false);
                return;
            }

            if (kb.spaceKey.wasPressedThisFrame) S.CycleSpeed();
            // Escape backs out one step at a time: first it cancels a mode, then it clears the
            // selection, and only then does it pause.
            if (kb.escapeKey.wasPressedThisFrame) Escape();
            if (kb.cKey.wasPressedThisFrame) SelectIdleScientist();
            if (kb.bKey.wasPressedThisFrame) UpgradeSelected();
            if (kb.vKey.wasPressedThisFrame) ToggleTowerView();
            if (kb.deleteKey.wasPressedThisFrame || kb.xKey.wasPressedThisFrame) SellSelected();
            // N starts the night only during the Dia phase.
            if (kb.nKey.wasPressedThisFrame && S.phase == LevelSession.Phase.Dia) S.StartNight();
            if (kb.fKey.wasPressedThisFrame) FocusSelection();

            // Keys 1–9 map to tower kinds. BeginPlacement itself refuses locked or unaffordable
            // ones.
            if (kb.digit1Key.wasPressedThisFrame || kb.numpad1Key.wasPressedThisFrame) BeginPlacement(TowerKind.Metralhadora);
            if (kb.digit2Key.wasPressedThisFrame || kb.numpad2Key.wasPressedThisFrame) BeginPlacement(TowerKind.Incendiaria);
            if (kb.digit3Key.wasPressedThisFrame || kb.numpad3Key.wasPressedThisFrame) BeginPlacement(TowerKind.Tesla);
            if (kb.digit4Key.wasPressedThisFrame || kb.numpad4Key.wasPressedThisFrame) BeginPlacement(TowerKind.AntiAerea);
            if (kb.digit5Key.wasPressedThisFrame || kb.numpad5Key.wasPressedThisFrame) BeginPlacement(TowerKind.Experimental9000);
            if (kb.digit6Key.wasPressedThisFrame || kb.numpad6Key.wasPressedThisFrame) BeginPlacement(TowerKind.Holofote);
            if (kb.digit7Key.wasPressedThisFrame || kb.numpad7Key.wasPressedThisFrame) BeginPlacement(TowerKind.Morteiro);
            if (kb.digit8Key.wasPressedThisFrame || kb.numpad8Key.wasPressedThisFrame) BeginPlacement(TowerKind.Criogenica);
            if (kb.digit9Key.wasPressedThisFrame || kb.numpad9Key.wasPressedThisFrame) BeginPlacement(TowerKind.Railgun);

            // world is only meaningful when hasPos is true. Each mode checks hasPos before using
            // it.
            Vector2 mp = mouse.position.ReadValue();
            bool overUI = HUD.PointerOverUI();
            bool hasPos = Util.ScreenToGround(Cam, mp, out var world);

            switch (mode)
            {
                case Mode.Construindo:
                    // The ghost follows the cursor. A left click off the UI places, and holding
                    // left Shift keeps placing more of the same kind. A right click cancels.
                    UpdateGhost(world, hasPos);
                    if (!overUI && mouse.leftButton.wasPressedThisFrame && hasPos)
                        TryPlace(world, kb.leftShiftKey.isPressed);
                    if (mouse.rightButton.wasPressedThisFrame) CancelMode();
                    break;

                case Mode.Mirando9000:
                    // A left click on ground fires only if the selected tower is an
                    // Experimental9000Tower. Either way the mode ends and CancelMode hides the
                    // crosshair.
                    HUD.I.SetCrosshair(true, mp);
                    if (!overUI && mouse.leftButton.wasPressedThisFrame && hasPos)
                    {
                        (selectedTower as Experimental9000Tower)?.FireAt(world);
                        CancelMode();
                    }
                    if (mouse.rightButton.wasPressedThisFrame) CancelMode();
                    break;

                default:
                    // Movements of more than 10 pixels count as a box drag. Example: a press at
                    // (100,100) and release at (105,108) is about 9.4 pixels, so it is treated as
                    // a click.
                    if (mouse.leftButton.wasPressedThisFrame && !overUI) { dragStart = mp; mouseDownWorld = true; }
                    if (mouseDownWorld && mouse.leftButton.isPressed)
                    {
                        if ((mp - dragStart).magnitude > 10f) HUD.I.SetDragRect(true, dragStart, mp);
                    }
                    if (mouseDownWorld && mouse.leftButton.wasReleasedThisFrame)
                    {
                        mouseDownWorld = false;
                        HUD.I.SetDragRect(false, Vector2.zero, Vector2.zero);
                        bool shift = kb.leftShiftKey.isPressed;
                        if ((mp - dragStart).magnitude > 10f) BoxSelect(dragStart, mp, shift);
                        else ClickSelect(mp, shift);
                    }
                    // A tower under the cursor that NeedsWork gets every selected scientist
                    // assigned. Otherwise the group moves to the ground point, if there is one.
                    if (mouse.rightButton.wasPressedThisFrame && !overUI && selected.Count > 0)
                    {
                        var t = RaycastTower(mp);
                        if (t != null && t.NeedsWork)
                        {
                            foreach (var s in selected) s.AssignJob(t);
                            AudioManager.Play2D("ui_confirm", 0.4f);
                        }
                        else if (hasPos) MoveSelected(world);
                    }
                    break;
            }
        }

        /// <summary>Toque simples: seleciona, confirma construção ou move o grupo.</summary>
        public void TouchTap(Vector2 p)
        {
            // Unlike Update, this also ignores input while paused.
            if (S == null || !S.InPlay || S.Paused) return;
            bool has = Util.ScreenToGround(Cam, p, out var world);

            switch (mode)
            {
                case Mode.Construindo:
                    // The first tap in touch UI always just positions the ghost, because
                    // BuildGhost creates it inactive there. A later tap within 1.6 units of the
                    // snapped ghost, while it is valid, builds.
                    if (!has) return;
                    // Toque direto no fantasma confirma; toque em outro ponto move a prévia
                    if (ghost != null && ghost.activeSelf && Util.FlatDistance(Snap(world), ghost.transform.position) < 1.6f && ghostValid)
                        TryPlace(world, false);
                    else
                        UpdateGhost(world, true);
                    return;

                case Mode.Mirando9000:
                    // The mode ends even if the tap missed the ground.
                    if (has) (selectedTower as Experimental9000Tower)?.FireAt(world);
                    CancelMode();
                    return;
            }

            // Toque em personagem/torre
            var ray = Cam.ScreenPointToRay(p);
            // Hits are sorted nearest first, so the closest live scientist or tower decides. Dead
            // scientists are passed over. Tapping a scientist toggles its membership instead of
            // replacing the selection.
            var hits = Physics.RaycastAll(ray, 400f);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                var s = h.collider.GetComponentInParent<Scientist>();
                if (s != null && s.IsAlive)
                {
                    if (selected.Contains(s)) { selected.Remove(s); s.SetSelected(false); }
                    else Select(s);
                    AudioManager.Play2D("ui_click", 0.4f);
                    return;
                }
                var t = h.collider.GetComponentInParent<Tower>();
                if (t != null)
                {
                    // Selected scientists are assigned to a tower that needs work. Otherwise the
                    // tapped tower becomes the sole selection.
                    if (selected.Count > 0 && t.NeedsWork)
                    {
                        foreach (var sc in selected) sc.AssignJob(t);
                        AudioManager.Play2D("ui_confirm", 0.4f);
                    }
                    else
                    {
                        ClearSelection();
                        SelectTower(t);
                    }
                    return;
                }
            }

            // Chão: move o grupo selecionado
            if (selected.Count > 0 && has) MoveSelected(world);
            else ClearSelection();
        }

        /// <summary>Segurar: cancela seleção.</summary>
        public void TouchLongPress(Vector2 p)
        {
            // Works only in Normal mode, so a long press during placement or aiming does nothing.
            if (S == null || !S.InPlay || S.Paused || mode != Mode.Normal) return;
            ClearSelection();
            AudioManager.Play2D("ui_cancel", 0.4f);
        }

        /// <summary>Arrastando com a construção ativa: move o fantasma.</summary>
        public void TouchPlacementDrag(Vector2 p)
        {
            // UpdateGhost is passed true, which also makes a hidden touch-UI ghost visible.
            if (mode != Mode.Construindo) return;
            if (Util.ScreenToGround(Cam, p, out var world)) UpdateGhost(world, true);
        }

        /// <summary>Pronto para construir? (existe um fantasma válido sob o toque)</summary>
        public bool GhostReady => mode == Mode.Construindo && ghost != null && ghost.activeSelf && ghostValid;

        /// <summary>Botão "CONSTRUIR AQUI" do mobile.</summary>
        public void ConfirmPlacement()
        {
            // When not ready, shows the last rejection reason if one was recorded. The ghost
            // position is already snapped, so TryPlace's Snap leaves it unchanged.
            if (!GhostReady)
            {
                if (!string.IsNullOrEmpty(ghostReason))
                    HUD.I.Toast(ghostReason, new Color(1f, 0.5f, 0.3f));
                return;
            }
            TryPlace(ghost.transform.position, false);
        }

        /// <summary>Botão "TODOS" do mobile.</summary>
        public void SelectAllScientists()
        {
            // Clearing first also deselects any tower and cancels a mode. Null or dead scientists
            // are skipped.
            ClearSelection();
            foreach (var s in Registry.Scientists)
                if (s != null && s.IsAlive) Select(s);
            AudioManager.Play2D("ui_click", 0.4f);
        }

        /// <summary>Botão CANCELAR da barra inferior do mobile.</summary>
        public void CancelOrDeselect()
        {
            if (mode != Mode.Normal) CancelMode();
            else ClearSelection();
        }

        // ---------- Seleção ----------

        void ClickSelect(Vector2 mp, bool add)
        {
            // The nearest hit decides. A scientist replaces the selection, or is added with Shift,
            // and Select ignores duplicates. A tower always replaces the selection. Missing
            // everything without Shift clears it.
            var ray = Cam.ScreenPointToRay(mp);
            var hits = Physics.RaycastAll(ray, 400f);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                var s = h.collider.GetComponentInParent<Scientist>();
                if (s != null && s.IsAlive)
                {
                    if (!add) ClearSelection();
                    Select(s);
                    return;
                }
                var t = h.collider.GetComponentInParent<Tower>();
                if (t != null)
                {
                    ClearSelection();
                    SelectTower(t);
                    return;
                }
            }
            if (!add) ClearSelection();
        }

        void BoxSelect(Vector2 a, Vector2 b, bool add)
        {
            // The rectangle is normalised, so dragging in any direction works. sp.z > 0 excludes
            // scientists behind the camera.
            if (!add) ClearSelection();
            var r = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            foreach (var s in Registry.Scientists)
            {
                Vector3 sp = Cam.WorldToScreenPoint(s.Position);
                if (sp.z > 0f && r.Contains(sp)) Select(s);
            }
        }

        /// <summary>
        /// The tower is dropped even when s is already selected.
        /// </summary>
        public void Select(Scientist s)
        {
            if (selectedTower != null) { selectedTower.SetSelected(false); selectedTower = null; }
            if (selected.Contains(s)) return;
            selected.Add(s);
            s.SetSelected(true);
        }

        /// <summary>
        /// Neither deselects the previous tower nor clears scientists. The callers here call
        /// ClearSelection first.
        /// </summary>
        public void SelectTower(Tower t)
        {
            selectedTower = t;
            t.SetSelected(true);
            AudioManager.Play2D("ui_click", 0.5f);
        }

        /// <summary>
        /// Also ends any placement or aiming mode through CancelMode.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var s in selected) if (s != null) s.SetSelected(false);
            selected.Clear();
            if (selectedTower != null) selectedTower.SetSelected(false);
            selectedTower = null;
            CancelMode();
        }

        /// <summary>
        /// The idle list is rebuilt on every press. Example: with 3 idle scientists, successive
        /// presses pick indices 0, 1, 2, 0.
        /// </summary>
        public void SelectIdleScientist()
        {
            var idle = Registry.Scientists.FindAll(s => s.IsIdle);
            if (idle.Count == 0) { HUD.I.Toast("Nenhum cientista ocioso.", Color.white); return; }
            var pick = idle[idleCycle++ % idle.Count];
            ClearSelection();
            Select(pick);
            RTSCamera.I.Focus(pick.transform.position);
        }

        void FocusSelection()
        {
            if (selectedTower != null) RTSCamera.I.Focus(selectedTower.transform.position);
            else if (selected.Count > 0) RTSCamera.I.Focus(selected[0].transform.position);
        }

        /// <summary>
        /// Keeps selected from holding removed scientists.
        /// </summary>
        public void OnScientistGone(Scientist s) { selected.Remove(s); }

        /// <summary>
        /// Also leaves the tower view if it is showing the tower being removed.
        /// </summary>
        public void OnTowerGone(Tower t)
        {
            if (selectedTower == t) selectedTower = null;
            if (RTSCamera.I.ViewedTower == t) RTSCamera.I.ExitTowerView();
        }

        /// <summary>
        /// A lone scientist goes to the exact point. Larger groups are spread around it at angles
        /// i·360/n, scaled by 1.2 + 0.15n. Example: 4 scientists get angles 0, 90, 180 and 270, and
        /// a scale of 1.8.
        /// </summary>
        void MoveSelected(Vector3 p)
        {
            int n = selected.Count;
            for (int i = 0; i < n; i++)
            {
                Vector3 off = n == 1 ? Vector3.zero : LevelBuilder.Dir(i * 360f / n) * (1.2f + n * 0.15f);
                selected[i].MoveTo(p + off);
            }
            FX.Dust(p, 3);
            AudioManager.Play2D("ui_click", 0.35f);
        }

        /// <summary>
        /// Hits are not sorted here, so this returns the first tower in the array's order, not
        /// necessarily the nearest.
        /// </summary>
        Tower RaycastTower(Vector2 mp)
        {
            var hits = Physics.RaycastAll(Cam.ScreenPointToRay(mp), 400f);
            foreach (var h in hits)
            {
                var t = h.collider.GetComponentInParent<Tower>();
                if (t != null) return t;
            }
            return null;
        }

        void Escape()
        {
            if (mode != Mode.Normal) { CancelMode(); return; }
            if (selected.Count > 0 || selectedTower != null) { ClearSelection(); return; }
            S.SetPaused(true);
        }

        // ---------- Construção ----------

        public void BeginPlacement(TowerKind k)
        {
            // Checked in order: definition exists, unlocked for this level's number, and
            // affordable. With no scientists at all it returns silently. Example: unlockLevel 3 on
            // level 2 shows the lock message.
            var d = S.content.Tower(k);
            if (d == null) return;
            if (d.unlockLevel > S.def.number)
            {
                HUD.I.Toast($"{d.displayName} é liberada na fase {d.unlockLevel}.", new Color(1f, 0.6f, 0.3f));
                AudioManager.Play2D("ui_error", 0.6f);
                return;
            }
            if (S.Resources < d.cost)
            {
                HUD.I.Toast("Recursos insuficientes.", new Color(1f, 0.4f, 0.3f));
                AudioManager.Play2D("ui_error", 0.6f);
                return;
            }
            if (selected.Count == 0 && Registry.Scientists.Count == 0) return;
            if (selected.Count == 0)
                HUD.I.Toast("Nenhum cientista selecionado — o mais próximo e ocioso irá construir.", new Color(0.9f, 0.9f, 0.7f));
            // CancelMode sets placing to null, so placing must be assigned after it.
            CancelMode();
            placing = d;
            mode = Mode.Construindo;
            BuildGhost(d);
            AudioManager.Play2D("ui_click", 0.5f);
        }

        /// <summary>
        /// Any previous ghost is destroyed first. In touch UI the ghost starts hidden until a tap
        /// or drag positions it. The ring shows the first level's range.
        /// </summary>
        void BuildGhost(TowerDefinition d)
        {
            DestroyGhost();
            ghost = new GameObject("Fantasma");
            ghost.SetActive(!TouchControls.IsTouchUI);
            ghostMatOk = MatLib.Transparent(new Color(0.3f, 1f, 0.5f, 0.35f));
            ghostMatBad = MatLib.Transparent(new Color(1f, 0.25f, 0.2f, 0.35f));
            Shapes.Part(PrimitiveType.Cube, ghost.transform, new Vector3(0, 1.6f, 0), new Vector3(2.8f, 1.6f, 2.8f), ghostMatOk, false);
            ghostRing = Shapes.Ring(ghost.transform, d.levels[0].range, new Color(d.color.r, d.color.g, d.color.b, 0.8f), 0.14f, 96);
        }

        void DestroyGhost()
        {
            if (ghost != null) Destroy(ghost);
            ghost = null;
        }

        /// <summary>
        /// Snaps, re-validates, recolors every mesh renderer and updates the hint. When has is
        /// false the ghost is just hidden.
        /// </summary>
        void UpdateGhost(Vector3 p, bool has)
        {
            if (ghost == null) return;
            ghost.SetActive(has);
            if (!has) return;
            p = Snap(p);
            ghost.transform.position = p;
            ghostValid = ValidSpot(p, out ghostReason);
            var mat = ghostValid ? ghostMatOk : ghostMatBad;
            foreach (var r in ghost.GetComponentsInChildren<MeshRenderer>()) r.sharedMaterial = mat;

            HUD.I.SetPlacementHint(ghostValid
                ? TouchControls.IsTouchUI
                    ? $"{placing.displayName} — {placing.cost} recursos · toque de novo ou CONSTRUIR AQUI"
                    : $"{placing.displayName} — {placing.cost} recursos · clique para construir · botão direito cancela"
                : ghostReason, ghostValid);
        }

        /// <summary>
        /// Rounds x and z to a 1.5-unit grid and flattens y to 0. Example: (2.3, 5, -0.7) gives
        /// 2.3/1.5 ≈ 1.53 → 2 → 3.0 and -0.7/1.5 ≈ -0.47 → 0, so the result is (3, 0, 0).
        /// </summary>
        static Vector3 Snap(Vector3 p)
        {
            return new Vector3(Mathf.Round(p.x / 1.5f) * 1.5f, 0, Mathf.Round(p.z / 1.5f) * 1.5f);
        }

        /// <summary>
        /// The first failing check sets the reason and returns false, and reason stays empty on
        /// success. Distances are flat, and the final box test rejects any collider with a
        /// BlockBuild in its parents.
        /// </summary>
        public bool ValidSpot(Vector3 p, out string reason)
        {
            reason = "";
            var lay = S.layout;
            if (Util.FlatDistance(p, lay.buildCenter) > lay.buildRadius)
            {
                reason = "Fora da área de construção.";
                return false;
            }
            foreach (var e in lay.entrances)
                if (Util.FlatDistance(p, e) < lay.entranceBlock)
                {
                    reason = "Muito perto de uma entrada inimiga.";
                    return false;
                }
            foreach (var t in Registry.Towers)
                if (Util.FlatDistance(p, t.transform.position) < 3.4f)
                {
                    reason = "Muito perto de outra torre.";
                    return false;
                }
            foreach (var g in Registry.Generators)
                if (Util.FlatDistance(p, g.transform.position) < 4.2f)
                {
                    reason = "Área do gerador.";
                    return false;
                }
            foreach (var c in Registry.Cages)
                if (Util.FlatDistance(p, c.transform.position) < 3.8f)
                {
                    reason = "Área da jaula.";
                    return false;
                }
            foreach (var h in Physics.OverlapBox(p + Vector3.up * 1.5f, new Vector3(1.4f, 1.2f, 1.4f)))
            {
                if (h.GetComponentInParent<BlockBuild>() != null)
                {
                    reason = "Obstáculo no caminho.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Re-validates because the clicked point can differ from where the ghost last was. If
        /// Spend fails the mode ends. With keep set, the mode still ends once resources drop below
        /// the cost.
        /// </summary>
        void TryPlace(Vector3 p, bool keep)
        {
            p = Snap(p);
            if (!ValidSpot(p, out var reason))
            {
                HUD.I.Toast(reason, new Color(1f, 0.5f, 0.3f));
                AudioManager.Play2D("ui_error", 0.6f);
                return;
            }
            if (!S.Spend(placing.cost, true))
            {
                CancelMode();
                return;
            }
            var t = Tower.Create(placing, p, S.transform);
            AssignBuilders(t);
            AudioManager.Play("ui_confirm", p, 0.6f, 0.08f, 0.04f);
            if (!keep || S.Resources < placing.cost) CancelMode();
        }

        /// <summary>
        /// Selected scientists all take the job. Otherwise one scientist within 999 units is
        /// picked: the nearest idle one, then the nearest without a job, then the nearest of any.
        /// </summary>
        void AssignBuilders(Tower t)
        {
            if (selected.Count > 0)
            {
                foreach (var s in selected) s.AssignJob(t);
                return;
            }
            var builder = Registry.Nearest(Registry.Scientists, t.transform.position, 999f, s => s.IsIdle)
                     ?? Registry.Nearest(Registry.Scientists, t.transform.position, 999f, s => s.job == null)
                     ?? Registry.Nearest(Registry.Scientists, t.transform.position, 999f, null);
            builder?.AssignJob(t);
        }

        /// <summary>
        /// Clears placing and the ghost so no placement state outlives the mode.
        /// </summary>
        public void CancelMode()
        {
            mode = Mode.Normal;
            placing = null;
            DestroyGhost();
            HUD.I?.SetPlacementHint(null, true);
            HUD.I?.SetCrosshair(false, Vector2.zero);
        }

        // ---------- Torres ----------

        public void UpgradeSelected()
        {
            // A level of 2 or more is refused as maximum. A tower still under construction or
            // already upgrading is refused too. If BeginUpgrade succeeds, the nearest idle
            // scientist, or else the nearest scientist, is assigned.
            var t = selectedTower;
            if (t == null)
            {
                HUD.I.Toast("Selecione uma torre para melhorar (B).", Color.white);
                return;
            }
            if (t.level >= 2) { HUD.I.Toast("Nível máximo.", Color.white); return; }
            if (!t.built || t.upgrading) { HUD.I.Toast("A torre ainda está em obras.", Color.white); return; }
            if (t.BeginUpgrade())
            {
                var s = Registry.Nearest(Registry.Scientists, t.transform.position, 999f, x => x.IsIdle)
                        ?? Registry.Nearest(Registry.Scientists, t.transform.position, 999f, null);
                s?.AssignJob(t);
                HUD.I.Toast("Melhoria iniciada — um cientista foi designado.", new Color(0.6f, 1f, 0.6f));
            }
        }

        public void SellSelected()
        {
            if (selectedTower == null) return;
            // The tower is kept in a local because ClearSelection nulls selectedTower before Sell
            // is called.
            var t = selectedTower;
            ClearSelection();
            t.Sell();
        }

        public void ToggleTowerView()
        {
            if (RTSCamera.I.InTowerView) { RTSCamera.I.ExitTowerView(); return; }
            // Only a built tower can be entered.
            if (selectedTower != null && selectedTower.built) RTSCamera.I.EnterTowerView(selectedTower);
            else HUD.I.Toast("Selecione uma torre pronta para a visão interna (V).", Color.white);
        }

        public void BeginTargeting9000()
        {
            // CancelMode leaves selectedTower set, so the aiming path can still fire this tower.
            if (selectedTower is Experimental9000Tower e9 && e9.Ready)
            {
                CancelMode();
                mode = Mode.Mirando9000;
                HUD.I.Toast("Escolha o ponto de impacto.", new Color(0.8f, 0.5f, 1f));
            }
        }
    }
}

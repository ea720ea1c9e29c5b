/*
 * Reads Enhanced Touch each frame and turns it into calls on RTSCamera and PlayerController.
 * Fingers that begin over the UI are set aside until they lift, and only the first two remaining
 * fingers count. Two fingers drive zoom, rotation, pan and tilt from the frame-to-frame change in
 * their spacing, angle and midpoint. One finger is tracked from its start to tell a drag, a long
 * press (fired once while held) and a tap (sent on release). Static fields record recent touch
 * use, which RTSCamera reads to stop edge panning, and the mobile back key is mapped during play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace RALMELIO
{
    /// <summary>
    /// Gestos de toque: arrastar = mover a câmera (ou arrastar a colocação), pinça = zoom,
    /// girar dois dedos = rotação, dois dedos na vertical = inclinação, tap = toque simples,
    /// segurar = ação longa. No celular, o voltar (ESC) sai da torre, cancela ou pausa.
    /// </summary>
    public class TouchControls : MonoBehaviour
    {
        public static TouchControls I;
        /// <summary>
        /// Set on the first frame with a finger down and never cleared during the session, so
        /// IsTouchUI stays true even off mobile.
        /// </summary>
        private static bool usedTouch;
        // Último instante com dedo na tela; Recent usa uma janela curta para que o PC não
        // deslize pelas bordas logo após um toque.
        private static float lastTouchTime = -10f;
        public static bool Recent => Time.unscaledTime - lastTouchTime < 0.6f;
        public static bool IsTouchUI => Application.isMobilePlatform || usedTouch;

        // Dedos que começaram sobre a UI são ignorados até soltarem.
        private readonly HashSet<int> uiFingers = new HashSet<int>();
        /// <summary>
        /// Finger index of the tracked single touch, or -1 when none; a different index in first
        /// place restarts tracking.
        /// </summary>
        private int fingerId = -1;

        private Vector2 start, prev;
        private float startTime;
        private bool moved, longFired, placementDrag;
        private const float TapMaxTime = 0.35f;
        private const float LongPress = 0.5f;
        /// <summary>
        /// Pixels a touch must move to count as a drag: 8% of an inch, but at least 14. At 440 dpi
        /// this is 35.2 px; an unknown dpi (0) gives 14.
        /// </summary>
        private float DragThreshold => Mathf.Max(14f, Screen.dpi > 0 ? Screen.dpi * 0.08f : 14f);

        private Vector2 prevMid;
        private float prevDist, prevAngle;
        /// <summary>
        /// twoActive means the prev values hold last frame's two-finger data; the first two-finger
        /// frame only records them.
        /// </summary>
        private bool twoActive;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() { I = null; lastTouchTime = -10f; usedTouch = false; }

        private void Awake()
        {
            I = this;
        }

        private void OnEnable()
        {
            // Touch.activeTouches only reports touches once Enhanced Touch support is enabled.
            if (!EnhancedTouchSupport.enabled) EnhancedTouchSupport.Enable();
        }

        private void Update()
        {
            var kb = Keyboard.current;
            // Botão de voltar do Android: fecha a visão de torre primeiro; senão cancela/desseleciona;
            // sem nada aberto, pausa/retoma. Só no mobile — no PC nada muda.
            if (Application.isMobilePlatform && kb != null && kb.escapeKey.wasPressedThisFrame &&
                LevelSession.I != null && LevelSession.I.InPlay)
            {
                var pcBack = PlayerController.I;
                if (RTSCamera.I != null && RTSCamera.I.InTowerView) RTSCamera.I.ExitTowerView();
                else if (pcBack != null && (pcBack.mode != PlayerController.Mode.Normal || pcBack.selected.Count > 0 || pcBack.selectedTower != null)) pcBack.CancelOrDeselect();
                else LevelSession.I.SetPaused(!LevelSession.I.Paused); // pausa/retoma
            }

            var activeTouches = Touch.activeTouches;
            // With no fingers down, all tracking resets so the next touch starts fresh.
            if (activeTouches.Count == 0) { fingerId = -1; twoActive = false; uiFingers.Clear(); return; }
            // Só com dedo na tela neste frame conta como uso de toque.
            lastTouchTime = Time.unscaledTime;
            usedTouch = true;

            var s = LevelSession.I;
            var cam = RTSCamera.I;
            var pc = PlayerController.I;

            var actives = new List<Touch>(2);
            foreach (var touch in activeTouches)
            {
                // Checked only when a finger begins, so a finger that later slides over UI still
                // counts.
                if (touch.phase == UnityEngine.InputSystem.TouchPhase.Began && HUD.PointerOverUI(touch.screenPosition))
                    uiFingers.Add(touch.finger.index);
                if (touch.phase == UnityEngine.InputSystem.TouchPhase.Ended || touch.phase == UnityEngine.InputSystem.TouchPhase.Canceled)
                {
                    // An ending finger is never made active. Its release runs EndSingle only if it
                    // was not a UI finger, is the tracked finger, and no other finger was
                    // collected before it this frame.
                    if (!uiFingers.Remove(touch.finger.index) && touch.finger.index == fingerId && actives.Count == 0)
                        EndSingle(touch, s, pc);
                    continue;
                }
                if (uiFingers.Contains(touch.finger.index) || actives.Count >= 2) continue;
                actives.Add(touch);
            }

            // The bookkeeping above runs even outside play; the gestures below need a running
            // session, camera and controller.
            if (s == null || !s.InPlay || cam == null || pc == null) return;

            if (cam.InTowerView)
            {
                // Na visão da torre, o primeiro dedo olha em volta.
                if (actives.Count >= 1) cam.LookBy(actives[0].delta);
                return;
            }

            if (s.Paused) return;

            if (actives.Count >= 2)
            {
                // Clearing the single-finger id makes a return to one finger start a fresh touch
                // instead of continuing an old drag.
                fingerId = -1;
                var p0 = actives[0].screenPosition;
                var p1 = actives[1].screenPosition;
                Vector2 mid = (p0 + p1) * 0.5f;
                float dist = Vector2.Distance(p0, p1);
                float angle = Mathf.Atan2(p1.y - p0.y, p1.x - p0.x) * Mathf.Rad2Deg;
                if (twoActive)
                {
                    // Old spacing over new: fingers moving from 100 px to 125 px apart give 0.8,
                    // which shortens the distance (zoom in).
                    if (dist > 1f && prevDist > 1f) cam.ZoomBy(prevDist / dist); // dedos afastando (dist maior) -> zoom in
                    // DeltaAngle wraps the difference into -180..180, so crossing the ±180 line
                    // gives a small step instead of a full turn.
                    cam.RotateBy(Mathf.DeltaAngle(prevAngle, angle));
                    cam.DragPan(prevMid, mid);
                    var d0 = actives[0].delta;
                    var d1 = actives[1].delta;
                    // Tilt applies only when both fingers move mostly vertically in the same
                    // direction. It uses the mean vertical delta × 0.08 degrees, negated, so
                    // dragging up lowers pitch.
                    if (Mathf.Sign(d0.y) == Mathf.Sign(d1.y) && Mathf.Abs(d0.y) > Mathf.Abs(d0.x) && Mathf.Abs(d1.y) > Mathf.Abs(d1.x))
                        cam.TiltBy(-(d0.y + d1.y) * 0.5f * 0.08f);
                }
                prevMid = mid; prevDist = dist; prevAngle = angle;
                twoActive = true;
                return;
            }

            twoActive = false;
            if (actives.Count == 0) return;
            var t = actives[0];

            if (t.phase == UnityEngine.InputSystem.TouchPhase.Began || fingerId != t.finger.index)
            {
                fingerId = t.finger.index;
                prev = start = t.screenPosition;
                startTime = Time.unscaledTime;
                moved = false; longFired = false;
                // Whether a drag moves the placement or the camera is fixed at touch start, from
                // the mode at that moment.
                placementDrag = pc.mode == PlayerController.Mode.Construindo;
                return;
            }

            var cur = t.screenPosition;
            // Once past the threshold, the touch stays a drag, which also rules out a long press
            // or a tap for it.
            if (!moved && (cur - start).magnitude > DragThreshold) moved = true;

            // After a long press has fired, further movement does nothing until release.
            if (moved && !longFired)
            {
                if (placementDrag) pc.TouchPlacementDrag(cur);
                else cam.DragPan(prev, cur);
            }
            else if (!moved && !longFired && Time.unscaledTime - startTime > LongPress)
            {
                longFired = true;
                pc.TouchLongPress(cur);
            }
            prev = cur;
        }

        private void EndSingle(Touch t, LevelSession s, PlayerController pc)
        {
            fingerId = -1;
            // A touch that already fired a long press produces no tap.
            if (s == null || !s.InPlay || pc == null || longFired) return;
            // A tap is a touch that never passed the drag threshold and lasted no longer than
            // LongPress.
            bool isTap = !moved && Time.unscaledTime - startTime <= LongPress;
            if (isTap) pc.TouchTap(t.screenPosition);
        }
    }
}

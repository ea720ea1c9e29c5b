/*
 * Positions the camera each LateUpdate, either from a tower anchor or as an orbit around a ground
 * pivot. Keys, window edges, the mouse and the public DragPan, ZoomBy, RotateBy and TiltBy calls
 * write target values (tPivot, tYaw, tPitch, tDist). LateUpdate then eases the current values
 * toward those targets and places the camera dist behind the pivot along the orbit rotation.
 * SetupForLevel and SetupMenu choose the mode and reset the targets. EnterTowerView overrides all
 * of this until ExitTowerView is called or the viewed tower is destroyed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace RALMELIO
{
    /// <summary>
    /// Câmera RTS: pivot com suavização exponencial; teclado e bordas da janela movem, botão do
    /// meio orbita, scroll faz zoom. Modo "Minha Torre": câmera estática no fpAnchor escolhido,
    /// com look-around livre e FOV amplo.
    /// </summary>
    public class RTSCamera : MonoBehaviour
    {
        /// <summary>
        /// Holds the last instance whose Awake ran; ResetStatics clears it at subsystem registration so
        /// a reference from an earlier play session is not kept.
        /// </summary>
        public static RTSCamera I;
        public Camera cam;
        public bool edgePan = true;
        public bool menuOrbit;

        private Vector3 pivot;
        /// <summary>
        /// Each pair is a current value and its target. Input writes the targets, and LateUpdate
        /// eases the current values toward them. Yaw is in degrees and unbounded; input clamps
        /// pitch to 25..80 and distance to 12..85.
        /// </summary>
        private float yaw = 35, tYaw = 35, pitch = 55, tPitch = 55, dist = 34, tDist = 34;
        private Vector3 tPivot;
        /// <summary>
        /// Half-width of the square that the pivot target is clamped to on x and z; a mapHalf of 50
        /// gives ±44.
        /// </summary>
        private float bounds = 60;

        private Transform towerView;
        public Tower ViewedTower { get; private set; }
        public bool InTowerView => towerView != null;
        /// <summary>
        /// Look-around offsets in degrees, applied on top of the anchor parent's heading: yaw
        /// within ±70, pitch within -20..40.
        /// </summary>
        private float fpYaw, fpPitch;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() { I = null; }

        private void Awake()
        {
            I = this;
            // A Camera already on the object keeps its own settings; only a newly added one gets
            // these clip planes here.
            if (!TryGetComponent(out cam))
            {
                cam = gameObject.AddComponent<Camera>();
                cam.fieldOfView = 42; cam.nearClipPlane = 0.2f; cam.farClipPlane = 700;
            }
            gameObject.tag = "MainCamera";
            if (!TryGetComponent<AudioListener>(out _)) gameObject.AddComponent<AudioListener>();
            var data = cam.GetUniversalAdditionalCameraData();
            data.renderPostProcessing = true;
            data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            data.antialiasingQuality = AntialiasingQuality.High;
            data.renderShadows = true;
        }

        public void SetupForLevel(float mapHalf, Vector3 focus)
        {
            menuOrbit = false;
            bounds = mapHalf - 6;
            // Setting both the current and target values snaps the view to the focus instead of
            // easing from wherever the previous level left it.
            pivot = tPivot = focus;
            dist = tDist = 34; pitch = tPitch = 55;
            ExitTowerView();
        }

        public void SetupMenu()
        {
            menuOrbit = true;
            ExitTowerView();
            pivot = tPivot = Vector3.zero; dist = tDist = 58; pitch = tPitch = 22;
        }

        public void Focus(Vector3 p) => tPivot = Util.Flat(p);

        /// <summary>Arrasta o terreno acompanhando o dedo — o delta é aplicado direto no pivot,
        /// sem suavização.</summary>
        public void DragPan(Vector2 fromScreen, Vector2 toScreen)
        {
            if (menuOrbit || cam == null) return;
            if (!Util.ScreenToGround(cam, fromScreen, out var a) || !Util.ScreenToGround(cam, toScreen, out var b)) return;
            // Ground point under the old screen position minus the one under the new position;
            // adding it to the pivot keeps the grabbed ground point under the finger.
            var delta = Util.Flat(a - b);
            tPivot += delta;
            // The current pivot moves too, so the drag skips easing. Only the target is clamped,
            // so the current pivot can pass the bounds briefly and is then eased back.
            pivot += delta;
            tPivot.x = Mathf.Clamp(tPivot.x, -bounds, bounds);
            tPivot.z = Mathf.Clamp(tPivot.z, -bounds, bounds);
        }

        public void ZoomBy(float factor)
        {
            if (menuOrbit) return;
            // A factor below 1 zooms in: 0.9 applied to a distance of 34 gives 30.6.
            tDist = Mathf.Clamp(tDist * factor, 12, 85);
        }

        public void RotateBy(float degrees)
        {
            if (menuOrbit) return;
            tYaw += degrees;
            // Both values move, so touch rotation follows the fingers without easing lag.
            yaw += degrees;
        }

        public void TiltBy(float degrees)
        {
            if (menuOrbit) return;
            tPitch = Mathf.Clamp(tPitch + degrees, 25, 80);
        }

        public void LookBy(Vector2 delta)
        {
            // 0.15 degrees per pixel; dragging up (positive y) lowers pitch, so the view looks up.
            fpYaw = Mathf.Clamp(fpYaw + delta.x * 0.15f, -70, 70);
            fpPitch = Mathf.Clamp(fpPitch - delta.y * 0.15f, -20, 40);
        }

        public void EnterTowerView(Tower t)
        {
            // Without an anchor the call does nothing and the orbit view stays.
            if (t == null || t.fpAnchor == null) return;
            towerView = t.fpAnchor;
            ViewedTower = t;
            fpYaw = 0;
            fpPitch = 8;
            cam.fieldOfView = 68;
        }

        public void ExitTowerView()
        {
            towerView = null; ViewedTower = null;
            if (cam != null) cam.fieldOfView = 42;
        }

        private void LateUpdate()
        {
            // Unscaled time keeps camera motion and easing independent of Time.timeScale.
            float dt = Time.unscaledDeltaTime;
            var kb = Keyboard.current; var mouse = Mouse.current;

            // By reference: a destroyed anchor compares equal to null, and its tower must still be left.
            if (!ReferenceEquals(towerView, null))
            {
                // The tower was destroyed: leave tower view, with the orbit placement applied from
                // the next frame.
                if (ViewedTower == null) { ExitTowerView(); return; }
                if (mouse != null && mouse.rightButton.isPressed)
                {
                    var md = mouse.delta.ReadValue();
                    fpYaw = Mathf.Clamp(fpYaw + md.x * 0.15f, -70, 70);
                    fpPitch = Mathf.Clamp(fpPitch - md.y * 0.15f, -20, 40);
                }
                transform.position = towerView.position;
                // The heading is the flattened forward of the anchor's parent. The tiny up term
                // keeps LookRotation from receiving a zero vector when that forward is vertical.
                // The look offsets are then rotated on top.
                transform.rotation = Quaternion.LookRotation(Util.Flat(towerView.parent.forward).normalized + Vector3.up * 0.0001f) * Quaternion.Euler(fpPitch, fpYaw, 0);
                transform.position += Random.insideUnitSphere * FX.Shake * 0.05f;
                return;
            }

            // The menu only auto-orbits, at 3 degrees per second.
            if (menuOrbit) tYaw += dt * 3f;
            else if (kb != null && mouse != null)
            {
                Vector2 move = Vector2.zero;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) move.y += 1;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) move.y -= 1;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) move.x += 1;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) move.x -= 1;
                // Desliza nas bordas da janela só no PC com mouse (nunca no celular).
                if (edgePan && Application.isFocused && !Application.isMobilePlatform && !TouchControls.Recent)
                {
                    Vector2 mp = mouse.position.ReadValue();
                    // Only while the pointer is inside the window; a 6-pixel band at each edge
                    // adds one unit of movement toward that edge.
                    if (mp.x >= 0 && mp.y >= 0 && mp.x <= Screen.width && mp.y <= Screen.height)
                    {
                        if (mp.x < 6) move.x -= 1; else if (mp.x > Screen.width - 6) move.x += 1;
                        if (mp.y < 6) move.y -= 1; else if (mp.y > Screen.height - 6) move.y += 1;
                    }
                }
                // Pan speed grows with zoom, from 14 at distance 12 to 55 at 80. For example, a
                // distance of 46 gives 14 + 41 × 0.5 = 34.5. Shift doubles it.
                float speed = Mathf.Lerp(14, 55, Mathf.InverseLerp(12, 80, tDist)) * (kb.leftShiftKey.isPressed ? 2f : 1f);
                // Movement uses the current yaw, so forward follows the camera's heading.
                var basis = Quaternion.Euler(0, yaw, 0);
                tPivot += (basis * Vector3.forward * move.y + basis * Vector3.right * move.x) * speed * dt;

                if (kb.qKey.isPressed) tYaw += 90 * dt;
                if (kb.eKey.isPressed) tYaw -= 90 * dt;
                if (mouse.middleButton.isPressed)
                {
                    var md = mouse.delta.ReadValue();
                    tYaw += md.x * 0.25f;
                    tPitch = Mathf.Clamp(tPitch - md.y * 0.2f, 25, 80);
                }
                float scroll = mouse.scroll.ReadValue().y;
                if (Mathf.Abs(scroll) > 0.01f && !HUD.PointerOverUI())
                    tDist = Mathf.Clamp(tDist * (1 - Mathf.Sign(scroll) * 0.12f), 12, 85);

                tPivot.x = Mathf.Clamp(tPivot.x, -bounds, bounds);
                tPivot.z = Mathf.Clamp(tPivot.z, -bounds, bounds);
            }

            // Frame-rate independent smoothing: at 60 fps, k = 1 - e^(-10/60) ≈ 0.154, so each
            // value closes about 15% of its remaining gap per frame.
            float k = 1 - Mathf.Exp(-dt * 10);
            pivot = Vector3.Lerp(pivot, tPivot, k);
            yaw = Mathf.LerpAngle(yaw, tYaw, k);
            pitch = Mathf.Lerp(pitch, tPitch, k);
            dist = Mathf.Lerp(dist, tDist, k);

            // Outside the menu, the applied pitch depends on zoom: 14° less than pitch at distance
            // 12 and 6° more at distance 85.
            var rot = Quaternion.Euler(menuOrbit ? pitch : Mathf.Lerp(pitch - 14, pitch + 6, Mathf.InverseLerp(12, 85, dist)), yaw, 0);
            // The menu orbit sits 6 units higher than the pivot.
            transform.position = pivot + rot * new Vector3(0, 0, -dist) + Vector3.up * (menuOrbit ? 6 : 0);
            transform.rotation = rot;

            if (FX.Shake > 0) transform.position += Random.insideUnitSphere * FX.Shake * 0.5f;
        }
    }
}

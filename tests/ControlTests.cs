/*
 * Drives a started level through text commands given to Game.Run (keys, mouse, touches, taps at
 * world points, button presses) and checks camera motion, selection and touch tower placement.
 * Each test owns a Game in a using block and starts the level before any command. Camera checks
 * compare the camera transform and the ground point at screen 960, 540, taken before and after a
 * run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RALMELIO.Tests
{
    public class ControlTests
    {
        // Centres of the HUD's touch placement buttons (Y from the bottom).
        const string Confirmar = "tap 1624 211", Voltar = "tap 1694 211";

        static Camera Cam => RTSCamera.I.cam;
        /// <summary>The ground point at the screen's centre, which is the camera's pivot.</summary>
        static Vector3 Pivot() { Util.ScreenToGround(Cam, new Vector2(960, 540), out var p); return p; }
        static float Yaw => Cam.transform.eulerAngles.y;
        static float Dist => Vector3.Distance(Cam.transform.position, Pivot());
        static Vector3 OnScreen(Vector3 world) => Cam.WorldToScreenPoint(world);
        static string Tap(Vector3 world) => Game.At("tap", world);

        [Fact]
        public void KeysPanForwardAndRotateTheCamera()
        {
            using var g = new Game();
            g.StartLevel();
            var p0 = Pivot(); var forward = Util.Flat(Cam.transform.forward).normalized;
            g.Run("keydown w", "seconds 1", "keyup w", "frames 60");
            // Only movement along the horizontal forward taken before the run counts, and the
            // pivot must advance more than 10 units.
            Assert.True(Vector3.Dot(Pivot() - p0, forward) > 10);
            float y0 = Yaw;
            g.Run("keydown q", "seconds 1", "keyup q", "frames 60");
            // DeltaAngle gives the signed shortest turn, so a wrap past 360 still reads 90;
            // precision 0 compares whole degrees.
            Assert.Equal(90, Mathf.DeltaAngle(y0, Yaw), 0);
        }

        [Fact]
        public void MiddleDragRotatesScrollZoomsAndTheWindowEdgePans()
        {
            using var g = new Game();
            g.StartLevel();
            float y0 = Yaw, d0 = Dist;
            g.Run("mouse 960 540", "frames 1", "mouse 1000 540", "click middle", "frames 60");
            Assert.Equal(10, Mathf.DeltaAngle(y0, Yaw), 1);
            g.Run("scroll 1", "frames 60");
            // One scroll step is expected to leave 88% of the distance, both sides rounded to one
            // decimal place.
            Assert.Equal(d0 * 0.88f, Dist, 1);
            var p0 = Pivot(); var right = Cam.transform.right;
            g.Run("mouse 2 540", "seconds 1", "mouse 960 540", "frames 60");
            Assert.True(Vector3.Dot(Pivot() - p0, right) < -10);
        }

        [Fact]
        public void OneFingerDragPansPinchZoomsAndTwistRotates()
        {
            using var g = new Game();
            g.StartLevel();
            var grabbed = Pivot();
            g.Run("touch down 0 960 540", "frames 1", "touch move 0 1060 540", "frames 1", "touch move 0 1160 540", "frames 1", "touch up 0", "frames 1");
            Assert.Equal(1160, OnScreen(grabbed).x, 0);
            Assert.Equal(540, OnScreen(grabbed).y, 0);

            float d0 = Dist;
            g.Run("touch down 0 800 540", "touch down 1 1120 540", "frames 1", "touch move 0 700 540", "touch move 1 1220 540", "frames 1",
                  "touch up 0", "touch up 1", "frames 60");
            // Fingers start 320 apart (1120 - 800) and end 520 apart (1220 - 700); spreading them
            // is expected to scale the distance by 320/520, about 0.615.
            Assert.Equal(d0 * 320 / 520, Dist, 1);

            // Both fingers turn 30° about their midpoint.
            float y0 = Yaw;
            // Each finger is 160 from the midpoint 960, 540; turned 30°, that is 160·cos30 = 138.6
            // in X and 160·sin30 = 80 in Y, so the spread stays 320 and only the angle changes.
            g.Run("touch down 0 800 540", "touch down 1 1120 540", "frames 1", "touch move 0 821.4 460", "touch move 1 1098.6 620", "frames 1",
                  "touch up 0", "touch up 1", "frames 2");
            Assert.Equal(30, Mathf.DeltaAngle(y0, Yaw), 0);
        }

        [Fact]
        public void TapSelectsAScientistAndATapOnTheGroundSendsItThere()
        {
            using var g = new Game();
            g.StartLevel();
            var sci = Registry.Scientists[0];
            g.Run(Tap(sci.transform.position));
            Assert.Equal(new[] { sci }, PlayerController.I.selected);
            var target = sci.transform.position + new Vector3(6, 0, -6);
            // The target lies 6 units along x and -6 along z; after five seconds the scientist
            // must be within 1 unit of it by Util.FlatDistance and still selected.
            g.Run(Tap(target), "seconds 5");
            Assert.True(Util.FlatDistance(sci.transform.position, target) < 1);
            Assert.Equal(new[] { sci }, PlayerController.I.selected);
        }

        [Fact]
        public void TouchPlacementBuildsAtTheTappedSpotOnConfirmBackCancelsAndATapSelectsTheTower()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var pc = PlayerController.I;
            var sci = Registry.Scientists[0];
            var spot = new Vector3(10.5f, 0, -1.5f);
            g.Run(Tap(sci.transform.position), "press card-1", Tap(spot), Voltar);
            Assert.Equal(PlayerController.Mode.Normal, pc.mode);
            Assert.Empty(Registry.Towers);

            int res = s.Resources;
            // This attempt does not tap the scientist again, yet the tower must become that
            // scientist's job and cost exactly its kind's price.
            g.Run("press card-1", Tap(spot), "seconds 1", Confirmar, "frames 2");
            var tower = Registry.Towers.Single();
            Assert.Equal(spot, tower.transform.position);
            Assert.Equal(res - s.content.Tower(TowerKind.Metralhadora).cost, s.Resources);
            Assert.Equal(tower, sci.job);
            Assert.Equal(PlayerController.Mode.Normal, pc.mode);
            g.Run("press CANCELAR", Tap(spot));
            Assert.Equal(tower, pc.selectedTower);
        }

        [Fact]
        public void LongPressClearsTheSelection()
        {
            using var g = new Game();
            g.StartLevel();
            var sci = Registry.Scientists[0];
            var at = sci.transform.position;
            // Holding a finger still for a second must empty the selection without moving the
            // scientist.
            g.Run(Tap(at), "touch down 0 600 300", "seconds 1", "touch up 0", "frames 2");
            Assert.Empty(PlayerController.I.selected);
            Assert.Equal(at, sci.transform.position);
        }
    }
}

using System;
using System.IO;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALMELIO.Tests
{
    /// <summary>A fresh game in a fresh save folder, started as the player program starts it.</summary>
    public sealed class Game : IDisposable
    {
        public readonly StringWriter Out = new StringWriter();
        public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "ralmelio-tests-" + Guid.NewGuid().ToString("N"));

        public Player Player { get; private set; }

        public Game(int frames = 120) => Restart(frames);

        /// <summary>Ends the program and starts it again on the same save folder.</summary>
        public void Restart(int frames = 120)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveDir);
            Engine.Reset();
            Player = new Player(Out);
            Player.Boot();
            Player.Frames(frames);
        }

        /// <summary>Writes a save with levels up to this one unlocked and this one current.</summary>
        public static void Unlock(int level)
        {
            RALMELIO.SaveSystem.Data.highestUnlocked = level; RALMELIO.SaveSystem.Data.currentLevel = level; RALMELIO.SaveSystem.Save();
        }

        /// <summary>Level n from the menu (New game, or Continue on a save unlocked to n), past its intro, in daytime.</summary>
        public RALMELIO.LevelSession StartLevel(int level = 1)
        {
            if (level > 1) { Unlock(level); Restart(); Run("press CONTINUAR"); }
            else Run("press INICIAR JOGO", "press NORMAL");
            Run("frames 30", "press COMEÇAR", "frames 5");
            return RALMELIO.LevelSession.I;
        }

        /// <summary>Runs frames until done holds, at most max of them.</summary>
        public void FramesUntil(Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++) Player.Frames(1);
        }

        /// <summary>A pointer command (mouse, tap) at the screen point where the camera sees this world point.</summary>
        public static string At(string command, UnityEngine.Vector3 world)
        {
            var p = RALMELIO.RTSCamera.I.cam.WorldToScreenPoint(world);
            return FormattableString.Invariant($"{command} {p.x:0.#} {p.y:0.#}");
        }

        /// <summary>Runs script lines and returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            Out.GetStringBuilder().Clear();
            foreach (var l in lines) Player.Run(l);
            return Out.ToString();
        }

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }
    }
}

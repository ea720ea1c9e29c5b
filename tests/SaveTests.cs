/*
 * Tests SaveSystem directly on its own temporary folder, without starting the player. The
 * constructor points UNITY_PERSISTENT_DATA_PATH at that folder and calls Forget, which clears
 * SaveSystem's private static data field by reflection, so the next use of SaveSystem.Data reads
 * the file again. Calling Forget between steps shows that a value went through the file rather
 * than staying in memory.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace RALMELIO.Tests
{
    public class SaveTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ralmelio-save-" + Guid.NewGuid().ToString("N"));

        public SaveTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            Forget();
        }

        /// <summary>
        /// GetField returns null if the field named data does not exist, and the call then throws
        /// in every test.
        /// </summary>
        static void Forget() =>
            typeof(SaveSystem).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        [Fact]
        public void NewGameStartsProgressOverButKeepsSettingsThroughTheFile()
        {
            SaveSystem.Data.volMusic = 0.2f;
            SaveSystem.Data.uiScale = 1.3f;
            SaveSystem.Data.highestUnlocked = 4;
            SaveSystem.Save();
            Forget();
            Assert.True(SaveSystem.HasProgress);

            // NewGame clears progress but, after a reload, difficulty, music volume and interface
            // scale are still as set.
            SaveSystem.NewGame(Dificuldade.Dificil);
            Forget();
            Assert.False(SaveSystem.HasProgress);
            Assert.Equal(Dificuldade.Dificil, SaveSystem.Data.difficulty);
            Assert.Equal(0.2f, SaveSystem.Data.volMusic);
            Assert.Equal(1.3f, SaveSystem.Data.uiScale);
        }

        [Fact]
        public void UnreadableFileFallsBackToDefaults()
        {
            // A file that is not JSON gives the defaults: highest unlocked 1, eight score slots
            // and no progress.
            File.WriteAllText(Path.Combine(dir, "resistencia645_save.json"), "{ not json");
            Assert.Equal(1, SaveSystem.Data.highestUnlocked);
            Assert.Equal(8, SaveSystem.Data.bestScores.Length);
            Assert.False(SaveSystem.HasProgress);
        }

        public void Dispose()
        {
            Forget();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}

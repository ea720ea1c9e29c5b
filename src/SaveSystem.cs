/*
 * Game progress and settings live in one JSON file under the persistent data path. The file is
 * read lazily into a cached SaveData the first time Data is accessed. Save writes that cache back,
 * and NewGame replaces it with fresh progress while keeping the audio and graphics settings.
 */
using System.IO;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>
    /// Field defaults are what a first launch or an unreadable file starts from. bestScores holds
    /// eight entries.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public int bonusResources;
        public int highestUnlocked = 1;
        public int[] bestScores = new int[8];
        public int currentLevel = 1;
        public Dificuldade difficulty = Dificuldade.Normal;
        public float volMaster = 1f, volMusic = 0.55f, volSfx = 1f;
        public int quality = -1;          // -1 = automático
        public float renderScale = 1f;    // escala 3D
        public float uiScale = 1f;        // escala da interface (HUD/menu)
    }

    public static class SaveSystem
    {
        static string PathFile => Path.Combine(Application.persistentDataPath, "resistencia645_save.json");
        static SaveData data;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { data = null; }

        public static SaveData Data
        {
            get
            {
                if (data != null) return data;
                // A missing file leaves data null, and an unreadable one is logged. Both cases end
                // in defaults below. A null or short bestScores array is replaced with eight
                // zeros.
                try { if (File.Exists(PathFile)) data = JsonUtility.FromJson<SaveData>(File.ReadAllText(PathFile)); }
                catch (System.Exception e) { Debug.LogWarning("Save corrompido, recriando: " + e.Message); }
                if (data == null) data = new SaveData();
                if (data.bestScores == null || data.bestScores.Length < 8) data.bestScores = new int[8];
                return data;
            }
        }

        /// <summary>Progresso real: existe save E já passou de uma fase.</summary>
        public static bool HasProgress => File.Exists(PathFile) && Data.highestUnlocked > 1;

        public static void Save()
        {
            // A failed write is only logged, and the in-memory data stays as it was.
            try { File.WriteAllText(PathFile, JsonUtility.ToJson(Data, true)); }
            catch (System.Exception e) { Debug.LogWarning("Falha ao salvar: " + e.Message); }
        }

        public static void NewGame(Dificuldade d)
        {
            var old = Data;
            // Progress, current level and scores start over, but volumes, quality and both scales
            // are carried over from the previous data. The result is written at once, overwriting
            // the old file.
            data = new SaveData { difficulty = d,
                volMaster = old.volMaster, volMusic = old.volMusic, volSfx = old.volSfx,
                quality = old.quality, renderScale = old.renderScale, uiScale = old.uiScale };
            Save();
        }
    }
}

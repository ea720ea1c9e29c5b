/*
 * Brings up the shared infrastructure for whatever scene is running and moves between the menu and
 * the levels. At startup AutoCreate adds a root object when the scene has none and disables the
 * scene's own cameras and directional lights. Awake settles the content set, applies saved
 * quality, render scale and UI scale, and finds or creates audio, effects, atmosphere, camera,
 * event system, HUD, menu and touch controls. Start then either shows the menu or begins the level
 * given by levelNumber. Navigation loads a scene when it is in the build and otherwise rebuilds
 * the menu or level in place under a fresh runtime root.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RALMELIO
{
    /// <summary>Bootstrap GLOBAL (spawn automático, ordem -100): garante a infraestrutura
    /// (áudio, efeitos, atmosfera, câmera, UI) em qualquer cena, seja o menu ou uma fase.
    /// Estrutura de cenas:
    ///   RALMELIO_Menu — Menu principal.
    ///   Fase_NN — uma fase cada; pode trazer seu próprio mapa "[Mapa]".
    /// Se a cena não estiver no build, o GameRoot sobe standalone na cena atual (fallback).</summary>
    [DefaultExecutionOrder(-100)]
    public class GameRoot : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared by ResetStatics before scenes load.
        /// </summary>
        public static GameRoot I;
        public const string MenuScene = "RALMELIO_Menu";

        [Tooltip("Conteúdo editável (torres, inimigos, fases). Se vazio, usa os valores padrão do GDD.")]
        public ContentSet content;
        [Tooltip("0 = menu principal. 1..8 = esta cena é a fase correspondente.")]
        public int levelNumber;

        /// <summary>
        /// Level last begun in place, starting at 1; RestartLevel goes back to it.
        /// </summary>
        int currentLevel = 1;
        /// <summary>
        /// Parent of everything generated for the current menu backdrop or level; RuntimeRoot
        /// replaces it on every rebuild.
        /// </summary>
        Transform runtimeRoot;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; }

        /// <summary>
        /// Two-digit and zero-padded: level 3 gives "Fase_03", level 12 gives "Fase_12".
        /// </summary>
        public static string LevelScene(int n) => $"Fase_{n:00}";

        // ---------------- Spawn automático ----------------
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AutoCreate()
        {
            // Runs once at startup, for the first scene. A scene that already holds a GameRoot is
            // left as it is.
            if (Object.FindAnyObjectByType<GameRoot>() != null) return;
            // Sem GameRoot na cena: câmeras e luzes direcionais da cena são desativadas,
            // a infraestrutura própria (RTSCamera, Atmosphere) as substitui.
            foreach (var cam in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                cam.gameObject.SetActive(false);
            // Only directional lights are turned off; other light types stay on.
            foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                if (l.type == LightType.Directional) l.gameObject.SetActive(false);
            var go = new GameObject("GameRoot (auto)");
            go.AddComponent<GameRoot>(); // Awake antes do Start das outras instâncias
        }

        void Awake()
        {
            I = this;
            // A previous level may have stopped time with a win, loss or pause, so time is reset
            // here.
            Time.timeScale = 1f;
            Registry.Clear();
            // A missing or level-less content set is replaced by the defaults; an existing one
            // only gets the towers it lacks.
            if (content == null || content.levels.Count == 0)
                content = DefaultContent.Build();
            else
                content.towers.AddRange(DefaultContent.MissingTowers(content)); // cenas antigas: nova torre
            // This must follow the content choice above, because the effects library comes from
            // the chosen set.
            FX.Lib = content.fx;

            var data = SaveSystem.Data;
            // A saved index outside the project's quality levels, negative ones included, leaves
            // the current quality unchanged.
            if (data.quality >= 0 && data.quality < QualitySettings.names.Length)
                QualitySettings.SetQualityLevel(data.quality, true);
            MainMenuUI.ApplyRenderScale(data.renderScale);
            // A saved UI scale of zero or less is treated as 1.
            UIT.ApplyUserScale(data.uiScale <= 0f ? 1f : data.uiScale);

            // Garante a infraestrutura necessária em QUALQUER cena (menu ou fase).
            Get<AudioManager>("Audio");
            // Each Get returns an existing component, even an inactive one, and creates one only
            // when none exists. Audio comes first, so later music calls find an instance.
            Get<FX>("Efeitos");
            var atmo = Get<Atmosphere>("Atmosfera");
            // Only skies the scene left empty are filled from content.
            if (atmo.daySky == null) atmo.daySky = content.daySky;
            if (atmo.nightSky == null) atmo.nightSky = content.nightSky;
            if (Object.FindAnyObjectByType<RTSCamera>() == null)
            {
                // Reutiliza a Main Camera da cena ou cria uma.
                var cam = Camera.main;
                // Without a main camera, a new object named "Main Camera" gets the RTSCamera
                // component.
                if (cam == null) Get<RTSCamera>("Main Camera");
                else cam.gameObject.AddComponent<RTSCamera>();
            }
            if (Object.FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                // The created event system uses the Input System UI module.
                var es = new GameObject("EventSystem");
                es.transform.SetParent(transform);
                es.AddComponent<UnityEngine.EventSystems.EventSystem>();
                es.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            }
            Get<HUD>("UI HUD");
            Get<MainMenuUI>("UI Menu");
            Get<TouchControls>("Toque");
            if (Application.isMobilePlatform) // celular real: 60 fps + sem standby da tela
            {
                Application.targetFrameRate = 60;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
        }

        void Start()
        {
            // Start runs after the Awake calls above, so the HUD and menu are ready. A positive
            // levelNumber marks this scene as that level.
            if (levelNumber > 0) BeginLevelHere(levelNumber);
            else ShowMenuHere();
        }

        T Get<T>(string n) where T : Component
        {
            // FindObjectsInactive.Include means a disabled component in the scene is reused rather
            // than duplicated. New components are parented to the root.
            var c = Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
            if (c != null) return c;
            var go = new GameObject(n);
            go.transform.SetParent(transform);
            return go.AddComponent<T>();
        }

        /// <summary>Recria a raiz [Runtime] e limpa o estado deixado pela fase anterior.</summary>
        Transform RuntimeRoot()
        {
            // DestroyImmediate removes the old hierarchy now rather than at the end of the frame,
            // so the menu or level built next in the same frame doesn't overlap it.
            if (runtimeRoot != null) Object.DestroyImmediate(runtimeRoot.gameObject);
            Registry.Clear();
            FX.I?.ClearAll();
            HUD.I?.CloseOverlay();
            Time.timeScale = 1f;
            runtimeRoot = new GameObject("[Runtime]").transform;
            return runtimeRoot;
        }

        /// <summary>Mapa autoral da cena de fase, se houver (decks + layout).</summary>
        static Transform SceneMap()
        {
            // GameObject.Find matches only active objects, so an inactive "[Mapa]" counts as no
            // map.
            var m = GameObject.Find(SceneLayout.MapRootName);
            return m != null ? m.transform : null;
        }

        // ---------------- Navegação ----------------
        public void ShowMenu()
        {
            Time.timeScale = 1f;
            // When the menu scene is in the build and not already active, loading it ends the
            // call. Otherwise the menu is rebuilt in the current scene.
            if (Application.CanStreamedLevelBeLoaded(MenuScene))
            {
                if (SceneManager.GetActiveScene().name != MenuScene)
                {
                    SceneManager.LoadScene(MenuScene);
                    return;
                }
            }
            ShowMenuHere();
        }

        public void StartLevel(int number)
        {
            Time.timeScale = 1f;
            // Out-of-range numbers are pulled into 1..levels.Count, so 0 becomes 1. The number is
            // saved before the scene changes.
            number = Mathf.Clamp(number, 1, content.levels.Count);
            SaveSystem.Data.currentLevel = number;
            SaveSystem.Save();
            string scene = LevelScene(number);
            if (Application.CanStreamedLevelBeLoaded(scene)) SceneManager.LoadScene(scene);
            else BeginLevelHere(number);
        }

        /// <summary>
        /// Uses the level last begun in place, not the last number passed to StartLevel.
        /// </summary>
        public void RestartLevel() => StartLevel(currentLevel);

        void ShowMenuHere()
        {
            var root = RuntimeRoot();
            if (SceneMap() == null)
            {
                // Without an authored map, the saved current level is built as the menu backdrop.
                // Its index is clamped, so a saved 0 uses the first level.
                var lvl = content.levels[Mathf.Clamp(SaveSystem.Data.currentLevel - 1, 0, content.levels.Count - 1)];
                LevelBuilder.Build(lvl, root, menuMode: true, contentSet: content);
                // visual da fase salva como fundo do menu
                Atmosphere.I.Configure(lvl.environment, lvl.fogDensity, lvl.rain, RTSCamera.I.transform);
            }
            // The menu always shows night, switched instantly.
            Atmosphere.I.SetNight(true, true);
            RTSCamera.I.SetupMenu();
            HUD.I.SetVisible(false);
            MainMenuUI.I.Show(true);
            AudioManager.Music("menu");
        }

        void BeginLevelHere(int number)
        {
            currentLevel = Mathf.Clamp(number, 1, content.levels.Count);
            var root = RuntimeRoot();
            MainMenuUI.I.Show(false);
            // The session lives under the runtime root, so the next RuntimeRoot call destroys it
            // along with the level.
            var session = new GameObject("Fase " + currentLevel).AddComponent<LevelSession>();
            session.transform.SetParent(root);
            // Cena autoral: mapa pronto + layout lido da cena; NavMesh gerado sobre o mapa.
            // Fase sem mapa → a sessão gera o layout.
            Transform sceneMap = SceneMap();
            LevelLayout lay = null;
            // With an authored map, the layout is read from the scene and the navmesh is baked
            // over the map. Otherwise lay stays null and the session builds its own layout.
            if (sceneMap != null)
            {
                lay = SceneLayout.Read();
                LevelBuilder.BakeNavMesh(sceneMap);
            }
            // Level numbers are 1-based, while the list is 0-based.
            session.Begin(content.levels[currentLevel - 1], content, root,
                SaveSystem.Data.difficulty, lay);
        }
    }
}

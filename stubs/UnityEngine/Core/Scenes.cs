// Stand-in for the Unity engine API: SceneManagement and EventSystems. The stand-in player has
// one scene and builds no others; the event system is a holder (UI Toolkit picks its own input).
namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main" };
        public static Scene GetActiveScene() => active;
        /// <summary>Replaces the scene: every root object goes and the named, empty scene becomes active.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (go.parent == null) Object.Destroy(go.gameObject);
            active = new Scene { name = sceneName };
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
    public abstract class BaseInputModule : UIBehaviour { }
}

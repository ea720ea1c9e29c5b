// Stand-in for the Unity engine API (Input System): the UI input module, a plain component holder.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}

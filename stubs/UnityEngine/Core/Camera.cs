// Stand-in for the Unity engine API: Camera – a perspective projection over Screen's size, for
// rays from screen points and the screen or viewport position of world points. Draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = Color.black;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 p)
        {
            float x = (2f * p.x / Screen.width - 1f) * TanHalf * aspect, y = (2f * p.y / Screen.height - 1f) * TanHalf;
            var dir = transform.rotation * new Vector3(x, y, 1f);
            // The ray starts at the camera's position; Unity starts a perspective camera's ray on
            // the near clip plane.
            return new Ray(transform.position, dir);
        }
        public Ray ScreenPointToRay(Vector2 p) => ScreenPointToRay(new Vector3(p.x, p.y, 0));

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            if (Mathf.Approximately(l.z, 0f)) l.z = 1e-5f;
            return new Vector3((l.x / (l.z * TanHalf * aspect) + 1f) * 0.5f, (l.y / (l.z * TanHalf) + 1f) * 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}

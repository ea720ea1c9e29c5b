// Stand-in for the Unity engine API: temporary.
namespace UnityEngine { public class Mesh : Object { public Bounds bounds { get; set; } } public class MeshFilter : Component { public Mesh sharedMesh {get;set;} } public class MeshRenderer : Component {} }
namespace UnityEngine.UIElements { public class VisualTreeAsset : Object { public static VisualTreeAsset LoadFromFile(string p) => null; } }

// Stand-in for the Unity engine API: Shader and Material as plain value holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color c) => props[name] = c;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float f) => props[name] = f;
        public void EnableKeyword(string keyword) => props["#" + keyword] = true;
        public void SetOverrideTag(string tag, string value) => props["tag:" + tag] = value;
    }
}

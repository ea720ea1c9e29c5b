// Stand-in for the Unity engine API: Shader and Material as plain value holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name yields a new shader. Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        }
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
        /// <summary>
        /// This is true only once a value has been set. Unity asks whether the shader declares the
        /// property.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color c) => props[name] = c;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float f) => props[name] = f;
        public void SetTexture(string name, Texture t) => props[name] = t;
        public void SetTextureScale(string name, Vector2 scale) => props[name + "_ST"] = scale;
        public Texture mainTexture { get => props.TryGetValue("_MainTex", out var v) ? v as Texture : null; set => props["_MainTex"] = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public void EnableKeyword(string keyword) => props["#" + keyword] = true;
        public void SetOverrideTag(string tag, string value) => props["tag:" + tag] = value;
    }
}

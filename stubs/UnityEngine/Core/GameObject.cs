// Stand-in for the Unity engine API: GameObject and Component – components, activation,
// tags, layers, lookup by name and in the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag; Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, null) { }
        public GameObject(string name, params Type[] types) : this(name)
        { foreach (var t in types) AddComponent(t); }
        internal GameObject(string name, bool active, object _)
        {
            this.name = name; this.active = active;
            transform = new Transform();
            Attach(transform);
            Engine.gameObjects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (value == active) return;
            active = value;
            Engine.SyncTree(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) { mb.awoken = mb.enabledFired = mb.started = false; Engine.Register(mb); }
        }
        internal void Activate(Dictionary<object, object> map)
        {
            foreach (var o in map.Values.OfType<Component>().ToArray()) Remap(o, map);
            Engine.SyncTree(this);
        }

        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(t, true);
            c.name = name;
            Attach(c);
            Engine.Sync(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type t) => transform.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => transform.TryGetComponent(out c);
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);

        /// <summary>
        /// Only an exact name is matched; Unity also accepts a path such as a/b through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
            => Engine.gameObjects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);

        /// <summary>A primitive with a mesh, a renderer and the collider that fits its shape.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                // Plane and Quad get a flat BoxCollider here, where Unity gives both a
                // MeshCollider.
                case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10, 0, 10); break;
                case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0); break;
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray()) Engine.DestroyNow(child.gameObject);
            foreach (var c in components.ToArray()) Engine.DestroyNow(c);
            transform.SetParent(null, false);
            Engine.gameObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>()
        {
            foreach (var c in go.components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type) => go.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => go.components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) list.Add(x);
            foreach (var ch in t.children) Collect(ch, inactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                { var c = t.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        /// <summary>
        /// Only this component receives the message, and a missing method is silently skipped;
        /// Unity sends it to every MonoBehaviour on the game object and by default logs an error
        /// when none has the method.
        /// </summary>
        public void SendMessage(string method) => Engine.Invoke(this, method);

        internal override void OnDestroyed()
        {
            if (this is MonoBehaviour mb) Engine.Unregister(mb);
            go?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; Engine.Sync(this); }
        }
        public bool isActiveAndEnabled => on && !destroyed && go != null && go.activeInHierarchy;
    }
}

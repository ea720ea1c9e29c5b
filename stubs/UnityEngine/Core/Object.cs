// Stand-in for the Unity engine API: UnityEngine.Object, its lifetime (Destroy at the end of the
// frame, destroyed objects compare equal to null), lookup and Instantiate (a deep copy of a
// GameObject hierarchy, with references inside the copy pointed at the copied objects).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o && o.id == id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t <= 0f) Engine.destroyQueue.Add(obj);
            else Engine.timedDestroys.Add((Time.time + t, obj));
        }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive across scene
        /// loads; here SceneManager.LoadScene still destroys its root object like any other.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Called when the object is destroyed; components and game objects tear down here.</summary>
        internal virtual void OnDestroyed() { }

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object
            => Engine.Find<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>();
        /// <summary>
        /// The sort mode is ignored in both overloads here, so InstanceID gives no guaranteed
        /// order, unlike Unity, which sorts the result by instance ID for that mode.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
            => Engine.Find<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode mode) where T : Object
            => Engine.Find<T>(inactive == FindObjectsInactive.Include).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // An object that is neither a GameObject nor a Component is a shallow memberwise copy
            // here and keeps its name, whereas Unity appends (Clone) to the copy's name.
            if (go == null) return (T)Copy(original, new Dictionary<object, object>());
            var map = new Dictionary<object, object>();
            Engine.Suspend(true);
            var copy = CloneTree(go, map);
            copy.name = go.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            Engine.Suspend(false);
            copy.Activate(map);
            return (T)map[original];
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var r = Instantiate(original, parent, false);
            var t = (r as GameObject)?.transform ?? (r as Component)?.transform;
            if (t != null) t.SetPositionAndRotation(position, rotation);
            return r;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.activeSelf, null);
            map[src] = go;
            map[src.transform] = go.transform;
            go.layer = src.layer; go.tag = src.tag;
            var t = go.transform; var st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (var c in src.components)
                if (!(c is Transform)) { var cc = (Component)Copy(c, map); go.Attach(cc); }
            foreach (var child in st.children.ToArray())
                CloneTree(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static object Copy(object src, Dictionary<object, object> map)
        {
            var copy = (Object)MemberwiseCloneOf(src);
            copy.id = ++nextId; copy.destroyed = false;
            map[src] = copy;
            return copy;
        }
        static readonly MethodInfo mwc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCloneOf(object o) => mwc.Invoke(o, null);

        /// <summary>Points every field of the copied components that referenced an object inside the
        /// original hierarchy at its copy.</summary>
        internal static void Remap(object o, Dictionary<object, object> map)
        {
            for (var ty = o.GetType(); ty != null && ty != typeof(Component); ty = ty.BaseType)
                foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(o);
                    if (v != null && map.TryGetValue(v, out var nv)) f.SetValue(o, nv);
                    else if (v is Array a && !(v is string) && a.Length > 0 && !a.GetType().GetElementType().IsValueType)
                    {
                        var na = (Array)a.Clone();
                        for (int i = 0; i < na.Length; i++) { var e = na.GetValue(i); if (e != null && map.TryGetValue(e, out var ne)) na.SetValue(ne, i); }
                        f.SetValue(o, na);
                    }
                }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            Engine.Invoke(so, "Awake"); Engine.Invoke(so, "OnEnable");
            return so;
        }
    }
}

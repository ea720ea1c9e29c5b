// Stand-in for the Unity engine API: animation holders. An Animator keeps its controller and the
// parameters that controller declares; the legacy Animation keeps its clips and the one playing;
// nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        /// <summary>Moves the float toward the value as Unity's damping does: by dt/damp of the gap each call.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float cur = values.TryGetValue(name, out var v) ? (float)v : 0f;
            values[name] = dampTime <= 0f ? value : Mathf.Lerp(cur, value, Mathf.Clamp01(deltaTime / dampTime));
        }
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetTrigger(string name) => values[name] = true;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters =>
            runtimeAnimatorController == null ? new AnimatorControllerParameter[0] : runtimeAnimatorController.parameters.ToArray();
    }
}

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    public class AnimationClip : Object { public float length { get; set; } }

    public class AnimationState
    {
        public string name; public AnimationClip clip;
        public WrapMode wrapMode; public float speed = 1f, normalizedTime, weight; public bool enabled;
    }

    /// <summary>The legacy animation component: its clips by name and which one plays.</summary>
    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationCullingType cullingType { get; set; }
        public AnimationState this[string name] => states.Find(s => s.name == name);
        public System.Collections.IEnumerator GetEnumerator() => states.GetEnumerator();
        public void AddClip(AnimationClip clip, string newName) => states.Add(new AnimationState { name = newName, clip = clip });
        public bool isPlaying => states.Exists(s => s.enabled);
        public bool IsPlaying(string name) => this[name]?.enabled == true;
        public bool Play(string name)
        {
            var s = this[name]; if (s == null) return false;
            // Every other state is stopped, not only those on the same layer. The playback
            // position is not reset.
            foreach (var o in states) o.enabled = o == s;
            s.weight = 1f; return true;
        }
        /// <summary>
        /// This switches at once with no blend, and fadeLength is ignored. Unity fades in over
        /// fadeLength seconds.
        /// </summary>
        public void CrossFade(string name, float fadeLength) => Play(name);
        public void Stop() { foreach (var s in states) s.enabled = false; }
    }
}

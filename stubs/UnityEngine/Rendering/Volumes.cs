// Stand-in for the Unity engine API: URP post-processing volumes and the pipeline asset as value
// holders. A profile keeps the effects added to it and their overridden parameters; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public class VolumeParameter<T>
    {
        public T value; public bool overrideState;
        public VolumeParameter(T value = default) { this.value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }
    /// <summary>
    /// Unity's ClampedFloatParameter clamps its value to a minimum and maximum; this one has
    /// neither and keeps any value.
    /// </summary>
    public class ClampedFloatParameter : VolumeParameter<float> { public ClampedFloatParameter(float v = 0) : base(v) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v = 0) : base(v) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color v) : base(v) { } }

    public abstract class VolumeComponent : ScriptableObject { public bool active = true; }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        /// <summary>
        /// The overrides argument is ignored here, so each parameter keeps overrideState false; in
        /// Unity, passing true turns every parameter's override on.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Exists(c => c is T)) throw new InvalidOperationException("Component already exists in the volume");
            var c = CreateInstance<T>(); components.Add(c); return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        { component = (T)components.Find(c => c is T); return component != null; }
    }

    public class Volume : Behaviour
    {
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }
        /// <summary>
        /// Reading profile gives the shared object itself here, whereas Unity makes a copy of the
        /// shared profile for this volume.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }

    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; } = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum TonemappingMode { None, Neutral, ACES }
    public enum FilmGrainLookup { Thin1, Thin2, Medium1, Medium2, Medium3, Medium4, Medium5, Medium6, Large01, Large02, Custom }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }

    public class Tonemapping : VolumeComponent { public VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>(); }
    public class Bloom : VolumeComponent
    {
        public FloatParameter threshold = new FloatParameter(0.9f), intensity = new FloatParameter(), scatter = new FloatParameter(0.7f);
        public ColorParameter tint = new ColorParameter(Color.white);
    }
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(), contrast = new FloatParameter(), saturation = new FloatParameter(), hueShift = new FloatParameter();
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }
    public class WhiteBalance : VolumeComponent { public FloatParameter temperature = new FloatParameter(), tint = new FloatParameter(); }
    public class Vignette : VolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(), smoothness = new FloatParameter(0.2f);
        public ColorParameter color = new ColorParameter(Color.black);
    }
    public class FilmGrain : VolumeComponent
    {
        public VolumeParameter<FilmGrainLookup> type = new VolumeParameter<FilmGrainLookup>();
        public FloatParameter intensity = new FloatParameter();
    }
    public class ChromaticAberration : VolumeComponent { public FloatParameter intensity = new FloatParameter(); }
}

// Stand-in for the Unity engine API: lines, trails and particle systems as value holders. A
// particle system keeps its module settings and counts the particles it emits until cleared;
// nothing is simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Empty: this stub stores no trail points. Unity removes the points laid down so far.
        /// </summary>
        public void Clear() { }
    }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float maxParticleSize { get; set; } = 0.5f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax; public AnimationCurve curve; public float curveMultiplier;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; this.curve = curve; curveMultiplier = multiplier; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax; public Gradient gradient;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position; public bool applyShapeToPosition; public Vector3 velocity;
            public float startSize, startLifetime; public Color32 startColor;
        }

        public class MainModule
        {
            public bool loop = true, playOnAwake = true;
            public int maxParticles = 1000;
            public float duration = 5f;
            public MinMaxCurve startLifetime = 5f, startSize = 1f, startSpeed = 5f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
        }
        public class EmissionModule { public bool enabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f; }
        public class ShapeModule
        {
            public bool enabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f; public Vector3 rotation, position, scale = Vector3.one;
        }
        public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }
        public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size = 1f; }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        /// <summary>
        /// This starts true whatever main.playOnAwake holds. In Unity, a system with playOnAwake
        /// off stays idle until Play is called.
        /// </summary>
        public bool isPlaying { get; private set; } = true;
        public bool isEmitting => isPlaying;
        public int particleCount { get; private set; }

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var c in Children()) c.isPlaying = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // isPlaying drops to false at once, even under StopEmitting with particles left. Unity
            // keeps isPlaying true and only clears isEmitting until the remaining particles die
            // out.
            isPlaying = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
            if (withChildren) foreach (var c in Children()) c.Stop(false, behavior);
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { particleCount = 0; if (withChildren) foreach (var c in Children()) c.particleCount = 0; }
        /// <summary>
        /// Particles never age here, so only Clear or a StopEmittingAndClear stop lowers the count.
        /// In Unity each particle dies when its lifetime ends.
        /// </summary>
        public void Emit(int count) => particleCount = Mathf.Min(main.maxParticles, particleCount + count);
        /// <summary>
        /// The emit parameters are ignored; only the count is used.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);
        IEnumerable<ParticleSystem> Children()
        {
            foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }
    }
}

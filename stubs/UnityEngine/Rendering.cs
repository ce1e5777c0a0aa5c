// Stand-in for the Unity engine (UnityEngine): the renderers, meshes, materials, textures,
// particles, trails, lights and animator the plug-in configures. Nothing is drawn; each keeps the
// values it is given so the plug-in's code can run and be checked.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Imitates Unity's renderers, meshes, materials, textures, trails, lights, animator and
    /// particle systems by keeping whatever values are assigned, without drawing anything.
    /// Materials hold their properties in a name-keyed dictionary. Particle system modules are
    /// handle structs over one shared settings object, so a write through any module shows in all
    /// the others. A trail records its object's position on each late update and drops points older
    /// than its time.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }
    public enum GradientMode { Blend, Fixed }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader with the given name, even if no shader has it; Unity's
        /// Shader.Find returns null when none matches.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        /// <summary>
        /// Builds a new 4x4 white texture on every read, whereas Unity returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4) { name = "white" }; for (int i = 0; i < 16; i++) t.pixels[i] = Color.white; return t; } }
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        /// <summary>
        /// Empty, so nothing is uploaded; Unity's Apply sends pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
    }

    public static class ImageConversion
    {
        /// <summary>Reads a PNG's size from its header (no pixels are decoded: nothing is drawn).</summary>
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            // JPG data returns false here, though Unity's LoadImage accepts both PNG and JPG.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !signature.SequenceEqual(data.Take(8))) return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            texture.Resize(w, h);
            return true;
        }
    }

    public class Sprite : Object { public Texture2D texture; }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> properties;
        public Shader shader;
        /// <summary>
        /// The material gets only _Color and _MainTex whatever the shader; a Unity material has the
        /// properties its shader declares.
        /// </summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            properties = new Dictionary<string, object> { { "_Color", Color.white }, { "_MainTex", null } };
        }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
        }
        internal Material(string name, IEnumerable<string> propertyNames)
        {
            this.name = name;
            properties = propertyNames.ToDictionary(p => p, p => p.EndsWith("Tex") ? null : (object)Color.white);
        }
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public Color GetColor(string property) => properties.TryGetValue(property, out var v) && v is Color c ? c : Color.clear;
        public void SetColor(string property, Color value) => properties[property] = value;
        public Texture GetTexture(string property) => properties.TryGetValue(property, out var v) ? v as Texture : null;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        internal override Object CloneAsset() => new Material(this);
    }

    public class Mesh : Object
    {
        public Bounds bounds;
        /// <summary>
        /// Public arrays, so changing an element changes the mesh in place; Unity's vertices, uv
        /// and triangles getters return copies.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself; Unity's MeshFilter.mesh makes a copy of the shared mesh
        /// on first read and keeps it.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        private bool instanced;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; else sharedMaterials = (Material[])sharedMaterials.Clone(); sharedMaterials[0] = value; }
        }
        /// <summary>This renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial) { sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" }; instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        /// <summary>
        /// A zero-size box at the object's position, where Unity gives the world-space box around
        /// the rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }

    public class TrailRenderer : Renderer
    {
        private readonly List<(Vector3 point, float at)> points = new List<(Vector3, float)>();
        public float time = 5f;
        public float widthMultiplier = 1f;
        public float minVertexDistance = 0.1f;
        public bool emitting = true;
        public AnimationCurve widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public Gradient colorGradient = new Gradient();
        public Color startColor = Color.white, endColor = Color.white;
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public int numCapVertices, numCornerVertices;

        public int positionCount => points.Count;
        public void Clear() => points.Clear();
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Count);
            for (int i = 0; i < n; i++) positions[i] = points[i].point;
            return n;
        }
        public void AddPosition(Vector3 p) => points.Add((p, Time.time));
        public void AddPositions(Vector3[] ps) { foreach (var p in ps) AddPosition(p); }

        private void LateUpdate()
        {
            points.RemoveAll(p => Time.time - p.at > time);
            if (!emitting || !enabled) return;
            var here = transform.position;
            if (points.Count == 0 || (points[points.Count - 1].point - here).magnitude >= minVertexDistance) AddPosition(here);
        }
    }

    public class Light : Behaviour { public Color color = Color.white; }

    public class Camera : Behaviour
    {
        /// <summary>The host has no camera, so this is null unless a scene object was tagged MainCamera.</summary>
        public static Camera main => World.Objects.Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c);
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorCullingMode cullingMode;
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        /// <summary>The state last played on each layer, by layer name.</summary>
        public readonly Dictionary<string, string> playing = new Dictionary<string, string>();
        private readonly List<string> layerNames = new List<string> { "Base Layer" };

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char ch in name) h = (h ^ ch) * 16777619;
                return h;
            }
        }
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public int GetLayerIndex(string layer)
        {
            int i = layerNames.IndexOf(layer);
            // An unknown layer name is added and given a new index, where Unity's GetLayerIndex
            // returns -1.
            if (i < 0) { layerNames.Add(layer); i = layerNames.Count - 1; }
            return i;
        }
        public void Play(string state, int layer = 0, float normalizedTime = 0f) => playing[layerNames[Math.Max(0, Math.Min(layer, layerNames.Count - 1))]] = state;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo(layer >= 0 && layer < layerNames.Count && playing.TryGetValue(layerNames[layer], out var s) ? s : null);
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        /// <summary>
        /// Matches only the exact string last passed to Play; Unity's IsName also accepts the
        /// layer-qualified state name.
        /// </summary>
        public bool IsName(string name) => state == name;
    }

    [Serializable]
    public class Keyframe { public float time, value; public Keyframe(float t, float v) { time = t; value = v; } }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        /// <summary>
        /// Same two keys as Linear with no tangents, so the eased shape of Unity's curve is lost.
        /// </summary>
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])colors.Clone(); set => colors = (GradientColorKey[])value.Clone(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])alphas.Clone(); set => alphas = (GradientAlphaKey[])value.Clone(); }
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public Mesh mesh;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        internal Settings settings = new Settings();
        public int particleCount { get; private set; }
        public bool isPlaying { get; private set; }

        internal class Settings
        {
            public ParticleSystemScalingMode scalingMode;
            public bool startSize3D, playOnAwake = true, loop = true;
            public float startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f, startSpeed = 5f, duration = 5f;
            public MinMaxCurve startSize = 1f, startLifetime = 5f, startSpeedCurve = 5f, sizeOverLifetime = 1f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white), colorOverLifetime = new MinMaxGradient(Color.white);
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public bool emission = true, shape = true, sizeOverLifetimeOn, colorOverLifetimeOn;
            public Vector3 shapeScale = Vector3.one;
            public float velocitySpeedModifier = 1f;
            internal object Copy() => MemberwiseClone();
        }

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(settings);

        /// <summary>A copy made by Instantiate gets its own settings, so changing it leaves the original alone.</summary>
        internal override Object CloneAsset()
        {
            var copy = (ParticleSystem)base.CloneAsset();
            copy.settings = (Settings)settings.Copy();
            return copy;
        }

        /// <summary>
        /// Only sets isPlaying; unlike Unity, playing emits nothing, so particleCount changes only
        /// through Emit and Stop.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior)
        {
            isPlaying = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }
        /// <summary>
        /// Only adds to the count, capped at maxParticles; no particle moves or dies, unlike Unity,
        /// where particles expire after their lifetime.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => particleCount = Math.Min(settings.maxParticles, particleCount + count);

        public struct EmitParams { public Vector3 position, velocity; public float startSize; }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient, gradientMin, gradientMax;
            public MinMaxGradient(Color c) : this() { mode = ParticleSystemGradientMode.Color; color = c; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient g) : this() { mode = ParticleSystemGradientMode.Gradient; gradient = g; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }

        public struct MainModule
        {
            private readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public bool startSize3D { get => s.startSize3D; set => s.startSize3D = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public float startSizeMultiplier { get => s.startSize.constantMax; set { s.startSize.constantMin *= value / Math.Max(1e-6f, s.startSize.constantMax); s.startSize.constantMax = value; } }
            public float startSizeXMultiplier { get => s.startSizeX; set => s.startSizeX = value; }
            public float startSizeYMultiplier { get => s.startSizeY; set => s.startSizeY = value; }
            public float startSizeZMultiplier { get => s.startSizeZ; set => s.startSizeZ = value; }
            public MinMaxCurve startSpeed { get => s.startSpeedCurve; set { s.startSpeedCurve = value; s.startSpeed = value.constantMax; } }
            public float startSpeedMultiplier { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public float duration { get => s.duration; set => s.duration = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
        }
        public struct EmissionModule { private readonly Settings s; internal EmissionModule(Settings s) { this.s = s; } public bool enabled { get => s.emission; set => s.emission = value; } }
        public struct ShapeModule
        {
            private readonly Settings s; internal ShapeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.shape; set => s.shape = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
        }
        public struct SizeOverLifetimeModule
        {
            private readonly Settings s; internal SizeOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.sizeOverLifetimeOn; set => s.sizeOverLifetimeOn = value; }
            public MinMaxCurve size { get => s.sizeOverLifetime; set => s.sizeOverLifetime = value; }
        }
        public struct ColorOverLifetimeModule
        {
            private readonly Settings s; internal ColorOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.colorOverLifetimeOn; set => s.colorOverLifetimeOn = value; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }
        public struct VelocityOverLifetimeModule
        {
            private readonly Settings s; internal VelocityOverLifetimeModule(Settings s) { this.s = s; }
            public float speedModifierMultiplier { get => s.velocitySpeedModifier; set => s.velocitySpeedModifier = value; }
        }
    }
}

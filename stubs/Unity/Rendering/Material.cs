// Stand-in for Unity's Renderer, MeshRenderer, MeshFilter, Material, MaterialPropertyBlock and Shader (not the engine): they hold what is set.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool _instanced;
        MaterialPropertyBlock _block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; _instanced = false; }
        }

        // The first access gives this renderer its own copy of the shared material, as in Unity.
        public Material material
        {
            get
            {
                if (!_instanced && sharedMaterial != null) { _shared[0] = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" }; _instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; _instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { _block = null; return; }
            _block ??= new MaterialPropertyBlock();
            _block.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (_block != null) dest.CopyFrom(_block); else dest.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
        /// <summary>
        /// Unlike Unity, which duplicates an assigned shared mesh the first time mesh is read, this
        /// stub returns the shared mesh itself. It creates a new empty mesh only when none is set.
        /// </summary>
        public Mesh mesh { get => _mesh ??= new Mesh(); set => _mesh = value; }
    }

    // Also holds a Material's properties (its textures too, through _v).
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> _v = new Dictionary<int, object>();
        public bool isEmpty => _v.Count == 0;
        public void Clear() => _v.Clear();
        public void SetFloat(int nameID, float value) => _v[nameID] = value;
        public void SetColor(int nameID, Color value) => _v[nameID] = value;
        internal Color GetColor(int nameID) => _v.TryGetValue(nameID, out var o) && o is Color c ? c : default;
        internal void CopyFrom(MaterialPropertyBlock o) { _v.Clear(); foreach (var kv in o._v) _v[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock _props = new MaterialPropertyBlock();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Shader shader { get; set; }
        /// <summary>
        /// This stub starts every material at 2000 whatever its shader, while a new Unity material
        /// takes its queue from the shader, so a transparent shader would report its own queue
        /// there.
        /// </summary>
        public int renderQueue { get; set; } = 2000; // Geometry

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            _props.CopyFrom(source._props);
            _keywords.UnionWith(source._keywords);
        }

        // URP shaders name their main colour and texture _BaseColor/_BaseMap; other shaders _Color/_MainTex.
        bool Urp => shader != null && shader.name.StartsWith("Universal Render Pipeline");
        public Color color { get => _props.GetColor(Shader.PropertyToID(Urp ? "_BaseColor" : "_Color")); set => SetColor(Urp ? "_BaseColor" : "_Color", value); }
        public Texture mainTexture
        {
            get => _props._v.TryGetValue(Shader.PropertyToID(Urp ? "_BaseMap" : "_MainTex"), out var o) ? o as Texture : null;
            set => _props._v[Shader.PropertyToID(Urp ? "_BaseMap" : "_MainTex")] = value;
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _props.SetFloat(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _props.SetColor(nameID, value);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        Shader() { }

        // No shader sources exist here, so every name resolves to one shared shader object of that name.
        public static Shader Find(string name)
        {
            // Unlike Unity, where Find gives null for a name with no shader in the build, any
            // non-empty name yields a shader here; only an empty or null name gives null.
            if (string.IsNullOrEmpty(name)) return null;
            if (!_found.TryGetValue(name, out var s) || s == null) _found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        // Nothing reads shader globals here, so setting one has no effect.
        public static void SetGlobalFloat(int nameID, float value) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum GraphicsDeviceType { Null = 4 }
}

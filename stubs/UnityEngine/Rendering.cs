// Stand-in for UnityEngine (rendering, part E2): only the members the game calls. Not Unity's code.
// Nothing is drawn: meshes, materials, textures, renderers, the camera and the light keep their data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    /// <summary>Axis-aligned box, as Mesh.bounds reports it.</summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    /// <summary>Mesh data kept as set: vertices, normals, colors, uv, triangles, bounds, indexFormat.</summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Color[] _colors = new Color[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }
        public Color[] colors => (Color[])_colors.Clone();
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = Copy(value); }
        public int[] triangles => (int[])_triangles.Clone();

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => _colors = inColors.ConvertAll(c => (Color)c).ToArray();

        /// <summary>Only channel 0 (uv) is kept.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Channels other than 0 are dropped without notice, whereas Unity keeps the UVs of
            // channels 0 to 7.
            if (channel == 0) _uv = uvs.ToArray();
        }

        /// <summary>One submesh: the triangles replace the previous ones.</summary>
        public void SetTriangles(List<int> triangles, int submesh) => _triangles = triangles.ToArray();

        /// <summary>Empties the vertex data and triangles; indexFormat stays.</summary>
        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
            bounds = default;
        }

        /// <summary>
        /// The body is empty, so nothing changes. In Unity this is only a hint that the mesh will
        /// be updated often, so the kept data would be the same there.
        /// </summary>
        public void MarkDynamic() { }

        /// <summary>Bounds from the vertices (zero box when there are none).</summary>
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Renderer settings, kept as set.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>Keeps its positions and widths.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    /// <summary>
    /// A shader name and its property names. Find knows the built-in names the game asks for and
    /// every <c>Shader "Name"</c> declared in a .shader file under the program's folder.
    /// </summary>
    public class Shader : Object
    {
        internal readonly HashSet<string> Properties = new HashSet<string>();

        static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            { "Sprites/Default", new[] { "_MainTex", "_Color" } },
            { "Universal Render Pipeline/2D/Sprite-Unlit-Default", new[] { "_MainTex", "_Color" } },
            { "Unlit/Color", new[] { "_Color" } },
            { "UI/Default", new[] { "_MainTex", "_Color" } },
            { "Unlit/Transparent", new[] { "_MainTex" } },
        };

        static Dictionary<string, string[]> _declared;
        static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

        static readonly Regex NameRx = new Regex("^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
        static readonly Regex PropRx = new Regex("^\\s*(?:\\[[^\\]]*\\]\\s*)*([A-Za-z_][A-Za-z0-9_]*)\\s*\\(\\s*\"", RegexOptions.Multiline);

        /// <summary>The shader of that name, or null when it is unknown.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // A cached shader destroyed by a scene reset is made again.
            if (_found.TryGetValue(name, out Shader cached) && cached != null) return cached;
            // Only the five names in BuiltIn and those declared in .shader files resolve here; any
            // other name gives null. Unity's Shader.Find resolves any shader included in the
            // build.
            if (!BuiltIn.TryGetValue(name, out string[] props) && !Declared().TryGetValue(name, out props))
                return null;
            var shader = new Shader { name = name };
            shader.Properties.UnionWith(props);
            _found[name] = shader;
            return shader;
        }

        /// <summary>Reads every *.shader file under AppContext.BaseDirectory once.</summary>
        static Dictionary<string, string[]> Declared()
        {
            if (_declared != null) return _declared;
            var map = new Dictionary<string, string[]>();
            foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                Match m = NameRx.Match(text);
                if (!m.Success) continue;
                map[m.Groups[1].Value] = ParseProperties(text);
            }
            return _declared = map;
        }

        /// <summary>Property names from the Properties { ... } block.</summary>
        static string[] ParseProperties(string text)
        {
            Match block = Regex.Match(text, "\\bProperties\\s*\\{");
            if (!block.Success) return new string[0];
            int start = block.Index + block.Length, depth = 1, i = start;
            for (; i < text.Length && depth > 0; i++)
            {
                if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
            string body = text.Substring(start, Math.Max(0, i - 1 - start));
            var names = new List<string>();
            foreach (Match p in PropRx.Matches(body)) names.Add(p.Groups[1].Value);
            return names.ToArray();
        }
    }

    /// <summary>A shader with kept property values and keywords.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy of the shader, name, values and keywords of another material.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }

        public Color color
        {
            // An unset _Color reads as default (all channels zero) in this stub, while Unity
            // returns the value the material holds, which starts from the shader's default.
            get => _colors.TryGetValue("_Color", out Color c) ? c : default;
            set => _colors["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => _textures.TryGetValue("_MainTex", out Texture t) ? t : null;
            set => _textures["_MainTex"] = value;
        }

        /// <summary>True when the shader's Properties block names it.</summary>
        public bool HasProperty(string name) => shader != null && shader.Properties.Contains(name);

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Keeps its pixels (RGBA32), rows from the bottom as Unity stores them.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // textureFormat and mipChain are ignored and pixels are always held as zeroed Color32,
            // while Unity allocates the format and mip chain it is given.
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != _pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: the array size does not match the texture.");
            Array.Copy(colors, _pixels, colors.Length);
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixel(int x, int y, Color color) => _pixels[Index(x, y)] = color;

        /// <summary>
        /// The body is empty: nothing is uploaded and makeNoLongerReadable is ignored, so
        /// GetPixels32 still works afterwards, unlike Unity, where reading a texture made
        /// unreadable throws.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        int Index(int x, int y) => Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored and the sprite keeps no texture, rect, pivot or scale, unlike
        /// Unity's Sprite.Create, which builds the sprite from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    /// <summary>Camera settings kept as set; aspect follows Screen.</summary>
    public class Camera : Behaviour
    {
        Matrix4x4? _projection;

        public bool orthographic { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>The matrix set last, else a perspective one from fieldOfView and aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projection.HasValue) return _projection.Value;
                // orthographic is not consulted, so an orthographic camera still gets this
                // perspective frustum, whereas Unity builds an orthographic matrix from
                // orthographicSize.
                float top = nearClipPlane * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                float right = top * aspect;
                return Matrix4x4.Frustum(-right, right, -top, top, nearClipPlane, farClipPlane);
            }
            set => _projection = value;
        }

        public void ResetProjectionMatrix() => _projection = null;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
    }

    public class AudioListener : Behaviour { }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        /// <summary>The project renders in linear space.</summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
    }
}

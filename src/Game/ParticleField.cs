/*
 * Keeps a fixed-size pool of short-lived 2D particles and draws them all as one dynamic mesh of
 * axis-aligned quads. Emit methods add particles through Spawn. UpdateParticles moves the live
 * ones and compacts them; it runs from Update when AutoUpdate is on, otherwise when the owner
 * calls it. LateUpdate then rebuilds the mesh from the survivors, so each frame draws positions
 * after that frame's step. Particle coordinates stay in the game's pixel space and are mapped to
 * world space only while vertices are built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Volleyball.Game
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class ParticleField : MonoBehaviour
    {
        public const int DefaultCapacity = 1024;

        [Tooltip("Максимум одновременно живых частиц.")]
        [SerializeField] private int capacity = DefaultCapacity;

        [Tooltip("Обновлять частицы самостоятельно в Update(). В Python juice-апдейт идёт каждый кадр независимо от паузы и хит-стопа.")]
        [SerializeField] private bool autoUpdate = true;

        [Tooltip("Необязательный материал. Если пуст — создаётся в рантайме (Sprites/Default + процедурная текстура круга).")]
        [SerializeField] private Material overrideMaterial;

        public bool AutoUpdate { get => autoUpdate; set => autoUpdate = value; }

        public int Count => _count;

        /// <summary>
        /// Before the pool exists this reports the serialized setting. Afterwards it reports the
        /// real array length, which differs when a non-positive setting was replaced.
        /// </summary>
        public int Capacity => _pool != null ? _pool.Length : capacity;

        /// <summary>
        /// Live particles fill indices 0 to _count-1 with no gaps; entries past _count are stale.
        /// </summary>
        private Particle[] _pool;
        private int _count;

        private MeshFilter _filter;
        private MeshRenderer _renderer;
        private Mesh _mesh;
        private Material _runtimeMaterial;
        private Texture2D _runtimeTexture;

        /// <summary>
        /// These vertex buffers are kept across frames and cleared, not reallocated, on each
        /// rebuild.
        /// </summary>
        private readonly List<Vector3> _verts = new List<Vector3>();
        private readonly List<Color32> _vcolors = new List<Color32>();
        private readonly List<Vector2> _uvs = new List<Vector2>();
        private readonly List<int> _tris = new List<int>();

        /// <summary>
        /// Every particle is drawn at depth -3, so the scale for that depth is computed once and
        /// applied to all quad sizes.
        /// </summary>
        private static readonly float ParticleDepthScale = PixelSpace.DepthScale(-3f);
        private void Awake()
        {
            EnsurePool();

            // Vertices are computed directly from PixelSpace, so the object's own position,
            // rotation and scale are reset.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            _filter = GetComponent<MeshFilter>();
            _renderer = GetComponent<MeshRenderer>();

            _mesh = new Mesh { name = "ParticleField" };
            // MarkDynamic tells Unity the mesh is rewritten every frame.
            _mesh.MarkDynamic();
            _filter.sharedMesh = _mesh;

            if (overrideMaterial != null)
            {
                _renderer.sharedMaterial = overrideMaterial;
            }
            else
            {
                // Without an override, a 32x32 soft disc texture and a material on the first
                // shader found are created. If no shader is found, the error is logged and the
                // renderer keeps whatever material it had.
                _runtimeTexture = BuildDiscTexture(32);

                var shader = FindParticleShader();
                if (shader == null)
                {
                    Debug.LogError("ParticleField: не найден шейдер для частиц (Sprites/Default / UI/Default / Unlit/Transparent).");
                }
                else
                {
                    // HideAndDontSave keeps these runtime objects out of the hierarchy and out of
                    // saves, so OnDestroy releases them explicitly.
                    _runtimeMaterial = new Material(shader)
                    {
                        name = "ParticleField (runtime)",
                        hideFlags = HideFlags.HideAndDontSave,
                        mainTexture = _runtimeTexture,
                    };
                    _renderer.sharedMaterial = _runtimeMaterial;
                }
            }

            // Particles neither cast nor receive shadows, and they ignore light and reflection
            // probes.
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
            _renderer.lightProbeUsage = LightProbeUsage.Off;
            _renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }

        private void OnDestroy()
        {
            // Only objects this component created are destroyed; an override material is left to
            // its owner.
            SafeDestroy(_mesh);
            SafeDestroy(_runtimeMaterial);
            SafeDestroy(_runtimeTexture);
        }

        private void Update()
        {
            if (autoUpdate) UpdateParticles(Time.deltaTime);
        }

        private void LateUpdate()
        {
            RebuildMesh();
        }

        private void EnsurePool()
        {
            // The pool is created lazily, so emit calls made before Awake still work. A capacity
            // below 1 is replaced by DefaultCapacity.
            if (_pool != null) return;
            if (capacity < 1) capacity = DefaultCapacity;
            _pool = new Particle[capacity];
            _count = 0;
        }

        public void EmitDust(float x, float y, float strength)
        {
            EnsurePool();

            // The count is strength/100, clamped to 3..16 and truncated; the spread is
            // strength/500, capped at 1.6. For example, strength 450 gives 4 particles with spread
            // 0.9, and strength 100 gives 3 with spread 0.2.
            int n = (int)Mathf.Min(16f, Mathf.Max(3f, strength / 100f));
            float spread = Mathf.Min(1.6f, strength / 500f);

            for (int i = 0; i < n; i++)
            {
                // An angle between -0.9π and -0.1π has a negative sine, so every dust particle
                // starts with negative Vy, lowered by a further 20 to 80.
                float ang = Random.Range(-0.9f * Mathf.PI, -0.1f * Mathf.PI);
                float sp = Random.Range(60f, 200f) * spread;

                Spawn(new Particle
                {
                    X = x + Random.Range(-(float)GameConfig.S(10f), (float)GameConfig.S(10f)),
                    Y = y,
                    Vx = Mathf.Cos(ang) * sp,
                    Vy = Mathf.Sin(ang) * sp - Random.Range(20f, 80f),
                    Life = Random.Range(0.35f, 0.65f),
                    MaxLife = 0.65f,
                    Size = Random.Range((float)GameConfig.S(2f), (float)GameConfig.S(5f)),
                    Color = Palette.SAND,
                });
            }
        }

        public void EmitRunDust(float x, float y, float vx)
        {
            EnsurePool();

            float slimeW = GameConfig.SLIME_W;
            float halfW = slimeW * 0.35f;
            // Dust starts on the side opposite the movement: x - halfW when vx is zero or
            // positive, x + halfW when it is negative.
            float footX = x - (vx < 0.0f ? -halfW : halfW);

            // The integer overload of Random.Range excludes its maximum, so this spawns 1 to 3
            // particles.
            int n = Random.Range(1, 4);
            for (int i = 0; i < n; i++)
            {
                // Horizontal velocity runs against the movement at 15–30% of vx, plus up to ±30 of
                // jitter. Vy is always negative.
                Spawn(new Particle
                {
                    X = footX + Random.Range(-(float)GameConfig.S(4f), (float)GameConfig.S(4f)),
                    Y = y - Random.Range(0f, (float)GameConfig.S(3f)),
                    Vx = -vx * Random.Range(0.15f, 0.3f) + Random.Range(-30f, 30f),
                    Vy = -Random.Range(40f, 90f),
                    Life = Random.Range(0.25f, 0.45f),
                    MaxLife = 0.45f,
                    Size = Random.Range((float)GameConfig.S(1.5f), (float)GameConfig.S(3.5f)),
                    Color = Palette.SAND,
                });
            }
        }

        public void EmitHitSparks(float x, float y, float nx, float ny, Color color, float impact)
        {
            EnsurePool();

            // The count is impact/90, clamped to 6..18; the speed is 140 + 0.35·impact, capped at
            // 520. For example, impact 900 gives 10 sparks at base speed 455, and impact 300 gives
            // 6 at 245.
            int n = (int)Mathf.Min(18f, Mathf.Max(6f, impact / 90f));
            float spd = Mathf.Min(520f, 140f + impact * 0.35f);
            // Sparks fan out around the direction of (nx, ny), each within about ±1.05 radians of
            // it and at 55–115% of the base speed.
            float baseAng = Mathf.Atan2(ny, nx);

            for (int i = 0; i < n; i++)
            {
                float ang = baseAng + Random.Range(-1.0471976f, 1.0471976f);
                float sp = spd * Random.Range(0.55f, 1.15f);
                // About one spark in four uses the ball's light colour instead of the given one.
                Color c = Random.value < 0.25f ? Palette.BALL_LIGHT : color;

                Spawn(new Particle
                {
                    X = x,
                    Y = y,
                    Vx = Mathf.Cos(ang) * sp,
                    Vy = Mathf.Sin(ang) * sp,
                    Life = Random.Range(0.25f, 0.5f),
                    MaxLife = 0.5f,
                    Size = Random.Range((float)GameConfig.S(1.5f), (float)GameConfig.S(3.5f)),
                    Color = c,
                });
            }
        }

        public void Spawn(Particle p)
        {
            EnsurePool();
            // A full pool drops the new particle silently; existing particles are never replaced.
            if (_count >= _pool.Length) return;
            _pool[_count++] = p;
        }

        /// <summary>
        /// Resetting the count discards all live particles; the array keeps its contents, but they
        /// are no longer read.
        /// </summary>
        public void Clear() => _count = 0;

        public void UpdateParticles(float dt)
        {
            EnsurePool();

            // Each live particle gets 40% of BallSim.Gravity and moves one step. Survivors are
            // copied toward the front in their original order, with no allocation. A particle
            // whose Life reaches zero or below is dropped.
            int write = 0;
            for (int i = 0; i < _count; i++)
            {
                // The ref edits the pool entry in place; the copy to the write slot happens only
                // after the move.
                ref Particle p = ref _pool[i];
                p.Vy += BallSim.Gravity * dt * 0.4f;
                p.X += p.Vx * dt;
                p.Y += p.Vy * dt;
                p.Life -= dt;

                if (p.Life > 0f)
                {
                    if (write != i) _pool[write] = p;
                    write++;
                }
            }
            _count = write;
        }

        private void RebuildMesh()
        {
            // Nothing is drawn before Awake has created the mesh.
            if (_mesh == null) return;

            _verts.Clear();
            _vcolors.Clear();
            _uvs.Clear();
            _tris.Clear();

            for (int i = 0; i < _count; i++)
            {
                Particle p = _pool[i];

                // The remaining-life ratio sets the fade and the shrink: alpha is 240·ratio, and
                // size falls from 100% to 55%. For example, Size 4 at ratio 0.5 gives alpha 120
                // and a size of 4·0.775 = 3.1, truncated to 3.
                float ratio = p.MaxLife > 0f ? Mathf.Clamp01(p.Life / p.MaxLife) : 0f;
                int alpha = Mathf.Max(0, Mathf.Min(255, (int)(240f * ratio)));

                int sizePx = (int)(p.Size * (0.55f + 0.45f * ratio));
                // Quads that would truncate below one pixel are skipped entirely.
                if (sizePx < 1) continue;

                Vector3 centre = PixelSpace.ToDepth(p.X, p.Y, -3.0f);
                float half = PixelSpace.Len(sizePx) * ParticleDepthScale;
                float left = centre.x - half;
                float right = centre.x + half;
                float bottom = centre.y - half;
                float top = centre.y + half;
                float z = centre.z;

                // GameMaterials.Vertex converts the palette colour, and its alpha is then replaced
                // by the fade value.
                var baked = GameMaterials.Vertex(p.Color);
                baked.a = alpha / 255f;
                Color32 c = baked;

                int b = _verts.Count;

                _verts.Add(new Vector3(left,  bottom, z));
                _verts.Add(new Vector3(left,  top,    z));
                _verts.Add(new Vector3(right, top,    z));
                _verts.Add(new Vector3(right, bottom, z));

                _uvs.Add(new Vector2(0f, 0f));
                _uvs.Add(new Vector2(0f, 1f));
                _uvs.Add(new Vector2(1f, 1f));
                _uvs.Add(new Vector2(1f, 0f));

                _vcolors.Add(c); _vcolors.Add(c); _vcolors.Add(c); _vcolors.Add(c);

                // Each quad is two triangles sharing vertices b and b+2. The UVs stretch the disc
                // texture over the whole quad.
                _tris.Add(b);     _tris.Add(b + 1); _tris.Add(b + 2);
                _tris.Add(b);     _tris.Add(b + 2); _tris.Add(b + 3);
            }

            // The mesh is cleared even when no particle is visible, so an empty field draws
            // nothing rather than last frame's quads.
            _mesh.Clear();
            if (_verts.Count == 0) return;

            _mesh.SetVertices(_verts);
            _mesh.SetUVs(0, _uvs);
            _mesh.SetColors(_vcolors);
            _mesh.SetTriangles(_tris, 0);
            // Bounds are recomputed because the vertices move every frame; stale bounds could let
            // the mesh be culled.
            _mesh.RecalculateBounds();
        }

        private static Shader FindParticleShader()
        {
            // Shaders are tried in order and the first one Shader.Find returns is used; the result
            // is null when none is found.
            string[] names = { "Sprites/Default", "UI/Default", "Unlit/Transparent" };
            foreach (var n in names)
            {
                var s = Shader.Find(n);
                if (s != null) return s;
            }
            return null;
        }

        private static Texture2D BuildDiscTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "ParticleDisc (runtime)",
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };

            var pixels = new Color32[size * size];
            // Coverage is 1 inside radius - 0.5 and falls linearly to 0 over the next pixel, which
            // gives a one-pixel soft edge. With size 32 the centre is 15.5 and the radius 16, so a
            // texel 15 away gets alpha 127 and the corners get 0.
            float centre = (size - 1) * 0.5f;
            float radius = size * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x - centre;
                    float dy = y - centre;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    float coverage = Mathf.Clamp01(radius - 0.5f - d);
                    pixels[y * size + x] = new Color32(255, 255, 255,
                        (byte)(coverage * 255f));
                }
            }

            tex.SetPixels32(pixels);
            // makeNoLongerReadable false keeps the pixel data readable on the CPU.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }

        private static void SafeDestroy(Object obj)
        {
            if (obj == null) return;
            // Play mode uses Destroy, while edit mode needs DestroyImmediate.
            if (Application.isPlaying) Destroy(obj);
            else DestroyImmediate(obj);
        }
    }
}

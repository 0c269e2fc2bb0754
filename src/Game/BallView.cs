/*
 * Shows the simulated ball and updates it from a BallSim on each Sync. BallView builds a
 * three-level hierarchy. The root sits at the ball position and, during fast deformed flight,
 * turns along the velocity; a Deform child scales along that direction; a Spin child holds the
 * shared ball mesh and carries the spin angle. GlowSprites draws a speed-dependent halo and a
 * trail of sprites, one per trail point, and every sprite uses one radial texture generated in
 * code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Volleyball.Game
{
    /// <summary>
    /// Мяч сцены. Корень поворачивается по вектору скорости, Deform сплющивает мяч при быстром полёте,
    /// Spin вращает меш.
    /// </summary>
    public class BallView : MonoBehaviour
    {
        private Transform _deform, _spin;
        private GlowSprites _glow;

        public static BallView Create(string name, Transform parent)
        {
            var go = new GameObject(name);
            // The parent is set before Build runs, because Build attaches the glow to that parent.
            if (parent != null) go.transform.SetParent(parent, false);
            var view = go.AddComponent<BallView>();
            view.Build();
            return view;
        }

        private void Build()
        {
            var deformGo = new GameObject("Deform");
            deformGo.transform.SetParent(transform, false);
            _deform = deformGo.transform;
            Mesh mesh = BallMeshBuilder.Get();
            _spin = GameMaterials.NewMeshObject("Spin", _deform, mesh, 0, MeshStyle.Solid).transform;
            // The glow hangs under the root's parent, so the root's velocity rotation never turns
            // the halo or the trail. Without a parent it falls back to the root.
            _glow = GlowSprites.Create(transform.parent != null ? transform.parent : transform);
        }

        public void Sync(BallSim ball)
        {
            transform.position = PixelSpace.ToWorld(ball.X, ball.Y, 0f);
            // The sim's spin is in radians and is negated here for the Z rotation.
            float spinDeg = -ball.Spin * Mathf.Rad2Deg;
            float speed2 = ball.Vx * ball.Vx + ball.Vy * ball.Vy;

            // Deformation shows only when Deform exceeds 0.02 and speed exceeds 50.
            if (ball.Deform > 0.02f && speed2 > 2500f)
            {
                float dirDeg = Mathf.Atan2(-ball.Vy, ball.Vx) * Mathf.Rad2Deg;
                // For example, Deform 0.4 gives a stretch of 1.4 and a squash of 0.74. Deform 0.8
                // would give 0.48, which is clamped to 0.5.
                float stretch = 1f + ball.Deform;
                float squash = Mathf.Max(0.5f, 1f - ball.Deform * 0.65f);
                transform.localRotation = Quaternion.Euler(0f, 0f, dirDeg);
                _deform.localScale = new Vector3(stretch, squash, squash);
                // Subtracting dirDeg cancels the root's rotation, so the mesh's final angle stays
                // spinDeg.
                _spin.localRotation = Quaternion.Euler(0f, 0f, spinDeg - dirDeg);
            }
            else
            {
                // Every transform is reset so that no stretch or turn is left over from an earlier
                // fast frame.
                transform.localRotation = Quaternion.identity;
                _deform.localScale = Vector3.one;
                _spin.localRotation = Quaternion.Euler(0f, 0f, spinDeg);
            }
            _glow.Sync(ball, GameConfig.BallGlowEnabled);
        }
    }

    // Свечение мяча: ореол при большой скорости и след из спрайтов по точкам траектории.
    public class GlowSprites : MonoBehaviour
    {
        private const int TEX_SIZE = 128;
        private static Sprite _glowSprite;
        private SpriteRenderer _halo;
        private readonly List<SpriteRenderer> _trail = new List<SpriteRenderer>();

        private static readonly Color GlowColor = new Color(1f, 0.9529412f, 0.78431374f, 1f);
        /// <summary>
        /// Matches the 0.45 depth passed to ToDepth when halo and trail sprites are placed.
        /// </summary>
        private static readonly float TrailScale = PixelSpace.DepthScale(0.45f);

        public static GlowSprites Create(Transform parent)
        {
            var go = new GameObject("BallGlow");
            go.transform.SetParent(parent, false);
            var glow = go.AddComponent<GlowSprites>();
            glow._halo = glow.NewSprite("Halo");
            // Drawn above the trail sprites, which keep the default sortingOrder of 0.
            glow._halo.sortingOrder = 1;
            return glow;
        }

        private SpriteRenderer NewSprite(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = GlowSprite();
            sr.enabled = false;
            sr.shadowCastingMode = ShadowCastingMode.Off;
            sr.receiveShadows = false;
            return sr;
        }

        private static Sprite GlowSprite()
        {
            // Built once and shared by every GlowSprites instance.
            if (_glowSprite != null) return _glowSprite;

            var tex = new Texture2D(TEX_SIZE, TEX_SIZE, TextureFormat.RGBA32, false)
            {
                name = "BallGlow",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            var pixels = new Color32[TEX_SIZE * TEX_SIZE];
            // Midpoint of pixel indices 0..127, so t reaches 1 at the texture's inscribed circle.
            const float center = 63.5f;
            for (int y = 0; y < TEX_SIZE; y++)
            for (int x = 0; x < TEX_SIZE; x++)
            {
                float t = Mathf.Sqrt((x - center) * (x - center) + (y - center) * (y - center)) / center;
                float a = Mathf.Clamp01(1f - t);
                // Alpha falls off quadratically to zero at the edge; for example, t = 0.5 gives
                // 190 · 0.25 ≈ 48.
                byte alpha = (byte)Mathf.RoundToInt(190f * a * a);
                pixels[y * TEX_SIZE + x] = new Color32((byte)(GlowColor.r * 255f), (byte)(GlowColor.g * 255f),
                                                       (byte)(GlowColor.b * 255f), alpha);
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            // Pixels-per-unit equals the texture size, so the sprite is one world unit wide and
            // localScale equals the desired diameter.
            _glowSprite = Sprite.Create(tex, new Rect(0f, 0f, TEX_SIZE, TEX_SIZE), new Vector2(0.5f, 0.5f), TEX_SIZE);
            return _glowSprite;
        }

        public void Sync(BallSim ball, bool enabled)
        {
            // With the glow disabled, every sprite is hidden and the positions are not updated.
            if (!enabled)
            {
                _halo.enabled = false;
                for (int i = 0; i < _trail.Count; i++)
                    _trail[i].enabled = false;
                return;
            }

            int count = ball.Trail.Count;
            // The pool only grows; sprites beyond the current trail length are disabled, not
            // destroyed.
            while (_trail.Count < count)
                _trail.Add(NewSprite("Trail" + _trail.Count));
            for (int i = 0; i < _trail.Count; i++)
            {
                if (i >= count)
                {
                    _trail[i].enabled = false;
                }
                else
                {
                    // With 5 trail points, i = 0 gives k = 0.2 and a radius of 0.72·BALL_R, while
                    // i = 4 gives k = 1 and a radius of 1.4·BALL_R.
                    float k = (i + 1f) / count;
                    float r = Mathf.Max(2f, GameConfig.BALL_R * (0.55f + 0.85f * k));
                    var sr = _trail[i];
                    sr.enabled = true;
                    sr.transform.position = PixelSpace.ToDepth(ball.Trail[i].x, ball.Trail[i].y, 0.45f);
                    sr.transform.localScale = Vector3.one * (PixelSpace.Len(r * 2f) * TrailScale);
                }
            }

            float speed2 = ball.Vx * ball.Vx + ball.Vy * ball.Vy;
            // The halo needs a speed above 200. Its size factor t reaches 1 at a speed of 900; a
            // speed of 550 gives t = 0.5 and a radius of 1.8·BALL_R.
            if (speed2 > 40000f)
            {
                float speed = Mathf.Sqrt(speed2);
                float t = Mathf.Min(1f, (speed - 200f) / 700f);
                float r = GameConfig.BALL_R * (1.4f + 0.8f * t);
                _halo.enabled = true;
                _halo.transform.position = PixelSpace.ToDepth(ball.X, ball.Y, 0.45f);
                _halo.transform.localScale = Vector3.one * (PixelSpace.Len(r * 2f) * TrailScale);
            }
            else
            {
                _halo.enabled = false;
            }
        }
    }
}

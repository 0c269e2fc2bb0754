/*
 * Draws HUD textures on the CPU, pixel by pixel, and keeps each result in a static dictionary
 * keyed by shape kind and parameters. Each public builder clamps its inputs, builds the key, and
 * returns the cached texture if it is still alive; otherwise it allocates through Make, fills a
 * Color32 array, uploads with Apply, and stores the result. Coverage comes from a signed distance
 * d as Clamp01(0.5 - d), a one-pixel ramp across each edge. Star and Gear go through
 * RasterizePolygon, which combines distance-to-edges with an even-odd inside test. Monitor layers
 * several rounded-box distances with Over.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Builds crisp, anti‑aliased UI textures procedurally and caches them by key.
    /// All shapes are computed per‑pixel with a smoothed‑step anti‑alias ramp (<c>Mathf.Clamp01(0.5 - dist)</c>)
    /// so edges stay smooth without sampling sub‑pixel taps per pixel.
    /// </summary>
    public static class HudTextures
    {
        /// <summary>
        /// Entries are never removed. The `cached != null` checks use Unity's overloaded null, so a
        /// destroyed texture is rebuilt under the same key. The capacity of 64 only sizes the
        /// initial table.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>(64);

        // ------------------------------------------------------------------ primitives

        private static Texture2D Make(int w, int h, string key)
        {
            // The texture has no mipmaps. HideAndDontSave keeps it out of the hierarchy and out of
            // saved scenes. Clamp wrap stops bilinear filtering from blending in pixels from the
            // opposite edge.
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.name = key;
            t.hideFlags = HideFlags.HideAndDontSave;
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            return t;
        }

        /// <summary>Solid 1x1 fill texture of the given color.</summary>
        public static Texture2D Solid(Color c)
        {
            // The key uses 8-bit hex, so colors that differ below that precision share one
            // texture.
            var key = "solid:" + ColorUtility.ToHtmlStringRGBA(c);
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var t = Make(1, 1, key);
            t.SetPixel(0, 0, c);
            t.Apply(false, false);
            _cache[key] = t;
            return t;
        }

        /// <summary>
        /// Rounded rectangle with integer (anti‑aliased) radius and a <c>borderWidth</c> inner ring tinted with
        /// <c>border</c> (falls back to the fill color).
        /// </summary>
        public static Texture2D Rounded(int w, int h, int radius, Color fill, Color border, int borderWidth)
        {
            w = Mathf.Max(1, w); h = Mathf.Max(1, h);
            // The radius cannot exceed half the shorter side. For example, 40x20 with radius 15
            // becomes radius 10, which gives fully round ends.
            radius = Mathf.Clamp(radius, 0, Mathf.Min(w, h) / 2);
            var key = $"rr:{w}x{h}:{radius}:{ColorUtility.ToHtmlStringRGBA(fill)}:" +
                      $"{ColorUtility.ToHtmlStringRGBA(border)}:{borderWidth}";
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var t = Make(w, h, key);
            var px = new Color32[w * h];
            // hx and hy are the half extents of the straight part of the box, before the corner
            // radius is added back.
            float cx = w * 0.5f, cy = h * 0.5f, hx = cx - radius, hy = cy - radius;
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x)
                {
                    float dx = Mathf.Abs(x + 0.5f - cx) - hx;
                    float dy = Mathf.Abs(y + 0.5f - cy) - hy;
                    float qx = Mathf.Max(dx, 0), qy = Mathf.Max(dy, 0);
                    // This is the rounded-box signed distance. For example, with w=h=20 and r=5,
                    // pixel (0,10) has dx=4.5 and dy=-4.5, so d=-0.5 and it is fully covered.
                    // Corner pixel (0,0) gets d≈1.36 and stays transparent.
                    float d = Mathf.Sqrt(qx * qx + qy * qy) + Mathf.Min(Mathf.Max(dx, dy), 0) - radius;
                    float a = Mathf.Clamp01(0.5f - d);
                    if (a <= 0) { px[y * w + x] = new Color32(0, 0, 0, 0); continue; }
                    Color cInner;
                    if (borderWidth > 0)
                    {
                        // This works out to Clamp01(0.5 + d + borderWidth). With borderWidth 2,
                        // d=-1 gives 1 (border), d=-2 gives 0.5, and d=-3 gives 0 (fill).
                        float inner = Mathf.Clamp01(0.5f - (-d - borderWidth)); // 1 → border ring, 0 → interior fill
                        cInner = Color.Lerp(fill, border, inner);
                    }
                    else cInner = fill;
                    // The edge ramp scales alpha after the border blend, so the outermost pixels
                    // fade whatever color they were given.
                    cInner.a *= a;
                    px[y * w + x] = cInner;
                }
            }
            t.SetPixels32(px);
            t.Apply(false, false);
            _cache[key] = t;
            return t;
        }

        /// <summary>Anti‑aliased filled disc (radius = size/2).</summary>
        public static Texture2D Disc(int size, Color color)
        {
            size = Mathf.Max(1, size);
            var key = $"disc:{size}:{ColorUtility.ToHtmlStringRGBA(color)}";
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var t = Make(size, size, key);
            var px = new Color32[size * size];
            float cx = size * 0.5f, cy = size * 0.5f, r = size * 0.5f;
            for (int y = 0; y < size; ++y)
            {
                for (int x = 0; x < size; ++x)
                {
                    float dx = x + 0.5f - cx, dy = y + 0.5f - cy;
                    // The formula is r minus distance plus 0.5. For size 10, a pixel centre
                    // exactly 5 from the middle gets alpha 0.5.
                    float a = Mathf.Clamp01((r - Mathf.Sqrt(dx * dx + dy * dy)) + 0.5f);
                    Color c = color;
                    c.a *= a;
                    px[y * size + x] = a <= 0 ? new Color32(0, 0, 0, 0) : (Color32)c;
                }
            }
            t.SetPixels32(px);
            t.Apply(false, false);
            _cache[key] = t;
            return t;
        }

        /// <summary>
        /// 5‑pointed star with an indigo outline and optional gold fill. Generated per‑pixel from the vertices
        /// of the polygon (GL/GPU rasterization differences never leak in).
        /// </summary>
        public static Texture2D Star(int sizePx, bool filled)
        {
            sizePx = Mathf.Max(4, sizePx);
            var key = $"star:{sizePx}:{filled}";
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            // The stroke is about one twelfth of the size and at least 2. For example, sizePx 48
            // gives stroke 4, rOuter 20, and rInner 8.4, which leaves a stroke-wide margin outside
            // the tips.
            int stroke = Mathf.Max(2, sizePx / 12);
            float cx = sizePx * 0.5f, cy = sizePx * 0.5f;
            float rOuter = sizePx * 0.5f - stroke;
            float rInner = rOuter * 0.42f;
            var pts = StarPoints(cx, cy, rOuter, rInner, 5);
            // An unfilled star passes a transparent fill, so only the outline band shows (see the
            // fill.a check in RasterizePolygon).
            var t = RasterizePolygon(sizePx, sizePx, pts, filled ? Palette.GOLD : new Color(0,0,0,0), Palette.INDIGO, stroke, key);
            // RasterizePolygon does not touch the cache, so each caller stores its own result.
            _cache[key] = t;
            return t;
        }

        /// <summary>Vertices of a star with <c>tips</c> points, alternating between the outer and inner radius.</summary>
        public static Vector2[] StarPoints(float cx, float cy, float rOuter, float rInner, int tips)
        {
            // The array holds 2*tips vertices, so each tip and each notch is one step of PI/tips
            // apart. For 5 tips that step is 36 degrees.
            var pts = new Vector2[tips * 2];
            for (int i = 0; i < tips * 2; i++)
            {
                float r = (i % 2 == 0) ? rOuter : rInner;
                // Angle -PI/2 gives the smallest y. The rasterizers write rows flipped, so that
                // vertex ends up at the top of the texture.
                float a = -Mathf.PI * 0.5f + i * Mathf.PI / tips; // first vertex points straight up
                pts[i] = new Vector2(cx + Mathf.Cos(a) * r, cy + Mathf.Sin(a) * r);
            }
            return pts;
        }

        /// <summary>Procedural gold gear with celadon center hub.</summary>
        public static Texture2D Gear(int outerR, int innerR, int hubR)
        {
            // A 2-pixel margin on each side keeps the anti-aliased tooth tips inside the texture.
            int size = outerR * 2 + 4;
            var key = $"gear:{outerR}:{innerR}:{hubR}";
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            float cx = size * 0.5f, cy = size * 0.5f;
            // Sixteen vertices alternate between outerR and innerR, 22.5 degrees apart. This gives
            // 8 pointed teeth.
            var outer = new Vector2[16];
            float stepA = Mathf.PI * 2 / 16;
            for (int i = 0; i < 16; ++i)
            {
                float r = (i % 2 == 0) ? outerR : innerR;
                float a = -Mathf.PI * 0.5f + i * stepA;
                outer[i] = new Vector2(cx + Mathf.Cos(a) * r, cy + Mathf.Sin(a) * r);
            }
            // A stroke of 0 skips the ring branch, so the body is plain gold fill.
            var t = RasterizePolygon(size, size, outer, Palette.GOLD, Palette.GOLD, 0, key);
            // Hub disc blended over the teeth.
            var pixels = t.GetPixels32();
            for (int y = 0; y < size; ++y)
            for (int x = 0; x < size; ++x)
            {
                float dx = x + 0.5f - cx, dy = y + 0.5f - cy;
                // This uses the same coverage ramp as Disc, with hubR as the radius.
                float a = Mathf.Clamp01(hubR - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                if (a <= 0) continue;
                Color32 under = pixels[y * size + x];
                // The Lerp also blends alpha toward CELADON's alpha, so the hub covers transparent
                // gaps too.
                pixels[y * size + x] = Color.Lerp(under, Palette.CELADON, a);
            }
            t.SetPixels32(pixels); t.Apply(false, false);
            _cache[key] = t;
            return t;
        }

        /// <summary>Procedural yellow monitor with teal screen & stand.</summary>
        public static Texture2D Monitor(int w, int h)
        {
            w = Mathf.Max(8, w); h = Mathf.Max(8, h);
            var key = $"mon:{w}x{h}";
            if (_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var t = Make(w, h, key);
            var px = new Color32[w * h];
            // The frame fills the top 70% of the height after the row flip at the end. The foot
            // uses the rest. For example, h=40 gives body 28, border 4, screenInset 4.4, footH 4,
            // footTop 28, footBot 36, and footR 4.
            float body = h * 0.7f;
            // border is passed as the corner radius of the outer frame. The teal screen's inset is
            // screenInset, and its corner radius is 0.6 of border.
            float border = Mathf.Max(1.5f, h * 0.1f);  // yellow bezel thickness
            float screenInset = Mathf.Max(1.5f, h * 0.11f);
            // Foot: small pad + stem.
            float padW = Mathf.Max(2, w * 0.2f);
            float stemW = Mathf.Max(4, w * 0.5f);
            float footH = Mathf.Max(1.5f, h * 0.1f);
            float footTop = body, footBot = h - footH;
            // footR is half the gap between the frame and the bottom block. It serves as the
            // half-height of the narrow connector and is at least 0.5.
            float footR = Mathf.Max(0.5f, (footBot - footTop) * 0.5f);
            for (int y = 0; y < h; ++y)
            {
                float py = y + 0.5f;
                for (int x = 0; x < w; ++x)
                {
                    float pxx = x + 0.5f;
                    // Body (yellow frame) SDF coverage.
                    float aOut = Cover(RoundBox(pxx, py, w * 0.5f, body * 0.5f,
                        w * 0.5f - 0.5f, body * 0.5f - 0.5f, border));
                    float aIn = Cover(RoundBox(pxx, py, w * 0.5f, body * 0.5f,
                        w * 0.5f - 0.5f - screenInset, body * 0.5f - 0.5f - screenInset, border * 0.6f));
                    // Foot pad + stem (yellow, drawn over the bottom of the frame).
                    float aPad = Cover(RoundBox(pxx, py, w * 0.5f, (footTop + footBot) * 0.5f,
                        padW * 0.5f, footR, 0.5f));
                    // This is a box footH tall, stemW wide, and centred near the bottom edge.
                    float aStem = Cover(RoundBox(pxx, py, w * 0.5f, h - footH * 0.5f - 0.5f,
                        stemW * 0.5f, footH * 0.5f, footH * 0.4f));
                    // Taking the maximum of the yellow coverages merges the frame and foot pieces
                    // into one shape without double-counting overlap.
                    float aYellow = Mathf.Max(aOut, Mathf.Max(aPad, aStem));
                    float aTeal = aIn;
                    // Composite
                    Color composite = new Color(0, 0, 0, 0);
                    // Order matters here: gold goes down first and teal screen goes over it.
                    composite = Over(composite, Palette.GOLD, aYellow);
                    composite = Over(composite, Palette.CELADON, aTeal);
                    // Rows are written flipped, because Unity's row 0 is the bottom of the
                    // texture.
                    px[(h - 1 - y) * w + x] = composite.a <= 0 ? new Color32(0, 0, 0, 0) : composite;
                }
            }
            t.SetPixels32(px); t.Apply(false, false);
            _cache[key] = t;
            return t;
        }

        /// <summary>Signed distance to a rounded box: negative inside, positive outside.</summary>
        private static float RoundBox(float px, float py, float cx, float cy, float hx, float hy, float r)
        {
            // Half extents are floored at 0.5, and the radius is clamped to the smaller one. This
            // keeps the straight part (h - r) from going negative.
            hx = Mathf.Max(0.5f, hx); hy = Mathf.Max(0.5f, hy);
            r = Mathf.Clamp(r, 0, Mathf.Min(hx, hy));
            float dx = Mathf.Abs(px - cx) - (hx - r);
            float dy = Mathf.Abs(py - cy) - (hy - r);
            float qx = Mathf.Max(dx, 0), qy = Mathf.Max(dy, 0);
            return Mathf.Sqrt(qx * qx + qy * qy) + Mathf.Min(Mathf.Max(dx, dy), 0) - r;
        }
        /// <summary>
        /// Cover applies the same one-pixel ramp used by the other builders: d of -0.5 or below is
        /// fully covered, and 0.5 or above is empty.
        /// </summary>
        private static float Cover(float d) => Mathf.Clamp01(0.5f - d);
        /// <summary>Porter‑Duff source‑over (non-premultiplied RGBA): composites <c>top@alpha</c> onto <c>under</c>.</summary>
        private static Color Over(Color under, Color top, float alpha)
        {
            if (alpha <= 0) return under;
            var t = top; t.a *= alpha;
            float outA = t.a + under.a * (1 - t.a);
            if (outA <= 0) return new Color(0, 0, 0, 0);
            // Colors are weighted by their alpha and then divided by the result alpha. For
            // example, if under is fully transparent, the result is just top with alpha scaled.
            // The alpha produced by Color multiplication is replaced on the next line.
            var outC = (t * t.a + under * under.a * (1 - t.a)) / outA;
            outC.a = outA;
            return outC;
        }

        // -- shared polygon rasterizer: exact SDF (+AA), optional stroke band -------------------------------------

        private static Texture2D RasterizePolygon(int w, int h, Vector2[] pts, Color fill, Color border, int stroke, string key)
        {
            var t = Make(w, h, key);
            var px = new Color32[w * h];
            bool ring = stroke > 0; // stroke band drawn along the edge
            for (int y = 0; y < h; ++y)
            {
                float py = y + 0.5f;
                for (int x = 0; x < w; ++x)
                {
                    float pxx = x + 0.5f;
                    var p = new Vector2(pxx, py);
                    float d = DistanceToPolygon(p, pts); // distance to edge
                    bool inside = PointInPolygon(p, pts);
                    // The distance to the nearest edge is unsigned, so the inside test supplies
                    // the sign.
                    float dist = inside ? -d : d; // negative inside, positive outside
                    float a = Mathf.Clamp01(0.5f - dist);
                    // Pixels outside the ramp are written as transparent black, so their RGB is
                    // never left undefined.
                    if (a <= 0) { px[(h - 1 - y) * w + x] = new Color32(0, 0, 0, 0); continue; }
                    Color c;
                    if (ring)
                    {
                        // At the edge (dist 0) this is 1, meaning full border color. It falls to 0
                        // once dist reaches -(stroke + 0.5).
                        float ringA = Mathf.Clamp01(0.5f + stroke + dist); // 1 within the stroke band, 0 deeper inside
                        c = Color.Lerp(fill, border, ringA);
                        // With a transparent fill, alpha comes only from the ring, so the interior
                        // stays empty.
                        if (fill.a <= 0) c.a = border.a * ringA;
                    }
                    else c = fill;
                    c.a *= a;
                    px[(h - 1 - y) * w + x] = c.a <= 0 ? new Color32(0, 0, 0, 0) : (Color32)c;
                }
            }
            t.SetPixels32(px); t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// This is an even-odd crossing test that casts a ray toward +x and flips inside once for
        /// each edge it crosses.
        /// </summary>
        private static bool PointInPolygon(Vector2 p, Vector2[] pts)
        {
            bool inside = false;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
            {
                // The strict > on both endpoints counts a vertex lying on the scanline once and
                // skips horizontal edges. This also means the division below never sees equal y
                // values.
                if (pts[i].y > p.y != pts[j].y > p.y) // edge spans scanline
                {
                    // ix is the fraction along the edge where it meets the scanline. The next line
                    // compares p.x with that crossing's x.
                    float ix = (p.y - pts[i].y) / (pts[j].y - pts[i].y);
                    if (p.x < pts[i].x + ix * (pts[j].x - pts[i].x)) inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// This returns the minimum distance over all edges. Starting j at the last vertex includes
        /// the closing edge. An empty array returns MaxValue, which gives zero coverage.
        /// </summary>
        private static float DistanceToPolygon(Vector2 p, Vector2[] pts)
        {
            float best = float.MaxValue;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
            {
                // point‑to‑segment distance
                var a = pts[j]; var b = pts[i];
                float d = DistanceToSegment(p, a, b);
                if (d < best) best = d;
            }
            return best;
        }
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float lenSq = ab.sqrMagnitude;
            // A zero-length edge falls back to the distance to its single point, which avoids
            // dividing by zero.
            if (lenSq < 1e-9f) return Vector2.Distance(p, a);
            // t projects p onto the segment and is clamped to [0,1], so points beyond either end
            // measure to the nearer endpoint.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lenSq);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}

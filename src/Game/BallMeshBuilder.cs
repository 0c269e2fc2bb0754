/*
 * Builds one static ball mesh in two parts: a sphere body made of latitude rings with a light cap
 * and a dark remainder, and nine SVG outlines that sit just above the body. Each outline is parsed
 * into contours, mapped to pixels around the ball centre, simplified, triangulated, subdivided and
 * projected onto a slightly larger sphere. Create owns the vertex, normal, color and index lists,
 * and AddBody and EmitPatchedTriangle append to them. For that reason each helper reads
 * verts.Count as its base index before it adds anything. Get builds the mesh once and caches it,
 * and ClearCache destroys it so that the next Get rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Volleyball.Game
{
    /// <summary>
    /// Меш мяча: сфера корпуса (светлая шапка + тёмная часть) и узоры из SVG-контуров,
    /// спроецированные на сферу чуть выше корпуса.
    /// </summary>
    public static class BallMeshBuilder
    {
        /// <summary>
        /// Side length of the SVG coordinate box; ToLocalPixels divides by it, so the range
        /// 0..VIEW_BOX spans the ball's pixel diameter.
        /// </summary>
        public const float VIEW_BOX = 22339.8f;
        public const int BEZIER_SEGMENTS = 16;
        public const int CIRCLE_SEGMENTS = 64;
        private const float PATTERN_LIFT = 0.008f; // мир. выпуклость узора над корпусом.
        /// <summary>
        /// Added once per pattern index on top of PATTERN_LIFT, so pattern 8 sits 0.0032 above
        /// pattern 0 and overlapping outlines stack in list order.
        /// </summary>
        private const float PATH_STEP = 0.0004f;
        /// <summary>
        /// Target world length of one subdivision step along a chord on the sphere;
        /// SubdivisionSteps divides by it.
        /// </summary>
        private const float PATTERN_CHORD = 0.09f;
        /// <summary>
        /// Rdp compares against the square of this value, 0.1225 square pixels.
        /// </summary>
        private const float SIMPLIFY_TOL_PX = 0.35f;
        private const float MERGE_EPS_PX = 0.01f;
        /// <summary>
        /// Caps the subdivision, so one source triangle gives at most 8² = 64 small triangles.
        /// </summary>
        private const int MAX_STEPS = 8;

        /// <summary>
        /// Shared by every caller of Get and kept alive until ClearCache.
        /// </summary>
        private static Mesh _cached;

        /// <summary>Радиус мяча в мировых единицах, из которого построен меш.</summary>
        public static float RadiusWorld => PixelSpace.Len(GameConfig.BALL_R);

        /// <summary>Статичный меш мяча (кешируется на всю жизнь процесса).</summary>
        public static Mesh Get()
        {
            // Unity's overloaded == also reports a destroyed Mesh as null, so a mesh destroyed
            // elsewhere is rebuilt here.
            if (_cached == null)
                _cached = Create(BEZIER_SEGMENTS, CIRCLE_SEGMENTS, true);
            return _cached;
        }

        public static void ClearCache()
        {
            if (_cached != null)
            {
                // Destroy is the play-mode call, and outside play mode Unity requires
                // DestroyImmediate.
                if (Application.isPlaying)
                    Object.Destroy(_cached);
                else
                    Object.DestroyImmediate(_cached);
            }
            // Reset even when nothing was held, so the next Get always builds a fresh mesh.
            _cached = null;
        }

        // --- сборка ------------------------------------------------------
        public static Mesh Create(int bezierSegments = 16,
                                  int circleSegments = 64,
                                  bool includeBaseCircles = true)
        {
            // Unlike Get, every call returns a new mesh that the caller owns. The first three
            // lists grow in step, with one entry per vertex, and tris holds indices into them.
            var verts = new List<Vector3>(4096);
            var norms = new List<Vector3>(4096);
            var colors = new List<Color>(4096);
            var tris = new List<int>(12288);
            // Same value that RadiusWorld reports.
            float r = PixelSpace.Len(GameConfig.BALL_R); // радиус мяча (мир)
            Color dark = GameMaterials.Vertex(Palette.BALL_DARK);
            Color light = GameMaterials.Vertex(Palette.BALL_LIGHT);

            if (includeBaseCircles)
            {
                // The dark rim is at least 2 pixels wide.
                float rim = Mathf.Max(2f, GameConfig.S(2f));
                // If BALL_R were 20 with a rim of 2, lightFrac would be 0.9 and thetaLight would
                // be asin(0.9) ≈ 1.12 rad. Seen along Z, the light cap's edge then lies at 0.9·r,
                // which leaves a dark band rim pixels wide at the silhouette.
                float lightFrac = Mathf.Clamp01((GameConfig.BALL_R - rim) / GameConfig.BALL_R);
                AddBody(verts, norms, colors, tris, r, circleSegments, dark, light, Mathf.Asin(lightFrac));
            }

            // One index list is reused for every contour instead of allocating one per contour.
            var indices = new List<int>(512);
            for (int pattern = 0; pattern < PATH_D.Length; pattern++)
            {
                // PATH_IS_LIGHT runs parallel to PATH_D and picks the vertex color for each
                // pattern index.
                Color color = PATH_IS_LIGHT[pattern] ? light : dark;
                // каждый следующий слой узора чуть выше предыдущего.
                float radius = r + PATTERN_LIFT + pattern * PATH_STEP;
                var shape = SvgPathParser.ParseShape(PATH_D[pattern], color, bezierSegments, 0f);
                for (int c = 0; c < shape.Contours.Count; c++)
                {
                    var poly = Simplify(ToLocalPixels(shape.Contours[c]), SIMPLIFY_TOL_PX);
                    // A contour with fewer than three points left after simplification, or one
                    // that Triangulate rejects, adds no geometry.
                    if (poly.Count < 3 || !Triangulator.Triangulate(poly, indices)) continue;
                    // One step count serves the whole contour. Triangles that share an edge are
                    // therefore cut at the same points along it, and the projected patches meet
                    // without gaps even though the vertices are duplicated.
                    int steps = SubdivisionSteps(poly, indices, radius);
                    // Each index triple becomes its own subdivided patch with its own vertices.
                    for (int k = 0; k + 2 < indices.Count; k += 3)
                        EmitPatchedTriangle(verts, norms, colors, tris, poly[indices[k]], poly[indices[k + 1]], poly[indices[k + 2]],
                                            steps, radius, shape.Fill);
                }
            }

            var mesh = new Mesh { name = "BallMesh" };
            // 16-bit indices reach at most 65535 vertices, so larger meshes switch to 32-bit
            // indices.
            if (verts.Count > 65000)
                mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetColors(colors);
            mesh.SetTriangles(tris, 0);
            // Every vertex gets the same UV, so a texture sampled through it gives one texel's
            // color over the whole ball and only the vertex colors vary.
            var uv = new Vector2[verts.Count];
            for (int i = 0; i < uv.Length; i++)
                uv[i] = new Vector2(0.5f, 0.5f);
            mesh.uv = uv;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// Корпус мяча: кольца по широте от полюса к -Z, светлая шапка до thetaLight, дальше тёмная часть.
        private static void AddBody(List<Vector3> verts, List<Vector3> norms, List<Color> colors,
                                    List<int> tris, float r,
                                    int segments, Color dark, Color light, float thetaLight)
        {
            // Fewer than 8 segments are raised to 8.
            segments = Mathf.Max(8, segments);
            var lats = new List<float>(24);
            var ringColors = new List<Color>(lats.Capacity);

            // 11 light latitudes from 0 to thetaLight, then 13 dark ones from thetaLight to π, for
            // 24 rings in all. Rings 10 and 11 both lie at thetaLight with different colors, which
            // gives a hard color edge.
            for (int li = 0; li <= 10; li++)
            {
                lats.Add(thetaLight * li / 10f);
                ringColors.Add(light);
            }
            for (int li = 0; li <= 12; li++)
            {
                lats.Add(thetaLight + (Mathf.PI - thetaLight) * li / 12f);
                ringColors.Add(dark);
            }

            // Base index of this body's vertices inside the shared lists.
            int start = verts.Count;
            var cosTable = new float[segments];
            var sinTable = new float[segments];
            for (int j = 0; j < segments; j++)
            {
                float angle = 2f * Mathf.PI * j / segments;
                cosTable[j] = Mathf.Cos(angle);
                sinTable[j] = Mathf.Sin(angle);
            }

            for (int m = 0; m < lats.Count; m++)
            {
                float sinLat = Mathf.Sin(lats[m]);
                float cosLat = Mathf.Cos(lats[m]);
                for (int s = 0; s < segments; s++)
                {
                    // Latitude 0 is the pole at (0, 0, −r) and latitude π the pole at +Z; each
                    // normal is the outward unit vector.
                    var unit = new Vector3(sinLat * cosTable[s], sinLat * sinTable[s], -cosLat);
                    verts.Add(unit * r);
                    norms.Add(unit);
                    colors.Add(ringColors[m]);
                }
            }

            // With 24 rings there are 23 bands; band 10 joins the two coincident rings and is
            // skipped by the check below.
            int last = lats.Count - 1;
            for (int u = 0; u < last; u++)
            {
                // совпадающие кольца (стык светлой и тёмной частей) не соединяются.
                if (Mathf.Abs(lats[u + 1] - lats[u]) < 1e-6f) continue;
                int ring0 = start + u * segments;
                int ring1 = start + (u + 1) * segments;
                // The first band starts at the −Z pole, where every ring vertex coincides, so
                // triangle v0, v1, v2 would be degenerate. The last band ends at the +Z pole, so
                // there v1, v3, v2 is dropped.
                bool firstBand = u == 0;
                bool lastBand = u + 1 == last;
                for (int z = 0; z < segments; z++)
                {
                    // Wraps the last segment back to segment 0 and closes the ring.
                    int next = (z + 1) % segments;
                    int v0 = ring0 + z;
                    int v1 = ring0 + next;
                    int v2 = ring1 + z;
                    int v3 = ring1 + next;
                    if (!firstBand)
                    {
                        tris.Add(v0); tris.Add(v1); tris.Add(v2);
                    }
                    if (!lastBand)
                    {
                        tris.Add(v1); tris.Add(v3); tris.Add(v2);
                    }
                }
            }
        }

        // Проекция точки (пиксели относительно центра мяча) на переднюю полусферу радиуса r.
        private static Vector3 ToSphere(Vector2 pixels, float r)
        {
            // Pixel offsets become world units. Points outside the radius clamp to z = 0 on the
            // silhouette plane rather than taking the square root of a negative. For example, the
            // centre (0, 0) maps to z = −r.
            float x = PixelSpace.Len(pixels.x);
            float y = PixelSpace.Len(pixels.y);
            float z = -Mathf.Sqrt(Mathf.Max(0f, r * r - x * x - y * y));
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Число шагов разбиения треугольников контура: по длине самой длинной хорды на сфере.
        /// </summary>
        private static int SubdivisionSteps(List<Vector2> poly, List<int> indices, float r)
        {
            // Measures every edge of every triangle after projection. A longest chord of 0.3 gives
            // ceil(0.3 / 0.09) = 4 steps, and anything above 0.72 hits MAX_STEPS.
            float maxLen = 0f;
            for (int k = 0; k + 2 < indices.Count; k += 3)
            {
                Vector3 a = ToSphere(poly[indices[k]], r);
                Vector3 b = ToSphere(poly[indices[k + 1]], r);
                Vector3 c = ToSphere(poly[indices[k + 2]], r);
                maxLen = Mathf.Max(maxLen, (b - a).magnitude);
                maxLen = Mathf.Max(maxLen, (c - b).magnitude);
                maxLen = Mathf.Max(maxLen, (a - c).magnitude);
            }
            return Mathf.Clamp(Mathf.CeilToInt(maxLen / PATTERN_CHORD), 1, MAX_STEPS);
        }

        /// Разбивает треугольник на steps² частей и проецирует его вершины на сферу.
        private static void EmitPatchedTriangle(List<Vector3> verts, List<Vector3> norms, List<Color> colors,
                                                List<int> tris, Vector2 a, Vector2 b, Vector2 c, int steps, float r,
                                                Color fill)
        {
            // Base index for this patch's vertices.
            int start = verts.Count;
            // начало каждой строки вершин.
            var rows = new int[steps + 1];
            // Row j holds steps − j + 1 vertices; for steps = 2, rows is {0, 3, 5} and count ends
            // at 6.
            int count = 0;
            for (int j = 0; j <= steps; j++)
            {
                rows[j] = count;
                count += steps - j + 1;
            }
            for (int i = 0; i <= steps; i++)
            for (int j = 0; j + i <= steps; j++)
            {
                // u moves along ab and v along ac. The j + i ≤ steps bound keeps every barycentric
                // point inside the triangle.
                float u = (float)j / steps, v = (float)i / steps;
                Vector3 p = ToSphere(a + (b - a) * u + (c - a) * v, r);
                verts.Add(p);
                // A vertex at the world origin cannot be normalised, so its normal falls back to
                // −Z, the front pole's direction.
                norms.Add(p.sqrMagnitude > 1e-12f ? p.normalized : Vector3.back);
                colors.Add(fill);
            }
            // For steps = 2, row 0 gives three triangles and row 1 gives one, for 4 = steps² in
            // total.
            for (int i = 0; i < steps; i++)
            {
                // каждая ячейка даёт один или два треугольника.
                for (int j = 0; j + i < steps; j++)
                {
                    int v0 = start + rows[i] + j;
                    int v1 = start + rows[i] + j + 1;
                    int v2 = start + rows[i + 1] + j;
                    tris.Add(v0); tris.Add(v1); tris.Add(v2);
                    // The second triangle of a cell exists only away from the hypotenuse, where
                    // row i + 1 still has a vertex at j + 1.
                    if (j + i + 1 < steps)
                    {
                        int v3 = start + rows[i + 1] + j + 1;
                        tris.Add(v1); tris.Add(v3); tris.Add(v2);
                    }
                }
            }
        }

        // Точки SVG (viewBox) в пиксели относительно центра мяча, Y вверх; близкие подряд точки сливаются.
        private static List<Vector2> ToLocalPixels(List<Vector2> svgPoints)
        {
            // With this scale, SVG x = 0 maps to −BALL_R and x = VIEW_BOX to +BALL_R, and y is
            // flipped so that up is positive.
            float scale = 2f * GameConfig.BALL_R / VIEW_BOX;
            float half = GameConfig.BALL_R;
            // Squared distance, so consecutive points closer than 0.01 pixels merge.
            float mergeEps2 = 0.0001f;
            var result = new List<Vector2>(svgPoints.Count);
            for (int i = 0; i < svgPoints.Count; i++)
            {
                var p = new Vector2(svgPoints[i].x * scale - half, half - svgPoints[i].y * scale);
                if (result.Count > 0 && (result[result.Count - 1] - p).sqrMagnitude < mergeEps2)
                    continue;
                result.Add(p);
            }
            // Drops trailing points that repeat the start, because the contour closes implicitly;
            // at least two points remain.
            while (result.Count > 2 && (result[result.Count - 1] - result[0]).sqrMagnitude < mergeEps2)
                result.RemoveAt(result.Count - 1);
            return result;
        }

        // Упрощение замкнутого контура (Рамер — Дуглас — Пекер от точки 0 и самой дальней от неё).
        private static List<Vector2> Simplify(List<Vector2> pts, float tolerance)
        {
            int n = pts.Count;
            // Contours with fewer than 8 points, and non-positive tolerances, return the input
            // list itself.
            if (n < 8 || tolerance <= 0f) return pts;

            // The point farthest from point 0 splits the closed loop into two open runs, which Rdp
            // simplifies separately.
            int far = 0;
            float farDist = -1f;
            for (int i = 1; i < n; i++)
            {
                float d = (pts[i] - pts[0]).sqrMagnitude;
                if (d > farDist)
                {
                    farDist = d;
                    far = i;
                }
            }
            if (far == 0) return pts;

            var keep = new bool[n];
            keep[0] = true;
            keep[far] = true;
            float tol2 = tolerance * tolerance;
            Rdp(pts, 0, far, tol2, keep);
            // Passing n as the end index makes Rdp read p[n % n], which is point 0, so the second
            // run closes the loop.
            Rdp(pts, far, n, tol2, keep);

            var result = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
                if (keep[i]) result.Add(pts[i]);
            // If simplification would leave fewer than 3 points, the unsimplified contour is kept.
            return result.Count < 3 ? pts : result;
        }

        private static void Rdp(List<Vector2> p, int i0, int i1, float tol2, bool[] keep)
        {
            // Returns when there are no interior points between the endpoints.
            if (i1 <= i0 + 1) return;
            int n = p.Count;
            Vector2 origin = p[i0];
            Vector2 seg = p[i1 % n] - origin;
            float segLen2 = seg.sqrMagnitude;
            int best = -1;
            float bestDist = 0f;
            for (int i = i0 + 1; i < i1; i++)
            {
                Vector2 d = p[i] - origin;
                float dist;
                // When the two endpoints coincide, the distance to the start point is used
                // instead.
                if (segLen2 < 1e-12f)
                {
                    dist = d.sqrMagnitude;
                }
                else
                {
                    // Clamping t measures the distance to the segment rather than to the infinite
                    // line.
                    float t = Mathf.Clamp01(Vector2.Dot(d, seg) / segLen2);
                    dist = (d - seg * t).sqrMagnitude;
                }
                if (dist > bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            // Only points strictly farther than the tolerance are kept; each kept point splits its
            // run and recursion continues on both halves.
            if (best < 0 || bestDist <= tol2) return;
            keep[best] = true;
            Rdp(p, i0, best, tol2, keep);
            Rdp(p, best, i1, tol2, keep);
        }

        // --- данные фигур SVG ----------------------------
        private static readonly string[] PATH_D =
        {
            "M4369.01 20038.2c1317.6,382.11 2674.86,570.68 4010,570.68 2309.5,0 4552.21,-564.52 6406.22,-1666.64 191.03,956.44 253.34,1874.65 185.68,2734.71 -1204.75,435.82 -2488.91,663.36 -3808.17,663.36 -2488.96,0 -4853.3,-809.2 -6793.73,-2302.11z",
            "M342.58 13959.6c1911.85,1354.3 4152.64,2194.08 6511.69,2435.81 477.2,48.9 953,73.18 1425.73,73.18 1848.96,0 3648.47,-371.71 5278.33,-1095.9 521.76,1091.01 906.75,2164.79 1146.15,3196.3 -3079.17,1880.74 -7305.15,2207.02 -11073.61,849.58 -124.22,-113.67 -246.59,-230.03 -366.42,-349.86 -1435.36,-1435.37 -2431.41,-3192.75 -2921.87,-5109.11z",
            "M3264.46 3272.1c1392.71,-1392.71 3088.56,-2372.04 4938.66,-2877.05 -3157.3,2608.08 -5102.6,6538.33 -5055.31,10277.87 -1149.99,-389.15 -2144.66,-920.27 -2962.35,-1580.46 410.2,-2192.12 1467.76,-4209.12 3079,-5820.36z",
            "M14799.36 603.89c-2164.66,970.62 -4044.18,2498.33 -5456.11,4440 -1394.38,1917.62 -2253.3,4109.85 -2490.58,6350.98 -1205.6,-93.53 -2328.04,-296.97 -3341.21,-605.45 -96.2,-3901.44 2061.69,-8040.4 5527.75,-10587.83 692.63,-132.58 1402.79,-201.03 2123.55,-201.03 1256.86,-0.03 2481.75,206.96 3636.6,603.33z",
            "M22332.66 11170.42c0,578.88 -44.26,1150.91 -130.2,1712.57 -444.84,-1640.31 -1183.01,-3207.54 -2159.34,-4574.14 -1082.54,-1515.24 -2432.13,-2748.15 -3915.04,-3579.97 857.59,-753.35 1756.09,-1325.88 2675.23,-1705.66 86.89,81.62 173.09,164.2 257.78,248.87 2109.71,2109.75 3271.57,4914.73 3271.57,7898.33z",
            "M17751.32 12575.28c-963.85,-2021.07 -2379.66,-3745.76 -4101.04,-4998.72 683.84,-997.37 1421.29,-1867.77 2195.14,-2591.01 1478.36,805.95 2825.99,2025.17 3903.58,3533.48 1101.43,1541.65 1892.06,3345.52 2288.09,5218.88 -466.73,1993.58 -1476.69,3823.81 -2956.45,5310.82 93.69,-2217.87 -362.56,-4446.27 -1329.32,-6473.45z",
            "M18508.43 2755.8c-970.94,424.47 -1916.22,1054.07 -2813.42,1875.82 -866.64,793.64 -1688.7,1765.3 -2443.37,2888.01 -761.74,1133.21 -1441.87,2398.4 -2023,3761.32 -1381.95,167.43 -2731.16,213.97 -4015.08,138.48 232.6,-2173.42 1067.81,-4300.48 2422.1,-6162.94 1448.94,-1992.63 3403.49,-3537.11 5655.34,-4470.74 1166.85,463.59 2253.28,1125.97 3217.43,1970.05z",
            "M-7.12 11170.42c0,-564.94 41.83,-1123.42 123.69,-1672.06 878.23,674.32 1938.15,1210.87 3156.85,1596.02 2.2,0.77 4.42,1.51 6.64,2.22 1120.54,353.64 2373,579.76 3722.58,671.96 465.9,31.83 940.33,47.73 1421.92,47.73 926.23,0 1878.94,-59.4 2846.86,-176.64 836.35,1113.66 1551.28,2258.8 2127.65,3408.05 -1985.96,879.66 -4231.8,1221.24 -6507.98,988.09 -2435.36,-249.56 -4740.86,-1153.69 -6672.26,-2615.06 -149.08,-732.61 -225.95,-1485.51 -225.95,-2250.31z",
            "M15086.2 18615.69c-254,-1147.07 -684.4,-2344.82 -1279.31,-3559.94 -600.02,-1225.42 -1355.65,-2447 -2245.94,-3632.52 545.84,-1280.29 1180.12,-2472 1887.67,-3546.48 1667.93,1217 3040.51,2891.55 3976.45,4854.13 997.03,2090.63 1436.16,4400.63 1272.35,6685.15 -996.16,912.18 -2130.56,1624.81 -3354.39,2118.25 54.32,-920.75 -31.49,-1900.87 -256.83,-2918.59z"
        };

        /// <summary>
        /// Must hold one entry per PATH_D string, since Create indexes both arrays by pattern.
        /// </summary>
        private static readonly bool[] PATH_IS_LIGHT = { false, true, false, true, false, true, false, false, false };
    }
}

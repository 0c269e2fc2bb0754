/*
 * Turns pixel-space sizes into Unity meshes: pixel values are divided by PixelSpace.PPU and Y is
 * negated, since pixel rows grow downward while world Y grows upward. The slime dome samples a
 * two-curve Bézier outline and revolves its right half through MeshRevolve; the arm capsule
 * delegates to MeshRevolve.BuildCapsuleX. Rectangles and circles become a flat triangulated
 * polygon, or a prism from MeshExtrude when depth is positive. Quad, gradient-quad and raw-list
 * builders assemble meshes directly from points the caller supplies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
    public static class MeshShapes
    {
        /// <summary>
        /// Passed to MeshRevolve as depthScale so the dome is shallower front to back than it is
        /// wide.
        /// </summary>
        const float SlimeDepthScale = 0.62f;

        /// <summary>
        /// With PPU 100, a pixel offset (50, 20) becomes (0.5, -0.2, 0).
        /// </summary>
        public static Vector3 Local(float dx, float dy) => new Vector3(dx / PixelSpace.PPU, -dy / PixelSpace.PPU, 0f);

        /// <summary>
        /// Pixel offsets with the base centre at the origin and the peak at -h, which is upward on
        /// screen. The first curve runs from the right base to the peak, the second from the peak
        /// to the left base. The result has 2*samples+1 points because the second curve skips the
        /// shared peak.
        /// </summary>
        public static List<Vector2> SlimeContour(float w, float h, int samples = 24)
        {
            float leftX = -w / 2f, rightX = w / 2f, bottomY = 0f, peakY = bottomY - h;
            List<Vector2> pts = new List<Vector2>((samples + 1) * 2);
            AddBezier(pts,
                new Vector2(rightX,  bottomY), new Vector2(rightX,  bottomY - 0.5523f * h),
                new Vector2(rightX - 0.2239f * w, peakY), new Vector2(0f, peakY), samples, true);
            AddBezier(pts,
                new Vector2(0f, peakY), new Vector2(-0.2761f * w, peakY),
                new Vector2(leftX,  bottomY - 0.5523f * h), new Vector2(leftX,  bottomY), samples, false);
            return pts;
        }

        /// <summary>
        /// Cubic Bernstein evaluation at t = i/samples; includeFirst false skips t = 0 so chained
        /// curves do not repeat their shared point.
        /// </summary>
        static void AddBezier(List<Vector2> dst, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int samples, bool includeFirst)
        {
            if (samples < 1) samples = 1;
            for (int i = includeFirst ? 0 : 1; i <= samples; i++)
            {
                float t = (float)i / samples, u = 1f - t;
                float x = u * u * u * p0.x + 3f * u * u * t * p1.x + 3f * u * t * t * p2.x + t * t * t * p3.x;
                float y = u * u * u * p0.y + 3f * u * u * t * p1.y + 3f * u * t * t * p2.y + t * t * t * p3.y;
                dst.Add(new Vector2(x, y));
            }
        }

        /// <summary>
        /// Only the first samples+1 points (right base to peak) form the profile. x becomes radius,
        /// clamped to non-negative, and -y becomes height, so the base sits at Y 0 and the peak is
        /// a zero-radius pole at h/PPU. The base ring gets the default bottom cap. With samples 0
        /// only one rib is produced and Revolve returns an empty mesh.
        /// </summary>
        public static Mesh BuildSlimeDome(Color color, float w, float h, int samples = 24)
        {
            List<Vector2> pts = SlimeContour(w, h, samples);
            int n = Mathf.Min(samples + 1, pts.Count);
            List<MeshRevolve.Rib> ribs = new List<MeshRevolve.Rib>(n);
            for (int i = 0; i < n; i++)
            {
                Vector2 p = pts[i];
                ribs.Add(new MeshRevolve.Rib(-p.y / PixelSpace.PPU, Mathf.Max(0f, p.x) / PixelSpace.PPU));
            }
            return MeshRevolve.BuildLatheY(ribs, color, segments: 32, depthScale: SlimeDepthScale, name: "SlimeDome");
        }

        public static Mesh BuildArmCapsule(Color color, float length, float thickness, int capSegments = 6)
        {
            // thickness is a pixel diameter; length is the straight section, with the rounded ends
            // added beyond it.
            float r   = thickness / 2f / PixelSpace.PPU;
            float len = length    / PixelSpace.PPU;
            return MeshRevolve.BuildCapsuleX(color, len, r, segments: 16, capRings: capSegments, name: "ArmCapsule");
        }

        public static Mesh BuildRect(Color color, float width, float height,
                                     float pivotX = 0.5f, float pivotY = 0.5f, float depth = 0f)
        {
            // Pivots are fractions of the size: pivotX 0 puts x from 0 to width, 0.5 centres it.
            float xl = -width * pivotX, xr = width * (1f - pivotX);
            float yt = -height * pivotY, yb = height * (1f - pivotY);
            List<Vector2> c = new List<Vector2>
            {
                new Vector2(xl, yt), new Vector2(xr, yt),
                new Vector2(xr, yb), new Vector2(xl, yb),
            };
            return depth > 0f
                ? MeshExtrude.BuildPrism(c, color, depth, 0f, "Rect", GameMaterials.RimConcave)
                : BuildFilledPolygon(c, color, "Rect");
        }

        public static Mesh BuildCircle(Color color, float radius, int segments = 48, float depth = 0f)
        {
            // Points go around the circle in order starting at angle 0.
            List<Vector2> c = new List<Vector2>(segments);
            for (int i = 0; i < segments; i++)
            {
                float a = 2f * Mathf.PI * i / segments;
                c.Add(new Vector2(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius));
            }
            return depth > 0f
                ? MeshExtrude.BuildPrism(c, color, depth, 1f, "Circle", GameMaterials.RimRound)
                : BuildFilledPolygon(c, color, "Circle");
        }

        /// <summary>
        /// Converts each point to local units, triangulates the converted outline, and gives every
        /// vertex the same colour, a centre UV and a normal along -Z.
        /// </summary>
        public static Mesh BuildFilledPolygon(IList<Vector2> pixelContour, Color color, string name)
        {
            int n = pixelContour.Count;
            Vector2[] local = new Vector2[n];
            for (int i = 0; i < n; i++)
                local[i] = new Vector2(pixelContour[i].x / PixelSpace.PPU, -pixelContour[i].y / PixelSpace.PPU);
            List<int> tris = Triangulator.Triangulate(local);
            Color vc = GameMaterials.Vertex(color);
            Vector3[] verts = new Vector3[n];
            Color[] colors = new Color[n];
            Vector2[] uv = new Vector2[n];
            Vector3[] nrm = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                verts[i] = new Vector3(local[i].x, local[i].y, 0f);
                colors[i] = vc;
                uv[i] = new Vector2(0.5f, 0.5f);
                nrm[i] = Vector3.back;
            }
            Mesh m = new Mesh { name = name };
            m.SetVertices(new List<Vector3>(verts));
            m.SetColors(new List<Color>(colors));
            m.SetTriangles(tris, 0);
            m.uv = uv;
            m.normals = nrm;
            m.RecalculateBounds();
            return m;
        }

        public static Mesh BuildQuad(Color color, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal, string name)
        {
            Color vc = GameMaterials.Vertex(color);
            Mesh m = new Mesh { name = name };
            m.SetVertices(new List<Vector3> { a, b, c, d });
            m.SetColors(new List<Color> { vc, vc, vc, vc });
            m.SetNormals(new List<Vector3> { normal, normal, normal, normal });
            // Two triangles (a,b,c) and (a,c,d); the order the caller passes the corners sets
            // which side faces front.
            m.SetTriangles(new List<int> { 0, 1, 2, 0, 2, 3 }, 0);
            m.uv = new Vector2[] { new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f) };
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A strip of `rows` bands between edges a→b and d→c. Vertex 2i lies on a→b and 2i+1 on d→c
        /// at t = i/rows, each pair coloured by colorAt(t), so colour blends between rows. With
        /// rows 2 this gives t = 0, 0.5 and 1, 6 vertices and 12 indices.
        /// </summary>
        public static Mesh BuildGradientQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal, int rows, System.Func<float, Color> colorAt, string name)
        {
            rows = Mathf.Max(1, rows);
            int ringCount = rows + 1;
            List<Vector3> verts = new List<Vector3>(ringCount * 2);
            List<Color> cols = new List<Color>(ringCount * 2);
            List<Vector3> norms = new List<Vector3>(ringCount * 2);
            List<Vector2> uvs = new List<Vector2>(ringCount * 2);
            for (int i = 0; i < ringCount; i++)
            {
                float t = (float)i / rows;
                Color rowColor = GameMaterials.Vertex(colorAt(t));
                verts.Add(Vector3.Lerp(a, b, t));
                verts.Add(Vector3.Lerp(d, c, t));
                cols.Add(rowColor); cols.Add(rowColor);
                norms.Add(normal); norms.Add(normal);
                uvs.Add(new Vector2(.5f, .5f)); uvs.Add(new Vector2(.5f, .5f));
            }
            List<int> tris = new List<int>(rows * 6);
            for (int i = 0; i < rows; i++)
            {
                int j = i * 2;
                tris.Add(j);     tris.Add(j + 2); tris.Add(j + 3);
                tris.Add(j);     tris.Add(j + 3); tris.Add(j + 1);
            }
            Mesh m = new Mesh { name = name };
            m.SetVertices(verts);
            m.SetColors(cols);
            m.SetNormals(norms);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Copies the supplied lists; colours are optional, and no normals or UVs are set.
        /// </summary>
        public static Mesh BuildFromWorld(IList<Vector3> verts, IList<int> tris, IList<Color> colors, string name)
        {
            Mesh m = new Mesh { name = name };
            m.SetVertices(new List<Vector3>(verts));
            if (colors != null) m.SetColors(new List<Color>(colors));
            m.SetTriangles(new List<int>(tris), 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Default-size dome from the game configuration.
        /// </summary>
        public static Mesh BuildSlimeDome(Color color) => BuildSlimeDome(color, GameConfig.SLIME_W, GameConfig.SLIME_H);
    }
}

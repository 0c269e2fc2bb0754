/*
 * Builds Unity meshes by sweeping a profile of ribs (height, radius, optional profile normal)
 * around the Y axis. Revolve lays down one ring of `segments` vertices per rib and stitches
 * neighbouring rings into quads. Triangles that would collapse at a zero-radius pole are skipped.
 * It can also fan a flat cap onto the first or last ring, then Finish packs the lists into a Mesh.
 * The sphere, cylinder and capsule builders only generate rib lists for Revolve, and the capsule
 * rotates the result so its axis runs along X.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Volleyball.Game
{
    public static class MeshRevolve
    {
        /// <summary>
        /// One profile sample: Y is height, R is distance from the axis, N is the profile normal as
        /// (radial, axial); a zero N makes Revolve derive it from the neighbouring ribs.
        /// </summary>
        public struct Rib
        {
            public float Y;

            public float R;

            public Vector2 N;

            public Rib(float y, float r)
            {
                Y = y;
                R = r;
                N = Vector2.zero;
            }

            public Rib(float y, float r, Vector2 n)
            {
                Y = y;
                R = r;
                N = n;
            }

            /// <summary>
            /// Takes the normal as separate radial (nr) and axial (na) components.
            /// </summary>
            public Rib(float y, float r, float nr, float na)
            {
                Y = y;
                R = r;
                N = new Vector2(nr, na);
            }
        }

        /// <summary>
        /// A rib with radius below this is a pole point: strips touching it emit one triangle per
        /// segment instead of two, and no cap is built there.
        /// </summary>
        const float PoleEps = 1e-5f;

        public static Mesh Revolve(IList<Rib> ribs, Color color, int segments = 24, float depthScale = 1f,
                                   bool capBottom = true, bool capTop = false, string name = "Revolve")
        {
            // Fewer than two ribs cannot form a strip, so an empty named mesh is returned rather
            // than throwing.
            if (ribs == null || ribs.Count < 2)
            {
                Debug.LogWarning($"MeshRevolve: профиль «{name}» короче двух рёбер, меш пуст.");
                Mesh mEmpty = new Mesh { name = name };
                return mEmpty;
            }

            // A closed ring needs at least 3 segments; depthScale is floored because the normal z
            // is divided by it below.
            segments   = Mathf.Max(3, segments);
            depthScale = Mathf.Max(1e-4f, depthScale);
            int ri     = ribs.Count;
            Color vc   = GameMaterials.Vertex(color);

            List<Vector3> verts = new List<Vector3>(ri * segments + 2);
            List<Vector3> norms = new List<Vector3>(ri * segments + 2);
            List<Color>   cols  = new List<Color>(ri * segments + 2);
            List<int> tris      = new List<int>(ri * segments * 6 + segments * 6);

            // One angle table shared by every ring, so vertex u of each ring sits at the same
            // angle, which the stitching relies on; with 4 segments the angles are 0, 90, 180 and
            // 270 degrees.
            float[] cosT = new float[segments];
            float[] sinT = new float[segments];
            for (int u = 0; u < segments; u++)
            {
                float theta = 2f * Mathf.PI * u / segments;
                cosT[u] = Mathf.Cos(theta);
                sinT[u] = Mathf.Sin(theta);
            }

            for (int j = 0; j < ri; j++)
            {
                Rib rb = ribs[j];
                Vector2 pn = rb.N;
                if (pn.sqrMagnitude < 1e-12f) pn = ProfileNormal(ribs, j);

                for (int u = 0; u < segments; u++)
                {
                    // Vertex index is j*segments+u; only z is stretched by depthScale.
                    verts.Add(new Vector3(rb.R * cosT[u], rb.Y, rb.R * sinT[u] * depthScale));
                    // Scaling a surface by s in z scales its normals by 1/s, hence the division; a
                    // zero-length result falls back to up.
                    Vector3 n = new Vector3(pn.x * cosT[u], pn.y, pn.x * sinT[u] / depthScale);
                    norms.Add(n.sqrMagnitude > 1e-12f ? n.normalized : Vector3.up);
                    cols.Add(vc);
                }
            }

            for (int j = 0; j < ri - 1; j++)
            {
                // a0 and a1 are the first vertex indices of rings j and j+1.
                int a0 = j * segments, a1 = (j + 1) * segments;
                bool aPole = ribs[j].R     < PoleEps;
                bool bPole = ribs[j + 1].R < PoleEps;
                // Two pole rings collapse to a line segment, so no faces are produced.
                if (aPole && bPole) continue;
                for (int u = 0; u < segments; u++)
                {
                    // The last segment wraps back to vertex 0 of the same ring.
                    int u1 = (u + 1) % segments;
                    int p00 = a0 + u, p01 = a0 + u1;
                    int p10 = a1 + u, p11 = a1 + u1;
                    // At a pole ring p00 equals p01 (or p10 equals p11), so the triangle with two
                    // corners on that ring would be degenerate and is dropped.
                    if (!aPole) { tris.Add(p00); tris.Add(p10); tris.Add(p01); }
                    if (!bPole) { tris.Add(p01); tris.Add(p10); tris.Add(p11); }
                }
            }

            // Caps are only added on rings with real radius; a pole ring already closes the
            // surface.
            if (capBottom && ribs[0].R >= PoleEps)
                AddCap(verts, norms, cols, tris, vc, 0, segments, ribs[0].Y, Vector3.down);
            if (capTop    && ribs[ri - 1].R >= PoleEps)
                AddCap(verts, norms, cols, tris, vc, (ri - 1) * segments, segments, ribs[ri - 1].Y, Vector3.up);

            return Finish(verts, norms, cols, tris, name);
        }

        /// <summary>
        /// Duplicates the source ring rather than reusing it so the cap has its own flat normal and
        /// a hard edge. It adds a centre vertex on the axis at height y and fans triangles around
        /// it. Winding flips with the normal direction so the cap faces outward.
        /// </summary>
        static void AddCap(List<Vector3> verts, List<Vector3> norms, List<Color> cols, List<int> tris, Color vc,
                           int sourceRing, int segments, float y, Vector3 normal)
        {
            int start = verts.Count;
            for (int u = 0; u < segments; u++)
            {
                Vector3 p = verts[sourceRing + u];
                verts.Add(p); norms.Add(normal); cols.Add(vc);
            }
            int centerIdx = verts.Count;
            verts.Add(new Vector3(0f, y, 0f)); norms.Add(normal); cols.Add(vc);
            bool outwardUp = normal.y > 0f;
            for (int u = 0; u < segments; u++)
            {
                int u1 = (u + 1) % segments;
                if (outwardUp) { tris.Add(centerIdx); tris.Add(start + u1); tris.Add(start + u); }
                else           { tris.Add(centerIdx); tris.Add(start + u);  tris.Add(start + u1); }
            }
        }

        /// <summary>
        /// Tangent in (R, Y) from the neighbouring ribs, one-sided at the ends, rotated a quarter
        /// turn to (t.y, -t.x). A straight vertical wall with t = (0, 1) gives (1, 0), pointing
        /// radially outward. Coincident neighbours default to that outward direction.
        /// </summary>
        static Vector2 ProfileNormal(IList<Rib> ribs, int j)
        {
            int n = ribs.Count;
            int a = Mathf.Max(0, j - 1), b = Mathf.Min(n - 1, j + 1);
            Vector2 t = new Vector2(ribs[b].R - ribs[a].R, ribs[b].Y - ribs[a].Y);
            if (t.sqrMagnitude < 1e-12f) return Vector2.right;
            t = t.normalized;
            return new Vector2(t.y, -t.x);
        }

        static Mesh Finish(List<Vector3> verts, List<Vector3> norms, List<Color> cols, List<int> tris, string name)
        {
            Mesh m = new Mesh { name = name };
            // 16-bit indices cannot address more than 65535 vertices, so larger meshes switch to
            // 32-bit.
            if (verts.Count > 65000) m.indexFormat = IndexFormat.UInt32;
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetColors(cols);
            m.SetTriangles(tris, 0);
            // Every vertex gets the same UV at the texture centre.
            Vector2[] uvs = new Vector2[verts.Count];
            for (int i = 0; i < uvs.Length; i++) uvs[i] = new Vector2(0.5f, 0.5f);
            m.uv = uvs;
            m.RecalculateBounds();
            return m;
        }

        public static Mesh BuildLatheY(IList<Rib> ribs, Color color, int segments = 24, float depthScale = 1f,
                                       bool capBottom = true, bool capTop = false, string name = "Lathe")
            => Revolve(ribs, color, segments, depthScale, capBottom, capTop, name);

        /// <summary>
        /// Rings from phi 0 to pi: j=0 is the pole at y = -radius, j=rings the pole at +radius. The
        /// normal (sin, -cos) equals position divided by radius. Both ends are poles, so caps are
        /// off; at least 2 rings guarantees one non-pole ring between them.
        /// </summary>
        public static Mesh BuildSphere(Color color, float radius, int rings = 16, int segments = 32, string name = "Sphere")
        {
            rings = Mathf.Max(2, rings);
            List<Rib> ribs = new List<Rib>(rings + 1);
            for (int j = 0; j <= rings; j++)
            {
                float phi = Mathf.PI * j / rings, s = Mathf.Sin(phi), co = Mathf.Cos(phi);
                ribs.Add(new Rib(-radius * co, radius * s, s, -co));
            }
            return Revolve(ribs, color, segments, 1f, capBottom: false, capTop: false, name: name);
        }

        public static Mesh BuildCylinderY(Color color, float radius, float height, int segments = 24,
                                          bool capBottom = false, bool capTop = true, string name = "Cylinder")
        {
            // Two ribs with purely radial normals; by default the bottom stays open and the top is
            // capped.
            List<Rib> ribs = new List<Rib>(2) { new Rib(0f, radius, 1f, 0f), new Rib(height, radius, 1f, 0f) };
            return Revolve(ribs, color, segments, 1f, capBottom, capTop, name);
        }

        /// <summary>
        /// The first loop makes a quarter circle from the pole at y = -radius up to an equator at y
        /// = 0. The second runs from an equator at y = length up to the pole at length+radius. The
        /// two adjacent equator rings form the straight body. Both ends are poles, so no caps are
        /// needed.
        /// </summary>
        public static Mesh BuildCapsuleX(Color color, float length, float radius, int segments = 16, int capRings = 6,
                                         string name = "Capsule")
        {
            capRings = Mathf.Max(1, capRings);
            List<Rib> ribs = new List<Rib>(capRings * 2 + 2);
            for (int j = 0; j <= capRings; j++)
            {
                float phi = (Mathf.PI / 2f) * j / capRings, s = Mathf.Sin(phi), co = Mathf.Cos(phi);
                ribs.Add(new Rib(-radius * co, radius * s, s, -co));
            }
            for (int j = 0; j <= capRings; j++)
            {
                float phi = (Mathf.PI / 2f) * j / capRings, s = Mathf.Sin(phi), co = Mathf.Cos(phi);
                ribs.Add(new Rib(length + radius * s, radius * co, co, s));
            }
            Mesh m = Revolve(ribs, color, segments, 1f, capBottom: false, capTop: false, name: name);
            Vector3[] vs = m.vertices, ns = m.normals;
            for (int i = 0; i < vs.Length; i++)
            {
                // (x, y, z) to (y, -x, z) is a proper rotation about Z (determinant 1), so the
                // former +Y axis becomes +X and triangle winding is kept. Normals are rotated
                // identically.
                vs[i] = new Vector3(vs[i].y, -vs[i].x, vs[i].z);
                ns[i] = new Vector3(ns[i].y, -ns[i].x, ns[i].z);
            }
            m.vertices = vs; m.normals = ns; m.RecalculateBounds();
            return m;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Rules of the mesh builders: SvgPathParser, Triangulator and MeshRevolve.</summary>
    public class MeshRuleTests
    {
        static string Points(List<Vector2> c) => string.Join(" ", c.Select(p => $"{p.x:0.##},{p.y:0.##}"));

        static string[] Parse(string d, int segs = 16, float tol = 0f) =>
            SvgPathParser.Parse(d, segs, tol).Select(Points).ToArray();

        [Fact]
        public void Svg_LinesAbsoluteAndRelative()
        {
            Assert.Equal(new[] { "0,0 10,0 10,10 0,10" }, Parse("M0,0 L10,0 V10 H0 Z"));
            Assert.Equal(new[] { "5,5 15,5 15,15 5,15" }, Parse("m5 5 l10 0 v10 h-10 z"));
            Assert.Equal(new[] { "0,0 10,0 10,10" }, Parse("M0 0 10 0 10 10")); // pairs after M are lines
            // After Z the pen is back at the subpath start; the next command opens a new contour there.
            Assert.Equal(new[] { "1,1 9,1 9,9", "1,1 3,1", "2,2" }, Parse("M1 1 L9 1 9 9 Z l2 0 Z m1 1"));
            Assert.Equal(new[] { "0.5,-0.5 10.5,-0.5" }, Parse("M.5-.5l1e1,0")); // number forms
        }

        [Fact]
        public void Svg_CubicsFlattened()
        {
            // Fixed count: the end point is exact, t = 0.5 lies at (5, 7.5).
            Assert.Equal(new[] { "0,0 1.56,5.63 5,7.5 8.44,5.63 10,0" }, Parse("M0 0 C0 10 10 10 10 0", 4));
            Assert.Equal(new[] { "10,0 15,7.5 20,0" }, Parse("M10 0 c0 10 10 10 10 0", 2)); // relative
            Assert.Equal(new[] { "0,0 10,0" }, Parse("M0 0 C0 10 10 10 10 0", 0));          // at least 1 segment
            // Adaptive: control length 30 at tolerance 1 gives ceil(sqrt(30/8)) = 2 segments.
            Assert.Equal(3, SvgPathParser.Parse("M0 0 C0 10 10 10 10 0", 16, 1f)[0].Count);
            // ...and never more than the fixed count.
            Assert.Equal(5, SvgPathParser.Parse("M0 0 C0 1000 1000 1000 1000 0", 4, 1f)[0].Count);
        }

        [Fact]
        public void Svg_BadInput()
        {
            Assert.Empty(SvgPathParser.Parse(null));
            Assert.Empty(SvgPathParser.Parse(""));
            Assert.Equal(new[] { "0,0 5,5" }, Parse("L5 5"));                      // no M: starts at the origin
            Assert.Equal(new[] { "1,1 2,2" }, Parse("7 8 M1 1 L2 2"));             // numbers before a command skipped
            Assert.Equal(new[] { "0,0" }, Parse("M0 0 L5"));                       // missing coordinate drops it
            Assert.Equal(new[] { "0,0 20,0" }, Parse("M0 0 Q5 5 10 0 L20 0"));     // unsupported command skipped
            Assert.Equal(new[] { "0,0 3,0" }, Parse("M0 0 L3 0 Z 4 4"));            // numbers after Z ignored
        }

        /// <summary>Cross product of the emitted triangle in y-down space.</summary>
        static float Cross(IList<Vector2> p, int a, int b, int c) =>
            (p[b].x - p[a].x) * (p[c].y - p[a].y) - (p[b].y - p[a].y) * (p[c].x - p[a].x);

        static float TriangleArea(IList<Vector2> p, List<int> idx) =>
            Enumerable.Range(0, idx.Count / 3).Sum(t => Mathf.Abs(Cross(p, idx[3 * t], idx[3 * t + 1], idx[3 * t + 2])) / 2f);

        [Fact]
        public void Triangulate_SquareEitherWinding_TwoTrianglesSameFacing()
        {
            var cw = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };
            var ccw = Enumerable.Reverse(cw).ToList();
            foreach (var square in new[] { cw, ccw })
            {
                var idx = new List<int> { 7, 7, 7 }; // cleared first
                Assert.True(Triangulator.Triangulate(square, idx));
                Assert.Equal(6, idx.Count);
                Assert.Equal(100f, TriangleArea(square, idx), 3);
                for (int t = 0; t < 2; t++) Assert.True(Cross(square, idx[3 * t], idx[3 * t + 1], idx[3 * t + 2]) < 0f);
            }
            Assert.Equal(100f, Triangulator.SignedArea(cw), 3);
            Assert.Equal(-100f, Triangulator.SignedArea(ccw), 3);
        }

        [Fact]
        public void Triangulate_ConcavePolygon_CoversItsArea()
        {
            // An L shape (area 300) and an arrow with a reflex notch.
            var l = new List<Vector2> { new Vector2(0, 0), new Vector2(20, 0), new Vector2(20, 10), new Vector2(10, 10),
                                        new Vector2(10, 20), new Vector2(0, 20) };
            var arrow = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 5), new Vector2(20, 0), new Vector2(10, 20) };
            foreach (var poly in new[] { l, arrow })
            {
                List<int> idx = Triangulator.Triangulate(poly);
                Assert.Equal((poly.Count - 2) * 3, idx.Count);
                Assert.Equal(Mathf.Abs(Triangulator.SignedArea(poly)), TriangleArea(poly, idx), 2);
            }
            Assert.Equal(300f, Mathf.Abs(Triangulator.SignedArea(l)), 3);
        }

        [Fact]
        public void Triangulate_DegenerateInput()
        {
            var idx = new List<int>();
            Assert.False(Triangulator.Triangulate(null, idx));
            Assert.False(Triangulator.Triangulate(new List<Vector2> { Vector2.zero, new Vector2(1, 1) }, idx));
            Assert.False(Triangulator.Triangulate(new List<Vector2> { Vector2.zero }, null));
            // Collinear points: clipped without a triangle.
            Assert.False(Triangulator.Triangulate(new List<Vector2> { new Vector2(0, 0), new Vector2(5, 0), new Vector2(10, 0) }, idx));
            Assert.Empty(idx);
            // A point on an edge: still covered, with no sliver triangle.
            var sq = new List<Vector2> { new Vector2(0, 0), new Vector2(5, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };
            Assert.True(Triangulator.Triangulate(sq, idx));
            Assert.Equal(100f, TriangleArea(sq, idx), 3);
            Assert.Equal(0f, Triangulator.SignedArea(new[] { Vector2.zero, new Vector2(1, 1) }));
        }

        /// <summary>Checks what every built mesh must hold: indices in range, unit normals, and all
        /// triangles turned the same way as their normals (outward).</summary>
        static void AssertWellFormed(Mesh m)
        {
            Vector3[] v = m.vertices, n = m.normals;
            int[] tri = m.triangles;
            Assert.Equal(v.Length, n.Length);
            Assert.Equal(0, tri.Length % 3);
            Assert.All(tri, i => Assert.InRange(i, 0, v.Length - 1));
            Assert.All(n, x => Assert.Equal(1f, x.magnitude, 3));
            for (int t = 0; t < tri.Length; t += 3)
            {
                Vector3 a = v[tri[t]], e1 = v[tri[t + 1]] - a, e2 = v[tri[t + 2]] - a;
                var face = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                Vector3 sum = n[tri[t]] + n[tri[t + 1]] + n[tri[t + 2]];
                // As in Unity's quad (0,2,1 facing -Z), the cross product of a front face points outward.
                Assert.True(face.x * sum.x + face.y * sum.y + face.z * sum.z > 0f, $"triangle {t / 3} faces inward");
            }
        }

        static void AssertBounds(Mesh m, Vector3 min, Vector3 max)
        {
            Assert.Equal(min.x, m.bounds.min.x, 3); Assert.Equal(min.y, m.bounds.min.y, 3); Assert.Equal(min.z, m.bounds.min.z, 3);
            Assert.Equal(max.x, m.bounds.max.x, 3); Assert.Equal(max.y, m.bounds.max.y, 3); Assert.Equal(max.z, m.bounds.max.z, 3);
        }

        [Fact]
        public void Revolve_ShortProfile_EmptyMeshWithWarning()
        {
            Harness.Reset();
            Mesh m = null;
            string err = SettingsRuleTests.Errors(() => m = MeshRevolve.BuildLatheY(new[] { new MeshRevolve.Rib(0, 1) }, Color.white, name: "Stub"));
            Assert.Contains("Stub", err);
            Assert.Equal("Stub", m.name);
            Assert.Equal(0, m.vertexCount);
            Assert.Equal(0, MeshRevolve.Revolve(null, Color.white).vertexCount);
        }

        [Fact]
        public void Cylinder_CountsCapsAndBounds()
        {
            Harness.Reset();
            Mesh top = MeshRevolve.BuildCylinderY(Color.white, 1f, 3f, 8);
            Assert.Equal(2 * 8 + 9, top.vertexCount);        // two rings + one cap ring and centre
            Assert.Equal((16 + 8) * 3, top.triangles.Length); // band + cap fan
            AssertWellFormed(top);
            AssertBounds(top, new Vector3(-1, 0, -1), new Vector3(1, 3, 1));

            Mesh both = MeshRevolve.BuildCylinderY(Color.white, 1f, 3f, 2, capBottom: true); // segments raised to 3
            Assert.Equal(2 * 3 + 2 * 4, both.vertexCount);
            Assert.Equal((6 + 3 + 3) * 3, both.triangles.Length);
            AssertWellFormed(both);
        }

        [Fact]
        public void Sphere_PolesWithoutCapsOrSlivers()
        {
            Harness.Reset();
            Mesh m = MeshRevolve.BuildSphere(Color.white, 2f, rings: 4, segments: 8);
            Assert.Equal(5 * 8, m.vertexCount);
            Assert.Equal((8 + 16 + 16 + 8) * 3, m.triangles.Length); // pole bands are single fans
            AssertWellFormed(m);
            Assert.All(m.vertices, v => Assert.Equal(2f, v.magnitude, 3));
            AssertBounds(m, new Vector3(-2, -2, -2), new Vector3(2, 2, 2));
            Assert.Equal(IndexFormat.UInt16, m.indexFormat);
            Assert.Equal(IndexFormat.UInt32, MeshRevolve.BuildSphere(Color.white, 1f, 300, 300).indexFormat); // > 65000 vertices
        }

        [Fact]
        public void Capsule_RunsAlongX()
        {
            Harness.Reset();
            Mesh m = MeshRevolve.BuildCapsuleX(Color.white, 2f, 0.5f, segments: 8, capRings: 2);
            Assert.Equal(6 * 8, m.vertexCount);
            Assert.Equal((8 + 3 * 16 + 8) * 3, m.triangles.Length);
            AssertWellFormed(m);
            AssertBounds(m, new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(2.5f, 0.5f, 0.5f));
        }

        [Fact]
        public void Lathe_DerivedNormalsOutward_DepthScaleKeepsThemPerpendicular()
        {
            Harness.Reset();
            // A cone without given normals: they come from the profile and point out and up.
            var cone = new[] { new MeshRevolve.Rib(0, 1), new MeshRevolve.Rib(1, 0) };
            Mesh m = MeshRevolve.BuildLatheY(cone, Color.white, 8, depthScale: 0.5f);
            AssertWellFormed(m);
            AssertBounds(m, new Vector3(-1, 0, -0.5f), new Vector3(1, 1, 0.5f));
            Vector3[] v = m.vertices, n = m.normals;
            for (int u = 0; u < 8; u++)
            {
                Assert.True(n[u].y > 0f && n[u].x * v[u].x + n[u].z * v[u].z > 0f);
                // The ring is an ellipse x = cos, z = 0.5 sin: its tangent is (-sin, 0, 0.5 cos).
                float th = 2f * Mathf.PI * u / 8;
                Assert.Equal(0f, -Mathf.Sin(th) * n[u].x + 0.5f * Mathf.Cos(th) * n[u].z, 4);
            }
        }
    }
}

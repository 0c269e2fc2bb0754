using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
    // Triangulates a single simple (non-self-intersecting) polygon via ear
    // clipping, for contours produced by SvgPathParser.
    public static class Triangulator
    {
        private const float EPS = 1e-7f;

        // Signed area (y-down space): positive = clockwise
        public static float SignedArea(IList<Vector2> contour)
        {
            int n = contour.Count;
            // Fewer than three points enclose no area.
            if (n < 3) return 0f;
            float a = 0f;
            Vector2 prev = contour[n - 1];
            for (int i = 0; i < n; i++)
            {
                Vector2 cur = contour[i];
                a += (prev.x * cur.y) - (cur.x * prev.y);
                prev = cur;
            }
            return a * 0.5f;
        }

        // Triangulate one simple polygon into indices triplets written to dst.
        // Works in y-down space: an ear (a,b,c) is kept when cross > 0 and is
        // emitted as (a,c,b).
        public static bool Triangulate(IList<Vector2> contour, List<int> indices)
        {
            if (indices == null) return false;
            indices.Clear();
            int n = contour == null ? 0 : contour.Count;
            if (n < 3) return false;

            // Walk the polygon clockwise in y-down space.
            bool clockwise = SignedArea(contour) >= 0f;
            var v = new List<int>(n);
            if (clockwise) { for (int i = 0; i < n; i++) v.Add(i); }
            else { for (int i = n - 1; i >= 0; i--) v.Add(i); }

            int count = n;
            while (count > 2)
            {
                int ear = FindEar(contour, v, count);
                if (ear < 0)
                {
                    // Degenerate sliver: force-clip the most-flat vertex
                    ear = FindFlattestVertex(contour, v, count);
                    if (ear < 0) break;
                }
                int a = v[(ear + count - 1) % count];
                int b = v[ear];
                int c = v[(ear + 1) % count];
                // Collinear or reflex corners removed by the fallback emit no triangle.
                if (Cross2(contour[a], contour[b], contour[c]) > EPS)
                {
                    // Emitted as (a,c,b) to reverse winding for the target space.
                    indices.Add(a); indices.Add(c); indices.Add(b);
                }
                v.RemoveAt(ear);
                count--;
            }
            // False when every clipped corner was degenerate.
            return indices.Count >= 3;
        }

        public static List<int> Triangulate(IList<Vector2> contour)
        {
            var indices = new List<int>();
            Triangulate(contour, indices);
            return indices;
        }

        // 2D cross product of (a->b) x (b->c) in y-down space
        private static float Cross2(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
        }

        private static int FindEar(IList<Vector2> pts, List<int> v, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int ia = (i + count - 1) % count, ib = i, ic = (i + 1) % count;
                Vector2 a = pts[v[ia]], b = pts[v[ib]], c = pts[v[ic]];
                // Only convex corners can be ears.
                if (Cross2(a, b, c) <= EPS) continue; // reflex or flat corner

                bool ok = true;
                for (int j = 0; j < count; j++)
                {
                    // Comparison is by ring position, so duplicate points at other positions still
                    // block the ear.
                    if (j == ia || j == ib || j == ic) continue;
                    if (PointInTriangle(pts[v[j]], a, b, c)) { ok = false; break; }
                }
                if (ok) return i;
            }
            return -1;
        }

        // Fallback for degenerate slivers: pick the flattest convex vertex,
        // else the flattest reflex one, so clipping never stalls.
        private static int FindFlattestVertex(IList<Vector2> pts, List<int> v, int count)
        {
            int best = -1;
            float bestFlat = float.MaxValue, bestRefl = float.MaxValue;
            int bestReflIndex = -1;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = pts[v[(i + count - 1) % count]], b = pts[v[i]], c = pts[v[(i + 1) % count]];
                float cr = Cross2(a, b, c);
                float flat = Mathf.Abs(cr);
                if (cr > EPS)
                {
                    if (flat < bestFlat) { bestFlat = flat; best = i; }
                }
                else
                {
                    if (flat < bestRefl) { bestRefl = flat; bestReflIndex = i; }
                }
            }
            // Reflex vertices are used only when no convex one exists.
            if (best < 0) return bestReflIndex;
            return best;
        }

        private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            // Points on an edge count as inside, so touching vertices block an ear.
            if (d1 < 0f) return false;
            float d2 = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
            if (d2 < 0f) return false;
            float d3 = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
            return d3 >= 0f;
        }
    }
}

/*
 * Turns a 2D pixel outline into a slab mesh: a front face at -thickness/2 shaded as a dome, a flat
 * back face at +thickness/2, and side walls joining the two. The outline is converted to world
 * units, made counter-clockwise and tested for being star-shaped about its centroid. If the
 * conversion leaves too few points or the test fails, a flat polygon from MeshShapes is returned
 * instead. The front face stays planar; the dome comes only from normals that tilt outward toward
 * the rim, built ring by ring from the outline in to the centroid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
	public static class MeshExtrude
	{
		public static Mesh BuildPrism(IList<Vector2> pixelContour, Color color, float thickness, float domeAmount = 1f, string name = "Prism", int rings = 3)
		{
			List<Vector2> outline = ToWorldFlat(pixelContour);
			if (outline == null || outline.Count < 3)
			{
				// A null contour, or one with fewer than three distinct points, falls back to a
				// flat polygon built from the original pixel contour.
				return MeshShapes.BuildFilledPolygon(pixelContour, color, name);
			}
			MakeCounterClockwise(outline);
			Vector2 c = Centroid(outline);
			// The front and back faces are fanned from the centroid, so the centroid must see
			// every edge; otherwise triangles would overlap.
			if (!IsStarShaped(outline, c))
			{
				Debug.LogWarning("MeshExtrude: контур «" + name + "» не звёздчатый относительно центроида, выдавливание пропущено.");
				return MeshShapes.BuildFilledPolygon(pixelContour, color, name);
			}
			rings = Mathf.Max(1, rings);
			domeAmount = Mathf.Clamp01(domeAmount);
			float half = thickness * 0.5f;
			int count = outline.Count;
			Color vertexColor = GameMaterials.Vertex(color);
			// The capacity equals the final vertex count: rings×count front vertices, one front
			// centre, count back-rim vertices, one back centre and 2×count wall vertices.
			List<Vector3> verts = new List<Vector3>(count * (rings + 3) + 2);
			List<Vector3> normals = new List<Vector3>(verts.Capacity);
			List<Color> colors = new List<Color>(verts.Capacity);
			List<int> tris = new List<int>(count * (rings + 2) * 6);
			int[] ringStart = new int[rings + 1];
			for (int i = 0; i < rings; i++)
			{
				// Ring i is the outline shrunk toward c by 1 - i/rings, and its normal tilts away
				// from -z by angle. With rings 3 and domeAmount 1, the rings use 1, 2/3 and 1/3 at
				// 90°, 60° and 30°, so rim normals lie in the plane and the centre faces straight
				// back. A domeAmount of 0 gives flat shading.
				float shrink = 1f - (float)i / rings;
				float angle = shrink * Mathf.PI * 0.5f * domeAmount;
				float sin = Mathf.Sin(angle);
				float cos = Mathf.Cos(angle);
				ringStart[i] = verts.Count;
				for (int j = 0; j < count; j++)
				{
					Vector2 offset = outline[j] - c;
					// A point on the centroid has no direction, so +x is used.
					Vector2 dir = offset.sqrMagnitude > 1E-12f ? offset.normalized : Vector2.right;
					verts.Add(new Vector3(c.x + offset.x * shrink, c.y + offset.y * shrink, -half));
					normals.Add(new Vector3(dir.x * sin, dir.y * sin, -cos));
					colors.Add(vertexColor);
				}
			}
			ringStart[rings] = verts.Count;
			verts.Add(new Vector3(c.x, c.y, -half));
			normals.Add(Vector3.back);
			colors.Add(vertexColor);
			for (int k = 0; k < rings; k++)
			{
				int ring = ringStart[k];
				int nextRing = ringStart[k + 1];
				// The innermost ring joins the single centre vertex, so each edge there needs one
				// triangle instead of two.
				bool last = k + 1 == rings;
				for (int l = 0; l < count; l++)
				{
					int next = (l + 1) % count;
					int a0 = ring + l;
					int a1 = ring + next;
					int b0 = last ? nextRing : nextRing + l;
					int b1 = last ? nextRing : nextRing + next;
					tris.Add(b0);
					tris.Add(a1);
					tris.Add(a0);
					if (!last)
					{
						tris.Add(b0);
						tris.Add(b1);
						tris.Add(a1);
					}
				}
			}
			// The back face gets its own vertices, so its normals stay +z.
			int backRim = verts.Count;
			for (int m = 0; m < count; m++)
			{
				verts.Add(new Vector3(outline[m].x, outline[m].y, half));
				normals.Add(Vector3.forward);
				colors.Add(vertexColor);
			}
			int backCentre = verts.Count;
			verts.Add(new Vector3(c.x, c.y, half));
			normals.Add(Vector3.forward);
			colors.Add(vertexColor);
			for (int n = 0; n < count; n++)
			{
				int next = (n + 1) % count;
				tris.Add(backCentre);
				tris.Add(backRim + n);
				tris.Add(backRim + next);
			}
			// Walls get vertices separate from both faces, so the edge between a wall and a face
			// stays hard. Each wall vertex takes the averaged normal of its two adjacent edges.
			int frontWall = verts.Count;
			for (int i = 0; i < count; i++)
			{
				verts.Add(new Vector3(outline[i].x, outline[i].y, -half));
				normals.Add(OutwardNormal(outline, i));
				colors.Add(vertexColor);
			}
			int backWall = verts.Count;
			for (int i = 0; i < count; i++)
			{
				verts.Add(new Vector3(outline[i].x, outline[i].y, half));
				normals.Add(OutwardNormal(outline, i));
				colors.Add(vertexColor);
			}
			for (int i = 0; i < count; i++)
			{
				int next = (i + 1) % count;
				int a0 = frontWall + i;
				int a1 = frontWall + next;
				int b0 = backWall + i;
				int b1 = backWall + next;
				tris.Add(a0);
				tris.Add(a1);
				tris.Add(b1);
				tris.Add(a0);
				tris.Add(b1);
				tris.Add(b0);
			}
			Mesh mesh = new Mesh
			{
				name = name
			};
			// 16-bit indices reach at most 65535 vertices, so larger meshes switch to 32-bit
			// indices.
			if (verts.Count > 65000)
			{
				mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			}
			mesh.SetVertices(verts);
			mesh.SetNormals(normals);
			mesh.SetColors(colors);
			mesh.SetTriangles(tris, 0);
			// Every vertex samples the texture centre.
			Vector2[] uv = new Vector2[verts.Count];
			for (int i = 0; i < uv.Length; i++)
			{
				uv[i] = new Vector2(0.5f, 0.5f);
			}
			mesh.uv = uv;
			mesh.RecalculateBounds();
			return mesh;
		}

		private static List<Vector2> ToWorldFlat(IList<Vector2> pixelContour)
		{
			if (pixelContour == null)
			{
				return null;
			}
			List<Vector2> flat = new List<Vector2>(pixelContour.Count);
			for (int i = 0; i < pixelContour.Count; i++)
			{
				// Divides by PPU and negates y; with a PPU of 100, (120, 60) becomes (1.2, -0.6).
				// Consecutive near-duplicate points are skipped, so no zero-length edge reaches
				// the normal or star test.
				Vector2 p = new Vector2(pixelContour[i].x / PixelSpace.PPU, -pixelContour[i].y / PixelSpace.PPU);
				if (flat.Count > 0 && (flat[flat.Count - 1] - p).sqrMagnitude < 1E-10f)
				{
					continue;
				}
				flat.Add(p);
			}
			// Trailing points that repeat the first are removed as well, leaving at least two
			// points.
			while (flat.Count > 2 && (flat[flat.Count - 1] - flat[0]).sqrMagnitude < 1E-10f)
			{
				flat.RemoveAt(flat.Count - 1);
			}
			return flat;
		}

		private static float SignedArea(List<Vector2> p)
		{
			float sum = 0f;
			int count = p.Count;
			for (int i = 0; i < count; i++)
			{
				Vector2 a = p[i];
				Vector2 b = p[(i + 1) % count];
				// Shoelace sum, which is positive for a counter-clockwise outline with y pointing
				// up.
				sum += a.x * b.y - b.x * a.y;
			}
			return sum * 0.5f;
		}

		private static void MakeCounterClockwise(List<Vector2> p)
		{
			if (SignedArea(p) < 0f)
			{
				p.Reverse();
			}
		}

		private static Vector2 Centroid(List<Vector2> p)
		{
			float area = SignedArea(p);
			// A degenerate outline has no area-weighted centroid, so the vertex average is used;
			// Max avoids dividing by zero on an empty list.
			if (Mathf.Abs(area) < 1E-09f)
			{
				Vector2 sum = Vector2.zero;
				for (int i = 0; i < p.Count; i++)
				{
					sum += p[i];
				}
				return sum / Mathf.Max(1, p.Count);
			}
			float cx = 0f;
			float cy = 0f;
			int count = p.Count;
			for (int j = 0; j < count; j++)
			{
				Vector2 a = p[j];
				Vector2 b = p[(j + 1) % count];
				float cross = a.x * b.y - b.x * a.y;
				cx += (a.x + b.x) * cross;
				cy += (a.y + b.y) * cross;
			}
			return new Vector2(cx / (6f * area), cy / (6f * area));
		}

		private static bool IsStarShaped(List<Vector2> p, Vector2 c)
		{
			int count = p.Count;
			for (int i = 0; i < count; i++)
			{
				Vector2 a = p[i];
				Vector2 edge = p[(i + 1) % count] - a;
				Vector2 toC = c - a;
				// For a counter-clockwise outline the centroid must lie strictly left of every
				// edge; a zero cross product, with the centroid on an edge's line, also fails.
				if (edge.x * toC.y - edge.y * toC.x <= 0f)
				{
					return false;
				}
			}
			return true;
		}

		private static Vector3 OutwardNormal(List<Vector2> p, int i)
		{
			int count = p.Count;
			Vector2 prev = p[(i + count - 1) % count];
			Vector2 cur = p[i];
			Vector2 next = p[(i + 1) % count];
			Vector2 edgeIn = cur - prev;
			Vector2 edgeOut = next - cur;
			// (y, -x) is the right-hand perpendicular, which points outward for a
			// counter-clockwise outline.
			Vector2 nIn = new Vector2(edgeIn.y, -edgeIn.x).normalized;
			Vector2 nOut = new Vector2(edgeOut.y, -edgeOut.x).normalized;
			Vector2 n = nIn + nOut;
			// The two normals cancel at a spike that folds back on itself; the outgoing edge's
			// normal is used then, or +x when that is degenerate too.
			if (n.sqrMagnitude < 1E-10f)
			{
				n = nOut.sqrMagnitude > 1E-10f ? nOut : Vector2.right;
			}
			n = n.normalized;
			return new Vector3(n.x, n.y, 0f);
		}
	}
}

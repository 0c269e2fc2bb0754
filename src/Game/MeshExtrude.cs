using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
	public static class MeshExtrude
	{
		/// <summary>
		/// Builds a domed front, a flat back and straight side walls from a pixel outline.
		/// Degenerate or non-star-shaped outlines fall back to a flat polygon.
		/// </summary>
		public static Mesh BuildPrism(IList<Vector2> pixelContour, Color color, float thickness, float domeAmount = 1f, string name = "Prism", int rings = 3)
		{
			List<Vector2> list = ToWorldFlat(pixelContour);
			if (list == null || list.Count < 3)
			{
				return MeshShapes.BuildFilledPolygon(pixelContour, color, name);
			}
			// Winding must be counter-clockwise because both the star test and the triangle order
			// below assume it.
			MakeCounterClockwise(list);
			Vector2 c = Centroid(list);
			// Every ring is the outline shrunk toward c, so c must see every edge or the rings
			// would cross.
			if (!IsStarShaped(list, c))
			{
				Debug.LogWarning("MeshExtrude: контур «" + name + "» не звёздчатый относительно центроида, выдавливание пропущено.");
				return MeshShapes.BuildFilledPolygon(pixelContour, color, name);
			}
			rings = Mathf.Max(1, rings);
			domeAmount = Mathf.Clamp01(domeAmount);
			float num = thickness * 0.5f;
			int count = list.Count;
			Color vertex = GameMaterials.Vertex(color);
			List<Vector3> list2 = new List<Vector3>(count * (rings + 3) + 2);
			List<Vector3> list3 = new List<Vector3>(list2.Capacity);
			List<Color> list4 = new List<Color>(list2.Capacity);
			List<int> list5 = new List<int>(count * (rings + 2) * 6);
			int[] array = new int[rings + 1];
			for (int i = 0; i < rings; i++)
			{
				// Ring 0 is the full outline, leaning fully sideways when domeAmount is 1; later
				// rings shrink and their normals turn toward -z.
				float num2 = 1f - (float)i / (float)rings;
				float num3 = num2 * 3.14159274f * 0.5f * domeAmount;
				float num4 = Mathf.Sin(num3);
				float num5 = Mathf.Cos(num3);
				array[i] = list2.Count;
				for (int j = 0; j < count; j++)
				{
					Vector2 vector = list[j] - c;
					Vector2 normalized = ((!(vector.sqrMagnitude > 1E-12f)) ? Vector2.right : vector.normalized);
					// All dome rings stay on the z = -thickness/2 plane; only the normals fake the
					// curvature.
					list2.Add(new Vector3(c.x + vector.x * num2, c.y + vector.y * num2, 0f - num));
					list3.Add(new Vector3(normalized.x * num4, normalized.y * num4, 0f - num5));
					list4.Add(vertex);
				}
			}
			array[rings] = list2.Count;
			list2.Add(new Vector3(c.x, c.y, 0f - num));
			list3.Add(Vector3.back);
			list4.Add(vertex);
			for (int k = 0; k < rings; k++)
			{
				int num6 = array[k];
				int num7 = array[k + 1];
				bool flag = k + 1 == rings;
				for (int l = 0; l < count; l++)
				{
					int num8 = (l + 1) % count;
					int num9 = num6 + l;
					int num10 = num6 + num8;
					// The last ring closes onto the single centre vertex, so it needs one triangle
					// per edge instead of a quad.
					int num11 = (flag ? num7 : (num7 + l));
					int num12 = (flag ? num7 : (num7 + num8));
					list5.Add(num11);
					list5.Add(num10);
					list5.Add(num9);
					if (!flag)
					{
						list5.Add(num11);
						list5.Add(num12);
						list5.Add(num10);
					}
				}
			}
			int count2 = list2.Count;
			for (int m = 0; m < count; m++)
			{
				list2.Add(new Vector3(list[m].x, list[m].y, num));
				list3.Add(Vector3.forward);
				list4.Add(vertex);
			}
			int count3 = list2.Count;
			list2.Add(new Vector3(c.x, c.y, num));
			list3.Add(Vector3.forward);
			list4.Add(vertex);
			for (int n = 0; n < count; n++)
			{
				int num13 = (n + 1) % count;
				list5.Add(count3);
				list5.Add(count2 + n);
				list5.Add(count2 + num13);
			}
			// Side walls use their own vertices so they get hard edges instead of sharing cap
			// normals.
			int count4 = list2.Count;
			for (int num14 = 0; num14 < count; num14++)
			{
				Vector3 vector2 = OutwardNormal(list, num14);
				list2.Add(new Vector3(list[num14].x, list[num14].y, 0f - num));
				list3.Add(vector2);
				list4.Add(vertex);
			}
			int count5 = list2.Count;
			for (int num15 = 0; num15 < count; num15++)
			{
				Vector3 vector3 = OutwardNormal(list, num15);
				list2.Add(new Vector3(list[num15].x, list[num15].y, num));
				list3.Add(vector3);
				list4.Add(vertex);
			}
			for (int num16 = 0; num16 < count; num16++)
			{
				int num17 = (num16 + 1) % count;
				int num18 = count4 + num16;
				int num19 = count4 + num17;
				int num20 = count5 + num16;
				int num21 = count5 + num17;
				list5.Add(num18);
				list5.Add(num19);
				list5.Add(num21);
				list5.Add(num18);
				list5.Add(num21);
				list5.Add(num20);
			}
			Mesh mesh = new Mesh
			{
				name = name
			};
			// Vertex counts above 65000 need 32-bit indices; 16-bit indices stop at 65535.
			if (list2.Count > 65000)
			{
				mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			}
			mesh.SetVertices(list2);
			mesh.SetNormals(list3);
			mesh.SetColors(list4);
			mesh.SetTriangles(list5, 0);
			// Every UV is constant because the shaders take colour from vertices only.
			Vector2[] array2 = new Vector2[list2.Count];
			for (int num22 = 0; num22 < array2.Length; num22++)
			{
				array2[num22] = new Vector2(0.5f, 0.5f);
			}
			mesh.uv = array2;
			mesh.RecalculateBounds();
			return mesh;
		}

		private static List<Vector2> ToWorldFlat(IList<Vector2> pixelContour)
		{
			if (pixelContour == null)
			{
				return null;
			}
			List<Vector2> list = new List<Vector2>(pixelContour.Count);
			for (int i = 0; i < pixelContour.Count; i++)
			{
				// 100 pixels make one unit, and y is flipped because pixel y grows downward.
				Vector2 vector = new Vector2(pixelContour[i].x / 100f, (0f - pixelContour[i].y) / 100f);
				if (list.Count > 0 && (list[list.Count - 1] - vector).sqrMagnitude < 1E-10f)
				{
					continue;
				}
				list.Add(vector);
			}
			// Drops a closing point that repeats the first one, so the outline has no zero-length
			// edge.
			while (list.Count > 2 && (list[list.Count - 1] - list[0]).sqrMagnitude < 1E-10f)
			{
				list.RemoveAt(list.Count - 1);
			}
			return list;
		}

		private static float SignedArea(List<Vector2> p)
		{
			float num = 0f;
			int count = p.Count;
			for (int i = 0; i < count; i++)
			{
				Vector2 vector = p[i];
				Vector2 vector2 = p[(i + 1) % count];
				num += vector.x * vector2.y - vector2.x * vector.y;
			}
			return num * 0.5f;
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
			float num = SignedArea(p);
			// Near-zero area falls back to the vertex average so the area formula never divides by
			// about zero.
			if (Mathf.Abs(num) < 1E-09f)
			{
				Vector2 vector = Vector2.zero;
				for (int i = 0; i < p.Count; i++)
				{
					vector += p[i];
				}
				return vector / Mathf.Max(1, p.Count);
			}
			float num2 = 0f;
			float num3 = 0f;
			int count = p.Count;
			for (int j = 0; j < count; j++)
			{
				Vector2 vector2 = p[j];
				Vector2 vector3 = p[(j + 1) % count];
				float num4 = vector2.x * vector3.y - vector3.x * vector2.y;
				num2 += (vector2.x + vector3.x) * num4;
				num3 += (vector2.y + vector3.y) * num4;
			}
			return new Vector2(num2 / (6f * num), num3 / (6f * num));
		}

		private static bool IsStarShaped(List<Vector2> p, Vector2 c)
		{
			int count = p.Count;
			for (int i = 0; i < count; i++)
			{
				Vector2 vector = p[i];
				Vector2 vector2 = p[(i + 1) % count] - vector;
				Vector2 vector3 = c - vector;
				// Zero counts as a failure, so c lying on an edge's line also rejects the outline.
				if (vector2.x * vector3.y - vector2.y * vector3.x <= 0f)
				{
					return false;
				}
			}
			return true;
		}

		private static Vector3 OutwardNormal(List<Vector2> p, int i)
		{
			int count = p.Count;
			Vector2 vector = p[(i + count - 1) % count];
			Vector2 vector2 = p[i];
			Vector2 vector3 = p[(i + 1) % count];
			Vector2 vector4 = vector2 - vector;
			Vector2 vector5 = vector3 - vector2;
			Vector2 normalized = new Vector2(vector4.y, 0f - vector4.x).normalized;
			Vector2 normalized2 = new Vector2(vector5.y, 0f - vector5.x).normalized;
			Vector2 vector6 = normalized + normalized2;
			// Opposite edge normals cancel at a spike; the next edge's normal is used instead.
			if (vector6.sqrMagnitude < 1E-10f)
			{
				vector6 = ((!(normalized2.sqrMagnitude > 1E-10f)) ? Vector2.right : normalized2);
			}
			vector6 = vector6.normalized;
			return new Vector3(vector6.x, vector6.y, 0f);
		}
	}
}

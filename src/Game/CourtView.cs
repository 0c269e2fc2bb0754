/*
 * Builds the court for one arena: a floor quad, a back sky wall, arena-specific decoration and the
 * net, all under a single Geometry object. SetArena is the entry point and calls Rebuild, which
 * discards the previous Geometry and recreates each piece in turn. Between rebuilds the only state
 * kept is the current arena and the root transform. Floor and sky share one haze colour mixed from
 * the arena palette. Decorations are laid out in a 1920×1080 pixel frame and then moved to a fixed
 * backdrop depth.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
	public class CourtView : MonoBehaviour
	{
		/// <summary>
		/// Arena currently built. The first SetArena call always rebuilds, whatever this value is,
		/// because _root is still null then.
		/// </summary>
		private Arena _arena = (Arena)(-1);
		/// <summary>
		/// Root of every generated mesh, so destroying it removes the whole court at once.
		/// </summary>
		private Transform _root;
		/// <summary>
		/// Height above the floor over which the sky fades out of the haze colour.
		/// </summary>
		private const float HazeSpan = 2f;
		/// <summary>
		/// Largest share of haze at the foot of the sky (60%); FloorHaze is the largest share on
		/// the floor (30%).
		/// </summary>
		private const float SkyHaze = 0.6f;
		private const float FloorHaze = 0.3f;

		/// <summary>
		/// Creates an empty Court object, at the scene root when parent is null; nothing is built
		/// until SetArena is called.
		/// </summary>
		public static CourtView Create(Transform parent)
		{
			GameObject go = new GameObject("Court");
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			return go.AddComponent<CourtView>();
		}

		public void SetArena(Arena arena)
		{
			// Skips the rebuild when the same arena is asked for and the geometry still exists; if
			// the root was destroyed elsewhere, the arena is built again.
			if (_arena == arena && _root != null)
			{
				return;
			}
			_arena = arena;
			Rebuild();
		}

		private void Rebuild()
		{
			if (_root != null)
			{
				// Object.Destroy takes effect at the end of the frame, so old and new geometry
				// coexist briefly, while _root switches to the new object at once.
				Object.Destroy(_root.gameObject);
			}
			GameObject geometry = new GameObject("Geometry");
			geometry.transform.SetParent(transform, false);
			_root = geometry.transform;
			ArenaData.PaletteOf(_arena, out var sky, out var ground);
			BuildFloor(ground, sky);
			BuildSky(sky, ground);
			// The horizon row is rounded to a whole pixel; stars use it as their exclusive lower
			// row bound.
			BuildDeco(Mathf.RoundToInt(PixelSpace.HorizonPixelY));
			BuildNet();
		}

		private void BuildFloor(Color ground, Color sky)
		{
			// The floor sits 0.01 below FloorY, so anything placed exactly on the floor plane lies
			// in front of it in depth.
			float y = PixelSpace.FloorY - 0.01f;
			float nearZ = PixelSpace.Z.FloorNear;
			float farZ = PixelSpace.Z.FloorFar;
			// Both the near and the far edge use the margin computed at the far depth.
			float margin = SideMargin(farZ);
			Color haze = HazeColor(sky, ground);
			Mesh mesh = MeshShapes.BuildGradientQuad(new Vector3(-margin, y, nearZ), new Vector3(-margin, y, farZ), new Vector3(margin, y, farZ), new Vector3(margin, y, nearZ), Vector3.up, 32, (float t) =>
			{
				// Only the last quarter of the gradient parameter is hazed. At t=0.875, s=0.5, so
				// the colour moves 0.5²×0.3 = 7.5% toward haze; at t=1 it moves 30%.
				float s = Mathf.InverseLerp(0.75f, 1f, t);
				return Color.Lerp(ground, haze, s * s * FloorHaze);
			}, "Floor");
			GameObject go = GameMaterials.NewMeshObject("Floor", _root, mesh, 0, MeshStyle.Backdrop);
			go.transform.position = Vector3.zero;
		}

		private void BuildSky(Color sky, Color ground)
		{
			float z = PixelSpace.Z.SkyWall;
			float margin = SideMargin(z);
			float bottom = PixelSpace.FloorY - 3f;
			float top = 3f + 2.4f * PixelSpace.DepthScale(z) + 3f;
			Color haze = HazeColor(sky, ground);
			Color zenith = ZenithColor(sky);
			float floorY = PixelSpace.FloorY;
			// Clamped so that a top at or below the floor cannot cause a division by zero.
			float span = Mathf.Max(0.001f, top - floorY);
			Mesh mesh = MeshShapes.BuildGradientQuad(new Vector3(-margin, bottom, z), new Vector3(-margin, top, z), new Vector3(margin, top, z), new Vector3(margin, bottom, z), Vector3.back, 24, (float t) =>
			{
				// Maps t back to a world height, so the colour depends on height above the floor.
				// Below the floor t2 is 0 and fade is 1, which gives sky mixed 60% with haze. At 1
				// unit above, fade is 0.5 and the haze share is 0.25×0.6 = 15%. From 2 units up
				// there is no haze, only the smoothstep toward the zenith colour.
				float y = Mathf.Lerp(bottom, top, t);
				float t2 = Mathf.Clamp01((y - floorY) / span);
				Color a = Color.Lerp(sky, zenith, Mathf.SmoothStep(0f, 1f, t2));
				float fade = 1f - Mathf.Clamp01((y - floorY) / HazeSpan);
				return Color.Lerp(a, haze, fade * fade * SkyHaze);
			}, "Sky");
			GameObject go = GameMaterials.NewMeshObject("Sky", _root, mesh, 0, MeshStyle.Flat);
			go.transform.position = Vector3.zero;
		}

		private static Color HazeColor(Color sky, Color ground)
		{
			// Moves the sky colour 28% toward the ground colour, then 22% toward white.
			return Color.Lerp(Color.Lerp(sky, ground, 0.28f), Color.white, 0.22f);
		}

		private static Color ZenithColor(Color sky)
		{
			// Scales red, green and blue by 0.82, 0.86 and 0.94, which darkens the colour and
			// leaves blue relatively strongest; alpha is forced to 1.
			return new Color(sky.r * 0.82f, sky.g * 0.86f, sky.b * 0.94f, 1f);
		}

		private static float SideMargin(float z)
		{
			// Screen half-width scaled to depth z, then enlarged by half again.
			return PixelSpace.HalfWidthUnits * PixelSpace.DepthScale(z) * 1.5f;
		}

		private void BuildDeco(int horizonY)
		{
			switch (_arena)
			{
			// Arenas without a case of their own get no decoration.
			default:
				return;
			case Arena.Beach:
			{
				Color cloudColor = new Color(248f / 255f, 251f / 255f, 253f / 255f, 1f);
				int cx = 1574;
				int cy = 237;
				// Each row holds an x offset, a y offset and a radius in pixels. All three pass
				// through GameConfig.S, and the offsets are added to the cloud centre.
				int[,] rightCloud = new int[5, 3]
				{
					{ -58, 6, 30 },
					{ 0, -4, 40 },
					{ 58, 4, 32 },
					{ 18, -22, 26 },
					{ -24, -18, 24 }
				};
				for (int j = 0; j < rightCloud.GetLength(0); j++)
				{
					AddDecoCircle(cloudColor, cx + GameConfig.S(rightCloud[j, 0]), cy + GameConfig.S(rightCloud[j, 1]), GameConfig.S(rightCloud[j, 2]), "Cloud");
				}
				cx = 307;
				cy = 237;
				int[,] leftCloud = new int[4, 3]
				{
					{ -42, 4, 22 },
					{ 0, -2, 30 },
					{ 42, 3, 24 },
					{ 12, -18, 20 }
				};
				for (int k = 0; k < leftCloud.GetLength(0); k++)
				{
					AddDecoCircle(cloudColor, cx + GameConfig.S(leftCloud[k, 0]), cy + GameConfig.S(leftCloud[k, 1]), GameConfig.S(leftCloud[k, 2]), "Cloud");
				}
				break;
			}
			case Arena.Arctic:
			{
				Color mountainColor = new Color(245f / 255f, 249f / 255f, 252f / 255f, 1f);
				// Rows hold centre x and base width as fractions of 1920 and height as a fraction
				// of 1080. The first row gives cx 384, base 576 and height 367 pixels.
				float[,] mountains = new float[3, 3]
				{
					{ 0.2f, 0.3f, 0.34f },
					{ 0.5f, 0.36f, 0.42f },
					{ 0.82f, 0.28f, 0.28f }
				};
				for (int l = 0; l < mountains.GetLength(0); l++)
				{
					int cx = (int)(1920f * mountains[l, 0]);
					int baseWidth = (int)(1920f * mountains[l, 1]);
					int height = (int)(1080f * mountains[l, 2]);
					List<Vector2> outline = new List<Vector2>();
					// A triangle whose base lies on local y 0 and whose apex is at -height;
					// PlaceOnBackdrop then puts that base on the horizon row.
					outline.Add(new Vector2(-baseWidth / 2, 0f));
					outline.Add(new Vector2(0f, -height));
					outline.Add(new Vector2(baseWidth / 2, 0f));
					Mesh mesh = MeshShapes.BuildFilledPolygon(outline, mountainColor, "Mountain");
					GameObject mountain = GameMaterials.NewMeshObject("Mountain", _root, mesh, 0, MeshStyle.Flat);
					PlaceOnBackdrop(mountain, cx, horizonY);
				}
				break;
			}
			case Arena.Space:
			{
				Color starColor = new Color(245f / 255f, 240f / 255f, 250f / 255f, 1f);
				// The fixed seed yields the same star field on every rebuild.
				System.Random random = new System.Random(1337);
				for (int i = 0; i < 80; i++)
				{
					int cx = random.Next(0, 1920);
					int cy = random.Next(0, horizonY);
					// Next(0, 4) returns 0 to 3, so about one star in four gets radius 2.
					int r = random.Next(0, 4) == 3 ? 2 : 1;
					AddDecoCircle(starColor, cx, cy, r, "Star", 8);
				}
				break;
			}
			}
		}

		private void BuildNet()
		{
			// The pole length is the pixel distance from ground to net top, converted to world
			// length.
			float height = PixelSpace.Len(GameConfig.GROUND_FOOT_Y - GameConfig.NET_TOP_Y);
			float radius = PixelSpace.Len(GameConfig.NET_WIDTH / 2f);
			Mesh mesh = MeshRevolve.BuildCylinderY(Palette.NET_COLOR, radius, height, 20, false, false, "NetPole");
			GameObject pole = GameMaterials.NewMeshObject("NetPole", _root, mesh, 0, MeshStyle.Solid);
			pole.transform.position = PixelSpace.ToWorld(GameConfig.NET_X, GameConfig.GROUND_FOOT_Y);
			// A sphere at the net-top position caps the pole.
			Mesh capMesh = MeshRevolve.BuildSphere(Palette.NET_COLOR, PixelSpace.Len(GameConfig.S(6f)), 12, 24, "NetCap");
			GameObject cap = GameMaterials.NewMeshObject("NetCap", _root, capMesh, 0, MeshStyle.Solid);
			cap.transform.position = PixelSpace.ToWorld(GameConfig.NET_X, GameConfig.NET_TOP_Y);
		}

		private void AddDecoCircle(Color color, float cx, float cy, float r, string name, int segments = 48)
		{
			Mesh mesh = MeshShapes.BuildCircle(color, r, segments);
			GameObject go = GameMaterials.NewMeshObject(name, _root, mesh, 0, MeshStyle.Flat);
			PlaceOnBackdrop(go, cx, cy);
		}

		private void PlaceOnBackdrop(GameObject go, float px, float py)
		{
			float z = PixelSpace.Z.ArenaDeco;
			go.transform.position = PixelSpace.ToDepth(px, py, z);
			// Scale uses the same depth factor as the position, at the decoration depth.
			go.transform.localScale = Vector3.one * PixelSpace.DepthScale(z);
		}
	}
}

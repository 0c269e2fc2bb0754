using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
	/// <summary>
	/// Owns one "Geometry" child holding all scenery meshes; changing the arena destroys and
	/// rebuilds that whole child.
	/// </summary>
	public class CourtView : MonoBehaviour
	{
		/// <summary>
		/// Starts as an out-of-range value so the first SetArena call never matches it and always
		/// builds.
		/// </summary>
		private Arena _arena = (Arena)(-1);
		private Transform _root;
		private const float HazeSpan = 2f;
		private const float SkyHaze = 0.6f;
		private const float FloorHaze = 0.3f;

		public static CourtView Create(Transform parent)
		{
			GameObject gameObject = new GameObject("Court");
			if (parent != null)
			{
				gameObject.transform.SetParent(parent, false);
			}
			return gameObject.AddComponent<CourtView>();
		}

		public void SetArena(Arena arena)
		{
			// Skips the rebuild only when the arena is unchanged and geometry still exists, so a
			// destroyed root gets rebuilt even for the same arena.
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
				// Destroy is deferred to end of frame, so old and new geometry coexist for that
				// frame; _root is reassigned at once, so the old child is never touched again.
				Object.Destroy(_root.gameObject);
			}
			GameObject gameObject = new GameObject("Geometry");
			gameObject.transform.SetParent(base.transform, false);
			_root = gameObject.transform;
			ArenaData.PaletteOf(_arena, out var sky, out var ground);
			BuildFloor(ground, sky);
			BuildSky(sky, ground);
			BuildDeco(Mathf.RoundToInt(PixelSpace.HorizonPixelY));
			BuildNet();
		}

		private void BuildFloor(Color ground, Color sky)
		{
			// Sits just below the floor plane so objects resting at FloorY are not z-fighting with
			// it.
			float y = PixelSpace.FloorY - 0.01f;
			float nearZ = -6f;
			float farZ = PixelSpace.Z.FloorFar;
			float margin = SideMargin(farZ);
			Color haze = HazeColor(sky, ground);
			Mesh mesh = MeshShapes.BuildGradientQuad(new Vector3(-margin, y, nearZ), new Vector3(-margin, y, farZ), new Vector3(margin, y, farZ), new Vector3(margin, y, nearZ), Vector3.up, 32, (float t) =>
			{
				// Haze only enters over the farthest quarter of the floor: at t = 0.875, s = 0.5
				// and the blend is 0.25 * 0.3 = 0.075.
				float s = Mathf.InverseLerp(0.75f, 1f, t);
				return Color.Lerp(ground, haze, s * s * FloorHaze);
			}, "Floor");
			GameObject gameObject = GameMaterials.NewMeshObject("Floor", _root, mesh, 0, MeshStyle.Backdrop);
			gameObject.transform.position = Vector3.zero;
		}

		private void BuildSky(Color sky, Color ground)
		{
			float z = PixelSpace.Z.SkyWall;
			float margin = SideMargin(z);
			// The quad starts 3 units below the floor so the sky wall still covers the gap behind
			// the floor's far edge.
			float num = PixelSpace.FloorY - 3f;
			float num2 = 3f + 2.4f * PixelSpace.DepthScale(z) + 3f;
			Color haze = HazeColor(sky, ground);
			Color zenith = ZenithColor(sky);
			float y = PixelSpace.FloorY;
			// Clamped so a degenerate height can never divide by zero in the gradient below.
			float span = Mathf.Max(0.001f, num2 - y);
			Mesh mesh = MeshShapes.BuildGradientQuad(new Vector3(-margin, num, z), new Vector3(-margin, num2, z), new Vector3(margin, num2, z), new Vector3(margin, num, z), Vector3.back, 24, delegate(float t)
			{
				float y2 = Mathf.Lerp(num, num2, t);
				float t2 = Mathf.Clamp01((y2 - y) / span);
				Color a = Color.Lerp(sky, zenith, Mathf.SmoothStep(0f, 1f, t2));
				// Haze is strongest at floor height and fades out over HazeSpan units above it;
				// below the floor it stays at full SkyHaze.
				float num3 = 1f - Mathf.Clamp01((y2 - y) / HazeSpan);
				return Color.Lerp(a, haze, num3 * num3 * SkyHaze);
			}, "Sky");
			GameObject gameObject = GameMaterials.NewMeshObject("Sky", _root, mesh, 0, MeshStyle.Flat);
			gameObject.transform.position = Vector3.zero;
		}

		private static Color HazeColor(Color sky, Color ground)
		{
			return Color.Lerp(Color.Lerp(sky, ground, 0.28f), Color.white, 0.22f);
		}

		private static Color ZenithColor(Color sky)
		{
			return new Color(sky.r * 0.82f, sky.g * 0.86f, sky.b * 0.94f, 1f);
		}

		private static float SideMargin(float z)
		{
			// Widens the half-width by depth scale so the quad still reaches the screen edges at
			// that depth, with 50% extra.
			return 9.6f * PixelSpace.DepthScale(z) * 1.5f;
		}

		private void BuildDeco(int horizonY)
		{
			Arena arena = _arena;
			switch (arena)
			{
			default:
				return;
			case Arena.Beach:
			{
				Color color3 = new Color(248f / 255f, 251f / 255f, 253f / 255f, 1f);
				// Cloud cluster centres are in pixel coordinates; offsets and radii go through
				// GameConfig.S but the centres do not.
				int num3 = 1574;
				int num4 = 237;
				int[,] array2 = new int[5, 3]
				{
					{ -58, 6, 30 },
					{ 0, -4, 40 },
					{ 58, 4, 32 },
					{ 18, -22, 26 },
					{ -24, -18, 24 }
				};
				for (int j = 0; j < array2.GetLength(0); j++)
				{
					AddDecoCircle(color3, num3 + GameConfig.S(array2[j, 0]), num4 + GameConfig.S(array2[j, 1]), GameConfig.S(array2[j, 2]), "Cloud");
				}
				num3 = 307;
				num4 = 237;
				int[,] array3 = new int[4, 3]
				{
					{ -42, 4, 22 },
					{ 0, -2, 30 },
					{ 42, 3, 24 },
					{ 12, -18, 20 }
				};
				for (int k = 0; k < array3.GetLength(0); k++)
				{
					AddDecoCircle(color3, num3 + GameConfig.S(array3[k, 0]), num4 + GameConfig.S(array3[k, 1]), GameConfig.S(array3[k, 2]), "Cloud");
				}
				break;
			}
			case Arena.Arctic:
			{
				Color color = new Color(49f / 51f, 249f / 255f, 252f / 255f, 1f);
				float[,] array = new float[3, 3]
				{
					{ 0.2f, 0.3f, 0.34f },
					{ 0.5f, 0.36f, 0.42f },
					{ 0.82f, 0.28f, 0.28f }
				};
				for (int l = 0; l < array.GetLength(0); l++)
				{
					// Columns are centre x and base width as fractions of 1920, and height as a
					// fraction of 1080.
					int num5 = (int)(1920f * array[l, 0]);
					int num6 = (int)(1920f * array[l, 1]);
					int num7 = (int)(1080f * array[l, 2]);
					List<Vector2> list = new List<Vector2>();
					list.Add(new Vector2(-num6 / 2, 0f));
					// Negative y points up in pixel space, so the apex sits above the base placed
					// on the horizon.
					list.Add(new Vector2(0f, -num7));
					list.Add(new Vector2(num6 / 2, 0f));
					Mesh mesh = MeshShapes.BuildFilledPolygon(list, color, "Mountain");
					GameObject obj = GameMaterials.NewMeshObject("Mountain", _root, mesh, 0, MeshStyle.Flat);
					PlaceOnBackdrop(obj, num5, horizonY);
				}
				break;
			}
			case Arena.Space:
			{
				Color color2 = new Color(49f / 51f, 16f / 17f, 50f / 51f, 1f);
				// Fixed seed keeps the star layout identical on every rebuild.
				System.Random random = new System.Random(1337);
				for (int i = 0; i < 80; i++)
				{
					int cx = random.Next(0, 1920);
					int cy = random.Next(0, horizonY);
					// About one star in four gets radius 2.
					int r = ((random.Next(0, 4) == 3) ? 2 : 1);
					AddDecoCircle(color2, cx, cy, r, "Star", 8);
				}
				break;
			}
			}
		}

		private void BuildNet()
		{
			float len = PixelSpace.Len(GameConfig.GROUND_FOOT_Y - GameConfig.NET_TOP_Y);
			float len2 = PixelSpace.Len(GameConfig.NET_WIDTH / 2f);
			Mesh mesh = MeshRevolve.BuildCylinderY(Palette.NET_COLOR, len2, len, 20, false, false, "NetPole");
			GameObject obj = GameMaterials.NewMeshObject("NetPole", _root, mesh, 0, MeshStyle.Solid);
			// The pole mesh is placed at the ground foot point; its height spans from there to the
			// net top.
			obj.transform.position = PixelSpace.ToWorld(GameConfig.NET_X, GameConfig.GROUND_FOOT_Y);
			Mesh mesh2 = MeshRevolve.BuildSphere(Palette.NET_COLOR, PixelSpace.Len(GameConfig.S(6f)), 12, 24, "NetCap");
			GameObject obj2 = GameMaterials.NewMeshObject("NetCap", _root, mesh2, 0, MeshStyle.Solid);
			obj2.transform.position = PixelSpace.ToWorld(GameConfig.NET_X, GameConfig.NET_TOP_Y);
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
			go.transform.localScale = Vector3.one * PixelSpace.DepthScale(z);
		}
	}
}

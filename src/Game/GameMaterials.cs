/*
 * Lazily creates and caches the shared materials for generated meshes, and attaches the right one
 * to each new mesh object. Lit comes from a custom shader. Backdrop copies Lit with specular and
 * rim strength set to zero. Flat copies Backdrop and enables the _RECEIVE_SHADOWS_OFF keyword.
 * VertexColor is a separate unlit material, also used as Lit's fallback. NewMeshObject maps a
 * MeshStyle to one of these and sets the shadow, probe and motion-vector flags to match.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Volleyball.Game
{
	public static class GameMaterials
	{
		/// <summary>
		/// Ring counts for MeshExtrude.BuildPrism: one ring for a flat face, more for a rounded one.
		/// </summary>
		public const int RimConcave = 1;
		public const int RimRound = 4;

		private static Material _lit;
		private static Material _backdrop;
		private static Material _flat;
		private static Material _vertexColor;

		/// <summary>
		/// Mesh vertex colours reach shaders as stored, so in a linear-colour project they are
		/// converted here to keep the same on-screen colour.
		/// </summary>
		public static Color Vertex(Color c)
		{
			if (QualitySettings.activeColorSpace != ColorSpace.Linear)
			{
				return c;
			}
			return c.linear;
		}

		public static Material Lit
		{
			get
			{
				if (_lit == null)
				{
					Shader shader = Shader.Find("Volleyball/VertexColorLit");
					if (shader == null)
					{
						Debug.LogWarning("GameMaterials: шейдер Volleyball/VertexColorLit не найден, откатываюсь на unlit. Добавьте его в Always Included Shaders.");
						// The fallback is not stored in _lit, so the shader lookup and the warning
						// repeat on every access.
						return VertexColor;
					}
					_lit = new Material(shader)
					{
						name = "VolleyballLit"
					};
				}
				return _lit;
			}
		}

		public static Material Backdrop
		{
			get
			{
				if (_backdrop == null)
				{
					Material lit = Lit;
					// Without the custom properties, Lit's result (possibly the unlit fallback) is
					// returned unchanged and nothing is cached.
					if (lit == null || !lit.HasProperty("_SpecStrength"))
					{
						return lit;
					}
					_backdrop = new Material(lit)
					{
						name = "VolleyballBackdrop"
					};
					_backdrop.SetFloat("_SpecStrength", 0f);
					_backdrop.SetFloat("_RimStrength", 0f);
				}
				return _backdrop;
			}
		}

		public static Material Flat
		{
			get
			{
				if (_flat == null)
				{
					Material backdrop = Backdrop;
					if (backdrop == null)
					{
						return null;
					}
					_flat = new Material(backdrop)
					{
						name = "VolleyballFlat"
					};
					_flat.EnableKeyword("_RECEIVE_SHADOWS_OFF");
				}
				return _flat;
			}
		}

		public static Material VertexColor
		{
			get
			{
				if (_vertexColor == null)
				{
					// Tries three shaders in order and keeps the first one found.
					Shader shader = Shader.Find("Sprites/Default");
					if (shader == null)
					{
						shader = Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default");
					}
					if (shader == null)
					{
						shader = Shader.Find("Unlit/Color");
					}
					if (shader == null)
					{
						Debug.LogError("GameMaterials: не найден ни один подходящий шейдер. Добавьте Sprites/Default в Always Included Shaders.");
						// When none is found, null is returned and NewMeshObject assigns no
						// material.
						return null;
					}
					_vertexColor = new Material(shader)
					{
						name = "VolleyballVertexColor"
					};
					if (_vertexColor.HasProperty("_Color"))
					{
						_vertexColor.color = Color.white;
					}
				}
				return _vertexColor;
			}
		}

		public static GameObject NewMeshObject(string name, Transform parent, Mesh mesh, int sortingOrder = 0, MeshStyle style = MeshStyle.Solid)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			switch (style)
			{
			case MeshStyle.Additive:
				renderer.sharedMaterial = VertexColor;
				break;
			case MeshStyle.Solid:
				renderer.sharedMaterial = Lit;
				break;
			case MeshStyle.Flat:
				renderer.sharedMaterial = Flat;
				break;
			// Backdrop and any other style land here.
			default:
				renderer.sharedMaterial = Backdrop;
				break;
			}
			// Only Solid casts shadows; Solid and Backdrop receive them, while Flat and Additive
			// do neither.
			renderer.shadowCastingMode = style == MeshStyle.Solid ? ShadowCastingMode.On : ShadowCastingMode.Off;
			renderer.receiveShadows = style == MeshStyle.Solid || style == MeshStyle.Backdrop;
			renderer.lightProbeUsage = LightProbeUsage.Off;
			renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
			renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
			renderer.sortingOrder = sortingOrder;
			return go;
		}
	}
}

/*
 * Replaces a camera's projection with an off-centre perspective frustum whose visible height at
 * the PixelSpace camera distance matches the OrthoSize framing, shifted by the camera height. The
 * frustum is reapplied on Awake, on OnEnable and whenever the aspect ratio changes, in the editor
 * as well as in play mode.
 */
using UnityEngine;

namespace Volleyball.Game
{
	[RequireComponent(typeof(Camera))]
	[DisallowMultipleComponent]
	[ExecuteAlways]
	public class DioramaCamera : MonoBehaviour
	{
		private Camera _cam;
		private float _appliedAspect = -1f;

		private void Awake()
		{
			Apply();
		}

		private void OnEnable()
		{
			Apply();
		}

		private void LateUpdate()
		{
			if (!Mathf.Approximately(CurrentAspect(), _appliedAspect))
			{
				Apply();
			}
		}

		private float CurrentAspect()
		{
			if (_cam == null)
			{
				_cam = GetComponent<Camera>();
			}
			if (_cam == null)
			{
				// With no Camera, a 16:9 aspect is assumed.
				return 1920f / 1080f;
			}
			return _cam.aspect;
		}

		public void Apply()
		{
			if (_cam == null)
			{
				_cam = GetComponent<Camera>();
			}
			if (_cam != null)
			{
				float aspect = _cam.aspect;
				_cam.orthographic = false;
				_cam.fieldOfView = PixelSpace.Cam.Fov;
				_cam.nearClipPlane = PixelSpace.Cam.Near;
				_cam.farClipPlane = PixelSpace.Cam.Far;
				float halfWidth = PixelSpace.OrthoSize * aspect;
				float shiftY = PixelSpace.Cam.Height;
				float nearScale = PixelSpace.Cam.Near / PixelSpace.Cam.Dist;
				// Extents are defined at distance Dist and multiplied by Near/Dist to land on the
				// near plane. The vertical window moves down by Height: with OrthoSize 5 and
				// Height 1 it spans -6 to 4.
				_cam.projectionMatrix = Matrix4x4.Frustum(-halfWidth * nearScale, halfWidth * nearScale, (-PixelSpace.OrthoSize - shiftY) * nearScale, (PixelSpace.OrthoSize - shiftY) * nearScale, _cam.nearClipPlane, _cam.farClipPlane);
				_appliedAspect = aspect;
			}
		}

		private void OnDisable()
		{
			if (_cam != null)
			{
				_cam.ResetProjectionMatrix();
			}
			// Forces a mismatch, so LateUpdate applies the frustum again if the camera is
			// re-enabled.
			_appliedAspect = -1f;
		}
	}
}

/*
 * Adds a global URP post-processing Volume whose profile is built in code. Create spawns a
 * GameObject and attaches the component. Awake builds depth of field, bloom, colour grading and
 * vignette, marks the profile and its components HideAndDontSave, and hands the profile to the
 * Volume. Because those objects are hidden and unsaved, OnDestroy destroys every component and the
 * profile explicitly.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Volleyball.Game
{
    [DisallowMultipleComponent]
    public class PostFx : MonoBehaviour
    {
        VolumeProfile _profile;

        public static PostFx Create(Transform parent)
        {
            GameObject go = new GameObject("PostFx") { layer = 0 };
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<PostFx>();
        }

        void Awake()
        {
            _profile = ScriptableObject.CreateInstance<VolumeProfile>();
            _profile.name = "VolleyballPostFx";
            _profile.hideFlags = HideFlags.HideAndDontSave;

            BuildDepthOfField();
            BuildBloom();
            BuildColorGrading();
            BuildVignette();
            foreach (VolumeComponent vc in _profile.components)
                if (vc != null) vc.hideFlags = HideFlags.HideAndDontSave;

            Volume vol = gameObject.AddComponent<Volume>();
            vol.isGlobal = true;
            vol.priority = 0f;
            vol.weight   = 1f;
            vol.sharedProfile = _profile;
        }

        void OnDestroy()
        {
            // Guards against destroying twice or before Awake ran.
            if (_profile == null) return;
            foreach (VolumeComponent vc in _profile.components)
                if (vc != null) Destroy(vc);
            Destroy(_profile);
            _profile = null;
        }

        void BuildDepthOfField()
        {
            // Add with false leaves each parameter without an override; Override both sets the
            // value and activates it.
            DepthOfField dof = _profile.Add<DepthOfField>(false);
            dof.mode.Override(DepthOfFieldMode.Gaussian);
            // Distances are Cam.Dist plus a depth: blur starts 1.5 past the z = 0 plane's distance
            // and is full 0.8 past the SkyWall depth.
            dof.gaussianStart.Override(PixelSpace.Cam.Dist + 1.5f);
            dof.gaussianEnd.Override(PixelSpace.Cam.Dist + PixelSpace.Z.SkyWall + 0.8f);
            dof.gaussianMaxRadius.Override(1.1f);
            dof.highQualitySampling.Override(true);
        }

        void BuildBloom()
        {
            Bloom bloom = _profile.Add<Bloom>(false);
            bloom.threshold.Override(0.85f);
            bloom.intensity.Override(0.35f);
            bloom.scatter.Override(0.8f);
            bloom.highQualityFiltering.Override(true);
        }

        void BuildColorGrading()
        {
            WhiteBalance wb = _profile.Add<WhiteBalance>(false);
            wb.temperature.Override(8f);
            wb.tint.Override(0f);
            ColorAdjustments ca = _profile.Add<ColorAdjustments>(false);
            ca.contrast.Override(8f);
            ca.saturation.Override(6f);
            ShadowsMidtonesHighlights sh = _profile.Add<ShadowsMidtonesHighlights>(false);
            // Per-channel RGB multipliers with zero offset: shadows lean slightly blue, highlights
            // slightly warm.
            sh.shadows.Override(new Vector4(0.96f, 0.98f, 1.06f, 0f));
            sh.midtones.Override(new Vector4(1f, 1f, 1f, 0f));
            sh.highlights.Override(new Vector4(1.05f, 1.02f, 0.96f, 0f));
        }

        void BuildVignette()
        {
            Vignette vg = _profile.Add<Vignette>(false);
            vg.intensity.Override(0.22f);
            vg.smoothness.Override(0.6f);
            vg.rounded.Override(false);
        }
    }
}

// Stand-in for URP (UnityEngine.Rendering volumes and UnityEngine.Rendering.Universal, part E2):
// only the members the game calls. Not Unity's code. Settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>A volume setting: a value and whether it overrides.</summary>
    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        T _value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            _value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => _value; set => _value = value; }

        /// <summary>Sets the value and turns the override on.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept at or above min.</summary>
    public class MinFloatParameter : VolumeParameter<float>
    {
        public readonly float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
        }

        public override float value { get => base.value; set => base.value = Math.Max(value, min); }
    }

    /// <summary>A float kept between min and max.</summary>
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public readonly float min, max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => base.value; set => base.value = Math.Clamp(value, min, max); }
    }

    /// <summary>A set of volume parameters (its public VolumeParameter fields).</summary>
    public class VolumeComponent : ScriptableObject
    {
        internal void SetAllOverridesTo(bool state)
        {
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds a new component of type T; overrides turns all its parameters on.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T)
                    throw new InvalidOperationException("Component already exists in the volume");
            T component = ScriptableObject.CreateInstance<T>();
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }

    public class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter gaussianEnd = new MinFloatParameter(30f, 0f);
        public ClampedFloatParameter gaussianMaxRadius = new ClampedFloatParameter(1f, 0.5f, 1.5f);
        public BoolParameter highQualitySampling = new BoolParameter(false);
    }

    public class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public BoolParameter highQualityFiltering = new BoolParameter(false);
    }

    public class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public class ShadowsMidtonesHighlights : VolumeComponent
    {
        /// <summary>
        /// The Vector4 stub's constructor stores nothing, so the numbers given for these defaults
        /// are lost and every value reads back empty, unlike Unity, where they stay readable.
        /// </summary>
        public Vector4Parameter shadows = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter midtones = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter highlights = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }

    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
    }

    /// <summary>URP's per-camera settings the game sets.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added when missing.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}

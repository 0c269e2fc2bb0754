// Stand-in for UnityEngine (math types, part M): only the members the game calls. Not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Float maths in Unity's names.</summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 57.29578f;

        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        /// <summary>Rounds half to even, as Unity (System.Math.Round).</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        /// <summary>Interpolation with t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        /// <summary>Where value lies between a and b, clamped to [0, 1]; 0 when a equals b.</summary>
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        /// <summary>Hermite ease (3t² − 2t³) between from and to, t clamped to [0, 1].</summary>
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        /// <summary>True when a and b differ by less than a relative 1e-6 (or a tiny absolute epsilon).</summary>
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    /// <summary>Axis-aligned rectangle: position (x, y) and size.</summary>
    public struct Rect
    {
        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        /// <summary>Min edges inclusive, max edges exclusive (as Unity).</summary>
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    /// <summary>Unity's random numbers from one System.Random seeded 0, so runs repeat.</summary>
    public static class Random
    {
        private static System.Random _rng = new System.Random(0);

        /// <summary>Re-seeds the generator with 0 (the player calls this between runs).</summary>
        internal static void Reset() => _rng = new System.Random(0);

        /// <summary>A float in [0, 1].</summary>
        public static float value => (float)_rng.NextDouble();

        /// <summary>A float between min and max.</summary>
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);

        /// <summary>An int from min to max, max excluded; min when max is not above min.</summary>
        public static int Range(int min, int max) => max > min ? _rng.Next(min, max) : min;
    }
}

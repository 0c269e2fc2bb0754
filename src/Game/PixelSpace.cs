/*
 * Maps a 1920×1080 pixel layout to Unity world units at 100 pixels per unit, with the screen
 * centre (960, 540) at the origin and Y flipped. Also holds camera constants and depth math.
 * ToDepth scales an offset about the point (0, Cam.Height) by DepthScale(z), and DepthForRow
 * solves for the z where a given world height lands on a pixel row. The Z class gathers the depth
 * layers built from these.
 */
using UnityEngine;

namespace Volleyball.Game
{
    public static class PixelSpace
    {
        public static class Cam
        {
            public const float Dist   = 30f;

            public const float Height = 3f;

            public const float Near = 10f;

            public const float Far  = 60f;

            /// <summary>
            /// At distance Dist the view spans ±OrthoSize vertically: atan(5.4/30) is about 10.2
            /// degrees, giving roughly 20.4.
            /// </summary>
            public static float Fov => 2f * Mathf.Atan(OrthoSize / Dist) * Mathf.Rad2Deg;
        }

        public const float PPU = 100f;

        public const float OrthoSize = 5.4f;

        public const float HalfWidthUnits = OrthoSize * (1920f / 1080f);

        /// <summary>
        /// (960, 540) maps to (0, 0); (1060, 440) maps to (1, 1).
        /// </summary>
        public static Vector3 ToWorld(float px, float py, float z = 0f) =>
            new Vector3((px - 960f) / PPU, (540f - py) / PPU, z);

        public static Vector3 ToWorld(Vector2 p, float z = 0f) => ToWorld(p.x, p.y, z);

        public static readonly float SandTopPixelY = GameConfig.GROUND_Y - GameConfig.S(10f);

        /// <summary>
        /// 1 at z = 0, 2 at z = 30, 0.5 at z = -15.
        /// </summary>
        public static float DepthScale(float z) => (Cam.Dist + z) / Cam.Dist;

        public static Vector3 ToDepth(float px, float py, float z)
        {
            float s  = DepthScale(z);
            float dx = (px - 960f) / PPU;
            float dy = (540f - py) / PPU;
            return new Vector3(dx * s, Cam.Height + (dy - Cam.Height) * s, z);
        }

        public static float FloorY => (540f - GameConfig.GROUND_FOOT_Y) / PPU;

        public static float HorizonPixelY => SandTopPixelY;

        /// <summary>
        /// hb is the z = 0 world height of the row relative to Cam.Height. Solving Height + hb*s =
        /// y gives s, and z = Dist*(s-1). A row at eye height has no solution and returns 0.
        /// </summary>
        public static float DepthForRow(float row, float y)
        {
            float hb = (1f - 2f * row / 1080f) * OrthoSize - Cam.Height;
            if (Mathf.Abs(hb) < 1e-6f) return 0f;
            return Cam.Dist * ((y - Cam.Height) / hb - 1f);
        }

        /// <summary>
        /// Returns the z at which ToDepth's scaling lifts lowestY to FloorY, or 0 if it is already
        /// at or above the floor. The result is negative when both heights lie below Cam.Height.
        /// </summary>
        public static float LiftAboveFloor(float lowestY)
        {
            if (lowestY >= FloorY) return 0f;
            float t = (FloorY - Cam.Height) / (lowestY - Cam.Height);
            return Cam.Dist * (t - 1f);
        }

        public static float Len(float px) => px / PPU;

        public static Vector2 Dir(Vector2 pixelDir) => new Vector2(pixelDir.x, -pixelDir.y);

        public static Vector2 ToPixels(Vector3 world) => new Vector2(world.x * PPU + 960f, 540f - world.y * PPU);

        public static class Z
        {
            /// <summary>
            /// Depth at which the floor height appears on the sand-top pixel row.
            /// </summary>
            public static readonly float SkyWall = DepthForRow(SandTopPixelY, FloorY);

            public const float FloorNear = -6f;

            public static readonly float ArenaDeco = SkyWall - 0.25f;

            public static readonly float FloorFar = SkyWall;

            public const float Net      = 0f;
            public const float Slime    = 0f;
            public const float Ball     = 0f;
            public const float Trail    = 0.45f;
            public const float Particles = -3f;
        }
    }
}

/*
 * Traces the side-swap hop as a straight lerp from start to end plus 4·h·t·(1−t), which is zero at
 * both ends and equals arcHeight at t 0.5.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public static class SideSwap
    {
        public static Vector2 Sample(Vector2 start, Vector2 end, float arcHeight, float t)
        {
            t = Mathf.Clamp01(t);
            var x = Mathf.Lerp(start.x, end.x, t);
            var baseY = Mathf.Lerp(start.y, end.y, t);
            var arcOffset = 4f * arcHeight * t * (1f - t);
            return new Vector2(x, baseY + arcOffset);
        }

        public static bool ShouldSwapBoundsAt(float t) => t >= 1f;
    }
}

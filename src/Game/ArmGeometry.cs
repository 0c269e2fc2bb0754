using UnityEngine;

namespace Volleyball.Game
{
    // Shoulder positions and arm directions of one slime, in pixel space.
    public struct ArmGeometry
    {
        /// <summary>
        /// Pixel-space values; the view converts them to world space when placing arms.
        /// </summary>
        public Vector2 ShoulderL;
        public Vector2 ShoulderR;
        public Vector2 DirL;
        public Vector2 DirR;
        public float Length;
        public float Thickness;
    }
}

/*
 * Mutable value type holding one particle's state as public fields; because it is a struct,
 * assigning it copies every field.
 */
using UnityEngine;

namespace Volleyball.Game
{
    public struct Particle
    {
        public float X;
        public float Y;
        public float Vx;
        public float Vy;
        public float Life;
        public float MaxLife;
        public float Size;
        public Color Color;
    }
}

/*
 * Immutable position and velocity of the ball, replaced as a whole on each step; With copies it
 * and keeps any field passed as null.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public readonly struct BallState
    {
        public readonly Vector2 Position;
        public readonly Vector2 Velocity;

        public BallState(Vector2 position, Vector2 velocity)
        {
            Position = position;
            Velocity = velocity;
        }

        public BallState With(Vector2? position = null, Vector2? velocity = null)
        {
            return new BallState(position ?? Position, velocity ?? Velocity);
        }
    }
}

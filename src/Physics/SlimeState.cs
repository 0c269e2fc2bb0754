/*
 * Immutable position, velocity and grounded flag of a slime. The grounded flag decides whether
 * SlimePhysics allows a jump and whether ChoosePose picks Jump. With copies the state and keeps
 * any field passed as null.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public readonly struct SlimeState
    {
        public readonly Vector2 Position;
        public readonly Vector2 Velocity;
        public readonly bool IsGrounded;

        public SlimeState(Vector2 position, Vector2 velocity, bool isGrounded)
        {
            Position = position;
            Velocity = velocity;
            IsGrounded = isGrounded;
        }

        public SlimeState With(Vector2? position = null, Vector2? velocity = null, bool? isGrounded = null)
        {
            return new SlimeState(
                position ?? Position,
                velocity ?? Velocity,
                isGrounded ?? IsGrounded
            );
        }
    }
}

/*
 * Describes one slime's arm as a segment from a shoulder point to a tip, plus the slime's velocity
 * that a hit passes on. ChoosePose picks a pose from the grounded flag and the input, and Build
 * turns that pose into a segment, mirrored for the right side. ArmCollision then reads the
 * segment, Normal and SlimeVelocity.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public readonly struct ArmState
    {
        public readonly Vector2 Origin;
        public readonly Vector2 Tip;
        public readonly Vector2 SlimeVelocity;

        public ArmState(Vector2 origin, Vector2 tip, Vector2 slimeVelocity)
        {
            Origin = origin;
            Tip = tip;
            SlimeVelocity = slimeVelocity;
        }

        public Vector2 Direction
        {
            get
            {
                var d = Tip - Origin;
                var mag = d.magnitude;
                return mag > 0.0001f ? d / mag : Vector2.right;
            }
        }

        public float Length => (Tip - Origin).magnitude;
        public Vector2 Normal
        {
            get
            {
                var d = Direction;
                return new Vector2(-d.y, d.x);
            }
        }

        public static ArmState Build(SlimeState slime, PlayerSide side, ArmPose pose, PhysicsConfig cfg)
        {
            var origin = slime.Position + new Vector2(0f, cfg.slimeHeight * 0.5f);

            // Mirroring flips x for the right-hand slime, so Idle and Jump lean toward the net
            // from either side; the Left and Right poses keep absolute directions.
            var mirror = side == PlayerSide.Left ? 1f : -1f;

            var direction = pose switch
            {
                ArmPose.Idle  => new Vector2(mirror * 0.7071f, -0.7071f),
                ArmPose.Left  => new Vector2(-1f, 0f),
                ArmPose.Right => new Vector2(1f, 0f),
                ArmPose.Jump  => new Vector2(mirror * 0.5f, 0.866f),
                _             => Vector2.right
            };

            var tip = origin + direction * cfg.armLength;
            return new ArmState(origin, tip, slime.Velocity);
        }

        public static ArmPose ChoosePose(SlimeState slime, SlimeInput input)
        {
            if (!slime.IsGrounded) return ArmPose.Jump;
            // The 0.1 dead zone keeps small stick drift on Idle, and an airborne slime stays in
            // Jump whatever the axis says.
            if (input.HorizontalAxis < -0.1f) return ArmPose.Left;
            if (input.HorizontalAxis > 0.1f) return ArmPose.Right;
            return ArmPose.Idle;
        }
    }
}

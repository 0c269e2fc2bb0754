/*
 * Keeps the ball out of a slime's arm, a segment with thickness, and bounces it off. Resolve
 * measures from the nearest arm point given by ClosestPointOnSegment and leaves a ball that is out
 * of reach untouched. Otherwise it sets the ball at exactly touching distance, and only when the
 * ball is moving into the arm does it also reflect the ball and add the slime's velocity.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public static class ArmCollision
    {
        public static BallState Resolve(BallState ball, ArmState arm, PhysicsConfig cfg)
        {
            var closest = ClosestPointOnSegment(arm.Origin, arm.Tip, ball.Position);
            var diff = ball.Position - closest;
            var distSq = diff.sqrMagnitude;

            var combined = cfg.ballRadius + cfg.armThickness * 0.5f;
            if (distSq > combined * combined) return ball;

            var dist = Mathf.Sqrt(distSq);
            var normal = dist > 0.0001f ? diff / dist : arm.Normal;

            var correctedPosition = closest + normal * combined;

            var normalSpeed = Vector2.Dot(ball.Velocity, normal);
            if (normalSpeed >= 0f) return new BallState(correctedPosition, ball.Velocity);

            // Example: velocity (0,-10), normal (0,1), restitution 1, slime velocity (8,0) and
            // transfer 0.7 give (0,10) after reflection and (5.6,10) at the end.
            var v = ball.Velocity - 2f * normalSpeed * normal;
            v *= cfg.armBounceRestitution;
            v += arm.SlimeVelocity * cfg.armSlimeVelocityTransfer;

            return new BallState(correctedPosition, v);
        }

        public static Vector2 ClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a;
            var lenSq = ab.sqrMagnitude;
            if (lenSq < 0.0001f) return a;
            var t = Vector2.Dot(p - a, ab) / lenSq;
            t = Mathf.Clamp01(t);
            return a + ab * t;
        }
    }
}

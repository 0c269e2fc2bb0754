/*
 * Advances the ball one step under gravity alone, updating vertical velocity first and then moving
 * with the new value, so a ball at rest already falls during its first step.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public static class BallPhysics
    {
        public static BallState Step(BallState state, PhysicsConfig cfg, float dt)
        {
            var vy = state.Velocity.y + cfg.ballGravity * dt;
            var px = state.Position.x + state.Velocity.x * dt;
            var py = state.Position.y + vy * dt;
            return new BallState(new Vector2(px, py), new Vector2(state.Velocity.x, vy));
        }
    }
}

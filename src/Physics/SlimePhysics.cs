/*
 * Moves a slime one step. Horizontal speed is set straight from the axis, and a jump needs the
 * slime to be grounded at the start of the step. Gravity is applied next, then x is clamped to the
 * slime's half of the court and y stops at the ground.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public static class SlimePhysics
    {
        public static SlimeState Step(
            SlimeState state,
            SlimeInput input,
            PhysicsConfig cfg,
            PlayerSide side,
            float dt)
        {
            var vy = state.Velocity.y;
            var vx = input.HorizontalAxis * cfg.slimeMoveSpeed;

            if (input.JumpPressed && state.IsGrounded)
            {
                vy = cfg.slimeJumpVelocity;
            }

            vy += cfg.slimeGravity * dt;

            var (minX, maxX) = GetBoundsForSide(cfg, side);
            var newX = Mathf.Clamp(state.Position.x + vx * dt, minX, maxX);
            var newY = state.Position.y + vy * dt;

            // Grounded is recomputed every step: a resting slime sinks by gravity·dt, is snapped
            // back to groundY and marked grounded again, which keeps its jump available.
            var grounded = false;
            if (newY <= cfg.groundY)
            {
                newY = cfg.groundY;
                vy = 0f;
                grounded = true;
            }

            return new SlimeState(new Vector2(newX, newY), new Vector2(vx, vy), grounded);
        }

        public static (float minX, float maxX) GetBoundsForSide(PhysicsConfig cfg, PlayerSide side)
        {
            var netLeftX = cfg.netCenterX - cfg.netHalfWidth;
            var netRightX = cfg.netCenterX + cfg.netHalfWidth;
            return side == PlayerSide.Left
                ? (cfg.boundsLeft, netLeftX)
                : (netRightX, cfg.boundsRight);
        }
    }
}

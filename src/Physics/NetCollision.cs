/*
 * Bounces the ball off the net, an axis-aligned box that rises netHeight above groundY and spans
 * netHalfWidth either side of netCenterX; the ball is tested as a square of half-side ballRadius.
 * A falling ball whose center is at or above the top of the net is set on the top. Otherwise the
 * ball is pushed out to the side its center is on, but only while it is moving toward the net.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public static class NetCollision
    {
        public static BallState Resolve(BallState state, PhysicsConfig cfg)
        {
            var netLeftX = cfg.netCenterX - cfg.netHalfWidth;
            var netRightX = cfg.netCenterX + cfg.netHalfWidth;
            var netTopY = cfg.groundY + cfg.netHeight;

            var ballLeft = state.Position.x - cfg.ballRadius;
            var ballRight = state.Position.x + cfg.ballRadius;
            var ballTop = state.Position.y + cfg.ballRadius;
            var ballBottom = state.Position.y - cfg.ballRadius;

            var inXRange = ballRight >= netLeftX && ballLeft <= netRightX;
            var inYRange = ballTop >= cfg.groundY && ballBottom <= netTopY;
            if (!inXRange || !inYRange) return state;

            if (state.Position.y >= netTopY && state.Velocity.y < 0f)
            {
                var y = netTopY + cfg.ballRadius;
                var v = -state.Velocity.y * cfg.ballBounceDamping;
                return new BallState(new Vector2(state.Position.x, y),
                                     new Vector2(state.Velocity.x, v));
            }

            var leftOfNet = state.Position.x < cfg.netCenterX;

            if (leftOfNet && state.Velocity.x > 0f)
            {
                // Example with the defaults: a ball at (-0.5,-5) moving at vx 3 overlaps the net
                // edge at x -0.15, so it lands at x -0.65 and leaves with vx -2.55 after
                // ballBounceDamping.
                var x = netLeftX - cfg.ballRadius;
                var v = -state.Velocity.x * cfg.ballBounceDamping;
                return new BallState(new Vector2(x, state.Position.y),
                                     new Vector2(v, state.Velocity.y));
            }
            if (!leftOfNet && state.Velocity.x < 0f)
            {
                var x = netRightX + cfg.ballRadius;
                var v = -state.Velocity.x * cfg.ballBounceDamping;
                return new BallState(new Vector2(x, state.Position.y),
                                     new Vector2(v, state.Velocity.y));
            }

            return state;
        }
    }
}

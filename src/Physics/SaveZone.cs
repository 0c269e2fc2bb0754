/*
 * Reports a miss once the ball's center drops below screenBottomY, charging it to the half the
 * center is over; a center exactly at netCenterX counts as Right.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    public readonly struct MissResult
    {
        public readonly bool IsMiss;
        public readonly PlayerSide MissedSide;

        public MissResult(bool isMiss, PlayerSide missedSide)
        {
            IsMiss = isMiss;
            MissedSide = missedSide;
        }

        /// <summary>
        /// MissedSide means nothing here on its own, so check IsMiss first.
        /// </summary>
        public static MissResult None => new MissResult(false, PlayerSide.Left);
    }

    public static class SaveZone
    {
        public static MissResult CheckMiss(BallState ball, PhysicsConfig cfg)
        {
            if (ball.Position.y >= cfg.screenBottomY) return MissResult.None;
            var missedSide = ball.Position.x < cfg.netCenterX
                ? PlayerSide.Left
                : PlayerSide.Right;
            return new MissResult(true, missedSide);
        }
    }
}

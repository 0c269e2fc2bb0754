using System.Collections.Generic;
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Game
{
    /// <summary>
    /// Столкновения мяча со стенами, сеткой, телом слайма и его руками. Замороженный мяч
    /// (подача) не трогается.
    /// </summary>
    public static class Collisions
    {
        /// <summary>Share of the speed into a wall or the net kept by a bounce.</summary>
        internal const float WallBounce = 0.8f;
        /// <summary>Share of the speed kept by a bounce off a slime or an arm.</summary>
        private const float SlimeBounce = 0.92f;
        /// <summary>Share of the slime's velocity passed on to the ball.</summary>
        private const float SlimeTransfer = 0.5f;

        /// <summary>The dome outline relative to the base middle, as MeshShapes draws it.</summary>
        private static readonly List<Vector2> Dome = MeshShapes.SlimeContour(GameConfig.SLIME_W, GameConfig.SLIME_H);

        public static void ResolveBallWallsAndNet(BallSim ball, ISimHooks hooks)
        {
            if (ball.Frozen) return;
            float r = GameConfig.BALL_R;

            if (ball.X - r < 0f)
            {
                ball.X = r;
                Bounce(ball, Vector2.right, hooks);
            }
            else if (ball.X + r > 1920f)
            {
                ball.X = 1920f - r;
                Bounce(ball, Vector2.left, hooks);
            }

            // Круглая шапка на верху сетки.
            float capR = GameConfig.S(6f);
            var toBall = new Vector2(ball.X - GameConfig.NET_X, ball.Y - GameConfig.NET_TOP_Y);
            float dist = toBall.magnitude;
            if (dist < r + capR)
            {
                Vector2 n = dist > 0.0001f ? toBall / dist : Vector2.down;
                ball.X = GameConfig.NET_X + n.x * (r + capR);
                ball.Y = GameConfig.NET_TOP_Y + n.y * (r + capR);
                Bounce(ball, n, hooks);
                return;
            }

            // Столб сетки: мяч выталкивается в сторону, с которой пришёл.
            float half = GameConfig.NET_WIDTH / 2f;
            if (ball.Y > GameConfig.NET_TOP_Y && Mathf.Abs(ball.X - GameConfig.NET_X) < half + r)
            {
                float side = ball.PrevX < GameConfig.NET_X ? -1f : 1f;
                ball.X = GameConfig.NET_X + side * (half + r);
                Bounce(ball, new Vector2(side, 0f), hooks);
            }
        }

        public static void ResolveBallSlime(BallSim ball, SlimeSim slime, ISimHooks hooks)
        {
            if (ball.Frozen) return;
            float r = GameConfig.BALL_R;
            var c = new Vector2(ball.X - slime.X, ball.Y - slime.Y);

            Vector2 closest = Dome[0];
            float best = float.MaxValue;
            for (int i = 0; i + 1 < Dome.Count; i++)
            {
                Vector2 q = ArmCollision.ClosestPointOnSegment(Dome[i], Dome[i + 1], c);
                float d2 = (c - q).sqrMagnitude;
                if (d2 < best)
                {
                    best = d2;
                    closest = q;
                }
            }

            float ex = c.x / (GameConfig.SLIME_W / 2f);
            float ey = c.y / GameConfig.SLIME_H;
            bool inside = c.y <= 0f && ex * ex + ey * ey < 1f;
            float dist = Mathf.Sqrt(best);
            if (!inside && dist >= r) return;

            Vector2 n = dist > 0.0001f ? (c - closest) / dist : Vector2.down;
            if (inside) n = -n;
            var contact = new Vector2(slime.X + closest.x, slime.Y + closest.y);
            ball.X = contact.x + n.x * r;
            ball.Y = contact.y + n.y * r;
            Hit(ball, slime, n, contact, hooks);
        }

        public static void ResolveBallArms(BallSim ball, SlimeSim slime, ISimHooks hooks)
        {
            if (ball.Frozen || !GameConfig.ArmsEnabled) return;
            ArmGeometry g = slime.Geometry();
            ResolveArm(ball, slime, g.ShoulderL, g.DirL, g, hooks);
            ResolveArm(ball, slime, g.ShoulderR, g.DirR, g, hooks);
        }

        private static void ResolveArm(BallSim ball, SlimeSim slime, Vector2 shoulder, Vector2 dir, ArmGeometry g, ISimHooks hooks)
        {
            var p = new Vector2(ball.X, ball.Y);
            Vector2 closest = ArmCollision.ClosestPointOnSegment(shoulder, shoulder + dir.normalized * g.Length, p);
            float reach = GameConfig.BALL_R + g.Thickness / 2f;
            Vector2 d = p - closest;
            float dist = d.magnitude;
            if (dist >= reach) return;

            Vector2 n = dist > 0.0001f ? d / dist : Vector2.down;
            ball.X = closest.x + n.x * reach;
            ball.Y = closest.y + n.y * reach;
            Hit(ball, slime, n, closest + n * (g.Thickness / 2f), hooks);
        }

        /// <summary>
        /// A ball moving into the slime is reflected and takes on part of the slime's velocity;
        /// the harder the hit, the louder the sound, the more sparks and shake.
        /// </summary>
        private static void Hit(BallSim ball, SlimeSim slime, Vector2 n, Vector2 contact, ISimHooks hooks)
        {
            var v = new Vector2(ball.Vx, ball.Vy);
            var sv = new Vector2(slime.Vx, slime.Vy);
            float impact = -Vector2.Dot(v - sv, n);
            if (impact <= 0f) return;

            float vn = Vector2.Dot(v, n);
            if (vn < 0f) v -= 2f * vn * n;
            v = v * SlimeBounce + sv * SlimeTransfer;
            ball.Vx = v.x;
            ball.Vy = v.y;

            hooks.Sfx("hit", Mathf.Clamp01(0.3f + impact / 2500f));
            hooks.EmitHitSparks(contact.x, contact.y, n.x, n.y, slime.Color, impact);
            hooks.AddShake(impact / 120f);
            ball.DeformV += impact * 0.004f;
        }

        private static void Bounce(BallSim ball, Vector2 n, ISimHooks hooks)
        {
            float vn = ball.Vx * n.x + ball.Vy * n.y;
            if (vn >= 0f) return;
            // Only the speed into the wall is turned back and damped.
            ball.Vx -= (1f + WallBounce) * vn * n.x;
            ball.Vy -= (1f + WallBounce) * vn * n.y;
            hooks.Sfx("wallhit", Mathf.Clamp01(0.2f + -vn / 3000f));
        }
    }
}

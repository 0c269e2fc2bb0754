/*
 * Unit tests pin down the fixed-step rules of the volleyball simulation: ball motion limits, slime
 * jumping and bounds, collisions with walls, net, slime body and arms, the AI's reach and
 * repeatability, input merging, and arena id mapping. Each test drives the sim types directly one
 * 60 Hz step at a time and records side effects through the Hooks stub. The Rally helper steps the
 * AI, slime, ball and collision passes in a fixed order each frame. The test that flips the static
 * ArmsEnabled switch restores it in a finally block.
 */
using System.Collections.Generic;
using UnityEngine;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Rules of the game's pixel-space simulation (src/Game).</summary>
    public class SimRuleTests
    {
        /// <summary>Records the effects the simulation asks for.</summary>
        private sealed class Hooks : ISimHooks
        {
            /// <summary>
            /// Sound names in call order with volume dropped, so asserts can compare exact
            /// sequences such as jump then land.
            /// </summary>
            public readonly List<string> Sounds = new List<string>();
            /// <summary>
            /// Count calls to EmitDust and EmitHitSparks; run dust and shake are ignored and cannot
            /// affect any assert.
            /// </summary>
            public int Dust, Sparks;
            public void Sfx(string name, float volume) => Sounds.Add(name);
            public void EmitDust(float x, float y, float strength) => Dust++;
            public void EmitRunDust(float x, float y, float vx) { }
            public void EmitHitSparks(float x, float y, float nx, float ny, Color color, float impact) => Sparks++;
            public void AddShake(float amount) { }
        }

        /// <summary>
        /// One 60 Hz frame, about 0.0167 s; every Update below advances by this step.
        /// </summary>
        private const float Dt = 1f / 60f;
        private static readonly float R = GameConfig.BALL_R;

        /// <summary>
        /// PrevX starts equal to X; the post checks overwrite it to give the ball a side of
        /// approach.
        /// </summary>
        private static BallSim Ball(float x, float y, float vx, float vy) =>
            new BallSim { X = x, Y = y, PrevX = x, Vx = vx, Vy = vy, Frozen = false };

        [Fact]
        public void BallSim_FrozenStill_SpeedCapped_DeformClamped_TrailOfAFastBall()
        {
            var frozen = new BallSim { X = 100f, Vx = 500f, Deform = 0.2f, DeformV = 3f };
            frozen.Trail.Add(Vector2.zero);
            // A frozen Update ignores the given speed: X stays put, PrevX copies it, Y is set to
            // 120, the trail empties and Deform drops to zero.
            frozen.Update(Dt);
            Assert.Equal(100f, frozen.X);
            Assert.Equal(100f, frozen.PrevX);
            Assert.Equal(120f, frozen.Y);
            Assert.Empty(frozen.Trail);
            Assert.Equal(0f, frozen.Deform);

            // The speed (after this step's gravity) is cut to 1856.25 px/s, direction kept.
            var fast = Ball(500f, 300f, 3000f, 0f);
            // Worked: gravity of 2362.5 px/s² adds 2362.5 / 60 = 39.375 to Vy, so before the cap
            // the speed is about 3000.26; the cap scales both parts down to 1856.25, keeping Vy/Vx
            // at 0.013125.
            fast.Update(Dt);
            Assert.Equal(1856.25f, new Vector2(fast.Vx, fast.Vy).magnitude, 1);
            Assert.Equal(2362.5f * Dt / 3000f, fast.Vy / fast.Vx, 4);

            // Deform beyond ±0.28 is clamped on the next step, and DeformV is zeroed with it.
            fast.Deform = 0.5f;
            fast.Update(Dt);
            Assert.Equal(0.28f, fast.Deform);
            Assert.Equal(0f, fast.DeformV);
            fast.Deform = -0.5f;
            fast.Update(Dt);
            Assert.Equal(-0.28f, fast.Deform);

            // Eight points at most, the newest last; a slow ball drops one a step.
            for (int i = 0; i < 10; i++) fast.Update(Dt);
            Assert.Equal(8, fast.Trail.Count);
            // Index 7, the newest point, equals the ball's position after the latest Update.
            Assert.Equal(new Vector2(fast.X, fast.Y), fast.Trail[7]);
            // With velocity zeroed the ball counts as slow, so this step removes the oldest point
            // instead of adding one: 8 becomes 7.
            fast.Vx = 0f;
            fast.Vy = 0f;
            fast.Update(Dt);
            Assert.Equal(7, fast.Trail.Count);
        }

        [Fact]
        public void SlimeSim_JumpsOnlyFromTheGround_LandsWithSnapAndSound_StaysInItsHalf()
        {
            var hooks = new Hooks();
            // The bounds asserts below show 0 and 952.5 act as the left and right limits, less
            // half the slime's width.
            var slime = new SlimeSim(480f, 0f, 952.5f, Palette.P1_COLOR);
            // Jump from the ground takes effect at once: OnGround clears and Vy turns negative,
            // which is upward.
            slime.Update(Dt, 0f, true, hooks);
            Assert.False(slime.OnGround);
            Assert.True(slime.Vy < 0f);
            for (int i = 0; i < 20; i++) slime.Update(Dt, 0f, true, hooks); // held in the air: no second jump
            Assert.Equal(new[] { "jump" }, hooks.Sounds);

            // Jump released; up to 60 frames are allowed for the fall, and the loop stops on the
            // landing frame.
            for (int i = 0; i < 60 && !slime.OnGround; i++) slime.Update(Dt, 0f, false, hooks);
            Assert.True(slime.OnGround);
            // Landing snaps Y to GROUND_FOOT_Y, zeroes Vy, plays "land" and emits dust once.
            Assert.Equal(GameConfig.GROUND_FOOT_Y, slime.Y);
            Assert.Equal(0f, slime.Vy);
            Assert.Equal(new[] { "jump", "land" }, hooks.Sounds);
            Assert.Equal(1, hooks.Dust);

            // Move is clamped to -1..1 and the body stays inside its bounds.
            slime.Update(Dt, 5f, false, hooks);
            Assert.Equal(GameConfig.SLIME_SPEED, slime.Vx);
            // 120 frames of full right reach the limit, where the centre stops at 952.5 -
            // SLIME_W/2.
            for (int i = 0; i < 120; i++) slime.Update(Dt, 1f, false, hooks);
            Assert.Equal(952.5f - GameConfig.SLIME_W / 2f, slime.X);
            for (int i = 0; i < 180; i++) slime.Update(Dt, -1f, false, hooks);
            Assert.Equal(GameConfig.SLIME_W / 2f, slime.X);
        }

        [Fact]
        public void Collisions_WallsNetCapAndPost()
        {
            var hooks = new Hooks();
            // Distance from the net's centre line at which the ball's centre sits when touching a
            // post side.
            float post = GameConfig.NET_WIDTH / 2f + R;

            // Side walls: put back inside, bounced with 0.8 of the speed into the wall, "wallhit".
            var left = Ball(10f, 300f, -500f, 100f);
            // Worked: Vx -500 becomes 0.8 × 500 = +400 and X is set to exactly R.
            Collisions.ResolveBallWallsAndNet(left, hooks);
            Assert.Equal(R, left.X);
            Assert.Equal(400f, left.Vx, 3);
            Assert.Equal(100f, left.Vy, 3); // the speed along the wall is kept
            // The right wall is at 1920: X ends at 1920 - R and Vx +500 becomes -400.
            var right = Ball(1915f, 300f, 500f, 0f);
            Collisions.ResolveBallWallsAndNet(right, hooks);
            Assert.Equal(1920f - R, right.X);
            Assert.Equal(-400f, right.Vx, 3);
            Assert.Equal(new[] { "wallhit", "wallhit" }, hooks.Sounds);

            // The post sends the ball back to the side it came from, even once past the middle.
            var fromLeft = Ball(965f, 900f, 600f, 0f);
            // The side given by PrevX 940, not the current X of 965, decides which face the ball
            // leaves from, so it ends at NET_X - post heading left.
            fromLeft.PrevX = 940f;
            Collisions.ResolveBallWallsAndNet(fromLeft, hooks);
            Assert.Equal(GameConfig.NET_X - post, fromLeft.X);
            Assert.True(fromLeft.Vx < 0f);
            var fromRight = Ball(955f, 900f, -600f, 0f);
            fromRight.PrevX = 980f;
            Collisions.ResolveBallWallsAndNet(fromRight, hooks);
            Assert.Equal(GameConfig.NET_X + post, fromRight.X);
            Assert.True(fromRight.Vx > 0f);

            // The round cap throws a falling ball back up, off its shoulder to that side.
            var top = Ball(GameConfig.NET_X, GameConfig.NET_TOP_Y - 20f, 0f, 500f);
            Collisions.ResolveBallWallsAndNet(top, hooks);
            Assert.Equal(GameConfig.NET_TOP_Y - R - GameConfig.S(6f), top.Y, 3);
            Assert.Equal(-400f, top.Vy, 3);
            // Twelve pixels right of centre, the ball is sent off up and to the right.
            var shoulder = Ball(GameConfig.NET_X + 12f, GameConfig.NET_TOP_Y - 20f, 0f, 500f);
            Collisions.ResolveBallWallsAndNet(shoulder, hooks);
            Assert.True(shoulder.Vx > 0f && shoulder.Vy < 0f);
        }

        [Fact]
        public void Collisions_FrozenBallUntouched_ArmsOffGiveNoArmHit()
        {
            var hooks = new Hooks();
            var slime = new SlimeSim(480f, 0f, 952.5f, Palette.P1_COLOR);
            // The tip is the shoulder plus the unit arm direction times its length; the ball
            // centre sits R to its right, touching it.
            ArmGeometry g = slime.Geometry();
            // Just outside the right arm's tip, moving into it; clear of the dome.
            Vector2 tip = g.ShoulderR + g.DirR.normalized * g.Length;
            Vector2 at = tip + new Vector2(R, 0f);

            // Frozen at x = -50, beyond the left wall, the wall pass must leave it there.
            var frozen = Ball(-50f, at.y, -300f, 0f);
            frozen.Frozen = true;
            Collisions.ResolveBallWallsAndNet(frozen, hooks);
            Assert.Equal(-50f, frozen.X);
            frozen.X = at.x;
            // On the arm tip, neither the body nor the arm pass changes position or velocity, nor
            // plays a sound.
            Collisions.ResolveBallSlime(frozen, slime, hooks);
            Collisions.ResolveBallArms(frozen, slime, hooks);
            Assert.Equal(at.x, frozen.X);
            Assert.Equal(-300f, frozen.Vx);
            Assert.Empty(hooks.Sounds);

            var ball = Ball(at.x, at.y, -300f, 0f);
            // A live ball at the same spot draws nothing from the body pass, so any contact is
            // with the arm alone.
            Collisions.ResolveBallSlime(ball, slime, hooks);
            Assert.Empty(hooks.Sounds);
            try
            {
                // ArmsEnabled is static; the finally block restores it so later tests see arms on.
                GameConfig.ArmsEnabled = false;
                Collisions.ResolveBallArms(ball, slime, hooks);
                Assert.Empty(hooks.Sounds);
                GameConfig.ArmsEnabled = true;
                Collisions.ResolveBallArms(ball, slime, hooks);
                // The arm hit plays "hit", emits one spark and turns Vx from -300 to positive.
                Assert.Equal(new[] { "hit" }, hooks.Sounds);
                Assert.Equal(1, hooks.Sparks);
                Assert.True(ball.Vx > 0f);
            }
            finally
            {
                GameConfig.ArmsEnabled = true;
            }
        }

        /// <summary>
        /// A ball lobbed over the net to the right; the AI plays the right slime. Returns whether
        /// the slime hit the ball before it reached the floor, and the slime's path.
        /// </summary>
        private static bool Rally(Difficulty difficulty, List<float> path)
        {
            PlayerState.MakePlayers(out _, out PlayerState p2);
            SlimeSim slime = p2.Slime;
            slime.X = 1100f;
            // Vx is 700 / 0.9, about 777.8 px/s, with -600 upward, starting left of the AI slime
            // at 1100.
            var ball = Ball(900f, 300f, 700f / 0.9f, -600f);
            var hooks = new Hooks();
            var ai = new SlimeAI();
            // The rally ends when the ball's bottom reaches 1080 or after 599 frames.
            for (int i = 1; i < 600 && ball.Y + R < 1080f; i++)
            {
                // Elapsed time goes in as whole milliseconds, about 16.7 per frame.
                ai.Think(slime, ball, difficulty, (int)(i * Dt * 1000f), out float move, out bool jump);
                slime.Update(Dt, move, jump, hooks);
                ball.Update(Dt);
                Collisions.ResolveBallWallsAndNet(ball, hooks);
                Collisions.ResolveBallSlime(ball, slime, hooks);
                Collisions.ResolveBallArms(ball, slime, hooks);
                path.Add(slime.X);
                // Contains matches whole names, so "wallhit" does not end the rally.
                if (hooks.Sounds.Contains("hit")) return ball.Vx < 0f; // sent back toward the net
            }
            // Reaching the floor or the frame limit without a hit counts as a miss.
            return false;
        }

        [Fact]
        public void SlimeAI_HardReachesWhatEasyMisses_SameRallyTwiceSameResult()
        {
            Assert.True(Rally(Difficulty.Hard, new List<float>()));
            Assert.False(Rally(Difficulty.Easy, new List<float>()));

            // Two Medium rallies from fresh players, ball and AI must give identical slime paths,
            // frame by frame.
            var first = new List<float>();
            var second = new List<float>();
            Rally(Difficulty.Medium, first);
            Rally(Difficulty.Medium, second);
            Assert.Equal(first, second);
        }

        [Fact]
        public void PlayerControls_ModeLimitsSources_StickDeadZone_MoveClamped()
        {
            Harness.Reset();
            // The script adds a pad, pushes its stick 0.9 right, holds its south button, holds key
            // a and waits 0.02 s.
            Harness.Run("pad add\npad 0 stick 0.9 0\npad 0 down buttonSouth\ndown a\nwait 0.02");
            // Keyboard mode reads only key a, giving -1, and ignores the pad's jump button.
            PlayerControls.Read(0, InputMode.Keyboard, out float move, out bool jump);
            Assert.Equal(-1f, move);
            Assert.False(jump);
            PlayerControls.Read(0, InputMode.Gamepad, out move, out jump);
            Assert.Equal(0.9f, move, 4);
            Assert.True(jump);
            // Worked: -1 from key a plus 0.9 from the stick gives -0.1.
            PlayerControls.Read(0, InputMode.Auto, out move, out _);
            Assert.Equal(-0.1f, move, 4); // both sources add up
            // Player 2 has no second pad and its keys (the arrows) are up.
            PlayerControls.Read(1, InputMode.Auto, out move, out jump);
            Assert.Equal(0f, move);
            Assert.False(jump);

            // With a released, a stick at -0.2 reads 0, so it lies inside the dead zone.
            Harness.Run("up a\npad 0 stick -0.2 0\nwait 0.02");
            PlayerControls.Read(0, InputMode.Auto, out move, out _);
            Assert.Equal(0f, move);

            // Key d, the d-pad and the stick together exceed 1, and move is clamped to 1.
            Harness.Run("down d\npad 0 down dpad/right\npad 0 stick 0.9 0\nwait 0.02");
            PlayerControls.Read(0, InputMode.Auto, out move, out _);
            Assert.Equal(1f, move);
        }

        [Fact]
        public void ArenaData_IdsRoundTrip_UnknownIsBeach()
        {
            // Every arena must survive the trip through its id string.
            foreach (Arena a in ArenaData.All) Assert.Equal(a, ArenaData.FromId(ArenaData.Id(a)));
            Assert.Equal(Arena.Beach, ArenaData.FromId("arena_moon"));
            Assert.Equal(Arena.Beach, ArenaData.FromId(null));
        }
    }
}

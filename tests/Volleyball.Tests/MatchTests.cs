/*
 * Checks the scene-based match and the pure rules beneath it. The first tests run a scene from
 * Harness.StartMatch and read the MatchController state, the score HUD text and "where" positions
 * parsed by At. The rest call the static step and collision functions of Volleyball.Physics on a
 * fresh PhysicsConfig with its default values. Every expected number is worked from those
 * defaults: gravity, jump speed, net faces, radii, restitution and the arm's share of slime speed.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Volleyball.Physics;
using Volleyball.Runtime;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Job 18 (the scene-based match) and the rules of Volleyball.Physics it rests on.</summary>
    public class MatchTests
    {
        /// <summary>
        /// Each call makes a new config, so no test sees another's changes; all numbers below
        /// assume its default fields.
        /// </summary>
        private static PhysicsConfig Cfg() => ScriptableObject.CreateInstance<PhysicsConfig>();

        /// <summary>Reads `NAME at (x, y, z)` from `where` output.</summary>
        private static Vector2 At(string output, string name)
        {
            // Takes the first two numbers after "NAME at (", which are x and y; z is not captured.
            Match m = Regex.Match(output, name + @" at \((-?[\d.]+), (-?[\d.]+),");
            // A failed match reports the whole output, so the test shows where the name was
            // missing.
            Assert.True(m.Success, output);
            // Invariant culture so the printed "." decimals parse the same under any locale.
            return new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                               float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Job18_KeysMoveSlimes_MissScores_SlimesSwapAndBallServedOverMissingSide()
        {
            Harness.StartMatch();
            Assert.Contains("text ScoreHud \"0 : 0\"", Harness.Run("show"));

            // A and the right arrow held: each slime runs to its outer wall; W jumps.
            string moved = Harness.Run("down a\ndown rightArrow\nwait 0.5\npress w\nwhere SlimeLeft SlimeRight");
            Vector2 left = At(moved, "SlimeLeft"), right = At(moved, "SlimeRight");
            // -8 is the floor height, so left.y above it means the left slime is in the air, while
            // the right one stands exactly on the floor.
            Assert.True(left.x < -8f && left.y > -8f, moved);
            Assert.True(right.x > 8f && right.y == -8f, moved);

            // The serve falls at x = 5, which the right slime left: the right side missed.
            Assert.Contains("text ScoreHud \"1 : 0\"", Harness.Run("wait 1.0\nshow"));

            // After the 1 s delay the slimes hop across and the ball is served over the right side.
            string hop = Harness.Run("up a\nup rightArrow\nwait 1.0\nwhere SlimeLeft");
            // One second after the keys are released, the left slime is mid-hop and above the
            // floor.
            Assert.True(At(hop, "SlimeLeft").y > -8f, hop);
            string swapped = Harness.Run("wait 0.7\nwhere SlimeLeft SlimeRight Ball");
            // After 0.7 s more the hop is over: the slimes stand at each other's start spots, x 5
            // and -5, on the floor.
            Assert.Equal(new Vector2(5f, -8f), At(swapped, "SlimeLeft"));
            Assert.Equal(new Vector2(-5f, -8f), At(swapped, "SlimeRight"));
            Vector2 ball = At(swapped, "Ball");
            // The ball hangs above x 5, the half whose side missed.
            Assert.True(ball.x == 5f && ball.y > 0f, swapped);
        }

        [Fact]
        public void MatchController_RunsTheRoundStates_CountsOnlyTheFirstMiss_ServesOverTheMissingSide()
        {
            Harness.StartMatch();
            var match = GameObject.Find("Match").GetComponent<MatchController>();
            var slimeLeft = GameObject.Find("SlimeLeft").GetComponent<Slime>();
            var ball = GameObject.Find("Ball").GetComponent<Ball>();
            // A new match starts in Serving; a single fixed step moves it to Playing.
            Assert.Equal(MatchController.State.Serving, match.CurrentState);
            Harness.Run("wait 0.05"); // one fixed step of serving
            Assert.Equal(MatchController.State.Playing, match.CurrentState);

            // A left miss gives the right side the point, so the score reads 0:1.
            match.NotifyMiss(PlayerSide.Left);
            match.NotifyMiss(PlayerSide.Right); // the round is over: ignored
            Assert.Equal(MatchController.State.RoundEnded, match.CurrentState);
            Assert.Equal(new ScoreState(0, 1), match.Score);
            Assert.Contains("text ScoreHud \"0 : 1\"", Harness.Run("show"));

            // At 0.95 s the round has not ended yet; past 1 s it moves to SwappingSides, so the
            // delay lies between the two.
            Harness.Run("wait 0.95");
            Assert.Equal(MatchController.State.RoundEnded, match.CurrentState);
            Harness.Run("wait 0.1");
            Assert.Equal(MatchController.State.SwappingSides, match.CurrentState);
            match.NotifyMiss(PlayerSide.Right); // no scoring during the swap
            Assert.Equal(new ScoreState(0, 1), match.Score);

            // After 0.8 s of swapping, play resumes. The left slime now plays the right side, and
            // the ball is served over x -5 because the left side missed.
            Harness.Run("wait 0.8");
            Assert.Equal(MatchController.State.Playing, match.CurrentState);
            Assert.Equal(PlayerSide.Right, slimeLeft.Side);
            Assert.Equal(-5f, ball.State.Position.x);
        }

        [Fact]
        public void MatchController_ServesFromTheStartSpots_EvenWhenItWakesBeforeTheBallAndSlimes()
        {
            Harness.Reset();
            PhysicsConfig config = Cfg();
            // The four components are wired through Program.Set while their objects are inactive,
            // then all are activated with the match first.
            Component[] parts =
            {
                Program.Inactive("Match").AddComponent<MatchController>(), Program.Inactive("Ball").AddComponent<Ball>(),
                Program.Inactive("SlimeLeft").AddComponent<Slime>(), Program.Inactive("SlimeRight").AddComponent<Slime>(),
            };
            foreach (Component c in parts) Program.Set(c, "config", config);
            Program.Set(parts[0], "ball", parts[1]);
            Program.Set(parts[0], "slimeLeft", parts[2]);
            Program.Set(parts[0], "slimeRight", parts[3]);
            foreach (Component c in parts) c.gameObject.SetActive(true);   // the match wakes first
            Harness.Run("wait 0.02");
            // Even woken first, the controller places the ball at the right slime's start X and
            // serve height, and the right slime on the ground at its start.
            Assert.Equal(new Vector2(config.slimeRightStartX, config.ballServeY), ((Ball)parts[1]).State.Position);
            Assert.Equal(new Vector2(config.slimeRightStartX, config.groundY), ((Slime)parts[3]).State.Position);
        }

        [Fact]
        public void SlimePhysics_StaysInItsHalf_JumpsOnlyFromTheGround_LandsOnTheFloor()
        {
            var cfg = Cfg();
            var grounded = new SlimeState(new Vector2(-1f, -8f), Vector2.zero, true);

            // The left slime stops at the net's left face, the right one at the right wall.
            Assert.Equal(-0.15f, SlimePhysics.Step(grounded, new SlimeInput(1f, false), cfg, PlayerSide.Left, 1f).Position.x);
            var right = new SlimeState(new Vector2(9f, -8f), Vector2.zero, true);
            // The right slime moving right stops at the wall at 10; moving left for 5 s it stops
            // at 0.15, the net's right face.
            Assert.Equal(10f, SlimePhysics.Step(right, new SlimeInput(1f, false), cfg, PlayerSide.Right, 1f).Position.x);
            Assert.Equal(0.15f, SlimePhysics.Step(right, new SlimeInput(-1f, false), cfg, PlayerSide.Right, 5f).Position.x);

            // From the ground a jump takes off with gravity applied in the same step.
            var up = SlimePhysics.Step(grounded, new SlimeInput(0f, true), cfg, PlayerSide.Left, 0.1f);
            Assert.False(up.IsGrounded);
            Assert.Equal(9f, up.Velocity.y, 4);
            Assert.Equal(-7.1f, up.Position.y, 4);

            // In the air a jump does nothing.
            var air = SlimePhysics.Step(up, new SlimeInput(0f, true), cfg, PlayerSide.Left, 0.1f);
            // In the air the jump input is ignored and only gravity acts: 9 − 30 × 0.1 = 6.
            Assert.Equal(6f, air.Velocity.y, 4);

            // Reaching the floor snaps to it and clears the fall.
            var falling = new SlimeState(new Vector2(-1f, -7.9f), new Vector2(0f, -5f), false);
            var landed = SlimePhysics.Step(falling, SlimeInput.Zero, cfg, PlayerSide.Left, 0.1f);
            Assert.True(landed.IsGrounded);
            Assert.Equal(new Vector2(-1f, -8f), landed.Position);
            Assert.Equal(0f, landed.Velocity.y);
        }

        [Fact]
        public void BallPhysics_MovesByTheNewVerticalSpeed()
        {
            // Gravity of 20 turns Vy from 0 to -10 over 0.5 s. Y then moves by that new speed, -10
            // × 0.5 = -5, while X moves 3 × 0.5 = 1.5.
            var s = BallPhysics.Step(new BallState(Vector2.zero, new Vector2(3f, 0f)), Cfg(), 0.5f);
            Assert.Equal(new Vector2(1.5f, -5f), s.Position);
            Assert.Equal(new Vector2(3f, -10f), s.Velocity);
        }

        [Fact]
        public void NetCollision_BouncesOffTheTop_PushesBackOnlyABallMovingIntoTheNet()
        {
            var cfg = Cfg(); // net: x -0.15..0.15, top at y -4, ball radius 0.5

            // The ball's bottom at -4.3 is below the net top at -4 and it is falling, so it is
            // lifted to -4 + 0.5 = -3.5. Vy is reflected to 8.5, which is 0.85 of 10, and Vx is
            // kept.
            var top = NetCollision.Resolve(new BallState(new Vector2(0.1f, -3.8f), new Vector2(1f, -10f)), cfg);
            Assert.Equal(new Vector2(0.1f, -3.5f), top.Position);
            Assert.Equal(8.5f, top.Velocity.y, 4);
            Assert.Equal(1f, top.Velocity.x);

            // The right edge at -0.4 + 0.5 = 0.1 overlaps the left face at -0.15. The ball is
            // moved to -0.15 − 0.5 = -0.65 and Vx becomes -0.85 × 4 = -3.4.
            var fromLeft = NetCollision.Resolve(new BallState(new Vector2(-0.4f, -6f), new Vector2(4f, 1f)), cfg);
            Assert.Equal(new Vector2(-0.65f, -6f), fromLeft.Position);
            Assert.Equal(new Vector2(-3.4f, 1f), fromLeft.Velocity);

            // Mirror case: the ball is pushed to 0.15 + 0.5 and its leftward 4 becomes 3.4.
            var fromRight = NetCollision.Resolve(new BallState(new Vector2(0.4f, -6f), new Vector2(-4f, 1f)), cfg);
            Assert.Equal(new Vector2(0.65f, -6f), fromRight.Position);
            Assert.Equal(3.4f, fromRight.Velocity.x, 4);

            // Touching but already leaving, or clear of the net: unchanged.
            var leaving = new BallState(new Vector2(-0.4f, -6f), new Vector2(-4f, 1f));
            Assert.Equal(leaving, NetCollision.Resolve(leaving, cfg));
            // An edge at -0.7 + 0.5 = -0.2 does not reach the face at -0.15.
            var clear = new BallState(new Vector2(-0.7f, -6f), new Vector2(4f, 1f));
            Assert.Equal(clear, NetCollision.Resolve(clear, cfg));
            // A bottom at -3.9 is still above the net top, so nothing changes.
            var over = new BallState(new Vector2(0f, -3.4f), new Vector2(0f, -10f));
            Assert.Equal(over, NetCollision.Resolve(over, cfg));
        }

        [Fact]
        public void ArmCollision_ReflectsAnIncomingBall_OnlyMovesOutASeparatingOne()
        {
            var cfg = Cfg(); // contact at 0.65 from the arm
            // Arm from (-1, 0) to (1, 0) on a slime moving at (2, 0).
            var arm = new ArmState(new Vector2(-1f, 0f), new Vector2(1f, 0f), new Vector2(2f, 0f));

            // The ball at 0.5 is inside the 0.65 contact distance and coming in, so it is moved
            // out to 0.65. Vy is reflected from -6 to 6, and Vx gains 0.7 × 2 = 1.4.
            var hit = ArmCollision.Resolve(new BallState(new Vector2(0f, 0.5f), new Vector2(0f, -6f)), arm, cfg);
            Assert.Equal(new Vector2(0f, 0.65f), hit.Position);
            Assert.Equal(new Vector2(1.4f, 6f), hit.Velocity); // reflected plus 0.7 of the slime's speed

            // A ball already moving away is only moved out; its velocity is kept.
            var leaving = ArmCollision.Resolve(new BallState(new Vector2(0f, 0.5f), new Vector2(1f, 6f)), arm, cfg);
            Assert.Equal(new Vector2(0f, 0.65f), leaving.Position);
            Assert.Equal(new Vector2(1f, 6f), leaving.Velocity);

            // Past the tip the contact is with the end point.
            var end = ArmCollision.Resolve(new BallState(new Vector2(1.5f, 0f), new Vector2(-3f, 0f)), arm, cfg);
            Assert.Equal(1.65f, end.Position.x, 4);
            Assert.Equal(4.4f, end.Velocity.x, 4);

            // A centre on the segment is pushed out along the arm's normal.
            var on = ArmCollision.Resolve(new BallState(new Vector2(0f, 0f), new Vector2(0f, -1f)), arm, cfg);
            Assert.Equal(new Vector2(0f, 0.65f), on.Position);

            // At 0.7 the ball is beyond 0.65 and is returned unchanged.
            var miss = new BallState(new Vector2(0f, 0.7f), new Vector2(0f, -6f));
            Assert.Equal(miss, ArmCollision.Resolve(miss, arm, cfg));

            Assert.Equal(new Vector2(2f, 2f), ArmCollision.ClosestPointOnSegment(new Vector2(2f, 2f), new Vector2(2f, 2f), Vector2.zero));
        }

        [Fact]
        public void ArmState_PoseFollowsAirAndInput_IdleAndJumpPointTowardTheNet()
        {
            var cfg = Cfg();
            var ground = new SlimeState(new Vector2(5f, -8f), new Vector2(1f, 0f), true);
            var air = ground.With(isGrounded: false);

            // In the air the pose is Jump whatever the input. On the ground, an input of 0.05
            // still counts as Idle, while ±0.5 picks Left or Right.
            Assert.Equal(ArmPose.Jump, ArmState.ChoosePose(air, new SlimeInput(-1f, false)));
            Assert.Equal(ArmPose.Idle, ArmState.ChoosePose(ground, new SlimeInput(0.05f, false)));
            Assert.Equal(ArmPose.Left, ArmState.ChoosePose(ground, new SlimeInput(-0.5f, false)));
            Assert.Equal(ArmPose.Right, ArmState.ChoosePose(ground, new SlimeInput(0.5f, false)));

            // The right slime's arms point left (to the net), from half its height above it.
            var idle = ArmState.Build(ground, PlayerSide.Right, ArmPose.Idle, cfg);
            // The origin is one unit above the slime at y -8, and every pose builds an arm 1.5
            // long.
            Assert.Equal(new Vector2(5f, -7f), idle.Origin);
            Assert.True(idle.Tip.x < 5f && idle.Tip.y < -7f);
            Assert.Equal(1.5f, idle.Length, 3);
            Assert.Equal(new Vector2(1f, 0f), idle.SlimeVelocity);
            var jump = ArmState.Build(ground, PlayerSide.Left, ArmPose.Jump, cfg);
            Assert.True(jump.Tip.x > 5f && jump.Tip.y > -7f);
            // The Left pose points straight left from the origin: 5 − 1.5 = 3.5 at the origin's
            // height, for the left slime too.
            Assert.Equal(new Vector2(3.5f, -7f), ArmState.Build(ground, PlayerSide.Left, ArmPose.Left, cfg).Tip);
        }

        [Fact]
        public void SaveZone_ScoreState_SideSwap_Rules()
        {
            var cfg = Cfg();
            // A miss happens between y -10.9 and -11.1, and x decides whose side it was; x 0
            // counts as the right side.
            Assert.False(SaveZone.CheckMiss(new BallState(new Vector2(-3f, -10.9f), Vector2.zero), cfg).IsMiss);
            var leftMiss = SaveZone.CheckMiss(new BallState(new Vector2(-3f, -11.1f), Vector2.zero), cfg);
            Assert.True(leftMiss.IsMiss);
            Assert.Equal(PlayerSide.Left, leftMiss.MissedSide);
            Assert.Equal(PlayerSide.Right, SaveZone.CheckMiss(new BallState(new Vector2(0f, -12f), Vector2.zero), cfg).MissedSide);

            // A miss scores for the other side.
            var score = new ScoreState(2, 3).AwardAgainst(PlayerSide.Left);
            Assert.Equal(new ScoreState(2, 4), score);
            Assert.Equal(new ScoreState(3, 4), score.AwardAgainst(PlayerSide.Right));

            // The hop: ends at its points, peaks mid-way, clamps t; bounds swap only at the end.
            var a = new Vector2(-5f, -8f);
            var b = new Vector2(5f, -8f);
            // t is clamped to 0..1. At 0.5 the sample lies midway in x and raised by the height 5:
            // -8 + 5 = -3.
            Assert.Equal(a, SideSwap.Sample(a, b, 5f, -1f));
            Assert.Equal(new Vector2(0f, -3f), SideSwap.Sample(a, b, 5f, 0.5f));
            Assert.Equal(b, SideSwap.Sample(a, b, 5f, 2f));
            // Bounds swap only once t reaches 1, not at 0.99.
            Assert.False(SideSwap.ShouldSwapBoundsAt(0.99f));
            Assert.True(SideSwap.ShouldSwapBoundsAt(1f));
        }
    }
}

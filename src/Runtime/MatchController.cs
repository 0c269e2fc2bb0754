/*
 * Runs the rounds as a state machine driven by Tick. Serving lasts one tick before Playing, and a
 * miss reported through NotifyMiss scores and starts RoundEnded, which waits postRoundDelaySec
 * before SwappingSides. The swap moves both slimes along hop arcs, then trades their sides and
 * field references and serves again.
 */
using System;
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    public class MatchController : MonoBehaviour
    {
        public enum State { Serving, Playing, RoundEnded, SwappingSides }

        [SerializeField] private PhysicsConfig config;
        [SerializeField] private Ball ball;
        [SerializeField] private Slime slimeLeft;
        [SerializeField] private Slime slimeRight;
        [SerializeField] private float postRoundDelaySec = 1.0f;

        public State CurrentState { get; private set; }
        public ScoreState Score { get; private set; } = ScoreState.Empty;

        public event Action<ScoreState> OnScoreChanged;

        /// <summary>
        /// Seconds spent in the current timed state; it is reset to zero on entering RoundEnded,
        /// SwappingSides and Serving.
        /// </summary>
        private float stateTimer;
        /// <summary>
        /// Right is only the starting value; Start serves from that side before any miss.
        /// </summary>
        private PlayerSide lastMissedSide = PlayerSide.Right;

        /// <summary>
        /// Endpoints captured in BeginSideSwap: each slime starts where it stands and ends on the
        /// ground at the other side's start x.
        /// </summary>
        private Vector2 leftSwapStart, leftSwapEnd;
        private Vector2 rightSwapStart, rightSwapEnd;

        /// <summary>
        /// Start, not Awake: every Awake (the ball's and slimes' initial positions) has run by then.
        /// </summary>
        private void Start()
        {
            ResetForServe(PlayerSide.Right);
        }

        public void NotifyMiss(PlayerSide missedSide)
        {
            // Ignoring calls outside Playing stops a ball that stays below the screen from scoring
            // again on every following tick.
            if (CurrentState != State.Playing) return;

            Score = Score.AwardAgainst(missedSide);
            OnScoreChanged?.Invoke(Score);
            lastMissedSide = missedSide;
            CurrentState = State.RoundEnded;
            stateTimer = 0f;
        }

        public void Tick(float dt)
        {
            switch (CurrentState)
            {
                case State.Serving:
                    CurrentState = State.Playing;
                    break;
                case State.RoundEnded:
                    stateTimer += dt;
                    if (stateTimer >= postRoundDelaySec)
                        BeginSideSwap();
                    break;
                case State.SwappingSides:
                    stateTimer += dt;
                    // Example: a duration of 0.8 and a timer of 0.4 give t 0.5, the top of both
                    // arcs.
                    var t = Mathf.Clamp01(stateTimer / config.sideSwapDurationSec);

                    var posLeft = SideSwap.Sample(leftSwapStart, leftSwapEnd, config.sideSwapArcHeight, t);
                    var posRight = SideSwap.Sample(rightSwapStart, rightSwapEnd, config.sideSwapArcHeight, t);
                    slimeLeft.OverridePosition(posLeft);
                    slimeRight.OverridePosition(posRight);

                    if (SideSwap.ShouldSwapBoundsAt(t))
                        FinishSideSwap();
                    break;
            }
        }

        private void BeginSideSwap()
        {
            CurrentState = State.SwappingSides;
            stateTimer = 0f;

            leftSwapStart = slimeLeft.State.Position;
            rightSwapStart = slimeRight.State.Position;
            leftSwapEnd = new Vector2(config.slimeRightStartX, config.groundY);
            rightSwapEnd = new Vector2(config.slimeLeftStartX, config.groundY);
        }

        private void FinishSideSwap()
        {
            // Sides change first so that each slime's bounds match its new half. ResetForServe
            // must come after the reference swap, or it would put each slime back where it began.
            slimeLeft.SetSide(PlayerSide.Right);
            slimeRight.SetSide(PlayerSide.Left);

            // Свопаем ссылки чтобы логическая сторона совпадала с визуальной позицией
            (slimeLeft, slimeRight) = (slimeRight, slimeLeft);

            // The ball is served over the side that just missed, which now holds the other player:
            // if Left misses, the right player hops over to Left and the ball drops above them.
            ResetForServe(lastMissedSide);
        }

        private void ResetForServe(PlayerSide loserSide)
        {
            var ballX = loserSide == PlayerSide.Left ? config.slimeLeftStartX : config.slimeRightStartX;
            // The serve starts from rest, straight above that side's start x at ballServeY.
            ball.ResetTo(new Vector2(ballX, config.ballServeY), Vector2.zero);

            slimeLeft.OverridePosition(new Vector2(config.slimeLeftStartX, config.groundY));
            slimeRight.OverridePosition(new Vector2(config.slimeRightStartX, config.groundY));

            CurrentState = State.Serving;
            stateTimer = 0f;
        }
    }
}

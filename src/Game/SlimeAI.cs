using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Компьютерный игрок: предсказывает, где падающий мяч опустится до высоты удара на его
    /// стороне, встаёт так, чтобы отбить его к сетке, и прыгает за мячом в досягаемости.
    /// </summary>
    public class SlimeAI
    {
        // Детерминированный генератор: один и тот же розыгрыш повторяется.
        private readonly System.Random _rng = new System.Random(7);
        private int _nextPlanMs;
        private float _targetX;
        private float _aimError;

        public void Think(SlimeSim slime, BallSim ball, Difficulty difficulty, int nowMs, out float move, out bool jump)
        {
            Tuning(difficulty, out int planMs, out float maxError, out float speed);
            bool onLeft = slime.LeftBound < GameConfig.NET_X;
            float home = (slime.LeftBound + slime.RightBound) / 2f;

            if (nowMs >= _nextPlanMs)
            {
                _nextPlanMs = nowMs + planMs;
                _aimError = ((float)_rng.NextDouble() * 2f - 1f) * maxError;
                float landX = PredictLandingX(ball);
                bool mine = onLeft ? landX < GameConfig.NET_X : landX >= GameConfig.NET_X;
                // Встаём с дальней от сетки стороны мяча, чтобы купол отправил его через сетку.
                float offset = GameConfig.SLIME_W * 0.22f * (onLeft ? -1f : 1f);
                _targetX = mine ? landX + offset + _aimError : home;
            }

            float dx = _targetX - slime.X;
            move = Mathf.Abs(dx) < GameConfig.S(4f) ? 0f : Mathf.Clamp(dx / GameConfig.S(20f), -1f, 1f) * speed;

            // Прыжок за опускающимся мячом, который рядом и чуть выше купола.
            float above = slime.Y - GameConfig.SLIME_H - ball.Y;
            jump = !ball.Frozen && ball.Vy > 0f
                && Mathf.Abs(ball.X - slime.X) < GameConfig.SLIME_W * 0.5f
                && above > GameConfig.S(40f) && above < GameConfig.S(40f) + GameConfig.S(100f) * speed;
        }

        /// <summary>
        /// Where the ball comes down to hitting height (the dome top), following its gravity and
        /// the side walls; a frozen serve ball falls straight down.
        /// </summary>
        private static float PredictLandingX(BallSim ball)
        {
            float hitY = GameConfig.GROUND_FOOT_Y - GameConfig.SLIME_H - GameConfig.BALL_R;
            if (ball.Frozen) return ball.X;
            float x = ball.X, y = ball.Y, vx = ball.Vx, vy = ball.Vy;
            const float dt = 1f / 120f;
            for (int i = 0; i < 480; i++)
            {
                vy += BallSim.Gravity * dt;
                x += vx * dt;
                y += vy * dt;
                if (x < GameConfig.BALL_R || x > 1920f - GameConfig.BALL_R)
                {
                    x = Mathf.Clamp(x, GameConfig.BALL_R, 1920f - GameConfig.BALL_R);
                    vx = -vx * Collisions.WallBounce;
                }
                if (vy > 0f && y >= hitY) break;
            }
            return x;
        }

        /// <summary>How often it re-plans, how far its aim errs and how fast it moves.</summary>
        private static void Tuning(Difficulty d, out int planMs, out float maxError, out float speed)
        {
            switch (d)
            {
                case Difficulty.Easy:
                    planMs = 300; maxError = GameConfig.S(45f); speed = 0.55f;
                    return;
                case Difficulty.Hard:
                    planMs = 40; maxError = GameConfig.S(6f); speed = 1f;
                    return;
                default:
                    planMs = 140; maxError = GameConfig.S(22f); speed = 0.8f;
                    return;
            }
        }
    }
}

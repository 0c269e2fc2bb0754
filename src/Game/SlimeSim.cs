using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Симуляция одного слайма в пикселях холста (Y вниз): ходьба, прыжок, гравитация,
    /// приземление и поза рук.
    /// </summary>
    public class SlimeSim
    {
        /// <summary>Middle of the slime's base; on GROUND_FOOT_Y while grounded.</summary>
        public float X;
        public float Y;
        public float Vx;
        public float Vy;
        public bool OnGround = true;
        /// <summary>Positive squashes the dome, negative stretches it.</summary>
        public float Squish;
        public Color Color;
        /// <summary>The slime's half of the court; the body stays between the two.</summary>
        public float LeftBound;
        public float RightBound;

        private float _runDustTimer;

        public SlimeSim(float x, float leftBound, float rightBound, Color color)
        {
            X = x;
            Y = GameConfig.GROUND_FOOT_Y;
            LeftBound = leftBound;
            RightBound = rightBound;
            Color = color;
        }

        /// <summary>One step: move in -1..1, a jump only from the ground.</summary>
        public void Update(float dt, float move, bool jump, ISimHooks hooks)
        {
            Vx = Mathf.Clamp(move, -1f, 1f) * GameConfig.SLIME_SPEED;
            if (jump && OnGround)
            {
                OnGround = false;
                Vy = -GameConfig.SLIME_JUMP_V;
                Squish = -0.15f;
                hooks.Sfx("jump", 0.45f);
            }
            if (!OnGround)
            {
                Vy += GameConfig.SLIME_GRAVITY * dt;
            }

            float half = GameConfig.SLIME_W / 2f;
            X = Mathf.Clamp(X + Vx * dt, LeftBound + half, RightBound - half);
            Y += Vy * dt;

            // Приземление: снап к земле, пыль, звук и сплющивание по скорости падения.
            if (!OnGround && Y >= GameConfig.GROUND_FOOT_Y)
            {
                float impact = Vy;
                Y = GameConfig.GROUND_FOOT_Y;
                Vy = 0f;
                OnGround = true;
                hooks.EmitDust(X, Y, impact);
                hooks.Sfx("land", Mathf.Clamp01(0.2f + impact / 3000f));
                Squish = Mathf.Min(0.3f, impact / 5000f);
            }

            // Пыль из-под слайма при беге по земле.
            _runDustTimer -= dt;
            if (OnGround && Mathf.Abs(Vx) > 1f && _runDustTimer <= 0f)
            {
                hooks.EmitRunDust(X, Y, Vx);
                _runDustTimer = 0.12f;
            }

            Squish = Mathf.Lerp(Squish, 0f, Mathf.Min(1f, dt * 10f));
        }

        /// <summary>
        /// Shoulders and arm directions in pixels, with the sizes SlimeView builds its capsules
        /// from: the arms hang beside the body on the ground and are raised in the air.
        /// </summary>
        public ArmGeometry Geometry()
        {
            float w = GameConfig.SLIME_W;
            float h = GameConfig.SLIME_H;
            float shoulderY = Y - h * 0.45f;
            float rise = OnGround ? 0f : 1f;
            // Angle from straight down toward the outside: 35° hanging, 130° raised.
            float ang = Mathf.Lerp(35f, 130f, rise) * Mathf.Deg2Rad;
            float sx = Mathf.Sin(ang);
            float sy = Mathf.Cos(ang);
            return new ArmGeometry
            {
                ShoulderL = new Vector2(X - w * 0.4f, shoulderY),
                ShoulderR = new Vector2(X + w * 0.4f, shoulderY),
                DirL = new Vector2(-sx, sy),
                DirR = new Vector2(sx, sy),
                Length = w * 0.24f,
                Thickness = Mathf.Max(6, (int)(h * 0.34f)),
            };
        }
    }
}

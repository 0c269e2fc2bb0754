using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Игровые величины в пикселях холста 1920x1080 (Y вниз, см. PixelSpace).
    /// Размеры задаются в пространстве дизайна 1280x720 и масштабируются через S().
    /// </summary>
    public static class GameConfig
    {
        /// <summary>
        /// Scales a design value (1280x720) to the 1920x1080 canvas, rounded to whole pixels.
        /// </summary>
        public static int S(float v) => Mathf.RoundToInt(v * 1.5f);

        // ---- Мяч ----
        public static readonly float BALL_R = S(16f);

        // ---- Слайм ----
        public static readonly float SLIME_W = S(110f);
        public static readonly float SLIME_H = S(58f);
        /// <summary>Horizontal speed at full input, px/s.</summary>
        public static readonly float SLIME_SPEED = S(430f);
        /// <summary>Upward speed at take-off, px/s (about 250 px of rise).</summary>
        public static readonly float SLIME_JUMP_V = S(900f);
        /// <summary>Slime gravity, px/s².</summary>
        public static readonly float SLIME_GRAVITY = S(2400f);

        // ---- Поле ----
        public const float NET_X = 960f;
        public static readonly float NET_WIDTH = S(10f);
        public static readonly float NET_TOP_Y = S(540f);
        /// <summary>Top edge of the sand strip.</summary>
        public static readonly float GROUND_Y = S(620f);
        /// <summary>Row where the slimes stand (z = 0), below the sand's top edge.</summary>
        public static readonly float GROUND_FOOT_Y = S(650f);

        public static readonly string[] DEFAULT_NAMES = { "Игрок 1", "Игрок 2" };

        /// <summary>Руки у слаймов (GameSettings.arms).</summary>
        public static bool ArmsEnabled = true;

        /// <summary>Свечение и след быстрого мяча (GameSettings.ball_glow).</summary>
        public static bool BallGlowEnabled;
    }
}

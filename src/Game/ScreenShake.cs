using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Тряска экрана: amount в пикселях каждый кадр превращается в случайное смещение камеры
    /// и со временем гаснет.
    /// </summary>
    public sealed class ScreenShake
    {
        /// <summary>
        /// Upper limit of the shake amplitude in canvas pixels, applied after the preset scale in
        /// AddShake.
        /// </summary>
        public static readonly float MaxAmount = GameConfig.S(22f);

        // Значения настройки тряски.
        public const string SHAKE_STRONG = "shake_strong";
        public const string SHAKE_MEDIUM = "shake_medium";
        public const string SHAKE_WEAK = "shake_weak";
        public const string SHAKE_OFF = "shake_off";
        public const float DefaultScale = 0.6f;

        /// <summary>
        /// Starts at medium so a director that never calls SetPreset still shakes at DefaultScale.
        /// </summary>
        private string _preset = SHAKE_MEDIUM;
        private float _scale = DefaultScale;
        private float _amount;

        public string Preset => _preset;
        public float Scale => _scale;
        public float Amount => _amount;
        public bool IsShaking => _amount > 0f;

        public static float ScaleOf(string preset)
        {
            switch (preset)
            {
                case SHAKE_STRONG: return 1f;
                // Medium and any unrecognised preset both map to DefaultScale, so a bad value
                // never disables shaking.
                case SHAKE_MEDIUM: return DefaultScale;
                case SHAKE_WEAK: return 0.2f;
                case SHAKE_OFF: return 0f;
                default: return DefaultScale;
            }
        }

        /// <summary>Принимает как новые значения (shake_strong), так и старые (strong) из settings.json.</summary>
        public static string Normalize(string preset)
        {
            switch (preset)
            {
                case "strong": return SHAKE_STRONG;
                case "medium": return SHAKE_MEDIUM;
                case "weak": return SHAKE_WEAK;
                case "off": return SHAKE_OFF;
                // Values already in the new form, and unknown ones, pass through unchanged;
                // Sanitize rejects the unknown ones afterwards.
                default: return preset;
            }
        }

        public void SetPreset(string preset)
        {
            // The normalised name is stored so Preset always reports the new form, even when the
            // old short form was passed in.
            _preset = Normalize(preset);
            _scale = ScaleOf(_preset);
        }

        /// <summary>Всплеск тряски с учётом пресета; ограничен MaxAmount, а
        /// слабые удары не перебивают более сильные.</summary>
        public void AddShake(float amount)
        {
            // With the off preset the scale is 0, so every burst becomes 0 and the current amount
            // only decays.
            amount *= _scale;
            // Max keeps a stronger shake already running; Min then caps it, e.g. 30 scaled by 1
            // becomes MaxAmount.
            _amount = Mathf.Min(MaxAmount, Mathf.Max(_amount, amount));
        }

        /// <summary>Затухание: множитель <c>max(0, 1 - dt * 8)</c> за шаг,
        /// обнуление ниже 0.3.</summary>
        public void UpdateShake(float dt)
        {
            // At 60 fps the factor is about 0.87 per step; dt of 0.125 s or more zeroes it at
            // once.
            _amount *= Mathf.Max(0f, 1f - dt * 8f);
            if (_amount < 0.3f)
            {
                // The snap to zero ends the shake in finite time and makes IsShaking false.
                _amount = 0f;
            }
        }

        public void Clear() => _amount = 0f;

        /// <summary>Смещение одного кадра в пикселях холста; числа целые.</summary>
        public Vector2 GetOffsetPixels()
        {
            if (_amount <= 0f)
            {
                return Vector2.zero;
            }

            // The cast truncates toward zero, so an amount below 1 gives a zero offset.
            return new Vector2(
                (int)Random.Range(-_amount, _amount),
                (int)Random.Range(-_amount, _amount));
        }

        /// <summary>
        /// То же смещение в мировых единицах. Y экрана растёт вниз, а мировой — вверх, поэтому Y
        /// отрицательный.
        /// </summary>
        public Vector2 GetOffsetWorld() => ToWorldOffset(GetOffsetPixels());

        /// <summary>
        /// Converts each axis with PixelSpace.Len and flips Y, because canvas Y grows downward.
        /// </summary>
        public static Vector2 ToWorldOffset(Vector2 pixelOffset) =>
            new Vector2(PixelSpace.Len(pixelOffset.x), -PixelSpace.Len(pixelOffset.y));
    }
}

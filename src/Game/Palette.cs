using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Цвета игры: фон и контуры, интерфейс, мяч, сетка и цвета слаймов.
    /// </summary>
    public static class Palette
    {
        /// <summary>A colour a player can pick for a slime.</summary>
        public sealed class CharacterColor
        {
            public readonly string Id;
            public readonly Color Rgb;

            public CharacterColor(string id, Color rgb)
            {
                Id = id;
                Rgb = rgb;
            }
        }

        public static readonly Color INDIGO = Rgb(39, 35, 84);
        public static readonly Color GOLD = Rgb(255, 206, 92);
        public static readonly Color CELADON = Rgb(178, 226, 182);
        public static readonly Color SEAGRASS = Rgb(58, 163, 128);
        public static readonly Color CERULEAN = Rgb(36, 123, 186);
        public static readonly Color SAND = Rgb(232, 209, 158);
        public static readonly Color BALL_LIGHT = Rgb(255, 243, 200);
        public static readonly Color BALL_DARK = Rgb(236, 146, 52);
        public static readonly Color NET_COLOR = Rgb(245, 245, 240);
        public static readonly Color SCORE_COLOR = INDIGO;
        public static readonly Color P1_COLOR = SEAGRASS;
        public static readonly Color P2_COLOR = CERULEAN;

        /// <summary>The five swatches of the Players tab, in drawing order.</summary>
        public static readonly CharacterColor[] CHARACTER_COLORS =
        {
            new CharacterColor("seagrass", SEAGRASS),
            new CharacterColor("cerulean", CERULEAN),
            new CharacterColor("coral", Rgb(240, 110, 95)),
            new CharacterColor("plum", Rgb(150, 90, 170)),
            new CharacterColor("sun", Rgb(245, 190, 50)),
        };

        /// <summary>The swatch colour with this id, or the fallback for an unknown id.</summary>
        public static Color ColorById(string id, Color fallback)
        {
            foreach (CharacterColor c in CHARACTER_COLORS)
            {
                if (c.Id == id)
                {
                    return c.Rgb;
                }
            }
            return fallback;
        }

        private static Color Rgb(int r, int g, int b)
        {
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }
    }
}

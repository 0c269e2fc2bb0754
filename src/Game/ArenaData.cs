/*
 * Maps each arena to a string id, a display label and a sky and ground color pair, each through a
 * switch on the Arena value. Id and FromId invert each other for the three arenas; every unmatched
 * value or id falls to the beach case, so no lookup throws.
 */
using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Арены: идентификаторы, названия и цвета неба и земли.
    /// </summary>
    public static class ArenaData
    {
        public static string Id(Arena a)
        {
            switch (a)
            {
                case Arena.Arctic: return "arena_arctic";
                case Arena.Space: return "arena_space";
                default: return "arena_beach";
            }
        }

        /// <summary>
        /// A null or unknown id also reaches the default branch and gives Beach, since a C# string
        /// switch sends null to default.
        /// </summary>
        public static Arena FromId(string id)
        {
            switch (id)
            {
                case "arena_arctic": return Arena.Arctic;
                case "arena_space": return Arena.Space;
                default: return Arena.Beach;
            }
        }

        /// <summary>Название арены для интерфейса.</summary>
        public static string Label(Arena a)
        {
            switch (a)
            {
                case Arena.Arctic: return "Арктика";
                case Arena.Space: return "Космос";
                default: return "Пляж";
            }
        }

        /// <summary>
        /// Turns 0–255 channel values into Unity's 0–1 floats with full alpha; for example, 255
        /// becomes 1 and 51 becomes 0.2.
        /// </summary>
        private static Color Rgb(int r, int g, int b)
        {
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>
        /// Every branch assigns both out parameters, and the default branch covers Beach along with
        /// any other value.
        /// </summary>
        public static void PaletteOf(Arena a, out Color sky, out Color ground)
        {
            switch (a)
            {
                case Arena.Arctic:
                    sky = Rgb(178, 210, 230);
                    ground = Rgb(236, 242, 247);
                    return;
                case Arena.Space:
                    sky = Rgb(170, 155, 210);
                    ground = Rgb(90, 80, 130);
                    return;
                default:
                    sky = Rgb(188, 216, 193);
                    ground = Rgb(233, 217, 133);
                    return;
            }
        }

        /// <summary>
        /// Code that walks this array sees the arenas in the order Beach, Arctic, Space.
        /// </summary>
        public static readonly Arena[] All = { Arena.Beach, Arena.Arctic, Arena.Space };
    }
}

using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Доступные разрешения окна игры. Разрешение, которое помещается на рабочий стол,
    /// открывается в окне, иначе — в полноэкранном окне.
    /// </summary>
    public static class ScreenResolution
    {
        /// <summary>Разрешение по умолчанию.</summary>
        public const string Default = "res_1920x1080";

        /// <summary>Запас по высоте на рамку окна и панель задач.</summary>
        private const int ChromeHeight = 90;

        public readonly struct Option
        {
            public readonly string Id;
            public readonly int Width;
            public readonly int Height;
            public readonly string Label;

            public Option(string id, int width, int height, string label)
            {
                Id = id;
                Width = width;
                Height = height;
                Label = label;
            }
        }

        /// <summary>Варианты 16:9.</summary>
        public static readonly Option[] Options =
        {
            new Option("res_1280x720", 1280, 720, "1280×720"),
            new Option("res_1920x1080", 1920, 1080, "1920×1080"),
            new Option("res_2560x1440", 2560, 1440, "2560×1440"),
            new Option("res_3840x2160", 3840, 2160, "3840×2160"),
        };

        /// <summary>Идентификаторы вариантов.</summary>
        public static readonly string[] Ids = BuildIds();

        /// <summary>Подписи вариантов в том же порядке, что и Ids.</summary>
        public static readonly string[] Labels = BuildLabels();

        private static string[] BuildIds()
        {
            var ids = new string[Options.Length];
            for (int i = 0; i < Options.Length; i++)
            {
                ids[i] = Options[i].Id;
            }
            return ids;
        }

        private static string[] BuildLabels()
        {
            var labels = new string[Options.Length];
            for (int i = 0; i < Options.Length; i++)
            {
                labels[i] = Options[i].Label;
            }
            return labels;
        }

        /// <summary>Проверка, что идентификатор относится к известным вариантам.</summary>
        public static bool IsValid(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            for (int i = 0; i < Options.Length; i++)
            {
                if (Options[i].Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Следующий вариант по кругу.</summary>
        public static string Next(string id)
        {
            int index = System.Array.IndexOf(Ids, id);
            // An unknown id gives index -1, so the list wraps to the first option.
            return Ids[(index + 1) % Ids.Length];
        }

        /// <summary>Подпись варианта или пустая строка для неизвестного.</summary>
        public static string LabelOf(string id)
        {
            Option o = Find(id);
            // A default Option has Width 0, which is how "not found" is detected.
            return o.Width > 0 ? o.Label : "";
        }

        /// <summary>True, если <see cref="Apply"/> откроет вариант в окне (он помещается на рабочий стол).</summary>
        public static bool WillBeWindowed(string id)
        {
            Option o = Find(id);
            if (o.Width == 0)
            {
                // Unknown ids report windowed, matching Apply, which changes nothing for them.
                return true;
            }

            DesktopSize(out int width, out int height);
            // Only the height gets the extra margin; a width equal to the desktop width still
            // fits.
            return o.Width <= width && o.Height + ChromeHeight <= height;
        }

        private static Option Find(string id)
        {
            for (int i = 0; i < Options.Length; i++)
            {
                if (Options[i].Id == id)
                {
                    return Options[i];
                }
            }
            return default;
        }

        /// <summary>
        /// Применяет разрешение: если оно помещается на рабочий стол — в окне,
        /// иначе — в полноэкранном окне. Ничего не делает, если режим уже такой же.
        /// </summary>
        public static void Apply(string id)
        {
            Option o = Find(id);
            if (o.Width == 0)
            {
                return;
            }
            // В редакторе разрешение не меняется.
            if (Application.isEditor)
            {
                return;
            }

            DesktopSize(out int width, out int height);
            // For example 1920×1080 on a 1920×1080 desktop needs 1170 pixels of height, so it
            // opens as a fullscreen window.
            FullScreenMode mode = o.Width <= width && o.Height + ChromeHeight <= height
                ? FullScreenMode.Windowed
                : FullScreenMode.FullScreenWindow;

            // This check avoids calling SetResolution again every time ApplyPrefs runs.
            if (Screen.width == o.Width && Screen.height == o.Height && Screen.fullScreenMode == mode)
            {
                return; // уже применено
            }

            Screen.SetResolution(o.Width, o.Height, mode);
        }

        private static void DesktopSize(out int width, out int height)
        {
            width = Display.main != null ? Display.main.systemWidth : 0;
            height = Display.main != null ? Display.main.systemHeight : 0;
            if (width <= 0 || height <= 0)
            {
                // The current screen resolution is used when Display gives no size.
                width = Screen.currentResolution.width;
                height = Screen.currentResolution.height;
            }
        }
    }
}

/*
 * Keeps the user's preferences as string ids and flags, stored as JSON through JsonUtility in the
 * application's persistent data folder. Load starts from a freshly constructed instance and
 * overlays what the file holds, so keys missing from the file keep their field initializers.
 * Sanitize then forces every value back into its allowed set. GameDirector.ApplyPrefs calls
 * Sanitize again before using the values. Reading and writing failures are logged as warnings,
 * never thrown.
 */
using System;
using System.IO;
using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Пользовательские настройки, сохраняемые в settings.json в каталоге данных приложения.
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        /// <summary>Имя файла настроек.</summary>
        private const string FILE_NAME = "settings.json";

        // ---- Игроки ----
        public string p1_name = GameConfig.DEFAULT_NAMES[0];
        public string p2_name = GameConfig.DEFAULT_NAMES[1];
        // ---- Управление ----
        public string input_mode = "auto";   // auto / keyboard / gamepad
        /// <summary>
        /// This "ai" default applies only when the key is absent; an unrecognised stored value is
        /// reset to "duo" by Sanitize instead.
        /// </summary>
        public string game_mode = "ai";      // duo / ai
        public string ai_difficulty = "auto"; // easy / medium / hard / auto
        // ---- Звук и оформление ----
        public string volume = "vol_high";
        public string shake = "shake_medium";
        public string arena = "arena_beach";
        public string p1_color = "seagrass";
        public string p2_color = "cerulean";
        public bool arms = true;
        public bool ball_glow;
        public bool star_sound = true;
        /// <summary>Разрешение окна игры. По умолчанию <see cref="ScreenResolution.Default"/>.</summary>
        public string resolution = ScreenResolution.Default;

        /// <summary>
        /// Recomputed on every access by combining the platform data folder with the file name.
        /// </summary>
        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, FILE_NAME);

        /// <summary>Загрузка настроек. Значения из файла накладываются на значения по умолчанию,
        /// затем всё проверяется.</summary>
        public static GameSettings Load()
        {
            var s = new GameSettings();
            try
            {
                // On a first run there is no file, so s keeps all defaults.
                if (File.Exists(FilePath))
                {
                    // Only fields present in the JSON are overwritten on s. Malformed text throws,
                    // and the catch below handles it.
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath), s);
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure still falls through to Sanitize, so the caller always
                // gets a usable instance.
                Debug.LogWarning("Не удалось прочитать настройки: " + e.Message);
            }
            s.Sanitize();
            return s;
        }

        public void Save()
        {
            try
            {
                // Pretty-printed, whole-file overwrite; only public fields are written, so
                // FilePath and DifficultyValue never reach the file.
                File.WriteAllText(FilePath, JsonUtility.ToJson(this, true));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Не удалось сохранить настройки: " + e.Message);
            }
        }

        /// <summary>
        /// Приводит значения к допустимым: пустые имена заменяются именами по умолчанию,
        /// длинные обрезаются до 12 символов, неизвестные значения сбрасываются.
        /// </summary>
        public void Sanitize()
        {
            // The null and empty check comes before the Length checks below, which would throw on
            // null.
            if (string.IsNullOrEmpty(p1_name))
            {
                p1_name = GameConfig.DEFAULT_NAMES[0];
            }
            if (string.IsNullOrEmpty(p2_name))
            {
                p2_name = GameConfig.DEFAULT_NAMES[1];
            }
            // Runs after the default substitution. For example, a 15-character name keeps its
            // first 12 characters.
            if (p1_name.Length > 12)
            {
                p1_name = p1_name.Substring(0, 12);
            }
            if (p2_name.Length > 12)
            {
                p2_name = p2_name.Substring(0, 12);
            }
            if (input_mode != "auto" && input_mode != "keyboard" && input_mode != "gamepad")
            {
                input_mode = "auto";
            }
            if (game_mode != "duo" && game_mode != "ai")
            {
                game_mode = "duo";
            }
            // "auto" survives here; GameDirector turns it into a concrete difficulty every step
            // from the star difference.
            if (ai_difficulty != "easy" && ai_difficulty != "medium"
                && ai_difficulty != "hard" && ai_difficulty != "auto")
            {
                ai_difficulty = "auto";
            }
            // Old short ids are mapped first, so "strong" from an older file becomes shake_strong
            // instead of falling back to medium.
            shake = ScreenShake.Normalize(shake);
            if (shake != ScreenShake.SHAKE_STRONG && shake != ScreenShake.SHAKE_MEDIUM
                && shake != ScreenShake.SHAKE_WEAK && shake != ScreenShake.SHAKE_OFF)
            {
                shake = ScreenShake.SHAKE_MEDIUM;
            }
            if (!SfxPlayer.IsValidPreset(volume))
            {
                volume = "vol_high";
            }
            if (arena != "arena_beach" && arena != "arena_arctic" && arena != "arena_space")
            {
                arena = "arena_beach";
            }
            // Null, empty or unlisted ids all fall back to the default resolution.
            if (!ScreenResolution.IsValid(resolution))
            {
                resolution = ScreenResolution.Default;
            }
            if (!IsKnownColor(p1_color))
            {
                p1_color = "seagrass";
            }
            if (!IsKnownColor(p2_color))
            {
                p2_color = "cerulean";
            }
        }

        /// <summary>
        /// A linear scan with ordinal string equality over the palette entries.
        /// </summary>
        private static bool IsKnownColor(string id)
        {
            foreach (Palette.CharacterColor c in Palette.CHARACTER_COLORS)
            {
                if (c.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Сложность ИИ как значение перечисления; auto и неизвестные значения дают Medium.
        /// </summary>
        public Difficulty DifficultyValue => ai_difficulty switch
        {
            "easy" => Difficulty.Easy,
            "hard" => Difficulty.Hard,
            _ => Difficulty.Medium
        };

        /// <summary>
        /// The reverse of DifficultyValue. It can never produce "auto", and any enum value other
        /// than Easy or Hard yields "medium".
        /// </summary>
        public static string IdOf(Difficulty d) => d switch
        {
            Difficulty.Easy => "easy",
            Difficulty.Hard => "hard",
            _ => "medium"
        };
    }
}

/*
 * Checks how settings.json is loaded, saved and cleaned, and how window size keys are stepped
 * through, labelled and applied. Tests that touch the file first call Harness.Reset, which points
 * the config folder at a fresh temporary directory, so each starts without settings.json. Errors
 * captures what an action writes to standard error, so tests here and in other classes can assert
 * on logged warnings.
 */
using System;
using System.IO;
using UnityEngine;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Rules of settings.json (GameSettings) and of the window size (ScreenResolution).</summary>
    public class SettingsRuleTests
    {
        /// <summary>Runs the action and returns what it wrote to standard error (Debug.LogWarning).</summary>
        internal static string Errors(Action action)
        {
            // The previous writer is restored in finally, so a throwing action cannot leave
            // standard error redirected. The exception still propagates, and the buffer is
            // returned only when the action completes.
            var err = new StringWriter();
            TextWriter old = Console.Error;
            Console.SetError(err);
            try { action(); }
            finally { Console.SetError(old); }
            return err.ToString();
        }

        [Fact]
        public void Load_WithoutFile_GivesDefaults()
        {
            Harness.Reset();
            GameSettings s = null;
            // A missing file is not an error: Load logs nothing and returns the defaults.
            Assert.Equal("", Errors(() => s = GameSettings.Load()));
            Assert.Equal("Игрок 1", s.p1_name);
            Assert.Equal("ai", s.game_mode);
            Assert.Equal("vol_high", s.volume);
            Assert.Equal("shake_medium", s.shake);
            Assert.Equal(ScreenResolution.Default, s.resolution);
            Assert.True(s.arms);
            // Loading defaults does not write them back to disk.
            Assert.False(File.Exists(Harness.SettingsFile));
        }

        [Fact]
        public void Load_FileWithSomeFields_KeepsDefaultsForTheRest()
        {
            Harness.Reset();
            // Fields present in the file override the defaults, and the rest keep their initial
            // values.
            File.WriteAllText(Harness.SettingsFile, "{\"p1_name\":\"Вася\",\"arms\":false,\"shake\":\"weak\"}");
            GameSettings s = GameSettings.Load();
            Assert.Equal("Вася", s.p1_name);
            Assert.False(s.arms);
            Assert.Equal("shake_weak", s.shake); // the file goes through Sanitize
            Assert.Equal("Игрок 2", s.p2_name);
            Assert.Equal("ai", s.game_mode); // a missing field keeps the field default, not Sanitize's "duo"
            Assert.True(s.star_sound);
        }

        [Fact]
        public void Load_BrokenFile_GivesDefaultsWithWarning()
        {
            Harness.Reset();
            // The JSON is cut off mid-object, so parsing fails. Load must warn and fall back to
            // defaults rather than keep the name it had read.
            File.WriteAllText(Harness.SettingsFile, "{\"p1_name\":\"Вася\",\"game_mode\":");
            GameSettings s = null;
            string err = Errors(() => s = GameSettings.Load());
            Assert.Contains("Не удалось прочитать настройки", err);
            Assert.Equal("Игрок 1", s.p1_name);
            Assert.Equal("ai", s.game_mode);
        }

        [Fact]
        public void SaveThenLoad_KeepsEveryField()
        {
            Harness.Reset();
            // Every field gets a valid, non-default value, so a field lost in the round trip would
            // show up.
            var saved = new GameSettings
            {
                p1_name = "Аня", p2_name = "Боб", input_mode = "gamepad", game_mode = "duo", ai_difficulty = "hard",
                volume = SfxPlayer.VolLow, shake = ScreenShake.SHAKE_OFF, arena = "arena_space",
                p1_color = "coral", p2_color = "plum", arms = false, ball_glow = true, star_sound = false,
                resolution = "res_1280x720",
            };
            saved.Save();
            Assert.True(File.Exists(Harness.SettingsFile));
            // Comparing the pretty-printed JSON of both objects checks every serialised field at
            // once, without listing them.
            Assert.Equal(JsonUtility.ToJson(saved, true), JsonUtility.ToJson(GameSettings.Load(), true));
        }

        [Fact]
        public void Save_WhenTheFileCannotBeWritten_OnlyWarns()
        {
            Harness.Reset();
            // A folder at the file's path makes the write fail. Save must catch this and only log,
            // because a thrown error would escape Errors and fail the test.
            Directory.CreateDirectory(Harness.SettingsFile); // a folder where the file should be
            string err = Errors(() => new GameSettings().Save());
            Assert.Contains("Не удалось сохранить настройки", err);
        }

        [Fact]
        public void Sanitize_ReplacesEmptyLongAndUnknownValues()
        {
            // Every field gets an empty, null or unknown value, so each fallback in Sanitize is
            // exercised.
            var s = new GameSettings
            {
                p1_name = "", p2_name = null, input_mode = "joystick", game_mode = "solo", ai_difficulty = "insane",
                volume = "loud", shake = "huge", arena = "arena_moon", p1_color = "black", p2_color = "",
                resolution = "res_800x600",
            };
            s.Sanitize();
            Assert.Equal("Игрок 1", s.p1_name);
            Assert.Equal("Игрок 2", s.p2_name);
            Assert.Equal("auto", s.input_mode);
            Assert.Equal("duo", s.game_mode); // unknown game mode → duo, unlike the field default ai
            Assert.Equal("auto", s.ai_difficulty);
            Assert.Equal("vol_high", s.volume);
            Assert.Equal("shake_medium", s.shake);
            Assert.Equal("arena_beach", s.arena);
            Assert.Equal("seagrass", s.p1_color);
            Assert.Equal("cerulean", s.p2_color);
            Assert.Equal(ScreenResolution.Default, s.resolution);

            // Names cut to 12 characters; old short shake names are kept as their new form.
            var t = new GameSettings { p1_name = "Александрина1", p2_name = "Двенадцать12", shake = "off" };
            // The limit is 12 characters: a 13-character name loses its last character, while one
            // of exactly 12 is kept whole.
            t.Sanitize();
            Assert.Equal("Александрина", t.p1_name);
            Assert.Equal("Двенадцать12", t.p2_name);
            Assert.Equal(ScreenShake.SHAKE_OFF, t.shake);
        }

        [Fact]
        public void ScreenResolution_NextIsValidAndLabel()
        {
            // Next follows the list order, so the first key moves to the second.
            Assert.Equal("res_1920x1080", ScreenResolution.Next("res_1280x720"));
            Assert.Equal("res_1280x720", ScreenResolution.Next("res_3840x2160")); // wraps
            Assert.Equal("res_1280x720", ScreenResolution.Next("bogus"));         // unknown → first
            Assert.True(ScreenResolution.IsValid("res_2560x1440"));
            Assert.False(ScreenResolution.IsValid(null));
            Assert.False(ScreenResolution.IsValid(""));
            Assert.False(ScreenResolution.IsValid("res_800x600"));
            // The label uses the multiplication sign, not the letter x found in the key.
            Assert.Equal("1280×720", ScreenResolution.LabelOf("res_1280x720"));
            // An unknown key has no label, which gives an empty string rather than null.
            Assert.Equal("", ScreenResolution.LabelOf("bogus"));
        }

        [Fact]
        public void ScreenResolution_WindowedOnlyWhenItFitsTheDesktop()
        {
            // The stand-in's desktop is 1920x1080; the window needs 90 px more height.
            Assert.True(ScreenResolution.WillBeWindowed("res_1280x720"));
            // 1080 + 90 px exceeds the 1080-pixel desktop height, so this size is not windowed,
            // while 720 + 90 = 810 fits.
            Assert.False(ScreenResolution.WillBeWindowed("res_1920x1080"));
            Assert.False(ScreenResolution.WillBeWindowed("res_3840x2160"));
            // An unknown key counts as windowed.
            Assert.True(ScreenResolution.WillBeWindowed("bogus"));
        }

        [Fact]
        public void ScreenResolution_ApplySetsScreenAndMode()
        {
            Harness.Reset();
            // A size that fits is applied as a window, and a larger one as a full-screen window at
            // the requested size.
            ScreenResolution.Apply("res_1280x720");
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            ScreenResolution.Apply("res_2560x1440");
            Assert.Equal((2560, 1440, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            ScreenResolution.Apply("bogus"); // unknown: nothing changes
            Assert.Equal((2560, 1440, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        }
    }
}

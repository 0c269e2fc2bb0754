/*
 * Drives the settings jobs through the running game. The panel is opened by tapping the gear
 * texture and then a tab label, and each button press is checked against the settings file read
 * back from disk, since it is saved at once. Other checks use printed sound volumes, screen modes
 * and labels, or scene objects' mesh colours and renderers. LoseStar holds a key that keeps player
 * 1 away from the ball until player 2 earns a star and the game waits for Space.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Jobs 10-17 (volume, settings, names, colours, screen, arena, arms/glow/shake, star sound) through the game.</summary>
    public class SettingsJobTests
    {
        private static string Run(string commands) => Harness.Run(commands);

        private static string Label(string text) => "label \"" + text + "\"";

        /// <summary>Opens the settings panel at a tab.</summary>
        private static string OpenTab(string tab)
        {
            // The gear must be tapped first so the tab labels exist; the output of the tab tap is
            // returned.
            Harness.Tap("texture gear");
            return Harness.Tap(Label(tab));
        }

        /// <summary>A field of the saved settings.json, as its raw JSON without quotes.</summary>
        private static string Saved(string field) =>
            JsonDocument.Parse(File.ReadAllText(Harness.SettingsFile)).RootElement.GetProperty(field).GetRawText().Trim('"');

        /// <summary>
        /// The Multiline ^ matches the first line that starts with "sound NAME" and takes the
        /// number after it; invariant culture keeps "." decimals.
        /// </summary>
        private static float Volume(string output, string sound) =>
            float.Parse(Regex.Match(output, "^sound " + sound + @" (\S+)", RegexOptions.Multiline).Groups[1].Value,
                        System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Runs frames until P2 has a star (player 1 stays away from the serve) and returns the output.</summary>
        private static string LoseStar(GameDirector d, string away)
        {
            // The key is held for at most 20 waits of 0.5 s, stopping early once the star toast
            // waits for Space, and is released at the end.
            string output = Run("down " + away);
            for (int i = 0; i < 20 && !d.AwaitingContinue; i++) output += Run("wait 0.5");
            return output + Run("up " + away);
        }

        [Fact]
        public void Job10_MCyclesTheVolumeSavesItAndEverySoundFollows()
        {
            Harness.StartPlay();
            // From the default, the first M gives vol_off; one more gives vol_low, and two more
            // reach vol_high.
            Run("press m");
            Assert.Equal("vol_off", Saved("volume"));
            Assert.DoesNotContain("sound", Run("press w\nwait 1"));   // jump, land, the ball's hit
            Run("press m");
            Assert.Equal("vol_low", Saved("volume"));
            float low = Volume(Run("press w\nwait 1"), "jump");
            Run("press m\npress m");
            Assert.Equal("vol_high", Saved("volume"));
            float high = Volume(Run("press w\nwait 1"), "jump");
            Assert.InRange(low / high, 0.28f, 0.32f);   // printed to 2 places

            OpenTab("Звук");
            Harness.Tap(Label("Тихо"));
            Assert.Equal("vol_low", Saved("volume"));
            Harness.Tap(Label("Назад"));
            // Choosing Тихо in the sound tab gives exactly the volume that M's low step gave.
            Assert.Equal(low, Volume(Run("press w\nwait 1"), "jump"));
        }

        [Fact]
        public void Job11_GearOpensFourTabsButtonsSaveAtOnceBackAndEscCloseEscQuits()
        {
            // An unknown value falls back to its default; the known ones are read.
            GameDirector d = Harness.StartGame("{\"game_mode\":\"duo\",\"arena\":\"arena_moon\"}");
            Assert.Equal("duo", d.Prefs.game_mode);
            Assert.Equal("arena_beach", d.Prefs.arena);

            // Opened from the menu, the panel takes the clicks over the menu's Play button.
            Run("wait 0.5");
            // The menu is up after 0.5 s, and the gear tap opens the panel over it.
            string shown = Harness.Tap("texture gear");
            Assert.True(d.SettingsOpen);
            // All four tab labels are on screen, each with a position.
            foreach (string tab in new[] { "Игра", "Экран", "Звук", "Игроки" }) Assert.Contains(Label(tab) + " at", shown);
            Harness.Tap(Label("ИИ"));
            Assert.Equal("ai", Saved("game_mode"));
            Harness.Tap(Label("Звук"));
            // Index 1 takes the second Выкл label, the star sound row.
            Harness.Tap(Label("Выкл"), 1);
            Assert.Equal("false", Saved("star_sound"));
            // None of these clicks reached the menu's Play button, so the game is still in the
            // menu.
            Assert.True(d.InMenu);
            Harness.Tap(Label("Назад"));
            Assert.False(d.SettingsOpen);
            Assert.True(d.InMenu);
            Run("press space");

            // With play running, the first Escape only closes the panel; a second Escape with no
            // panel open quits.
            Harness.Tap("texture gear");
            Run("press escape");
            Assert.False(d.SettingsOpen);
            Assert.False(Player.Quit);
            Run("press escape");
            Assert.True(Player.Quit);

            // A broken file gives every default.
            d = Harness.StartGame("{\"game_mode\":\"duo\",");
            Assert.Equal("ai", d.Prefs.game_mode);
        }

        [Fact]
        public void Job12_TypedNamesAreSavedCappedAt12KeepPQuietAndShowInTheToast()
        {
            GameDirector d = Harness.StartPlay("{\"p1_name\":\"Вася\"}");
            OpenTab("Игроки");
            Harness.Tap(Label("Вася"));
            // Four backspaces clear the four letters; Enter then saves the empty name, which
            // becomes the default.
            Run("press backspace\npress backspace\npress backspace\npress backspace\npress enter");
            Assert.Equal("Игрок 1", Saved("p1_name"));   // empty gives the default

            Harness.Tap(Label("Игрок 2"));
            // Seven backspaces clear "Игрок 2". The typed text is cut to 12 characters, and the
            // trailing P is eaten by the field rather than pausing, so the label shows the capped
            // name with a caret.
            Run(string.Concat(Enumerable.Repeat("press backspace\n", 7)) + "type Суперслайм-2000\npress p");
            Assert.False(d.Paused);
            Assert.Contains(Label("Суперслайм-2|"), Run("show"));
            Run("press enter");
            Assert.Equal("Суперслайм-2", Saved("p2_name"));

            Harness.Tap(Label("Назад"));
            // The new name appears in the star toast.
            LoseStar(d, "a");
            Assert.Contains(Label("Суперслайм-2 — звезда!"), Run("show"));
        }

        [Fact]
        public void Job13_ASwatchRecoloursTheSlimeAndItsHUDDot()
        {
            GameDirector d = Harness.StartPlay();
            Color coral = Palette.CHARACTER_COLORS[2].Rgb;
            string hex = ColorUtility.ToHtmlStringRGBA(coral);
            OpenTab("Игроки");
            // The 54-size disc of that colour is matched first in player 1's row; the tap saves
            // the colour and repaints the slime.
            string shown = Harness.Tap("texture disc:54:" + hex);   // the first row is player 1's
            Assert.Equal("coral", Saved("p1_color"));
            Assert.Equal(coral, d.P1.Slime.Color);
            // The HUD dot is the 41-size disc of the same colour.
            Assert.Contains("texture disc:41:" + hex, shown);
            coral = GameMaterials.Vertex(coral);   // as the meshes keep it
            Assert.Contains(coral, GameObject.Find("Dome").GetComponent<MeshFilter>().sharedMesh.colors);
            Assert.Contains(coral, GameObject.Find("ArmL").GetComponent<MeshFilter>().sharedMesh.colors);
        }

        [Fact]
        public void Job14_TheMonitorCyclesTheResolutionWithAHintAndTheScreenTabPicksOne()
        {
            Harness.StartPlay();
            // The first monitor tap moves to 2560x1440 full-screen window and shows a hint label.
            string shown = Harness.Tap("texture mon");
            Assert.Contains("screen 2560x1440 FullScreenWindow", shown);
            Assert.Contains(Label("2560×1440 · во весь экран"), shown);
            Harness.Tap("texture mon");
            shown = Harness.Tap("texture mon");   // 3840x2160, then around to 1280x720, which fits a window
            Assert.Contains("screen 1280x720 Windowed", shown);
            Assert.Contains(Label("1280×720 · окно"), shown);
            Assert.Equal("res_1280x720", Saved("resolution"));
            // The hint is gone after 3 s.
            Assert.DoesNotContain("· окно", Run("wait 3\nshow"));

            OpenTab("Экран");
            Assert.Contains("screen 1920x1080 FullScreenWindow", Harness.Tap(Label("1920×1080")));
            Assert.Equal("res_1920x1080", Saved("resolution"));
        }

        [Fact]
        public void Job15_TheArenaRebuildsTheCourtInItsColours()
        {
            Harness.StartPlay();
            // The default arena has clouds; each chosen arena adds its own decoration and tints
            // the floor mesh with its ground colour.
            Assert.NotNull(GameObject.Find("Cloud"));
            OpenTab("Экран");
            foreach (var (button, deco, arena) in new[] { ("Арктика", "Mountain", Arena.Arctic), ("Космос", "Star", Arena.Space) })
            {
                Harness.Tap(Label(button));
                Assert.NotNull(GameObject.Find(deco));
                ArenaData.PaletteOf(arena, out Color sky, out Color ground);
                Assert.Contains(GameMaterials.Vertex(ground), GameObject.Find("Floor").GetComponent<MeshFilter>().sharedMesh.colors);
            }
            // Switching arenas removes the previous arena's decorations.
            Assert.Null(GameObject.Find("Cloud"));
            Assert.Null(GameObject.Find("Mountain"));
            Assert.Equal("arena_space", Saved("arena"));
        }

        [Fact]
        public void Job16_ArmsOffHideAndStopHittingGlowShowsHaloAndTrailShakePresetScales()
        {
            GameDirector d = Harness.StartPlay();
            // Shake: the serve falls on player 1's dome; strong moves the camera, off does not.
            float CameraMove()
            {
                // Largest distance of the camera from (0, 3, -30) over 90 steps of 0.01 s; zero
                // means it never moved.
                float most = 0f;
                for (int i = 0; i < 90; i++)
                {
                    Run("wait 0.01");
                    most = Mathf.Max(most, (GameObject.Find("Main Camera").transform.position - new Vector3(0f, 3f, -30f)).magnitude);
                }
                return most;
            }
            OpenTab("Экран");
            Harness.Tap(Label("Сильно"));
            Harness.Tap(Label("Назад"));
            Assert.True(CameraMove() > 0f);
            OpenTab("Экран");
            Harness.Tap(Label("Выкл"));   // the shake row comes before the glow row
            Assert.Equal("shake_off", Saved("shake"));
            Harness.Tap(Label("Назад"));
            // R restarts so the serve falls on player 1's dome again with shake off.
            Run("press r");
            Assert.Equal(0f, CameraMove());

            // Glow: a fast ball shows the halo and its trail.
            OpenTab("Экран");
            Harness.Tap(Label("Вкл"));
            Assert.Equal("true", Saved("ball_glow"));
            Harness.Tap(Label("Назад"));
            // The ball is unfrozen and sent sideways at 900 so it is fast enough for the halo and
            // trail.
            d.Ball.Frozen = false;
            d.Ball.X = 700f; d.Ball.Y = 400f; d.Ball.Vx = 900f; d.Ball.Vy = 0f;
            Run("wait 0.1");
            Assert.True(GameObject.Find("Halo").GetComponent<SpriteRenderer>().enabled);
            Assert.True(GameObject.Find("Trail0").GetComponent<SpriteRenderer>().enabled);

            // Arms: a ball thrown at player 1's right arm tip hits it only while arms are on.
            string ThrowAtArm()
            {
                Run("press r\nwait 0.1");
                ArmGeometry g = d.P1.Slime.Geometry();
                Vector2 dir = g.DirR.normalized;
                // The ball is placed along the right arm's direction at length + ball radius +
                // half thickness − 4, overlapping the tip by 4. It is then sent back along the arm
                // at 200.
                Vector2 at = g.ShoulderR + dir * (g.Length + GameConfig.BALL_R + g.Thickness / 2f - 4f);
                d.Ball.Frozen = false;
                d.Ball.X = at.x; d.Ball.Y = at.y; d.Ball.Vx = -dir.x * 200f; d.Ball.Vy = -dir.y * 200f;
                return Run("wait 0.02");
            }
            Assert.Contains("sound hit", ThrowAtArm());
            OpenTab("Игроки");
            Harness.Tap(Label("Нет"));
            Assert.Equal("false", Saved("arms"));
            Harness.Tap(Label("Назад"));
            // Turning arms off removes both arm objects, and the same throw then plays no hit.
            Assert.Null(GameObject.Find("ArmL"));
            Assert.Null(GameObject.Find("ArmR"));
            Assert.DoesNotContain("sound hit", ThrowAtArm());
        }

        [Fact]
        public void Job17_TheStarSoundPlaysAsAStarIsWonOnlyWhenOn()
        {
            // Standard error is captured only while the game starts, to check that no shader
            // message was printed.
            TextWriter stderr = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            GameDirector d;
            try { d = Harness.StartPlay(); }
            finally { Console.SetError(stderr); }
            Assert.DoesNotContain("шейдер", log.ToString());

            // The star sound plays by default when player 2 wins a star.
            Assert.Contains("sound star", LoseStar(d, "a"));
            Run("press space\nwait 2");   // the slimes swap: player 1 is on the right
            OpenTab("Звук");
            Harness.Tap(Label("Выкл"), 1);   // the second row: the star sound
            Assert.Equal("false", Saved("star_sound"));
            Harness.Tap(Label("Назад"));
            // Player 1 is now on the right, so holding D keeps it away; player 2 reaches its
            // second star with no star sound.
            string output = LoseStar(d, "d");
            Assert.Equal(2, d.P2.Stars);
            Assert.DoesNotContain("sound star", output);
        }
    }
}

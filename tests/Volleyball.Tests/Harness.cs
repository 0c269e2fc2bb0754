using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Volleyball.Game;
using Xunit;

// The stand-in's scene is process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Volleyball.Tests
{
    /// <summary>Starts the programs the way examples/Play does and drives them with player commands.</summary>
    public static class Harness
    {
        /// <summary>The folder settings.json is saved in for the current test.</summary>
        public static string SettingsDir { get; private set; }

        public static string SettingsFile => Path.Combine(SettingsDir, "settings.json");

        /// <summary>A clean scene and an empty settings folder; settings.json may be written before a start.</summary>
        public static void Reset()
        {
            Player.Reset();
            string root = Path.Combine(Path.GetTempPath(), "volleyball-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            SettingsDir = Path.Combine(root, "unity3d", "DefaultCompany", "Volleyball");
            Directory.CreateDirectory(SettingsDir);
        }

        /// <summary>The game as `-- game` starts it, with the given settings.json (null: none).</summary>
        public static GameDirector StartGame(string settingsJson = null)
        {
            Reset();
            if (settingsJson != null) File.WriteAllText(SettingsFile, settingsJson);
            return Program.LoadGame().Director;
        }

        /// <summary>The game past the splash and the menu, in play.</summary>
        public static GameDirector StartPlay(string settingsJson = null)
        {
            GameDirector director = StartGame(settingsJson);
            Run("wait 0.5\npress space\n");
            return director;
        }

        /// <summary>The scene-based match as `-- match` loads it.</summary>
        public static void StartMatch()
        {
            Reset();
            Program.LoadMatch();
        }

        /// <summary>Clicks the middle of the nth shown label or texture starting with item; returns the output and a new show.</summary>
        public static string Tap(string item, int nth = 0)
        {
            Match m = Regex.Matches(Run("show"), "^" + Regex.Escape(item) + @"\S* at (-?\d+),(-?\d+) (\d+)x(\d+)", RegexOptions.Multiline)[nth];
            int[] r = Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
            return Run($"click {r[0] + r[2] / 2} {r[1] + r[3] / 2}\nshow");
        }

        /// <summary>Runs player commands on the current scene and returns what they printed.</summary>
        public static string Run(string commands)
        {
            var output = new StringWriter();
            Player.Out = output;
            Player.Run(new StringReader(commands));
            Player.Out = Console.Out;
            return output.ToString();
        }
    }
}

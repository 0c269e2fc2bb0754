// Stand-in for UnityEngine (time, application, screen, debug, part E1): only the members the game
// calls. Not Unity's code.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Frame time: every frame lasts 1/60 s.</summary>
    public static class Time
    {
        internal static bool inFixedStep;

        /// <summary>1/60 s; inside FixedUpdate it is the fixed step, as in Unity.</summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; internal set; }

        internal static void Reset()
        {
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
            unscaledTime = 0f;
        }
    }

    public static class Application
    {
        internal static bool quitRequested;

        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version => "1.0";

        /// <summary>Unity's Linux rule: $XDG_CONFIG_HOME (else ~/.config)/unity3d/COMPANY/PRODUCT; the folder is created.</summary>
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                    config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                string path = Path.Combine(config, "unity3d", "DefaultCompany", "Volleyball");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Ends Player.Run after the current frame.</summary>
        public static void Quit() => quitRequested = true;

        internal static void Reset()
        {
            quitRequested = false;
            targetFrameRate = -1;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>The window: 1920x1080 in a fullscreen window at start, on a 1920x1080 desktop.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The desktop's resolution.</summary>
        public static Resolution currentResolution => new Resolution { width = Display.main.systemWidth, height = Display.main.systemHeight };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    /// <summary>The one monitor, a 1920x1080 desktop.</summary>
    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    /// <summary>Log lines go to standard error.</summary>
    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public enum SimulationMode2D { FixedUpdate, Update, Script }

    /// <summary>Only the simulation mode is kept; the game moves everything itself.</summary>
    public static class Physics2D
    {
        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;
    }
}

// Stand-in for Unity's player loop (part E1): not part of Unity's API and not Unity's code.
// Runs frames over the scene and reads the player commands of shared/LAYOUT.md.
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>Drives the stand-in: frames run by player commands read from a reader.</summary>
    public static class Player
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static double fixedTime; // frame time not yet stepped by FixedUpdate

        /// <summary>Where everything the stand-in prints goes.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool Quit => Application.quitRequested;

        /// <summary>Clears the scene (every object counts as destroyed) and resets time, input, screen and quit.</summary>
        public static void Reset()
        {
            Object.generation++;
            Object.pendingDestroy.Clear();
            GameObject.all.Clear();
            Lifecycle.Clear();
            Time.Reset();
            fixedTime = 0;
            InputRuntime.Reset();
            Screen.Reset();
            Application.Reset();
            Physics2D.simulationMode = SimulationMode2D.FixedUpdate;
            GUI.BeginFrame();
            Random.Reset();
        }

        /// <summary>
        /// One frame: input update, Start for new behaviours, FixedUpdate steps, Start for behaviours
        /// the steps made, Update, LateUpdate, OnGUI, then the deferred destroys.
        /// </summary>
        private static void Frame()
        {
            InputRuntime.Update();
            float dt = Time.deltaTime;
            Time.unscaledTime += dt;

            Lifecycle.StartNew();

            // Float steps summed in double stay exact, so 1/120 s gives exactly two steps a frame.
            fixedTime += dt;
            Time.inFixedStep = true;
            while (Time.fixedDeltaTime > 0f && fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                Lifecycle.SendAll("FixedUpdate");
            }
            Time.inFixedStep = false;

            Lifecycle.StartNew();
            Lifecycle.SendAll("Update");
            Lifecycle.SendAll("LateUpdate");
            GUI.BeginFrame();
            Lifecycle.SendAll("OnGUI");
            Object.DestroyPending();
        }

        /// <summary>Runs the player commands, one a line, until the end of input or Application.Quit.</summary>
        public static void Run(TextReader commands)
        {
            string line;
            while (!Quit && (line = commands.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    Command(line);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Console.Error.WriteLine($"bad command: {line}");
                }
            }
        }

        private static void Command(string line)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "wait":
                    Frames((int)Math.Round(double.Parse(w[1], Inv) * 60));
                    break;
                case "down":
                case "up":
                case "press":
                    Button(w[0], KeyNamed(w[1]), w[1]);
                    break;
                case "type":
                    foreach (char c in line.Length > 5 ? line.Substring(5) : "")
                    {
                        if (Quit) break;
                        InputRuntime.text.Enqueue(c);
                        Frame();
                    }
                    break;
                case "click":
                    Mouse.current.position.next = new Vector2(float.Parse(w[1], Inv), Screen.height - float.Parse(w[2], Inv));
                    Button("press", Mouse.current.leftButton, "leftButton");
                    break;
                case "pad":
                    Pad(w);
                    break;
                case "show":
                    Show();
                    break;
                case "where":
                    for (int i = 1; i < w.Length; i++)
                    {
                        GameObject go = GameObject.Find(w[i]);
                        Out.WriteLine(go != null ? $"{w[i]} at {go.transform.position}" : $"{w[i]} not found");
                    }
                    break;
                default:
                    Console.Error.WriteLine($"unknown command: {line}");
                    break;
            }
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count && !Quit; i++) Frame();
        }

        private static KeyControl KeyNamed(string name) =>
            Keyboard.current.keys.TryGetValue(name, out KeyControl key) ? key : null;

        /// <summary>down / up set the held state; press holds for one frame and releases for one frame.</summary>
        private static void Button(string verb, ButtonControl button, string name)
        {
            if (button == null)
            {
                Console.Error.WriteLine($"unknown key or button: {name}");
                return;
            }
            if (verb == "down") button.next = true;
            else if (verb == "up") button.next = false;
            else if (verb == "press")
            {
                button.next = true;
                Frames(1);
                button.next = false;
                Frames(1);
            }
            else Console.Error.WriteLine($"unknown button command: {verb}");
        }

        /// <summary>pad add | pad N down|up|press BUTTON | pad N stick X Y</summary>
        private static void Pad(string[] w)
        {
            if (w[1] == "add")
            {
                Gamepad.pads.Add(new Gamepad());
                return;
            }
            int index = int.Parse(w[1], Inv);
            if (index < 0 || index >= Gamepad.pads.Count)
            {
                Console.Error.WriteLine($"no gamepad {index}");
                return;
            }
            Gamepad pad = Gamepad.pads[index];
            if (w[2] == "stick")
                pad.leftStick.next = new Vector2(float.Parse(w[3], Inv), float.Parse(w[4], Inv));
            else
                Button(w[2], pad.buttons.TryGetValue(w[3], out ButtonControl b) ? b : null, w[3]);
        }

        /// <summary>The screen, the last frame's GUI records, and each visible TMP_Text.</summary>
        private static void Show()
        {
            Out.WriteLine($"screen {Screen.width}x{Screen.height} {Screen.fullScreenMode}");
            foreach (string shown in GUI.Shown) Out.WriteLine(shown);
            foreach (TMP_Text t in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                if (t.enabled) Out.WriteLine($"text {t.name} \"{t.text}\"");
        }
    }
}

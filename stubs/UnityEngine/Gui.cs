// Stand-in for UnityEngine (IMGUI, part E2): only the members the game calls. Not Unity's code.
// Nothing is drawn: each label and texture of a frame is recorded with its rect through GUI.matrix.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();

        /// <summary>1.2 times the font size, rounded; 16 for the default size 0.</summary>
        public float lineHeight => fontSize == 0 ? 16f : (float)Math.Round(fontSize * 1.2f);
    }

    /// <summary>Only the font (a plain holder here, not an asset).</summary>
    public class GUISkin
    {
        public Font font { get; set; }
    }

    public static class GUI
    {
        /// <summary>The records of the current frame: <c>label "TEXT" at X,Y WxH</c> and <c>texture NAME at X,Y WxH</c>.</summary>
        internal static readonly List<string> Shown = new List<string>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin { font = new Font("LegacyRuntime") };

        /// <summary>Clears the frame's records and resets the matrix.</summary>
        internal static void BeginFrame()
        {
            Shown.Clear();
            matrix = Matrix4x4.identity;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Shown.Add("label \"" + text + "\" at " + Place(position));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null) return;
            Shown.Add("texture " + image.name + " at " + Place(position));
        }

        /// <summary><c>X,Y WxH</c> of the rect after GUI.matrix, in rounded pixels.</summary>
        static string Place(Rect r)
        {
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x, r.y, 0f));
            Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.x + r.width, r.y + r.height, 0f));
            return Round(a.x) + "," + Round(a.y) + " " + Round(b.x - a.x) + "x" + Round(b.y - a.y);
        }

        static int Round(float v) => (int)Math.Round(v);
    }
}

/*
 * Parse scans the string once with an index passed by ref into the helpers, tracking the active
 * command, the current point and the subpath start. Each drawing command appends points to the
 * open contour, and Ensure opens a new one when a command follows Z or the path starts without M.
 * A failed number read clears the command, so stray characters are skipped until the next command
 * letter. ParseShape only pairs Parse's result with a fill color.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Volleyball.Game
{
    // Turns an SVG path "d" attribute into polyline contours: absolute
    // M/L/H/V/C/Z plus their relative forms. Cubic Béziers are flattened
    // into segments; other commands are skipped.
    public static class SvgPathParser
    {
        /// <summary>
        /// This is the fixed point count per curve, or the upper bound when an adaptive tolerance
        /// is given.
        /// </summary>
        public const int DEFAULT_BEZIER_SEGMENTS = 16;

        public struct Shape
        {
            public List<List<Vector2>> Contours;
            public Color Fill;
            public Shape(List<List<Vector2>> contours, Color fill) { Contours = contours; Fill = fill; }
        }

        public static Shape ParseShape(string d, Color fill, int bezierSegments = DEFAULT_BEZIER_SEGMENTS,
            float adaptiveTolerance = 0f)
        {
            return new Shape(Parse(d, bezierSegments, adaptiveTolerance), fill);
        }

        // Parse a full path "d" attribute. Coordinates stay in the path's own
        // y-down space.
        public static List<List<Vector2>> Parse(string d, int bezierSegments = DEFAULT_BEZIER_SEGMENTS,
            float adaptiveTolerance = 0f)
        {
            var contours = new List<List<Vector2>>();
            if (string.IsNullOrEmpty(d)) return contours;
            // Non-positive requests are floored at one segment per curve.
            int segs = Mathf.Max(1, bezierSegments);

            int i = 0;
            char cmd = '\0';
            Vector2 cur = Vector2.zero;        // current point
            Vector2 subpathStart = Vector2.zero; // for Z
            List<Vector2> contour = null;

            // Opens a contour at the current point when none is open; a path that starts with L
            // therefore begins at the origin, since cur starts at zero.
            void Ensure()
            {
                if (contour == null)
                {
                    contour = new List<Vector2>();
                    contour.Add(cur);
                    contours.Add(contour);
                }
            }

            while (true)
            {
                SkipSeparators(d, ref i);
                if (i >= d.Length) break;
                char ch = d[i];
                // A non-command character while a command is active means a repeated argument set
                // for that command; with no active command, characters are dropped one at a time.
                if (IsCommand(ch)) { cmd = ch; i++; }
                else if (cmd == '\0') { i++; continue; }

                switch (cmd)
                {
                    case 'M': case 'm':
                    {
                        // If a pair is incomplete, the command is cleared so scanning resumes at
                        // the next command letter.
                        if (!ReadNumber(d, ref i, out float x) || !ReadNumber(d, ref i, out float y)) { cmd = '\0'; break; }
                        // Relative m is measured from cur, so a leading m acts as absolute because
                        // cur is still zero.
                        cur = cmd == 'm' ? new Vector2(cur.x + x, cur.y + y) : new Vector2(x, y);
                        subpathStart = cur;
                        // Each moveto opens a fresh contour even if the previous one was never
                        // closed with Z.
                        contour = new List<Vector2>(); contour.Add(cur); contours.Add(contour);
                        // Subsequent coordinate pairs are implicit Linetos
                        cmd = cmd == 'M' ? 'L' : 'l';
                        break;
                    }
                    case 'L': case 'l':
                    {
                        if (!ReadNumber(d, ref i, out float x) || !ReadNumber(d, ref i, out float y)) { cmd = '\0'; break; }
                        Ensure();
                        cur = cmd == 'l' ? new Vector2(cur.x + x, cur.y + y) : new Vector2(x, y);
                        contour.Add(cur);
                        break;
                    }
                    case 'H': case 'h':
                    {
                        if (!ReadNumber(d, ref i, out float x)) { cmd = '\0'; break; }
                        Ensure();
                        cur = cmd == 'h' ? new Vector2(cur.x + x, cur.y) : new Vector2(x, cur.y);
                        contour.Add(cur);
                        break;
                    }
                    case 'V': case 'v':
                    {
                        if (!ReadNumber(d, ref i, out float y)) { cmd = '\0'; break; }
                        Ensure();
                        cur = cmd == 'v' ? new Vector2(cur.x, cur.y + y) : new Vector2(cur.x, y);
                        contour.Add(cur);
                        break;
                    }
                    case 'C': case 'c':
                    {
                        if (!ReadNumber(d, ref i, out float x1) || !ReadNumber(d, ref i, out float y1) ||
                            !ReadNumber(d, ref i, out float x2) || !ReadNumber(d, ref i, out float y2) ||
                            !ReadNumber(d, ref i, out float x3) || !ReadNumber(d, ref i, out float y3)) { cmd = '\0'; break; }
                        Ensure();
                        var p0 = cur;
                        Vector2 p1, p2, p3;
                        // All three relative points are offset from p0, not from each other: c
                        // 10,0 20,0 30,0 starting at (5,5) ends at (35,5).
                        if (cmd == 'c')
                        {
                            p1 = new Vector2(p0.x + x1, p0.y + y1);
                            p2 = new Vector2(p0.x + x2, p0.y + y2);
                            p3 = new Vector2(p0.x + x3, p0.y + y3);
                        }
                        else
                        {
                            p1 = new Vector2(x1, y1); p2 = new Vector2(x2, y2); p3 = new Vector2(x3, y3);
                        }
                        // The start point is not appended again because the contour already ends
                        // at p0.
                        FlattenCubic(contour, p0, p1, p2, p3, segs, adaptiveTolerance);
                        cur = p3;
                        break;
                    }
                    case 'Z': case 'z':
                        // Z adds no closing point; closure is implied by the point list. cur
                        // returns to the subpath start so a following relative command measures
                        // from there, and clearing cmd drops any numbers that follow Z.
                        cur = subpathStart;
                        contour = null;
                        cmd = '\0';
                        break;
                    // This branch is reached for Q, T, S and A, which IsCommand accepts; their
                    // arguments are skipped along with them.
                    default:
                        // Unsupported (q/t/s/a/etc.): skip to next command char
                        SkipToNextCommand(d, ref i);
                        cmd = '\0'; break;
                }
            }
            return contours;
        }

        private static void FlattenCubic(List<Vector2> dst, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int maxSegments, float tolerance)
        {
            int segments = maxSegments;
            // A tolerance of zero keeps the fixed segment count.
            if (tolerance > 0f)
            {
                // Adaptive subdivision: fewer segments for short control polygons.
                float control = ((p1 - p0).magnitude + (p2 - p1).magnitude + (p3 - p2).magnitude);
                // For example, a control polygon of length 200 with tolerance 0.5 gives sqrt(200 /
                // 4), about 7.07, which rounds up to 8 before being clamped to [2, maxSegments].
                segments = Mathf.CeilToInt(Mathf.Sqrt(control / (8f * tolerance)));
                segments = Mathf.Clamp(segments, 2, maxSegments);
            }
            if (segments < 1) segments = 1;
            // Starting at s = 1 skips t = 0, which is p0 and already present; at t = 1 only w3 is
            // nonzero, so the last point is exactly p3.
            for (int s = 1; s <= segments; s++)
            {
                float t = s / (float)segments;
                float mt = 1f - t;
                // These are the cubic Bernstein weights, which always sum to 1.
                float w0 = mt * mt * mt, w1 = 3f * mt * mt * t, w2 = 3f * mt * t * t, w3 = t * t * t;
                dst.Add(new Vector2(
                    w0 * p0.x + w1 * p1.x + w2 * p2.x + w3 * p3.x,
                    w0 * p0.y + w1 * p1.y + w2 * p2.y + w3 * p3.y));
            }
        }

        /// <summary>
        /// Listing the unsupported letters here lets them end the previous command's arguments and
        /// reach the default skip.
        /// </summary>
        private static bool IsCommand(char c)
        {
            switch (c)
            {
                case 'M': case 'm': case 'L': case 'l': case 'H': case 'h': case 'V': case 'v':
                case 'C': case 'c': case 'Z': case 'z': case 'Q': case 'q': case 'T': case 't':
                case 'S': case 's': case 'A': case 'a': return true;
            }
            return false;
        }

        private static void SkipSeparators(string s, ref int i)
        {
            while (i < s.Length)
            {
                char c = s[i];
                // Commas and whitespace are treated alike, so "1,2", "1 2" and "1 ,2" all read the
                // same.
                if (c == ',' || c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f') i++;
                else break;
            }
        }

        private static void SkipToNextCommand(string s, ref int i)
        {
            while (i < s.Length && !IsCommand(s[i])) i++;
        }

        private static bool IsDigit(char c) { return c >= '0' && c <= '9'; }

        private static bool ReadNumber(string s, ref int i, out float value)
        {
            value = 0f;
            SkipSeparators(s, ref i);
            int start = i;
            // Reads an optional sign, integer digits and then fraction digits; a lone sign or a
            // lone "." counts as no number.
            if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
            bool seen = false;
            while (i < s.Length && IsDigit(s[i])) { i++; seen = true; }
            if (i < s.Length && s[i] == '.')
            {
                i++;
                while (i < s.Length && IsDigit(s[i])) { i++; seen = true; }
            }
            // On failure the index is restored, so the caller sees no input consumed.
            if (!seen) { i = start; return false; }
            // exponent
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                // The exponent is taken only when digits follow: "1e" reads as 1 with the index
                // left at the e.
                int ex = i; i++;
                if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                if (i < s.Length && IsDigit(s[i]))
                    while (i < s.Length && IsDigit(s[i])) i++;
                else i = ex;
            }
            // Parsing with the invariant culture keeps "." as the decimal separator in any locale;
            // because scanning stops at a second dot, "0.5.5" reads as 0.5 and then .5.
            return float.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}

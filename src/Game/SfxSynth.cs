/*
 * Generates mono float PCM at 44.1 kHz for the game's sound effects. Tone generators map time in
 * seconds to a sample, envelopes map the 0..1 position within a clip to a gain, and Synth
 * multiplies the two over a given duration. Soften low-passes a buffer, fades both ends and limits
 * the peak, while Overlay mixes buffers with a delay. BuildAll assembles the named clips from
 * these pieces, with two clips made by hand-written loops. The land clip draws on a shared Random,
 * so its noise differs on each call.
 */
using System;
using System.Collections.Generic;

namespace Volleyball.Game
{
    public static class SfxSynth
    {
        public const int SampleRate = 44100;
        public const int Channels = 1;

        public static readonly string[] Names =
        {
            "hit",
            "wallhit",
            "land",
            "jump",
            "serve",
            "score",
            "win",
            "star",
        };

        private static readonly Random Rng = new Random();
        private const double TailFade = 0.25;

        private static double Smooth(double x)
        {
            // A smoothstep clamped to 0..1, 3x² − 2x³; for example, 0.5 gives 0.5 and 0.25 gives
            // 0.15625.
            if (x <= 0.0) return 0.0;
            if (x >= 1.0) return 1.0;
            return x * x * (3.0 - 2.0 * x);
        }

        private static double Tail(double u)
        {
            // Keeps full gain for the first 75% of a clip, then falls smoothly to 0 at the end; u
            // = 0.875 gives Smooth(0.5) = 0.5.
            return u < 1.0 - TailFade ? 1.0 : Smooth((1.0 - u) / TailFade);
        }

        public static Func<double, double> EnvSoft(double attack, double decay)
        {
            // Attack and decay are measured in fractions of the clip's length, not in seconds, and
            // attack is kept above zero so it can be divided by. With attack 0.11 and decay 5, u =
            // 0.5 gives exp(−5·0.39) ≈ 0.142, times a tail of 1.
            double atk = Math.Max(0.0001, attack);
            return u =>
            {
                double head = u < atk ? Smooth(u / atk) : Math.Exp(-decay * (u - atk));
                return head * Tail(u);
            };
        }

        public static Func<double, double> Sine(double f)
        {
            return t => Math.Sin(2.0 * Math.PI * f * t);
        }

        public static Func<double, double> SoftTone(double f, double h2)
        {
            // Dividing by 1 + h2 keeps the mix of fundamental and second harmonic within ±1.
            return t =>
                (Math.Sin(2.0 * Math.PI * f * t)
                 + h2 * Math.Sin(2.0 * Math.PI * 2.0 * f * t)) / (1.0 + h2);
        }

        public static Func<double, double> Sweep(double f0, double f1, double durS)
        {
            // A linear chirp: the phase is the integral of f0 + k·t, so the frequency rises from
            // f0 to f1 over durS. For example, 170 to 360 Hz over 0.2 s gives k = 950 Hz/s.
            double k = (f1 - f0) / Math.Max(1e-6, durS);
            return t => Math.Sin(2.0 * Math.PI * (f0 * t + k * t * t * 0.5));
        }
        public static float[] Synth(Func<double, double> gen, double durS,
            Func<double, double> env = null, double amp = 0.5)
        {
            // The sample count is truncated. A non-positive count or a null generator yields an
            // empty array, and without an envelope only Tail is applied.
            int samples = (int)(SampleRate * durS);
            if (samples <= 0 || gen == null) return Array.Empty<float>();

            var data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                double t = i / (double)SampleRate;
                double u = i / (double)samples;
                double e = env != null ? env(u) : Tail(u);
                data[i] = (float)(gen(t) * e * amp);
            }
            return data;
        }

        public static float[] Overlay(float[] a, float[] b, double delayS)
        {
            if (a == null || a.Length == 0) return b ?? Array.Empty<float>();
            if (b == null || b.Length == 0) return a;

            // The result is long enough for both buffers, and a negative delay is clamped to 0.
            // When one input is empty, the other input array itself is returned.
            int off = Math.Max(0, (int)(SampleRate * delayS));
            var data = new float[Math.Max(a.Length, off + b.Length)];
            Array.Copy(a, data, a.Length);
            for (int i = 0; i < b.Length; i++) data[off + i] += b[i];
            return data;
        }

        public static float[] Soften(float[] buf, double cutoffHz, int poles = 2)
        {
            if (buf == null || buf.Length == 0) return buf ?? Array.Empty<float>();

            // One-pole low-pass coefficient for the cutoff. The filter runs `poles` times in
            // place, so the caller's buffer is modified and then returned.
            double a = 1.0 - Math.Exp(-2.0 * Math.PI * cutoffHz / SampleRate);
            for (int p = 0; p < poles; p++)
            {
                double y = 0.0;
                for (int i = 0; i < buf.Length; i++)
                {
                    y += a * (buf[i] - y);
                    buf[i] = (float)y;
                }
            }
            FadeEdges(buf);
            LimitPeak(buf, 0.98f);
            return buf;
        }

        private static void FadeEdges(float[] buf)
        {
            // Fades up to 176 samples (about 4 ms at 44.1 kHz) at each end, or a quarter of the
            // buffer if that is shorter. Buffers under 8 samples are left unchanged.
            int fade = Math.Min(buf.Length / 4, 176);
            if (fade <= 1) return;
            for (int i = 0; i < fade; i++)
            {
                double w = Smooth(i / (double)fade);
                buf[i] = (float)(buf[i] * w);
                int j = buf.Length - 1 - i;
                buf[j] = (float)(buf[j] * w);
            }
        }

        private static void LimitPeak(float[] buf, float limit)
        {
            float peak = 0f;
            for (int i = 0; i < buf.Length; i++)
            {
                float a = buf[i] < 0f ? -buf[i] : buf[i];
                if (a > peak) peak = a;
            }
            // The whole buffer is scaled down only when its peak exceeds the limit, which keeps
            // relative levels intact.
            if (peak <= limit || peak <= 0f) return;
            float scale = limit / peak;
            for (int i = 0; i < buf.Length; i++) buf[i] *= scale;
        }
        public static float[] MakeLandPcm()
        {
            // 0.26 s is 11466 samples. White noise passes through three cascaded 200 Hz one-pole
            // stages and is boosted ×7 to form the body. The body is mixed with a low sine thump,
            // and both share one envelope.
            int n = (int)(SampleRate * 0.26);
            var data = new float[n];

            var env = EnvSoft(0.12, 4.0);
            double lpA = 1.0 - Math.Exp(-2.0 * Math.PI * 200.0 / SampleRate);
            double z = 0.0, s1 = 0.0, s2 = 0.0;

            for (int i = 0; i < n; i++)
            {
                double t = i / (double)SampleRate;
                double u = i / (double)n;
                double noise = Rng.NextDouble() * 2.0 - 1.0;
                z += lpA * (noise - z);
                s1 += lpA * (z - s1);
                s2 += lpA * (s1 - s2);

                double body = s2 * 7.0;
                double thump = Math.Sin(2.0 * Math.PI * (70.0 * t - 18.0 * t * t / 0.52));
                data[i] = (float)((body * 0.7 + thump * 0.35) * env(u) * 0.5);
            }

            return Soften(data, 500.0, 1);
        }
        public static float[] MakeScorePcm()
        {
            int n = (int)(SampleRate * 0.28);
            var data = new float[n];

            var env1 = EnvSoft(0.013, 9.0);
            var env2 = EnvSoft(0.01, 8.0);

            for (int i = 0; i < n; i++)
            {
                double t = i / (double)SampleRate;
                double u = i / (double)n;

                // The 520 Hz tone's phase offset 9·(e^(−t/0.03) − 1) makes its frequency start at
                // 520 − 300 = 220 Hz and rise toward 520 Hz within tens of milliseconds. A 95 Hz
                // sine on a slightly different envelope is layered under it.
                double x1 = Math.Sin(2.0 * Math.PI * (520.0 * t + 9.0 * (Math.Exp(-t / 0.03) - 1.0))) * env1(u);
                double x2 = Math.Sin(2.0 * Math.PI * 95.0 * t) * env2(u);

                data[i] = (float)((x1 * 0.45 + x2 * 0.55) * 0.3);
            }

            return Soften(data, 1100.0, 2);
        }

        public static Dictionary<string, float[]> BuildAll()
        {
            // Each entry is one synthesized buffer passed through Soften with its own cutoff and
            // pole count.
            var clips = new Dictionary<string, float[]>(Names.Length)

            {
                ["hit"]      = Soften(Synth(SoftTone(150.0, 0.12),    0.17, EnvSoft(0.11, 5.0), 0.55), 800.0,  2),
                ["wallhit"]  = Soften(Synth(Sine(195.0),              0.14, EnvSoft(0.13, 5.5), 0.35), 850.0,  2),
                ["land"]     = MakeLandPcm(),
                ["jump"]     = Soften(Synth(Sweep(170.0, 360.0, 0.20), 0.2,  EnvSoft(0.15, 3.5), 0.35), 1100.0, 2),
                ["serve"]    = Soften(Synth(SoftTone(392.0, 0.1),     0.26, EnvSoft(0.16, 3.2), 0.22), 1300.0, 2),
                ["score"]    = MakeScorePcm(),
            };

            float[] c4 = Synth(SoftTone(261.63, 0.12), 0.55, EnvSoft(0.09, 3.0), 0.20);
            float[] e4 = Synth(SoftTone(329.63, 0.11), 0.55, EnvSoft(0.09, 3.0), 0.19);
            float[] g4 = Synth(SoftTone(392.00, 0.10), 0.60, EnvSoft(0.09, 2.8), 0.18);
            float[] c5 = Synth(SoftTone(523.25, 0.08), 0.90, EnvSoft(0.08, 2.0), 0.20);
            // Four notes start 0.13 s apart. Overlay sums them, so the low amplitudes (0.18–0.20)
            // keep the mix modest, and LimitPeak in Soften handles any excess. The last note
            // starts at 0.39 s and lasts 0.9 s, so the clip runs about 1.29 s.
            clips["win"] = Soften(Overlay(Overlay(Overlay(c4, e4, 0.13), g4, 0.26), c5, 0.39), 1500.0, 2);

            return clips;
        }
    }
}

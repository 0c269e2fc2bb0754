/*
 * Checks the feedback effects through their public members. It covers how screen shake presets
 * scale, hold, cap and decay a shake, and how hit stop keeps and counts down frames. It also
 * covers how the static volume preset gates and scales played sounds, what the sound synthesiser
 * builds and how its helpers treat empty input, and how the HUD texture builders cache and paint
 * pixels. Tests that change the static volume restore the high preset in a finally block, so later
 * tests start from the same level.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Volleyball.Game;
using Xunit;

namespace Volleyball.Tests
{
    /// <summary>Rules of the effects: ScreenShake, HitStop, SfxPlayer, SfxSynth and HudTextures.</summary>
    public class EffectsRuleTests
    {
        /// <summary>
        /// Each case sets a preset and then requests a shake of 10, so the expected amount is the
        /// preset's factor times 10: strong 1.0, medium 0.6, weak 0.2, off 0. Short names are
        /// stored with the "shake_" prefix, while an unknown name is stored as given and scales
        /// like medium.
        /// </summary>
        [Theory]
        [InlineData("strong", "shake_strong", 10f)]
        [InlineData("shake_medium", "shake_medium", 6f)]
        [InlineData("weak", "shake_weak", 2f)]
        [InlineData("off", "shake_off", 0f)]
        [InlineData("bogus", "bogus", 6f)] // unknown: passed through, shakes as medium
        public void Shake_PresetNormalisesAndScales(string preset, string stored, float amount)
        {
            var shake = new ScreenShake();
            shake.SetPreset(preset);
            shake.AddShake(10f);
            Assert.Equal(stored, shake.Preset);
            Assert.Equal(amount, shake.Amount, 4);
        }

        /// <summary>
        /// A weaker request does not replace a running shake, so 20 followed by 5 leaves 20, and an
        /// oversized request is held at MaxAmount rather than stored as given.
        /// </summary>
        [Fact]
        public void Shake_KeepsTheStrongerAndCaps()
        {
            var shake = new ScreenShake();
            shake.SetPreset(ScreenShake.SHAKE_STRONG);
            shake.AddShake(20f);
            shake.AddShake(5f);
            Assert.Equal(20f, shake.Amount);
            shake.AddShake(1000f);
            Assert.Equal(ScreenShake.MaxAmount, shake.Amount);
        }

        [Fact]
        public void Shake_DecaysToZero_AndOffOnlyDecays()
        {
            var shake = new ScreenShake();
            shake.SetPreset("strong");
            shake.AddShake(20f);
            // One frame of 1/60 s multiplies the amount by 1 − 8 × dt, so 20 falls to about 17.33.
            shake.UpdateShake(1f / 60f);
            Assert.Equal(20f * (1f - 8f / 60f), shake.Amount, 3);
            Vector2 off = shake.GetOffsetPixels();
            // The pixel offset on each axis is a whole number and never larger than the current
            // amount.
            Assert.True(Mathf.Abs(off.x) <= shake.Amount && off.x == (int)off.x);

            shake.SetPreset("off"); // a running shake is not raised any more, only decays
            shake.AddShake(30f);
            Assert.Equal(20f * (1f - 8f / 60f), shake.Amount, 3);
            int frames = 0;
            // Frames are counted until IsShaking turns false, and the limit of 100 keeps the loop
            // from running forever if the shake never ends.
            while (shake.IsShaking && frames < 100) { shake.UpdateShake(1f / 60f); frames++; }
            Assert.InRange(frames, 10, 40); // snaps to zero below 0.3
            // Once the shake has stopped, the offset is exactly zero.
            Assert.Equal(Vector2.zero, shake.GetOffsetPixels());

            shake.SetPreset("strong");
            shake.AddShake(20f);
            // With dt = 0.125 the factor 1 − 8 × 0.125 is 0, so a single step brings the amount to
            // nothing.
            shake.UpdateShake(0.125f); // a long step ends it at once
            Assert.False(shake.IsShaking);
        }

        [Fact]
        public void HitStop_KeepsTheLongerRequest()
        {
            // Requests do not add up: the largest pending frame count is kept.
            var stop = new HitStop();
            stop.Request(6);
            stop.Request(2);
            // The parameterless request asks for 4 frames (see the next test), which is below 6
            // and so changes nothing.
            stop.Request();
            Assert.Equal(6, stop.Frames);
        }

        [Fact]
        public void HitStop_ConsumeCountsDownToZero()
        {
            var stop = new HitStop();
            stop.Request(); // 4 frames
            // Each Consume uses one frame and returns true only while frames remain after it: 4
            // goes to 3, 2 and 1 (true), then to 0 (false), and it stays false at zero.
            Assert.Equal(new[] { true, true, true, false, false },
                Enumerable.Range(0, 5).Select(_ => stop.Consume()).ToArray());
            Assert.Equal(0, stop.Frames);
            Assert.False(stop.IsActive);
        }

        [Fact]
        public void Volume_UnknownIsMedium_CycleOrder_IsValid()
        {
            try
            {
                // An unknown volume name falls back to medium, not to the high level that settings
                // default to.
                SfxPlayer.SetVolumePreset("loud");
                Assert.Equal(SfxPlayer.VolMed, SfxPlayer.Preset);
                SfxPlayer.SetVolumePreset(SfxPlayer.VolOff);
                // Starting from off, each cycle call returns the new preset, going low, medium,
                // high and back to off.
                Assert.Equal(new[] { "vol_low", "vol_med", "vol_high", "vol_off" },
                    Enumerable.Range(0, 4).Select(_ => SfxPlayer.CycleVolumePreset()).ToArray());
                Assert.True(SfxPlayer.IsValidPreset("vol_low"));
                Assert.False(SfxPlayer.IsValidPreset("loud"));
                Assert.False(SfxPlayer.IsValidPreset(null));
            }
            finally { SfxPlayer.SetVolumePreset(SfxPlayer.VolHigh); }
        }

        [Fact]
        public void Play_FollowsThePreset()
        {
            Harness.Reset();
            var played = new StringWriter();
            // Play writes one "sound <name> <volume>" line per sound heard to Player.Out, so a
            // buffer here records exactly what was played.
            Player.Out = played;
            try
            {
                SfxPlayer.SetVolumePreset(SfxPlayer.VolOff);
                SfxPlayer.Play("hit");
                // Under the off preset nothing is written at all.
                Assert.Equal("", played.ToString());
                SfxPlayer.SetVolumePreset(SfxPlayer.VolLow);
                SfxPlayer.Play("hit", 0.8f);  // 0.8 × 0.3
                SfxPlayer.Play("nosuch");     // no clip: silent
                SfxPlayer.Play("star");       // the clip shipped under Resources/Audio
                // The star line shows that a call without a volume plays at 1 times the preset's
                // 0.3, and the missing clip left no line.
                Assert.Equal("sound hit 0.24\nsound star 0.3\n", played.ToString().Replace("\r", ""));
            }
            finally
            {
                // The writer is restored before the preset, so later tests print to the console
                // again.
                Player.Out = System.Console.Out;
                SfxPlayer.SetVolumePreset(SfxPlayer.VolHigh);
            }
        }

        [Fact]
        public void Synth_BuildAll_EveryNameButStar_WithinUnitRange()
        {
            var clips = SfxSynth.BuildAll();
            // The built keys must equal Names without star, compared in sorted order because
            // dictionary order is not fixed.
            Assert.Equal(SfxSynth.Names.Where(n => n != "star").OrderBy(n => n), clips.Keys.OrderBy(n => n));
            foreach (var kv in clips)
            {
                Assert.NotEmpty(kv.Value);
                // Every sample of every clip must lie within −1 to 1.
                Assert.All(kv.Value, v => Assert.InRange(v, -1f, 1f));
            }
        }

        [Fact]
        public void Synth_EmptyAndOverlayEdges()
        {
            // A zero duration or a null generator gives an empty array rather than an error.
            Assert.Empty(SfxSynth.Synth(SfxSynth.Sine(440), 0));
            Assert.Empty(SfxSynth.Synth(null, 1));
            float[] a = SfxSynth.Synth(SfxSynth.Sine(440), 0.01);
            // 0.01 s yields 441 samples, which matches a rate of 44,100 samples per second.
            Assert.Equal(441, a.Length);
            // When one side is empty or null, Overlay returns the other array itself, not a copy.
            Assert.Same(a, SfxSynth.Overlay(new float[0], a, 0.5));
            Assert.Same(a, SfxSynth.Overlay(a, null, 0.5));
            // A delay of 0.1 s is 4410 samples, so the result ends where the delayed copy ends, at
            // 4410 + 441.
            Assert.Equal(441 + 4410, SfxSynth.Overlay(a, a, 0.1).Length); // b starts 0.1 s later
            Assert.Equal(441, SfxSynth.Overlay(a, a, -1).Length);         // negative delay → 0
            Assert.Empty(SfxSynth.Soften(null, 800));
        }

        static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);

        static void AssertPixel(Color expected, Color32 actual)
        {
            // Converting to Color32 turns the channels into bytes, so the comparison is exact
            // rather than a float tolerance.
            Color32 e = expected;
            Assert.Equal((e.r, e.g, e.b, e.a), (actual.r, actual.g, actual.b, actual.a));
        }

        /// <summary>
        /// GetPixels32 lays rows out from the bottom up, each left to right, so pixel (x, y) is at
        /// y × width + x.
        /// </summary>
        static Color32 Pixel(Texture2D t, int x, int y) => t.GetPixels32()[y * t.width + x];

        [Fact]
        public void HudTextures_CacheByKey_RebuiltAfterSceneReset()
        {
            Harness.Reset();
            Texture2D disc = HudTextures.Disc(8, Color.white);
            // The same size and colour return the cached texture, while a different colour builds
            // a new one.
            Assert.Same(disc, HudTextures.Disc(8, Color.white));
            Assert.NotSame(disc, HudTextures.Disc(8, Red));
            Assert.Same(HudTextures.Star(48, true), HudTextures.Star(48, true));
            Harness.Reset(); // the old textures are gone with the scene
            // Harness.Reset clears the cache along with the scene, so the same key then builds a
            // fresh texture.
            Assert.NotSame(disc, HudTextures.Disc(8, Color.white));
        }

        [Fact]
        public void HudTextures_Disc_OpaqueCentreClearCorner()
        {
            Harness.Reset();
            Texture2D disc = HudTextures.Disc(8, Red);
            // In an 8-pixel disc the centre is fully painted and the corner lies outside the
            // circle, fully transparent.
            AssertPixel(Red, Pixel(disc, 4, 4));
            AssertPixel(new Color(0, 0, 0, 0), Pixel(disc, 0, 0));
        }

        [Fact]
        public void HudTextures_Rounded_BorderRingFillAndCorners()
        {
            Harness.Reset();
            Texture2D r = HudTextures.Rounded(20, 10, 3, Red, Blue, 2);
            // In a 20×10 rectangle with a 2-pixel border, rows 0 and 1 at mid-width fall inside
            // the border ring and row 5 falls in the fill.
            AssertPixel(Blue, Pixel(r, 10, 0)); // edge: border
            AssertPixel(Blue, Pixel(r, 10, 1));
            AssertPixel(Red, Pixel(r, 10, 5));  // inside: fill
            AssertPixel(new Color(0, 0, 0, 0), Pixel(r, 0, 0));
            // A border width of 0 lets the fill reach the edge row.
            AssertPixel(Red, Pixel(HudTextures.Rounded(20, 10, 3, Red, Blue, 0), 10, 0)); // no border
            // A radius over half the short side is cut to it: a pill whose ends are solid at mid-height.
            AssertPixel(Red, Pixel(HudTextures.Rounded(10, 7, 5, Red, Red, 0), 0, 3));
        }

        [Fact]
        public void HudTextures_Star_FilledGoldOrEmpty_IndigoOutline()
        {
            Harness.Reset();
            Texture2D full = HudTextures.Star(48, true), empty = HudTextures.Star(48, false);
            // The centre of the filled star is gold, while the empty star is transparent there.
            AssertPixel(Palette.GOLD, Pixel(full, 24, 24));
            Assert.Equal(0, Pixel(empty, 24, 24).a);
            // Just below the top tip (texture rows start at the bottom): the outline in both.
            AssertPixel(Palette.INDIGO, Pixel(full, 24, 40));
            AssertPixel(Palette.INDIGO, Pixel(empty, 24, 40));
            // A pixel near the corner lies outside the star in any case.
            Assert.Equal(0, Pixel(full, 1, 1).a);
        }
    }
}

/*
 * Plays short sound effects through one scene-persistent player that is created on first use and
 * owns eight AudioSources, used in turn. When the player wakes, it loads a clip per name from
 * Resources/Audio and fills any gaps with clips built from SfxSynth's sample data. Volume is a
 * static preset shared by all callers. Play scales each request by the preset, and a zero preset
 * makes Play return before any player is created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
    [DisallowMultipleComponent]
    public sealed class SfxPlayer : MonoBehaviour
    {
        public const string VolOff = "vol_off";
        public const string VolLow = "vol_low";
        public const string VolMed = "vol_med";
        public const string VolHigh = "vol_high";

        /// <summary>
        /// CycleVolumePreset steps through this order; VolumeChoices lists the same ids from
        /// loudest to off.
        /// </summary>
        public static readonly string[] VolumeOrder = { VolOff, VolLow, VolMed, VolHigh };

        private static readonly Dictionary<string, float> VolumeScales = new Dictionary<string, float>(4)
        {
            { VolOff, 0.0f },
            { VolLow, 0.3f },
            { VolMed, 0.6f },
            { VolHigh, 1.0f },
        };

        public readonly struct VolumeChoice
        {
            public readonly string Id;
            public readonly string Label;
            public VolumeChoice(string id, string label) { Id = id; Label = label; }
        }

        public static readonly VolumeChoice[] VolumeChoices = new[]
        {
            new VolumeChoice(VolHigh, "Громко"),
            new VolumeChoice(VolMed,  "Средне"),
            new VolumeChoice(VolLow,  "Тихо"),
            new VolumeChoice(VolOff,  "Выкл"),
        };

        /// <summary>
        /// These are static, so the preset outlives a destroyed player and applies before one
        /// exists.
        /// </summary>
        private static string _preset = VolHigh;
        private static float _scale = 1.0f;

        private const int VoiceCount = 8;

        private static SfxPlayer _instance;
        private AudioSource[] _voices;
        private int _nextVoice;

        public static string Preset => _preset;
        public static float Scale => _scale;
        /// <summary>
        /// Returns the existing instance, or creates a DontDestroyOnLoad object in play mode.
        /// AddComponent runs Awake, which normally sets _instance, so the null check only matters
        /// if that did not happen. Outside play mode this returns null and creates nothing.
        /// </summary>
        public static SfxPlayer Instance
        {
            get
            {
                if (_instance != null) return _instance;
                if (!Application.isPlaying) return null;

                var go = new GameObject("~SfxPlayer");
                Object.DontDestroyOnLoad(go);
                var player = go.AddComponent<SfxPlayer>();
                if (_instance == null) _instance = player;
                return _instance;
            }
        }

        private void Awake()
        {
            // A second SfxPlayer removes only its own component, leaving its GameObject in place.
            if (_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }

            _instance = this;
            _voices = new AudioSource[VoiceCount];
            for (int i = 0; i < VoiceCount; i++)
            {
                var source = gameObject.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.loop = false;
                // Voices are 2D (spatialBlend 0) and skip effects and reverb zones, so sounds play
                // at the same level wherever the listener is.
                source.spatialBlend = 0.0f;
                source.volume = 1.0f;
                source.bypassEffects = true;
                source.bypassListenerEffects = true;
                source.bypassReverbZones = true;
                _voices[i] = source;
            }

            BakeClips();
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            foreach (var kv in _clips)
                if (kv.Value != null) Destroy(kv.Value);
            _clips.Clear();
        }

        /// <summary>
        /// Authored clips take priority, and a synthesized clip is made only for names still
        /// missing. A name with neither gets no entry, and PlayInternal then ignores it.
        /// </summary>
        private void BakeClips()
        {
            foreach (var name in SfxSynth.Names)
            {
                var authored = Resources.Load<AudioClip>("Audio/" + name);
                if (authored != null) _clips[name] = authored;
            }

            foreach (var kv in SfxSynth.BuildAll())
            {
                if (_clips.ContainsKey(kv.Key)) continue;
                var data = kv.Value;
                if (data == null || data.Length == 0) continue;

                // Each clip is mono, not streamed, and plays at SfxSynth.SampleRate, one sample
                // per array element.
                var clip = AudioClip.Create(kv.Key, data.Length, 1, SfxSynth.SampleRate, false);
                clip.SetData(data, 0);
                _clips[kv.Key] = clip;
            }
        }

        private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>(8);

        public static void Warmup() { _ = Instance; }

        public static void Play(string name, float volume = 1.0f)
        {
            // This check comes before Instance, so muted calls never create the player.
            if (_scale <= 0.0f) return;
            var player = Instance;
            if (player == null) return;
            player.PlayInternal(name, volume);
        }

        private void PlayInternal(string name, float volume)
        {
            if (string.IsNullOrEmpty(name) || _voices == null || _voices.Length == 0) return;
            if (!_clips.TryGetValue(name, out var clip) || clip == null) return;

            var source = _voices[_nextVoice];
            // The voice index advances even when the slot is null, so a missing source drops that
            // one request without stalling the rotation.
            _nextVoice = (_nextVoice + 1) % _voices.Length;
            if (source == null) return;

            // The final level is volume times the preset scale, clamped to 0..1; for example,
            // volume 0.8 at vol_low gives 0.24.
            source.PlayOneShot(clip, Mathf.Clamp01(volume * _scale));
        }

        public static void SetVolumePreset(string preset)
        {
            // A null or unknown preset falls back to vol_med. Switching to a zero scale also stops
            // every voice.
            if (preset == null || !VolumeScales.ContainsKey(preset)) preset = VolMed;
            _preset = preset;
            _scale = VolumeScales[preset];
            if (_scale == 0.0f) StopAll();
        }

        public static string CycleVolumePreset()
        {
            int idx = System.Array.IndexOf(VolumeOrder, _preset);
            // An unrecognised current preset counts as index 2 (vol_med), so the next one is
            // vol_high. Otherwise the order wraps from vol_high back to vol_off.
            if (idx < 0) idx = 2;
            SetVolumePreset(VolumeOrder[(idx + 1) % VolumeOrder.Length]);
            return _preset;
        }

        public static bool IsValidPreset(string preset) =>
            preset != null && VolumeScales.ContainsKey(preset);

        /// <summary>
        /// Returns 0 for an empty name, an unknown clip, or outside play mode. In play mode it may
        /// create the player.
        /// </summary>
        public static float GetClipLength(string name)
        {
            var player = Instance;
            if (player == null || string.IsNullOrEmpty(name)) return 0.0f;
            if (!player._clips.TryGetValue(name, out var clip) || clip == null) return 0.0f;
            return clip.length;
        }

        public static void StopAll()
        {
            // Reads _instance directly, so stopping never creates a player.
            if (_instance == null || _instance._voices == null) return;
            foreach (var voice in _instance._voices)
                if (voice != null) voice.Stop();
        }
    }
}

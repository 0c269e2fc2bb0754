// Stand-in for UnityEngine (audio and Resources, part E2): only the members the game calls. Not Unity's code.
// Clips keep their samples; playing a sound prints `sound NAME VOLUME` to Player.Out.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Interleaved float samples with their channel count and rate.</summary>
    public sealed class AudioClip : Object
    {
        float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Seconds.</summary>
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        AudioClip() { }

        /// <summary>
        /// The stream flag is ignored in this stub; Unity uses it to make a streamed clip, while
        /// here every clip keeps all of its samples in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels],
            };
        }

        /// <summary>Copies interleaved samples in from sample offsetSamples on; false when they do not fit.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start + data.Length > _data.Length) return false;
            Array.Copy(data, 0, _data, start, data.Length);
            return true;
        }
    }

    /// <summary>A voice with the settings the game sets; PlayOneShot prints the sound.</summary>
    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }

        /// <summary>Prints <c>sound NAME VOLUME</c> with VOLUME = volumeScale * volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float v = volumeScale * volume;
            // Nothing is played in this stub: the sound becomes a text line, where Unity mixes the
            // clip into the audio output.
            Player.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "sound {0} {1:0.##}", clip.name, v));
        }

        /// <summary>
        /// Stop does nothing in this stub, unlike Unity's, which halts the source's playback.
        /// </summary>
        public void Stop() { }
    }

    public static class Resources
    {
        /// <summary>
        /// AudioClip: AppContext.BaseDirectory/Resources/PATH.wav (PCM, 8 or 16 bit), named after the
        /// file. Anything else, or a missing or unreadable file, gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            // This stub loads only AudioClip, read from a .wav file under the program's folder;
            // Unity loads assets of any type from the project's Resources folders.
            if (typeof(T) != typeof(AudioClip) || path == null) return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar) + ".wav");
            if (!File.Exists(file)) return null;
            return ReadWav(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)) as T;
        }

        static AudioClip ReadWav(byte[] b, string name)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                return null;
            int channels = 0, rate = 0, bits = 0, format = 0, dataAt = -1, dataLen = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                int body = p + 8;
                if (size < 0) return null;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    dataAt = body;
                    dataLen = Math.Min(size, b.Length - body);
                    break;
                }
                p = body + size + (size & 1);
            }
            if (format != 1 || channels <= 0 || rate <= 0 || dataAt < 0 || (bits != 8 && bits != 16)) return null;

            int bytes = bits / 8;
            int frames = dataLen / (bytes * channels);
            if (frames <= 0) return null;
            var data = new float[frames * channels];
            for (int i = 0; i < data.Length; i++)
            {
                int at = dataAt + i * bytes;
                data[i] = bits == 16 ? BitConverter.ToInt16(b, at) / 32768f : (b[at] - 128) / 128f;
            }
            AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}

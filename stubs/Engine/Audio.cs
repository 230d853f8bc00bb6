// Engine stand-in: AudioClip (length read from WAV or MP3 data), AudioSource (a play clock over the clip, no sound output),
// FFTWindow.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        static AudioClip Make(string name, long samples, int frequency) => new AudioClip { name = name, length = frequency > 0 ? (float)samples / frequency : 0 };

        /// <summary>Clip named after the file (no extension), its length read from the file's header; a missing file gives length 0.</summary>
        public static AudioClip FromWavFile(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            return File.Exists(path) ? FromBytes(name, File.ReadAllBytes(path)) : Make(name, 0, 0);
        }

        /// <summary>Reads a RIFF/WAVE header (fmt + data chunks) or walks MP3 (layer III) frames; anything else gives length 0.</summary>
        public static AudioClip FromBytes(string name, byte[] d)
        {
            if (d == null || d.Length < 12) return Make(name, 0, 0);
            if (d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F' && d[8] == 'W' && d[9] == 'A' && d[10] == 'V' && d[11] == 'E')
            {
                int rate = 0, align = 0, pos = 12;
                while (pos + 8 <= d.Length)
                {
                    int size = BitConverter.ToInt32(d, pos + 4);
                    string id = System.Text.Encoding.ASCII.GetString(d, pos, 4);
                    if (id == "fmt " && pos + 20 <= d.Length) { rate = BitConverter.ToInt32(d, pos + 12); align = BitConverter.ToInt16(d, pos + 20); }
                    else if (id == "data" && align > 0 && rate > 0)
                    {
                        // A streamed header may hold a 0/-1 size: take what the file has.
                        long bytes = size <= 0 || pos + 8L + size > d.Length ? d.Length - pos - 8 : size;
                        return Make(name, bytes / align, rate);
                    }
                    if (size < 0) break;
                    pos += 8 + size + (size & 1);
                }
                return Make(name, 0, 0);
            }
            return FromMp3(name, d);
        }

        static readonly int[] Mp3Rates1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mp3Rates2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        static AudioClip FromMp3(string name, byte[] d)
        {
            int pos = 0;
            if (d[0] == 'I' && d[1] == 'D' && d[2] == '3' && d.Length > 10)   // skip an ID3v2 tag
                pos = 10 + (d[6] << 21 | d[7] << 14 | d[8] << 7 | d[9]);
            long total = 0; int rate = 0;
            while (pos + 4 <= d.Length)
            {
                int b1 = d[pos + 1], b2 = d[pos + 2];
                int ver = (b1 >> 3) & 3, layer = (b1 >> 1) & 3, bri = b2 >> 4, sri = (b2 >> 2) & 3;
                if (d[pos] != 0xFF || (b1 & 0xE0) != 0xE0 || ver == 1 || layer != 1 || bri == 0 || bri == 15 || sri == 3) { pos++; continue; }
                int sr = new[] { 44100, 48000, 32000 }[sri] >> (ver == 3 ? 0 : ver == 2 ? 1 : 2);
                int spf = ver == 3 ? 1152 : 576;
                int len = spf / 8 * (ver == 3 ? Mp3Rates1 : Mp3Rates2)[bri] * 1000 / sr + ((b2 >> 1) & 1);
                if (len < 4) { pos++; continue; }
                rate = sr; total += spf;
                pos += len;
            }
            return Make(name, total, rate);
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip _clip;
        /// <summary>A new clip stops the source and rewinds it.</summary>
        public AudioClip clip { get => _clip; set { if (value != _clip) { _clip = value; Stop(); } } }
        public float volume = 1f;
        public bool loop;
        float _pitch = 1f;
        bool playing, paused;
        float startPos, anchor;   // clip position at the anchor moment (audio runs on the unscaled clock)

        static float Now => Time.realtimeSinceStartup;
        float Length => _clip != null ? _clip.length : 0f;

        float Position
        {
            get
            {
                if (!playing || paused) return startPos;
                float p = startPos + (Now - anchor) * _pitch;
                if (Length <= 0) return 0;
                if (loop) return ((p % Length) + Length) % Length;
                if (p >= Length) { playing = false; startPos = 0; return 0; }   // reached the end: stops, rewinds
                return p;
            }
        }

        void Anchor(float pos) { startPos = pos; anchor = Now; }

        public float pitch { get => _pitch; set { Anchor(Position); _pitch = value; } }
        public float time { get => Position; set { if (clip != null) Anchor(Mathf.Clamp(value, 0, Length)); } }
        public bool isPlaying { get { _ = Position; return playing && !paused && clip != null; } }   // reading Position notices the end

        public void Play()
        {
            if (clip == null) return;
            float from = playing && !paused ? 0f : startPos;   // playing again restarts; a stopped or paused source starts from its time
            playing = true; paused = false; Anchor(from);
        }
        public void Stop() { playing = false; paused = false; startPos = 0; }
        public void Pause() { if (playing && !paused) { startPos = Position; paused = playing; } }
        public void UnPause() { if (paused) { paused = false; Anchor(startPos); } }

        /// <summary>Our clips carry no sample data (placeholders are silent): the spectrum is all zeros.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0) throw new ArgumentException("Length of samples buffer must be a power of two between 64 and 8192.");
            Array.Clear(samples, 0, n);
        }
    }
}

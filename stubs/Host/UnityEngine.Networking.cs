// Stand-in for UnityEngine.Networking's web requests, written for this project: only audio clips
// from file:// paths. PCM .wav files are read here, .ogg files are decoded with NVorbis; anything
// else fails the request.
using System;
using System.IO;
using NVorbis;

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip Clip;
        /// <summary>
        /// Ignored here: the whole file is read and decoded up front whether or not streaming is
        /// asked for.
        /// </summary>
        public bool streamAudio { get; set; }
        public static AudioClip GetContent(UnityWebRequest request)
        {
            // Gives null when the handler is not an audio-clip one or the request failed, whereas
            // Unity throws for a missing or different download handler.
            return (request.downloadHandler as DownloadHandlerAudioClip)?.Clip;
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get { return true; } }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal string Uri;
        internal AudioType Type;
        public DownloadHandler downloadHandler { get; internal set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        /// <summary>Done at once: the file is read and decoded before this returns.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                if (!Uri.StartsWith("file://", StringComparison.Ordinal)) throw new IOException("Cannot connect to destination host");
                string path = Uri.Substring("file://".Length);
                byte[] bytes = File.ReadAllBytes(path);
                AudioClip clip = Type == AudioType.WAV ? Wav.Read(bytes)
                    : Type == AudioType.OGGVORBIS ? Ogg(bytes)
                    : throw new InvalidDataException("Unsupported audio type " + Type);
                clip.name = Path.GetFileNameWithoutExtension(path);
                ((DownloadHandlerAudioClip)downloadHandler).Clip = clip;
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = e is IOException && !(e is InvalidDataException) ? Result.ConnectionError : Result.DataProcessingError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        private static AudioClip Ogg(byte[] bytes)
        {
            using (var reader = new VorbisReader(new MemoryStream(bytes), true))
            {
                var samples = new float[reader.TotalSamples * reader.Channels];
                int read = reader.ReadSamples(samples, 0, samples.Length);
                AudioClip clip = AudioClip.Create("", read / reader.Channels, reader.Channels, reader.SampleRate, false);
                clip.SetData(samples, 0);
                return clip;
            }
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { Uri = uri, Type = audioType, downloadHandler = new DownloadHandlerAudioClip() };
        }
    }

    /// <summary>RIFF/WAVE with PCM 8, 16, 24 or 32-bit integers, or 32-bit floats.</summary>
    internal static class Wav
    {
        public static AudioClip Read(byte[] b)
        {
            if (b.Length < 12 || BitConverter.ToUInt32(b, 0) != 0x46464952 || BitConverter.ToUInt32(b, 8) != 0x45564157)
                throw new InvalidDataException("Not a RIFF/WAVE file");
            int format = 0, channels = 0, rate = 0, bits = 0, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    if (format == 0xFFFE) format = BitConverter.ToUInt16(b, body + 24);
                }
                else if (id == "data")
                {
                    if (channels == 0 || (format != 1 && format != 3)) throw new InvalidDataException("Unsupported WAV format " + format);
                    int width = bits / 8, count = Math.Min(size, b.Length - body) / width;
                    var samples = new float[count - count % channels];
                    for (int i = 0; i < samples.Length; i++) samples[i] = Sample(b, body + i * width, bits, format == 3);
                    AudioClip clip = AudioClip.Create("", samples.Length / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("WAV file without data");
        }

        private static float Sample(byte[] b, int at, int bits, bool isFloat)
        {
            if (isFloat) return BitConverter.ToSingle(b, at);
            switch (bits)
            {
                case 8: return (b[at] - 128) / 128f;
                case 16: return BitConverter.ToInt16(b, at) / 32768f;
                case 24: return ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608f;
                case 32: return BitConverter.ToInt32(b, at) / 2147483648f;
                default: throw new InvalidDataException("Unsupported WAV sample size " + bits);
            }
        }
    }
}

// Stand-in for Unity's audio (AudioClip, AudioSource) and UnityEngine.Networking's web requests
// with the audio clip download handler. Nothing is heard: an AudioSource keeps a playback clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace UnityEngine
{
    /// <summary>
    /// Only six members, unlike Unity's AudioType, which also has OGGVORBIS, UNKNOWN and others.
    /// </summary>
    public enum AudioType { AIFF, IT, MPEG, S3M, WAV, XM }

    public class AudioClip : Object
    {
        readonly float[] data;

        internal AudioClip(float[] data, int channels, int frequency)
        {
            this.data = data;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int channels { get; }
        public int frequency { get; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        /// <summary>Fills the buffer with interleaved samples from the frame offsetSamples on.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, start, buffer, 0, Math.Min(buffer.Length, data.Length - start));
            return true;
        }

        internal float Sample(int frame, int channel) => frame < samples ? data[frame * channels + channel] : 0;
    }

    public class AudioSource : Behaviour
    {
        AudioClip _clip;

        /// <summary>Setting the clip stops and rewinds.</summary>
        public AudioClip clip
        {
            get => _clip;
            set { Stop(); _clip = value; }
        }

        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;

        public void Play() => isPlaying = _clip != null;
        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>The channel's samples at the play position, times volume.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            int start = (int)(time * _clip.frequency);
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = _clip.Sample(start + i, channel) * volume;
            }
        }

        /// <summary>
        /// Playback time moves only in steps of the frame time passed in and no sound is output,
        /// unlike Unity, where the clock follows the audio output.
        /// </summary>
        internal void Advance(float dt)
        {
            if (!isPlaying)
            {
                return;
            }
            time += dt;
            if (time >= _clip.length)
            {
                if (loop)
                {
                    time -= _clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public class AsyncOperation { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;

        /// <summary>Reads a file:// URL from disk or fetches an http(s) one.</summary>
        public AsyncOperation SendWebRequest()
        {
            // The request runs to completion before this returns, and the AsyncOperation it gives
            // carries nothing, unlike Unity, where SendWebRequest starts the transfer and returns
            // an operation that completes on a later frame.
            try
            {
                if (url.StartsWith("file://"))
                {
                    downloadHandler.data = File.ReadAllBytes(url.Substring("file://".Length));
                }
                else
                {
                    using HttpResponseMessage response = http.GetAsync(url).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        return new AsyncOperation();
                    }
                    downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                }
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.GetBaseException().Message;
            }
            return new AsyncOperation();
        }

        /// <summary>
        /// An empty body, unlike Unity, where Dispose releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip(audioType) };
    }

    public class DownloadHandler
    {
        internal byte[] data;
    }

    /// <summary>Decodes the downloaded bytes by their AudioType, once.</summary>
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        const string OpenMpt = "libopenmpt.so.0";
        readonly AudioType type;
        AudioClip clip;

        public DownloadHandlerAudioClip(AudioType type) => this.type = type;

        public static AudioClip GetContent(UnityWebRequest www)
        {
            var handler = (DownloadHandlerAudioClip)www.downloadHandler;
            return handler.clip ??= handler.Decode();
        }

        AudioClip Decode()
        {
            var stream = new MemoryStream(data);
            switch (type)
            {
                case AudioType.WAV:
                case AudioType.AIFF:
                    using (WaveStream reader = type == AudioType.WAV ? new WaveFileReader(stream) : new AiffFileReader(stream))
                    {
                        return new AudioClip(ReadAll(reader.ToSampleProvider().Read), reader.WaveFormat.Channels, reader.WaveFormat.SampleRate);
                    }
                case AudioType.MPEG:
                    using (var mpeg = new NLayer.MpegFile(stream))
                    {
                        return new AudioClip(ReadAll(mpeg.ReadSamples), mpeg.Channels, mpeg.SampleRate);
                    }
                default:
                    IntPtr module = openmpt_module_create_from_memory2(data, (UIntPtr)data.Length, IntPtr.Zero, IntPtr.Zero,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    if (module == IntPtr.Zero)
                    {
                        throw new InvalidDataException("not a module file");
                    }
                    try
                    {
                        return new AudioClip(ReadAll(buffer => 2 * (int)openmpt_module_read_interleaved_float_stereo(module, 44100,
                            (UIntPtr)(buffer.Length / 2), ref MemoryMarshal.GetReference(buffer))), 2, 44100);
                    }
                    finally
                    {
                        openmpt_module_destroy(module);
                    }
            }
        }

        delegate int Reader(Span<float> buffer);

        static float[] ReadAll(Reader read)
        {
            var all = new List<float>();
            var buffer = new float[8192];
            int n;
            while ((n = read(buffer)) > 0)
            {
                all.AddRange(new ArraySegment<float>(buffer, 0, n));
            }
            return all.ToArray();
        }

        [DllImport(OpenMpt)]
        static extern IntPtr openmpt_module_create_from_memory2(byte[] filedata, UIntPtr filesize, IntPtr logfunc, IntPtr loguser,
            IntPtr errfunc, IntPtr erruser, IntPtr error, IntPtr errorMessage, IntPtr ctls);

        [DllImport(OpenMpt)]
        static extern UIntPtr openmpt_module_read_interleaved_float_stereo(IntPtr module, int samplerate, UIntPtr count, ref float interleavedStereo);

        [DllImport(OpenMpt)]
        static extern void openmpt_module_destroy(IntPtr module);
    }
}

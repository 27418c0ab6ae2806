// Stand-in for NAudio.Lame's LameMP3FileWriter: a Stream that encodes the 16-bit PCM written to it
// into MP3 with Debian's libmp3lame.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : Stream
    {
        const string Lame = "libmp3lame.so.0";
        readonly Stream output;
        readonly IntPtr lame;
        readonly int channels;

        /// <summary>
        /// Unlike NAudio.Lame, which accepts only 16-bit PCM or IEEE float input and throws on
        /// other formats, this stub checks nothing and reads every input as 16-bit samples.
        /// </summary>
        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
        {
            output = outStream;
            channels = format.Channels;
            lame = lame_init();
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, channels);
            lame_set_brate(lame, bitRate);
            lame_init_params(lame);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var pcm = new short[count / 2];
            Buffer.BlockCopy(buffer, offset, pcm, 0, pcm.Length * 2);
            int frames = pcm.Length / channels;
            var mp3 = new byte[frames * 5 / 4 + 7200];
            int n = channels == 1
                ? lame_encode_buffer(lame, pcm, pcm, frames, mp3, mp3.Length)
                : lame_encode_buffer_interleaved(lame, pcm, frames, mp3, mp3.Length);
            output.Write(mp3, 0, n);
        }

        /// <summary>Writes out the encoder's last frames.</summary>
        public override void Flush()
        {
            var mp3 = new byte[7200];
            output.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
        }

        /// <summary>
        /// NAudio.Lame's Dispose flushes the encoder's last frames before closing; this stub only
        /// closes the encoder, so those frames are lost unless Flush was called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lame_close(lame);
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        [DllImport(Lame)] static extern IntPtr lame_init();
        [DllImport(Lame)] static extern int lame_set_in_samplerate(IntPtr lame, int rate);
        [DllImport(Lame)] static extern int lame_set_num_channels(IntPtr lame, int channels);
        [DllImport(Lame)] static extern int lame_set_brate(IntPtr lame, int kbps);
        [DllImport(Lame)] static extern int lame_init_params(IntPtr lame);
        [DllImport(Lame)] static extern int lame_encode_buffer(IntPtr lame, short[] left, short[] right, int samples, byte[] mp3, int size);
        [DllImport(Lame)] static extern int lame_encode_buffer_interleaved(IntPtr lame, short[] pcm, int samples, byte[] mp3, int size);
        [DllImport(Lame)] static extern int lame_encode_flush(IntPtr lame, byte[] mp3, int size);
        [DllImport(Lame)] static extern int lame_close(IntPtr lame);
    }
}

using System.IO;
using System;
using NAudio.Wave;
using NAudio.Lame;
using UnityEngine;

public static class EncodeMP3
{
    public static void convert(AudioClip clip, string path, int bitRate)
    {
        // The check is case-sensitive, so a name ending in ".MP3" still gets ".mp3" appended.
        if (!path.EndsWith(".mp3"))
        { // File name is not ending with .mp3 
            path += ".mp3"; // Appending extension to the filename.
        }
        ConvertAndWrite(clip, path, bitRate); // Conversion
    }

    static void ConvertAndWrite(AudioClip clip, string path, int bitRate)
    {
        // GetData fills interleaved frames, so the buffer needs samples per channel times
        // channels; a stereo clip of 1000 frames needs 2000 floats.
        var samples = new float[clip.samples * clip.channels]; // Matrix of clip channels and samples
        clip.GetData(samples, 0); // Getting audio data from audioClip float array
        short[] intData = new short[samples.Length];
        // Converting in 2 byte float array to be Int16

        // Creating byte array that will actually store the audio data
        Byte[] bytesData = new Byte[samples.Length * 2];

        // Multiple to rescale data from [-1, 1] to [-32768, +32767]
        float rescaleFactor = short.MaxValue;

        for (int i = 0; i < samples.Length; i++)
        {
            // Samples outside [-1, 1] are clipped so the short cast cannot overflow; 0.5 becomes
            // 16383.
            intData[i] = (short)(Math.Clamp(samples[i], -1f, 1f) * rescaleFactor);
            Byte[] byteArr = BitConverter.GetBytes(intData[i]);
            // BitConverter uses machine byte order, which is little-endian on the platforms Unity
            // desktop targets, matching the PCM layout.
            byteArr.CopyTo(bytesData, i * 2);
        }

        //Save the file and get it to the provided path
        File.WriteAllBytes(path, ConvertWavToMp3(bytesData, bitRate, new WaveFormat(clip.frequency, 16, clip.channels)));
    }

    /// <summary>
    /// The format is the clip's own rate and channel count at 16 bits, so the MP3 keeps its speed
    /// and pitch.
    /// </summary>
    static byte[] ConvertWavToMp3(byte[] wavFile, int bitRate, WaveFormat format)
    {
        // Stream to get memory stream from byte array
        var retMs = new MemoryStream();

        // Stream to read raw memory stream receivede from the byte array
        // Second Parameter for raw memory stream is the format of the byte array you want to create
        var rawSourceWaveStream = new RawSourceWaveStream(new MemoryStream(wavFile), format);

        // Getting the LameMP3FileWriter ready to write received stream with the specified bitrate.
        var writer = new LameMP3FileWriter(retMs, rawSourceWaveStream.WaveFormat, bitRate);

        // Copying source to target, here sourcce is rawSourceWaveStream and target is the writer
        rawSourceWaveStream.CopyTo(writer);
        // Flush pushes buffered frames into retMs before ToArray reads it.
        writer.Flush();
        writer.Dispose();

        // Converting memory stream to array and returning
        return retMs.ToArray();
    }
}

/*
 * Drives the built program end to end. Run starts example.dll under dotnet in the data folder,
 * pipes commands to it and cuts its output into one block for each line reading UI, and the tests
 * match those blocks by substring. Tone writes sine-wave WAV files for the program to open or
 * convert, and the conversion test decodes the program's MP3 with NLayer. tone.wav is made once,
 * while song.mp3 is copied again before every test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

// Each test starts the program as a user does, types its commands and reads what `show` prints.
// They share the data folder, so they run one at a time in this one class.
public class PlayerTests
{
    /// <summary>
    /// Test build folder, used as the program's working directory so that example.dll, site/ and
    /// convertedMp3.mp3 resolve there.
    /// </summary>
    static readonly string DataFolder = AppContext.BaseDirectory.TrimEnd('/');

    // Runs the program and returns what each `show` printed, in order. With noisyTools, the Python
    // tools trace their imports, some 100 KB, to standard error.
    static List<string> Run(string commands, string arguments = "", bool noisyTools = false)
    {
        var start = new ProcessStartInfo("dotnet", "example.dll " + arguments)
        {
            WorkingDirectory = DataFolder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // Python turns on import tracing for any non-empty PYTHONVERBOSE, so the empty string
        // keeps it off; standard error is not redirected, so the test never has to drain it.
        start.Environment["PYTHONVERBOSE"] = noisyTools ? "2" : "";
        using Process program = Process.Start(start);
        // Each "; " becomes a line break and quit is appended, so "click Open; a.wav; show"
        // reaches the program as four lines.
        program.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
        program.StandardInput.Close();
        var reading = program.StandardOutput.ReadToEndAsync();
        // After 60 s the whole process tree is killed, and the exit-code assertion then fails
        // instead of the test hanging.
        if (!reading.Wait(TimeSpan.FromSeconds(60)))
        {
            program.Kill(true);
        }
        string output = reading.Result;
        program.WaitForExit();
        Assert.Equal(0, program.ExitCode);
        var shows = new List<string>();
        foreach (string line in output.Split('\n'))
        {
            // A line reading exactly UI opens a new show, and earlier lines are dropped: output
            // "x\nUI\n a\nUI\n b" gives "UI\n a\n" and "UI\n b\n".
            if (line == "UI")
            {
                shows.Add("");
            }
            if (shows.Count > 0)
            {
                shows[^1] += line + "\n";
            }
        }
        return shows;
    }

    /// <summary>
    /// Writes rate × seconds frames of 32-bit float, with every channel given the same sine sample,
    /// so amplitudes above 1 are stored unclipped; 22050 Hz for 1 s at 500 Hz gives 22050 frames
    /// and 1000 zero crossings.
    /// </summary>
    static string Tone(string name, int rate, int channels, double seconds, double frequency, double amplitude = 0.5)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        using var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(rate, channels));
        for (int i = 0; i < rate * seconds; i++)
        {
            for (int c = 0; c < channels; c++)
            {
                writer.WriteSample((float)(amplitude * Math.Sin(2 * Math.PI * frequency * i / rate)));
            }
        }
        return path;
    }

    static double Seconds(string show) => double.Parse(show.Split("time=")[1].Split(' ')[0]);

    static readonly string Wav = Tone("tone.wav", 22050, 1, 1, 500);
    static readonly string Mp3 = Path.Combine(Path.GetTempPath(), "song.mp3");

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh copy of
    /// rain.mp3, which overwrites the previous one.
    /// </summary>
    public PlayerTests() => File.Copy(Path.Combine(DataFolder, "site/rain.mp3"), Mp3, true);

    // Opens the 1 s WAV and then the 3 s MP3; the MP3, opened last, is first in the queue.
    static readonly string OpenBoth = "click Open; " + Wav + "; click Open; " + Mp3 + "; ";

    // The lines of a show from the one that holds `from` up to the one that holds `to`.
    static string Part(string show, string from, string to) => from + show.Split(from)[1].Split(to)[0];

    [Fact]
    public void ConvertWritesAnMp3OfTheClipsLengthAndPitch()
    {
        string mp3 = Path.Combine(DataFolder, "convertedMp3.mp3");
        // Deleting the old output ensures that the file decoded below comes from this run, whose
        // only input is the WAV path passed as an argument.
        File.Delete(mp3);
        // Peaks above full scale are clipped, not wrapped round to the other sign.
        Run("", Tone("loud.wav", 22050, 1, 1, 500, 1.2));
        using var decoded = new NLayer.MpegFile(mp3);
        var samples = new float[decoded.SampleRate * 4];
        // ReadSamples counts interleaved samples, so dividing by the channel count gives frames;
        // 0.95–1.15 s around the 1 s source leaves room for encoder padding.
        int n = decoded.ReadSamples(samples, 0, samples.Length) / decoded.Channels;
        Assert.InRange((double)n / decoded.SampleRate, 0.95, 1.15);
        // Counts sign changes in the first channel over 0.5 s, starting 0.1 s in: a 500 Hz sine
        // gives about 500, while peaks wrapped to the other sign would add more.
        int crossings = Enumerable.Range(decoded.SampleRate / 10, decoded.SampleRate / 2)
            .Count(i => samples[i * decoded.Channels] < 0 != samples[(i + 1) * decoded.Channels] < 0);
        Assert.InRange(crossings, 480, 520);
    }

    [Fact]
    public void OpenQueuesTheFileFirstListsAndPlaysIt()
    {
        List<string> shows = Run("click Open; " + Wav + "; show; " + "click Open; " + Mp3 + "; show; click Open; ; show");
        Assert.Contains("Name text=\"tone\"", shows[0]);
        Assert.Contains("Music clip=\"tone\" time=0.02 playing=True", shows[0]);
        Assert.Contains("SongName text=\"song\"", shows[1]);
        Assert.Contains("Lyric text=\"暂无歌词\"", shows[1]);
        // Splitting on a marker yields one more piece than the marker has occurrences, so this
        // checks for exactly two cells.
        Assert.Equal(2, shows[1].Split("Cell(Clone)").Length - 1);
        // An Open answered with an empty path must leave the play list unchanged.
        Assert.Equal(Part(shows[1], "PlayList", "Bars"), Part(shows[2], "PlayList", "Bars"));
        Assert.Contains("Music clip=\"song\" time=0.06", shows[2]);
    }

    [Fact]
    public void PlaybackPausesSkipsWithinTheQueueAndAdvancesAtTheEnd()
    {
        List<string> shows = Run(OpenBoth + "click Play; show; click Play; show; click Before; show; click Next; click Next; show; "
            + "click Cell 1; show; wait 1; show; wait 3.1; show");
        Assert.Contains("Play sprite=play", shows[0]);
        Assert.Contains("playing=False", shows[0]);
        Assert.Contains("Play sprite=pause", shows[1]);
        Assert.Contains("clip=\"song\" time=0.02", shows[2]);
        Assert.Contains("clip=\"tone\" time=0.02", shows[3]);
        Assert.Contains("clip=\"tone\" time=0.02", shows[4]);
        // After 1 s the 1 s tone has ended and the song follows; 3.1 s more outlasts the 3 s song,
        // so the tone comes next.
        Assert.Contains("clip=\"song\"", shows[5]);
        Assert.Contains("clip=\"tone\"", shows[6]);
    }

    [Fact]
    public void LoopRepeatsTheTrackInsteadOfAdvancing()
    {
        List<string> shows = Run(OpenBoth + "click Next; toggle Loop; wait 1.5; show");
        Assert.Contains("LoopOn", shows[0]);
        Assert.Contains("clip=\"tone\"", shows[0]);
        // Next moves to the 1 s tone, which loops once within 1.5 s, giving about 0.5 s; advancing
        // instead would change the clip.
        Assert.InRange(Seconds(shows[0]), 0.4, 0.7);
    }

    [Fact]
    public void VolumeSliderShowsWhileHoveredAndSetsTheVolume()
    {
        List<string> shows = Run("show; hover Sound; slide Volume 0.25; show; leave Sound; show");
        Assert.DoesNotContain("Volume", shows[0]);
        Assert.Contains("Volume value=0.250", shows[1]);
        Assert.Contains("volume=0.25", shows[2]);
        Assert.DoesNotContain("Volume", shows[2]);
    }

    [Fact]
    public void ProgressFollowsPlaybackAndADragSeeks()
    {
        List<string> shows = Run(OpenBoth + "wait 1.2; show; drag Progress 0.5; show");
        Assert.Contains("NowTime text=\"00:01\"", shows[0]);
        Assert.Contains("AllTime text=\"00:03\"", shows[0]);
        // 1.2 s into the 3 s song gives 00:01 and a progress of 1.2 / 3 = 0.4; dragging to 0.5
        // seeks to 1.5 s.
        Assert.Contains("Progress value=0.4", shows[0]);
        Assert.InRange(Seconds(shows[1]), 1.5, 1.6);
    }

    [Fact]
    public void SpectrumBarsFollowTheSamplesAndFlattenWhenStopped()
    {
        List<string> shows = Run(OpenBoth + "wait 0.5; show; click Play; wait 1; show");
        // While playing, at least one bar has a y scale of 1 or more; after the Play click pauses,
        // all 16 bars sit at 0.01.
        Assert.Contains("scale=(1.00, 1.", shows[0]);
        Assert.DoesNotContain("RGBA(1.000, 1.000, 1.000, 1.000)", shows[0].Split("Bars")[1].Split("Playing")[0]);
        Assert.Equal(16, shows[1].Split("scale=(1.00, 0.01, 1.00)").Length - 1);
    }

    [Fact]
    public void PlayListShowsExactlyWhileTheToggleIsOn()
    {
        List<string> shows = Run("show; toggle ListToggle; show; toggle ListToggle; show");
        Assert.Contains("PlayList", shows[0]);
        Assert.DoesNotContain("PlayList", shows[1]);
        Assert.Contains("PlayList", shows[2]);
    }

    [Fact]
    public void SearchListsTheHitsAndNeedsAKeywordAndTheSite()
    {
        List<string> shows = Run("type Search lan yu; click SearchButton; show; type Search; click SearchButton; show");
        Assert.Contains("Song text=\"Morning Light\"\n          Artist text=\"Lan Yu\"", shows[0]);
        Assert.Contains("Song text=\"Evening Rain\"\n          Artist text=\"Lan Yu\"", shows[0]);
        Assert.Equal(2, shows[0].Split("ResultRow(Clone)").Length - 1);
        // An empty keyword must leave the results exactly as the previous search left them.
        Assert.Equal(Part(shows[0], "Results", "ListToggle"), Part(shows[1], "Results", "ListToggle"));

        string probe = Path.Combine(DataFolder, "site/boat.mp3");
        // Hiding site/boat.mp3 makes the site check fail; finally restores it even when Run
        // throws, since every test shares this folder.
        File.Move(probe, probe + ".gone");
        try
        {
            shows = Run("type Search lan; click SearchButton; show");
        }
        finally
        {
            File.Move(probe + ".gone", probe);
        }
        Assert.Contains("InterWarning popup", shows[0]);
        Assert.DoesNotContain("ResultRow", shows[0]);
    }

    [Fact]
    public void ListeningQueuesTheSongWithItsLyricAndAVipSongShowsThePopup()
    {
        List<string> shows = Run(OpenBoth + "type Search boat; click SearchButton; click Listen; wait 0.1; show; "
            + "type Search 海边; click SearchButton; click Listen; show; wait 2.1; show");
        Assert.Contains("Name text=\"Ada Lin--Paper Boat\"", shows[0].Split("Name text=\"song\"")[1]);
        Assert.Contains("SongName text=\"Ada Lin--Paper Boat\"", shows[0]);
        Assert.Contains("Lyric text=\"A paper boat on the river\\nFloats away with my song\"", shows[0]);
        Assert.Contains("clip=\"Ada Lin--Paper Boat\"", shows[0]);
        Assert.Contains("VIP popup", shows[1]);
        // Three cells are the two opened files plus Paper Boat; the VIP song adds none.
        Assert.Equal(3, shows[1].Split("Cell(Clone)").Length - 1);
        Assert.DoesNotContain("VIP", shows[2]);

        // Tools that write much to standard error still search, fetch the song and its lyric.
        shows = Run("type Search boat; click SearchButton; click Listen; wait 0.1; show", noisyTools: true);
        Assert.Contains("Lyric text=\"A paper boat on the river\\nFloats away with my song\"", shows[0]);
    }
}

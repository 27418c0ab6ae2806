// The start: does the engine's part for the player. It builds the scene as Unity's editor holds it,
// runs the first frame, then reads commands from standard input, one a line, each followed by a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        // The first command-line argument, when given, names an audio file that is decoded into a
        // clip on a Converter object; with none, no Converter is built. The frame right after
        // building runs Awake and Start of every script on an active object before any command is
        // read.
        BuildScene(args.FirstOrDefault());
        Player.Frame();
        // Standard input is read as a raw stream because the player loop's static setup replaces
        // Console.In with an empty reader, so Console.ReadLine would give null at once.
        Stream input = Console.OpenStandardInput();
        string line;
        // Reading stops at end of input or at a line that is exactly quit; each other line runs as
        // one command and then one more frame.
        while ((line = ReadLine(input)) != null && line != "quit")
        {
            // Splitting into at most three parts keeps the spaces in the last one, so type Search
            // hello world gives the parts type, Search and hello world.
            Run(line.Split(' ', 3));
            Player.Frame();
        }
    }

    // A byte at a time, so that the line after `click Open` is left for the file dialog.
    static string ReadLine(Stream input)
    {
        var bytes = new List<byte>();
        int b;
        while ((b = input.ReadByte()) >= 0 && b != '\n')
        {
            bytes.Add((byte)b);
        }
        // Null marks end of input only when no byte was read, so a last line without a newline is
        // still returned; a trailing carriage return from CRLF input is dropped, so show\r\n gives
        // show.
        return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
    }

    static void Run(string[] command)
    {
        // Every command with a second word, except wait, names a target object. Only click reads
        // its third word as which occurrence to take, counted from 1, so click Listen 2 picks the
        // second active Listen or Listen(Clone); slide and drag use their third word as a value
        // and take the first match. Commands without a second word, such as show, get a null
        // target.
        GameObject target = command.Length > 1 && command[0] != "wait" ? Find(command[1], command.Length > 2 && command[0] == "click" ? int.Parse(command[2]) : 1) : null;
        switch (command[0])
        {
            // A type command with no text sets the field to an empty string.
            case "type": target.GetComponent<Text>().text = command.Length > 2 ? command[2] : ""; break;
            case "click": target.GetComponent<Button>().onClick.Invoke(); break;
            case "toggle": target.GetComponent<Toggle>().isOn = !target.GetComponent<Toggle>().isOn; break;
            case "slide": target.GetComponent<Slider>().value = float.Parse(command[2]); break;
            // SendMessage calls the parameterless method of that name on each script of the
            // target, private ones included, and passes over scripts that lack it.
            case "hover": target.SendMessage("OnPointerEnter"); break;
            case "leave": target.SendMessage("OnPointerExit"); break;
            case "drag":
                EventSystem.current.SetSelectedGameObject(target);
                // The press fires started and performed on enabled actions bound to the left mouse
                // button with a Press interaction. The frame run while it is held lets scripts see
                // the new slider value before Release fires canceled, so a drag spans two frames
                // together with the one after the command.
                Mouse.current.Press();
                target.GetComponent<Slider>().value = float.Parse(command[2]);
                Player.Frame();
                Mouse.current.Release();
                break;
            case "wait":
                // Seconds become whole frames of Time.deltaTime, rounded: wait 1 at 0.02 s runs 50
                // frames here and one more after the command.
                for (int i = (int)Math.Round(double.Parse(command[1]) / Time.deltaTime); i > 0; i--)
                {
                    Player.Frame();
                }
                break;
            case "show": Show(Player.Roots, 0); break;
            // Unknown commands are echoed with their words and still get the frame that follows.
            default: Console.WriteLine("unknown command: " + string.Join(" ", command)); break;
        }
    }

    /// <summary>
    /// Yields the direct children in index order, read lazily from the Transform.
    /// </summary>
    static IEnumerable<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild);

    // The n-th active object of that name, in hierarchy order; "(Clone)" is ignored.
    static GameObject Find(string name, int n) =>
        Player.Active().Where(g => g.name == name || g.name == name + "(Clone)").ElementAt(n - 1);

    /// <summary>
    /// Prints one line per object whose activeSelf is true, indented two spaces per level, then
    /// recurses into its children so they follow their parent; an inactive object hides its whole
    /// subtree. Components are reported in the order they were added, and those without a case
    /// below add nothing.
    /// </summary>
    static void Show(IEnumerable<Transform> list, int depth)
    {
        foreach (Transform t in list.Where(t => t.gameObject.activeSelf))
        {
            var line = new StringBuilder(new string(' ', depth * 2) + t.gameObject.name);
            foreach (Component c in t.gameObject.GetComponents<Component>())
            {
                // Newlines inside a Text are escaped so each object stays on a single output line.
                line.Append(c switch
                {
                    Text text => $" text=\"{text.text.Replace("\n", "\\n")}\"",
                    Image image => (image.sprite == null ? "" : " sprite=" + image.sprite.name) + $" scale={t.localScale} color={image.color}",
                    Toggle toggle => $" isOn={toggle.isOn}",
                    Slider slider => $" value={slider.value:F3}",
                    Animator animator => $" popup speed={animator.speed}",
                    AudioSource source => $" clip=\"{source.clip?.name}\" time={source.time:F2} playing={source.isPlaying} loop={source.loop} volume={source.volume:F2}",
                    _ => "",
                });
            }
            Console.WriteLine(line);
            Show(Children(t), depth + 1);
        }
    }

    /// <summary>
    /// The constructor already places the object among the roots; SetParent then moves it under
    /// parent, or back to the end of the roots when parent is null. An object made inactive keeps
    /// its scripts from running, and stays out of Find and show, until it is activated.
    /// </summary>
    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent?.transform);
        g.SetActive(active);
        return g;
    }

    // Sets a serialized field, as the scene file does.
    static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);

    /// <summary>
    /// Returns the new component rather than the object, so it can go straight into a Set call.
    /// </summary>
    static T Child<T>(string name, GameObject parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    // Popups play a 2 s animation that ends in AnimEnd.
    static GameObject Popup(string name, GameObject parent)
    {
        // Popups start inactive; at speed 1 and 0.02 s frames the 2 s clip reaches its end after
        // about 100 frames of being active.
        GameObject popup = Make(name, parent, false);
        Animator animator = popup.AddComponent<Animator>();
        animator.clipLength = 2;
        animator.endEvent = "AnimEnd";
        popup.AddComponent<vip>();
        return popup;
    }

    /// <summary>
    /// Objects are created first and fields are wired by Set afterwards, so a field can point at an
    /// object made later in the method, such as the ResultRow template. Creation order is hierarchy
    /// order, which sets the order in which Frame calls scripts and in which Find counts matches.
    /// </summary>
    static void BuildScene(string clipFile)
    {
        GameObject ui = Make("UI", null);
        GameObject music = Make("Music", null);
        GameObject eventSystem = Make("EventSystem", null);
        eventSystem.AddComponent<EventSystem>();
        AudioSource audioSource = music.AddComponent<AudioSource>();
        PlayMusic playMusic = music.AddComponent<PlayMusic>();
        MusicAnim musicAnim = music.AddComponent<MusicAnim>();

        GameObject background = Make("BackGround", Make("Canvas", ui));
        Text search = Child<Text>("Search", background);
        GameObject searchButton = Make("SearchButton", background);
        PythonArguements pythonArguements = searchButton.AddComponent<PythonArguements>();
        searchButton.AddComponent<Button>().onClick.AddListener(pythonArguements.OnSearchClicked);
        GameObject results = Make("Results", background);
        GameObject listToggle = Make("ListToggle", background);
        listToggle.AddComponent<Toggle>();
        GameObject playList = Make("PlayList", background);
        // _targetImg is given the PlayList GameObject itself, not one of its components.
        Set(listToggle.AddComponent<ToggleChange>(), "_targetImg", playList);
        GameObject bars = Make("Bars", background);
        // Sixteen bars, each an Image whose rect height is 100, are the children of the object
        // handed to MusicAnim as _uiParent at the end.
        for (int i = 0; i < 16; i++)
        {
            GameObject bar = Make("Bar", bars);
            bar.AddComponent<Image>();
            ((RectTransform)bar.transform).rect = new Rect { height = 100 };
        }
        GameObject interWarning = Popup("InterWarning", background);

        GameObject playing = Make("Playing", background);
        Popup("VIP", playing);
        Text songName = Child<Text>("SongName", playing);
        Text lyric = Child<Text>("Lyric", playing);
        GameObject play = Make("Play", playing);
        play.AddComponent<Button>().onClick.AddListener(playMusic.PlayOnClicked);
        Image playImage = play.AddComponent<Image>();
        Child<Button>("Before", playing).onClick.AddListener(playMusic.PlayBefore);
        Child<Button>("Next", playing).onClick.AddListener(playMusic.PlayNext);
        GameObject open = Make("Open", playing);
        open.AddComponent<Button>().onClick.AddListener(open.AddComponent<OpenFileByWin32>().OpenFile);
        GameObject loop = Make("Loop", playing);
        // The Loop toggle starts off, and its LoopOn child below starts inactive.
        loop.AddComponent<Toggle>().isOn = false;
        LoopTik loopTik = loop.AddComponent<LoopTik>();
        Set(loopTik, "_img", Make("LoopOn", loop, false));
        Set(loopTik, "_audioSource", audioSource);
        GameObject sound = Make("Sound", playing);
        SoundController soundController = sound.AddComponent<SoundController>();
        // The Volume slider starts inactive; any change of its value calls SetVolume, which is
        // handed no value.
        Slider volume = Make("Volume", sound, false).AddComponent<Slider>();
        volume.onValueChanged.AddListener(_ => soundController.SetVolume());
        Set(soundController, "_audioSource", audioSource);
        Set(soundController, "_slider", volume);
        GameObject progress = Make("Progress", playing);
        PlayingSlider playingSlider = progress.AddComponent<PlayingSlider>();
        Set(playingSlider, "_slider", progress.AddComponent<Slider>());
        Set(playingSlider, "_audioSource", audioSource);
        Set(playingSlider, "_nowTime", Child<Text>("NowTime", progress));
        Set(playingSlider, "_allTime", Child<Text>("AllTime", progress));

        if (clipFile != null)
        {
            // The clip is decoded as a download is, by its file's extension.
            AudioType type = Enum.TryParse(Path.GetExtension(clipFile).TrimStart('.'), true, out AudioType t) ? t : AudioType.MPEG;
            // The extension is matched to an AudioType name ignoring case: song.wav gives WAV and
            // song.aiff gives AIFF, while song.mp3 names no member and falls back to MPEG.
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + Path.GetFullPath(clipFile), type);
            // The request completes inside SendWebRequest, so GetContent on the next line already
            // has the file's bytes to decode.
            request.SendWebRequest();
            Make("Converter", null).AddComponent<ExampleConvert>().clip = DownloadHandlerAudioClip.GetContent(request);
        }

        // Prefabs is an inactive root, so the ResultRow and Cell templates under it never run
        // their scripts; copies made by Instantiate under an active parent do.
        GameObject prefabs = Make("Prefabs", null, false);
        GameObject resultRow = Make("ResultRow", prefabs);
        SetSearchDetail setSearchDetail = resultRow.AddComponent<SetSearchDetail>();
        Set(setSearchDetail, "_songname", Child<Text>("Song", resultRow));
        Set(setSearchDetail, "_artist", Child<Text>("Artist", resultRow));
        Set(setSearchDetail, "_play", Child<Button>("Listen", resultRow));
        GameObject cell = Make("Cell", prefabs);
        PlaingListCell plaingListCell = cell.AddComponent<PlaingListCell>();
        cell.AddComponent<Button>().onClick.AddListener(plaingListCell.PlayOnClicked);
        Set(plaingListCell, "_name", Child<Text>("Name", cell));

        Set(pythonArguements, "_keywordInput", search);
        Set(pythonArguements, "_SearchDetailPrefab", resultRow);
        Set(pythonArguements, "_SearchDetailPosition", results.transform);
        // _audioClips is assigned directly, so playback starts with an empty list of clips.
        playMusic._audioClips = new List<AudioClip>();
        Set(playMusic, "_songname", songName);
        // The two sprites carry only the names play and pause, which show prints after sprite=.
        Set(playMusic, "_playAndPauseImg", new List<Sprite> { new Sprite { name = "play" }, new Sprite { name = "pause" } });
        Set(playMusic, "_playButtonImg", playImage);
        Set(playMusic, "_playingListPosition", playList.transform);
        Set(playMusic, "_playingListCell", cell);
        Set(playMusic, "_lyric", lyric);
        Set(playMusic, "_interWarning", interWarning);
        Set(playMusic, "_probeUrl", "file://" + Application.dataPath + "/site/boat.mp3");
        Set(musicAnim, "_uiParent", bars);
    }
}

/*
 * Plays a queue of AudioClips through one AudioSource, loading each from a URL (GetMusic) or a
 * local file (EncodeMusic). Each new clip goes to index 0 of _audioClips and gets a cell in the
 * on-screen play list, then playback restarts from the first clip. Update keeps the play/pause
 * sprite in step with the source. When the clip name changes, Update looks up its id in
 * _musicDetail to fetch lyrics through Analyse.exe. FixedUpdate moves to the next clip near the
 * end of each one, wrapping to the first after the last. The static instance is shared with the
 * search and result-row scripts, which call InternetCheck, ShowInterTip and GetMusic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PlayMusic : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
    /// </summary>
    public static PlayMusic instance;

    [SerializeField]
    private AudioSource _audioSource;

    /// <summary>
    /// Ordered play queue; _index points into it, and GetMusic and EncodeMusic insert new clips at
    /// 0.
    /// </summary>
    public List<AudioClip> _audioClips;

    [SerializeField]
    private Text _songname;

    [Tooltip("0为播放图，1为暂停图")]
    [SerializeField]
    private List<Sprite>_playAndPauseImg;//0为播放图，1为暂停图

    [SerializeField]
    private Image _playButtonImg;

    [SerializeField]
    private List<GameObject> _playingList = new List<GameObject>();

    [SerializeField]
    private Transform _playingListPosition;

    [SerializeField]
    private GameObject _playingListCell;

    /// <summary>
    /// Position of the current clip in _audioClips; PlayBefore and PlayNext clamp it to 0..Count-1.
    /// </summary>
    [SerializeField]
    private int _index = 0;

    /// <summary>
    /// Name of the clip last seen by Update; a different name triggers SetMusicDetail once.
    /// </summary>
    [SerializeField]
    private string _playingMusic;

    /// <summary>
    /// Keyed by clip name; AddPlayingList writes an entry for every loaded clip, with an empty id
    /// for local files, so SetMusicDetail's lookup finds its key.
    /// </summary>
    [SerializeField]
    private Dictionary<string, string> _musicDetail = new Dictionary<string, string>(); //音乐名: id

    [SerializeField]
    private Text _lyric;

    [SerializeField]
    private GameObject _interWarning;

    [Tooltip("联网检测地址")]
    [SerializeField]
    private string _probeUrl = "http://m801.music.126.net/20230627002413/e641396b847652bc1a4948026918fffa/jdymusic/obj/wo3DlMOGwrbDjj7DisKw/19393177459/b738/d5bd/3457/63d1f2c5eebd715bfec96dec84758fd9.mp3";

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        // Replaces any source assigned in the Inspector with the one on this GameObject.
        _audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        _audioSource.Stop();
        _audioSource.loop = false;
        // Index 0 is the sprite shown while not playing; Update switches to index 1 while the
        // source plays.
        _playButtonImg.sprite = _playAndPauseImg[0];
    }

    // Update is called once per frame
    void Update()
    {
        if (_audioSource.isPlaying)
        {
            _playButtonImg.sprite = _playAndPauseImg[1];
        }
        else
        {
            _playButtonImg.sprite = _playAndPauseImg[0];
        }
        if(_audioSource.clip != null && _audioSource.clip.name != _playingMusic)
        {
            _playingMusic = _audioSource.clip.name;
            Debug.Log(_playingMusic);
            SetMusicDetail();
        }

        // Starts a new connectivity probe every frame; _isOnline holds whichever probe finished
        // last, and it stays false until the first one completes.
        StartCoroutine(CheckOnline());
    }

    /// <summary>
    /// Precondition: _playingMusic must be a key of _musicDetail. An empty id marks a local file,
    /// which gets the placeholder text without any network check or process.
    /// </summary>
    void SetMusicDetail()
    {
        if(!string.IsNullOrEmpty(_musicDetail[_playingMusic]))
        {
            // Reads the cached result of the latest CheckOnline probe, which is false until a
            // probe has finished.
            if(!instance.InternetCheck())
            {
                instance.ShowInterTip();
                return;
            }
            Debug.Log("start getting lyric");
            StartCoroutine(GetLyric(_musicDetail[_playingMusic]));
        }
        else
        {
            _lyric.text = "暂无歌词";
        }
    }

    /// <summary>
    /// Everything before the final yield runs inside the StartCoroutine call, so the frame waits
    /// until Analyse.exe exits. Only then does SetLyric read the lyric file.
    /// </summary>
    IEnumerator GetLyric(string id)
    {
        Process p = new Process();//创建进程
        p.StartInfo.FileName = Application.dataPath + "/Analyse.exe";//需要启动的程序名 
        p.StartInfo.UseShellExecute = false;//不使用系统外壳程序启动进程
        p.StartInfo.Arguments = QuoteArgument(id);
        p.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息
        p.StartInfo.RedirectStandardInput = true;//重定向输入流
        p.StartInfo.RedirectStandardError = true;//重定向标准错误输出
        p.StartInfo.CreateNoWindow = true;//不显示程序窗口
        p.Start();//启动程序

        Debug.Log("getting lyric");
        // Attached before BeginOutputReadLine, which is what starts raising OutputDataReceived, so
        // early output lines reach the handler.
        p.OutputDataReceived += new DataReceivedEventHandler(Out_RecvData);//当一个输出序列数据发送时返回时发生。
        p.BeginOutputReadLine();//开始异步读取
        p.BeginErrorReadLine();//同时读走错误输出，免得管道写满后进程卡住
        Console.ReadLine();
        p.WaitForExit();//等待程序执行完退出进程
        p.Close();//释放进程和它的管道
        SetLyric();
        yield return p;
    }

    /// <summary>
    /// Wraps the argument in double quotes for the Windows command line. Backslashes before a quote
    /// are doubled and the quote is escaped, and trailing backslashes are doubled so they don't
    /// escape the closing quote. Example: x"y becomes "x\"y" and a\ becomes "a\\"; null is treated
    /// as empty, giving "".
    /// </summary>
    private static string QuoteArgument(string arg)
    {
        string escaped = Regex.Replace(arg ?? "", @"(\\*)""", "$1$1\\\"");
        escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return "\"" + escaped + "\"";
    }

    private void Out_RecvData(object sender, DataReceivedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.Data))
        {
            Debug.Log(e.Data);
        }
    }

    /// <summary>
    /// Reads all of music/musiclyric under the data folder and drops its last character before
    /// display. The file must be non-empty, since Remove needs s.Length - 1 to be at least 0.
    /// </summary>
    void SetLyric()
    {
        using(StreamReader sr = new StreamReader(Application.dataPath + "/music/musiclyric"))
        {
            string s = sr.ReadToEnd();
            s = s.Remove(s.Length - 1);
            Debug.Log(s);
            _lyric.text = s;
        }
    }

    

    /// <summary>
    /// Needs a clip on the source whenever _audioClips is non-empty. When 0.1 s or less remains,
    /// e.g. length 180 s at time 179.95 s, it advances. From the last index, SetMusicSource
    /// restarts at clip 0; otherwise PlayNext runs. Setting loop to true turns this off.
    /// </summary>
    private void FixedUpdate()
    {
        if(_audioClips.Count != 0 && !_audioSource.loop)
        {
            if (_audioSource.clip.length - _audioSource.time <= 0.1f)
            {
                Debug.Log("jieshu");
                if (_index == _audioClips.Count - 1)
                {
                    SetMusicSource();
                }
                else
                {
                    PlayNext();
                }
            }
        }
    }

    #region 播放控制

    //播放暂停多功能实现
    public void PlayOnClicked()
    {
        // There is nothing to play or pause until a clip has been loaded.
        if (_audioSource.clip == null)
        {
            return;
        }
        if (_audioSource.isPlaying)
        {
            _audioSource.Pause();
        }
        else
        {
            _songname.text = _audioSource.clip.name;
            _audioSource.Play();
        }
    }

    /// <summary>
    /// Precondition: name must match a clip in _audioClips, because i is used as the index after
    /// the loop; the first match wins.
    /// </summary>
    public void SetPlayingMusic(string name)
    {
        int i = 0;
        for(; i < _audioClips.Count; i++)
        {
            if(_audioClips[i].name == name)
            {
                _index = i;
                break;
            }
        }

        // Stopping and zeroing time restarts the chosen clip from its start, even if it was
        // already playing.
        _audioSource.Stop();
        _audioSource.time = 0;
        _audioSource.clip = _audioClips[i];
        _songname.text = _audioSource.clip.name;
        _audioSource.Play();
    }

    /// <summary>
    /// Restarts from the front of the queue, where the newest loaded clip sits; does nothing on an
    /// empty list.
    /// </summary>
    void SetMusicSource()
    {
        if (_audioClips.Count > 0)
        {
            _audioSource.Stop();
            _audioSource.time = 0;
            _audioSource.clip = _audioClips[0];
            _index = 0;

            _songname.text = _audioSource.clip.name;  //歌名显示用的

            _audioSource.Play();
        }
    }

    #endregion

    #region 音乐加载

    /// <summary>
    /// Downloads the clip at url as MPEG and names it artist--songname, e.g. artist A and song B
    /// give A--B. A clip with the same name is removed first, so the new one sits once at index 0.
    /// The id is stored for lyric lookup and playback restarts from index 0. A failed request only
    /// logs and leaves the queue unchanged.
    /// </summary>
    public IEnumerator GetMusic(string url, string songname, string artist, string id)
    {
        using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
        {
            yield return uwr.SendWebRequest();
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(uwr.error);
            }
            else
            {
                AudioClip ac = DownloadHandlerAudioClip.GetContent(uwr);
                ac.name = artist + "--" + songname;
                Debug.Log(ac.name);
                if (_audioClips.Count == 0)
                {
                    _audioClips.Add(DownloadHandlerAudioClip.GetContent(uwr));
                }
                else
                {
                    if (!SearchMusicInList(ac))
                    {
                        _audioClips.Insert(0, DownloadHandlerAudioClip.GetContent(uwr));
                    }
                    else
                    {
                        foreach (AudioClip audioClip in _audioClips)
                        {
                            if (audioClip.name == ac.name)
                            {
                                _audioClips.Remove(audioClip);
                                break;
                            }
                        }
                        _audioClips.Insert(0, DownloadHandlerAudioClip.GetContent(uwr));
                    }
                }

                AddPlayingList(ac.name, id);
                SetMusicSource();
            }
        }
    }

    public void LoadMusic(string musicpath)
    {
        StartCoroutine(EncodeMusic(musicpath));
    }

    IEnumerator EncodeMusic(string path)
    {
        AudioType type = AudioType.MPEG;
        Debug.Log(path);

        switch (Path.GetExtension(path))
        {
            case ".wav":
                type = AudioType.WAV;
                break;
            case ".xm":
                type = AudioType.XM;
                break;
            case ".mp3":
                type = AudioType.MPEG;
                break;
            case ".it":
                type = AudioType.IT;
                break;
            case ".s3m":
                type = AudioType.S3M;
                break;
            case ".aiff":
                type = AudioType.AIFF;
                break;
            default:
                yield return null;
                break;
        }
        
        using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip("file://" + path, type))
        {
            yield return uwr.SendWebRequest();
            if (uwr.isNetworkError)
            {
                Debug.LogError(uwr.error);
            }
            else
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(uwr);
                // The clip name is the file name without folder or extension, cut at the last
                // backslash or slash.
                audioClip.name = path.Remove(0, path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                // Example: C:\music\song.mp3 became song.mp3 above and becomes song here; a dot
                // must follow the last separator.
                audioClip.name = audioClip.name.Substring(0, audioClip.name.LastIndexOf('.'));
                if (_audioClips.Count == 0)
                {
                    _audioClips.Add(DownloadHandlerAudioClip.GetContent(uwr));
                }
                else
                {
                    if (!SearchMusicInList(audioClip))
                    {
                        _audioClips.Insert(0, DownloadHandlerAudioClip.GetContent(uwr));
                    }
                    else
                    {
                        foreach (AudioClip ac in _audioClips)
                        {
                            if (ac.name == audioClip.name)
                            {
                                _audioClips.Remove(ac);
                                break;
                            }
                        }
                       _audioClips.Insert(0, DownloadHandlerAudioClip.GetContent(uwr));
                    }
                }

                // The empty id makes SetMusicDetail show the no-lyrics text for local files.
                AddPlayingList(audioClip.name, "");
                SetMusicSource();
            }
        }
    }

    /// <summary>
    /// Matches by name only, so two different files with the same name count as one song.
    /// </summary>
    public bool SearchMusicInList(AudioClip audioClip)
    {
        foreach (AudioClip ad in _audioClips)
        {
            if (ad.name == audioClip.name)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Removes the first cell whose PlaingListCell detail equals name, then appends a fresh cell,
    /// keeping one cell per name. The break also ends the foreach right after the list is modified.
    /// The stored id is overwritten for a repeated name.
    /// </summary>
    private void AddPlayingList(string name,string id)
    {
        if (_playingList.Count > 0)
        {
            foreach (GameObject go in _playingList)
            {
                if (go.GetComponent<PlaingListCell>().GetDetail() == name)
                {
                    _playingList.Remove(go);
                    Destroy(go);
                    break;
                }
            }
        }

        GameObject g = Instantiate(_playingListCell, _playingListPosition);
        g.GetComponent<PlaingListCell>().SetDetail(name);
        _playingList.Add(g);

        _musicDetail[name] = id;
    }

    public void PlayBefore()
    {
        if (_audioClips.Count == 0)
        {
            return;
        }
        // Example: at index 0 the value stays 0 and the first clip restarts.
        _index--;
        _index = _index >= 0 ? _index : 0;
        _audioSource.time = 0;
        _audioSource.clip = _audioClips[_index];
        _audioSource.Play();
        _songname.text = _audioSource.clip.name;
    }

    public void PlayNext()
    {
        if (_audioClips.Count == 0)
        {
            return;
        }
        _index++;
        // Example: with 3 clips at index 2, _index becomes 3 and is clamped back to 2, so the last
        // clip restarts.
        _index = _index <= _audioClips.Count - 1 ? _index : _audioClips.Count - 1;
        _audioSource.time = 0;
        _audioSource.clip = _audioClips[_index];
        _audioSource.Play();
        _songname.text = _audioSource.clip.name;
    }

    /// <summary>
    /// Written only by CheckOnline, which Update starts every frame.
    /// </summary>
    private bool _isOnline = false;
    public bool InternetCheck()
    {
        return _isOnline;
    }

    /// <summary>
    /// Shows the warning panel and runs its Animator at speed 1; vip.AnimEnd hides it again and
    /// sets the speed to 0.
    /// </summary>
    public void ShowInterTip()
    {
        _interWarning.SetActive(true);
        _interWarning.GetComponent<vip>().SetSpeed(1);
    }

    /// <summary>
    /// Only a ConnectionError counts as offline; a protocol or data-processing error from the probe
    /// address still sets _isOnline to true.
    /// </summary>
    private IEnumerator CheckOnline()
    {
        using (UnityWebRequest wb = UnityWebRequestMultimedia.GetAudioClip(_probeUrl, AudioType.MPEG))
        {
            yield return wb.SendWebRequest();
            if (wb.result == UnityWebRequest.Result.ConnectionError)
            {
                _isOnline = false;
            }
            else
            {
                _isOnline = true;
            }
        }
    }
}

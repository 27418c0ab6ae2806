/*
 * Runs a keyword search through Crawler.exe and turns its output file into result rows.
 * OnSearchClicked checks PlayMusic's online flag, then RunPython starts the process with GetInfo
 * and the quoted keyword and waits for it to exit. GetDetail reads music/musicinfo as three equal
 * blocks of lines: names, singers and ids. SetSearchDetail then replaces the old rows with one
 * SetSearchDetail prefab per song.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PythonArguements : MonoBehaviour
{
    public static PythonArguements instance;

    [Header("音乐搜索")]
    [Tooltip("搜索栏")]
    [SerializeField]
    Text _keywordInput;//输入的关键词

    [Tooltip("关键词")]
    public string _keyword;//关键词

    [Header("搜索结果")]
    [Tooltip("歌名")]
    [SerializeField]
    private List<string> _songsName = new List<string>();//搜索到的名字

    [Tooltip("歌手")]
    [SerializeField]
    private List<string> _singersName = new List<string>();//搜索到的歌手名

    [Tooltip("歌曲id")]
    [SerializeField]
    private List<string> _songsId = new List<string>();//下载使用的id

    [Tooltip("所有结果")]
    [SerializeField]
    private List<GameObject> _SearchOutput = new List<GameObject>();

    [SerializeField]
    GameObject _SearchDetailPrefab;

    [SerializeField]
    Transform _SearchDetailPosition;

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
    }

    public void OnSearchClicked()
    {
        _keyword = _keywordInput.text;
        
        if (string.IsNullOrEmpty(_keyword))
        {
            return;
        }

        if(!PlayMusic.instance.InternetCheck())
        {
            PlayMusic.instance.ShowInterTip();
            return;
        }

        // RunPython runs up to its yield inside this call, so the rows below are already built
        // when the lists are cleared; each row keeps its own values from Setname.
        StartCoroutine(RunPython());

        _songsId.Clear();
        _songsName.Clear();
        _singersName.Clear();
    }

    

    void SetSearchDetail()
    {
        // Rows are rebuilt only when all three lists have entries; otherwise the earlier results
        // stay on screen.
        if (_songsName.Count > 0 && _singersName.Count > 0 && _songsId.Count > 0)
        {
            for(int i = _SearchOutput.Count - 1; i >=0; i--)
            {
                Destroy(_SearchOutput[i]);
            }
            _SearchOutput.Clear();


            for (int i = 0; i < _songsName.Count; i++)
            {
                GameObject go = Instantiate(_SearchDetailPrefab, _SearchDetailPosition);
                go.GetComponent<SetSearchDetail>().Setname(_songsName[i], _singersName[i], _songsId[i]);
                _SearchOutput.Add(go);
            }
        }
    }

    #region 进程操作

    /// <summary>
    /// WaitForExit runs before the first yield, so the frame blocks until Crawler.exe exits;
    /// GetDetail then reads the results file.
    /// </summary>
    IEnumerator RunPython()
    {
        Process p = new Process();//创建进程
        p.StartInfo.FileName = Application.dataPath + "/Crawler.exe";//需要启动的程序名 
        p.StartInfo.UseShellExecute = false;//不使用系统外壳程序启动进程
        // Example: keyword a"b gives the arguments GetInfo "a\"b".
        p.StartInfo.Arguments = "GetInfo " + QuoteArgument(_keyword);
        p.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息
        p.StartInfo.RedirectStandardInput = true;//重定向输入流
        p.StartInfo.RedirectStandardError = true;//重定向标准错误输出
        p.StartInfo.CreateNoWindow = true;//不显示程序窗口
        p.Start();//启动程序

        p.OutputDataReceived += new DataReceivedEventHandler(Out_RecvData);//当一个输出序列数据发送时返回时发生。
        p.BeginOutputReadLine();//开始异步读取
        p.BeginErrorReadLine();//同时读走错误输出，免得管道写满后进程卡住
        Console.ReadLine();
        p.WaitForExit();//等待程序执行完退出进程
        p.Close();//释放进程和它的管道
        GetDetail();
        yield return p;
        
    }

    private static string QuoteArgument(string arg)
    {
        string escaped = Regex.Replace(arg ?? "", @"(\\*)""", "$1$1\\\"");
        escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return "\"" + escaped + "\"";
    }

    static void Out_RecvData(object sender, DataReceivedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.Data))
        {
            Debug.Log(e.Data);
        }
    }

    #endregion

    void GetDetail()
    {
        try
        {
            _songsName.Clear();
            _songsId.Clear();
            _singersName.Clear();
            //歌名1，歌名2，歌名3，...，歌名n
            using (StreamReader sr = new StreamReader(Application.dataPath + "/music/musicinfo"))
            {
                string[] s = sr.ReadToEnd().Split('\n');
                Debug.Log(s.Length);
                // The text is split on '\n' and one trailing piece is set aside before dividing
                // into thirds. Example: 10 pieces (9 lines plus the empty one after the last
                // newline) give n = 3: pieces 0–2 are names, 3–5 singers, 6–8 ids. Pieces beyond
                // 3n are ignored.
                int n = (s.Length - 1) / 3;
                for (int i = 0; i < n; i++)
                {
                    _songsName.Add(s[i]);
                }
                for(int i = n; i < 2 * n; i++)
                {
                    _singersName.Add(s[i]);
                }
                for(int i = 2*n; i < 3*n; i++)
                {
                    _songsId.Add(s[i]);
                }
            }
            Debug.Log(_songsId.Count);
            SetSearchDetail();
        }
        catch (Exception e)
        {
            // Any read error is only logged, leaving the lists as they were cleared above.
            Debug.Log(e.ToString());
        }
    }
}

/*
 * Backs one search-result row: Setname fills it, and its play button asks Crawler.exe for the song
 * by id. While the process runs, an output line equal to VIP sets _isVip. After exit, a non-VIP
 * song's URL is read from the first line of music/musicinfo and passed to PlayMusic.GetMusic. A
 * VIP song shows the VIP panel instead.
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

public class SetSearchDetail : MonoBehaviour
{
    [SerializeField]
    private Text _songname;

    [SerializeField]
    private Text _artist;

    [SerializeField]
    private string _songid;

    [SerializeField]
    private Button _play;

    [SerializeField]
    private bool _isVip;

    [SerializeField]
    private string _url;

    [SerializeField]
    private GameObject _vip;
    // Start is called before the first frame update
    void Start()
    {
        _play.onClick.AddListener(PlayClicked);
        // The VIP panel is found by its path under the UI object, so that hierarchy must exist
        // when the row starts.
        _vip = GameObject.Find("UI").transform.Find("Canvas/BackGround/Playing/VIP").gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setname(string songname, string artist, string id)
    {
        _songname.text = songname;
        _artist.text = artist;
        _songid = id;
    }

    public void PlayClicked()
    {
        if (!PlayMusic.instance.InternetCheck())
        {
            PlayMusic.instance.ShowInterTip();
            return;
        }

        StartCoroutine(RunPython());
    }

    /// <summary>
    /// The frame waits for Crawler.exe to exit before the VIP check, which therefore runs only
    /// after the process has ended.
    /// </summary>
    IEnumerator RunPython()
    {
        Process p = new Process();//创建进程
        p.StartInfo.FileName = Application.dataPath + "/Crawler.exe";//需要启动的程序名 
        p.StartInfo.UseShellExecute = false;//不使用系统外壳程序启动进程
        p.StartInfo.Arguments = "GetMusic " + QuoteArgument(_songid);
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
        if (!_isVip)
        {
            GetMusicUrl();
            // Passes the row's displayed song and artist, so the clip is named artist--song.
            StartCoroutine(PlayMusic.instance.GetMusic(_url, _songname.text, _artist.text,_songid));
            Debug.Log("Done");
        }
        else
        {
            _vip.SetActive(true);
            _vip.GetComponent<vip>().SetSpeed(1);
        }
        yield return p;
    }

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
            // Only an exact line VIP matches; once true, _isVip stays true for this row.
            if(e.Data == "VIP")
            {
                Debug.Log("VIP");
                _isVip = true;
            }
        }
    }

    /// <summary>
    /// Only the first line of the file is used as the download URL.
    /// </summary>
    void GetMusicUrl()
    {
        using(StreamReader sr = new StreamReader(Application.dataPath + "/music/musicinfo"))
        {
            _url = sr.ReadLine();
            Debug.Log(_url);
        }
    }
}

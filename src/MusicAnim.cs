/*
 * Drives a bar visualiser. Each child Image of a parent is scaled vertically from the audio
 * source's current output samples, eased toward that height every frame, and slowly shifted in
 * colour. When playback stops, the bars ease down to a flat height. Awake gathers the bars before
 * Start reads their height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusicAnim : MonoBehaviour
{
    [SerializeField]
    private AudioSource _audioSource;

    [Range(1,100)]
    [SerializeField]
    private int _lerpSpeed = 20;

    [SerializeField]
    private int _sampleSize = 64;

    [SerializeField]
    private GameObject _uiParent;
    private List<Image> _uiList = new List<Image>();

    private float[] _samples;

    private bool _isRaising = true;

    void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        _samples = new float[_sampleSize];
        // Child order decides which sample each bar shows: child i reads sample i, so the parent
        // should have no more children than _sampleSize.
        for (int i = 0; i < _uiParent.GetComponent<RectTransform>().childCount; i++)
        {
            _uiList.Add(_uiParent.GetComponent<RectTransform>().GetChild(i).GetComponent<Image>());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_audioSource.isPlaying == false)
        {
            for(int i = 0; i < _uiList.Count; i++)
            {
                // The Lerp factor is _lerpSpeed times frame time. At the default of 20 and 60
                // frames per second that is about 0.33, so each frame closes a third of the
                // remaining gap.
                _uiList[i].transform.localScale = Vector3.Lerp(_uiList[i].transform.localScale, new Vector3(1, 0.01f, 1), _lerpSpeed * Time.deltaTime);
            }
            return;
        }

        _audioSource.GetOutputData(_samples, 0);

        for(int i = 0; i < _uiList.Count; i++)
        {
            // The height is the sample divided by 0.1, clamped to 0 through 50, then multiplied by
            // (2 - volume) / 2. A sample of 0.05 gives 0.5 × 0.5 = 0.25 at volume 1 and stays 0.5
            // at volume 0. Negative samples clamp to zero.
            Vector3 scale = new Vector3(1, Mathf.Clamp(_samples[i] / 0.1f,0,50) * ((2 - _audioSource.volume) * 0.5f), 1);
            _uiList[i].transform.localScale = Vector3.Lerp(_uiList[i].transform.localScale, scale, _lerpSpeed * Time.deltaTime);
            ChangeColor(_uiList[i]);
        }

    }

    [SerializeField]
    private float _height;
    // Start is called before the first frame update
    void Start()
    {
        _height = _uiList[0].GetComponent<RectTransform>().rect.height;
    }

    /// <summary>
    /// The _isRaising flag is shared by all bars, so one bar reaching its limit flips the direction
    /// for every bar.
    /// </summary>
    private void ChangeColor(Image ig)
    {
        Debug.Log(ig.color);
        if (ig.color.r <= 0.95 && _isRaising)
        {
            ig.color = new Color(ig.color.r + 0.001f, ig.color.g, ig.color.b, ig.color.a);
        }

        else if (ig.color.g <= 0.95 && _isRaising)
        {
            ig.color = new Color(ig.color.r, ig.color.g + 0.001f, ig.color.b, ig.color.a);
        }

        else if (ig.color.b <= 0.95 && _isRaising)
        {
            ig.color = new Color(ig.color.r, ig.color.g, ig.color.b + 0.001f, ig.color.a);
        }

        else
        {
            // Once all three channels have passed 0.95, the flag turns. The channels then fall by
            // 0.001 per call in red, green, blue order until each is below 0.05.
            _isRaising = false;
            if (ig.color.r >= 0.05)
            {
                ig.color = new Color(ig.color.r - 0.001f, ig.color.g, ig.color.b, ig.color.a);
            }
            else if (ig.color.g >= 0.05)
            {
                ig.color = new Color(ig.color.r, ig.color.g - 0.001f, ig.color.b, ig.color.a);
            }
            else if (ig.color.b >= 0.05)
            {
                ig.color = new Color(ig.color.r, ig.color.g, ig.color.b - 0.001f, ig.color.a);
            }
            else
            {
                _isRaising = true;
            }
        }
    }
}

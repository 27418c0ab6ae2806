/*
 * Keeps a seek slider and two mm:ss labels in step with an audio source, and lets a left-mouse
 * drag seek. While no drag is active, Update moves the slider to the played fraction. A press on
 * this slider freezes that, and the release writes the slider position back as the playback time.
 * The drag handlers are attached on the first frame that has a clip.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Interactions;

public class PlayingSlider : MonoBehaviour
{
    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private bool _isClicked;

    [SerializeField]
    private Text _nowTime;
    [SerializeField]
    private Text _allTime;

    public UserInput _userInput;

    private bool _isDragRegistered;

    private void Awake()
    {
        _userInput = new UserInput();

        _userInput.Enable();

    }

    private void OnDestroy()
    {
        // Disabled so that later mouse releases no longer reach this destroyed slider.
        _userInput.Disable();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (_audioSource.clip!=null)
        {
            // The handlers are added only once. Without the flag, each frame would add another
            // pair, and every release would seek several times.
            if (!_isDragRegistered)
            {
                UserDrag();
                _isDragRegistered = true;
            }

            if (!_isClicked)
            {
                // The value is the played fraction, from 0 to 1: 30 seconds into a 120-second clip
                // gives 0.25.
                _slider.value = _audioSource.time / _audioSource.clip.length;
                SetTime();
            }
        }
    }

    private void UserDrag()
    {
        _userInput.PlayingSlider.Drag.performed += ctx =>
        {
            // Only presses made while this slider is the selected UI object start a drag, so
            // clicks elsewhere leave the slider following playback.
            if (ctx.interaction is PressInteraction && EventSystem.current.currentSelectedGameObject == this.gameObject)
            {
                _isClicked = true;
            }
        };

        // The release handler has no selection check, so any release of the left button sets the
        // playback time from the slider.
        _userInput.PlayingSlider.Drag.canceled += ctx =>
        {
            SetCurrentTime();
            _isClicked = false;
        };
    }

    // Set the Audio source time with the slider
    private void SetCurrentTime()
    {
        _audioSource.time = _audioSource.clip.length * _slider.value;
    }

    private void SetTime()
    {
        // nowPart
        string nowTime = "";
        // Minutes and seconds below 10 get a leading zero. For 125.7 seconds, floor(2.09) = 2 and
        // 125.7 % 60 = 5.7, shown as 02:05.
        if (Math.Floor(_audioSource.time / 60) < 10 && Math.Floor(_audioSource.time / 60) >= 0)
        {
            nowTime = "0" + Math.Floor(_audioSource.time / 60).ToString() + ":";
        }
        else
        {
            nowTime = Math.Floor(_audioSource.time / 60).ToString() + ":";
        }

        if (_audioSource.time % 60 < 10 && _audioSource.time % 60 >= 0)
        {
            nowTime += "0" + Math.Floor(_audioSource.time % 60).ToString();
        }
        else
        {
            nowTime += Math.Floor(_audioSource.time % 60).ToString();
        }

        _nowTime.text = nowTime;

        //allpart
        string allTime = "";
        if (Math.Floor(_audioSource.clip.length / 60) < 10 && Math.Floor(_audioSource.clip.length / 60) >= 0)
        {
            allTime = "0" + Math.Floor(_audioSource.clip.length / 60).ToString() + ":";
        }
        else
        {
            allTime = Math.Floor(_audioSource.clip.length / 60).ToString() + ":";
        }

        if (_audioSource.clip.length % 60 < 10 && _audioSource.clip.length % 60 >= 0)
        {
            allTime += "0" + Math.Floor(_audioSource.clip.length % 60).ToString();
        }
        else
        {
            allTime += Math.Floor(_audioSource.clip.length % 60).ToString();
        }

        _allTime.text = allTime;
    }

}

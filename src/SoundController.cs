using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Volume slider that is shown only while the pointer is over the control.
/// </summary>
public class SoundController : MonoBehaviour
{
    [SerializeField]
    AudioSource _audioSource;

    [SerializeField]
    Slider _slider;
    // Start is called before the first frame update
    void Start()
    {
        // Starting the slider from the source avoids a jump in volume on the first SetVolume call.
        _slider.value = _audioSource.volume;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnPointerEnter()
    {
        _slider.gameObject.SetActive(true);
    }
    public void OnPointerExit()
    {
        _slider.gameObject.SetActive(false);
    }

    public void SetVolume()
    {
        _audioSource.volume = _slider.value;
    }
}

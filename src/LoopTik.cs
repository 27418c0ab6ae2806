using UnityEngine;
using UnityEngine.UI;

public class LoopTik : MonoBehaviour
{
    [SerializeField]
    private Toggle _toggle;
    [SerializeField]
    private GameObject _img;
    [SerializeField]
    private AudioSource _audioSource;
    // Start is called before the first frame update
    void Start()
    {
        // Overwrites the serialized toggle, so this component must sit on the same object as a
        // Toggle.
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleEvent);
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void ToggleEvent(bool isOn)
    {
        // The image visibility and AudioSource.loop always follow the toggle state together.
        if (isOn)
        {
            _img.SetActive(true);
            _audioSource.loop = true;
        }

        else
        {
            _img.SetActive(false);
            _audioSource.loop = false;
        }
    }
}

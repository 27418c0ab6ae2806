/*
 * Shows _targetImg while the Toggle on the same GameObject is on and hides it while off, via
 * ToggleEvent subscribed to onValueChanged in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleChange : MonoBehaviour
{
    [SerializeField]
    private GameObject _targetImg;

    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleEvent);
    }

    public void ToggleEvent(bool isOn)
    {
        if (isOn)
        {
            _targetImg.SetActive(true);
        }
        else
        {
            _targetImg.SetActive(false);
        }
    }
}

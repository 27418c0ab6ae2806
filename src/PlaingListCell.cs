/*
 * A playlist row that shows one track name and, when clicked, asks PlayMusic to play the track
 * named by its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaingListCell : MonoBehaviour
{
    [SerializeField]
    private Text _name;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void SetDetail(string name)
    {
        _name.text = name;
    }

    public void PlayOnClicked()
    {
        PlayMusic.instance.SetPlayingMusic(_name.text);
    }

    public string GetDetail()
    {
        return _name.text;
    }
}

using UnityEngine;

public class ExampleConvert : MonoBehaviour
{
    public AudioClip clip; // Any Audio clip that you want to convert to mp3
    // Start is called before the first frame update
    void Start()
    {
        // Writes into the Assets folder in the editor; 128 is the bitrate in kbps.
        EncodeMP3.convert(clip, Application.dataPath + "/convertedMp3.mp3", 128);
    }

    // Update is called once per frame
    void Update()
    {

    }
}

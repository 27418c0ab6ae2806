/*
 * Shows the Windows open-file dialog filtered to music files. When the user confirms, it passes
 * the chosen full path to PlayMusic for loading.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class OpenFileByWin32 : MonoBehaviour
{
    public void OpenFile()
    {
        FileOpenDialog dialog = new FileOpenDialog();
        dialog.structSize = Marshal.SizeOf(dialog);
        // The filter is pairs of display text and pattern, each ended by a null character.
        dialog.filter = "music file\0*.mp3;*.wav;*.aiff;*.it;*.s3m;*.xm\0";
        // A string of 256 null characters is the buffer the dialog writes the path into, and
        // maxFile tells the dialog its capacity.
        dialog.file = new string(new char[256]);
        dialog.maxFile = dialog.file.Length;
        dialog.fileTitle = new string(new char[64]);
        dialog.maxFileTitle = dialog.fileTitle.Length;
        dialog.initialDir = Application.dataPath;
        dialog.title = "Open File Dialog";
        dialog.defExt = "mp3";
        dialog.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        if (DialogShow.GetOpenFileName(dialog))
        {
            PlayMusic.instance.LoadMusic(dialog.file);
        }
    }
}

/*
 * Describes the options and results of a Win32 open-file dialog and declares the comdlg32
 * GetOpenFileName entry point that shows it. The object is marshalled in and out, so the dialog
 * writes the chosen path back into file and fileTitle. Callers must set structSize and the buffer
 * lengths before the call.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The fields are laid out in declaration order to match the native structure, so their order and
/// types must not change.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public class FileOpenDialog
{
    public Int32 structSize = 0;
    public IntPtr dlgOwner = IntPtr.Zero;
    public IntPtr instance = IntPtr.Zero;
    public String filter = null;
    public String customFilter = null;
    public Int32 maxCustFilter = 0;
    public Int32 filterIndex = 0;
    public String file = null;
    public Int32 maxFile = 0;
    public String fileTitle = null;
    public Int32 maxFileTitle = 0;
    public String initialDir = null;
    public String title = null;
    public Int32 flags = 0;
    public Int16 fileOffset = 0;
    public Int16 fileExtension = 0;
    public String defExt = null;
    public IntPtr custData = IntPtr.Zero;
    public IntPtr hook = IntPtr.Zero;
    public String templateName = null;
    public IntPtr reservedPtr = IntPtr.Zero;
    public Int32 reservedInt = 0;
    public Int32 flagsEx = 0;
}

public class DialogShow
{
    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] FileOpenDialog dialog);
}

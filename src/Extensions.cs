/*
 * Copies one stream into another in 8192-byte chunks until Read returns zero, leaving both streams
 * open.
 */
using System.IO;

public static class Extensions
{
    public static void CopyTo(this Stream source, Stream target)
    {
        var buffer = new byte[8192];
        int length;
        while ((length = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            target.Write(buffer, 0, length);
        }
    }
}

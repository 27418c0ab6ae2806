using System;
using System.Runtime.InteropServices;

namespace NAudio.Utils
{
    /// <summary>
    /// Helpers for Marshalling/Pointer manipulation
    /// </summary>
    public static class MarshalHelpers
    {
        /// <summary>SizeOf helper taking T</summary>
        /// <typeparam name="T">Type to get size of</typeparam>
        /// <returns>Size of T in bytes</returns>
        public static int SizeOf<T>() => Marshal.SizeOf(typeof(T));

        /// <summary>OffsetOf helper taking T</summary>
        /// <typeparam name="T">Type of structure for offset of field</typeparam>
        /// <param name="fieldName">Name of field to find</param>
        /// <returns>IntPtr with offset of the field</returns>
        public static IntPtr OffsetOf<T>(string fieldName) => Marshal.OffsetOf(typeof(T), fieldName);

        /// <summary>PtrToStructure helper</summary>
        /// <typeparam name="T">Type of structure to create and return</typeparam>
        /// <param name="pointer">Pointer to a memory area</param>
        /// <returns>New instance of structure of type T</returns>
        public static T PtrToStructure<T>(IntPtr pointer) =>
            (T)Marshal.PtrToStructure(pointer, typeof(T));
    }
}

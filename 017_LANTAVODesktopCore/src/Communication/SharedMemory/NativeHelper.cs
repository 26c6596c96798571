/*
 * Both methods copy through an unmanaged buffer of count bytes that the finally block frees, even
 * when marshaling throws. count is expected to cover the marshaled size of T.
 */
using System;
using System.Runtime.InteropServices;

namespace LANTAVO.Desktop.Core.Communication.SharedMemory
{
    /// <summary>
    /// Copies a struct to and from its marshaled bytes, for MappedFileClient's Read/Write of T.
    /// </summary>
    public static class NativeHelper
    {
        public static T BytesToStruct<T>(byte[] bytes, int offset, int count) where T : struct
        {
            var ptr = Marshal.AllocHGlobal(count);
            try
            {
                // Throws when bytes holds fewer than offset + count bytes.
                Marshal.Copy(bytes, offset, ptr, count);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static byte[] StructToBytes<T>(T t, int count) where T : struct
        {
            var bytes = new byte[count];
            var ptr = Marshal.AllocHGlobal(count);
            try
            {
                // false because the freshly allocated buffer holds no earlier struct whose
                // references would need freeing.
                Marshal.StructureToPtr(t, ptr, false);
                Marshal.Copy(ptr, bytes, 0, count);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}

/*
 * Creates or opens a named read-write mapping, 1,024,000 bytes by default, for MappedFileClient to
 * share. MapView holds a type with an offset and length.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace LANTAVO.Desktop.Core.Communication.SharedMemory
{
    public class MappedFileServer
    {
        public static MemoryMappedFile CreateMappedFile(string identityName, int capacity = 1024000)
        {
            // size即共享内存大小
            return MemoryMappedFile.CreateOrOpen(identityName, capacity, MemoryMappedFileAccess.ReadWrite);
        }
    }

    public class MapView
    {
        public Type Type { get; set; }
        public long Offset { get; set; }
        public long Length { get; set; }
    }
}

/*
 * Wraps one view stream over a named memory-mapped file so processes can exchange raw bytes, Int32
 * values, strings and structs. The reader and writer are created lazily over the same stream and
 * share its position, so each operation continues where the previous one stopped. Peers must use
 * the same field order and byte sizes. Nothing writes lengths or separators, so callers frame
 * their own data.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using LANTAVO.Common;
namespace LANTAVO.Desktop.Core.Communication.SharedMemory
{
    public class MappedFileClient : IDisposable
    {
        private MemoryMappedFile _mmf;
        private MemoryMappedViewStream _stream;
        private BinaryReader _reader;
        private BinaryWriter _writer;
        /// <summary>
        /// Takes ownership of the given mapping: Dispose closes it as well.
        /// </summary>
        public MappedFileClient(MemoryMappedFile mmf)
        {
            try
            {
                _mmf = mmf;
                _stream = _mmf.CreateViewStream();
            }
            catch (Exception e)
            {
                // On failure the exception is only written to the console and _stream stays null.
                Console.WriteLine(e);
            }
        }

        private BinaryReader GetReader(Stream stream)
        {
            if (_reader != null)
            {
                return _reader;
            }
           
            _reader = new BinaryReader(stream);
            return _reader;
        }

        private BinaryWriter GetWriter(Stream stream)
        {
            if (_writer != null)
            {
                return _writer;
            }
          
            _writer = new BinaryWriter(stream);
            return _writer;
        }

        /// <summary>
        /// Opens the mapping with this name or creates it with 1,024,000 bytes, the same default
        /// MappedFileServer uses, so both sides address the same memory.
        /// </summary>
        public MappedFileClient(string identityName)
        {
            try
            {
                //size即共享内存大小
                _mmf = MemoryMappedFile.CreateOrOpen(identityName, 1024000, MemoryMappedFileAccess.ReadWrite);
                _stream = _mmf.CreateViewStream();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public T Read<T>() where T : struct
        {
            // Marshal.SizeOf gives the unmanaged size; for example, a struct of two int fields
            // reads 8 bytes.
            var count = Marshal.SizeOf(typeof(T));
            return NativeHelper.BytesToStruct<T>(GetReader(_stream).ReadBytes(count), 0, count);
        }

        public int ReadInt32()
        {
            return GetReader(_stream).ReadInt32();
        }

        public byte[] ReadBytes(int byteLength)
        {
            return GetReader(_stream).ReadBytes(byteLength);
        }

        /// <summary>
        /// byteLength counts bytes, not characters: in UTF-8, "a" is one byte and "中" is three.
        /// </summary>
        public string ReadString(int byteLength, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            
            return encoding.GetString(ReadBytes(byteLength));
        }

      
        public void Write<T>(T t) where T : struct
        {
            var count = Marshal.SizeOf(typeof(T));
            var bytes = NativeHelper.StructToBytes(t, count);
            GetWriter(_stream).Write(bytes, 0, count);
        }

        public void WriteInt32(int value)
        {
            GetWriter(_stream).Write(value);
        }

        public void WriteBytes(byte[] buffer, int byteLength)
        {
            GetWriter(_stream).Write(buffer, 0, byteLength);
        }

        public void WriteString(string str, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            
            // No length prefix is written, so the reader needs the byte count, for example sent
            // first with WriteInt32.
            var bytes = encoding.GetBytes(str);
            WriteBytes(bytes, bytes.Length);
        }

        /// <summary>
        /// Releases the reader and writer wrappers first, then the view, then the mapping.
        /// </summary>
        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.Dispose();
            }
            if (_reader != null)
            {
                _reader.Dispose();
            }
            if (_stream != null)
            {
                _stream.Dispose();
            }
            if (_mmf != null)
            {
                _mmf.Dispose();
            }
        }
    }
}

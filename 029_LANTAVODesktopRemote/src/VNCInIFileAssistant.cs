/*
 * Reads, writes and deletes INI profile entries for one file, and turns passwords into a hex form
 * and back. On Windows NT the kernel32 profile functions do the file work. On other platforms Read
 * and Write switch to ReadManaged and WriteManaged, which load every line, locate the section and
 * key through FindKey, and rewrite the whole file. KeyExists, DeleteKey and DeleteSection are
 * built on Read and Write. EncryptPassword and DecryptPassword share the DES settings from
 * CreateDES and the hex helpers, so the output of one is the input of the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;


namespace LANTAVO.Desktop.Remote
{
    class VNCInIFileAssistant
    {
        /// <summary>
        /// Absolute path fixed in the constructor, so a relative path is resolved once against the
        /// current directory and later directory changes do not move the file.
        /// </summary>
        private string _path;
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key,
     string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string Section, string Key,
            string Value, string FilePath);
        public string IniFilePath
        {
            get { return _path; }
        }
        public VNCInIFileAssistant(string iniPath)
        {

            // Null, empty or all-whitespace paths are rejected before FileInfo sees them.
            if (string.IsNullOrWhiteSpace(iniPath)) throw new ArgumentNullException("iniPath");

            _path = new FileInfo(iniPath).FullName.ToString();

        }

        public bool KeyExists(string key, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            // A key whose value is empty reads the same as a missing key, so it reports false.
            return Read(key, section).Length > 0;
        }

        public string Read(string key, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return ReadManaged(key, section);
            }
            // The buffer holds 255 characters including the terminator, so at most 254 characters
            // of a value come back, and an absent key yields the empty default.
            StringBuilder RetVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, string.Empty, RetVal, 255, _path);
            return RetVal.ToString();
        }

        public void Write(string key, string value, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                WriteManaged(key, value, section);
                return;
            }
            // A null value makes the API delete the key and a null key deletes the whole section;
            // DeleteKey and DeleteSection rely on this, and WriteManaged mirrors it.
            WritePrivateProfileString(section, key, value, _path);
        }

        /// <summary>
        /// Where kernel32 is absent (Mono on Linux): the profile functions over the file's lines,
        /// section and key ignoring case. A new key goes at the end of its section, a new section
        /// at the end of the file; a null value removes the key, a null key the section.
        /// </summary>
        private string ReadManaged(string key, string section)
        {
            var lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            int start, end;
            int index = FindKey(lines, key, section, out start, out end);
            // The value is everything after the first '=', trimmed, so 'Port = 5900' returns
            // '5900'.
            return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        private void WriteManaged(string key, string value, string section)
        {
            // A missing file counts as empty, and File.WriteAllLines at the end creates it.
            var lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            int start, end;
            int index = FindKey(lines, key, section, out start, out end);
            // Deletes are checked before the insert cases, so deleting a missing key or section
            // leaves the lines unchanged, though the file is still rewritten.
            if (key == null)
            {
                // Removes the header and every line up to the next header; with lines [a], x=1,
                // [b] and section a this is RemoveRange(0, 2), leaving [b].
                if (start >= 0) lines.RemoveRange(start, end - start);
            }
            else if (value == null)
            {
                if (index >= 0) lines.RemoveAt(index);
            }
            else if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else if (start >= 0)
            {
                // end is the next header's index or lines.Count, so the new key becomes the last
                // line of its section.
                lines.Insert(end, key + "=" + value);
            }
            else
            {
                // A missing section is appended at the end of the file together with its first
                // key.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            File.WriteAllLines(_path, lines);
        }

        /// <summary>
        /// The key's line, or -1; start is the section's header line (-1 when absent) and end the
        /// line after its last key.
        /// </summary>
        private static int FindKey(List<string> lines, string key, string section, out int start, out int end)
        {
            start = -1;
            // end defaults to the list length, so a section running to the end of the file, or a
            // missing one, inserts at the bottom.
            end = lines.Count;
            int index = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The first header after the matched one closes the section, so a repeated
                    // section name later in the file is never searched.
                    if (start >= 0)
                    {
                        end = i;
                        break;
                    }
                    // Header names are compared trimmed and ignoring case, so '[ Server ]' matches
                    // 'server'.
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase)) start = i;
                }
                else if (start >= 0 && key != null && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Keys count only inside the matched section and need a name before '='; the
                    // scan goes on after a match, so a duplicated key resolves to its last line.
                    index = i;
                }
            }
            return index;
        }

        public void DeleteKey(string key, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            Write(key, null, section);
        }

        public void DeleteSection(string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            Write(null, null, section);
        }


        public static string EncryptPassword(string plainPassword)
        {
            ICryptoTransform desencrypt = CreateDES().CreateEncryptor();

            // The input is cut or padded with '\0' to exactly 8 characters, one DES block, so
            // 'abc' gains five zero characters and a longer password keeps only its first 8.
            if (plainPassword.Length > 8)
            {
                plainPassword = plainPassword.Substring(0, 8);
            }

            if (plainPassword.Length < 8)
            {
                plainPassword = plainPassword.PadRight(8, '\0');
            }

            // ASCII encoding turns each non-ASCII character into '?', so such characters do not
            // survive the round trip.
            byte[] bytes = Encoding.ASCII.GetBytes(plainPassword);
            // Eight bytes in give eight cipher bytes, written as 16 hex digits, plus a literal
            // '00', making 18 characters that DecryptPassword strips again.
            return ByteArrayToHex(desencrypt.TransformFinalBlock(bytes, 0, bytes.Length)) + "00";
        }

        private static DES CreateDES()
        {
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            DES des = DES.Create();
            des.Key = key;
            // ECB ignores the IV, and zero padding adds nothing here because EncryptPassword
            // always passes a full 8-byte block.
            des.IV = key;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.Zeros;
            return des;
        }


        private static string ByteArrayToHex(byte[] bytes)
        {
            char[] hexDigits = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = ((byte)(bytes[i] >> 4));
                // Adding 0x30 maps 0..9 to '0'..'9' and adding 0x37 maps 10..15 to 'A'..'F'; byte
                // 0x3F gives '3' then 'F'.
                hexDigits[i * 2] = (char)(b > 9 ? b + 0x37 : b + 0x30);
                b = ((byte)(bytes[i] & 0xF));
                hexDigits[i * 2 + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
            }
            return new string(hexDigits);
        }


        public static string DecryptPassword(string encryptedPassword)
        {
            ICryptoTransform desdecrypt = CreateDES().CreateDecryptor();

            // Drops the last two characters, the '00' that EncryptPassword appends, before
            // converting the rest from hex.
            byte[] dataByteArray = HexToByteArray(encryptedPassword.Substring(0, encryptedPassword.Length - 2));
            byte[] bti = desdecrypt.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
            // TrimEnd removes the '\0' padding added before encryption, giving back text of up to
            // 8 characters.
            return Encoding.ASCII.GetString(bti).TrimEnd('\0');
        }


        private static byte[] HexToByteArray(string hex)
        {
            // An odd digit count cannot split into whole bytes, so it is rejected.
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // Each digit pair becomes one byte: a character below ':' loses 0x30, any other
                // loses 0x37, matching the uppercase A–F that ByteArrayToHex writes; '3F' gives
                // 3*16 + 15 = 63.
                arr[i] = (byte)(((hex[i << 1] - (hex[i << 1] < ':' ? 0x30 : 0x37)) << 4) + (hex[(i << 1) + 1] - (hex[(i << 1) + 1] < ':' ? 0x30 : 0x37)));
            }

            return arr;
        }
    }
}

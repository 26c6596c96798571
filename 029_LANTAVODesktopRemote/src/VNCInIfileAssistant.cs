using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;


namespace LANTAVO.Desktop.Remote
{
    class VNCInIFileAssistant
    {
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

            if (string.IsNullOrWhiteSpace(iniPath)) throw new ArgumentNullException("iniPath");

            _path = new FileInfo(iniPath).FullName.ToString();

        }

        public bool KeyExists(string key, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            return Read(key, section).Length > 0;
        }

        public string Read(string key, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            StringBuilder RetVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, string.Empty, RetVal, 255, _path);
            return RetVal.ToString();
        }

        public void Write(string key, string value, string section)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentNullException("section");
            WritePrivateProfileString(section, key, value, _path);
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

            if (plainPassword.Length > 8)
            {
                plainPassword = plainPassword.Substring(0, 8);
            }

            if (plainPassword.Length < 8)
            {
                plainPassword = plainPassword.PadRight(8, '\0');
            }

            byte[] bytes = Encoding.ASCII.GetBytes(plainPassword);
            return ByteArrayToHex(desencrypt.TransformFinalBlock(bytes, 0, bytes.Length)) + "00";
        }

        private static DES CreateDES()
        {
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            DES des = DES.Create();
            des.Key = key;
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
                hexDigits[i * 2] = (char)(b > 9 ? b + 0x37 : b + 0x30);
                b = ((byte)(bytes[i] & 0xF));
                hexDigits[i * 2 + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
            }
            return new string(hexDigits);
        }


        public static string DecryptPassword(string encryptedPassword)
        {
            ICryptoTransform desdecrypt = CreateDES().CreateDecryptor();

            byte[] dataByteArray = HexToByteArray(encryptedPassword.Substring(0, encryptedPassword.Length - 2));
            byte[] bti = desdecrypt.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
            return Encoding.ASCII.GetString(bti).TrimEnd('\0');
        }


        private static byte[] HexToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)(((hex[i << 1] - (hex[i << 1] < ':' ? 0x30 : 0x37)) << 4) + (hex[(i << 1) + 1] - (hex[(i << 1) + 1] < ':' ? 0x30 : 0x37)));
            }

            return arr;
        }
    }
}

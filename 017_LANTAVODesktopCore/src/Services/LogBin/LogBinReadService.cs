/*
 * Parses a binary key-length-value file into a LogBin object. The file is read whole and walked as
 * a sequence of records, each made of a one-byte key, a four-byte length and that many UTF-8
 * bytes, with the key choosing which LogBin field receives the text. A missing file is the only
 * case that returns false; any existing file, even an empty one, returns true with the fields it
 * contains filled in.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace LANTAVO.Desktop.Core.Services.LogBin
{
    public class LogBinReadService : ILogBinReadService
    {
        #region Implementation of ILogBinReadService
        /// <summary>
        /// 解析log.bin的输出
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="logBin"></param>
        public bool TryParseLogBin(string fileName, out LogBin logBin)
        {
            bool retValue = false;
            // logBin is null on the false path and a new, possibly partly filled object otherwise.
            logBin = null;
            if(!System.IO.File.Exists(fileName))
            {
                return retValue;
            }

            var decrypted = System.IO.File.ReadAllBytes(fileName);


            var decryptedByteLength = decrypted.Length;
            var byteIndex = 0;
            logBin = new LogBin();
            // Record layout at offset i: the key byte at i, the Int32 length at i+1 read by
            // BitConverter in the machine's byte order, and the value from i+5. Example: a record
            // at 0 with length 3 has its value in bytes 5 to 7, and the next key sits at 8.
            while(byteIndex < decryptedByteLength)
            {
                var keyByte = decrypted[byteIndex];
                byteIndex++;
                var vLength = BitConverter.ToInt32(decrypted, byteIndex);
                byteIndex += 4;
                // Each recognised key fills one field; a repeated key overwrites the earlier
                // value, and keys with no case are skipped by their length just like 0x0E.
                switch(keyByte)
                {
                    case 0x01:
                        logBin.Source = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x02:
                        logBin.ProductFolder = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x03:
                        logBin.ProductCategory = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x04:
                        logBin.ProductVersion = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x05:
                        var settedAutologin = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        // Only the exact text "1" turns auto-login on; "0", "true" or an empty
                        // value all give false.
                        logBin.IsAutologin = settedAutologin == "1";
                        break;
                    case 0x06:
                        logBin.User = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x07:
                        logBin.Name = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x08:
                        logBin.Telephone = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x09:
                        logBin.Email = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x0A:
                        logBin.AccountSet = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x0B:
                        logBin.LicenseKeySeed = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x0C:
                        logBin.LicenseCode = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x0D:
                        logBin.LicenseKey = Encoding.UTF8.GetString(decrypted, byteIndex, vLength);
                        break;
                    case 0x0E:
                        break;
                }
                // Advances past the value whether or not the key was used, which keeps the walk
                // aligned on the next record.
                byteIndex = byteIndex + vLength;
            }
            retValue = true;
            return retValue;
        }
        #endregion
    }
}

/*
 * Encrypts and decrypts strings with DES in the default mode and padding, returning or taking the
 * ciphertext as Base64. Both methods derive the same bytes from encryptKey and use them as key and
 * IV, so only text produced by Encrypt round-trips.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HelpTools
{
    public class EncryptTool
    {

        /// <summary>
        /// DES needs an 8-byte key and IV, so this string must encode to exactly 8 bytes in UTF-16.
        /// </summary>
        private static string encryptKey = "KEY0";
        public static string Encrypt(string str)
        {
            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            // ASCIIEncoding.Unicode is UTF-16, not ASCII, and Decrypt must use the same encoding.
            byte[] key = ASCIIEncoding.Unicode.GetBytes(encryptKey);
            byte[] data = ASCIIEncoding.Unicode.GetBytes(str);
            MemoryStream MStream = new MemoryStream();
            CryptoStream CStream = new CryptoStream(MStream, descsp.CreateEncryptor(key, key), CryptoStreamMode.Write);
            CStream.Write(data, 0, data.Length);
            // Padding always adds a block; an empty string gives 8 bytes, which is 12 Base64
            // characters.
            CStream.FlushFinalBlock();
            return Convert.ToBase64String(MStream.ToArray());
        }
        public static string Decrypt(string str)
        {
            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            byte[] key = ASCIIEncoding.Unicode.GetBytes(encryptKey);
            // Non-Base64 input throws a FormatException here.
            byte[] data = Convert.FromBase64String(str);
            MemoryStream MStream = new MemoryStream();
            CryptoStream CStream = new CryptoStream(MStream, descsp.CreateDecryptor(key, key), CryptoStreamMode.Write);
            CStream.Write(data, 0, data.Length);
            CStream.FlushFinalBlock();
            return ASCIIEncoding.Unicode.GetString(MStream.ToArray());
        }
    }
}

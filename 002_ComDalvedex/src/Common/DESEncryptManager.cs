/*
 * Encrypts a UTF-8 string to DES ciphertext bytes and decrypts such bytes back to a string, keyed
 * by a passphrase that falls back to the class constant when null or empty. Each call derives both
 * the 8-byte key and the IV from the uppercase hex MD5 that MD5EncryptManager produces for the
 * passphrase, taking its first 8 characters as ASCII bytes. Encrypt and Decrypt therefore only
 * round-trip when both are given the same passphrase, or both omit it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// Has only static members; the key constant is used whenever a caller passes a null or empty
    /// key.
    /// </summary>
    public sealed class DESEncryptManager
    {
        //密钥
        private const string sKey = "DES_KEY_PLACEHOLDER";

        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="key">加密密钥，为空时使用默认密钥</param>
        /// <param name="source">待加密的字符串</param>
        /// <returns>加密后的字节数组，源串为空时返回空数组</returns>
        public static byte[] Encrypt(string source, string key)
        {
            // Null or empty input yields a zero-length array without touching the cipher, and
            // Decrypt maps such an array back to an empty string.
            if (string.IsNullOrEmpty(source))
            {
                return new byte[0];
            }

            key = string.IsNullOrEmpty(key) ? sKey : key;

            byte[] inputByteArray = Encoding.UTF8.GetBytes(source);

            // Key and IV both take the first 8 hex characters of the MD5 digest as ASCII; for
            // example, a digest beginning 9F86D081 gives the eight bytes of the text "9F86D081".
            var des = new DESCryptoServiceProvider
            {
                Key = Encoding.ASCII.GetBytes(MD5EncryptManager.HashPasswordForStoringInConfigFile(key, "md5").Substring(0, 8)),
                IV = Encoding.ASCII.GetBytes(MD5EncryptManager.HashPasswordForStoringInConfigFile(key, "md5").Substring(0, 8))
            };
            var ms = new MemoryStream();             //使用内存流保存转换后的结果
            var cs = new CryptoStream(ms, des.CreateEncryptor(),
                CryptoStreamMode.Write);  //转换
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock pads and writes the last partial block; without it the tail of the
            // ciphertext would be missing from ms.
            cs.FlushFinalBlock();
            return ms.ToArray();
        }

        /// <summary>
        /// 解密一个字节数组
        /// </summary>
        /// <param name="key">密钥，为空时使用默认密钥</param>
        /// <param name="inputByteArray">待解密的字节数组</param>
        /// <returns>解密后的字符串，输入为空时返回空</returns>
        public static string Decrypt(byte[] inputByteArray, string key)
        {
            // Null or empty input returns an empty string, mirroring Encrypt's empty-array result.
            if (object.Equals(inputByteArray, null) || inputByteArray.Length == 0)
            {
                return string.Empty;
            }

            key = string.IsNullOrEmpty(key) ? sKey : key;

            var des = new DESCryptoServiceProvider
            {
                Key = Encoding.ASCII.GetBytes(MD5EncryptManager.HashPasswordForStoringInConfigFile(key, "md5").Substring(0, 8)),
                IV = Encoding.ASCII.GetBytes(MD5EncryptManager.HashPasswordForStoringInConfigFile(key, "md5").Substring(0, 8))
            };
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(),
                CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Here FlushFinalBlock removes the padding, and input whose length is not a whole
            // number of 8-byte blocks raises a CryptographicException.
            cs.FlushFinalBlock();
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }

}

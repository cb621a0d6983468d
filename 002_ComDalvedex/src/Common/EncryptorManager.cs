/*
 * Gathers hashing, RSA, DES and Base64 helpers behind one static class. The MD5, RSA and DES
 * methods forward directly to MD5EncryptManager, RSAEncryptManager and DESEncryptManager, so they
 * keep those classes' empty-input and error behaviour. Getmd5 and the Base64 pair do their own
 * work, using the framework's MD5 and the GB18030 code page.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// EncryptorManager
    /// </summary>
    public class EncryptorManager
    {
        /// <summary>
        /// MD5Encrypt
        /// </summary>
        /// <param name="source"></param>
        public static string MD5Encrypt(string source)
        {
            // Defaults to the full 32-character lowercase hex digest; a null or empty source comes
            // back unchanged.
            return (MD5EncryptManager.Encrypt(source, E_MD5_ENCRYPT_MODE.三十二位));
        }

        /// <summary>
        /// MD5Encrypt
        /// </summary>
        /// <param name="source"></param>
        /// <param name="mode"></param>
        public static string MD5Encrypt(string source, E_MD5_ENCRYPT_MODE mode)
        {
            return (MD5EncryptManager.Encrypt(source, mode));
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and returns lowercase hex. Unlike MD5Encrypt, an empty str is
        /// hashed rather than returned as is, and a null str throws from GetBytes.
        /// </summary>
        public static string Getmd5(string str, int code)
        {
            using MD5 md5 = MD5.Create();

            byte[] bufferbytes = Encoding.UTF8.GetBytes(str);
            byte[] md5Bytes = md5.ComputeHash(bufferbytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5Bytes.Length; i++)
            {
                sb.Append(md5Bytes[i].ToString("X2"));
            }
            string sRet = sb.ToString();
            sRet = sRet.ToLower();
            // Code 16 keeps characters 8 to 23 of the 32-character digest, dropping 8 at each end;
            // any other code returns all 32.
            sRet= (code == 16 ? sRet.Substring(8, 16) : sRet);
            return sRet;
        }

        /// <summary>
        /// RSADecrypt
        /// </summary>
        /// <param name="encryptString"></param>
        public static string RSADecrypt(string encryptString)
        {
            return RSAEncryptManager.DecryptString(encryptString);
        }

        /// <summary>
        /// RSAEncrypt
        /// </summary>
        /// <param name="source"></param>
        public static string RSAEncrypt(string source)
        {
            return RSAEncryptManager.EncryptString(source);
        }

        /// <summary>
        /// RSAEncryptUtf8
        /// </summary>
        /// <param name="source"></param>
        public static string RSAEncryptUtf8(string source)
        {
            return RSAEncryptManager.EncryptStringUtf8(source);
        }

        /// <summary>
        /// DESEncrypt
        /// </summary>
        /// <param name="source"></param>
        /// <param name="key"></param>
        public static byte[] DESEncrypt(string source, string key = "")
        {
            // The empty default key makes DESEncryptManager use its built-in key, so data
            // encrypted without a key must be decrypted without one.
            return DESEncryptManager.Encrypt(source, key);
        }

        /// <summary>
        /// DESDecrypt
        /// </summary>
        /// <param name="inputByteArray"></param>
        /// <param name="key"></param>
        public static string DESDecrypt(byte[] inputByteArray, string key = "")
        {
            // Needs the same key, or the same omission, that DESEncrypt used.
            return DESEncryptManager.Decrypt(inputByteArray, key);
        }

        /// <summary>  
        /// 编码  
        /// </summary>  
        /// <param name="code">待编码的字符串</param>  
        /// <returns></returns>  
        public static string EncodeBase64(string code)
        {
            string encode = "";
            // Both directions use GB18030, so text encoded here must be decoded by DecodeBase64 or
            // with the same code page. GetEncoding and GetBytes run outside the try block, so an
            // unavailable encoding or a null code throws to the caller. On .NET Core and later,
            // this encoding name needs the code-pages provider to be registered.
            byte[] bytes = System.Text.Encoding.GetEncoding("gb18030").GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// <summary>  
        /// 解码  
        /// </summary>  
        /// <param name="code">编码</param>  
        /// <returns></returns>  
        public static string DecodeBase64(string code)
        {
            string text = "";
            // Null or empty input returns an empty string without parsing.
            if (string.IsNullOrEmpty(code)) { return text; }
            try
            {
                byte[] bytes = Convert.FromBase64String(code);
                text = System.Text.Encoding.GetEncoding("gb18030").GetString(bytes);
            }
            catch
            {
                // Input that is not valid Base64 comes back unchanged, so the result alone does
                // not show whether decoding happened.
                text = code;
            }
            return text;
        }
    }
}

/*
 * Hashes strings with MD5 or SHA-1 and formats digests as hex. HashPasswordForStoringInConfigFile
 * picks the algorithm by name and passes the digest to ByteArrayToHexString, which writes
 * uppercase hex through a lookup table built lazily into a static field. Encrypt lowercases that
 * text and can cut it to a 16-character middle section. DESEncryptManager relies on the uppercase
 * form of this output to derive its DES keys.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// MD5EncryptManager
    /// </summary>
    public sealed class MD5EncryptManager
    {
        #region Attribute

        /// <summary>
        /// s_acharval
        /// </summary>
        static char[] s_acharval = null;

        #endregion

        #region Static Method

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="source">源串</param>
        /// <param name="mode">模式</param>
        /// <returns>加密串</returns>
        public static string Encrypt(string source, E_MD5_ENCRYPT_MODE mode)
        {
            // Null or empty input is returned as is, so null in gives null out.
            if (string.IsNullOrEmpty(source)) return source;

            string str = HashPasswordForStoringInConfigFile(source, "MD5").ToLower();
            // Any mode other than 三十二位 yields characters 8 to 23 of the 32-character hex, which is
            // 16 characters.
            return (mode == E_MD5_ENCRYPT_MODE.三十二位) ? str : str.Substring(8, 16);
        }

        /// <summary>
        /// 以指定的格式加密一个字符串
        /// </summary>
        /// <param name="password">source</param>
        /// <param name="passwordFormat">加密格式</param>
        /// <returns>加密后的字符串</returns>
        public static string HashPasswordForStoringInConfigFile(string password, string passwordFormat)
        {
            // Both arguments must be non-null; an unrecognised format name returns an empty string
            // rather than throwing.
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }
            if (passwordFormat == null)
            {
                throw new ArgumentNullException("passwordFormat");
            }
            HashAlgorithm hashAlgorithm = null;
            // Names match ignoring case under the current culture, so "MD5", "md5" and "Md5" all
            // select MD5.
            if (string.Equals(passwordFormat, "sha1", StringComparison.CurrentCultureIgnoreCase))
            {
                hashAlgorithm = SHA1.Create();
            }
            else if (string.Equals(passwordFormat, "md5", StringComparison.CurrentCultureIgnoreCase))
            {
                hashAlgorithm = MD5.Create();
            }
            else
            {
                return string.Empty;
            }
            // Length 0 means the whole digest: SHA-1's 20 bytes give 40 hex characters, and MD5's
            // 16 bytes give 32.
            return ByteArrayToHexString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(password)), 0);
        }

        /// <summary>
        /// Converts a byte array to a Hex-encoded string using a modified version of Converter.ToString()
        /// </summary>
        /// <param name="buf">The byte array to convert</param>
        /// <param name="iLen">The length of the byte array to convert.</param>
        /// <returns></returns>
        internal unsafe static string ByteArrayToHexString(byte[] buf, int iLen)
        {
            // Fills the 16-entry table '0' to '9', then 'A' to 'F', on first use; two threads
            // racing here would each build identical contents.
            if (s_acharval == null)
            {
                char[] c = new char[16];
                int i = c.Length;
                while (--i >= 0)
                {
                    if (i < 10)
                        c[i] = unchecked((char)('0' + i));
                    else
                        c[i] = unchecked((char)('A' + (i - 10)));
                }
                s_acharval = c;
            }

            // A null buffer returns null, and an iLen of 0 means the whole buffer; a nonzero iLen
            // must not exceed buf.Length, because the pointer loop does no bounds check.
            if (buf == null)
                return null;
            if (iLen == 0)
                iLen = buf.Length;
            char[] chars = new char[iLen * 2];
            fixed (char* ach = chars)
            {
                fixed (char* pch = s_acharval)
                {
                    fixed (byte* pb = buf)
                    {
                        char* pc = ach;
                        byte* pb2 = pb;
                        // Each byte gives two characters, high nibble first; for example, 0x3C
                        // gives '3' ((0x3C & 0xF0) >> 4 = 3) and then 'C' (0x3C & 0x0F = 12).
                        while (--iLen >= 0)
                        {
                            *pc = pch[(*pb2 & 0xF0) >> 4];
                            pc++;
                            *pc = pch[*pb2 & 0x0F];
                            pc++;
                            pb2++;
                        }
                    }
                }
            }
            return new string(chars);
        }

        #endregion
    }
}

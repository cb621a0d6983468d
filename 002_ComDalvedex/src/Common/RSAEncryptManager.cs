/*
 * Provides two RSA schemes. The BouncyCastle-based methods read PEM keys and run standard PKCS#1
 * v1.5 encryption with Base64 text. The EncryptString and DecryptString overloads instead do
 * modular exponentiation on BigInteger: the text is cut into 64-character chunks, each chunk's
 * bytes are read as a big-endian number and raised to an exponent modulo a fixed modulus, and the
 * results are written as hex joined by '@'. GetRASKey makes a fresh 1024-bit pair, packed by
 * ComponentKey into the Base64 layout that ResolveKey unpacks. The keyed string overloads return
 * their input unchanged when anything inside them throws.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// RSA 秘钥对
    /// </summary>
    public struct RSAKey
    {
        /// <summary>
        /// 公钥
        /// </summary>
        public string PublicKey { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        public string PrivateKey { get; set; }
    }

    /// <summary>
    /// RSAEncryptManager
    /// </summary>
    public sealed class RSAEncryptManager
    {
        #region Static Varible

        /// <summary>
        /// This Base64 string is the key the one-argument EncryptString overloads pass to
        /// ResolveKey, not to the PEM-based methods.
        /// </summary>
        public static readonly string PublicKey= "gAVNEOQOjqxzu5Zxf/FMQ5LN3dy/ZLHnKW/ZqdMfTxHBvrIDrighO1pZHCR46MuWWXF7o4hUN1OjD65fvWJDtQ2MgV6tFKx3+Okx8rj/vxi/TOou995XSZOwAumdBLODLfqF2RepkK0d+qF+LnVsvlvmW+pve2HN9XX1gACV31mlvpBnUhSsoEcnBtuaZmttgNEKaz9nZ0uDNr5LrjMp6c+MQkjtGS2lcHvrrIDZ0QyhahCYZkj+hELioZEyZnNCqTcXYORLIdv6p2Zc1vCYTQI1ZujmgQ74+tbgR66ZkuX/Wcep9MZCsbS2dwJmatgTLXPGlNhYvYACUUhFBUyiIDE=";
        /// <summary>
        /// PrivateKey
        /// </summary>
        public static readonly string PrivateKey="";
        #endregion

        #region BounceCastle Method

        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="plainText">明码</param>
        /// <param name="publicKey">公钥</param>
        /// <param name="encoding">编码</param>
        public static string RsaEncrypt(string plainText, string publicKey, Encoding encoding)
        {
            // publicKey must be PEM text holding an RSA public key; any other content fails here,
            // before encryption.
            var rsaParams = DotNetUtilities.ToRSAParameters((RsaKeyParameters)new PemReader(new System.IO.StringReader(publicKey)).ReadObject());
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(rsaParams);
                var cipherbytes = encoding.GetBytes(plainText);
                // false selects PKCS#1 v1.5 padding, which RsaDecrypt matches with
                // RSAEncryptionPadding.Pkcs1; with a 1024-bit key, the encoded plaintext can be at
                // most 117 bytes (128 minus 11).
                return Convert.ToBase64String(rsa.Encrypt(cipherbytes, false));
            }
        }
        /// <summary>
        /// The cast accepts only PEM content that BouncyCastle returns as a single key parameter
        /// object; anything else throws InvalidCastException.
        /// </summary>
        private static Org.BouncyCastle.Crypto.AsymmetricKeyParameter GetPrivateKeyFromPem(string privateKeyString)
        {
            PemReader pr = new PemReader(new System.IO.StringReader(privateKeyString));
            return (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)pr.ReadObject();
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="encryptString">cipherText</param>
        /// <param name="privateKey">pemPrivateKey</param>
        /// <param name="encoding">编码</param>
        public static string RsaDecrypt(string encryptString, string privateKey, Encoding encoding)
        {
            // The PEM must hold an RSA private key with CRT parameters; the framework RSA object
            // that ToRSA builds is disposed by the using block.
            using (var rsa = DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)GetPrivateKeyFromPem(privateKey)))
            {
                var cipherbytes = Convert.FromBase64String(encryptString);
                var result = rsa.Decrypt(cipherbytes, RSAEncryptionPadding.Pkcs1);
                return encoding.GetString(result);
            }
        }

        /// <summary>
        /// 获取Key
        /// </summary>
        /// <returns></returns>
        public static RSAKey GetRASKey()
        {
            // Sets a process-wide static flag, so this and every later RSACryptoServiceProvider in
            // the process uses the machine key store.
            RSACryptoServiceProvider.UseMachineKeyStore = true;
            var provider = new RSACryptoServiceProvider(1024);
            // true includes the private exponent D along with Exponent and Modulus.
            var p = provider.ExportParameters(true);
            // Both halves share the modulus: PublicKey packs Exponent with Modulus, and PrivateKey
            // packs D with Modulus.
            return new RSAKey
            {
                PublicKey = ComponentKey(p.Exponent, p.Modulus),
                PrivateKey = ComponentKey(p.D, p.Modulus)
            };
        }

        /// <summary>
        /// Layout is one length byte, then b1, then b2, all Base64-encoded; for example, exponent
        /// 01 00 01 with a 128-byte modulus gives 1 + 3 + 128 = 132 bytes. b1 must be at most 255
        /// bytes, because its length is stored in one byte.
        /// </summary>
        private static string ComponentKey(byte[] b1, byte[] b2)
        {
            var elements = new List<byte> { (byte)b1.Length };
            elements.AddRange(b1);
            elements.AddRange(b2);
            return Convert.ToBase64String(elements.ToArray());
        }

        /// <summary>
        /// Reverses ComponentKey: byte 0 gives b1's length, bytes 1 through that length fill b1,
        /// and the rest fill b2. For example, a lead byte of 3 in a 132-byte buffer gives a 3-byte
        /// b1 and a 128-byte b2. Invalid Base64, an empty buffer, or a lead byte larger than the
        /// remaining length throws.
        /// </summary>
        private static void ResolveKey(string key, out byte[] b1, out byte[] b2)
        {
            byte[] bytes = Convert.FromBase64String(key);
            b1 = new byte[bytes[0]];
            b2 = new byte[bytes.Length - bytes[0] - 1];
            for (int i = 1, j = 0, h = 0; i < bytes.Length; i++)
            {
                if (i <= bytes[0]) b1[j++] = bytes[i];
                else b2[h++] = bytes[i];
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="source">源字符串</param>
        public static string EncryptString(string source)
        {
            // Null or empty input is returned before any key work.
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }
            return EncryptString(source, PublicKey);
        }

        /// <summary>
        /// 加密字符串, 使用Utf8编码
        /// </summary>
        /// <param name="source">源字符串</param>
        public static string EncryptStringUtf8(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            return EncryptString(source, PublicKey, true);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="source">源字符串</param>
        /// <param name="isUtf8">是否使用UTF-8编码</param>
        /// <param name="key"></param>
        public static string EncryptString(string source, string key, bool isUtf8 = false)
        {
            // Any exception from key parsing, the number literals or the chunk arithmetic is
            // swallowed, and the source comes back unchanged, so a result equal to the input can
            // mean failure.
            string result = string.Empty;
            try
            {
                ResolveKey(key, out byte[] b1, out byte[] b2);

                // n is the modulus for both directions; DecryptString parses the same literal, so
                // the two must stay identical.
                BigInteger n = BigInteger.Parse("133818645375437299286075221452450425273517401817552734215288619937460495649028272308821215125689319590331018589560113037610239695330282385930072102449784439866541299721752462218175918789791048684250064864992618966026261396085687889489716551831884147135274910125927941980710139010733940161948469585372233474097");
                BigInteger d = BigInteger.Parse("RSA_EXPONENT_PLACEHOLDER");
                result = EncryptString(source, d, n, isUtf8);
            }
            catch (Exception)
            {
                result = source;
            }
            return result;
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="encryptString">加密字符串</param>
        public static string DecryptString(string encryptString)
        {
            return DecryptString(encryptString, PrivateKey);
        }

        /// <summary>
        /// 解密字符串, 使用Utf8编码
        /// </summary>
        /// <param name="encryptString">加密字符串</param>
        public static string DecryptStringUtf8(string encryptString)
        {
            return DecryptString(encryptString, PrivateKey, true);
        }

        /// <summary>
        /// 解密字符串, 使用Utf8编码
        /// </summary>
        /// <param name="encryptString">加密字符串</param>
        /// <param name="key">密钥</param>
        public static string DecryptStringUtf8(string encryptString, string key)
        {
            return DecryptString(encryptString, key, true);
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="encryptString">加密字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="isUtf8">是否使用UTF-8编码</param>
        public static string DecryptString(string encryptString, string key, bool isUtf8 = false)
        {
            // Mirrors the keyed EncryptString: any failure returns encryptString as given.
            string result = string.Empty;
            try
            {
                ResolveKey(key, out byte[] b1, out byte[] b2);

                BigInteger n = BigInteger.Parse("133818645375437299286075221452450425273517401817552734215288619937460495649028272308821215125689319590331018589560113037610239695330282385930072102449784439866541299721752462218175918789791048684250064864992618966026261396085687889489716551831884147135274910125927941980710139010733940161948469585372233474097");
                BigInteger d = BigInteger.Parse("RSA_EXPONENT_PLACEHOLDER");
                result = DecryptString(encryptString, d, n, isUtf8);
            }
            catch
            {
                result = encryptString;
            }
            return result;
        }
        #endregion

        #region Private Method

        private static string EncryptString(string source, BigInteger d, BigInteger n, bool isUtf8 = false)
        {
            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so decryption must use the same isUtf8 value on the same kind of runtime.
            Encoding encoding = Encoding.Default;
            if (isUtf8) encoding = Encoding.UTF8;

            // Chunks are counted in characters, not bytes; for example, 150 characters give count
            // 3, with chunk lengths 64, 64 and 22.
            int len = source.Length;
            int count = 0;
            int realLength = 0;
            if (len % 64 == 0)
            {
                count = len / 64;
            }
            else
            {
                count = len / 64 + 1;
            }
            string str = "";
            StringBuilder resultStr = new StringBuilder();
            Log.WriteLog("EncryptString Begin==:" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss:fff"));
            for (int i = 0; i < count; i++)
            {
                if (len >= 64)
                {
                    realLength = 64;
                }
                else
                {
                    realLength = len;
                }
                str = source.Substring(i * 64, realLength);

                // Multi-byte characters can make a chunk longer than 64 bytes, and each chunk's
                // number must stay below n for the round trip to recover it.
                byte[] tempDate = encoding.GetBytes(str);

                // BigInteger reads bytes little-endian, so the reverse makes the first encoded
                // byte the most significant. That byte's top bit becomes the sign, so a chunk
                // starting with a byte of 0x80 or more is read as negative.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tempDate);
                }

                BigInteger biText = new BigInteger(tempDate);

                // Each chunk value c becomes c raised to d, modulo n.
                BigInteger biEnText = BigInteger.ModPow(biText, d, n);

                // ToString("X") may add a leading 0 to keep the sign bit clear, so zeros are
                // trimmed. A zero value is then written as "0", so every chunk keeps a non-empty
                // slot between separators.
                string strTemp = biEnText.ToString("X").TrimStart('0');

                if (string.IsNullOrEmpty(strTemp))
                {
                    strTemp = "0";
                }
                resultStr.Append(strTemp).Append("@");
                len = len - realLength;
            }
            Log.WriteLog("EncryptString End==:" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss:fff"));
            // Chunks are joined as hex values with '@' between them, for example "1A2B@3C4D", and
            // the trailing separator is removed.
            return resultStr.ToString().TrimEnd('@');
        }

        private static string DecryptString(string encryptString, BigInteger e, BigInteger n, bool isUtf8 = false)
        {
            Encoding encoding = Encoding.Default;
            if (isUtf8) encoding = Encoding.UTF8;

            StringBuilder resultStr = new StringBuilder();
            // Empty segments are dropped, so leading, trailing or doubled '@' produce no extra
            // chunks.
            string[] enTextArray = encryptString.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < enTextArray.Length; i++)
            {
                BigInteger biEnText = BigInteger.ModPow(HexToBigInteger(enTextArray[i]), e, n);
                // ToByteArray is little-endian, so the reverse restores big-endian order. A
                // positive value whose top byte is 0x80 or more gains a 0x00 sign byte, which ends
                // up at the front after the reverse.
                byte[] tempBytes = biEnText.ToByteArray();
                if (BitConverter.IsLittleEndian) Array.Reverse(tempBytes);
                // Chunk texts are appended with no separator, matching how EncryptString split the
                // source.
                string enText = encoding.GetString(tempBytes);
                resultStr.Append(enText);
            }
            return resultStr.ToString();
        }

        /// <summary>
        /// Converts Hex String to BigInteger Object
        /// </summary>
        /// <param name="hex">Hex String</param>
        /// <returns></returns>
        public static BigInteger HexToBigInteger(string hex)
        {
            // The "0" prefix makes HexNumber parsing treat the value as positive; for example,
            // "F3" alone parses as -13, but "0F3" parses as 243.
            string paddedHex = PadHexForBigInteger(hex);
            return BigInteger.Parse("0" + paddedHex, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Pads Hex value so that it is suitable for BigInteger usage
        /// </summary>
        /// <param name="hex"></param>
        /// <param name="targetLength"></param>
        /// <returns></returns>
        public static string PadHexForBigInteger(string hex, int? targetLength = null)
        {
            // Non-hex characters in the first two positions make Convert.ToByte below throw a
            // FormatException.
            if (string.IsNullOrEmpty(hex))
            {
                throw new ArgumentException("Hex string cannot be null or empty");
            }

            // BigInteger.Parse expects hex strings to be aligned to bytes (2 characters per byte).
            // If the hex value has an odd number of characters we need to pad it
            bool isOdd = (hex.Length % 2) != 0;

            // BigInteger interprets the first bit of a signed value as the sign indicator.
            bool isPositive = hex.Length < 2 || (Convert.ToByte(hex.Substring(0, 2), 16) < 128);

            // The width is targetLength when given, otherwise the length rounded up to even. For
            // example, "ABC" becomes "0ABC", while an even-length "F3" keeps its width and comes
            // back unchanged, leaving the sign to the "0" prefix in HexToBigInteger.
            if (isOdd || !isPositive || targetLength != null)
            {
                // Pad the left to the target length, or to a whole number of bytes.
                return hex.PadLeft(targetLength ?? hex.Length + (isOdd ? 1 : 0), '0');
            }

            return hex;
        }

        #endregion
    }
}

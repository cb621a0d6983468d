/*
 * Compresses and decompresses whole byte arrays in gzip format through in-memory streams.
 */
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace Com.Dalvedex.Common
{
    public class GZipHelper
    {
        /// <summary> 
        /// 压缩 
        /// </summary> 
        /// <param name="data">原始字节数组</param> 
        /// <returns>压缩后的字节数组</returns> 
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            GZipStream gzip = new GZipStream(output, CompressionMode.Compress);
            gzip.Write(data, 0, data.Length);
            // Closing the gzip stream flushes the final compressed block and footer into output;
            // ToArray still works on the closed MemoryStream.
            gzip.Close();
            return output.ToArray();
        }

        /// <summary> 
        /// 解压缩 
        /// </summary> 
        /// <param name="data">待解压缩的字节数组</param> 
        /// <returns>原始字节数组</returns> 
        public static byte[] Decompress(byte[] data)
        {
            GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            MemoryStream result = new MemoryStream();
            // Decompressed data is copied in 40 KB chunks, so the output size need not be known in
            // advance.
            byte[] buffer = new byte[1024 * 40];
            int offset;
            // Read returns 0 only at the end of the compressed stream, which ends the loop.
            while ((offset = gzip.Read(buffer, 0, buffer.Length)) > 0)
            {
                result.Write(buffer, 0, offset);
            }
            gzip.Close();
            return result.ToArray();
        }
    }
}

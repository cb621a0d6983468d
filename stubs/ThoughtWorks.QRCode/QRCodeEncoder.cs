// Stands in for ThoughtWorks.QRCode's QRCodeEncoder (not served by any registry); the encoding is done by QRCoder.
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    /// <summary>
    /// 二维码编码器：按模块大小和版本把文本画成黑白位图，纠错级别为 M。
    /// </summary>
    public class QRCodeEncoder
    {
        /// <summary>
        /// 每个模块的像素数
        /// </summary>
        public int QRCodeScale { get; set; } = 4;

        /// <summary>
        /// 二维码版本（1-40）；0 表示按内容长度自动选择
        /// </summary>
        public int QRCodeVersion { get; set; } = 7;

        /// <summary>
        /// 把文本按给定编码的字节画成二维码；内容超出所设版本的容量时抛出异常。
        /// </summary>
        public Bitmap Encode(string content, Encoding encoding)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            {
                QRCodeData data;
                if (encoding.CodePage == Encoding.UTF8.CodePage)
                {
                    data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M, true, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1);
                }
                else
                {
                    // 其它编码：按该编码的字节写入（字节模式），版本自动选择
                    data = generator.CreateQrCode(encoding.GetBytes(content), QRCodeGenerator.ECCLevel.M);
                }
                using (data)
                using (QRCoder.QRCode code = new QRCoder.QRCode(data))
                {
                    return code.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
                }
            }
        }
    }
}

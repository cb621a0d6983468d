// Stands in for BarcodeLib (not served by any registry); the encoding is done by ZXing.Net's BarcodeWriter.
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace BarcodeLib
{
    /// <summary>
    /// 条码类型
    /// </summary>
    public enum TYPE
    {
        CODE128
    }

    /// <summary>
    /// 条码在图片中的水平位置
    /// </summary>
    public enum AlignmentPositions
    {
        CENTER
    }

    /// <summary>
    /// 条码生成器：按设置的宽高、颜色、旋转和是否带文字画出条码图片。
    /// </summary>
    public class Barcode
    {
        public bool IncludeLabel { get; set; }
        /// <summary>
        /// ZXing 总是把条码居中画在图片里
        /// </summary>
        public AlignmentPositions Alignment { get; set; } = AlignmentPositions.CENTER;
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 150;
        public RotateFlipType RotateFlipType { get; set; } = RotateFlipType.RotateNoneFlipNone;
        public Color BackColor { get; set; } = Color.White;
        public Color ForeColor { get; set; } = Color.Black;

        /// <summary>
        /// 编码并返回条码图片；内容不能按该类型编码时抛出异常。
        /// </summary>
        public Image Encode(TYPE type, string data)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = Width, Height = Height, PureBarcode = !IncludeLabel },
                Renderer = new BitmapRenderer { Foreground = ForeColor, Background = BackColor }
            };
            Bitmap image = writer.Write(data);
            image.RotateFlip(RotateFlipType);
            return image;
        }
    }
}

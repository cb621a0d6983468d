using System;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 单据文本对齐方式（同 E_DANJU_ALIGN 的取值）
    /// </summary>
    public static class Align
    {
        public const int Left = 0;
        public const int Middle = 1;
        public const int Right = 2;
    }

    /// <summary>
    /// 单据字号（同 E_DANJU_FONT_SIZE 的取值）
    /// </summary>
    public static class Size
    {
        public const int Normal = 0;
    }

    /// <summary>
    /// 对齐方式定义
    /// </summary>
    public static class TypeAlignDef
    {
        public const int Align_Left = 0;
    }

    /// <summary>
    /// 打印位图的一个像素
    /// </summary>
    [Serializable]
    public struct PrintBitmapPixel
    {
    }

    /// <summary>
    /// 打印机与打印内容（报表生成结果）
    /// </summary>
    public class k<T1, T2>
    {
        public T1 printer { get; set; }
        public T2 groupData { get; set; }

        public k(T1 printer, T2 groupData)
        {
            this.printer = printer;
            this.groupData = groupData;
        }
    }
}

using System;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印位图
    /// </summary>
    [Serializable]
    public struct PrintBitmap
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public PrintBitmapPixel[][] Pixels { get; set; }
    }


    /// <summary>
    /// 打印数据结构
    /// </summary>
    public class PrintDataStruct
    {
        /// <summary>
        /// 数据唯一性ID
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// These three properties are set only as Build and the callers shown leave them.
        /// </summary>
        public int DataNum { get; set; }

        public bool IsQianXiang { get; set; }

        public bool IsBuDa { get; set; }



        /// <summary>
        /// 打印机ID
        /// </summary>
        public string PrinterID { get; set; }
        /// <summary>
        /// 转移时的打印机ID
        /// </summary>
        public string OldPrinterID { get; set; }
        /// <summary>
        /// 打印内容
        /// </summary>
        public string PrintContent { get; set; }
        /// <summary>
        /// 是否出错
        /// </summary>
        private bool isPrinterError;
        /// <summary>
        /// 是否出错
        /// </summary>
        public bool IsPrintError
        {
            get
            {
                return isPrinterError;
            }
            set
            {
                isPrinterError = value;
                // Setting true always counts as another error, even if the flag was already true.
                // Setting false leaves ErrorCount as it is.
                if (isPrinterError)
                {
                    this.ErrorCount++;
                }
            }
        }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 最后一次打印时间
        /// </summary>
        public DateTime LatestPrintTime { get; set; }
        /// <summary>
        /// 出错次数
        /// </summary>
        public int ErrorCount { get; set; }
        /// <summary>
        /// 打印次数
        /// </summary>
        public int PrintCount { get; set; }
        /// <summary>
        /// 打印状态
        /// </summary>
        public E_PRINT_STATE PrinterState { get; set; }

        /// <summary>
        /// 打印数据结构
        /// </summary>
        /// <param name="printerID">打印机ID</param>
        /// <param name="content">打印内容</param>
        /// <param name="state">打印内容状态</param>
        public PrintDataStruct(string printerID, string content, E_PRINT_STATE state)
        {
            // A fresh GUID in "N" format (32 hex digits, no dashes) gives each job its own UID.
            Build(System.Guid.NewGuid().ToString("N"), printerID, content, state);
        }

        /// <summary>
        ///  打印数据结构
        /// </summary>
        /// <param name="UID">唯一标志</param>
        /// <param name="printerID">打印机ID</param>
        /// <param name="content">打印内容</param>
        /// <param name="state">打印内容状态</param>
        public PrintDataStruct(string UID, string printerID, string content, E_PRINT_STATE state)
        {
            Build(UID, printerID, content, state);
        }

        /// <summary>
        /// 打印数据结构
        /// </summary>
        /// <param name="UID">唯一标志</param>
        /// <param name="printerID">打印机ID</param>
        /// <param name="content">打印内容</param>
        /// <param name="state">打印内容状态</param>
        protected void Build(string UID, string printerID, string content, E_PRINT_STATE state)
        {
            this.UID = UID;
            this.PrinterID = printerID;
            // OldPrinterID starts equal to PrinterID, so any difference between them means the job
            // has been moved.
            this.OldPrinterID = printerID;
            this.PrintContent = content;
            this.AddTime = System.DateTime.Now;
            this.PrinterState = state;
            // A job whose whole content is "[openqianxiang]" is flagged, but only after trimming,
            // and the match is case-sensitive. A null content throws here.
            this.IsQianXiang = content.Trim().Equals("[openqianxiang]");
        }

        public override bool Equals(object obj)
        {
            // This casts without a type check, so comparing with a non-PrintDataStruct throws.
            // GetHashCode is not overridden to match.
            return this.UID.Equals(((PrintDataStruct)obj).UID);
        }
    }
}

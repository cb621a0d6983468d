using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 打印历史表
    /// </summary>
    public class PrintHistory : Entity
    {
        public string UID { get; set; }
        public string PrinterID { get; set; }
        public string PrinterName { get; set; }
        public string PrintContent { get; set; }
        public string LastPrinter { get; set; }
        public string LastPrinterName { get; set; }
        public int PrintStatus { get; set; }
        public string Client { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}

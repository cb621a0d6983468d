/*
 * A plain data holder that pairs a printer ID with a normal flag and a state string.
 */
using Com.Dalvedex.Common;


namespace Com.Dalvedex.Print {
    /// <summary>
    /// 打印机状态实体
    /// </summary>
    public class PrinterStatus {
        public string PrinterID { get; set; }
        public bool IsNormal { get; set; }

        public string State { get; set; }
    }
}

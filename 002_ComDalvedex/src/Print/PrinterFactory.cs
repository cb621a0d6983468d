using Com.Dalvedex.Common;
using Com.Dalvedex.Print.Printers;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 按打印机类型创建打印机对象
    /// </summary>
    public static class PrinterFactory
    {
        /// <summary>
        /// 取得打印机对象；没有对应实现的类型（如云打印机）返回 null
        /// </summary>
        public static IPrinter GetPrinter(E_PRINTER_TYPE printerType)
        {
            switch (printerType)
            {
                case E_PRINTER_TYPE.网络打印机:
                    return new NetPrinter();
                case E_PRINTER_TYPE.串口打印机:
                    return new SerialPrinter();
                case E_PRINTER_TYPE.系统打印机:
                    return new SystemPrinter();
                case E_PRINTER_TYPE.标签打印机:
                    return new LabelPrinter();
                case E_PRINTER_TYPE.网络标签打印机:
                    return new NetLabelPrinter();
                default:
                    return null;
            }
        }
    }
}

using System;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 提供打印机事件数据
    /// </summary>
    public class PrintEventArgs : EventArgs
    {
        /// <summary>
        /// 提供打印机事件数据
        /// </summary>
        /// <param name="message">PrinterEvent 的消息</param>
        public PrintEventArgs(string message) { this.Message = message; }
        /// <summary>
        /// 事件的消息
        /// </summary>
        public string Message { get; }
    }
}

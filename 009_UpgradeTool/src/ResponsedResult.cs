namespace UpgradeTool
{
    /// <summary>
    /// 封装监控点正在请求返回的结果
    /// </summary>
    public class ResponsedResult
    {
        /// <summary>
        /// 默认构造
        /// </summary>
        public ResponsedResult()
        {
            // Every field starts in a failed, empty state, so a result that is never filled reads
            // as a failure with no error text.
            result = false;
            errorInfo = "";
            value = string.Empty;
            childCallback = "";
        }

        /// <summary>
        /// 本次请求是否成功
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 本次请求的错误信息
        /// </summary>
        public string errorInfo { get; set; }

        /// <summary>
        /// 本次请求的返回值
        /// </summary>
        public dynamic value { get; set; }

        /// <summary>
        /// 指定返回结果的子回调方法标识名
        /// </summary>
        public string childCallback { get; set; }
    }
}

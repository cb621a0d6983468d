/*
 * Carries an operation outcome as ResultCode 0 for success and 1 for failure, with a Message and a
 * Data payload. CompleteSuccess reads and writes that code as a bool, and SetFail sets it to 1
 * with a reason. The generic form types the payload and adds a ContinueRequest flag.
 * ToHandleResult copies the code, message and data into the non-generic form and drops
 * ContinueRequest.
 */
namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 逻辑处理完返回的结果
    /// </summary>
    public class HandleResult
    {
        /// <summary>
        /// 逻辑处理的结果，0成功，1失败
        /// </summary>
        public int ResultCode { get; set; }
        /// <summary>
        /// 处理完后返回的信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 处理完后附加的信息
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 创建默认的对象
        /// </summary>
        public HandleResult()
        {
            // A default instance is a failure with an empty Message and an empty-string Data, not
            // null.
            this.ResultCode = 1;
            this.Message = "";
            this.Data = "";
        }

        /// <summary>
        /// 创建指定值的对象
        /// </summary>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public HandleResult(bool result, string message, object data = null)
        {
            // true maps to 0 and false to 1; Data defaults to null here, unlike the parameterless
            // constructor.
            this.ResultCode = result ? 0 : 1;
            this.Message = message;
            this.Data = data;
        }

        /// <summary>
        /// 设置成操作成功的状态值
        /// </summary>
        public bool CompleteSuccess
        {
            // Any code other than 0 reads as false.
            get { return this.ResultCode == 0; }
            set
            {
                if (value)
                {
                    this.ResultCode = 0;
                }
                else
                {
                    this.ResultCode = 1;
                }
            }
        }

        /// <summary>
        /// 设置结果是失败，并且指定失败原因
        /// </summary>
        /// <param name="reason"></param>
        public void SetFail(string reason)
        {
            // Data is left as it was; only the code and message change.
            this.ResultCode = 1;
            this.Message = reason;
        }
    }
    /// <summary>
    /// 逻辑处理完返回的结果
    /// </summary>
    public class HandleResult<T>
    {
        /// <summary>
        /// 逻辑处理的结果，0成功，1失败
        /// </summary>
        public int ResultCode { get; set; }
        /// <summary>
        /// 处理完后返回的信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 处理完后附加的信息
        /// </summary>
        public T Data { get; set; }
        /// <summary>
        /// 是否需要继续请求（HTTP）
        /// </summary>
        public bool ContinueRequest { get; set; }

        /// <summary>
        /// 创建默认的对象
        /// </summary>
        public HandleResult()
        {
            // A default instance is a failure with ContinueRequest true.
            this.ResultCode = 1;
            this.Message = "";
            this.Data = default(T);
            this.ContinueRequest = true;
        }

        /// <summary>
        /// 创建指定值的对象
        /// </summary>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public HandleResult(bool result, string message, T data)
        {
            this.ResultCode = result ? 0 : 1;
            this.Message = message;
            this.Data = data;
            // Explicit construction sets ContinueRequest to false on success and true on failure.
            this.ContinueRequest = this.CompleteSuccess ? false : true;
        }

        /// <summary>
        /// 设置成操作成功的状态值
        /// </summary>
        public bool CompleteSuccess
        {
            get { return this.ResultCode == 0; }
            set
            {
                if (value)
                {
                    this.ResultCode = 0;
                }
                else
                {
                    this.ResultCode = 1;
                    // Setting false also clears ContinueRequest, while setting true leaves it
                    // unchanged.
                    this.ContinueRequest = false;
                }
            }
        }

        /// <summary>
        /// 设置结果是失败，并且指定失败原因
        /// </summary>
        /// <param name="reason"></param>
        public void SetFail(string reason)
        {
            // Unlike setting CompleteSuccess to false, this keeps ContinueRequest as it was.
            this.ResultCode = 1;
            this.Message = reason;
        }

        /// <summary>
        /// 转换成普通HandleResult
        /// </summary>
        /// <returns></returns>
        public HandleResult ToHandleResult()
        {
            // Data is copied into an object property, so value types are boxed.
            return new HandleResult() { ResultCode = this.ResultCode, Message = this.Message, Data = this.Data };
        }
    }
}

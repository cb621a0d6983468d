using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service.NamePipe
{
    /// <summary>
    /// 命名管道客户端接口
    /// </summary>
    public interface INamePipeClient
    {
        /// <summary>
        /// 启动对应的外部程序
        /// </summary>
        bool Start(string arguments = "");

        /// <summary>
        /// 通知外部程序退出
        /// </summary>
        void Exit();
    }

    /// <summary>
    /// 计时费状态变化委托
    /// </summary>
    public delegate void StatusChangedHandler(E_TIME_FEE_STATUS status, string orderID, string zhuoTaiID);
}

using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 支付方式接口
    /// </summary>
    public interface IPayManner
    {
        /// <summary>
        /// 退款
        /// </summary>
        Boolean Refund(out String errorMsg, params object[] @params);

        /// <summary>
        /// 按结算记录退款
        /// </summary>
        Boolean Refund(OrderJieSuan orderJieSuan, out String errorMsg, params object[] @params);
    }

    /// <summary>
    /// 手机支付收款完成
    /// </summary>
    public delegate void PayFinishedHandler(string orderID, E_PAY_RESULT result, string message);

    /// <summary>
    /// 手机支付收款成功添加付款方式后
    /// </summary>
    public delegate void PayMannerChangedHandler(string orderID, E_MOBILE_PAY_MANNER_ADD_RESULT manner, string message);

    /// <summary>
    /// 等待输入支付密码
    /// </summary>
    public delegate void WaitPayPasswordHandler(string orderID);

    /// <summary>
    /// 提示用户扫收款二维码
    /// </summary>
    public delegate void NotifyQrCodeHandler(string orderID, string message);

    /// <summary>
    /// 支付中心返回的支付状态
    /// </summary>
    public enum PayResultStatus
    {
        /// <summary>
        /// 等待支付
        /// </summary>
        WAIT_PAY = 0,
        /// <summary>
        /// 支付成功
        /// </summary>
        SUCCESS = 1,
        /// <summary>
        /// 支付中（等待用户输入密码）
        /// </summary>
        PAY_ING = 2,
        /// <summary>
        /// 需要用户扫收款二维码
        /// </summary>
        QrCode = 3,
    }

    /// <summary>
    /// 系统运行模式（系统参数 runmode）
    /// </summary>
    public enum RunMode
    {
        /// <summary>
        /// 正餐
        /// </summary>
        dinner = 0,
        haiDian = 4,
        wangShi = 5,
        tongMingLou = 6,
        sanDianYinShi = 7,
    }

    /// <summary>
    /// 台位状态（SysTableState.TableState）：1点菜 2用餐完毕 3已通知买单 4买单支付完毕 5台位释放
    /// </summary>
    public enum TableState
    {
        /// <summary>
        /// 点菜（开台）
        /// </summary>
        Open = 1,
    }
}

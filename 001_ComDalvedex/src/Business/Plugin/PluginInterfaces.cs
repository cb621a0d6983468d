// 插件约定接口：外部插件 DLL 按接口全名匹配（PluginManager.AddPlugin），故保留插件约定的命名空间
namespace Com.Dalvedex.Interface
{
    /// <summary>
    /// 插件基础接口
    /// </summary>
    public interface I_PLUGIN
    {
        /// <summary>
        /// 插件加载后的初始化
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// 数据上传插件：账单完成后上传给第三方平台
    /// </summary>
    public interface I_UPLOAD : I_PLUGIN
    {
        /// <summary>
        /// 本机服务端口，插件据此回调取数
        /// </summary>
        int Port { get; set; }

        /// <summary>
        /// 上传指定账单
        /// </summary>
        void Upload(string orderID);
    }

    /// <summary>
    /// 收银软件信息
    /// </summary>
    public interface I_CASHIER_INFO
    {
        string softFactory { get; set; }
        string version { get; set; }
        string os { get; set; }
        string factory { get; set; }
    }

    /// <summary>
    /// 按支付方式汇总的支付记录
    /// </summary>
    public interface I_PAY_ORDER
    {
        string amount { get; set; }
        string trans { get; set; }
        string channel { get; set; }
        string equipment { get; set; }
        string tmlType { get; set; }
    }

    /// <summary>
    /// 商品明细
    /// </summary>
    public interface I_PRODUCT
    {
        string productid { get; set; }
        string productName { get; set; }
        string unitPrice { get; set; }
        string count { get; set; }
        string total { get; set; }
    }

    /// <summary>
    /// 商云汇支付插件（plugins\syh\ShyPayCore.dll 中的 ShyPayCore.ShyPay），成员由插件自带
    /// </summary>
    public interface I_SYH
    {
    }
}

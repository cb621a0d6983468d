// Part of the stand-in for the vendor's product server: the AjaxHandler.ashx methods; each methodName is a public static method of Handlers.
namespace UpgradeServer
{
    /// <summary>
    /// AjaxHandler.ashx 的各方法：methodName 同名（不分大小写）的 public static string 方法(Call)，返回回答的正文。
    /// 各组方法在各自的文件里（同一个 partial 类）
    /// </summary>
    static partial class Handlers
    {
    }
}

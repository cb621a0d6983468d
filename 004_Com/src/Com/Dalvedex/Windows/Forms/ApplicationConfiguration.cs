using System.Windows.Forms;

namespace Com.Dalvedex.Windows.Forms
{
    /// <summary>
    /// 应用程序的窗体配置（.NET 6 起由 SDK 生成，net48 需自行提供）
    /// </summary>
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// 启用视觉样式并使用 GDI+ 文本渲染默认值
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

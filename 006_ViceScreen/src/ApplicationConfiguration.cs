namespace ViceScreen;

/// <summary>
/// .NET 6 WinForms 由生成器产生的启动配置；net48 没有生成器，这里写出同样的设置
/// </summary>
internal static class ApplicationConfiguration
{
    /// <summary>
    /// 启用视觉样式，控件文字默认用 GDI（TextRenderer）绘制
    /// </summary>
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

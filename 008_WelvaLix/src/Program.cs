using System;
using System.Windows.Forms;

namespace WelvaLix
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：显示设置系统参数对话框
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

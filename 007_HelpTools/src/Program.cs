using System;
using System.Windows.Forms;

namespace HelpTools
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：打开父窗口，各工具窗口在其中打开
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MDIParent());
        }
    }
}

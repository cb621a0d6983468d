/*
 * Entry point runs Form1 as the main form on an STA thread with visual styles enabled.
 */
namespace TalteZo
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

/*
 * When loaded, shows a fetching-server-files message and starts ComparisonFile on a separate
 * thread so the window stays responsive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace HelpTools
{
    public partial class FormComparsionFile : Form
    {
        private IContainer components;
        private Label labelMessage;
        private ProgressBar progressBar1;

        string standardPath = "/QiantaiWeb/ClientFile/soft.zip";
        int comparsionCnt = 10;
        List<string> currList = new List<string>();

        public FormComparsionFile()
        {
            InitializeComponent();
        }

        private void FormComparsionFile_Load(object sender, EventArgs e)
        {
            this.labelMessage.Text = "正在获取服务器文件。。。";

            // A new Thread is a foreground thread by default, so it can keep the process running
            // after the form closes.
            new Thread(ComparisonFile).Start();
        }
    }
}

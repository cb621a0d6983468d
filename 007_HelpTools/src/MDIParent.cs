using HelpTools.Model;
using System;
using System.Windows.Forms;

namespace HelpTools
{
    /// <summary>
    /// 父窗口：从菜单打开各工具窗口，并保存加载的M1卡扇区密码
    /// </summary>
    public partial class MDIParent : Form
    {
        /// <summary>
        /// M1卡（扇区密码由“加载密码”窗口写入）
        /// </summary>
        public M1Card m1Card = new M1Card();

        public MDIParent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在父窗口中打开子窗口
        /// </summary>
        private void ShowChild(Form form)
        {
            form.MdiParent = this;
            form.Show();
        }

        private void menuAppver_Click(object sender, EventArgs e)
        {
            ShowChild(new FormAppver());
        }

        private void menuBaoBiao_Click(object sender, EventArgs e)
        {
            ShowChild(new FormBaoBiao());
        }

        private void menuComparsionFile_Click(object sender, EventArgs e)
        {
            ShowChild(new FormComparsionFile());
        }

        private void menuLoadKey_Click(object sender, EventArgs e)
        {
            ShowChild(new FormLoadKey() { parent = this });
        }
    }
}

namespace HelpTools
{
    partial class MDIParent
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuAppver = new System.Windows.Forms.ToolStripMenuItem();
            this.menuBaoBiao = new System.Windows.Forms.ToolStripMenuItem();
            this.menuComparsionFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuLoadKey = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAppver,
            this.menuBaoBiao,
            this.menuComparsionFile,
            this.menuLoadKey});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1084, 25);
            this.menuStrip.TabIndex = 0;
            // 
            // menuAppver
            // 
            this.menuAppver.Name = "menuAppver";
            this.menuAppver.Text = "版本选择";
            this.menuAppver.Click += new System.EventHandler(this.menuAppver_Click);
            // 
            // menuBaoBiao
            // 
            this.menuBaoBiao.Name = "menuBaoBiao";
            this.menuBaoBiao.Text = "报表格式";
            this.menuBaoBiao.Click += new System.EventHandler(this.menuBaoBiao_Click);
            // 
            // menuComparsionFile
            // 
            this.menuComparsionFile.Name = "menuComparsionFile";
            this.menuComparsionFile.Text = "文件恢复";
            this.menuComparsionFile.Click += new System.EventHandler(this.menuComparsionFile_Click);
            // 
            // menuLoadKey
            // 
            this.menuLoadKey.Name = "menuLoadKey";
            this.menuLoadKey.Text = "加载密码";
            this.menuLoadKey.Click += new System.EventHandler(this.menuLoadKey_Click);
            // 
            // MDIParent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1084, 711);
            this.Controls.Add(this.menuStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MDIParent";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "帮助工具";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuAppver;
        private System.Windows.Forms.ToolStripMenuItem menuBaoBiao;
        private System.Windows.Forms.ToolStripMenuItem menuComparsionFile;
        private System.Windows.Forms.ToolStripMenuItem menuLoadKey;
    }
}

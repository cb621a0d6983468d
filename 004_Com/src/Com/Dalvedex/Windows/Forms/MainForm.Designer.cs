namespace Com.Dalvedex.Windows.Forms
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tabMain = new Com.Dalvedex.Windows.Forms.NoFlashTabControl();
            this.tabPageMain = new System.Windows.Forms.TabPage();
            this.statusMain = new System.Windows.Forms.StatusStrip();
            this.lblLoginInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSystemOption = new System.Windows.Forms.ToolStripMenuItem();
            this.miDownloadPic = new System.Windows.Forms.ToolStripMenuItem();
            this.timerMessage = new System.Windows.Forms.Timer(this.components);
            this.tabMain.SuspendLayout();
            this.statusMain.SuspendLayout();
            this.menuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabMain.Controls.Add(this.tabPageMain);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.ItemSize = new System.Drawing.Size(0, 1);
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(1280, 778);
            this.tabMain.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabMain.TabIndex = 0;
            // 
            // tabPageMain
            // 
            this.tabPageMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(39)))), ((int)(((byte)(52)))), ((int)(((byte)(66)))));
            this.tabPageMain.Location = new System.Drawing.Point(4, 5);
            this.tabPageMain.Name = "tabPageMain";
            this.tabPageMain.Size = new System.Drawing.Size(1272, 769);
            this.tabPageMain.TabIndex = 0;
            this.tabPageMain.Text = "主页";
            // 
            // statusMain
            // 
            this.statusMain.ContextMenuStrip = this.menuMain;
            this.statusMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblLoginInfo,
            this.lblMessage});
            this.statusMain.Location = new System.Drawing.Point(0, 778);
            this.statusMain.Name = "statusMain";
            this.statusMain.Size = new System.Drawing.Size(1280, 22);
            this.statusMain.TabIndex = 1;
            // 
            // lblLoginInfo
            // 
            this.lblLoginInfo.Name = "lblLoginInfo";
            this.lblLoginInfo.Size = new System.Drawing.Size(0, 17);
            // 
            // lblMessage
            // 
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(1265, 17);
            this.lblMessage.Spring = true;
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSystemOption,
            this.miDownloadPic});
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(149, 48);
            // 
            // miSystemOption
            // 
            this.miSystemOption.Name = "miSystemOption";
            this.miSystemOption.Size = new System.Drawing.Size(148, 22);
            this.miSystemOption.Text = "系统维护选项";
            this.miSystemOption.Click += new System.EventHandler(this.miSystemOption_Click);
            // 
            // miDownloadPic
            // 
            this.miDownloadPic.Name = "miDownloadPic";
            this.miDownloadPic.Size = new System.Drawing.Size(148, 22);
            this.miDownloadPic.Text = "下载菜品图片";
            this.miDownloadPic.Click += new System.EventHandler(this.miDownloadPic_Click);
            // 
            // timerMessage
            // 
            this.timerMessage.Interval = 3000;
            this.timerMessage.Tick += new System.EventHandler(this.timerMessage_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 800);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.statusMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.tabMain.ResumeLayout(false);
            this.statusMain.ResumeLayout(false);
            this.statusMain.PerformLayout();
            this.menuMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Com.Dalvedex.Windows.Forms.NoFlashTabControl tabMain;
        private System.Windows.Forms.TabPage tabPageMain;
        private System.Windows.Forms.StatusStrip statusMain;
        private System.Windows.Forms.ToolStripStatusLabel lblLoginInfo;
        private System.Windows.Forms.ToolStripStatusLabel lblMessage;
        private System.Windows.Forms.ContextMenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem miSystemOption;
        private System.Windows.Forms.ToolStripMenuItem miDownloadPic;
        private System.Windows.Forms.Timer timerMessage;
    }
}

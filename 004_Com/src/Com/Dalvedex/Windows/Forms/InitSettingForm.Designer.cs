namespace Com.Dalvedex.Windows.Forms
{
    partial class InitSettingForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitSettingForm));
            this.pnlADBrowser = new System.Windows.Forms.Panel();
            this.pbUpdate = new System.Windows.Forms.ProgressBar();
            this.lblUpdateInfo = new System.Windows.Forms.Label();
            this.pnlUpdate = new System.Windows.Forms.Panel();
            this.lblPercent = new System.Windows.Forms.Label();
            this.pnlComplete = new System.Windows.Forms.Panel();
            this.pnlTimerInfo = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.lblAlert = new System.Windows.Forms.Label();
            this.btnEnter = new System.Windows.Forms.Button();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblInitInfo = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlUpdate.SuspendLayout();
            this.pnlComplete.SuspendLayout();
            this.pnlTimerInfo.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlADBrowser
            // 
            this.pnlADBrowser.BackColor = System.Drawing.Color.Transparent;
            this.pnlADBrowser.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlADBrowser.Location = new System.Drawing.Point(0, 0);
            this.pnlADBrowser.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.pnlADBrowser.Name = "pnlADBrowser";
            this.pnlADBrowser.Size = new System.Drawing.Size(1096, 948);
            this.pnlADBrowser.TabIndex = 0;
            // 
            // pbUpdate
            // 
            this.pbUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbUpdate.Location = new System.Drawing.Point(22, 59);
            this.pbUpdate.Margin = new System.Windows.Forms.Padding(7, 11, 7, 11);
            this.pbUpdate.Name = "pbUpdate";
            this.pbUpdate.Size = new System.Drawing.Size(1054, 32);
            this.pbUpdate.TabIndex = 4;
            // 
            // lblUpdateInfo
            // 
            this.lblUpdateInfo.AutoSize = true;
            this.lblUpdateInfo.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.lblUpdateInfo.ForeColor = System.Drawing.Color.White;
            this.lblUpdateInfo.Location = new System.Drawing.Point(17, 20);
            this.lblUpdateInfo.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblUpdateInfo.Name = "lblUpdateInfo";
            this.lblUpdateInfo.Size = new System.Drawing.Size(154, 24);
            this.lblUpdateInfo.TabIndex = 5;
            this.lblUpdateInfo.Text = "正在升级更新工具";
            // 
            // pnlUpdate
            // 
            this.pnlUpdate.BackColor = System.Drawing.Color.Transparent;
            this.pnlUpdate.Controls.Add(this.lblPercent);
            this.pnlUpdate.Controls.Add(this.pbUpdate);
            this.pnlUpdate.Controls.Add(this.lblUpdateInfo);
            this.pnlUpdate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlUpdate.Location = new System.Drawing.Point(0, 844);
            this.pnlUpdate.Margin = new System.Windows.Forms.Padding(5);
            this.pnlUpdate.Name = "pnlUpdate";
            this.pnlUpdate.Size = new System.Drawing.Size(1096, 104);
            this.pnlUpdate.TabIndex = 6;
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Font = new System.Drawing.Font("宋体", 10.8F);
            this.lblPercent.ForeColor = System.Drawing.Color.PaleGreen;
            this.lblPercent.Location = new System.Drawing.Point(269, 16);
            this.lblPercent.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(0, 22);
            this.lblPercent.TabIndex = 6;
            // 
            // pnlComplete
            // 
            this.pnlComplete.BackColor = System.Drawing.Color.Transparent;
            this.pnlComplete.Controls.Add(this.pnlTimerInfo);
            this.pnlComplete.Controls.Add(this.btnEnter);
            this.pnlComplete.Location = new System.Drawing.Point(5, 843);
            this.pnlComplete.Margin = new System.Windows.Forms.Padding(5);
            this.pnlComplete.Name = "pnlComplete";
            this.pnlComplete.Size = new System.Drawing.Size(1096, 104);
            this.pnlComplete.TabIndex = 7;
            // 
            // pnlTimerInfo
            // 
            this.pnlTimerInfo.Controls.Add(this.label1);
            this.pnlTimerInfo.Controls.Add(this.lblAlert);
            this.pnlTimerInfo.Location = new System.Drawing.Point(818, 4);
            this.pnlTimerInfo.Margin = new System.Windows.Forms.Padding(5);
            this.pnlTimerInfo.Name = "pnlTimerInfo";
            this.pnlTimerInfo.Size = new System.Drawing.Size(240, 88);
            this.pnlTimerInfo.TabIndex = 3;
            this.pnlTimerInfo.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.label1.Location = new System.Drawing.Point(70, 44);
            this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 24);
            this.label1.TabIndex = 2;
            this.label1.Text = "秒后进入主界面";
            // 
            // lblAlert
            // 
            this.lblAlert.AutoSize = true;
            this.lblAlert.Font = new System.Drawing.Font("宋体", 15F);
            this.lblAlert.ForeColor = System.Drawing.Color.Red;
            this.lblAlert.Location = new System.Drawing.Point(26, 36);
            this.lblAlert.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblAlert.Name = "lblAlert";
            this.lblAlert.Size = new System.Drawing.Size(43, 30);
            this.lblAlert.TabIndex = 1;
            this.lblAlert.Text = "15";
            // 
            // btnEnter
            // 
            this.btnEnter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnEnter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnEnter.Font = new System.Drawing.Font("微软雅黑", 12F);
            this.btnEnter.ForeColor = System.Drawing.Color.White;
            this.btnEnter.Location = new System.Drawing.Point(318, 8);
            this.btnEnter.Margin = new System.Windows.Forms.Padding(5);
            this.btnEnter.Name = "btnEnter";
            this.btnEnter.Size = new System.Drawing.Size(408, 83);
            this.btnEnter.TabIndex = 0;
            this.btnEnter.Text = "进入主界面";
            this.btnEnter.UseVisualStyleBackColor = false;
            this.btnEnter.Visible = false;
            this.btnEnter.Click += new System.EventHandler(this.btnEnter_Click);
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.Color.Transparent;
            this.pnlInfo.Controls.Add(this.lblInitInfo);
            this.pnlInfo.Location = new System.Drawing.Point(0, 844);
            this.pnlInfo.Margin = new System.Windows.Forms.Padding(5);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(1096, 104);
            this.pnlInfo.TabIndex = 9;
            // 
            // lblInitInfo
            // 
            this.lblInitInfo.Font = new System.Drawing.Font("微软雅黑 Light", 13.8F, System.Drawing.FontStyle.Italic);
            this.lblInitInfo.ForeColor = System.Drawing.Color.White;
            this.lblInitInfo.Location = new System.Drawing.Point(0, 0);
            this.lblInitInfo.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblInitInfo.Name = "lblInitInfo";
            this.lblInitInfo.Size = new System.Drawing.Size(1096, 104);
            this.lblInitInfo.TabIndex = 5;
            this.lblInitInfo.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.Black;
            this.btnExit.Font = new System.Drawing.Font("微软雅黑", 12F);
            this.btnExit.ForeColor = System.Drawing.Color.White;
            this.btnExit.Location = new System.Drawing.Point(730, 2);
            this.btnExit.Margin = new System.Windows.Forms.Padding(4);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(135, 72);
            this.btnExit.TabIndex = 7;
            this.btnExit.Text = "退出";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 10.8F);
            this.label2.ForeColor = System.Drawing.Color.PaleGreen;
            this.label2.Location = new System.Drawing.Point(220, 12);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 22);
            this.label2.TabIndex = 6;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 948);
            this.panel1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1096, 0);
            this.panel1.TabIndex = 0;
            // 
            // InitSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.BackgroundImage = Resources.菜么么开机启动;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1096, 948);
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.pnlComplete);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlADBrowser);
            this.Controls.Add(this.pnlUpdate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InitSettingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "InitSettingForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.InitSettingForm_Load);
            this.pnlUpdate.ResumeLayout(false);
            this.pnlUpdate.PerformLayout();
            this.pnlComplete.ResumeLayout(false);
            this.pnlTimerInfo.ResumeLayout(false);
            this.pnlTimerInfo.PerformLayout();
            this.pnlInfo.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlADBrowser;
        private System.Windows.Forms.ProgressBar pbUpdate;
        private System.Windows.Forms.Label lblUpdateInfo;
        private System.Windows.Forms.Panel pnlUpdate;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.Panel pnlComplete;
        private System.Windows.Forms.Button btnEnter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblAlert;
        private System.Windows.Forms.Panel pnlTimerInfo;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblInitInfo;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Panel panel1;
    }
}

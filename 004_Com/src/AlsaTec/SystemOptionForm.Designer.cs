namespace AlsaTec
{
    partial class SystemOptionForm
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

        private void InitializeComponent()
        {
            this.btnWebOptimize = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnFlush = new System.Windows.Forms.Button();
            this.btnDownload = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.pnlLoading = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlLoading.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnWebOptimize
            // 
            this.btnWebOptimize.BackColor = System.Drawing.Color.FromArgb(56, 72, 89);
            this.btnWebOptimize.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnWebOptimize.Font = new System.Drawing.Font("微软雅黑", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnWebOptimize.ForeColor = System.Drawing.Color.White;
            this.btnWebOptimize.Location = new System.Drawing.Point(379, 54);
            this.btnWebOptimize.Name = "btnWebOptimize";
            this.btnWebOptimize.Size = new System.Drawing.Size(147, 118);
            this.btnWebOptimize.TabIndex = 2;
            this.btnWebOptimize.Text = "一键优化网络";
            this.btnWebOptimize.UseVisualStyleBackColor = false;
            this.btnWebOptimize.Click += new System.EventHandler(this.btnWebOptimize_Click);
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(235, 101, 26);
            this.btnExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExit.Font = new System.Drawing.Font("微软雅黑", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnExit.ForeColor = System.Drawing.Color.White;
            this.btnExit.Location = new System.Drawing.Point(557, 54);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(147, 118);
            this.btnExit.TabIndex = 3;
            this.btnExit.Text = "退出";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnFlush
            // 
            this.btnFlush.BackColor = System.Drawing.Color.FromArgb(56, 72, 89);
            this.btnFlush.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFlush.Font = new System.Drawing.Font("微软雅黑", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnFlush.ForeColor = System.Drawing.Color.White;
            this.btnFlush.Location = new System.Drawing.Point(33, 54);
            this.btnFlush.Name = "btnFlush";
            this.btnFlush.Size = new System.Drawing.Size(147, 118);
            this.btnFlush.TabIndex = 0;
            this.btnFlush.Text = "刷新当前页面";
            this.btnFlush.UseVisualStyleBackColor = false;
            this.btnFlush.Click += new System.EventHandler(this.btnFlush_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.BackColor = System.Drawing.Color.FromArgb(56, 72, 89);
            this.btnDownload.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDownload.Font = new System.Drawing.Font("微软雅黑", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnDownload.ForeColor = System.Drawing.Color.White;
            this.btnDownload.Location = new System.Drawing.Point(207, 54);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(147, 118);
            this.btnDownload.TabIndex = 1;
            this.btnDownload.Text = "下载基础数据";
            this.btnDownload.UseVisualStyleBackColor = false;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblInfo.Location = new System.Drawing.Point(251, 189);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(48, 27);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "123";
            // 
            // pnlLoading
            // 
            this.pnlLoading.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlLoading.Controls.Add(this.label1);
            this.pnlLoading.Controls.Add(this.lblInfo);
            this.pnlLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLoading.Location = new System.Drawing.Point(0, 0);
            this.pnlLoading.Name = "pnlLoading";
            this.pnlLoading.Size = new System.Drawing.Size(741, 224);
            this.pnlLoading.TabIndex = 4;
            this.pnlLoading.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(268, 190);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 27);
            this.label1.TabIndex = 0;
            // 
            // SystemOptionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(741, 224);
            this.Controls.Add(this.pnlLoading);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnWebOptimize);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnFlush);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemOptionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "系统维护选项";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SystemOptionForm_FormClosing);
            this.Load += new System.EventHandler(this.SystemOptionForm_Load);
            this.pnlLoading.ResumeLayout(false);
            this.pnlLoading.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnWebOptimize;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnFlush;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Panel pnlLoading;
        private System.Windows.Forms.Label label1;
    }
}

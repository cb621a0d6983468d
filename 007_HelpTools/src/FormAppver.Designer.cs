namespace HelpTools
{
    partial class FormAppver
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAppver));
            this.lblAppver = new System.Windows.Forms.Label();
            this.comAppver = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAppver
            // 
            this.lblAppver.AutoSize = true;
            this.lblAppver.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblAppver.Location = new System.Drawing.Point(47, 53);
            this.lblAppver.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblAppver.Name = "lblAppver";
            this.lblAppver.Size = new System.Drawing.Size(112, 27);
            this.lblAppver.TabIndex = 0;
            this.lblAppver.Text = "版本选择：";
            // 
            // comAppver
            // 
            this.comAppver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comAppver.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.comAppver.FormattingEnabled = true;
            this.comAppver.IntegralHeight = false;
            this.comAppver.ItemHeight = 27;
            this.comAppver.Items.AddRange(new object[] {
            "精简版",
            "标准版",
            "加强版",
            "连锁版 "});

            this.comAppver.Location = new System.Drawing.Point(175, 50);
            this.comAppver.Margin = new System.Windows.Forms.Padding(4);
            this.comAppver.Name = "comAppver";
            this.comAppver.Size = new System.Drawing.Size(160, 35);
            this.comAppver.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnOk.Location = new System.Drawing.Point(143, 134);
            this.btnOk.Margin = new System.Windows.Forms.Padding(4);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(117, 44);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "确认";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // FormAppver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 233);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.comAppver);
            this.Controls.Add(this.lblAppver);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormAppver";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "版本选择";
            this.Load += new System.EventHandler(this.FormAppver_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblAppver;
        private System.Windows.Forms.ComboBox comAppver;
        private System.Windows.Forms.Button btnOk;
        string filePath = Com.Dalvedex.Common.Settings.InitFilePath;
    }
}

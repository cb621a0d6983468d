namespace TalteZo
{
    partial class Form1
    {
        private System.Windows.Forms.CheckBox chkkb976932;
        private System.Windows.Forms.TextBox txtInfo;
        private System.Windows.Forms.CheckBox chkkb2533552;
        private System.Windows.Forms.CheckBox cheCer;
        private System.Windows.Forms.CheckBox chkkb4474419;
        private System.Windows.Forms.CheckBox cheKB3063858;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.CheckBox chkDalvedex;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox chkWebView2;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnInstallSP1;
        private System.Windows.Forms.Button btnInstallKB2533552;
        private System.Windows.Forms.Button btnImportCert;
        private System.Windows.Forms.Button btnInstallkb4474419;
        private System.Windows.Forms.Button btnInstallKB3063858;
        private System.Windows.Forms.Button btnInstallWebView2;
        private System.Windows.Forms.Button btnInstallDalvedex;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.chkkb976932 = new System.Windows.Forms.CheckBox();
            this.txtInfo = new System.Windows.Forms.TextBox();
            this.chkkb2533552 = new System.Windows.Forms.CheckBox();
            this.cheCer = new System.Windows.Forms.CheckBox();
            this.chkkb4474419 = new System.Windows.Forms.CheckBox();
            this.cheKB3063858 = new System.Windows.Forms.CheckBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.chkDalvedex = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.chkWebView2 = new System.Windows.Forms.CheckBox();
            this.btnInstallSP1 = new System.Windows.Forms.Button();
            this.btnInstallKB2533552 = new System.Windows.Forms.Button();
            this.btnImportCert = new System.Windows.Forms.Button();
            this.btnInstallkb4474419 = new System.Windows.Forms.Button();
            this.btnInstallKB3063858 = new System.Windows.Forms.Button();
            this.btnInstallWebView2 = new System.Windows.Forms.Button();
            this.btnInstallDalvedex = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkkb976932
            // 
            this.chkkb976932.AutoSize = true;
            this.chkkb976932.BackColor = System.Drawing.SystemColors.ControlLight;
            this.chkkb976932.Enabled = false;
            this.chkkb976932.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chkkb976932.ForeColor = System.Drawing.Color.Black;
            this.chkkb976932.Location = new System.Drawing.Point(45, 117);
            this.chkkb976932.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkkb976932.Name = "chkkb976932";
            this.chkkb976932.Size = new System.Drawing.Size(228, 28);
            this.chkkb976932.TabIndex = 0;
            this.chkkb976932.Text = "安装Windows7 SP1";
            this.chkkb976932.UseVisualStyleBackColor = false;
            // 
            // txtInfo
            // 
            this.txtInfo.BackColor = System.Drawing.SystemColors.ControlLight;
            this.txtInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtInfo.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtInfo.Location = new System.Drawing.Point(45, 14);
            this.txtInfo.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.Size = new System.Drawing.Size(635, 82);
            this.txtInfo.TabIndex = 2;
            this.txtInfo.Text = "本向导将引导您安装菜么么系统所需要的环境，以及系统本身。安装过程因为需要安装Windows必须的一些补丁，可能需要重启，请您按照提示在重启机器后，重新运行本安装向导，直至系统安装完成。";
            // 
            // chkkb2533552
            // 
            this.chkkb2533552.AutoSize = true;
            this.chkkb2533552.Enabled = false;
            this.chkkb2533552.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chkkb2533552.ForeColor = System.Drawing.Color.Black;
            this.chkkb2533552.Location = new System.Drawing.Point(45, 152);
            this.chkkb2533552.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkkb2533552.Name = "chkkb2533552";
            this.chkkb2533552.Size = new System.Drawing.Size(240, 28);
            this.chkkb2533552.TabIndex = 3;
            this.chkkb2533552.Text = "安装KB2533552补丁";
            this.chkkb2533552.UseVisualStyleBackColor = true;
            // 
            // cheCer
            // 
            this.cheCer.AutoSize = true;
            this.cheCer.Enabled = false;
            this.cheCer.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cheCer.ForeColor = System.Drawing.Color.Black;
            this.cheCer.Location = new System.Drawing.Point(45, 188);
            this.cheCer.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cheCer.Name = "cheCer";
            this.cheCer.Size = new System.Drawing.Size(132, 28);
            this.cheCer.TabIndex = 4;
            this.cheCer.Text = "导入证书";
            this.cheCer.UseVisualStyleBackColor = true;
            // 
            // chkkb4474419
            // 
            this.chkkb4474419.AutoSize = true;
            this.chkkb4474419.Enabled = false;
            this.chkkb4474419.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chkkb4474419.ForeColor = System.Drawing.Color.Black;
            this.chkkb4474419.Location = new System.Drawing.Point(45, 224);
            this.chkkb4474419.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkkb4474419.Name = "chkkb4474419";
            this.chkkb4474419.Size = new System.Drawing.Size(240, 28);
            this.chkkb4474419.TabIndex = 5;
            this.chkkb4474419.Text = "安装KB4474419补丁";
            this.chkkb4474419.UseVisualStyleBackColor = true;
            // 
            // cheKB3063858
            // 
            this.cheKB3063858.AutoSize = true;
            this.cheKB3063858.Enabled = false;
            this.cheKB3063858.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cheKB3063858.ForeColor = System.Drawing.Color.Black;
            this.cheKB3063858.Location = new System.Drawing.Point(45, 260);
            this.cheKB3063858.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cheKB3063858.Name = "cheKB3063858";
            this.cheKB3063858.Size = new System.Drawing.Size(240, 28);
            this.cheKB3063858.TabIndex = 6;
            this.cheKB3063858.Text = "安装KB3063858补丁";
            this.cheKB3063858.UseVisualStyleBackColor = true;
            // 
            // btnStart
            // 
            this.btnStart.Enabled = false;
            this.btnStart.Location = new System.Drawing.Point(540, 387);
            this.btnStart.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(113, 45);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "下一步";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // chkDalvedex
            // 
            this.chkDalvedex.AutoSize = true;
            this.chkDalvedex.Enabled = false;
            this.chkDalvedex.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chkDalvedex.ForeColor = System.Drawing.Color.Black;
            this.chkDalvedex.Location = new System.Drawing.Point(45, 340);
            this.chkDalvedex.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkDalvedex.Name = "chkDalvedex";
            this.chkDalvedex.Size = new System.Drawing.Size(300, 28);
            this.chkDalvedex.TabIndex = 7;
            this.chkDalvedex.Text = "安装菜么么餐饮管理系统";
            this.chkDalvedex.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 4000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // chkWebView2
            // 
            this.chkWebView2.AutoSize = true;
            this.chkWebView2.Enabled = false;
            this.chkWebView2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chkWebView2.ForeColor = System.Drawing.Color.Black;
            this.chkWebView2.Location = new System.Drawing.Point(45, 300);
            this.chkWebView2.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkWebView2.Name = "chkWebView2";
            this.chkWebView2.Size = new System.Drawing.Size(252, 28);
            this.chkWebView2.TabIndex = 8;
            this.chkWebView2.Text = "安装WebView2运行时";
            this.chkWebView2.UseVisualStyleBackColor = true;
            // 
            // btnInstallSP1
            // 
            this.btnInstallSP1.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallSP1.ForeColor = System.Drawing.Color.Black;
            this.btnInstallSP1.Location = new System.Drawing.Point(263, 115);
            this.btnInstallSP1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallSP1.Name = "btnInstallSP1";
            this.btnInstallSP1.Size = new System.Drawing.Size(72, 29);
            this.btnInstallSP1.TabIndex = 9;
            this.btnInstallSP1.Text = "安装";
            this.btnInstallSP1.UseVisualStyleBackColor = true;
            this.btnInstallSP1.Click += new System.EventHandler(this.btnInstallSP1_Click);
            // 
            // btnInstallKB2533552
            // 
            this.btnInstallKB2533552.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallKB2533552.ForeColor = System.Drawing.Color.Black;
            this.btnInstallKB2533552.Location = new System.Drawing.Point(275, 149);
            this.btnInstallKB2533552.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallKB2533552.Name = "btnInstallKB2533552";
            this.btnInstallKB2533552.Size = new System.Drawing.Size(72, 29);
            this.btnInstallKB2533552.TabIndex = 10;
            this.btnInstallKB2533552.Text = "安装";
            this.btnInstallKB2533552.UseVisualStyleBackColor = true;
            this.btnInstallKB2533552.Click += new System.EventHandler(this.btnInstallKB2533552_Click);
            // 
            // btnImportCert
            // 
            this.btnImportCert.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnImportCert.ForeColor = System.Drawing.Color.Black;
            this.btnImportCert.Location = new System.Drawing.Point(172, 183);
            this.btnImportCert.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnImportCert.Name = "btnImportCert";
            this.btnImportCert.Size = new System.Drawing.Size(72, 29);
            this.btnImportCert.TabIndex = 11;
            this.btnImportCert.Text = "安装";
            this.btnImportCert.UseVisualStyleBackColor = true;
            this.btnImportCert.Click += new System.EventHandler(this.btnImportCert_Click);
            // 
            // btnInstallkb4474419
            // 
            this.btnInstallkb4474419.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallkb4474419.ForeColor = System.Drawing.Color.Black;
            this.btnInstallkb4474419.Location = new System.Drawing.Point(275, 222);
            this.btnInstallkb4474419.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallkb4474419.Name = "btnInstallkb4474419";
            this.btnInstallkb4474419.Size = new System.Drawing.Size(72, 29);
            this.btnInstallkb4474419.TabIndex = 12;
            this.btnInstallkb4474419.Text = "安装";
            this.btnInstallkb4474419.UseVisualStyleBackColor = true;
            this.btnInstallkb4474419.Click += new System.EventHandler(this.btnInstallkb4474419_Click);
            // 
            // btnInstallKB3063858
            // 
            this.btnInstallKB3063858.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallKB3063858.ForeColor = System.Drawing.Color.Black;
            this.btnInstallKB3063858.Location = new System.Drawing.Point(275, 259);
            this.btnInstallKB3063858.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallKB3063858.Name = "btnInstallKB3063858";
            this.btnInstallKB3063858.Size = new System.Drawing.Size(72, 29);
            this.btnInstallKB3063858.TabIndex = 13;
            this.btnInstallKB3063858.Text = "安装";
            this.btnInstallKB3063858.UseVisualStyleBackColor = true;
            this.btnInstallKB3063858.Click += new System.EventHandler(this.btnInstallKB3063858_Click);
            // 
            // btnInstallWebView2
            // 
            this.btnInstallWebView2.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallWebView2.ForeColor = System.Drawing.Color.Black;
            this.btnInstallWebView2.Location = new System.Drawing.Point(286, 298);
            this.btnInstallWebView2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallWebView2.Name = "btnInstallWebView2";
            this.btnInstallWebView2.Size = new System.Drawing.Size(72, 29);
            this.btnInstallWebView2.TabIndex = 14;
            this.btnInstallWebView2.Text = "安装";
            this.btnInstallWebView2.UseVisualStyleBackColor = true;
            this.btnInstallWebView2.Click += new System.EventHandler(this.btnInstallWebView2_Click);
            // 
            // btnInstallDalvedex
            // 
            this.btnInstallDalvedex.Font = new System.Drawing.Font("宋体", 10.71429F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInstallDalvedex.ForeColor = System.Drawing.Color.Black;
            this.btnInstallDalvedex.Location = new System.Drawing.Point(332, 339);
            this.btnInstallDalvedex.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnInstallDalvedex.Name = "btnInstallDalvedex";
            this.btnInstallDalvedex.Size = new System.Drawing.Size(72, 29);
            this.btnInstallDalvedex.TabIndex = 15;
            this.btnInstallDalvedex.Text = "安装";
            this.btnInstallDalvedex.UseVisualStyleBackColor = true;
            this.btnInstallDalvedex.Click += new System.EventHandler(this.btnInstallDalvedex_Click);
            // 
            // Form1
            // 
            this.AcceptButton = this.btnStart;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(731, 471);
            this.Controls.Add(this.btnInstallDalvedex);
            this.Controls.Add(this.btnInstallWebView2);
            this.Controls.Add(this.btnInstallKB3063858);
            this.Controls.Add(this.btnInstallkb4474419);
            this.Controls.Add(this.btnImportCert);
            this.Controls.Add(this.btnInstallKB2533552);
            this.Controls.Add(this.btnInstallSP1);
            this.Controls.Add(this.chkWebView2);
            this.Controls.Add(this.chkDalvedex);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.cheKB3063858);
            this.Controls.Add(this.chkkb4474419);
            this.Controls.Add(this.cheCer);
            this.Controls.Add(this.chkkb2533552);
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.chkkb976932);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "菜小金餐饮管理系统安装向导";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}

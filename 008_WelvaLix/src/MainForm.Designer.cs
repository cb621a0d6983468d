namespace WelvaLix
{
    partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.IsSingleStore2 = new System.Windows.Forms.RadioButton();
            this.IsSingleStore3 = new System.Windows.Forms.RadioButton();
            this.IsSingleStore1 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.StoreType13 = new System.Windows.Forms.RadioButton();
            this.StoreType8 = new System.Windows.Forms.RadioButton();
            this.StoreType7 = new System.Windows.Forms.RadioButton();
            this.StoreType6 = new System.Windows.Forms.RadioButton();
            this.StoreType5 = new System.Windows.Forms.RadioButton();
            this.StoreType4 = new System.Windows.Forms.RadioButton();
            this.StoreType3 = new System.Windows.Forms.RadioButton();
            this.StoreType12 = new System.Windows.Forms.RadioButton();
            this.StoreType11 = new System.Windows.Forms.RadioButton();
            this.StoreType10 = new System.Windows.Forms.RadioButton();
            this.StoreType9 = new System.Windows.Forms.RadioButton();
            this.StoreType2 = new System.Windows.Forms.RadioButton();
            this.StoreType1 = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.Other4 = new System.Windows.Forms.CheckBox();
            this.Other3 = new System.Windows.Forms.CheckBox();
            this.Other2 = new System.Windows.Forms.CheckBox();
            this.Other1 = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 14.14286F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(44, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(802, 45);
            this.label1.TabIndex = 0;
            this.label1.Text = "请选择正确的选项，以便为您的系统进行相应的优化";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.IsSingleStore2);
            this.groupBox1.Controls.Add(this.IsSingleStore3);
            this.groupBox1.Controls.Add(this.IsSingleStore1);
            this.groupBox1.Location = new System.Drawing.Point(52, 86);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1054, 102);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "我是";
            // 
            // IsSingleStore2
            // 
            this.IsSingleStore2.AutoSize = true;
            this.IsSingleStore2.Location = new System.Drawing.Point(347, 46);
            this.IsSingleStore2.Name = "IsSingleStore2";
            this.IsSingleStore2.Size = new System.Drawing.Size(140, 25);
            this.IsSingleStore2.TabIndex = 2;
            this.IsSingleStore2.Text = "连锁的总部";
            this.IsSingleStore2.UseVisualStyleBackColor = true;
            // 
            // IsSingleStore3
            // 
            this.IsSingleStore3.AutoSize = true;
            this.IsSingleStore3.Location = new System.Drawing.Point(619, 46);
            this.IsSingleStore3.Name = "IsSingleStore3";
            this.IsSingleStore3.Size = new System.Drawing.Size(329, 25);
            this.IsSingleStore3.TabIndex = 3;
            this.IsSingleStore3.Text = "隶属于某个连锁总部的一家门店";
            this.IsSingleStore3.UseVisualStyleBackColor = true;
            // 
            // IsSingleStore1
            // 
            this.IsSingleStore1.AutoSize = true;
            this.IsSingleStore1.Checked = true;
            this.IsSingleStore1.Location = new System.Drawing.Point(24, 46);
            this.IsSingleStore1.Name = "IsSingleStore1";
            this.IsSingleStore1.Size = new System.Drawing.Size(182, 25);
            this.IsSingleStore1.TabIndex = 0;
            this.IsSingleStore1.TabStop = true;
            this.IsSingleStore1.Text = "一家独立的门店";
            this.IsSingleStore1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.StoreType13);
            this.groupBox2.Controls.Add(this.StoreType8);
            this.groupBox2.Controls.Add(this.StoreType7);
            this.groupBox2.Controls.Add(this.StoreType6);
            this.groupBox2.Controls.Add(this.StoreType5);
            this.groupBox2.Controls.Add(this.StoreType4);
            this.groupBox2.Controls.Add(this.StoreType3);
            this.groupBox2.Controls.Add(this.StoreType12);
            this.groupBox2.Controls.Add(this.StoreType11);
            this.groupBox2.Controls.Add(this.StoreType10);
            this.groupBox2.Controls.Add(this.StoreType9);
            this.groupBox2.Controls.Add(this.StoreType2);
            this.groupBox2.Controls.Add(this.StoreType1);
            this.groupBox2.Location = new System.Drawing.Point(52, 199);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(1054, 278);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "我的门店是一家";
            // 
            // StoreType13
            // 
            this.StoreType13.AutoSize = true;
            this.StoreType13.Location = new System.Drawing.Point(24, 221);
            this.StoreType13.Name = "StoreType13";
            this.StoreType13.Size = new System.Drawing.Size(182, 25);
            this.StoreType13.TabIndex = 16;
            this.StoreType13.Text = "其他类型零售店";
            this.StoreType13.UseVisualStyleBackColor = true;
            // 
            // StoreType8
            // 
            this.StoreType8.AutoSize = true;
            this.StoreType8.Location = new System.Drawing.Point(850, 102);
            this.StoreType8.Name = "StoreType8";
            this.StoreType8.Size = new System.Drawing.Size(121, 25);
            this.StoreType8.TabIndex = 11;
            this.StoreType8.Text = "KTV/酒吧";
            this.StoreType8.UseVisualStyleBackColor = true;
            // 
            // StoreType7
            // 
            this.StoreType7.AutoSize = true;
            this.StoreType7.Location = new System.Drawing.Point(565, 102);
            this.StoreType7.Name = "StoreType7";
            this.StoreType7.Size = new System.Drawing.Size(119, 25);
            this.StoreType7.TabIndex = 10;
            this.StoreType7.Text = "自助餐厅";
            this.StoreType7.UseVisualStyleBackColor = true;
            // 
            // StoreType6
            // 
            this.StoreType6.AutoSize = true;
            this.StoreType6.Location = new System.Drawing.Point(309, 102);
            this.StoreType6.Name = "StoreType6";
            this.StoreType6.Size = new System.Drawing.Size(151, 25);
            this.StoreType6.TabIndex = 9;
            this.StoreType6.Text = "咖啡店/茶馆";
            this.StoreType6.UseVisualStyleBackColor = true;
            // 
            // StoreType5
            // 
            this.StoreType5.AutoSize = true;
            this.StoreType5.Location = new System.Drawing.Point(24, 102);
            this.StoreType5.Name = "StoreType5";
            this.StoreType5.Size = new System.Drawing.Size(77, 25);
            this.StoreType5.TabIndex = 8;
            this.StoreType5.Text = "西餐";
            this.StoreType5.UseVisualStyleBackColor = true;
            // 
            // StoreType4
            // 
            this.StoreType4.AutoSize = true;
            this.StoreType4.Location = new System.Drawing.Point(850, 44);
            this.StoreType4.Name = "StoreType4";
            this.StoreType4.Size = new System.Drawing.Size(98, 25);
            this.StoreType4.TabIndex = 7;
            this.StoreType4.Text = "火锅店";
            this.StoreType4.UseVisualStyleBackColor = true;
            // 
            // StoreType3
            // 
            this.StoreType3.AutoSize = true;
            this.StoreType3.Location = new System.Drawing.Point(565, 44);
            this.StoreType3.Name = "StoreType3";
            this.StoreType3.Size = new System.Drawing.Size(151, 25);
            this.StoreType3.TabIndex = 6;
            this.StoreType3.Text = "面馆/馄饨店";
            this.StoreType3.UseVisualStyleBackColor = true;
            // 
            // StoreType12
            // 
            this.StoreType12.AutoSize = true;
            this.StoreType12.Location = new System.Drawing.Point(850, 164);
            this.StoreType12.Name = "StoreType12";
            this.StoreType12.Size = new System.Drawing.Size(140, 25);
            this.StoreType12.TabIndex = 15;
            this.StoreType12.Text = "卤菜熟食店";
            this.StoreType12.UseVisualStyleBackColor = true;
            // 
            // StoreType11
            // 
            this.StoreType11.AutoSize = true;
            this.StoreType11.Location = new System.Drawing.Point(565, 164);
            this.StoreType11.Name = "StoreType11";
            this.StoreType11.Size = new System.Drawing.Size(98, 25);
            this.StoreType11.TabIndex = 14;
            this.StoreType11.Text = "水果店";
            this.StoreType11.UseVisualStyleBackColor = true;
            // 
            // StoreType10
            // 
            this.StoreType10.AutoSize = true;
            this.StoreType10.Location = new System.Drawing.Point(309, 164);
            this.StoreType10.Name = "StoreType10";
            this.StoreType10.Size = new System.Drawing.Size(98, 25);
            this.StoreType10.TabIndex = 13;
            this.StoreType10.Text = "烘焙店";
            this.StoreType10.UseVisualStyleBackColor = true;
            // 
            // StoreType9
            // 
            this.StoreType9.AutoSize = true;
            this.StoreType9.Location = new System.Drawing.Point(24, 164);
            this.StoreType9.Name = "StoreType9";
            this.StoreType9.Size = new System.Drawing.Size(98, 25);
            this.StoreType9.TabIndex = 12;
            this.StoreType9.Text = "奶茶店";
            this.StoreType9.UseVisualStyleBackColor = true;
            // 
            // StoreType2
            // 
            this.StoreType2.AutoSize = true;
            this.StoreType2.Location = new System.Drawing.Point(309, 44);
            this.StoreType2.Name = "StoreType2";
            this.StoreType2.Size = new System.Drawing.Size(98, 25);
            this.StoreType2.TabIndex = 5;
            this.StoreType2.Text = "快餐店";
            this.StoreType2.UseVisualStyleBackColor = true;
            // 
            // StoreType1
            // 
            this.StoreType1.AutoSize = true;
            this.StoreType1.Checked = true;
            this.StoreType1.Location = new System.Drawing.Point(24, 44);
            this.StoreType1.Name = "StoreType1";
            this.StoreType1.Size = new System.Drawing.Size(161, 25);
            this.StoreType1.TabIndex = 4;
            this.StoreType1.TabStop = true;
            this.StoreType1.Text = "传统的中餐店";
            this.StoreType1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.Other4);
            this.groupBox3.Controls.Add(this.Other3);
            this.groupBox3.Controls.Add(this.Other2);
            this.groupBox3.Controls.Add(this.Other1);
            this.groupBox3.Location = new System.Drawing.Point(52, 496);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(1054, 158);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "其他选项";
            // 
            // Other4
            // 
            this.Other4.AutoSize = true;
            this.Other4.Location = new System.Drawing.Point(24, 99);
            this.Other4.Name = "Other4";
            this.Other4.Size = new System.Drawing.Size(645, 25);
            this.Other4.TabIndex = 20;
            this.Other4.Text = "本客户端仅用于库存、后台维护和报表查询，不需要前台营业模块";
            this.Other4.UseVisualStyleBackColor = true;
            // 
            // Other3
            // 
            this.Other3.AutoSize = true;
            this.Other3.Location = new System.Drawing.Point(428, 46);
            this.Other3.Name = "Other3";
            this.Other3.Size = new System.Drawing.Size(288, 25);
            this.Other3.TabIndex = 19;
            this.Other3.Text = "我需要完整的营销管理系统";
            this.Other3.UseVisualStyleBackColor = true;
            // 
            // Other2
            // 
            this.Other2.AutoSize = true;
            this.Other2.Location = new System.Drawing.Point(794, 46);
            this.Other2.Name = "Other2";
            this.Other2.Size = new System.Drawing.Size(225, 25);
            this.Other2.TabIndex = 18;
            this.Other2.Text = "我需要微信点单系统";
            this.Other2.UseVisualStyleBackColor = true;
            this.Other2.Visible = false;
            // 
            // Other1
            // 
            this.Other1.AutoSize = true;
            this.Other1.Location = new System.Drawing.Point(24, 46);
            this.Other1.Name = "Other1";
            this.Other1.Size = new System.Drawing.Size(330, 25);
            this.Other1.TabIndex = 17;
            this.Other1.Text = "我需要完整的库存成本管理系统";
            this.Other1.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(945, 669);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(161, 51);
            this.btnOK.TabIndex = 21;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1163, 818);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "设置系统参数";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

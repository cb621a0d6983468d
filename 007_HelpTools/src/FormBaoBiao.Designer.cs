namespace HelpTools
{
    partial class FormBaoBiao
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
            this.label1 = new System.Windows.Forms.Label();
            this.dt_Begin = new System.Windows.Forms.DateTimePicker();
            this.dt_End = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.btn_Query = new System.Windows.Forms.Button();
            this.btn_Setup = new System.Windows.Forms.Button();
            this.listOrder = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "开始时间";
            // 
            // dt_Begin
            // 
            this.dt_Begin.Location = new System.Drawing.Point(66, 21);
            this.dt_Begin.Name = "dt_Begin";
            this.dt_Begin.Size = new System.Drawing.Size(200, 21);
            this.dt_Begin.TabIndex = 1;
            // 
            // dt_End
            // 
            this.dt_End.Location = new System.Drawing.Point(329, 21);
            this.dt_End.Name = "dt_End";
            this.dt_End.Size = new System.Drawing.Size(200, 21);
            this.dt_End.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(272, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "结束时间";
            // 
            // btn_Query
            // 
            this.btn_Query.Location = new System.Drawing.Point(548, 19);
            this.btn_Query.Name = "btn_Query";
            this.btn_Query.Size = new System.Drawing.Size(75, 23);
            this.btn_Query.TabIndex = 4;
            this.btn_Query.Text = "查询";
            this.btn_Query.UseVisualStyleBackColor = true;
            this.btn_Query.Click += new System.EventHandler(this.btn_Query_Click);
            // 
            // btn_Setup
            // 
            this.btn_Setup.Location = new System.Drawing.Point(629, 19);
            this.btn_Setup.Name = "btn_Setup";
            this.btn_Setup.Size = new System.Drawing.Size(75, 23);
            this.btn_Setup.TabIndex = 5;
            this.btn_Setup.Text = "设置";
            this.btn_Setup.UseVisualStyleBackColor = true;
            this.btn_Setup.Click += new System.EventHandler(this.btn_Setup_Click);
            // 
            // listOrder
            // 
            this.listOrder.Location = new System.Drawing.Point(12, 48);
            this.listOrder.Name = "listOrder";
            this.listOrder.Size = new System.Drawing.Size(692, 370);
            this.listOrder.TabIndex = 6;
            this.listOrder.UseCompatibleStateImageBehavior = false;
            // 
            // FormBaoBiao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(718, 430);
            this.Controls.Add(this.listOrder);
            this.Controls.Add(this.btn_Setup);
            this.Controls.Add(this.btn_Query);
            this.Controls.Add(this.dt_End);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dt_Begin);
            this.Controls.Add(this.label1);
            this.Name = "FormBaoBiao";
            this.Text = "报表格式";

            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dt_Begin;
        private System.Windows.Forms.DateTimePicker dt_End;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_Query;
        private System.Windows.Forms.Button btn_Setup;
        private System.Windows.Forms.ListView listOrder;
    }
}

namespace ViceScreen;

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

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        panelLeft = new Panel();
        panelPayMethod = new Panel();
        dataGridViewCash = new DataGridView();
        dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
        panelDish = new Panel();
        dataGridViewCaip = new DataGridView();
        Column1 = new DataGridViewTextBoxColumn();
        Column2 = new DataGridViewTextBoxColumn();
        Column3 = new DataGridViewTextBoxColumn();
        Column4 = new DataGridViewTextBoxColumn();
        ID = new DataGridViewTextBoxColumn();
        UseCamera = new DataGridViewTextBoxColumn();
        panelMoney = new Panel();
        panelMoneyLoc = new Panel();
        lblLeftMoney = new Label();
        lblTotalMoney = new Label();
        label3 = new Label();
        label2 = new Label();
        lblDishCount = new Label();
        timer1 = new System.Windows.Forms.Timer(components);
        panelQR = new Panel();
        pictureBoxQR = new PictureBox();
        label1 = new Label();
        timer2 = new System.Windows.Forms.Timer(components);
        pictureBg = new PictureBox();
        timer3 = new System.Windows.Forms.Timer(components);
        panelLeft.SuspendLayout();
        panelPayMethod.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dataGridViewCash).BeginInit();
        panelDish.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dataGridViewCaip).BeginInit();
        panelMoney.SuspendLayout();
        panelMoneyLoc.SuspendLayout();
        panelQR.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)pictureBoxQR).BeginInit();
        ((System.ComponentModel.ISupportInitialize)pictureBg).BeginInit();
        SuspendLayout();
        // 
        // panelLeft
        // 
        panelLeft.Controls.Add(panelPayMethod);
        panelLeft.Controls.Add(panelDish);
        panelLeft.Controls.Add(panelMoney);
        panelLeft.Controls.Add(lblDishCount);
        panelLeft.Dock = DockStyle.Left;
        panelLeft.Location = new Point(0, 0);
        panelLeft.Margin = new Padding(2, 3, 2, 3);
        panelLeft.Name = "panelLeft";
        panelLeft.Size = new Size(562, 1217);
        panelLeft.TabIndex = 1;
        // 
        // panelPayMethod
        // 
        panelPayMethod.Controls.Add(dataGridViewCash);
        panelPayMethod.Dock = DockStyle.Fill;
        panelPayMethod.Location = new Point(0, 1012);
        panelPayMethod.Margin = new Padding(2, 3, 2, 3);
        panelPayMethod.Name = "panelPayMethod";
        panelPayMethod.Size = new Size(562, 205);
        panelPayMethod.TabIndex = 3;
        // 
        // dataGridViewCash
        // 
        dataGridViewCash.BackgroundColor = Color.White;
        dataGridViewCash.BorderStyle = BorderStyle.None;
        dataGridViewCash.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        dataGridViewCash.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle1.BackColor = Color.FromArgb(255, 143, 67);
        dataGridViewCellStyle1.Font = new Font("黑体", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
        dataGridViewCellStyle1.ForeColor = Color.White;
        dataGridViewCellStyle1.SelectionBackColor = Color.FromArgb(255, 143, 67);
        dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
        dataGridViewCash.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
        dataGridViewCash.ColumnHeadersHeight = 40;
        dataGridViewCash.Columns.AddRange(new DataGridViewColumn[] { dataGridViewTextBoxColumn1, dataGridViewTextBoxColumn2 });
        dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = SystemColors.Window;
        dataGridViewCellStyle2.Font = new Font("微软雅黑", 14.14286F, FontStyle.Regular, GraphicsUnit.Point, 134);
        dataGridViewCellStyle2.ForeColor = Color.DimGray;
        dataGridViewCellStyle2.SelectionBackColor = Color.White;
        dataGridViewCellStyle2.SelectionForeColor = Color.DimGray;
        dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
        dataGridViewCash.DefaultCellStyle = dataGridViewCellStyle2;
        dataGridViewCash.Dock = DockStyle.Fill;
        dataGridViewCash.Enabled = false;
        dataGridViewCash.EnableHeadersVisualStyles = false;
        dataGridViewCash.GridColor = SystemColors.Control;
        dataGridViewCash.Location = new Point(0, 0);
        dataGridViewCash.Margin = new Padding(2, 3, 2, 3);
        dataGridViewCash.Name = "dataGridViewCash";
        dataGridViewCash.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle3.BackColor = Color.LightSalmon;
        dataGridViewCellStyle3.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
        dataGridViewCellStyle3.ForeColor = Color.White;
        dataGridViewCellStyle3.SelectionBackColor = Color.LightSalmon;
        dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
        dataGridViewCash.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
        dataGridViewCash.RowHeadersVisible = false;
        dataGridViewCash.RowHeadersWidth = 51;
        dataGridViewCash.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCash.RowTemplate.Height = 40;
        dataGridViewCash.RowTemplate.ReadOnly = true;
        dataGridViewCash.ScrollBars = ScrollBars.None;
        dataGridViewCash.ShowCellErrors = false;
        dataGridViewCash.ShowCellToolTips = false;
        dataGridViewCash.ShowEditingIcon = false;
        dataGridViewCash.ShowRowErrors = false;
        dataGridViewCash.Size = new Size(562, 205);
        dataGridViewCash.TabIndex = 1;
        // 
        // dataGridViewTextBoxColumn1
        // 
        dataGridViewTextBoxColumn1.DataPropertyName = "Name";
        dataGridViewTextBoxColumn1.HeaderText = "付款方式";
        dataGridViewTextBoxColumn1.MinimumWidth = 6;
        dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
        dataGridViewTextBoxColumn1.Width = 200;
        // 
        // dataGridViewTextBoxColumn2
        // 
        dataGridViewTextBoxColumn2.DataPropertyName = "Money";
        dataGridViewTextBoxColumn2.HeaderText = "金额";
        dataGridViewTextBoxColumn2.MinimumWidth = 6;
        dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
        dataGridViewTextBoxColumn2.Width = 107;
        // 
        // panelDish
        // 
        panelDish.Controls.Add(dataGridViewCaip);
        panelDish.Dock = DockStyle.Top;
        panelDish.Location = new Point(0, 231);
        panelDish.Margin = new Padding(2, 3, 2, 3);
        panelDish.Name = "panelDish";
        panelDish.Size = new Size(562, 781);
        panelDish.TabIndex = 2;
        // 
        // dataGridViewCaip
        // 
        dataGridViewCaip.BackgroundColor = Color.White;
        dataGridViewCaip.BorderStyle = BorderStyle.None;
        dataGridViewCaip.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        dataGridViewCaip.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle4.BackColor = Color.FromArgb(255, 143, 67);
        dataGridViewCellStyle4.Font = new Font("黑体", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
        dataGridViewCellStyle4.ForeColor = Color.White;
        dataGridViewCellStyle4.Padding = new Padding(10, 0, 0, 0);
        dataGridViewCellStyle4.SelectionBackColor = Color.FromArgb(255, 143, 67);
        dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle4.WrapMode = DataGridViewTriState.True;
        dataGridViewCaip.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
        dataGridViewCaip.ColumnHeadersHeight = 40;
        dataGridViewCaip.Columns.AddRange(new DataGridViewColumn[] { Column1, Column2, Column3, Column4, ID, UseCamera });
        dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle5.BackColor = SystemColors.Window;
        dataGridViewCellStyle5.Font = new Font("微软雅黑", 14.14286F, FontStyle.Regular, GraphicsUnit.Point, 134);
        dataGridViewCellStyle5.ForeColor = Color.FromArgb(64, 64, 64);
        dataGridViewCellStyle5.SelectionBackColor = Color.White;
        dataGridViewCellStyle5.SelectionForeColor = Color.FromArgb(64, 64, 64);
        dataGridViewCellStyle5.WrapMode = DataGridViewTriState.False;
        dataGridViewCaip.DefaultCellStyle = dataGridViewCellStyle5;
        dataGridViewCaip.Dock = DockStyle.Fill;
        dataGridViewCaip.Enabled = false;
        dataGridViewCaip.EnableHeadersVisualStyles = false;
        dataGridViewCaip.GridColor = SystemColors.Control;
        dataGridViewCaip.Location = new Point(0, 0);
        dataGridViewCaip.Margin = new Padding(2, 3, 2, 3);
        dataGridViewCaip.Name = "dataGridViewCaip";
        dataGridViewCaip.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle6.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle6.BackColor = Color.LightSalmon;
        dataGridViewCellStyle6.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
        dataGridViewCellStyle6.ForeColor = Color.White;
        dataGridViewCellStyle6.SelectionBackColor = Color.LightSalmon;
        dataGridViewCellStyle6.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle6.WrapMode = DataGridViewTriState.True;
        dataGridViewCaip.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
        dataGridViewCaip.RowHeadersVisible = false;
        dataGridViewCaip.RowHeadersWidth = 51;
        dataGridViewCaip.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCaip.RowTemplate.DefaultCellStyle.Padding = new Padding(10, 0, 0, 0);
        dataGridViewCaip.RowTemplate.Height = 40;
        dataGridViewCaip.RowTemplate.ReadOnly = true;
        dataGridViewCaip.ScrollBars = ScrollBars.None;
        dataGridViewCaip.ShowCellErrors = false;
        dataGridViewCaip.ShowCellToolTips = false;
        dataGridViewCaip.ShowEditingIcon = false;
        dataGridViewCaip.ShowRowErrors = false;
        dataGridViewCaip.Size = new Size(562, 781);
        dataGridViewCaip.TabIndex = 0;
        // 
        // Column1
        // 
        Column1.DataPropertyName = "Name";
        Column1.HeaderText = "商品名称";
        Column1.MinimumWidth = 6;
        Column1.Name = "Column1";
        Column1.Width = 157;
        // 
        // Column2
        // 
        Column2.DataPropertyName = "Price";
        Column2.HeaderText = "单价";
        Column2.MinimumWidth = 6;
        Column2.Name = "Column2";
        Column2.Visible = false;
        Column2.Width = 75;
        // 
        // Column3
        // 
        Column3.DataPropertyName = "Quantity";
        dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleCenter;
        Column3.DefaultCellStyle = dataGridViewCellStyle7;
        Column3.HeaderText = "数量";
        Column3.MinimumWidth = 6;
        Column3.Name = "Column3";
        Column3.Width = 75;
        // 
        // Column4
        // 
        Column4.DataPropertyName = "SubTotal";
        Column4.HeaderText = "金额";
        Column4.MinimumWidth = 6;
        Column4.Name = "Column4";
        Column4.Width = 75;
        // 
        // ID
        // 
        ID.DataPropertyName = "ID";
        ID.HeaderText = "ID";
        ID.MinimumWidth = 6;
        ID.Name = "ID";
        ID.Visible = false;
        ID.Width = 125;
        // 
        // UseCamera
        // 
        UseCamera.HeaderText = "UseCamera";
        UseCamera.MinimumWidth = 6;
        UseCamera.Name = "UseCamera";
        UseCamera.ReadOnly = true;
        UseCamera.Visible = false;
        UseCamera.Width = 125;
        // 
        // panelMoney
        // 
        panelMoney.BackColor = Color.FromArgb(255, 102, 0);
        panelMoney.Controls.Add(panelMoneyLoc);
        panelMoney.Dock = DockStyle.Top;
        panelMoney.Location = new Point(0, 63);
        panelMoney.Margin = new Padding(2, 3, 2, 3);
        panelMoney.Name = "panelMoney";
        panelMoney.Size = new Size(562, 168);
        panelMoney.TabIndex = 1;
        // 
        // panelMoneyLoc
        // 
        panelMoneyLoc.BackColor = Color.FromArgb(255, 102, 0);
        panelMoneyLoc.Controls.Add(lblLeftMoney);
        panelMoneyLoc.Controls.Add(lblTotalMoney);
        panelMoneyLoc.Controls.Add(label3);
        panelMoneyLoc.Controls.Add(label2);
        panelMoneyLoc.Location = new Point(51, 19);
        panelMoneyLoc.Margin = new Padding(4, 5, 4, 5);
        panelMoneyLoc.Name = "panelMoneyLoc";
        panelMoneyLoc.Size = new Size(460, 128);
        panelMoneyLoc.TabIndex = 3;
        // 
        // lblLeftMoney
        // 
        lblLeftMoney.Font = new Font("黑体", 15.85714F, FontStyle.Regular, GraphicsUnit.Point, 134);
        lblLeftMoney.ForeColor = Color.White;
        lblLeftMoney.Location = new Point(282, 56);
        lblLeftMoney.Margin = new Padding(2, 0, 2, 0);
        lblLeftMoney.Name = "lblLeftMoney";
        lblLeftMoney.Size = new Size(175, 65);
        lblLeftMoney.TabIndex = 7;
        lblLeftMoney.Text = "12599.99";
        lblLeftMoney.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // lblTotalMoney
        // 
        lblTotalMoney.Font = new Font("黑体", 15.85714F, FontStyle.Regular, GraphicsUnit.Point, 134);
        lblTotalMoney.ForeColor = Color.White;
        lblTotalMoney.Location = new Point(2, 56);
        lblTotalMoney.Margin = new Padding(2, 0, 2, 0);
        lblTotalMoney.Name = "lblTotalMoney";
        lblTotalMoney.Size = new Size(175, 65);
        lblTotalMoney.TabIndex = 6;
        lblTotalMoney.Text = "12599.99";
        lblTotalMoney.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // label3
        // 
        label3.Font = new Font("黑体", 10.71429F, FontStyle.Regular, GraphicsUnit.Point, 134);
        label3.ForeColor = Color.White;
        label3.Location = new Point(299, 5);
        label3.Margin = new Padding(2, 0, 2, 0);
        label3.Name = "label3";
        label3.Size = new Size(133, 51);
        label3.TabIndex = 5;
        label3.Text = "应付金额";
        label3.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // label2
        // 
        label2.Font = new Font("黑体", 10.71429F, FontStyle.Regular, GraphicsUnit.Point, 134);
        label2.ForeColor = Color.White;
        label2.Location = new Point(21, 5);
        label2.Margin = new Padding(2, 0, 2, 0);
        label2.Name = "label2";
        label2.Size = new Size(141, 45);
        label2.TabIndex = 4;
        label2.Text = "合计金额";
        label2.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // lblDishCount
        // 
        lblDishCount.BackColor = Color.FromArgb(229, 94, 3);
        lblDishCount.Dock = DockStyle.Top;
        lblDishCount.Font = new Font("黑体", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
        lblDishCount.ForeColor = Color.White;
        lblDishCount.Location = new Point(0, 0);
        lblDishCount.Margin = new Padding(2, 0, 2, 0);
        lblDishCount.Name = "lblDishCount";
        lblDishCount.Size = new Size(562, 63);
        lblDishCount.TabIndex = 0;
        lblDishCount.Text = "共12条记录";
        lblDishCount.TextAlign = ContentAlignment.MiddleRight;
        // 
        // timer1
        // 
        timer1.Interval = 1000;
        timer1.Tick += timer1_Tick;
        // 
        // panelQR
        // 
        panelQR.BackColor = Color.OrangeRed;
        panelQR.Controls.Add(pictureBoxQR);
        panelQR.Controls.Add(label1);
        panelQR.Location = new Point(1215, 857);
        panelQR.Margin = new Padding(2, 3, 2, 3);
        panelQR.Name = "panelQR";
        panelQR.Padding = new Padding(5, 7, 5, 7);
        panelQR.Size = new Size(315, 263);
        panelQR.TabIndex = 2;
        // 
        // pictureBoxQR
        // 
        pictureBoxQR.Dock = DockStyle.Fill;
        pictureBoxQR.Location = new Point(5, 76);
        pictureBoxQR.Margin = new Padding(2, 3, 2, 3);
        pictureBoxQR.Name = "pictureBoxQR";
        pictureBoxQR.Size = new Size(305, 180);
        pictureBoxQR.SizeMode = PictureBoxSizeMode.StretchImage;
        pictureBoxQR.TabIndex = 1;
        pictureBoxQR.TabStop = false;
        // 
        // label1
        // 
        label1.BackColor = Color.OrangeRed;
        label1.Dock = DockStyle.Top;
        label1.Font = new Font("黑体", 14.14286F, FontStyle.Regular, GraphicsUnit.Point, 134);
        label1.ForeColor = Color.White;
        label1.Location = new Point(5, 7);
        label1.Margin = new Padding(2, 0, 2, 0);
        label1.Name = "label1";
        label1.Size = new Size(305, 69);
        label1.TabIndex = 0;
        label1.Text = "请扫码支付";
        label1.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // timer2
        // 
        timer2.Interval = 500;
        timer2.Tick += timer2_Tick;
        // 
        // pictureBg
        // 
        pictureBg.BackColor = Color.White;
        pictureBg.ErrorImage = (Image)resources.GetObject("pictureBg.ErrorImage");
        pictureBg.Image = (Image)resources.GetObject("pictureBg.Image");
        pictureBg.InitialImage = (Image)resources.GetObject("pictureBg.InitialImage");
        pictureBg.Location = new Point(0, 0);
        pictureBg.Margin = new Padding(2, 3, 2, 3);
        pictureBg.Name = "pictureBg";
        pictureBg.Size = new Size(1661, 1217);
        pictureBg.SizeMode = PictureBoxSizeMode.CenterImage;
        pictureBg.TabIndex = 0;
        pictureBg.TabStop = false;
        pictureBg.DoubleClick += pictureBg_DoubleClick;
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(11F, 24F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1661, 1217);
        Controls.Add(panelQR);
        Controls.Add(panelLeft);
        Controls.Add(pictureBg);
        FormBorderStyle = FormBorderStyle.None;
        Icon = (Icon)resources.GetObject("$this.Icon");
        Margin = new Padding(2, 3, 2, 3);
        Name = "MainForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Form1";
        Load += MainForm_Load;
        ResizeEnd += MainForm_ResizeEnd;
        panelLeft.ResumeLayout(false);
        panelPayMethod.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dataGridViewCash).EndInit();
        panelDish.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dataGridViewCaip).EndInit();
        panelMoney.ResumeLayout(false);
        panelMoneyLoc.ResumeLayout(false);
        panelQR.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)pictureBoxQR).EndInit();
        ((System.ComponentModel.ISupportInitialize)pictureBg).EndInit();
        ResumeLayout(false);
    }

    private PictureBox pictureBg;
    private Panel panelLeft;
    private Panel panelMoney;
    private Label lblDishCount;
    private Panel panelDish;
    private DataGridView dataGridViewCaip;
    private Panel panelPayMethod;
    private DataGridView dataGridViewCash;
    private System.Windows.Forms.Timer timer1;
    private Panel panelQR;
    private Label label1;
    private PictureBox pictureBoxQR;
    private System.Windows.Forms.Timer timer2;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private Panel panelMoneyLoc;
    private Label lblLeftMoney;
    private Label lblTotalMoney;
    private Label label3;
    private Label label2;
    private DataGridViewTextBoxColumn Column1;
    private DataGridViewTextBoxColumn Column2;
    private DataGridViewTextBoxColumn Column3;
    private DataGridViewTextBoxColumn Column4;
    private DataGridViewTextBoxColumn ID;
    private DataGridViewTextBoxColumn UseCamera;
    private System.Windows.Forms.Timer timer3;
}

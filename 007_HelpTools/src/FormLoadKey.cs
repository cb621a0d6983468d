/*
 * Lets the user edit sixteen per-sector key strings, each with a hex flag, and stores them in the
 * owning MDIParent's m1Card.secKeyList. When the form loads, the text boxes and check boxes are
 * filled from that list if it has entries; otherwise every text box gets the default key constant.
 * Leaving txtPW copies its text into all sixteen sector boxes. The button rebuilds the list from
 * the controls in sector order 0 to 15. The parent field must be set before the form is shown,
 * because both the Load and Click handlers read through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using HelpTools.Model;

namespace HelpTools
{
    /// <summary>
    /// Dialog that holds no key data of its own and works only on the list reached through parent.
    /// </summary>
    public class FormLoadKey : Form
    {
		/// <summary>
		/// Owner whose m1Card supplies the keys on load and receives the rebuilt list on click. The
		/// constructor leaves it null, so the caller must assign it.
		/// </summary>
		public MDIParent parent = null;
		/// <summary>
		/// Default text for every sector box and txtPW when no keys are stored. Its 12 characters
		/// match the MaxLength set on those boxes.
		/// </summary>
		private const string key = "ffffffffffff";
		private IContainer components;
		private Label lblSec0;
		private TextBox txtSec0;
		private TextBox txtSec1;
		private Label lblSec1;
		private TextBox txtSec2;
		private Label lblSec2;
		private TextBox txtSec3;
		private Label lblSec3;
		private TextBox txtSec7;
		private Label lblSec7;
		private TextBox txtSec6;
		private Label lblSec6;
		private TextBox txtSec5;
		private Label lblSec5;
		private TextBox txtSec4;
		private Label lblSec4;
		private TextBox txtSec15;
		private Label lblSec15;
		private TextBox txtSec14;
		private Label lblSec14;
		private TextBox txtSec13;
		private Label lblSec13;
		private TextBox txtSec12;
		private Label lblSec12;
		private TextBox txtSec11;
		private Label lblSec11;
		private TextBox txtSec10;
		private Label lblSec10;
		private TextBox txtSec9;
		private Label lblSec9;
		private TextBox txtSec8;
		private Label lblSec8;
		private Button btnOk;
		private CheckBox checkHex0;
		private CheckBox checkHex1;
		private CheckBox checkHex2;
		private CheckBox checkHex3;
		private CheckBox checkHex4;
		private CheckBox checkHex5;
		private CheckBox checkHex6;
		private CheckBox checkHex7;
		private CheckBox checkHex15;
		private CheckBox checkHex14;
		private CheckBox checkHex13;
		private CheckBox checkHex12;
		private CheckBox checkHex11;
		private CheckBox checkHex10;
		private CheckBox checkHex9;
		private CheckBox checkHex8;
		private Label label1;
		private TextBox txtPW;

		/// <summary>
		/// Only builds the controls. Stored keys are pulled in later by the Load handler, so parent
		/// can still be assigned after construction.
		/// </summary>
		public FormLoadKey()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills each sector box and txtPW with the default key. The hex check boxes are not
		/// touched and keep their designer state, which is checked.
		/// </summary>
		private void Init()
		{
			txtSec0.Text = key;
			txtSec1.Text = key;
			txtSec2.Text = key;
			txtSec3.Text = key;
			txtSec4.Text = key;
			txtSec5.Text = key;
			txtSec6.Text = key;
			txtSec7.Text = key;
			txtSec8.Text = key;
			txtSec9.Text = key;
			txtSec10.Text = key;
			txtSec11.Text = key;
			txtSec12.Text = key;
			txtSec13.Text = key;
			txtSec14.Text = key;
			txtSec15.Text = key;
			txtPW.Text = key;
		}

		private void FormRoadKey_Load(object sender, EventArgs e)
		{
			// The && order reads m1Card and secKeyList only after each has passed its null check,
			// and reads Count last. Entries are read by position, so entry n fills box n.
			if (parent.m1Card != null && parent.m1Card.secKeyList != null && parent.m1Card.secKeyList.Count > 0)
			{
				txtSec0.Text = parent.m1Card.secKeyList[0].key;
                txtSec1.Text = parent.m1Card.secKeyList[1].key;
                txtSec2.Text = parent.m1Card.secKeyList[2].key;
                txtSec3.Text = parent.m1Card.secKeyList[3].key;
                txtSec4.Text = parent.m1Card.secKeyList[4].key;
                txtSec5.Text = parent.m1Card.secKeyList[5].key;
                txtSec6.Text = parent.m1Card.secKeyList[6].key;
                txtSec7.Text = parent.m1Card.secKeyList[7].key;
                txtSec8.Text = parent.m1Card.secKeyList[8].key;
                txtSec9.Text = parent.m1Card.secKeyList[9].key;
                txtSec10.Text = parent.m1Card.secKeyList[10].key;
                txtSec11.Text = parent.m1Card.secKeyList[11].key;
                txtSec12.Text = parent.m1Card.secKeyList[12].key;
                txtSec13.Text = parent.m1Card.secKeyList[13].key;
                txtSec14.Text = parent.m1Card.secKeyList[14].key;
                txtSec15.Text = parent.m1Card.secKeyList[15].key;

                // Restores each hex check box from its stored flag, replacing the designer default
                // of checked.
                checkHex0.Checked = parent.m1Card.secKeyList[0].IsHex;
                checkHex1.Checked = parent.m1Card.secKeyList[1].IsHex;
                checkHex2.Checked = parent.m1Card.secKeyList[2].IsHex;
                checkHex3.Checked = parent.m1Card.secKeyList[3].IsHex;
                checkHex4.Checked = parent.m1Card.secKeyList[4].IsHex;
                checkHex5.Checked = parent.m1Card.secKeyList[5].IsHex;
                checkHex6.Checked = parent.m1Card.secKeyList[6].IsHex;
                checkHex7.Checked = parent.m1Card.secKeyList[7].IsHex;
                checkHex8.Checked = parent.m1Card.secKeyList[8].IsHex;
                checkHex9.Checked = parent.m1Card.secKeyList[9].IsHex;
                checkHex10.Checked = parent.m1Card.secKeyList[10].IsHex;
                checkHex11.Checked = parent.m1Card.secKeyList[11].IsHex;
                checkHex12.Checked = parent.m1Card.secKeyList[12].IsHex;
                checkHex13.Checked = parent.m1Card.secKeyList[13].IsHex;
                checkHex14.Checked = parent.m1Card.secKeyList[14].IsHex;
                checkHex15.Checked = parent.m1Card.secKeyList[15].IsHex;
			}
			else
			{
				// One fallback covers a null card object, a null list and an empty list alike.
				Init();
			}
		}

		/// <summary>
		/// Creates sixteen M1CardKey entries in index order and stores each text exactly as typed,
		/// paired with the state of its check box.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			// Assigns a new list instead of clearing the old one, so anything still holding the
			// previous list keeps its old entries.
			parent.m1Card.secKeyList = new List<M1CardKey>();
            parent.m1Card.secKeyList.Clear();
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
				key = txtSec0.Text,
                IsHex = checkHex0.Checked
			});
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec1.Text,
                IsHex = checkHex1.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec2.Text,
                IsHex = checkHex2.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec3.Text,
                IsHex = checkHex3.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec4.Text,
                IsHex = checkHex4.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec5.Text,
                IsHex = checkHex5.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec6.Text,
                IsHex = checkHex6.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec7.Text,
                IsHex = checkHex7.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec8.Text,
                IsHex = checkHex8.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec9.Text,
                IsHex = checkHex9.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec10.Text,
                IsHex = checkHex10.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec11.Text,
                IsHex = checkHex11.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec12.Text,
                IsHex = checkHex12.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec13.Text,
                IsHex = checkHex13.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec14.Text,
                IsHex = checkHex14.Checked
            });
			parent.m1Card.secKeyList.Add(new M1CardKey()
			{
                key = txtSec15.Text,
                IsHex = checkHex15.Checked
            });
			// Shown once all sixteen entries are in the list. This handler does not write anything
			// to a card.
			MessageBox.Show("加载密码成功");
		}

		/// <summary>
		/// Runs when focus leaves txtPW. For example, entering a 12-character value and tabbing
		/// away puts that value into sectors 0 to 15, while an empty box returns early and changes
		/// nothing.
		/// </summary>
		private void txtPW_Leave(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(txtPW.Text))
			{
				return;
			}
			// Only the texts change here; each sector's hex check box keeps its current state.
			txtSec0.Text = txtPW.Text;
			txtSec1.Text = txtPW.Text;
			txtSec2.Text = txtPW.Text;
			txtSec3.Text = txtPW.Text;
			txtSec4.Text = txtPW.Text;
			txtSec5.Text = txtPW.Text;
			txtSec6.Text = txtPW.Text;
			txtSec7.Text = txtPW.Text;
			txtSec8.Text = txtPW.Text;
			txtSec9.Text = txtPW.Text;
			txtSec10.Text = txtPW.Text;
			txtSec11.Text = txtPW.Text;
			txtSec12.Text = txtPW.Text;
			txtSec13.Text = txtPW.Text;
			txtSec14.Text = txtPW.Text;
			txtSec15.Text = txtPW.Text;
		}

		/// <summary>
		/// The base Form disposal runs whether or not components is set or disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if ((disposing && components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out sectors 0 to 7 in a left column and 8 to 15 in a right column. Each text box is
		/// capped at 12 characters and each hex box starts checked. It also wires the button Click,
		/// txtPW Leave and form Load handlers.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoadKey));
            this.lblSec0 = new System.Windows.Forms.Label();
            this.txtSec0 = new System.Windows.Forms.TextBox();
            this.txtSec1 = new System.Windows.Forms.TextBox();
            this.lblSec1 = new System.Windows.Forms.Label();
            this.txtSec2 = new System.Windows.Forms.TextBox();
            this.lblSec2 = new System.Windows.Forms.Label();
            this.txtSec3 = new System.Windows.Forms.TextBox();
            this.lblSec3 = new System.Windows.Forms.Label();
            this.txtSec7 = new System.Windows.Forms.TextBox();
            this.lblSec7 = new System.Windows.Forms.Label();
            this.txtSec6 = new System.Windows.Forms.TextBox();
            this.lblSec6 = new System.Windows.Forms.Label();
            this.txtSec5 = new System.Windows.Forms.TextBox();
            this.lblSec5 = new System.Windows.Forms.Label();
            this.txtSec4 = new System.Windows.Forms.TextBox();
            this.lblSec4 = new System.Windows.Forms.Label();
            this.txtSec15 = new System.Windows.Forms.TextBox();
            this.lblSec15 = new System.Windows.Forms.Label();
            this.txtSec14 = new System.Windows.Forms.TextBox();
            this.lblSec14 = new System.Windows.Forms.Label();
            this.txtSec13 = new System.Windows.Forms.TextBox();
            this.lblSec13 = new System.Windows.Forms.Label();
            this.txtSec12 = new System.Windows.Forms.TextBox();
            this.lblSec12 = new System.Windows.Forms.Label();
            this.txtSec11 = new System.Windows.Forms.TextBox();
            this.lblSec11 = new System.Windows.Forms.Label();
            this.txtSec10 = new System.Windows.Forms.TextBox();
            this.lblSec10 = new System.Windows.Forms.Label();
            this.txtSec9 = new System.Windows.Forms.TextBox();
            this.lblSec9 = new System.Windows.Forms.Label();
            this.txtSec8 = new System.Windows.Forms.TextBox();
            this.lblSec8 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.checkHex0 = new System.Windows.Forms.CheckBox();
            this.checkHex1 = new System.Windows.Forms.CheckBox();
            this.checkHex2 = new System.Windows.Forms.CheckBox();
            this.checkHex3 = new System.Windows.Forms.CheckBox();
            this.checkHex4 = new System.Windows.Forms.CheckBox();
            this.checkHex5 = new System.Windows.Forms.CheckBox();
            this.checkHex6 = new System.Windows.Forms.CheckBox();
            this.checkHex7 = new System.Windows.Forms.CheckBox();
            this.checkHex15 = new System.Windows.Forms.CheckBox();
            this.checkHex14 = new System.Windows.Forms.CheckBox();
            this.checkHex13 = new System.Windows.Forms.CheckBox();
            this.checkHex12 = new System.Windows.Forms.CheckBox();
            this.checkHex11 = new System.Windows.Forms.CheckBox();
            this.checkHex10 = new System.Windows.Forms.CheckBox();
            this.checkHex9 = new System.Windows.Forms.CheckBox();
            this.checkHex8 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPW = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblSec0
            // 
            this.lblSec0.AutoSize = true;
            this.lblSec0.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec0.Location = new System.Drawing.Point(37, 82);
            this.lblSec0.Name = "lblSec0";
            this.lblSec0.Size = new System.Drawing.Size(64, 16);
            this.lblSec0.TabIndex = 0;
            this.lblSec0.Text = "扇区0：";
            // 
            // txtSec0
            // 
            this.txtSec0.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec0.Location = new System.Drawing.Point(100, 80);
            this.txtSec0.MaxLength = 12;
            this.txtSec0.Name = "txtSec0";
            this.txtSec0.Size = new System.Drawing.Size(237, 26);
            this.txtSec0.TabIndex = 1;
            // 
            // txtSec1
            // 
            this.txtSec1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec1.Location = new System.Drawing.Point(100, 128);
            this.txtSec1.MaxLength = 12;
            this.txtSec1.Name = "txtSec1";
            this.txtSec1.Size = new System.Drawing.Size(237, 26);
            this.txtSec1.TabIndex = 3;
            // 
            // lblSec1
            // 
            this.lblSec1.AutoSize = true;
            this.lblSec1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec1.Location = new System.Drawing.Point(37, 130);
            this.lblSec1.Name = "lblSec1";
            this.lblSec1.Size = new System.Drawing.Size(64, 16);
            this.lblSec1.TabIndex = 2;
            this.lblSec1.Text = "扇区1：";
            // 
            // txtSec2
            // 
            this.txtSec2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec2.Location = new System.Drawing.Point(100, 175);
            this.txtSec2.MaxLength = 12;
            this.txtSec2.Name = "txtSec2";
            this.txtSec2.Size = new System.Drawing.Size(237, 26);
            this.txtSec2.TabIndex = 5;
            // 
            // lblSec2
            // 
            this.lblSec2.AutoSize = true;
            this.lblSec2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec2.Location = new System.Drawing.Point(37, 177);
            this.lblSec2.Name = "lblSec2";
            this.lblSec2.Size = new System.Drawing.Size(64, 16);
            this.lblSec2.TabIndex = 4;
            this.lblSec2.Text = "扇区2：";
            // 
            // txtSec3
            // 
            this.txtSec3.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec3.Location = new System.Drawing.Point(100, 221);
            this.txtSec3.MaxLength = 12;
            this.txtSec3.Name = "txtSec3";
            this.txtSec3.Size = new System.Drawing.Size(237, 26);
            this.txtSec3.TabIndex = 7;
            // 
            // lblSec3
            // 
            this.lblSec3.AutoSize = true;
            this.lblSec3.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec3.Location = new System.Drawing.Point(37, 223);
            this.lblSec3.Name = "lblSec3";
            this.lblSec3.Size = new System.Drawing.Size(64, 16);
            this.lblSec3.TabIndex = 6;
            this.lblSec3.Text = "扇区3：";
            // 
            // txtSec7
            // 
            this.txtSec7.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec7.Location = new System.Drawing.Point(100, 402);
            this.txtSec7.MaxLength = 12;
            this.txtSec7.Name = "txtSec7";
            this.txtSec7.Size = new System.Drawing.Size(237, 26);
            this.txtSec7.TabIndex = 15;
            // 
            // lblSec7
            // 
            this.lblSec7.AutoSize = true;
            this.lblSec7.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec7.Location = new System.Drawing.Point(37, 404);
            this.lblSec7.Name = "lblSec7";
            this.lblSec7.Size = new System.Drawing.Size(64, 16);
            this.lblSec7.TabIndex = 14;
            this.lblSec7.Text = "扇区7：";
            // 
            // txtSec6
            // 
            this.txtSec6.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec6.Location = new System.Drawing.Point(100, 356);
            this.txtSec6.MaxLength = 12;
            this.txtSec6.Name = "txtSec6";
            this.txtSec6.Size = new System.Drawing.Size(237, 26);
            this.txtSec6.TabIndex = 13;
            // 
            // lblSec6
            // 
            this.lblSec6.AutoSize = true;
            this.lblSec6.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec6.Location = new System.Drawing.Point(37, 358);
            this.lblSec6.Name = "lblSec6";
            this.lblSec6.Size = new System.Drawing.Size(64, 16);
            this.lblSec6.TabIndex = 12;
            this.lblSec6.Text = "扇区6：";
            // 
            // txtSec5
            // 
            this.txtSec5.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec5.Location = new System.Drawing.Point(100, 309);
            this.txtSec5.MaxLength = 12;
            this.txtSec5.Name = "txtSec5";
            this.txtSec5.Size = new System.Drawing.Size(237, 26);
            this.txtSec5.TabIndex = 11;
            // 
            // lblSec5
            // 
            this.lblSec5.AutoSize = true;
            this.lblSec5.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec5.Location = new System.Drawing.Point(37, 311);
            this.lblSec5.Name = "lblSec5";
            this.lblSec5.Size = new System.Drawing.Size(64, 16);
            this.lblSec5.TabIndex = 10;
            this.lblSec5.Text = "扇区5：";
            // 
            // txtSec4
            // 
            this.txtSec4.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec4.Location = new System.Drawing.Point(100, 261);
            this.txtSec4.MaxLength = 12;
            this.txtSec4.Name = "txtSec4";
            this.txtSec4.Size = new System.Drawing.Size(237, 26);
            this.txtSec4.TabIndex = 9;
            // 
            // lblSec4
            // 
            this.lblSec4.AutoSize = true;
            this.lblSec4.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec4.Location = new System.Drawing.Point(37, 263);
            this.lblSec4.Name = "lblSec4";
            this.lblSec4.Size = new System.Drawing.Size(64, 16);
            this.lblSec4.TabIndex = 8;
            this.lblSec4.Text = "扇区4：";
            // 
            // txtSec15
            // 
            this.txtSec15.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec15.Location = new System.Drawing.Point(615, 405);
            this.txtSec15.MaxLength = 12;
            this.txtSec15.Name = "txtSec15";
            this.txtSec15.Size = new System.Drawing.Size(237, 26);
            this.txtSec15.TabIndex = 31;
            // 
            // lblSec15
            // 
            this.lblSec15.AutoSize = true;
            this.lblSec15.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec15.Location = new System.Drawing.Point(548, 408);
            this.lblSec15.Name = "lblSec15";
            this.lblSec15.Size = new System.Drawing.Size(72, 16);
            this.lblSec15.TabIndex = 30;
            this.lblSec15.Text = "扇区15：";
            // 
            // txtSec14
            // 
            this.txtSec14.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec14.Location = new System.Drawing.Point(615, 359);
            this.txtSec14.MaxLength = 12;
            this.txtSec14.Name = "txtSec14";
            this.txtSec14.Size = new System.Drawing.Size(237, 26);
            this.txtSec14.TabIndex = 29;
            // 
            // lblSec14
            // 
            this.lblSec14.AutoSize = true;
            this.lblSec14.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec14.Location = new System.Drawing.Point(548, 362);
            this.lblSec14.Name = "lblSec14";
            this.lblSec14.Size = new System.Drawing.Size(72, 16);
            this.lblSec14.TabIndex = 28;
            this.lblSec14.Text = "扇区14：";
            // 
            // txtSec13
            // 
            this.txtSec13.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec13.Location = new System.Drawing.Point(615, 312);
            this.txtSec13.MaxLength = 12;
            this.txtSec13.Name = "txtSec13";
            this.txtSec13.Size = new System.Drawing.Size(237, 26);
            this.txtSec13.TabIndex = 27;
            // 
            // lblSec13
            // 
            this.lblSec13.AutoSize = true;
            this.lblSec13.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec13.Location = new System.Drawing.Point(548, 315);
            this.lblSec13.Name = "lblSec13";
            this.lblSec13.Size = new System.Drawing.Size(72, 16);
            this.lblSec13.TabIndex = 26;
            this.lblSec13.Text = "扇区13：";
            // 
            // txtSec12
            // 
            this.txtSec12.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec12.Location = new System.Drawing.Point(615, 264);
            this.txtSec12.MaxLength = 12;
            this.txtSec12.Name = "txtSec12";
            this.txtSec12.Size = new System.Drawing.Size(237, 26);
            this.txtSec12.TabIndex = 25;
            // 
            // lblSec12
            // 
            this.lblSec12.AutoSize = true;
            this.lblSec12.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec12.Location = new System.Drawing.Point(548, 267);
            this.lblSec12.Name = "lblSec12";
            this.lblSec12.Size = new System.Drawing.Size(72, 16);
            this.lblSec12.TabIndex = 24;
            this.lblSec12.Text = "扇区12：";
            // 
            // txtSec11
            // 
            this.txtSec11.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec11.Location = new System.Drawing.Point(615, 224);
            this.txtSec11.MaxLength = 12;
            this.txtSec11.Name = "txtSec11";
            this.txtSec11.Size = new System.Drawing.Size(237, 26);
            this.txtSec11.TabIndex = 23;
            // 
            // lblSec11
            // 
            this.lblSec11.AutoSize = true;
            this.lblSec11.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec11.Location = new System.Drawing.Point(548, 227);
            this.lblSec11.Name = "lblSec11";
            this.lblSec11.Size = new System.Drawing.Size(72, 16);
            this.lblSec11.TabIndex = 22;
            this.lblSec11.Text = "扇区11：";
            // 
            // txtSec10
            // 
            this.txtSec10.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec10.Location = new System.Drawing.Point(615, 178);
            this.txtSec10.MaxLength = 12;
            this.txtSec10.Name = "txtSec10";
            this.txtSec10.Size = new System.Drawing.Size(237, 26);
            this.txtSec10.TabIndex = 21;
            // 
            // lblSec10
            // 
            this.lblSec10.AutoSize = true;
            this.lblSec10.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec10.Location = new System.Drawing.Point(548, 181);
            this.lblSec10.Name = "lblSec10";
            this.lblSec10.Size = new System.Drawing.Size(72, 16);
            this.lblSec10.TabIndex = 20;
            this.lblSec10.Text = "扇区10：";
            // 
            // txtSec9
            // 
            this.txtSec9.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec9.Location = new System.Drawing.Point(615, 131);
            this.txtSec9.MaxLength = 12;
            this.txtSec9.Name = "txtSec9";
            this.txtSec9.Size = new System.Drawing.Size(237, 26);
            this.txtSec9.TabIndex = 19;
            // 
            // lblSec9
            // 
            this.lblSec9.AutoSize = true;
            this.lblSec9.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec9.Location = new System.Drawing.Point(548, 134);
            this.lblSec9.Name = "lblSec9";
            this.lblSec9.Size = new System.Drawing.Size(64, 16);
            this.lblSec9.TabIndex = 18;
            this.lblSec9.Text = "扇区9：";
            // 
            // txtSec8
            // 
            this.txtSec8.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSec8.Location = new System.Drawing.Point(615, 83);
            this.txtSec8.MaxLength = 12;
            this.txtSec8.Name = "txtSec8";
            this.txtSec8.Size = new System.Drawing.Size(237, 26);
            this.txtSec8.TabIndex = 17;
            // 
            // lblSec8
            // 
            this.lblSec8.AutoSize = true;
            this.lblSec8.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSec8.Location = new System.Drawing.Point(548, 86);
            this.lblSec8.Name = "lblSec8";
            this.lblSec8.Size = new System.Drawing.Size(64, 16);
            this.lblSec8.TabIndex = 16;
            this.lblSec8.Text = "扇区8：";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(465, 518);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(172, 28);
            this.btnOk.TabIndex = 32;
            this.btnOk.Text = "加载";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // checkHex0
            // 
            this.checkHex0.AutoSize = true;
            this.checkHex0.Checked = true;
            this.checkHex0.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex0.Location = new System.Drawing.Point(343, 83);
            this.checkHex0.Name = "checkHex0";
            this.checkHex0.Size = new System.Drawing.Size(108, 16);
            this.checkHex0.TabIndex = 33;
            this.checkHex0.Text = "是否为十六进制";
            this.checkHex0.UseVisualStyleBackColor = true;
            // 
            // checkHex1
            // 
            this.checkHex1.AutoSize = true;
            this.checkHex1.Checked = true;
            this.checkHex1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex1.Location = new System.Drawing.Point(343, 130);
            this.checkHex1.Name = "checkHex1";
            this.checkHex1.Size = new System.Drawing.Size(108, 16);
            this.checkHex1.TabIndex = 34;
            this.checkHex1.Text = "是否为十六进制";
            this.checkHex1.UseVisualStyleBackColor = true;
            // 
            // checkHex2
            // 
            this.checkHex2.AutoSize = true;
            this.checkHex2.Checked = true;
            this.checkHex2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex2.Location = new System.Drawing.Point(343, 177);
            this.checkHex2.Name = "checkHex2";
            this.checkHex2.Size = new System.Drawing.Size(108, 16);
            this.checkHex2.TabIndex = 35;
            this.checkHex2.Text = "是否为十六进制";
            this.checkHex2.UseVisualStyleBackColor = true;
            // 
            // checkHex3
            // 
            this.checkHex3.AutoSize = true;
            this.checkHex3.Checked = true;
            this.checkHex3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex3.Location = new System.Drawing.Point(343, 223);
            this.checkHex3.Name = "checkHex3";
            this.checkHex3.Size = new System.Drawing.Size(108, 16);
            this.checkHex3.TabIndex = 36;
            this.checkHex3.Text = "是否为十六进制";
            this.checkHex3.UseVisualStyleBackColor = true;
            // 
            // checkHex4
            // 
            this.checkHex4.AutoSize = true;
            this.checkHex4.Checked = true;
            this.checkHex4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex4.Location = new System.Drawing.Point(343, 263);
            this.checkHex4.Name = "checkHex4";
            this.checkHex4.Size = new System.Drawing.Size(108, 16);
            this.checkHex4.TabIndex = 37;
            this.checkHex4.Text = "是否为十六进制";
            this.checkHex4.UseVisualStyleBackColor = true;
            // 
            // checkHex5
            // 
            this.checkHex5.AutoSize = true;
            this.checkHex5.Checked = true;
            this.checkHex5.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex5.Location = new System.Drawing.Point(343, 311);
            this.checkHex5.Name = "checkHex5";
            this.checkHex5.Size = new System.Drawing.Size(108, 16);
            this.checkHex5.TabIndex = 38;
            this.checkHex5.Text = "是否为十六进制";
            this.checkHex5.UseVisualStyleBackColor = true;
            // 
            // checkHex6
            // 
            this.checkHex6.AutoSize = true;
            this.checkHex6.Checked = true;
            this.checkHex6.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex6.Location = new System.Drawing.Point(343, 358);
            this.checkHex6.Name = "checkHex6";
            this.checkHex6.Size = new System.Drawing.Size(108, 16);
            this.checkHex6.TabIndex = 39;
            this.checkHex6.Text = "是否为十六进制";
            this.checkHex6.UseVisualStyleBackColor = true;
            // 
            // checkHex7
            // 
            this.checkHex7.AutoSize = true;
            this.checkHex7.Checked = true;
            this.checkHex7.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex7.Location = new System.Drawing.Point(343, 404);
            this.checkHex7.Name = "checkHex7";
            this.checkHex7.Size = new System.Drawing.Size(108, 16);
            this.checkHex7.TabIndex = 40;
            this.checkHex7.Text = "是否为十六进制";
            this.checkHex7.UseVisualStyleBackColor = true;
            // 
            // checkHex15
            // 
            this.checkHex15.AutoSize = true;
            this.checkHex15.Checked = true;
            this.checkHex15.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex15.Location = new System.Drawing.Point(858, 407);
            this.checkHex15.Name = "checkHex15";
            this.checkHex15.Size = new System.Drawing.Size(108, 16);
            this.checkHex15.TabIndex = 48;
            this.checkHex15.Text = "是否为十六进制";
            this.checkHex15.UseVisualStyleBackColor = true;
            // 
            // checkHex14
            // 
            this.checkHex14.AutoSize = true;
            this.checkHex14.Checked = true;
            this.checkHex14.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex14.Location = new System.Drawing.Point(858, 361);
            this.checkHex14.Name = "checkHex14";
            this.checkHex14.Size = new System.Drawing.Size(108, 16);
            this.checkHex14.TabIndex = 47;
            this.checkHex14.Text = "是否为十六进制";
            this.checkHex14.UseVisualStyleBackColor = true;
            // 
            // checkHex13
            // 
            this.checkHex13.AutoSize = true;
            this.checkHex13.Checked = true;
            this.checkHex13.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex13.Location = new System.Drawing.Point(858, 314);
            this.checkHex13.Name = "checkHex13";
            this.checkHex13.Size = new System.Drawing.Size(108, 16);
            this.checkHex13.TabIndex = 46;
            this.checkHex13.Text = "是否为十六进制";
            this.checkHex13.UseVisualStyleBackColor = true;
            // 
            // checkHex12
            // 
            this.checkHex12.AutoSize = true;
            this.checkHex12.Checked = true;
            this.checkHex12.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex12.Location = new System.Drawing.Point(858, 266);
            this.checkHex12.Name = "checkHex12";
            this.checkHex12.Size = new System.Drawing.Size(108, 16);
            this.checkHex12.TabIndex = 45;
            this.checkHex12.Text = "是否为十六进制";
            this.checkHex12.UseVisualStyleBackColor = true;
            // 
            // checkHex11
            // 
            this.checkHex11.AutoSize = true;
            this.checkHex11.Checked = true;
            this.checkHex11.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex11.Location = new System.Drawing.Point(858, 226);
            this.checkHex11.Name = "checkHex11";
            this.checkHex11.Size = new System.Drawing.Size(108, 16);
            this.checkHex11.TabIndex = 44;
            this.checkHex11.Text = "是否为十六进制";
            this.checkHex11.UseVisualStyleBackColor = true;
            // 
            // checkHex10
            // 
            this.checkHex10.AutoSize = true;
            this.checkHex10.Checked = true;
            this.checkHex10.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex10.Location = new System.Drawing.Point(858, 180);
            this.checkHex10.Name = "checkHex10";
            this.checkHex10.Size = new System.Drawing.Size(108, 16);
            this.checkHex10.TabIndex = 43;
            this.checkHex10.Text = "是否为十六进制";
            this.checkHex10.UseVisualStyleBackColor = true;
            // 
            // checkHex9
            // 
            this.checkHex9.AutoSize = true;
            this.checkHex9.Checked = true;
            this.checkHex9.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex9.Location = new System.Drawing.Point(858, 133);
            this.checkHex9.Name = "checkHex9";
            this.checkHex9.Size = new System.Drawing.Size(108, 16);
            this.checkHex9.TabIndex = 42;
            this.checkHex9.Text = "是否为十六进制";
            this.checkHex9.UseVisualStyleBackColor = true;
            // 
            // checkHex8
            // 
            this.checkHex8.AutoSize = true;
            this.checkHex8.Checked = true;
            this.checkHex8.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHex8.Location = new System.Drawing.Point(858, 86);
            this.checkHex8.Name = "checkHex8";
            this.checkHex8.Size = new System.Drawing.Size(108, 16);
            this.checkHex8.TabIndex = 41;
            this.checkHex8.Text = "是否为十六进制";
            this.checkHex8.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(38, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 49;
            this.label1.Text = "卡密码：";
            // 
            // txtPW
            // 
            this.txtPW.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtPW.Location = new System.Drawing.Point(100, 32);
            this.txtPW.MaxLength = 12;
            this.txtPW.Name = "txtPW";
            this.txtPW.Size = new System.Drawing.Size(237, 26);
            this.txtPW.TabIndex = 0;
            this.txtPW.Leave += new System.EventHandler(this.txtPW_Leave);
            // 
            // FormLoadKey
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1041, 629);
            this.Controls.Add(this.txtPW);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkHex15);
            this.Controls.Add(this.checkHex14);
            this.Controls.Add(this.checkHex13);
            this.Controls.Add(this.checkHex12);
            this.Controls.Add(this.checkHex11);
            this.Controls.Add(this.checkHex10);
            this.Controls.Add(this.checkHex9);
            this.Controls.Add(this.checkHex8);
            this.Controls.Add(this.checkHex7);
            this.Controls.Add(this.checkHex6);
            this.Controls.Add(this.checkHex5);
            this.Controls.Add(this.checkHex4);
            this.Controls.Add(this.checkHex3);
            this.Controls.Add(this.checkHex2);
            this.Controls.Add(this.checkHex1);
            this.Controls.Add(this.checkHex0);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtSec15);
            this.Controls.Add(this.lblSec15);
            this.Controls.Add(this.txtSec14);
            this.Controls.Add(this.lblSec14);
            this.Controls.Add(this.txtSec13);
            this.Controls.Add(this.lblSec13);
            this.Controls.Add(this.txtSec12);
            this.Controls.Add(this.lblSec12);
            this.Controls.Add(this.txtSec11);
            this.Controls.Add(this.lblSec11);
            this.Controls.Add(this.txtSec10);
            this.Controls.Add(this.lblSec10);
            this.Controls.Add(this.txtSec9);
            this.Controls.Add(this.lblSec9);
            this.Controls.Add(this.txtSec8);
            this.Controls.Add(this.lblSec8);
            this.Controls.Add(this.txtSec7);
            this.Controls.Add(this.lblSec7);
            this.Controls.Add(this.txtSec6);
            this.Controls.Add(this.lblSec6);
            this.Controls.Add(this.txtSec5);
            this.Controls.Add(this.lblSec5);
            this.Controls.Add(this.txtSec4);
            this.Controls.Add(this.lblSec4);
            this.Controls.Add(this.txtSec3);
            this.Controls.Add(this.lblSec3);
            this.Controls.Add(this.txtSec2);
            this.Controls.Add(this.lblSec2);
            this.Controls.Add(this.txtSec1);
            this.Controls.Add(this.lblSec1);
            this.Controls.Add(this.txtSec0);
            this.Controls.Add(this.lblSec0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLoadKey";
            this.Text = "加载密码";
            this.Load += new System.EventHandler(this.FormRoadKey_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

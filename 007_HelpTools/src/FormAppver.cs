/*
 * Lets the user pick one of four editions in a drop-down and stores it in the local setting
 * "appver" as a 1-based number, so the first entry is saved as "1".
 */
using Com.Dalvedex.Common;
using System;
using System.Windows.Forms;

namespace HelpTools
{
    public partial class FormAppver : Form
    {
        public FormAppver()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if(comAppver.SelectedIndex<0)
            {
                MessageBox.Show("请选择一个版本");
                return;
            }
            // Nothing is saved when no entry is selected; saving does not close the form.
            Com.Dalvedex.Common.Settings.SetLocalSettings("appver", (comAppver.SelectedIndex+1).ToString());
        }

        private void FormAppver_Load(object sender, EventArgs e)
        {
            // The default of 1 selects the first entry when no value has been stored yet.
            int selIndex = Com.Dalvedex.Common.Settings.GetLocalSetting<int>("appver",1);
            comAppver.SelectedIndex = selIndex-1;
        }
    }
}

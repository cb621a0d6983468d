/*
 * Turns the user's choice of store structure, store type and extra options into three integer
 * settings and writes them into AlsaTec.exe.Config in the running assembly's folder. On load the
 * form pins itself above other windows. Clicking OK reads the radio buttons and check boxes, maps
 * them to appver, runmode and useweixin, saves the XML and closes the form. Closing the form ends
 * the whole application.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;

using System.Xml;
using System.Runtime.InteropServices;

namespace WelvaLix
{
    public partial class MainForm : Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;

        private System.Windows.Forms.RadioButton IsSingleStore1;
        private System.Windows.Forms.RadioButton IsSingleStore3;
        private System.Windows.Forms.RadioButton IsSingleStore2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton StoreType1;
        private System.Windows.Forms.RadioButton StoreType2;
        private RadioButton StoreType9;
        private RadioButton StoreType10;
        private RadioButton StoreType11;
        private RadioButton StoreType12;
        private RadioButton StoreType3;
        private RadioButton StoreType4;
        private RadioButton StoreType5;
        private RadioButton StoreType6;
        private RadioButton StoreType7;
        private RadioButton StoreType8;
        private RadioButton StoreType13;
        private GroupBox groupBox3;
        private CheckBox Other1;
        private CheckBox Other2;
        private CheckBox Other3;
        private Button btnOK;
        private CheckBox Other4;

        [DllImport("user32.dll")]
        static extern int SetWindowPos(IntPtr hWnd, int hWndInsertAfter,
                    int x, int y, int Width, int Height, int flags);

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // -1 is HWND_TOPMOST, and the flags 0x0002 | 0x0001 are SWP_NOMOVE | SWP_NOSIZE, so
            // the zero position and size are ignored and only the z-order changes.
            int HWND_TOPMOST = -1;
            SetWindowPos(this.Handle, HWND_TOPMOST, 0, 0,
                            0, 0, 0x0002 | 0x0001);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            //通过修改config文件的配置达到修改版本类型的目的
            string _assemblyforder = (new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)).DirectoryName;
            // Adds the trailing separator so that the file name is not fused onto the last folder
            // name.
            if (!_assemblyforder.EndsWith(@"\")) _assemblyforder += @"\";
            string path = _assemblyforder + "AlsaTec.exe.Config";
            int _runmode = 0;
            int AppVer = 2;
            int UseWeiXin = 0;

            // Either chain option forces appver 4 whatever the other boxes say. An independent
            // store gets 3 if Other1 or Other3 is checked, otherwise 2; for example, an
            // independent store with Other3 checked gives 3.
            if (IsSingleStore2.Checked || IsSingleStore3.Checked)
            {
                AppVer = 4;
            }
            else
            {
                if (Other1.Checked || Other3.Checked)
                    AppVer = 3;
                else
                    AppVer = 2;
            }

            if (Other2.Checked) UseWeiXin = 1;

            // Several store types share one runmode; for example, StoreType3 yields 1, the same as
            // StoreType2. Only one button in the group can be checked, and if none is, runmode
            // keeps its initial 0.
            if (StoreType1.Checked)
                _runmode = 0;
            else if (StoreType2.Checked)
                _runmode = 1;
            else if (StoreType3.Checked)
                _runmode = 1;
            else if (StoreType4.Checked)
                _runmode = 12;
            else if (StoreType5.Checked)
                _runmode = 13;
            else if (StoreType6.Checked)
                _runmode = 0;
            else if (StoreType7.Checked)
                _runmode = 1;
            else if (StoreType8.Checked)
                _runmode = 0;
            else if (StoreType9.Checked)
                _runmode = 3;
            else if (StoreType10.Checked)
                _runmode = 3;
            else if (StoreType11.Checked)
                _runmode = 11;
            else if (StoreType12.Checked)
                _runmode = 11;
            else if (StoreType13.Checked)
                _runmode = 11;

            // The back-office-only option overrides whatever runmode the store type chose.
            if (Other4.Checked)
                _runmode = 23;

            XmlDocument xmlDoc = new XmlDocument();
            // Setting the resolver to null stops the load from resolving external DTDs or
            // entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);

            XmlElement rootElem = xmlDoc.DocumentElement;
            XmlNode clientsNode = rootElem.SelectSingleNode("appSettings");

            // Each lookup expects an add element with that key under appSettings. If the section,
            // a key or its value attribute is absent, a null reference is thrown before anything
            // is saved.
            XmlNode childNode3 = clientsNode.SelectSingleNode("add[@key='appver']");
            XmlNode childNode1 = clientsNode.SelectSingleNode("add[@key='runmode']");
            XmlNode childNode2 = clientsNode.SelectSingleNode("add[@key='useweixin']");

            childNode3.Attributes["value"].Value = AppVer.ToString();
            childNode1.Attributes["value"].Value = _runmode.ToString();
            childNode2.Attributes["value"].Value = UseWeiXin.ToString();

            xmlDoc.Save(path);


            this.Close();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the message loop, so closing this form ends the program rather than just hiding
            // the window.
            Application.Exit();
        }
    }
}

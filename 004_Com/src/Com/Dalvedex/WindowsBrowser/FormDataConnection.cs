using System;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Microsoft.Data.SqlClient;

namespace Com.Dalvedex.WindowsBrowser
{
    /// <summary>
    /// Sql server 数据库连接设置（连接不上时由启动窗体打开）
    /// </summary>
    public partial class FormDataConnection : Form
    {
        public FormDataConnection()
        {
            InitializeComponent();
        }

        private void FormDataConnection_Load(object sender, EventArgs e)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Settings.GetLocalSetting<string>("dbconnection", ""));
                txtServer.Text = builder.DataSource;
                txtDataBase.Text = builder.InitialCatalog;
                txtUser.Text = builder.UserID;
                txtPassword.Text = builder.Password;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FormDataConnection 连接串无法解析:" + ex.Message);
            }
        }

        /// <summary>
        /// 测试连接，成功后保存到本机设置dbconnection
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = txtServer.Text.Trim();
            builder.InitialCatalog = txtDataBase.Text.Trim();
            builder.IntegratedSecurity = string.IsNullOrEmpty(txtUser.Text.Trim());
            if (!builder.IntegratedSecurity)
            {
                builder.UserID = txtUser.Text.Trim();
                builder.Password = txtPassword.Text;
            }

            if (!MSSqlHelper.TestConnection(builder.ConnectionString))
            {
                MessageBox.Show(this, "无法连接到指定的Sql server数据库,请检查后重试", this.Text);
                return;
            }
            Settings.SetLocalSettings<string>("dbconnection", builder.ConnectionString);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}

/*
 * Offers maintenance actions for the browser passed in by the caller: reload its page, download
 * base data, or pick a faster DNS connection, and each of these closes the form when it succeeds.
 * Downloading and network optimisation each run on two thread-pool work items. One shows the
 * loading panel and then waits for a fixed number of seconds; the other does the work and posts
 * the result back to the UI thread with BeginInvoke. The worker sets OperationCompleted, which
 * FormClosing reads to decide whether to ask before closing. The "PageSkin" setting picks the
 * button colours when the form loads.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace AlsaTec
{
    public partial class SystemOptionForm : Form
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Com.Dalvedex.Browser.IBrowser CurBrowser { get; set; }

        /// <summary>
        /// Set to true by a worker as soon as its work returns, before the result is shown, so
        /// closing from the result handlers raises no confirmation.
        /// </summary>
        private bool OperationCompleted { get; set; } = false;

        /// <summary>
        /// A skin value of "1" gives the alternate colour. Any other value, including the default
        /// "0", gives the dark colour the designer also uses.
        /// </summary>
        private System.Drawing.Color GetTitleColor
        {
            get
            {
                if (Settings.GetLocalSetting<string>("PageSkin", "0") == "1")
                {
                    return System.Drawing.Color.FromArgb(26, 121, 123);
                }
                else
                {
                    return System.Drawing.Color.FromArgb(56, 72, 89);
                }
            }
        }

        public SystemOptionForm(Com.Dalvedex.Browser.IBrowser browser)
        {
            InitializeComponent();

            this.CurBrowser = browser;
        }

        private void btnFlush_Click(object sender, EventArgs e)
        {
            // Reloads only when both the browser and its control exist; otherwise the click does
            // nothing and the form stays open.
            if (!object.Equals(CurBrowser, null) && !object.Equals(CurBrowser.GetControl(), null))
            {
                CurBrowser.Reload();
                this.OperationCompleted = true;
                this.Close();
            }
        }

        /// <summary>
        /// Invoke shows the panel synchronously on the UI thread, then the loop sleeps one second
        /// per count, so 100 gives about 100 seconds. The loop does not check OperationCompleted.
        /// </summary>
        private void StartProgress(int interval)
        {
            this.Invoke(new MethodInvoker(() => { this.pnlLoading.Visible = true; }));
            for (int i = 0; i < interval; i++)
            {
                System.Threading.Thread.Sleep(1000);
                // 窗口关闭后句柄已销毁：Mono 下 InvokeRequired 仍为 true，BeginInvoke 会抛出异常使程序崩溃
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                    }));
                }
            }
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            // The permission check runs on the UI thread before any thread starts, so a refusal
            // leaves the loading panel hidden.
            if (false == this.CheckDownloadRight())
            {
                return;
            }

            this.lblInfo.Text = "下载基础数据中，请稍候。。。";
            // The two work items are independent, so nothing orders the panel being shown against
            // the download starting.
            ThreadPool.QueueUserWorkItem(o =>
            {
                StartProgress(100);
            }
            );

            ThreadPool.QueueUserWorkItem(o =>
            {
                bool downloadSuccess = Com.Dalvedex.Business.UpdateBaseData.UpdateAll();
                this.OperationCompleted = true;
                // If the form's handle no longer exists, InvokeRequired is false and the result is
                // silently dropped.
                if (this.InvokeRequired == true)
                {
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        if (downloadSuccess == true)
                        {
                            this.lblInfo.Text = "下载基础数据成功";
                            MessageBox.Show("下载基础数据成功！\r\n如发现新加载的数据未被应用，请重新打开营业重试！");
                            this.Close();
                        }
                        else
                        {
                            MessageBox.Show("下载基础数据失败！");
                            // Hiding the panel on failure lets the user retry or exit;
                            // OperationCompleted is already true, so exiting raises no prompt.
                            this.pnlLoading.Visible = false;
                        }
                    })
                    );
                }
            }
            );
        }

        /// <summary>
        /// Requires both a local and an online login, then the FastPay_DownloadBaseData right for
        /// the current user; each failure shows its own message and returns false.
        /// </summary>
        private bool CheckDownloadRight()
        {
            if (UserManager.IsLogin == false || UserManager.IsLoginOnLine == false)
            {
                MessageBox.Show("请先操作在线登录!");
                return false;
            }
            if (BaseDataHandler.Instance.HasRight(UserManager.CurrentUser, E_SYSTEM_RIGHT.FastPay_DownloadBaseData) == false)
            {
                MessageBox.Show("登录用户无下载数据权限!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same two-thread pattern as the download, with a 10-second wait and no permission check.
        /// </summary>
        private void btnWebOptimize_Click(object sender, EventArgs e)
        {
            this.lblInfo.Text = "网络优化中，请稍候。。。";
            ThreadPool.QueueUserWorkItem(o =>
            {
                StartProgress(10);
            }
            );

            ThreadPool.QueueUserWorkItem(o =>
            {
                bool downloadSuccess = TcpSpeedTestTool.SetFastestWebConnectDns();
                this.OperationCompleted = true;
                if (this.InvokeRequired == true)
                {
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        if (downloadSuccess == true)
                        {
                            this.lblInfo.Text = "网络优化成功";
                            MessageBox.Show("网络优化成功！");
                            // Uploads the log only when now is more than 10 minutes past the
                            // stored LastImproveWebTime. For example, stored 10:00 and now 10:05
                            // means no upload, while 10:11 means upload. A missing value defaults
                            // to yesterday's date, so the first success always uploads.
                            if (DateTime.Now.CompareTo(Convert.ToDateTime(Settings.GetLocalParamValue("LastImproveWebTime", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))).AddMinutes(10)) > 0)
                            {
                                ThreadPool.QueueUserWorkItem(t =>
                                {
                                    // Runs on its own pool thread so the upload does not delay
                                    // closing the form.
                                    Log.UploadLog(DateTime.Now);
                                }
                                );
                            }
                            // Written after the comparison, in a format Convert.ToDateTime can
                            // parse back on the next run.
                            Settings.SetLocalParam("LastImproveWebTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                            this.Close();
                        }
                        else
                        {
                            MessageBox.Show("网络优化失败！");
                            this.pnlLoading.Visible = false;
                        }
                    })
                    );
                }
            }
            );
        }
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void SystemOptionForm_Load(object sender, EventArgs e)
        {
            // Overrides the designer colours with the skin-dependent ones.
            this.btnDownload.BackColor = GetTitleColor;
            this.btnFlush.BackColor = GetTitleColor;
            this.btnWebOptimize.BackColor = GetTitleColor;
            if (Settings.GetLocalSetting<string>("PageSkin", "0") == "1")
            {
                this.btnExit.BackColor = System.Drawing.Color.FromArgb(51, 74, 72);
            }
            else
            {
                this.btnExit.BackColor = System.Drawing.Color.FromArgb(235, 101, 26);
            }
        }

        private void SystemOptionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Prompts only while the loading panel is visible and the worker has not finished; the
            // refresh path never shows the panel.
            if (this.pnlLoading.Visible == true && this.OperationCompleted == false)
            {
                if (MessageBox.Show("操作还没有完成，确定要退出吗？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    // Cancelling keeps the form open, and the queued work continues.
                    e.Cancel = true;
                }
            }
        }
    }
}

/*
 * Runs a setup wizard that checks which prerequisites are already present and starts the installer
 * for the first one that is missing. InitStatus builds a seven-slot status map from the OS
 * version, registry keys and WMI hotfix queries. It stores the map in Actions and mirrors it onto
 * the check boxes. btnStart_Click walks Actions in a fixed order and starts only one installer per
 * click, while each per-step button starts its own installer directly. timer1 reruns InitStatus
 * every 4000 ms on a new thread, so the check boxes and the next step follow installations as they
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using TalteZo.Properties;
namespace TalteZo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Status per step index 0 to 6, where true means the step counts as done and
        /// btnStart_Click skips it. In every branch of InitStatus, slot 6 keeps its initial false,
        /// so btnStart_Click reaches InstallDalvedex once slots 0 to 5 are all true.
        /// </summary>
        Dictionary<int, bool> Actions = new Dictionary<int, bool>();
        public Form1()
        {
            InitializeComponent();
            // Needed because timer1_Tick runs InitStatus on a worker thread, and that method sets
            // Checked on the form's check boxes.
            CheckForIllegalCrossThreadCalls = false;//不检查跨线程调用是否合法(因为.net 2.0以后加强了安全机制,不允许在winform中跨线程更新ui)
            // The first status pass runs synchronously, so for OS major version 6 and above
            // Actions is filled before btnStart is enabled and the timer starts.
            InitStatus();
            this.btnStart.Enabled = true;
            timer1.Start();
        }

        /// <summary>
        /// Rebuilds the status map from scratch on every call. For example, version 6.2 or 10.0
        /// takes the first branch and 6.1 takes the second. Version 6.0 matches neither branch, so
        /// all seven slots stay false.
        /// </summary>
        private void InitStatus()
        {
            Dictionary<int, bool> StatusDictionary = new Dictionary<int, bool>();
            // All seven slots are preset to false, so any slot a branch does not assign reads as
            // not done.
            for (int i = 0; i < 7; i++)
            {
                StatusDictionary.Add(i, false);
            }
            if(Environment.OSVersion.Version.Major<6)
            {
                MessageBox.Show("系统不支持Windows7以下版本的操作系统！");
                btnStart.Enabled=false;
            }
            else
            {
                // && binds tighter than ||, so this reads as (major 6 with minor above 1) or major
                // above 6.
                if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1 || Environment.OSVersion.Version.Major > 6)
                {
                    // On these systems steps 0 to 3 are treated as done without any check.
                    for (int i = 0; i < 4; i++)
                    {
                        StatusDictionary[i] = true;
                    }
                    // In this branch slots 4 and 5 hold the .NET Framework and SQL Server checks,
                    // not the KB3063858 and WebView2 checks used for 6.1.
                    StatusDictionary[4] = IsDotNetFramework48Installed();
                    StatusDictionary[5] = IsSQLInstalled();
                }
                else if(Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                {
                    StatusDictionary[0] = IsSP1Installed();
                    StatusDictionary[1] = IsKB2533552Installed();
                    StatusDictionary[2] = IsKB4474419Installed();
                    // Slot 3 copies slot 2, so the certificate step and KB4474419 are considered
                    // done or missing together, matching InstallCer, which handles both.
                    StatusDictionary[3] = StatusDictionary[2];
                    StatusDictionary[4] = IsKB3063858Installed();
                    StatusDictionary[5] = IsWebView2Installed();
                }
                // The whole map is swapped in a single reference assignment, so btnStart_Click on
                // the UI thread reads either the previous map or the new one.
                Actions = StatusDictionary;
                // The check boxes are disabled in the designer and only display the status.
                chkkb976932.Checked = Actions[0];
                chkkb2533552.Checked = Actions[1];
                cheCer.Checked = Actions[2];
                chkkb4474419.Checked = Actions[3];
                cheKB3063858.Checked = Actions[4];
                chkWebView2.Checked = Actions[5];
                chkDalvedex.Checked = Actions[6];
            }
        }
        /// <summary>
        /// Treats any build number above 7600 as SP1 present. For example, 7601 returns true and
        /// 7600 returns false. A missing registry key also returns false.
        /// </summary>
        private bool IsSP1Installed()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                if (key != null)
                {
                    int currentBuildNumber = int.Parse(key.GetValue("CurrentBuildNumber").ToString());

                    return currentBuildNumber > 7600;
                }
            }
            return false;
        }

        /// <summary>
        /// Enumerates every hotfix from WMI Win32_QuickFixEngineering and looks for an exact,
        /// case-sensitive ID match. It stops at the first hit and returns false if the ID is never
        /// found.
        /// </summary>
        private bool IsKB2533552Installed()
        {
            bool isInstalled = false;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering");

            foreach (ManagementObject obj in searcher.Get())
            {
                string hotFixID = obj.GetPropertyValue("HotFixID").ToString();

                if (hotFixID == "KB2533552")
                {
                    isInstalled = true;
                    break;
                }
            }

            return isInstalled;
        }

        /// <summary>
        /// Same WMI scan as IsKB2533552Installed, matching KB4474419 instead.
        /// </summary>
        private bool IsKB4474419Installed()
        {
            bool isInstalled = false;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering");

            foreach (ManagementObject obj in searcher.Get())
            {
                string hotFixID = obj.GetPropertyValue("HotFixID").ToString();

                if (hotFixID == "KB4474419")
                {
                    isInstalled = true;
                    break;
                }
            }

            return isInstalled;
        }

        /// <summary>
        /// Same WMI scan as IsKB2533552Installed, matching KB3063858 instead.
        /// </summary>
        private bool IsKB3063858Installed()
        {
            bool isInstalled = false;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering");

            foreach (ManagementObject obj in searcher.Get())
            {
                string hotFixID = obj.GetPropertyValue("HotFixID").ToString();

                if (hotFixID == "KB3063858")
                {
                    isInstalled = true;
                    break;
                }
            }

            return isInstalled;
        }

        /// <summary>
        /// The existence of this key under WOW6432Node alone counts as installed, and no value
        /// inside it is read.
        /// </summary>
        private bool IsWebView2Installed()
        {
            bool isInstalled = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
            {
                if (key != null)
                {
                    isInstalled = true;
                }
            }

            return isInstalled;
        }

        /// <summary>
        /// Reads the Release value under the NDP v4 Full key. For example, 528040 or higher returns
        /// true and 461808 returns false. Any exception, such as the cast failing on a non-integer
        /// value, falls through to false.
        /// </summary>
        private bool IsDotNetFramework48Installed()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    if (key != null && key.GetValue("Release") != null)
                    {
                        int releaseKey = (int)key.GetValue("Release");

                        if (releaseKey >= 528040)
                            return true;
                    }
                }
            }
            catch (Exception)
            {
                // Ignore the exception
            }

            return false;
        }

        /// <summary>
        /// Only the existence of the key is tested; its contents are not read.
        /// </summary>
        private bool IsSQLInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSSQLServer\MSSQLServer\CurrentVersion"))
            {
                if (key != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reflects the pointer size of the running process, not of the OS, so a 32-bit process on
        /// 64-bit Windows also picks the x86 packages.
        /// </summary>
        private bool IsOS32
        {
            get
            {
                return IntPtr.Size == 4;
            }
        }

        /// <summary>
        /// Starts the installer for the first false slot, checking in the order 0, 1, 2 or 3, 4, 5,
        /// and otherwise runs step 6. For example, with slots 0 and 1 true and slot 2 false,
        /// InstallCer runs. Each click starts only one installer; the timer refresh then moves the
        /// wizard to the next step.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if(Actions[0]==false)
            {
                InstallSP1();
                return;
            }
            else if(Actions[1]==false)
            {
                InstallKB2533552();
                return;
            }
            else if(Actions[2]==false||Actions[3]==false)
            {
                InstallCer();
                return;
            }
            else if(Actions[4]==false)
            {
                InstallKB3063858();
                return;
            }
            else if(Actions[5]==false)
            {
                InstallWebView2();
                return;
            }
            else
            {
                InstallDalvedex();
                return;
            }
        }

        private void InstallSP1()
        {
            // The SP1 package is an executable started directly with its own unattended and
            // prompt-restart switches.
            string patchPath = IsOS32 ? "Patchs\\windows6.1-kb976932-x86.exe" : "Patchs\\windows6.1-kb976932-x64.exe";
            Process windows6_1_kb976932 = new Process
            {
                StartInfo = new ProcessStartInfo(patchPath, "/unattend /promptrestart")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };
            windows6_1_kb976932.Start();
        }

        private void InstallKB2533552()
        {
            // .msu packages are not executables, so the package path is passed as the argument to
            // wusa.exe.
            string patchPath = IsOS32 ? "Patchs\\windows6.1-kb2533552-x86.msu" : "Patchs\\windows6.1-kb2533552-x64.msu";
            Process windows6_1_kb2533552 = new Process
            {
                StartInfo = new ProcessStartInfo("wusa.exe", patchPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };
            windows6_1_kb2533552.Start();
        }

        private void InstallCer()
        {
            // The message box blocks until the user confirms, so the certificate opens only after
            // the instruction has been read.
            MessageBox.Show("请在弹出界面中点击安装证书，然后确定");
            string cerPath = "Patchs\\MicrosoftRootCertificateAuthority2011.cer";
            // UseShellExecute is left at its default, which on .NET Framework is true, so the .cer
            // file opens in its registered handler.
            Process MicrosoftRootCertificateAuthority2011 = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = cerPath,
                }

            };
            MicrosoftRootCertificateAuthority2011.Start();
            // Starts KB4474419 right away without waiting for the certificate window to close.
            InstallB4474419();
        }

        private void  InstallB4474419()
        {
            string patchPath = IsOS32 ? "Patchs\\windows6.1-kb4474419-x86.msu" : "Patchs\\windows6.1-kb4474419-x64.msu";
            Process windows6_1_kb4474419 = new Process
            {
                StartInfo = new ProcessStartInfo("wusa.exe", patchPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };
            windows6_1_kb4474419.Start();
        }

        private void InstallKB3063858()
        {
            string patchPath = IsOS32 ? "Patchs\\Windows6.1-KB3063858-x86.msu" : "Patchs\\Windows6.1-KB3063858-x64.msu";
            Process Windows6_1_KB3063858 = new Process
            {
                StartInfo = new ProcessStartInfo("wusa.exe", patchPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };
            Windows6_1_KB3063858.Start();
        }

        private void InstallWebView2()
        {
            string webView2Path = IsOS32 ? "Patchs\\MicrosoftEdgeWebView2RuntimeInstallerX86-109.exe" : "Patchs\\MicrosoftEdgeWebView2RuntimeInstallerX64-109.exe";
            Process MicrosoftEdgeWebView2Runtime = new Process
            {
                StartInfo = new ProcessStartInfo(webView2Path)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };
            MicrosoftEdgeWebView2Runtime.Start();
        }

        /// <summary>
        /// Starts the full .NET installer with /passive /promptrestart, then attaches an Exited
        /// handler that runs the CHS language pack installer quietly with /q.
        /// </summary>
        private void InstallDotNetFramework48()
        {
            string sqlPath = "DotNetFX48\\NDP48-x86-x64-AllOS-ENU.exe";

            Process sqlInstallation = new Process
            {
                StartInfo = new ProcessStartInfo(sqlPath, "/passive /promptrestart")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };

            sqlInstallation.Start();
            sqlInstallation.Exited += (sender, e) =>
            {
                string langPath = "DotNetFX48\\NDP48-x86-x64-AllOS-CHS.exe";

                Process langInstallation = new Process
                {
                    StartInfo = new ProcessStartInfo(langPath, "/q")
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                    }
                };

                langInstallation.Start();
            };
        }

            
        private void InstallSQLServer()
        {
            // Runs the SQL Express installer matching the process bitness, installing the
            // MSSQLSERVER instance quietly under the LOCAL SERVICE account with the listed
            // features.
            string sqlPath = IsOS32 ? "SqlExpress2008\\SQLEXPR32_x86_CHS.EXE" : "SqlExpress2008\\SQLEXPR_x64_CHS.EXE";
            // Start the SQL installation process
            Process sqlInstallation = new Process
            {
                StartInfo = new ProcessStartInfo(sqlPath, "/QUIETSIMPLE /ACTION=install /SQLSVCACCOUNT=\"NT AUTHORITY\\LOCAL SERVICE\" /SQLSYSADMINACCOUNTS=\"Administrator\" /FEATURES=SQLEngine,AS,IS,Tools /INSTANCENAME=MSSQLSERVER /IACCEPTSQLSERVERLICENSETERMS")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };

            sqlInstallation.Start();
        }

        private void InstallDalvedex()
        {
            // Start the Dalvedex installation process
            Process setup = new Process
            {
                StartInfo = new ProcessStartInfo("setup.exe")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                }
            };

            setup.Start();
            // Form1 is the form passed to Application.Run, so closing it ends the wizard right
            // after setup.exe is launched.
            Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick starts a new thread, so the WMI and registry checks do not block the UI
            // thread. Ticks do not wait for earlier threads to finish.
            Thread thread = new Thread(InitStatus);
            thread.Start();
        }

        /// <summary>
        /// The per-step buttons bypass the ordering in btnStart_Click and start their installer
        /// whatever Actions holds.
        /// </summary>
        private void btnInstallSP1_Click(object sender, EventArgs e)
        {
            InstallSP1();
        }

        private void btnInstallKB2533552_Click(object sender, EventArgs e)
        {
            InstallKB2533552();
        }

        private void btnImportCert_Click(object sender, EventArgs e)
        {
            InstallCer();
        }

        private void btnInstallkb4474419_Click(object sender, EventArgs e)
        {
            // Installs only KB4474419 and skips the certificate import that InstallCer performs
            // first.
            InstallB4474419();
        }

        private void btnInstallKB3063858_Click(object sender, EventArgs e)
        {
            InstallKB3063858();
        }

        private void btnInstallWebView2_Click(object sender, EventArgs e)
        {
            InstallWebView2();
        }

        private void btnInstallDalvedex_Click(object sender, EventArgs e)
        {
            InstallDalvedex();
        }
    }
}

/*
 * Runs the tray-resident client that downloads and applies upgrade packages for the locally
 * installed service. On load it checks the installation and first asks whether this upgrader
 * itself needs replacing. If not, it reconciles the locally stored upgrade bill with the server's
 * copy, and SelectUpgradeFlow then moves the UI and the bill through its numeric status: 1 lets
 * the user start a download, 2 downloads, 3 means the package is present, 4 upgrades, 5 is
 * finished and 6 is a failed upgrade. The bill, the server's answer and the upgrading flag are
 * static fields that every step reads and rewrites, and UpgradeHandle reports its outcome back
 * through event handlers here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DALLALIN.RMS.UpgradeClient.Models;
using static DALLALIN.RMS.UpgradeClient.Models.Enums;

namespace DALLALIN.RMS.UpgradeClient
{
    public partial class frmUpgrade : Form
    {
        /// <summary>
        /// The upgrader's own version, which UpgradeRequest.CheckUpgradeProgram uses to decide
        /// whether a newer upgrader must be fetched before any service upgrade.
        /// </summary>
        const string CurrentProgramVersion = "3.0";
        /// <summary>
        /// Set only by SetUser. Zero means nobody is logged in for IsLogin, and PreBeginDown passes
        /// it to UpgradeBill.UpdateBillStatus.
        /// </summary>
        private static int _loginUserId = 0;

        /// <summary>
        /// Local record of the bill being worked on. Null means there is nothing to upgrade, and
        /// CheckBillStatus sets it to null whenever the server side rules the bill out.
        /// </summary>
        private static AutoUpgradeBillInfo _currentUpgradeBill = null;
        /// <summary>
        /// Latest server answer for the bill. BeginDown reads the package address from it, and
        /// BeginUpgrade compares its main and source versions.
        /// </summary>
        private static UpdateBillDTO _serviceUpgradeInfo = null;
        /// <summary>
        /// Entries in "start,end" clock-time form, parsed by ServiceCanUpgrade.
        /// </summary>
        private static List<string> _notAllowTimeSpanForServiceUpgrade = new List<string>();

        /// <summary>
        /// When false, closing the window only hides it to the tray. UpdateUpgradeProgram sets it
        /// before restarting.
        /// </summary>
        static bool needExit = false;
        /// <summary>
        /// True between Upgrading and the first UpgradeHandle callback. While it is set, the tray
        /// Exit item refuses to quit.
        /// </summary>
        static bool isUpgrading = false;
        public frmUpgrade()
        {
            InitializeComponent();
            this.MaximizeBox = false;
        }

        /// <summary>
        /// Sets up the tray icon, then continues on a worker task. The installation check and
        /// header are marshalled to the UI thread with Invoke, and the self-update check must
        /// finish before the service upgrade check runs.
        /// </summary>
        private void frmUpgrade_Load(object sender, EventArgs e)
        {
            UpgradeLogUpload.StartUploadLog();
            notifyIcon1.Visible = true;
            Task.Factory.StartNew(() =>
            {
                //检查安装的程序是否符合升级条件
                this.Invoke(new Action(() =>
                {
                    // CheckRMS must run before ShowRMSInfo, because it loads the shop
                    // configuration key that the RMSDbUtil getters rely on.
                    CheckRMS();
                    ShowRMSInfo();
                }));
                LogUtil.Info("开始下载");
                var url = UpgradeRequest.CheckUpgradeProgram(CurrentProgramVersion);
                LogUtil.Info("升级包地址："+url);
                // A non-empty address means a newer upgrader exists. The method returns after
                // self-updating, because that path restarts or exits the process instead of
                // checking bills.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    LogUtil.Info("开始下载升级包");
                    UpdateUpgradeProgram(url);
                    return;
                }
                //检查是否有版本要升级
                CheckUpgrade();
            });
        }

        //显示当前版本及商家信息
        void ShowRMSInfo()
        {
            // Fills the header from the database and points HttpRequestUtil at the API run flag
            // and main version.
            this.lblShopName.Text = RMSDbUtil.GetShopName();
            this.lblVersion.Text = RMSDbUtil.GetMainCurrentVersion();
            string subVer = RMSDbUtil.GetSubVersion();
            HttpRequestUtil.SetHttpRequestUtil(RMSDbUtil.GetApiRunFlag(), RMSDbUtil.GetMainCurrentVersion());
            // The sub-version is shown only when it is longer than four characters. For example,
            // main "6.0" with sub-version "12345" displays "6.0(12345)", while a three-character
            // sub-version is ignored.
            if (!string.IsNullOrWhiteSpace(subVer) && subVer.Length > 4)
            {
                this.lblVersion.Text += "(" + subVer + ")";
            }
        }

        /// <summary>
        /// Ends the process with a message box if no local connection string exists, if the shop is
        /// unregistered or has no name or code, or if any database call throws.
        /// </summary>
        void CheckRMS()
        {
            if (string.IsNullOrWhiteSpace(RMSDbUtil.GetLocalHostConntectionString()))
            {
                MessageBox.Show("未检测到有安装服务", "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Exit();
            }
            try
            {
                // Must precede IsRegistered and the name and code getters, which depend on the
                // loaded configuration.
                RMSDbUtil.InitShopConfigInfo();//得到shoponfigKey值 后续方法需要
                if (!RMSDbUtil.IsRegistered() || string.IsNullOrWhiteSpace(RMSDbUtil.GetShopName()) || string.IsNullOrWhiteSpace(RMSDbUtil.GetShopCode()))
                {
                    MessageBox.Show("请先注册登记", "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Exit();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("获取数据错误", ex);
                System.Windows.Forms.MessageBox.Show("无法连接到对应的数据库", "错误！", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                this.Exit();
            }
        }

        /// <summary>
        /// Shows "no upgrade available" and locks the download panel.
        /// </summary>
        void SetNoUpdateVersion()
        {
            this.lblVersionTip.Text = "无可用升级版本";
            this.pnlDown.Enabled = false;
        }

        /// <summary>
        /// Restores the window from the tray and leaves the tray icon showing.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
            this.notifyIcon1.Visible = true;
        }

        /// <summary>
        /// Cancels every close request unless needExit is set, so the window's close box only hides
        /// the form to the tray. Real shutdown goes through Exit, which kills the process instead.
        /// </summary>
        private void frmUpgrade_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!needExit)
            {
                e.Cancel = true;
                this.Hide();
                notifyIcon1.Visible = true;
            }
        }

        /// <summary>
        /// Same restore as the double-click handler, but this one hides the tray icon while the
        /// window is visible.
        /// </summary>
        private void tsmiShowForm_Click(object sender, EventArgs e)
        {
            this.Show();

            this.WindowState = FormWindowState.Normal;
            this.Activate();
            notifyIcon1.Visible = false;
        }

        private void tsmiExit_Click(object sender, EventArgs e)
        {
            // Quitting halfway through UpgradeHandle's work is refused until one of its callbacks
            // clears the flag.
            if (isUpgrading)
            {
                MessageBox.Show("正在升级，不能退出升级程序！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.Exit();
        }


        /// <summary>
        /// Hides the window when it is minimized, so it survives only as the tray icon.
        /// </summary>
        private void frmUpgrade_Deactivate(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Saves the auto-run choice to the bill record at once. Turning it on asks for
        /// confirmation, and declining unchecks the box, which raises this handler again and stores
        /// 0. Code that sets Checked, as SelectUpgradeFlow and PreBeginDown do, also raises this
        /// handler when the value changes.
        /// </summary>
        private void chkAutoRun_CheckedChanged(object sender, EventArgs e)
        {
            if (_currentUpgradeBill != null)
            {
                _currentUpgradeBill.DownCompleteRun = this.chkAutoRun.Checked ? 1 : 0;
                UpgradeBill.UpdateBillDownCompleteRun(_currentUpgradeBill.UpgradeBillId, this.chkAutoRun.Checked);
                if (this.chkAutoRun.Checked)
                {
                    if (ShowExitPOSTip() != DialogResult.OK)
                    {
                        this.chkAutoRun.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// The button caption selects the action. "开始升级" (start upgrade) runs the upgrade, and any
        /// other caption starts a download. A manual upgrade without auto-run first asks for
        /// confirmation through the exit dialog.
        /// </summary>
        private void btnBeginDown_Click(object sender, EventArgs e)
        {
            if (this.CheckIsLogined())
            {
                if (this.btnBeginDown.Text == "开始升级")
                {
                    if (!this.chkAutoRun.Checked)
                    {
                        if (this.ShowExitPOSTip() != DialogResult.OK) { return; }
                    }
                    this.BeginUpgrade();
                }
                else
                {
                    this.BeginDown();
                }
            }
        }

        /// <summary>
        /// Always returns true, so the button handler never blocks on login.
        /// </summary>
        bool CheckIsLogined()
        {
            return true;
        }

        private DialogResult ShowExitPOSTip()
        {
            // Modal confirmation dialog, whose result gates starting an upgrade. It is disposed
            // after it closes.
            using (var frm = new frmConfrimExitClient())
            {
                return frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Hides the tray icon first so no stale icon is left behind, then stops the message loop
        /// and kills the current process.
        /// </summary>
        void Exit()
        {
            notifyIcon1.Visible = false;
            Application.ExitThread();
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
        }

        /// <summary>
        /// 检查是否可升级
        /// </summary>
        void CheckUpgrade()
        {
            // The task body goes through three stages: it reuses a local bill if the server still
            // confirms it, otherwise it adopts a new server bill, and in every case, even after an
            // exception, it ends in SelectUpgradeFlow.
            this.lblVersionTip.Text = "正在检测更新...请稍候...";
            this.pnlDown.Enabled = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _notAllowTimeSpanForServiceUpgrade = UpgradeRequest.GetNowAllowTimeSpanForServiceUpgrade();
                    _currentUpgradeBill = UpgradeBill.GetCurrentUpgradeInfo();
                    if (_currentUpgradeBill != null)
                    {
                        // An existing local bill is checked against the server first.
                        // CheckBillStatus may clear _currentUpgradeBill, which sends control on to
                        // the online lookup below.
                        _serviceUpgradeInfo = UpgradeRequest.CheckUpgradeBill(_currentUpgradeBill.BillId);//优先检查已存在的单据
                        CheckBillStatus(_serviceUpgradeInfo);
                    }

                    if (_currentUpgradeBill == null)//从线上检查可升级的单据
                    {
                        _serviceUpgradeInfo = UpgradeRequest.CheckCanUpgrade();
                        // A server bill whose offline status is 5 is skipped. A new local record
                        // is created only if no local copy exists or the copy is not already at
                        // status 5.
                        if (_serviceUpgradeInfo != null && _serviceUpgradeInfo.OfflineUpgradeStatus != 5)
                        {
                            var oldBillInfo = UpgradeBill.GetUpgradeBillInfo(_serviceUpgradeInfo.BillId);
                            if (oldBillInfo == null || oldBillInfo.UpgradeStatus != 5)
                            {
                                UpgradeBill.CreateUpgradeInfo(_serviceUpgradeInfo);
                                _currentUpgradeBill = UpgradeBill.GetCurrentUpgradeInfo();
                                CheckBillStatus(_serviceUpgradeInfo);
                            }
                            else//重复执行的单据
                            {
                                // The server is offering a bill that is already at status 5
                                // locally, so the existing record is rewritten to status 5 and no
                                // new record is made.
                                UpgradeBill.UpdateBillStatus(oldBillInfo.UpgradeBillId, oldBillInfo.BillId, Models.Enums.OfflineUpgradeStatus.Status5, string.Empty);
                            }
                        }
                    }
                    if (_currentUpgradeBill == null)
                    {
                        SetNoUpdateVersion();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Error("检测升级出错！", ex);
                    this.lblVersionTip.Text = "检测升级出错！";
                    this.AddLog("检测升级出错！" + ex.Message, false);
                }
                // Runs after both success and failure. It returns at once when no bill or no
                // server answer is available.
                this.SelectUpgradeFlow();
            });
        }

        /// <summary>
        /// Shows the upgrader-download dialog on the UI thread. On OK it sets needExit so the form
        /// may close, releases Program.mutex and restarts the application. Any other result exits
        /// the process.
        /// </summary>
        void UpdateUpgradeProgram(string url)
        {
            this.Invoke(new Action(() =>
            {
                using (var f = new frmDownUpgradeProgram(url))
                {
                    if (DialogResult.OK == f.ShowDialog(this))
                    {
                        needExit = true;
                        Program.mutex.ReleaseMutex();
                        Application.Restart();
                        Application.Exit();
                    }
                    else
                    {
                        this.Exit(); return;
                    }
                }
            }));
        }

        /// <summary>
        /// Brings the local bill into line with the server answer and writes each change through
        /// UpgradeBill. A missing server bill, a bill status of 1, 4 or 5, or an offline status of
        /// 100 cancels the local bill and nulls the field. An offline status of 101 resets the bill
        /// to status 1.
        /// </summary>
        static void CheckBillStatus(UpdateBillDTO serviceUpgradeInfo)
        {
            if (_currentUpgradeBill == null)
            {
                return;
            }
            if (serviceUpgradeInfo == null)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Cancel, "找不到IDC的升级单据，升级失败！");
                _currentUpgradeBill = null;
                return;
            }
            if (serviceUpgradeInfo.BillStatus == 4 || serviceUpgradeInfo.BillStatus == 5 || serviceUpgradeInfo.BillStatus == 1)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Cancel, "线上升级单状态不在可升级范围");
                _currentUpgradeBill = null;
                return;
            }
            if (serviceUpgradeInfo.OfflineUpgradeStatus == 101)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status1, "");
                _currentUpgradeBill.UpgradeStatus = 1;
            }
            else if (serviceUpgradeInfo.OfflineUpgradeStatus == 100)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Cancel, "线上已取消");
                _currentUpgradeBill = null;
            }
            else if (serviceUpgradeInfo.OfflineUpgradeStatus != _currentUpgradeBill.UpgradeStatus)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, (OfflineUpgradeStatus)_currentUpgradeBill.UpgradeStatus, "");
            }

            if (_currentUpgradeBill != null)
            {
                // If the package MD5 or any version differs from the server, the stored package no
                // longer matches. The bill returns to status 1 with the server's values copied in,
                // so it is downloaded again.
                if (serviceUpgradeInfo.UpgradePackerMd5 != _currentUpgradeBill.UpgradePackerMd5
                    || serviceUpgradeInfo.SourceMainVersion != _currentUpgradeBill.SourceVersion
                    || serviceUpgradeInfo.MainVersion != _currentUpgradeBill.DestinationVersion
                    || serviceUpgradeInfo.SubVersion != _currentUpgradeBill.DestinationSubVersion)
                {
                    UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status1, "");
                    UpgradeBill.UpdateBillInfo(_currentUpgradeBill.UpgradeBillId, serviceUpgradeInfo.SourceMainVersion, serviceUpgradeInfo.MainVersion, serviceUpgradeInfo.SubVersion, serviceUpgradeInfo.UpgradePackerMd5);
                    _currentUpgradeBill.UpgradeStatus = 1;
                    _currentUpgradeBill.SourceVersion = serviceUpgradeInfo.SourceMainVersion;
                    _currentUpgradeBill.DestinationVersion = serviceUpgradeInfo.MainVersion;
                    _currentUpgradeBill.DestinationSubVersion = serviceUpgradeInfo.SubVersion;
                    _currentUpgradeBill.UpgradePackerMd5 = serviceUpgradeInfo.UpgradePackerMd5;
                    //重新插入现在的版本号及升级MD5
                }

                // A bill found at status 4 is dropped back to status 3. SelectUpgradeFlow then
                // restarts the upgrade from "downloaded" and does not treat the bill as still
                // running.
                if (_currentUpgradeBill.UpgradeStatus == 4)
                {
                    UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status3, "");
                    _currentUpgradeBill.UpgradeStatus = 3;
                }
            }
        }

        /// <summary>
        /// Drives the UI from the bill status. Several branches go on to start work themselves:
        /// status 2 downloads, status 3 with auto-run and status 4 upgrade, and status 5 refreshes
        /// the header and checks for the next bill.
        /// </summary>
        void SelectUpgradeFlow()
        {
            if (_currentUpgradeBill == null || _serviceUpgradeInfo == null)
            {
                return;
            }
            // A service update status of 2 locks the panel and shows the server's message, or a
            // default text when the message is blank, before any bill status is considered.
            if (_serviceUpgradeInfo.ServiceUpdateStatus == 2)
            {
                this.pnlDown.Enabled = false;
                if (!string.IsNullOrWhiteSpace(_serviceUpgradeInfo.ServiceMsg))
                {
                    this.lblVersionTip.Text = _serviceUpgradeInfo.ServiceMsg;
                }
                else
                {
                    this.lblVersionTip.Text = "线上升级错误，等待处理";
                }
                return;
            }
            this.lblVersionTip.Text = "可用升级版本：" + _currentUpgradeBill.DestinationVersion;
            if (!string.IsNullOrWhiteSpace(_currentUpgradeBill.DestinationSubVersion))
            {
                this.lblVersionTip.Text += "(" + _currentUpgradeBill.DestinationSubVersion + ")";
            }

            // Status 1 only enables the panel and leaves the download to the button.
            if (_currentUpgradeBill.UpgradeStatus == 1)
            {
                this.lblProcss.Visible = false;
                this.pnlDown.Enabled = true;
            }
            else if (_currentUpgradeBill.UpgradeStatus == 2)//OfflineUpgradeStatus.Status2  下载中
            {
                PreBeginDown();
            }
            else if (_currentUpgradeBill.UpgradeStatus == 3)//下载完成
            {
                this.chkAutoRun.Enabled = false;
                // The stored DownCompleteRun value decides between upgrading at once and waiting
                // for the button. The check box is disabled here, so the user cannot change the
                // choice at this stage.
                this.chkAutoRun.Checked = _currentUpgradeBill.DownCompleteRun == 1;
                if (this.chkAutoRun.Checked)
                {
                    this.BeginUpgrade();
                }
                else
                {
                    this.SetBeginUpgradeUI();
                }
            }
            else if (_currentUpgradeBill.UpgradeStatus == 4)//OfflineUpgradeStatus.Status4   升级中,升级前会转成OfflineUpgradeStatus.Status3，但防止数据出错
            {
                this.BeginUpgrade();
            }
            else if (_currentUpgradeBill.UpgradeStatus == 6)//OfflineUpgradeStatus.Status6    升级出错
            {
                this.pnlDown.Enabled = true;
                this.btnBeginDown.Text = "开始升级";
                this.lblVersionTip.Text += "\r\n上次升级错误，请重试";
            }
            else if (_currentUpgradeBill.UpgradeStatus == 5)//升级完成  OfflineUpgradeStatus.Status5
            {
                // The bill is finished, so the panel is reset for a new download and CheckUpgrade
                // searches again for a further bill.
                ResetDownPanel();
                ShowRMSInfo();
                CheckUpgrade();
            }
        }

        /// <summary>
        /// Leaves the panel ready for a manual "开始升级" click once the package is on disk.
        /// </summary>
        void SetBeginUpgradeUI()
        {
            this.lblProcss.Text = "升级包下载完成！";
            this.btnBeginDown.Text = "开始升级";
            this.btnBeginDown.Enabled = true;
            this.pnlDown.Enabled = true;
            this.chkAutoRun.Enabled = false;
        }
        /// <summary>
        /// Returns the panel to its "开始下载" (start download) state, with the progress label hidden.
        /// </summary>
        void ResetDownPanel()
        {
            this.pnlDown.Enabled = true;
            this.lblProcss.Visible = false;

            this.btnBeginDown.Enabled = true;
            this.chkAutoRun.Enabled = true;


            this.btnBeginDown.Text = "开始下载";
        }
        /// <summary>
        /// 准备下载
        /// </summary>
        void PreBeginDown()
        {
            // Writes status 2 to the record only if the bill is not already at 2. It passes the
            // login user id through an UpdateBillStatus overload, then applies the stored auto-run
            // choice before downloading.
            if (_currentUpgradeBill.UpgradeStatus != 2)
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status2, _loginUserId);
            }

            this.pnlDown.Enabled = true;
            this.chkAutoRun.Checked = _currentUpgradeBill.DownCompleteRun == 1;
            this.lblProcss.Visible = true;
            BeginDown();
        }
        /// <summary>
        /// Runs the whole download on the calling thread. If the package is already on disk and its
        /// MD5 matches, it marks the bill as status 3 and skips the download. Whenever the bill
        /// reaches status 3, it either upgrades at once or shows the upgrade button, depending on
        /// auto-run.
        /// </summary>
        void BeginDown()
        {
            this.lblProcss.Visible = true;
            this.btnBeginDown.Enabled = false;
            this.lblProcss.Text = "正在下载...0%";
            if (string.IsNullOrWhiteSpace(_serviceUpgradeInfo.PackerAddr))
            {
                AddLog("数据包下载地址无效", true);
                MessageBox.Show("数据包下载地址无效", "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.ResetDownPanel();
                return;
            }
            AddLog("开始下载", true);
            var file = this.GetUpgradeFile();
            // A leftover file with the wrong MD5 is deleted so it is downloaded again.
            if (file.Exists)
            {
                try
                {
                    if (!CheckFileMD5(false))
                    {
                        file.Delete();
                    }
                }
                catch
                {
                    // If checking or deleting throws, for example on a locked file, the bill gets
                    // a fresh GUID flag. GetUpgradeFile then resolves to a new file name and the
                    // old file is left in place.
                    var flag = Guid.NewGuid().ToString();
                    UpgradeBill.UpdateBillFlag(_currentUpgradeBill.UpgradeBillId, flag);
                    _currentUpgradeBill.BillFlag = flag;
                }
            }
            file = this.GetUpgradeFile();
            if (!file.Exists)
            {
                DownloadFile(_serviceUpgradeInfo.PackerAddr, file.FullName, lblProcss);
            }
            else//下载过了
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status3, "");
                _currentUpgradeBill.UpgradeStatus = 3;
                this.lblProcss.Text = "升级包下载完成！";
            }
            if (_currentUpgradeBill.UpgradeStatus == 3)//OfflineUpgradeStatus.Status3
            {
                if (this.chkAutoRun.Checked)
                {
                    this.BeginUpgrade();
                }
                else
                {
                    SetBeginUpgradeUI();
                }
            }
        }


        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="URL">下载文件地址</param>
        /// <param name="filename">下载后的存放地址</param>
        /// <param name="label1">显示下载进度</param>
        public void DownloadFile(string URL, string filename, Label label1)
        {
            // Marks the bill as status 2 and streams the response into the file in 1 KB chunks,
            // calling DoEvents so the form keeps repainting. A status 3 is recorded only if the
            // finished file's MD5 matches. An MD5 mismatch or any exception resets the panel and
            // leaves the status at 2.
            float percent = 0;
            try
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status2, "");
                _currentUpgradeBill.UpgradeStatus = 2;
                this.btnBeginDown.Text = "下载中...";
                HttpWebRequest Myrq = (HttpWebRequest)HttpWebRequest.Create(URL);
                Myrq.Timeout = 43200000;//12小时
                HttpWebResponse myrp = (HttpWebResponse)Myrq.GetResponse();
                long totalBytes = myrp.ContentLength;
                Stream st = myrp.GetResponseStream();
                Stream so = new FileStream(filename, System.IO.FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[1024];
                int osize = st.Read(by, 0, (int)by.Length);
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    System.Windows.Forms.Application.DoEvents();
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, (int)by.Length);
                    // With a known length the label shows a percentage. For example, 524288 of
                    // 2097152 bytes is 25, shown as "正在下载...25%". A ContentLength of -1 instead
                    // shows megabytes so far, so 3145728 bytes gives 3.
                    if (totalBytes > 0)
                    {
                        percent = (float)totalDownloadedByte / (float)totalBytes * 100;
                        label1.Text = ("正在下载..." + System.Math.Round(percent, 2).ToString()) + "%";
                    }
                    else
                    {
                        label1.Text = ((string.Format("正在下载...已下载：{0}MB", System.Math.Round(totalDownloadedByte / new decimal(1024 * 1024), 2))));
                    }
                    System.Windows.Forms.Application.DoEvents();
                }
                so.Close();
                st.Close();
                myrp.Close();
                AddLog("下载完成，升级包已保存到：" + filename, true);
                if (CheckFileMD5(true))
                {
                    UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status3, "");
                    _currentUpgradeBill.UpgradeStatus = 3;
                    this.lblProcss.Text = "升级包下载完成！";
                }
                else
                {
                    AddLog("下载的文件MD5不正确，需重新下载", true);
                    ResetDownPanel();
                }
            }
            catch (Exception ex)
            {
                AddLog("下载数据错误：" + ex.Message, true);
                MessageBox.Show("下载数据错误：" + ex.Message, "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogUtil.Error("下载错误", ex);
                ResetDownPanel();
            }
        }

        /// <summary>
        /// Returns true when no file exists, and when the file exists it returns true only if its
        /// hash equals the bill's UpgradePackerMd5, compared without regard to case. Callers must
        /// check for existence themselves.
        /// </summary>
        bool CheckFileMD5(bool addLog = true)
        {
            var file = this.GetUpgradeFile();
            if (file.Exists)
            {
                var md5 = this.GetMD5HashFromFile(file.FullName);
                if (md5.ToLower() != _currentUpgradeBill.UpgradePackerMd5.ToLower())
                {
                    if (addLog) AddLog(string.Format("下载的文件MD5({0})不正确", md5), false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With no package on disk it goes back to PreBeginDown, which downloads first. When the
        /// main version changes, Upgrading is queued onto the UI thread from a worker task through
        /// Invoke; when only the sub-version changes, it runs directly on the current thread.
        /// </summary>
        void BeginUpgrade()
        {
            if (!this.GetUpgradeFile().Exists)
            {
                this.PreBeginDown();
                return;
            }
            this.btnBeginDown.Text = "升级中...";
            this.btnBeginDown.Enabled = false;
            this.chkAutoRun.Enabled = false;
            if (_serviceUpgradeInfo.MainVersion != _serviceUpgradeInfo.SourceMainVersion)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Invoke(new Action(() =>
                    {
                        Upgrading();
                    }));
                });
            }
            else
            {
                Upgrading();
            }
        }

        /// <summary>
        /// Records status 4 before handing the package to UpgradeHandle. UpgradeHandle reports
        /// progress through ShowMessage and ends in one of the three handlers wired here.
        /// </summary>
        void Upgrading()
        {
            isUpgrading = true;
            UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status4, string.Empty);
            _currentUpgradeBill.UpgradeStatus = 4;
            UpgradeHandle u = new UpgradeHandle(new Action<string, bool>(ShowMessage));
            u.OnError += new Action<string>(upgrade_OnError);
            u.OnSusscess += new Action(upgrade_OnSusscess);
            u.OnBakAppAndSqlError += new Action<string>(Upgrade_OnBakAppAndSqlError);
            u.Start(RMSDbUtil.GetMainCurrentVersion(), this.GetUpgradeFile());
        }

        /// <summary>
        /// Moves a bill still at status 4 back to 3 and re-runs SelectUpgradeFlow. With auto-run
        /// stored, that flow starts BeginUpgrade again; without it, the upgrade button is shown.
        /// </summary>
        private void Upgrade_OnBakAppAndSqlError(string obj)
        {
            isUpgrading = false;
            if (_currentUpgradeBill.UpgradeStatus == 4)
            {
                //升级错误，重置状态
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status3, "");
                _currentUpgradeBill.UpgradeStatus = 3;
            }
            SelectUpgradeFlow();
        }

        void ShowMessage(string message,bool writeDb)
        {            
            AddLog(message,writeDb);
        }
        /// <summary>
        /// Stores the error message with status 6. SelectUpgradeFlow then offers "开始升级" again with
        /// a retry note.
        /// </summary>
        void upgrade_OnError(string msg)
        {
            isUpgrading = false;
            AddLog("升级错误：" + msg, true);
            UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status6, msg);
            _currentUpgradeBill.UpgradeStatus = 6;
            SelectUpgradeFlow();
        }

        /// <summary>
        /// Deletes the package and records status 5. A failure in either step is logged, not
        /// rethrown, so the caption still changes.
        /// </summary>
        void upgrade_OnSusscess()
        {
            isUpgrading = false;
            AddLog("客户端升级完成!", true);
            try
            {
                var f = this.GetUpgradeFile();
                if (f != null)
                {
                    f.Delete();
                }
            }
            catch (Exception)
            {
                LogUtil.Error("删除下载的包出错");
            }
            try
            {
                UpgradeBill.UpdateBillStatus(_currentUpgradeBill.UpgradeBillId, _currentUpgradeBill.BillId, Models.Enums.OfflineUpgradeStatus.Status5, string.Empty);
                _currentUpgradeBill.UpgradeStatus = 5;
            }
            catch (Exception ex)
            {
                LogUtil.Error("更新状态失败！", ex);
                AddLog("客户端升级完成，但通知服务器失败!", true);
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.btnBeginDown.Text = "升级成功";
                }));
            }
            else
            {
                this.btnBeginDown.Text = "升级成功";
            }
            // Up to 100 attempts, 100 ms apart, make roughly 10 seconds. If the database throws
            // three times, the fourth attempt that succeeds refreshes the header and breaks out.
            for (int times = 0; times < 100; times++)//刷新显示数据，数据库不可用时最多重试10秒
            {
                try
                {
                    RMSDbUtil.InitShopConfigInfo();
                    ShowRMSInfo();
                }
                catch
                {
                    Thread.Sleep(100);
                    continue;
                }
                break;
            }
        }

        /// 　 <summary>
        /// 　 计算文件的MD5值
        /// 　　</summary>
        /// 　 <param name="fileName"> 文件的绝对路径 </param>
        /// 　 <returns> MD5值 </returns>
        private string GetMD5HashFromFile(string fileName)
        {
            // Returns an empty string for a missing file. Otherwise each of the 16 hash bytes
            // becomes two lowercase hex digits, giving 32 characters.
            if (!File.Exists(fileName)) return string.Empty;
            FileStream file = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The package path is the bill's BillFlag plus ".zip" in the download folder, so changing
        /// the flag changes which file every caller sees.
        /// </summary>
        FileInfo GetUpgradeFile()
        {
            var fileName = _currentUpgradeBill.BillFlag + ".zip";
            return new FileInfo(Path.Combine(AppRuntimes.DownLoadSaveFolder.FullName, fileName));
        }

        /// <summary>
        /// Every entry goes to the list box with a timestamp. It is also written to the bill log
        /// only when writeDb is true and a current bill exists.
        /// </summary>
        private void AddLog(string txt, bool writeDb = true)
        {
            lstLog.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "--" + txt);
            if (writeDb && _currentUpgradeBill != null)
                UpgradeBill.AddBillLog(_currentUpgradeBill.UpgradeBillId, txt);
        }

        /// <summary>
        /// Returns false if the current time lies inside any listed window. Start and end are read
        /// as today's clock times. With "12:00,14:00", 13:00 is blocked. With a reversed pair such
        /// as "22:00,06:00", the window wraps past midnight, so both 23:30 and 05:00 are blocked.
        /// An entry that fails to parse is logged and skipped.
        /// </summary>
        bool ServiceCanUpgrade()
        {
            foreach (var time in _notAllowTimeSpanForServiceUpgrade)
            {
                try
                {
                    var start = time.Split(',')[0].Trim();
                    var end = time.Split(',')[1].Trim();

                    var startspan = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd ") + start + ":00");
                    var endspan = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd ") + end + ":00");
                    if (startspan < endspan)
                    {
                        if (DateTime.Now > startspan && DateTime.Now < endspan)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (DateTime.Now < endspan || DateTime.Now > startspan)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Warn("判断可升级时间段错误" + ex.ToString());
                }
            }
            return true;
        }


        /// <summary>
        /// Stores only the user id, which IsLogin and PreBeginDown read.
        /// </summary>
        public void SetUser(int userId, string password)
        {
            _loginUserId = userId;
        }
        /// <summary>
        /// Static check shared by every instance: a stored id above zero counts as logged in.
        /// </summary>
        public static bool IsLogin()
        {
            return _loginUserId > 0;
        }
    }
}

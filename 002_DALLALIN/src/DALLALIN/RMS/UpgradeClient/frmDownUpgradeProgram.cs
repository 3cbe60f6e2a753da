/*
 * On load, a background task downloads the package at the given URL into the download folder,
 * unpacks it into a fresh folder and copies it over the program root, then closes the dialog with
 * OK. Any error is logged and shown, and the dialog closes with Cancel. Progress updates are
 * posted to the UI thread. With no control box, only the task ends the dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 下载新版本升级程序并覆盖到程序目录；完成：OK，失败：Cancel
    /// </summary>
    public class frmDownUpgradeProgram : Form
    {
        /// <summary>
        /// The URL is fixed at construction and is used both for the download and in the success
        /// log line.
        /// </summary>
        private readonly string _url;
        private Label lblProcss;
        private ProgressBar pbDown;

        public frmDownUpgradeProgram(string url)
        {
            _url = url;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblProcss = new Label();
            this.pbDown = new ProgressBar();
            this.SuspendLayout();
            this.lblProcss.Location = new Point(20, 20);
            this.lblProcss.Name = "lblProcss";
            this.lblProcss.Size = new Size(340, 20);
            this.lblProcss.Text = "正在下载新版本升级程序...";
            this.pbDown.Location = new Point(20, 50);
            this.pbDown.Name = "pbDown";
            this.pbDown.Size = new Size(340, 20);
            this.ClientSize = new Size(380, 90);
            this.ControlBox = false;
            this.Controls.Add(this.lblProcss);
            this.Controls.Add(this.pbDown);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "frmDownUpgradeProgram";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "升级程序更新";
            this.Load += new EventHandler(this.frmDownUpgradeProgram_Load);
            this.ResumeLayout(false);
        }

        private void frmDownUpgradeProgram_Load(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The file name is fixed, so FileMode.Create replaces any earlier download.
                    string zipFile = Path.Combine(AppRuntimes.DownLoadSaveFolder.FullName, "UpgradeClient.zip");
                    DownloadFile(zipFile);
                    string unZipFolder = Path.Combine(AppRuntimes.DownLoadSaveFolder.FullName, "UpgradeClient");
                    // Removing the old unpack folder keeps files from a previous package out of
                    // the copy.
                    if (Directory.Exists(unZipFolder))
                    {
                        Directory.Delete(unZipFolder, true);
                    }
                    // The bar is set to full before unpacking because unzipping and copying report
                    // no progress.
                    ShowProgress("正在安装新版本升级程序...", 100);
                    ZipHelper.UnZip(zipFile, unZipFolder, true);
                    DirectoryHelper.CopyFolder(new DirectoryInfo(unZipFolder), new DirectoryInfo(AppRuntimes.RootPath));
                    LogUtil.Info("升级程序更新完成：" + _url);
                    // Setting DialogResult on a modal form closes it. Invoke is needed because
                    // this code runs on a task thread.
                    this.Invoke(new Action(() => { this.DialogResult = DialogResult.OK; }));
                }
                catch (Exception ex)
                {
                    LogUtil.Error("升级程序更新失败", ex);
                    this.Invoke(new Action(() =>
                    {
                        // The error box is shown on the UI thread and owned by this form, then the
                        // dialog closes with Cancel.
                        MessageBox.Show(this, "升级程序更新失败：" + ex.Message, "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.DialogResult = DialogResult.Cancel;
                    }));
                }
            });
        }

        private void DownloadFile(string fileName)
        {
            using (WebResponse response = HttpRequestUtil.SendByWebRequest(_url, (byte[])null, 0, false, null))
            using (Stream st = response.GetResponseStream())
            using (Stream so = new FileStream(fileName, FileMode.Create))
            {
                // ContentLength is -1 when the server gives no length. Progress is then never
                // shown and no completeness check is made.
                long totalBytes = response.ContentLength;
                long totalDownloadedByte = 0;
                byte[] by = new byte[8192];
                int osize;
                while ((osize = st.Read(by, 0, by.Length)) > 0)
                {
                    so.Write(by, 0, osize);
                    totalDownloadedByte += osize;
                    if (totalBytes > 0)
                    {
                        // For 1,000,000 of 3,000,000 bytes, the text shows 33.33% and the bar
                        // shows 33, because long division truncates.
                        ShowProgress("正在下载新版本升级程序..." + Math.Round(totalDownloadedByte * 100.0 / totalBytes, 2) + "%", (int)(totalDownloadedByte * 100 / totalBytes));
                    }
                }
                // A connection that closes early just ends the loop, so the counts are compared
                // here. For example, 700 of 1000 bytes throws, and the catch in the load handler
                // reports the failure.
                if (totalBytes > 0 && totalDownloadedByte != totalBytes)
                {
                    throw new IOException(string.Format("下载不完整（{0}/{1}字节）", totalDownloadedByte, totalBytes));
                }
            }
        }

        private void ShowProgress(string text, int percent)
        {
            // BeginInvoke does not wait, so the download never blocks on the UI. Queued updates
            // run in the order posted.
            this.BeginInvoke(new Action(() =>
            {
                this.lblProcss.Text = text;
                // The value is clamped to 0 to 100, the bar's default range, because a value
                // outside it would throw on the UI thread.
                this.pbDown.Value = Math.Min(100, Math.Max(0, percent));
            }));
        }
    }
}

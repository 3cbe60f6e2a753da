/*
 * Drives the upgrade client end to end. Each test gets a fresh install, a data folder filled by
 * stubs/upgrade-data.sh, and an upgrade server started under mono on a free loopback port, with
 * the client's config pointed at it. Tests act on the window through FormHost and check control
 * texts, rows in the local MySQL database read through Sql, and files under the data folder's
 * received folder. Start-up refusals and self-update run the client in separate processes instead.
 * Dispose closes the window, kills the server, then kills the install's processes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace DALLALIN.RMS.Tests
{
    /// <summary>
    /// UpgradeClient's jobs, through frmUpgrade as Program builds it, on a stand-in install and
    /// the stand-in upgrade server.
    /// </summary>
    public class UpgradeClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own install.
        /// </summary>
        private readonly StandInInstall _install = new StandInInstall();
        /// <summary>
        /// Data folder handed to the server; tests edit bills.json and packages there and read what
        /// arrives under received.
        /// </summary>
        private readonly string _data;
        private readonly Process _server;
        /// <summary>
        /// Lines from the server's output, filled on the reader thread; the last event can carry
        /// null, which is why readers skip nulls.
        /// </summary>
        private readonly ConcurrentQueue<string> _serverLog = new ConcurrentQueue<string>();
        /// <summary>
        /// Set by Start and closed in Dispose; stays null in tests that never open the window.
        /// </summary>
        private FormHost _host;

        public UpgradeClientTests()
        {
            _data = _install.PathOf("upgrade-data");
            StandInInstall.Exec("bash", Path.Combine(StandInInstall.Root, "stubs", "upgrade-data.sh") + " " + _data);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Port 0 lets the system pick an unused port; the listener is stopped again so the
            // server can take it.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = Process.Start(new ProcessStartInfo("mono", Path.Combine(StandInInstall.Root, "stubs", "UpgradeServer", "bin", "Debug", "net48", "UpgradeServer.exe") + " " + port + " " + _data)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _server.OutputDataReceived += (sender, e) => _serverLog.Enqueue(e.Data);
            _server.BeginOutputReadLine();
            // The first output line from the server is taken as the sign that it is listening.
            Assert.True(FormHost.Wait(() => _serverLog.Count > 0, 20));
            string stubs = Path.Combine(StandInInstall.Root, "stubs");
            // PATH is process-wide, so the stubs folder is put in front only once, letting
            // commands run by name resolve there first.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs + ":"))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
            string config = _install.PathOf(@"UpgradeClient\UpgradeClient.exe.config");
            var doc = XDocument.Load(config);
            doc.Descendants("add").First(e => (string)e.Attribute("key") == "UpgradeServerUrl").SetAttributeValue("value", "http://127.0.0.1:" + port + "/");
            doc.Save(config);
        }

        public void Dispose()
        {
            // The window is closed first, then the server, and the install's programs last.
            _host?.Dispose();
            _server.Kill();
            _server.Dispose();
            _install.Dispose();
        }

        private FormHost Start()
        {
            // Kept in _host so the helpers below and Dispose act on this window.
            return _host = FormHost.Start(_install.Dir, "UpgradeClient", "UpgradeClient.exe");
        }

        public static object Sql(string sql)
        {
            // Returns the first column of the first row, or null for statements with no result
            // set; callers compare through Convert.ToString because the column type varies.
            return MySqlHelper.ExecuteScalar("server=127.0.0.1;port=3306;database=rms;user id=rms;password=rms_pwd;characterset=utf8", sql);
        }

        private string[] Received(string name)
        {
            string file = Path.Combine(_data, "received", name);
            // An empty array when nothing has been received yet, so waits can poll before the
            // first upload.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        private void EditBill(Func<string, string> edit)
        {
            string bills = Path.Combine(_data, "bills.json");
            // Plain text replacement: if the pattern is not found the file is written back
            // unchanged.
            File.WriteAllText(bills, edit(File.ReadAllText(bills)));
        }

        private void StartWithOffer()
        {
            Start();
            // The failure message shows whatever tip is on screen at the time.
            Assert.True(FormHost.Wait(() => Tip() == "可用升级版本：6.1.0(610001)", 20), Tip());
        }

        /// <summary>开始下载 with 下载完成自动开始升级 off, until 开始升级 is offered.</summary>
        private void Download()
        {
            // With auto-run off, a finished download stops at offering the upgrade instead of
            // starting it.
            _host.Set(null, "chkAutoRun.Checked", false);
            _host.Post("btnBeginDown_Click", null, EventArgs.Empty);
            // Done when the button text changes; the progress label is reported on failure.
            Assert.True(FormHost.Wait(() => _host.Get("btnBeginDown.Text") == "开始升级", 20), _host.Get("lblProcss.Text"));
        }

        private string Tip()
        {
            return _host.Get("lblVersionTip.Text");
        }

        /// <summary>Runs the program in a process of its own and returns the message it shows; the program then ends the process.</summary>
        private string MessageOfOwnProcess()
        {
            // Runs this test assembly under mono with the message verb, so the client ending its
            // own process does not end the test run.
            var psi = new ProcessStartInfo("mono", "\"" + typeof(FormHost).Assembly.Location + "\" message " + _install.Dir + " UpgradeClient UpgradeClient.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process child = Process.Start(psi))
            {
                string output = child.StandardOutput.ReadToEnd();
                Assert.True(child.WaitForExit(30000));
                // The client ends the process itself, which shows as exit code 137 rather than a
                // normal exit.
                Assert.Equal(137, child.ExitCode);
                // mono may print warnings of its own first: the message is the last line.
                return output.Trim().Split('\n').Last().Trim();
            }
        }

        [Fact]
        public void Start_RefusesWithoutServiceRegistration_Registration_OrDatabase()
        {
            // Mono keeps its registry as folders with values.xml files, so removing this folder
            // removes the service registration.
            string key = "/etc/mono/registry/LocalMachine/software/cyterel/rms_service";
            string registration = File.ReadAllText(Path.Combine(key, "values.xml"));
            Directory.Delete(key, true);
            Assert.Equal("未检测到有安装服务", MessageOfOwnProcess());
            Directory.CreateDirectory(key);
            // The key exists again but the IsInstall value is renamed away, which must be refused
            // the same way.
            File.WriteAllText(Path.Combine(key, "values.xml"), registration.Replace("name=\"IsInstall\"", "name=\"Other\""));
            Assert.Equal("未检测到有安装服务", MessageOfOwnProcess());
            // Each refusal is undone before the next, so the start-up checks get one step further
            // each time: service, then registration flag, then database login.
            File.WriteAllText(Path.Combine(key, "values.xml"), registration);

            Sql("UPDATE system_config SET `value`='0' WHERE `key`='is_registered'");
            Assert.Equal("请先注册登记", MessageOfOwnProcess());
            Sql("UPDATE system_config SET `value`='1' WHERE `key`='is_registered'");

            string settings = _install.PathOf(@"Service\Data\Settings.config");
            // A wrong password in the service settings leaves the database unreachable; the file
            // is not restored because the install belongs to this test.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("password=rms_pwd", "password=wrong"));
            Assert.Equal("无法连接到对应的数据库", MessageOfOwnProcess());
        }

        [Fact]
        public void Window_ShowsShopNameAndVersion()
        {
            Start();
            // The shop name is polled for; once it shows, the version label is checked at once.
            Assert.True(FormHost.Wait(() => _host.Get("lblShopName.Text") == "示例门店", 15));
            Assert.Equal("6.0.0(600001)", _host.Get("lblVersion.Text"));
        }

        [Fact]
        public void Check_StoresOfferedBill_AndOffersDownload()
        {
            StartWithOffer();
            Assert.Equal("True", _host.Get("pnlDown.Enabled"));
            Assert.Equal("开始下载", _host.Get("btnBeginDown.Text"));
            // The offered bill 101 is stored locally with status 1.
            Assert.Equal("1", Convert.ToString(Sql("SELECT upgrade_status FROM auto_upgrade_bill WHERE bill_id=101")));
        }

        [Fact]
        public void Check_WithoutBill_SaysNoUpgrade()
        {
            // An empty JSON array means the server has no bill to offer.
            File.WriteAllText(Path.Combine(_data, "bills.json"), "[]");
            Start();
            Assert.True(FormHost.Wait(() => Tip() == "无可用升级版本", 20), Tip());
            Assert.Equal("False", _host.Get("pnlDown.Enabled"));
        }

        [Fact]
        public void Check_StoredBillCancelledOnServer_IsCancelledLocally()
        {
            // Bill 101 is already stored locally with status 1, while the server's copy is edited
            // to status 100.
            Sql("INSERT INTO auto_upgrade_bill(bill_id,source_version,destination_version,destination_sub_version,upgrade_status,bill_flag,created_on) VALUES(101,'6.0.0','6.1.0','610001',1,'flag',NOW())");
            EditBill(b => b.Replace("\"OfflineUpgradeStatus\": 1", "\"OfflineUpgradeStatus\": 100"));
            Start();
            Assert.True(FormHost.Wait(() => Convert.ToString(Sql("SELECT upgrade_status FROM auto_upgrade_bill WHERE bill_id=101")) == "100", 20));
            // Status reports arrive as tab-separated lines that start with bill id and status,
            // e.g. 101\t100\t….
            Assert.True(FormHost.Wait(() => Received("statuses.txt").Any(l => l.StartsWith("101\t100\t")), 5));
        }

        [Fact]
        public void Check_StoredBillChangedOnServer_IsResetWithNewValues()
        {
            // The stored bill targets 6.0.9 with status 3 and an MD5 of its own, while the server
            // offers 6.1.0 for the same bill id.
            Sql("INSERT INTO auto_upgrade_bill(bill_id,source_version,destination_version,destination_sub_version,upgrade_status,upgrade_packer_md5,bill_flag,created_on) VALUES(101,'6.0.0','6.0.9','609000',3,'0123456789abcdef0123456789abcdef','flag',NOW())");
            Start();
            // Reset means back to status 1 with the server's destination, e.g. 1 6.1.0 610001.
            Assert.True(FormHost.Wait(() => Convert.ToString(Sql("SELECT CONCAT(upgrade_status,' ',destination_version,' ',destination_sub_version) FROM auto_upgrade_bill WHERE bill_id=101")) == "1 6.1.0 610001", 20));
            Assert.NotEqual("0123456789abcdef0123456789abcdef", Convert.ToString(Sql("SELECT upgrade_packer_md5 FROM auto_upgrade_bill WHERE bill_id=101")));
            Assert.True(FormHost.Wait(() => Tip() == "可用升级版本：6.1.0(610001)", 10), Tip());
        }

        [Fact]
        public void Download_ChecksMd5_AndOffersUpgrade()
        {
            StartWithOffer();
            Download();
            Assert.Equal("升级包下载完成！", _host.Get("lblProcss.Text"));
            Assert.Equal("3", Convert.ToString(Sql("SELECT upgrade_status FROM auto_upgrade_bill WHERE bill_id=101")));
            // Distinct drops repeated reports; bill 101 must report status 2 and then 3, in that
            // order.
            Assert.Equal(new[] { "101\t2\t0\t", "101\t3\t0\t" }, Received("statuses.txt").Distinct());
        }

        [Fact]
        public void Download_WithWrongMd5_IsReported_AndPanelReset()
        {
            // Inserts an MD5 entry ahead of the bill's Package field so the advertised MD5 does
            // not match the package.
            EditBill(b => b.Replace("\"Package\"", "\"UpgradePackerMd5\": \"0123456789abcdef0123456789abcdef\", \"Package\""));
            StartWithOffer();
            _host.Set(null, "chkAutoRun.Checked", false);
            _host.Post("btnBeginDown_Click", null, EventArgs.Empty);
            Assert.True(FormHost.Wait(() => Convert.ToInt32(Sql("SELECT COUNT(*) FROM auto_upgrade_bill_log WHERE content LIKE '下载的文件MD5%不正确%'")) > 0, 20));
            Assert.True(FormHost.Wait(() => _host.Get("btnBeginDown.Text") == "开始下载", 5));
            Assert.Equal("True", _host.Get("btnBeginDown.Enabled"));
            // After the failed check the bill stays at status 2 and the download can be started
            // again.
            Assert.Equal("2", Convert.ToString(Sql("SELECT upgrade_status FROM auto_upgrade_bill WHERE bill_id=101")));
        }

        [Fact]
        public void AutoRunCheckBox_AsksToCloseClients_AndStoresChoice()
        {
            StartWithOffer();
            // Clearing the box stores 0 without asking.
            _host.Set(null, "chkAutoRun.Checked", false);
            Assert.True(FormHost.Wait(() => Convert.ToString(Sql("SELECT down_complete_run FROM auto_upgrade_bill WHERE bill_id=101")) == "0", 5));

            // Ticking the box opens frmConfrimExitClient; OK keeps the tick and stores 1.
            _host.PostSet("chkAutoRun.Checked", true);
            Assert.True(FormHost.Wait(() => _host.Forms().Contains("frmConfrimExitClient"), 10));
            _host.ClickButton("frmConfrimExitClient", "btnOK");
            Assert.True(FormHost.Wait(() => !_host.Forms().Contains("frmConfrimExitClient"), 10));
            Assert.Equal("True", _host.Get("chkAutoRun.Checked"));
            Assert.Equal("1", Convert.ToString(Sql("SELECT down_complete_run FROM auto_upgrade_bill WHERE bill_id=101")));

            // Cleared again first so that ticking is a change; Cancel then clears the box and
            // stores 0.
            _host.Set(null, "chkAutoRun.Checked", false);
            _host.PostSet("chkAutoRun.Checked", true);
            Assert.True(FormHost.Wait(() => _host.Forms().Contains("frmConfrimExitClient"), 10));
            _host.ClickButton("frmConfrimExitClient", "btnCancel");
            Assert.True(FormHost.Wait(() => _host.Get("chkAutoRun.Checked") == "False", 10));
            Assert.Equal("0", Convert.ToString(Sql("SELECT down_complete_run FROM auto_upgrade_bill WHERE bill_id=101")));
        }

        [Fact]
        public void BillLogLines_ReachDatabase_ThenServer()
        {
            StartWithOffer();
            Download();
            // Exactly one log row records the start of the download.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM auto_upgrade_bill_log WHERE content='开始下载'")));
            // Every log row must be marked uploaded before the server's logs.txt is checked.
            Assert.True(FormHost.Wait(() => Convert.ToInt32(Sql("SELECT COUNT(*) FROM auto_upgrade_bill_log WHERE is_uploaded=0")) == 0, 15));
            // Server log lines are bill id, a tab, then the log content.
            Assert.Contains("101\t开始下载", Received("logs.txt"));
            Assert.Contains(Received("logs.txt"), l => l.StartsWith("101\t下载完成，升级包已保存到："));
        }

        [Fact]
        public void TrayMenu_ShowsWindow_CloseHides_ExitRefusedWhileUpgrading()
        {
            Start();
            _host.Call("tsmiShowForm_Click", null, EventArgs.Empty);
            Assert.Equal("True", _host.Get("Visible"));
            // Close must only hide the window: frmUpgrade stays among the open forms.
            _host.Call("Close");
            Assert.Equal("False", _host.Get("Visible"));
            Assert.Contains("frmUpgrade", _host.Forms());

            // With isUpgrading set, Exit from the tray must show a refusal and leave the window
            // open.
            _host.Set(null, "isUpgrading", true);
            _host.Post("tsmiExit_Click", null, EventArgs.Empty);
            Assert.Equal("正在升级，不能退出升级程序！", _host.TakeMessageBox(10));
            Assert.Contains("frmUpgrade", _host.Forms());
        }
    
        [Fact]
        public void StartUpgrade_AsksToCloseClients_ThenBacksOutAtStopServices()
        {
            StartWithOffer();
            Download();

            // A second click on the same button, now labelled for the upgrade, starts the upgrade.
            _host.Post("btnBeginDown_Click", null, EventArgs.Empty);
            Assert.True(FormHost.Wait(() => _host.Forms().Contains("frmConfrimExitClient"), 10));
            _host.ClickButton("frmConfrimExitClient", "btnOK");
            // UpdateUtil.StopServices reaches mono's ServiceController, which throws here: the
            // upgrade backs out through OnBakAppAndSqlError and offers itself again.
            Assert.True(FormHost.Wait(() => Received("statuses.txt").Any(l => l.StartsWith("101\t4\t")), 20));
            // Status 4 must be reported, and the last report must be back at 3.
            Assert.True(FormHost.Wait(() => Received("statuses.txt").Last().StartsWith("101\t3\t"), 20));
            Assert.Equal("3", Convert.ToString(Sql("SELECT upgrade_status FROM auto_upgrade_bill WHERE bill_id=101")));
            Assert.True(FormHost.Wait(() => _host.Get("btnBeginDown.Text") == "开始升级" && _host.Get("btnBeginDown.Enabled") == "True", 10));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM auto_upgrade_bill_log WHERE content='开始升级，正在停止服务和关闭应用....'")));
            // The package is unpacked under Download in a folder named by the bill's flag, which
            // still holds Upgrate.xml after the back-out.
            string flag = Convert.ToString(Sql("SELECT bill_flag FROM auto_upgrade_bill WHERE bill_id=101"));
            Assert.True(File.Exists(_install.PathOf(@"UpgradeClient\Download\" + flag + @"\Upgrate.xml")));
        }

        [Fact]
        public void UpgradeSteps_BackUp_ApplyStepsInOrder_AndRollBack()
        {
            // UpgradeSteps runs inside a domain set up on the install's UpgradeClient folder and
            // is reached through a proxy, since it derives from MarshalByRefObject.
            AppDomain domain = FormHost.CreateDomain(_install.Dir, "UpgradeClient", "UpgradeClient.exe");
            try
            {
                var steps = (UpgradeSteps)domain.CreateInstanceFromAndUnwrap(typeof(UpgradeSteps).Assembly.Location, typeof(UpgradeSteps).FullName);
                // The backup holds a database dump and copies of the applications at 6.0.0.
                string backup = steps.Backup();
                Assert.Contains("system_config", File.ReadAllText(Path.Combine(backup, "db", "rms.sql")));
                Assert.Equal("POS 6.0.0", File.ReadAllText(Path.Combine(backup, "apps", "POS", "version.txt")).Trim());
                Assert.True(File.Exists(Path.Combine(backup, "apps", "ServiceMonitor", "ServiceMonitor.exe")));

                string flag = Guid.NewGuid().ToString();
                // The package is named by a fresh GUID; the same GUID is expected as upgrade_flag
                // afterwards.
                string package = _install.PathOf(@"UpgradeClient\Download\" + flag + ".zip");
                Directory.CreateDirectory(Path.GetDirectoryName(package));
                File.Copy(Path.Combine(_data, "packages", "upgrade-6.1.0.zip"), package);
                // Starting from 6.0.0, both steps of the package must run in order: 6.0.0 to
                // 6.0.5, then 6.0.5 to 6.1.0.
                Assert.Equal(new[] { "6.0.0>6.0.5", "6.0.5>6.1.0" }, steps.Upgrade(package, "6.0.0"));
                // The second step's batch file leaves a marker holding the target version.
                Assert.Equal("6.1.0", File.ReadAllText(_install.PathOf(@"UpgradeClient\Download\" + flag + @"\step2\bat-ran.txt")).Trim());
                Assert.Equal("6.1.0", Sql("SELECT `value` FROM system_config WHERE `key`='db_use_version'"));
                Assert.Equal("610001", Sql("SELECT `value` FROM system_config WHERE `key`='db_version'"));
                Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM upgrade_sample")));
                Assert.Equal(flag, Sql("SELECT `value` FROM system_config WHERE `key`='upgrade_flag'"));
                foreach (string part in new[] { "POS", "Service", "ServiceMonitor" })
                {
                    Assert.Equal(part + " 6.1.0", File.ReadAllText(_install.PathOf(part + @"\version.txt")).Trim());
                }
                Assert.Contains("<RMSVersion>6.1.0</RMSVersion>", File.ReadAllText(_install.PathOf(@"POS\update\update.xml")));
                Assert.Contains("<PosIsUpdate>1</PosIsUpdate>", File.ReadAllText(_install.PathOf(@"Service\update.xml")));
                Assert.True(File.Exists(_install.PathOf(@"UpgradeClient\Download\" + flag + @"\POS.zip")));

                // Rollback must bring back the 6.0.0 database, dropping upgrade_sample, and the
                // 6.0.0 application files.
                steps.Rollback();
                Assert.Equal("6.0.0", Sql("SELECT `value` FROM system_config WHERE `key`='db_use_version'"));
                Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema='rms' AND table_name='upgrade_sample'")));
                foreach (string part in new[] { "POS", "Service", "ServiceMonitor" })
                {
                    Assert.Equal(part + " 6.0.0", File.ReadAllText(_install.PathOf(part + @"\version.txt")).Trim());
                }
            }
            finally
            {
                // Unloading the domain releases the client assemblies it loaded, even when an
                // assertion failed.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void SelfUpdate_InstallsNewerClient_AndRestartsIntoIt()
        {
            // Rebuilds the data with the extra argument 3.1, under which the client must install
            // UpgradeClient 3.1 over itself.
            StandInInstall.Exec("bash", Path.Combine(StandInInstall.Root, "stubs", "upgrade-data.sh") + " " + _data + " 3.1");
            string exe = _install.PathOf(@"UpgradeClient\UpgradeClient.exe");
            // Started as a plain process: the program restarts itself, so the process started here
            // is expected to have exited.
            using (Process client = Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false }))
            {
                try
                {
                    // version.txt appearing in the UpgradeClient folder marks the newer client as
                    // installed.
                    Assert.True(FormHost.Wait(() => File.Exists(_install.PathOf(@"UpgradeClient\version.txt")), 30));
                    Assert.Equal("UpgradeClient 3.1", File.ReadAllText(_install.PathOf(@"UpgradeClient\version.txt")).Trim());
                    // The restarted program asks again, gets no newer client, and checks for bills.
                    Assert.True(FormHost.Wait(() => _serverLog.Count(l => l != null && l.StartsWith("/api/upgrade/CheckUpgradeProgram")) == 2
                        && _serverLog.Any(l => l != null && l.StartsWith("/api/upgrade/CheckCanUpgrade")), 30), string.Join("\n", _serverLog));
                    Assert.True(client.HasExited);
                }
                finally
                {
                    // pkill matches the exe path on command lines, ending the restarted copy
                    // whichever process it runs in.
                    Process.Start("pkill", "-9 -f " + exe).WaitForExit();
                }
            }
        }

        [Fact]
        public void SelfUpdate_WithBrokenDownload_EndsTheProgram()
        {
            StandInInstall.Exec("bash", Path.Combine(StandInInstall.Root, "stubs", "upgrade-data.sh") + " " + _data + " 3.1");
            // Without the client package the self-update download fails, and the program shows a
            // message starting with the failure text, then ends.
            File.Delete(Path.Combine(_data, "packages", "UpgradeClient.zip"));
            Assert.StartsWith("升级程序更新失败", MessageOfOwnProcess());
        }
    }
}

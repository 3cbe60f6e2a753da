using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALLALIN.RMS.Tests
{
    /// <summary>
    /// ServiceMonitor's jobs, through Form1 as Program builds it, on a stand-in install.
    /// </summary>
    public class ServiceMonitorTests : IDisposable
    {
        private readonly StandInInstall _install = new StandInInstall();
        /// <summary>
        /// Set only by Start; Dispose uses it to unload the program's domain.
        /// </summary>
        private FormHost _host;

        /// <summary>
        /// A second Start needs the earlier host disposed first, as the run-mode test does, because
        /// only the latest host is kept in _host.
        /// </summary>
        private FormHost Start()
        {
            return _host = FormHost.Start(_install.Dir, "ServiceMonitor", "ServiceMonitor.exe");
        }

        /// <summary>
        /// One status per grid row, in config order: index 0 WebApi, 1 Mysql, 2 Proxy, 3
        /// ROMPrintService, as the first test shows.
        /// </summary>
        private string[] Status()
        {
            return _host.Column("dgv", "dgcStatus");
        }

        /// <summary>
        /// Reloads the file on every call, so each read reflects the program's latest save and not
        /// a cached copy.
        /// </summary>
        private XDocument Config()
        {
            return XDocument.Load(_install.PathOf(@"ServiceMonitor\ServiceMonitor.exe.config"));
        }

        /// <summary>
        /// Matches any add element with that name attribute, and First throws when no entry has it.
        /// </summary>
        private XElement MonitorEntry(string name)
        {
            return Config().Descendants("add").First(e => (string)e.Attribute("name") == name);
        }

        /// <summary>
        /// Same add search, matched by key instead of name, so appSettings entries are found here.
        /// </summary>
        private string AppSetting(string key)
        {
            return (string)Config().Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value");
        }

        /// <summary>
        /// Saves over the same file the program reads. Tests call it before Start so the program
        /// loads the edited config.
        /// </summary>
        private void EditConfig(Action<XDocument> edit)
        {
            var config = Config();
            edit(config);
            config.Save(_install.PathOf(@"ServiceMonitor\ServiceMonitor.exe.config"));
        }

        /// <summary>
        /// In this file, startMode 2 leaves an entry stopped at start, and the combo test expects
        /// index 0 to be stored as 1.
        /// </summary>
        private void SetStartMode(string name, int startMode)
        {
            EditConfig(c => c.Descendants("add").First(e => (string)e.Attribute("name") == name).SetAttributeValue("startMode", startMode));
        }

        private bool Runs(string exe)
        {
            return _install.Running(exe).Length > 0;
        }

        /// <summary>
        /// The host goes first so the program's domain is unloaded before its install is disposed.
        /// </summary>
        public void Dispose()
        {
            _host?.Dispose();
            _install.Dispose();
        }

        [Fact]
        public void Start_FillsGridInConfigOrder_AndReportsMissingServiceFile()
        {
            // Without its exe, WebApi reports 未安装 and the error label reports the missing file.
            File.Delete(_install.PathOf(@"Service\WebApi.exe"));
            Start();

            Assert.Equal(new[] { "WebApi", "Mysql", "Proxy", "ROMPrintService" }, _host.Column("dgv", "dgcServiceName"));
            Assert.StartsWith("服务文件不存在", _host.Get("lblError.Text"));
            // WebApi has no exe: 未安装; Mysql and ROMPrintService are automatic: 运行; Proxy is manual: 停止.
            Assert.True(FormHost.Wait(() => Status().SequenceEqual(new[] { "未安装", "运行", "停止", "运行" }), 15), string.Join(",", Status()));
        }

        [Fact]
        public void StatusPoll_FollowsPrograms_AndTrayIconShowsStoppedOnes()
        {
            Start();
            Assert.True(FormHost.Wait(() => Status()[1] == "运行", 15));
            Assert.Equal("停止", Status()[2]);
            // The tray icon's width is the visible signal: 16 while Proxy is stopped, 32 once
            // every row reports 运行.
            Assert.True(FormHost.Wait(() => _host.Get("notifyIcon1.Icon.Width") == "16", 5));

            // Started outside the monitor. Disposing the Process object does not end the program,
            // so it is killed explicitly.
            using (Process.Start(_install.PathOf(@"Service\Proxy.exe")))
            {
                Assert.True(FormHost.Wait(() => Status().All(s => s == "运行"), 10), string.Join(",", Status()));
                Assert.True(FormHost.Wait(() => _host.Get("notifyIcon1.Icon.Width") == "32", 5));
                _install.Kill(@"Service\Proxy.exe");
                Assert.True(FormHost.Wait(() => Status()[2] == "停止", 10));
                Assert.True(FormHost.Wait(() => _host.Get("notifyIcon1.Icon.Width") == "16", 5));
            }
        }

        [Fact]
        public void StartModeCombo_StoresIndexPlusOneInConfig()
        {
            Start();
            _host.Call("tsmiShowForm_Click", null, EventArgs.Empty);
            // The condition is never true, so this is a one-second pause after the window is
            // shown.
            FormHost.Wait(() => false, 1);
            // Row 2 is Proxy and combo index 0 is chosen, so Proxy's stored startMode should
            // become 0 + 1 = 1.
            _host.SelectCombo("dgv", "dgcAuto", 2, 0);

            Assert.Equal("1", (string)MonitorEntry("Proxy").Attribute("startMode"));
            Assert.Equal("1", (string)MonitorEntry("WebApi").Attribute("startMode"));
        }

        [Fact]
        public void RunModeButton_CountsDown_SwitchesLabel_AndStoresMode()
        {
            Start();
            Assert.Equal("EXE", _host.Get("lblRunModel.Text"));

            // Call waits for the handler to finish, so the label and saved RunMode can be checked
            // at once. The countdown runs afterwards.
            _host.Call("btnChange_Click", null, EventArgs.Empty);
            Assert.Equal("服务", _host.Get("lblRunModel.Text"));
            Assert.Equal("Service", AppSetting("RunMode"));
            Assert.Equal("False", _host.Get("btnChange.Enabled"));
            // The button text ends in a countdown in parentheses, which should reach (8) within
            // five seconds.
            Assert.True(FormHost.Wait(() => _host.Get("btnChange.Text").EndsWith("(8)"), 5), _host.Get("btnChange.Text"));
            Assert.True(FormHost.Wait(() => _host.Get("btnChange.Enabled") == "True", 15));
            Assert.Equal("切换为 EXE 模式", _host.Get("btnChange.Text"));

            // A second save in the same run keeps the monitor list, and a new start shows it again.
            _host.Call("btnChange_Click", null, EventArgs.Empty);
            Assert.Equal("Exe", AppSetting("RunMode"));
            Assert.Equal(new[] { "WebApi", "Mysql", "Proxy", "ROMPrintService" },
                Config().Descendants("services").Elements("add").Select(e => (string)e.Attribute("name")));
            // A fresh start checks that the config saved twice still yields the same rows.
            _host.Dispose();
            Start();
            Assert.Equal(new[] { "WebApi", "Mysql", "Proxy", "ROMPrintService" }, _host.Column("dgv", "dgcServiceName"));
        }

        [Fact]
        public void WebApiParameters_OpenDbConfig_TestConnection_AndSave()
        {
            string settings = _install.PathOf(@"Service\Data\Settings.config");
            Start();
            // ClickCell returns at once because the click opens DBConfigForm modally, so the test
            // polls the open forms instead.
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "colConfig", 0);
            Assert.True(FormHost.Wait(() => _host.Forms().Contains("DBConfigForm"), 10));
            Assert.Equal("127.0.0.1", _host.Get("DBConfigForm", "txtDBServer.Text"));
            Assert.Equal("rms", _host.Get("DBConfigForm", "txtDBUser.Text"));
            Assert.Equal("3306", _host.Get("DBConfigForm", "txtPort.Text"));

            _host.ClickButton("DBConfigForm", "btnTestDbConnect");
            // TakeMessageBox closes the box it finds, which lets the test click again afterwards.
            Assert.Equal("数据库连接成功", _host.TakeMessageBox(20));
            // The original password is kept so it can be restored before saving.
            string password = _host.Get("DBConfigForm", "txtDBPwd.Text");
            _host.Set("DBConfigForm", "txtDBPwd.Text", "wrong");
            _host.ClickButton("DBConfigForm", "btnTestDbConnect");
            Assert.Equal("数据库连接失败", _host.TakeMessageBox(20));

            _host.Set("DBConfigForm", "txtDBPwd.Text", password);
            _host.Set("DBConfigForm", "txtDBName.Text", "rms_edited");
            _host.Set("DBConfigForm", "txtPort.Text", "");
            _host.ClickButton("DBConfigForm", "btnOK");
            Assert.True(FormHost.Wait(() => !_host.Forms().Contains("DBConfigForm"), 10));
            Assert.Contains("database=rms_edited", XDocument.Load(settings).Root.Element("DBConnectionString").Value);
            // An empty port box keeps MySQL's default port.
            Assert.Contains("port=3306", XDocument.Load(settings).Root.Element("DBConnectionString").Value);
        }

        [Fact]
        public void ParametersOfRowWithConfigTool_RunTheTool()
        {
            string mark = _install.PathOf("tool-ran");
            // The script only creates the mark file, so the file's existence proves the tool ran.
            File.WriteAllText(_install.PathOf(@"Service\RMSConfig.sh"), "#!/bin/sh\ntouch " + mark + "\n");
            StandInInstall.Exec("chmod", "+x " + _install.PathOf(@"Service\RMSConfig.sh"));
            // With cfgExePath set on WebApi, clicking its parameters cell runs that tool instead
            // of opening DBConfigForm as in the previous test.
            EditConfig(c => c.Descendants("add").First(e => (string)e.Attribute("name") == "WebApi").SetAttributeValue("cfgExePath", @"..\Service\RMSConfig.sh"));
            Start();

            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "colConfig", 0);
            Assert.True(FormHost.Wait(() => File.Exists(mark), 10));
        }

        [Fact]
        public void TrayMenu_ShowsWindow_CloseHides_ExitEnds()
        {
            Start();
            _host.Call("tsmiShowForm_Click", null, EventArgs.Empty);
            Assert.Equal("True", _host.Get("Visible"));
            Assert.Equal("Normal", _host.Get("WindowState"));
            // Closing hides the form rather than ending the program: Form1 stays among the open
            // forms.
            _host.Call("Close");
            Assert.Equal("False", _host.Get("Visible"));
            Assert.Contains("Form1", _host.Forms());

            // Runs this test assembly under mono as an exe with "exit", so FormHost.Main starts
            // another copy of the program and clicks the tray menu's exit.
            var psi = new ProcessStartInfo("mono", "\"" + typeof(FormHost).Assembly.Location + "\" exit " + _install.Dir + " ServiceMonitor ServiceMonitor.exe")
            {
                UseShellExecute = false
            };
            using (Process exit = Process.Start(psi))
            {
                Assert.True(exit.WaitForExit(30000));
                // FormHost.Main returns 3 only when the program leaves the process running, so
                // this code shows the program ended it.
                Assert.Equal(137, exit.ExitCode);
            }
        }
    
        [Fact]
        public void ExeMode_StartStopButton_StartsAndStopsPrograms()
        {
            // Both entries start stopped, so the start buttons have something to start.
            SetStartMode("WebApi", 2);
            SetStartMode("Mysql", 2);
            Start();
            Assert.True(FormHost.Wait(() => Status()[0] == "停止" && Status()[1] == "停止", 10));

            // WebApi starts through ShellExecute, Mysql through RunExeFile.
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcStart", 0);
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcStart", 1);
            // Waits for the processes before the grid, since the status poll trails them.
            Assert.True(FormHost.Wait(() => Runs(@"Service\WebApi.exe") && Runs(@"MySql\bin\mysqld.exe"), 10));
            Assert.True(FormHost.Wait(() => Status()[0] == "运行" && Status()[1] == "运行", 5), string.Join(",", Status()));

            // WebApi is killed by name; mysqld is shut down through its mysqladmin.
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcStart", 0);
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcStart", 1);
            Assert.True(FormHost.Wait(() => !Runs(@"Service\WebApi.exe") && !Runs(@"MySql\bin\mysqld.exe"), 10));
            Assert.True(FormHost.Wait(() => Status()[0] == "停止" && Status()[1] == "停止", 5), string.Join(",", Status()));
        }

        [Fact]
        public void AutomaticPrograms_AreRestarted_ManualOnesStayStopped()
        {
            Start();
            // WebApi is automatic in the default config, so the monitor starts it without a click.
            Assert.True(FormHost.Wait(() => Runs(@"Service\WebApi.exe"), 10));
            using (Process.Start(_install.PathOf(@"Service\Proxy.exe")))
            {
                Assert.True(FormHost.Wait(() => Status()[2] == "运行", 10));
                // Both are killed together: only the automatic WebApi should come back, while
                // manual Proxy stays down.
                _install.Kill(@"Service\WebApi.exe");
                _install.Kill(@"Service\Proxy.exe");
                Assert.True(FormHost.Wait(() => Runs(@"Service\WebApi.exe"), 10));
                Assert.True(FormHost.Wait(() => Status()[2] == "停止", 5));
                Assert.False(Runs(@"Service\Proxy.exe"));
            }
        }

        [Fact]
        public void MysqlFailingSixTimes_CommentsOutCacheSettings()
        {
            // A mysqld that ends at once fails every start the monitor makes.
            File.Copy("/bin/false", _install.PathOf(@"MySql\bin\mysqld.exe"), true);
            Start();

            string myIni = _install.PathOf(@"MySql\my.ini");
            // Polls for up to 30 seconds. The checks then show which settings are commented out
            // and which, such as max_connections, are left as they were.
            Assert.True(FormHost.Wait(() => File.ReadAllText(myIni).Contains("#query_cache_size"), 30));
            string[] lines = File.ReadAllLines(myIni);
            Assert.Contains("#innodb_buffer_pool_size=512M", lines);
            Assert.Contains("#table_open_cache=2000", lines);
            Assert.Contains("#thread_cache_size=10", lines);
            Assert.Contains("max_connections=500", lines);
            Assert.Contains("innodb_log_file_size=48M", lines);
        }

        [Fact]
        public void LogLink_OpensLogFolder_OrProgramFolderWhenMissing()
        {
            string opened = _install.PathOf("explorer.log");
            // The test expects one line per opened folder in the file that EXPLORER_LOG names, and
            // puts the stubs folder first on PATH.
            Environment.SetEnvironmentVariable("EXPLORER_LOG", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(StandInInstall.Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Without Logs\Proxy, row 2 falls back to the ServiceMonitor folder, which is the
            // second expected line.
            Directory.Delete(_install.PathOf(@"Logs\Proxy"));
            Start();

            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcLog", 0);
            Assert.True(FormHost.Wait(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 1, 10));
            _host.ClickCell("dgv", "dataGridView1_CellContentClick", "dgcLog", 2);
            Assert.True(FormHost.Wait(() => File.ReadAllLines(opened).Length == 2, 10));
            // Trailing slashes are trimmed so the logged folders compare equal to PathOf's
            // results.
            Assert.Equal(new[] { _install.PathOf(@"Logs\Service"), _install.PathOf("ServiceMonitor") },
                File.ReadAllLines(opened).Select(l => l.TrimEnd('/')));
        }

        [Fact]
        public void RunModeSwitch_StartsExesOfAutomaticEntries_AndStopsThemGoingBack()
        {
            // Starting in Service mode leaves all four rows stopped, since no exes are launched.
            EditConfig(c => c.Descendants("add").First(e => (string)e.Attribute("key") == "RunMode").SetAttributeValue("value", "Service"));
            Start();
            Assert.True(FormHost.Wait(() => Status().SequenceEqual(new[] { "停止", "停止", "停止", "停止" }), 10));
            // temp.bat is written beside the running executable, here the test host's.
            string batFile = Path.Combine(System.Windows.Forms.Application.StartupPath, "temp.bat");

            // The switch to EXE writes sc commands setting the service to demand, then starts the
            // exes of the automatic entries. Manual Proxy is not started.
            _host.Call("btnChange_Click", null, EventArgs.Empty);
            Assert.Contains("sc config \"RMSMySQL\" start= demand", File.ReadAllText(batFile));
            Assert.True(FormHost.Wait(() => Runs(@"Service\WebApi.exe") && Runs(@"MySql\bin\mysqld.exe") && Runs(@"ROMPrintService\ROMPrintService.exe"), 10));
            Assert.False(Runs(@"Service\Proxy.exe"));

            // The switch back rewrites temp.bat to set the service to auto and stops the exes
            // started above.
            _host.Call("btnChange_Click", null, EventArgs.Empty);
            Assert.Equal("服务", _host.Get("lblRunModel.Text"));
            Assert.Contains("sc config \"RMSMySQL\" start= auto", File.ReadAllText(batFile));
            Assert.True(FormHost.Wait(() => !Runs(@"Service\WebApi.exe") && !Runs(@"MySql\bin\mysqld.exe") && !Runs(@"ROMPrintService\ROMPrintService.exe"), 10));
        }
    }
}

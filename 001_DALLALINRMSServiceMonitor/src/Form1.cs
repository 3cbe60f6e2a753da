/*
 * Runs a tray window that watches a configured list of background programs, shows whether each one
 * runs, and starts or stops them either as Windows services or as plain executables. The
 * constructor loads the list from the "monitor" configuration section and the run mode from
 * appSettings, then starts two endless polling loops. One loop records each entry's state (0
 * stopped, 1 running, 2 no executable path) in a dictionary keyed by list index and copies it into
 * the grid; the other restarts stopped entries set to automatic. Grid row i, list index i and
 * dictionary key i always name the same entry, because rows are added in list order. Switching
 * mode pauses both loops through _isCheckServiceStatusIng, rewrites the services' start types with
 * a generated batch file and restarts entries in the other mode, and a one-second timer ends the
 * pause after a countdown.
 */
using Microsoft.Win32;
using DALLALIN.RMS.ServiceMonitor.Configs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DALLALIN.RMS.ServiceMonitor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Values for the nShowCmd argument of ShellExecute; of these, this class passes only
        /// SW_HIDE, so exe-mode launches open no visible window.
        /// </summary>
        public enum ShowWindowCommands : int
        {
            /// <summary>
            /// Hides the window and activates another window.
            /// </summary>
            SW_HIDE = 0,
            /// <summary>
            /// Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.
            /// </summary>
            SW_SHOWNORMAL = 1,
            /// <summary>
            /// Same value as SW_SHOWNORMAL, so the enum has duplicate values and turning 1 back
            /// into a name may give either one.
            /// </summary>
            SW_NORMAL = 1,
            /// <summary>
            /// Activates the window and displays it as a minimized window.
            /// </summary>
            SW_SHOWMINIMIZED = 2,
            /// <summary>
            /// Maximizes the specified window.
            /// </summary>
            SW_SHOWMAXIMIZED = 3,
            /// <summary>
            /// Activates the window and displays it as a maximized window.
            /// </summary>
            SW_MAXIMIZE = 3,
            /// <summary>
            /// Displays a window in its most recent size and position. This value 
            /// is similar to <see cref="Win32.ShowWindowCommand.SW_SHOWNORMAL"/>, except 
            /// the window is not actived.
            /// </summary>
            SW_SHOWNOACTIVATE = 4,
            /// <summary>
            /// Activates the window and displays it in its current size and position. 
            /// </summary>
            SW_SHOW = 5,
            /// <summary>
            /// Minimizes the specified window and activates the next top-level 
            /// window in the Z order.
            /// </summary>
            SW_MINIMIZE = 6,
            /// <summary>
            /// Displays the window as a minimized window. This value is similar to
            /// <see cref="Win32.ShowWindowCommand.SW_SHOWMINIMIZED"/>, except the 
            /// window is not activated.
            /// </summary>
            SW_SHOWMINNOACTIVE = 7,
            /// <summary>
            /// Displays the window in its current size and position. This value is 
            /// similar to <see cref="Win32.ShowWindowCommand.SW_SHOW"/>, except the 
            /// window is not activated.
            /// </summary>
            SW_SHOWNA = 8,
            /// <summary>
            /// Activates and displays the window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when restoring a minimized window.
            /// </summary>
            SW_RESTORE = 9,
            /// <summary>
            /// Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the 
            /// program that started the application.
            /// </summary>
            SW_SHOWDEFAULT = 10,
            /// <summary>
            /// Equal to the largest command value, SW_SHOWDEFAULT, so it marks the top of the range
            /// rather than a separate command.
            /// </summary>
            SW_MAX = 10
        }
        /// <summary>
        /// Windows sends this message to ask whether the session may end; WndProc watches for it
        /// and for WM_ENDSESSION.
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x0011;
        /// <summary>
        /// Set by WndProc when either session-end message arrives, then read and cleared by
        /// FrmMain_FormClosing so that one close goes through instead of becoming a hide. It is
        /// static, so every instance of the form shares it.
        /// </summary>
        private static bool systemShutdown = false;
        private static int WM_ENDSESSION = 0x0016;

        /// <summary>
        /// User32 call that registers, for the given window handle, a reason text shown while that
        /// window blocks shutdown.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);

        /// <summary>
        /// Kernel32 INI-file reader and writer working on a section/key pair in the file at
        /// filePath; the reader fills retVal with at most size characters and falls back to defVal
        /// when the key is absent.
        /// </summary>
        [DllImport("kernel32")]//返回取得字符串缓冲区的长度  
        private static extern int
        GetPrivateProfileString(string section,
        string key, string defVal, StringBuilder retVal,
         int size, string filePath);
        //写INI文件  
        [DllImport("kernel32")]
        private static extern long
         WritePrivateProfileString(string section,
         string key, string val, string filePath);
        /// <summary>
        ///  执行外部程序：这个方法，可以使用操作系统的关联来执行程序。
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string lpOperation, //"open"打开
            string lpFile, //你需要打开的对象。
            string lpParameters, //其他参数
            string lpDirectory,
            int nShowCmd);

        /// <summary>
        /// Holds the service list as Base64 text of BinaryFormatter output beside the executable;
        /// SaveServiceInfoFile writes it and LoadServiceInfoFile reads it.
        /// </summary>
        private string _servicefile = Path.Combine(Application.StartupPath, "ServiceMonitor.dt");
        /// <summary>
        /// Holds the run mode as the enum's integer in plain text, for LoadRunModeFile and
        /// SaveRunModeFile.
        /// </summary>
        private string _currentRunModeFile = Path.Combine(Application.StartupPath, "RunMode.dt");
        /// <summary>
        /// The monitored entries. An index here is also the key in _currentServiceStatusDic and the
        /// row number in dgv, so the order must not change after Form1_Load fills the grid.
        /// </summary>
        private List<TempServiceInfo> _monitorServiceList;
        /// <summary>
        /// Items for the start-mode combo column: key 0 shows automatic, key 1 shows manual, and an
        /// entry's StartMode is the key plus 1.
        /// </summary>
        private List<KeyValuePair<int, string>> _startMode;
        /// <summary>
        /// Decides how StartOrStopService acts: through ServiceController and sc in Service mode,
        /// or by launching and killing processes in Exe mode.
        /// </summary>
        private RunMode _currentMode;//当前监控方式:服务/exe
        /// <summary>
        /// Written by the status loop on a worker thread and read by the grid refresh, the restart
        /// loop and RunModeChange; 0 means stopped, 1 running, 2 an entry with no executable path.
        /// </summary>
        private ConcurrentDictionary<int, int> _currentServiceStatusDic;
        /// <summary>
        /// Both polling loops sleep this long after each pass, so a stopped automatic entry is
        /// restarted about two seconds after it is seen.
        /// </summary>
        private const int _checkServiceStatusTimerInterval = 2000;//服务状态定时检查间隔时间(毫秒)
        /// <summary>
        /// While true, both background loops skip their work; ReStartChangeWait sets it and the
        /// countdown timer clears it, so automatic restarts and grid updates stay out of a mode
        /// switch.
        /// </summary>
        private bool _isCheckServiceStatusIng = false;
        /// <summary>
        /// True when the OnlyService setting is "1"; then the mode stays Service, the switch button
        /// is hidden, and ReadServiceInfo checks that each service is installed.
        /// </summary>
        private bool _isOnlyService = true;
        /// <summary>
        /// Opened once for the executable's own .config file; the start-mode combo and the mode
        /// button both change and save settings through this same object.
        /// </summary>
        private Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        /// <summary>
        /// The order matters: controls must exist before colConfig is removed, and the service
        /// list, run mode and status dictionary must all be ready before the two background tasks
        /// start reading them.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            var onlyService = ConfigurationManager.AppSettings["OnlyService"];
            // Any value other than exactly "1", a missing key included, leaves this false.
            _isOnlyService = "1".Equals(onlyService);

            var paramVisiable = ConfigurationManager.AppSettings["ParamVisiable"];
            _paramVisiable = "1".Equals(paramVisiable);
            // A column removed from the grid reports Index -1, so the click handler's colConfig
            // comparisons never match a real column, and Form1_Load only touches colConfig cells
            // when _paramVisiable is true.
            if (!_paramVisiable)
            {
                dgv.Columns.Remove("colConfig");
            }

            InitStartModeDic();
            ReadServiceInfo();
            ReadServiceRunMode();
            _currentServiceStatusDic = new ConcurrentDictionary<int, int>();
            // Both loops run forever on task threads and touch the window only through Invoke.
            Task.Factory.StartNew(CheckServiceStatusTimerTask);
            Task.Factory.StartNew(AutoStartServiceTask);

            // A Forms timer ticks on the UI thread, so _changeWaitTimer_Tick can set button text
            // directly; one tick per second drives the countdown.
            _changeWaitTimer = new System.Windows.Forms.Timer();
            _changeWaitTimer.Enabled = false;
            _changeWaitTimer.Tick += _changeWaitTimer_Tick;
            _changeWaitTimer.Interval = 1000;
        }



        /// <summary>
        /// Restart loop. On each pass, if any entry has state 0 it shows the n_y tray icon and asks
        /// StartOrStopService to start every stopped entry whose StartMode is 1, the automatic
        /// choice; otherwise it shows the n_z icon. Entries in state 2 are never touched, and
        /// exceptions are logged without ending the loop.
        /// </summary>
        private void AutoStartServiceTask()
        {
            while (true)
            {
                // While a mode switch holds this flag the pass is skipped, so nothing is restarted
                // during the countdown.
                if (!this._isCheckServiceStatusIng)
                {
                    try
                    {
                        if (this._currentServiceStatusDic.Count(t => t.Value == 0) > 0)
                        {
                            // The tray icon belongs to the UI thread, so the change is marshalled
                            // there and this thread waits for it.
                            this.Invoke(new Action(() =>
                            {
                                notifyIcon1.Icon = Properties.Resources.n_y;
                            }));
                            _currentServiceStatusDic.Where(t => t.Value == 0).ToList().ForEach(t =>
                            {
                                if (_monitorServiceList[t.Key].StartMode == 1)
                                {
                                    // For the MySQL entry, outside a countdown, each pass that
                                    // finds it stopped adds one to mysqlFailTimes; on the sixth
                                    // such pass the cache settings in its my.ini are commented out
                                    // and the count goes back to zero, and then the start is
                                    // tried.
                                    if (_monitorServiceList[t.Key].Name.Equals("Mysql", StringComparison.OrdinalIgnoreCase) && !_changeWaitTimer.Enabled)
                                    {
                                        mysqlFailTimes++;
                                        if (mysqlFailTimes > 5)
                                        {
                                            // The ini path comes from the executable path:
                                            // C:\x\mysql\bin\mysqld.exe becomes C:\x\mysql\my.ini.
                                            // Path.Combine returns an absolute second path
                                            // unchanged, so the startup folder only prefixes a
                                            // relative one.
                                            ResetMysqlCache(Path.Combine(Application.StartupPath, _monitorServiceList[t.Key].Path.Replace(Path.Combine("bin", "mysqld.exe"), "my.ini")));
                                            mysqlFailTimes = 0;
                                        }
                                    }
                                    StartOrStopService(t.Key, true);
                                }
                            });
                        }
                        else
                        {
                            this.Invoke(new Action(() =>
                            {
                                notifyIcon1.Icon = Properties.Resources.n_z;
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error("定时检查服务运行状态", e);
                    }

                    Thread.Sleep(_checkServiceStatusTimerInterval);
                }
            }

        }
        /// <summary>
        /// Runs the countdown after a mode switch; ReStartChangeWait enables it and its own tick
        /// handler stops it.
        /// </summary>
        private System.Windows.Forms.Timer _changeWaitTimer;
        /// <summary>
        /// Seconds counted so far in the current countdown; ReStartChangeWait resets it to 0.
        /// </summary>
        private int _changeWaitCurrent;

        private const int _changeWaitSecond = 10;

        /// <summary>
        /// Each tick below the limit adds one and shows the seconds left, so ticks 1 to 10 show 9
        /// down to 0. The next tick, about eleven seconds after the start, clears
        /// _isCheckServiceStatusIng so both loops resume, enables the button again and stops the
        /// timer.
        /// </summary>
        private void _changeWaitTimer_Tick(object sender, EventArgs e)
        {
            if (_changeWaitCurrent < _changeWaitSecond)
            {
                _changeWaitCurrent++;
                btnChange.Text = (_currentMode == RunMode.Service ? "切换为 EXE 模式" : "切换为服务模式") + "(" + (_changeWaitSecond - _changeWaitCurrent) + ")";
                return;
            }
            _isCheckServiceStatusIng = false;
            btnChange.Enabled = true;
            btnChange.Text = _currentMode == RunMode.Service ? "切换为 EXE 模式" : "切换为服务模式";
            _changeWaitTimer.Stop();
            _changeWaitTimer.Enabled = false;
        }

        private bool _paramVisiable;
        /// <summary>
        /// Passes that found the MySQL entry stopped since the last cache reset; see
        /// AutoStartServiceTask.
        /// </summary>
        private byte mysqlFailTimes = 0;

        /// <summary>
        /// Builds the list from the "monitor" section, and returns an empty list when that section
        /// is missing or has no entries. CfgExePath and LogPath are resolved against the
        /// application base folder, and so is Path unless it holds a colon. An executable or config
        /// tool that does not exist is logged and cleared, which later gives the entry state 2 and
        /// makes StartOrStopService skip it; a missing log folder falls back to the base folder. An
        /// exception is logged and whatever was collected so far is returned.
        /// </summary>
        private List<TempServiceInfo> GetMonitorServiceList()
        {
            var list = new List<TempServiceInfo>();
            string path = Application.StartupPath;
            try
            {
                var configSection = (config.GetSection("monitor")) as MonitorSection;
                if (configSection == null || configSection.MonitorServiceCollection == null || configSection.MonitorServiceCollection.Count == 0)
                {
                    return new List<TempServiceInfo>();
                }

                var serviceCollection = configSection.MonitorServiceCollection;
                foreach (TempServiceInfo service in serviceCollection)
                {
                    // The entry with this name takes its path from the registry instead of the
                    // config file and gets no config tool and no log link.
                    if (service.Name == "ROMPrintService")
                    {
                        service.Path = GetROMPrintServicePath();
                        service.CfgExePath = string.Empty;
                        service.LogPath = string.Empty;
                    }
                    if (!string.IsNullOrWhiteSpace(service.CfgExePath))
                    {
                        service.CfgExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, service.CfgExePath);
                        var cfgExeInfo = new FileInfo(service.CfgExePath);
                        if (cfgExeInfo.Exists)
                        {
                            service.CfgExePath = cfgExeInfo.FullName;
                        }
                        else
                        {
                            LogUtil.Warn("路径：" + service.CfgExePath + "不存在！");
                            service.CfgExePath = string.Empty;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(service.Path))
                    {
                        // A colon is read as a drive letter: C:\svc\a.exe stays as written, while
                        // bin\a.exe becomes the base folder plus bin\a.exe.
                        if (!service.Path.Contains(":"))
                        {
                            service.Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, service.Path);
                        }
                        var serviceInfo = new FileInfo(service.Path);
                        if (serviceInfo.Exists)
                        {
                            service.Path = serviceInfo.FullName;
                        }
                        else
                        {
                            LogUtil.Warn("路径：" + service.Path + "不存在！");
                            service.Path = string.Empty;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(service.LogPath))
                    {
                        service.LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, service.LogPath);
                        var logDir = new DirectoryInfo(service.LogPath);
                        if (logDir.Exists)
                        {
                            service.LogPath = logDir.FullName;
                        }
                        else
                        {
                            service.LogPath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName;
                        }
                    }
                }

                // A second pass copies the resolved Path into ExeFullName, the value that the
                // status check and process matching compare with MainModule.FileName.
                foreach (TempServiceInfo service in serviceCollection)
                {
                    service.ExeFullName = service.Path;
                    list.Add(service);
                    LogUtil.Info(service.Name + ":path=" + service.Path);
                }

            }
            catch (Exception ex)
            {
                LogUtil.Error("监控服务列表配置错误", ex);
            }
            return list;
        }

        /// <summary>
        /// Reads the print service install location from HKLM\Software\Cyterel\ROMPrintService,
        /// using Wow6432Node on 64-bit Windows when that key exists. It returns a path only when
        /// IsInstall is 1 and InstallPath is set, and otherwise returns an empty string.
        /// </summary>
        private string GetROMPrintServicePath()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software");
            if (Environment.Is64BitOperatingSystem && regKey.GetSubKeyNames().Contains("Wow6432Node"))
            {
                regKey = regKey.OpenSubKey("Wow6432Node");
            }
            var cyterelKey = regKey.OpenSubKey("Cyterel");
            if (cyterelKey == null)
            {
                return string.Empty;
            }
            var printServiceKey = cyterelKey.OpenSubKey("ROMPrintService");
            if (printServiceKey != null)
            {
                int isInstall;
                // Convert.ToString of a missing value gives an empty string, so TryParse fails and
                // isInstall stays 0, which counts as not installed.
                int.TryParse(Convert.ToString(printServiceKey.GetValue("IsInstall")), out isInstall);
                var path = printServiceKey.GetValue("InstallPath");
                if (isInstall == 1 && path != null)
                {
                    // The file name is joined with a backslash, so an InstallPath of C:\p gives
                    // C:\p\ROMPrintService.exe, and one ending in a backslash gives a doubled
                    // separator.
                    return path.ToString() + @"\ROMPrintService.exe";
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// The keys are the combo's ValueMember and are one less than StartMode, as Form1_Load and
        /// comboBox_SelectedIndexChanged both assume.
        /// </summary>
        private void InitStartModeDic()
        {
            _startMode = new List<KeyValuePair<int, string>>();
            _startMode.Add(new KeyValuePair<int, string>(0, "自动"));
            _startMode.Add(new KeyValuePair<int, string>(1, "手动"));
        }

        /// <summary>
        /// Handles clicks on the start/stop, log and config columns for real rows; the row index
        /// serves as the index into _monitorServiceList.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == dgcStart.Index || e.ColumnIndex == dgcLog.Index || e.ColumnIndex == colConfig.Index)
                && (e.RowIndex >= 0 && e.RowIndex <= dgv.Rows.Count - 1))
            {
                if (e.ColumnIndex == dgcStart.Index)
                {
                    bool isRun = false;
                    // The entry counts as running only when a process with its name also has its
                    // main module at ExeFullName, so a same-named program elsewhere is ignored.
                    Process p = Process.GetProcessesByName(_monitorServiceList[e.RowIndex].ProcessName).FirstOrDefault(
                                t => t.MainModule.FileName.Equals(
                                        _monitorServiceList[e.RowIndex].ExeFullName,
                                        StringComparison.CurrentCultureIgnoreCase));
                    if (p != null)
                    {
                        isRun = true;
                    }
                    try
                    {
                        StartOrStopService(e.RowIndex, !isRun);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Error("切换服务启动/停止发生异常", ex);
                        // After a failure the button text is set from the state before the click:
                        // "停止" if the process was found, "运行" if not.
                        dgv[e.ColumnIndex, e.RowIndex].Value = p != null ? "停止" : "运行";
                    }
                }
                else if (_paramVisiable && e.ColumnIndex == colConfig.Index)
                {
                    // Without a separate config tool only the WebApi entry has a built-in editor,
                    // which opens the Data\Settings.config file beside its executable; any other
                    // name does nothing.
                    if (string.IsNullOrEmpty(_monitorServiceList[e.RowIndex].CfgExePath))
                    {
                        //读取配置参数
                        string path = Path.GetDirectoryName(_monitorServiceList[e.RowIndex].ExeFullName);
                        string settingsFile = Path.Combine(path, "Data", "Settings.config");

                        switch (_monitorServiceList[e.RowIndex].Name)
                        {
                            case "WebApi":
                                using (DBConfigForm webApiConfig = new DBConfigForm(_monitorServiceList[e.RowIndex].Name, settingsFile))
                                {
                                    webApiConfig.ShowDialog();
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Path.Combine returns CfgExePath unchanged when it is already absolute,
                        // as GetMonitorServiceList makes it.
                        string fileName = Path.Combine(Application.StartupPath, _monitorServiceList[e.RowIndex].CfgExePath);
                        if (!File.Exists(fileName))
                        {
                            MessageBox.Show(string.Format("指定文件{0}不存在", fileName));
                            return;
                        }
                        using (Process myProcess = new Process())
                        {
                            ProcessStartInfo psi = new ProcessStartInfo(fileName);
                            myProcess.StartInfo = psi;
                            myProcess.Start();
                            // WaitForExit runs on the UI thread, so the window does not respond
                            // until the config tool is closed.
                            myProcess.WaitForExit();
                        }
                    }
                }
                else
                {
                    // Opens Explorer on the entry's log folder; cells of entries without a LogPath
                    // show no link text.
                    string fileName = Path.Combine(Application.StartupPath, _monitorServiceList[e.RowIndex].LogPath);
                    Process.Start("Explorer.exe", fileName);
                }
            }
        }

        /// <summary>
        /// Binds the start-mode combo, adds one row per entry in list order, then hides the form so
        /// the program starts in the tray. The first state shown comes from IsServiceRun, which
        /// matches by process name only; the status loop later replaces it with the path-checked
        /// state.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            DataGridViewComboBoxColumn column = dgv.Columns["dgcAuto"] as DataGridViewComboBoxColumn;
            column.DataSource = _startMode;
            column.DisplayMember = "Value";
            column.ValueMember = "Key";

            _monitorServiceList.ForEach(t =>
            {
                var index = dgv.Rows.Add();
                var isRun = IsServiceRun(t);
                dgv["dgcServiceName", index].Value = t.Name;
                dgv["dgcRemark", index].Value = t.Remark;
                dgv["dgcStatus", index].Value = isRun ? "运行" : "停止";
                dgv["dgcStart", index].Value = isRun ? "停止" : "启动";
                // StartMode 1 becomes combo value 0 (automatic) and StartMode 2 becomes 1
                // (manual).
                dgv["dgcAuto", index].Value = t.StartMode - 1;
                if (!string.IsNullOrWhiteSpace(t.LogPath))
                {
                    dgv["dgcLog", index].Value = "查看";
                }
                if (_paramVisiable)
                {
                    // These three entries get a plain text cell in place of the button cell, so
                    // they show no config button.
                    if (t.Name.Equals("Mysql", StringComparison.OrdinalIgnoreCase)
                        || t.Name.Equals("Proxy", StringComparison.OrdinalIgnoreCase)
                        || t.Name.Equals("ROMPrintService", StringComparison.OrdinalIgnoreCase))
                    {
                        dgv["colConfig", index] = new DataGridViewTextBoxCell();
                    }
                    else
                    {
                        dgv["colConfig", index].Value = "参数配置";
                    }
                }

            });

            // Subscribed here so that each combo editor the grid shows is wired to
            // comboBox_SelectedIndexChanged.
            dgv.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dgv_EditingControlShowing);
            // The tray icon's double-click and its menu item bring the window back.
            Visible = false;
        }

        /// <summary>
        /// Only the start-mode column uses combo cells, so the change handler is attached to that
        /// column's editor alone.
        /// </summary>
        private void dgv_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if ((sender as DataGridView).CurrentCell.GetType().Name == "DataGridViewComboBoxCell")
            {
                var comboBox = e.Control as ComboBox;
                // The grid reuses its editing control, so the handler is removed before it is added.
                comboBox.SelectedIndexChanged -= comboBox_SelectedIndexChanged;
                comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Stores the chosen start mode as the combo index plus 1. The config is saved only when
        /// the value actually changed, and a failed save is logged.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox current = sender as ComboBox;
            // dgv.CurrentCellAddress.Y is the row being edited and so also the list index; picking
            // index 1 stores StartMode 2, and picking the value already stored returns without
            // saving.
            if (current.SelectedIndex >= 0 && _monitorServiceList[dgv.CurrentCellAddress.Y].StartMode != current.SelectedIndex + 1)
            {
                // Entries built by GetMonitorServiceList are the monitor section's own elements,
                // so the new StartMode is written out when config is saved.
                _monitorServiceList[dgv.CurrentCellAddress.Y].StartMode = current.SelectedIndex + 1;
            }
            else
            {
                return;
            }
            try
            {
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception ex)
            {
                LogUtil.Error("保存启动方式发生异常", ex);
            }
        }

        /// <summary>
        /// Converts the list to TempService records, serializes them with BinaryFormatter into
        /// memory and writes the bytes as one Base64 string, replacing any earlier file. Errors are
        /// logged and not thrown.
        /// </summary>
        private void SaveServiceInfoFile()
        {
            try
            {
                using (FileStream stream = new FileStream(_servicefile, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    string text = string.Empty;
                    using (MemoryStream memory = new MemoryStream())
                    {
                        List<TempService> servicesList = _monitorServiceList.ConvertAll<TempService>(InfoToService);
                        formatter.Serialize(memory, servicesList);
                        BinaryReader br = new BinaryReader(memory);
                        // The stream must be rewound after Serialize, or ReadBytes would start at
                        // its end and return nothing.
                        memory.Position = 0;
                        text = Convert.ToBase64String(br.ReadBytes((int)memory.Length));
                        br.Close();
                    }
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(text);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("保存服务状态信息发生异常", ex);
            }
        }

        /// <summary>
        /// Reads the mode from RunMode.dt, the file-based counterpart of ReadServiceRunMode. In
        /// only-service mode it keeps Service and hides the switch button. A missing file, or text
        /// that int.Parse rejects, leaves Service and rewrites the file with it.
        /// </summary>
        private void LoadRunModeFile()
        {
            _currentMode = RunMode.Service;
            if (_isOnlyService)
            {
                btnChange.Visible = false;
                return;
            }
            bool isNeedSave = false;
            if (File.Exists(_currentRunModeFile))
            {
                try
                {
                    using (FileStream stream = new FileStream(_currentRunModeFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string text = sr.ReadToEnd();
                            // The file holds the enum's integer as text, in the form
                            // SaveRunModeFile writes.
                            _currentMode = (RunMode)int.Parse(text);
                            isNeedSave = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Error("读取服务运行模式状态文件发生异常", ex);
                }
            }
            SetCurrentModeRemark();
            if (!isNeedSave)
            {
                SaveRunModeFile();
            }
        }

        /// <summary>
        ///从配置文件中读取服务当前运行模式
        /// </summary>
        private void ReadServiceRunMode()
        {
            _currentMode = RunMode.Service;
            if (_isOnlyService)
            {
                btnChange.Visible = false;
                return;
            }
            string mode = ConfigurationManager.AppSettings["RunMode"];
            if (mode == null)
            {
                // When the key is missing, it is appended to ServiceMonitor.exe.config with the
                // value "Service", so later runs find it.
                XElement element = XElement.Load(Path.Combine(Application.StartupPath, "ServiceMonitor.exe.config"));
                XElement addElement = new XElement("add");
                addElement.SetAttributeValue("key", "RunMode");
                addElement.SetAttributeValue("value", "Service");
                element.Element("appSettings").Add(addElement);
                element.Save(Path.Combine(Application.StartupPath, "ServiceMonitor.exe.config"));
                _currentMode = RunMode.Service;
            }
            else
            {
                // The comparison ignores case, and any other value, even a misspelt one, selects
                // Exe.
                _currentMode = mode.Equals("Service", StringComparison.CurrentCultureIgnoreCase) ? RunMode.Service : RunMode.Exe;
            }

            SetCurrentModeRemark();
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so afterwards it holds only the integer just
        /// written. Errors are logged.
        /// </summary>
        private void SaveRunModeFile()
        {
            try
            {
                using (FileStream stream = new FileStream(_currentRunModeFile, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write((int)_currentMode);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("保存服务运行模式状态文件发生异常", ex);
            }
        }

        /// <summary>
        /// Restores the list from ServiceMonitor.dt: the Base64 text is decoded, deserialized
        /// through ServiceListBinder and converted back with ServiceToInfo. If the file is missing
        /// or any step fails, ReadServiceInfo rebuilds the list from configuration and the file is
        /// written again from that list.
        /// </summary>
        private void LoadServiceInfoFile()
        {
            _monitorServiceList = null;
            bool isNeedSave = false;
            bool isResetData = true;
            if (File.Exists(_servicefile))
            {
                try
                {
                    using (FileStream stream = new FileStream(_servicefile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string text = sr.ReadToEnd();
                            BinaryFormatter deserializer = new BinaryFormatter();
                            deserializer.Binder = new ServiceListBinder();
                            List<TempService> serviceList = null;
                            byte[] data = Convert.FromBase64String(text);
                            using (MemoryStream memory = new MemoryStream())
                            {
                                memory.Write(data, 0, data.Length);
                                memory.Position = 0;
                                // A result of another type gives null here, ConvertAll then
                                // throws, and the catch falls back to configuration.
                                serviceList = deserializer.Deserialize(memory) as List<TempService>;
                                _monitorServiceList = serviceList.ConvertAll<TempServiceInfo>(ServiceToInfo);
                                memory.Close();
                            }
                        }
                    }
                    isNeedSave = true;
                }
                catch (Exception ex)
                {
                    _monitorServiceList = null;
                    LogUtil.Error("读取服务信息文件发生异常", ex);
                }
            }
            if (_monitorServiceList == null)
            {
                ReadServiceInfo();
            }
            // isNeedSave becomes true only after a successful read, so the file is written only
            // when it was missing or could not be read.
            if (!isNeedSave && isResetData)
            {
                SaveServiceInfoFile();
            }
        }

        /// <summary>
        /// 只允许反序列化服务列表及本程序集中的类型
        /// </summary>
        private sealed class ServiceListBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the name without throwing on failure, then accepts exactly
            /// List&lt;TempService&gt;, any type from TempService's assembly, primitives and
            /// string. Anything else, or a name that does not resolve, throws
            /// SerializationException, which stops the whole read and sends LoadServiceInfoFile to
            /// its fallback.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null
                    && (type == typeof(List<TempService>)
                        || type.Assembly == typeof(TempService).Assembly
                        || type.IsPrimitive
                        || type == typeof(string)))
                {
                    return type;
                }
                throw new SerializationException("不允许反序列化的类型：" + typeName);
            }
        }

        /// <summary>
        /// Loads the list from configuration and writes status text into lblError. When the list is
        /// empty or its first entry's executable does not exist, the program is treated as being in
        /// the wrong folder and the install check is skipped.
        /// </summary>
        private void ReadServiceInfo()
        {
            _monitorServiceList = GetMonitorServiceList();

            if (_monitorServiceList.Count == 0 || !File.Exists(_monitorServiceList[0].ExeFullName))
            {
                lblError.Text = @"服务文件不存在,请将此程序放到RMS服务安装根路径下再运行(目录一般为C:\Program Files\Cyterel\RMS\Service)";
                return;
            }
            lblError.Text = "";
            if (_isOnlyService)
            {
                _monitorServiceList.ForEach(t =>
                {
                    if (!string.IsNullOrWhiteSpace(t.Path))
                    {
                        try
                        {
                            // Reading Status throws when no service of that name is installed, so
                            // the catch adds one line per such entry to the message.
                            using (ServiceController service = new ServiceController(t.ServiceName))
                            {
                                var temp = service.Status;
                            }
                        }
                        catch
                        {
                            lblError.Text += "服务[" + t.Name + @"]未在本机正常安装,请重新安装该服务" + "\r\n";
                        }
                    }

                });
            }

        }

        /// <summary>
        /// Copies a deserialized record field by field into a TempServiceInfo, casting StartMode to
        /// int.
        /// </summary>
        private static TempServiceInfo ServiceToInfo(TempService s)
        {
            return new TempServiceInfo
            {
                CfgExePath = s.CfgExePath,
                ExeFullName = s.ExeFullName,
                LogPath = s.LogPath,
                Name = s.Name,
                Path = s.Path,
                ProcessName = s.ProcessName,
                Remark = s.Remark,
                ServiceName = s.ServiceName,
                StartMode = (int)s.StartMode
            };
        }

        /// <summary>
        /// Builds the TempService record that SaveServiceInfoFile serializes, copying the entry's
        /// paths and names.
        /// </summary>
        private static TempService InfoToService(TempServiceInfo s)
        {
            return new TempService
            {
                CfgExePath = s.CfgExePath,
                ExeFullName = s.ExeFullName,
                LogPath = s.LogPath,
                Name = s.Name,
                Path = s.Path,
                ProcessName = s.ProcessName,
                Remark = s.Remark,
                ServiceName = s.ServiceName
            };
        }

        /// <summary>
        /// Status loop: each pass recomputes every entry's state off the UI thread with
        /// GetServiceRunStatus, then writes it into grid row i from dictionary key i. State 0 shows
        /// stopped with a run button, 1 shows running with a stop button, and 2 shows not installed
        /// with "--". Failures in either step are logged and the loop goes on after its sleep.
        /// </summary>
        private void CheckServiceStatusTimerTask()
        {
            while (true)
            {
                if (!this._isCheckServiceStatusIng)
                {
                    try
                    {
                        GetServiceRunStatus();

                        // Invoke waits for the UI thread, so the sleep starts only after the grid
                        // has been updated.
                        this.Invoke(new Action(() =>
                        {
                            try
                            {
                                for (int i = 0; i < dgv.Rows.Count; i++)
                                {
                                    // ConcurrentDictionary's indexer throws for a missing key, so
                                    // a row without a computed state ends this refresh and is
                                    // logged.
                                    if (_currentServiceStatusDic[i] == 0)
                                    {
                                        dgv["dgcStatus", i].Value = "停止";
                                        dgv["dgcStart", i].Value = "运行";
                                    }
                                    else if (_currentServiceStatusDic[i] == 1)
                                    {
                                        dgv["dgcStatus", i].Value = "运行";
                                        dgv["dgcStart", i].Value = "停止";
                                    }
                                    else
                                    {
                                        dgv["dgcStatus", i].Value = "未安装";
                                        dgv["dgcStart", i].Value = "--";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Error("定时检查服务运行状态", ex);
                            }
                        }));
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error("定时检查服务运行状态", e);
                    }

                    Thread.Sleep(_checkServiceStatusTimerInterval);
                }

            }
        }

        /// <summary>
        /// Returns true when any process has the entry's ProcessName, ignoring case; unlike
        /// GetServiceRunStatus it does not compare executable paths. Errors are logged and give
        /// false.
        /// </summary>
        private bool IsServiceRun(TempServiceInfo serviceInfo)
        {
            bool result = false;
            try
            {
                var localProcessArray = Process.GetProcesses();
                if (localProcessArray != null && localProcessArray.Length > 0)
                {
                    var temp = localProcessArray.FirstOrDefault(t => t.ProcessName.Equals(serviceInfo.ProcessName, StringComparison.CurrentCultureIgnoreCase));
                    if (temp != null)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("获取服务运行状态发生异常", ex);
            }
            return result;
        }

        /// <summary>
        /// Fills _currentServiceStatusDic from one process snapshot: an entry without a Path gets
        /// 2, one with a process matching both name and main-module path gets 1, and the rest get
        /// 0. A MainModule read that throws is not caught here; it ends the pass and the calling
        /// loop logs it.
        /// </summary>
        public void GetServiceRunStatus()
        {
            var localProcessArray = Process.GetProcesses();
            if (localProcessArray != null && localProcessArray.Length > 0)
            {
                for (int i = 0; i < _monitorServiceList.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                    {
                        // This one named entry retries the registry lookup on every pass, so a
                        // service installed while the monitor runs is picked up without a restart.
                        if (_monitorServiceList[i].Name == "ROMPrintService")
                        {
                            _monitorServiceList[i].Path = GetROMPrintServicePath();
                            _monitorServiceList[i].ExeFullName = _monitorServiceList[i].Path;
                        }

                        if (string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                        {
                            _currentServiceStatusDic[i] = 2;
                            continue;
                        }
                    }
                    TempServiceInfo serviceInfo = _monitorServiceList[i];
                    int status = 0;
                    // The name test comes first and && stops there, so MainModule is read only for
                    // processes with the right name.
                    var temp = localProcessArray.FirstOrDefault(
                                t => t.ProcessName.Equals(serviceInfo.ProcessName, StringComparison.CurrentCultureIgnoreCase)
                                && t.MainModule.FileName.Equals(serviceInfo.ExeFullName, StringComparison.CurrentCultureIgnoreCase));
                    if (temp != null)
                    {
                        status = 1;
                    }
                    _currentServiceStatusDic[i] = status;
                }
            }
            else
            {
                // With an empty snapshot every entry that has a path is marked stopped.
                for (int i = 0; i < _monitorServiceList.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                    {
                        _currentServiceStatusDic[i] = 2;
                    }
                    else
                    {
                        _currentServiceStatusDic[i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Starts or stops one entry according to _currentMode, ignoring entries with no Path; any
        /// exception ends in the outer log. Service mode goes through ServiceController, Exe mode
        /// launches or kills processes. The restart loop, the grid button and RunModeChange all
        /// call it, from different threads.
        /// </summary>
        private void StartOrStopService(int serviceIndex, bool isStart)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_monitorServiceList[serviceIndex].Path))
                {
                    return;
                }
                if (_currentMode == RunMode.Service)
                {
                    using (ServiceController service = new ServiceController(_monitorServiceList[serviceIndex].ServiceName))
                    {
                        if (isStart)
                        {
                            // A mysqld already running from this entry's executable, for example
                            // one left from Exe mode, makes the start return early.
                            if (_monitorServiceList[serviceIndex].Name == "Mysql")
                            {
                                var p = Process.GetProcessesByName(_monitorServiceList[serviceIndex].ProcessName).FirstOrDefault(
                                p0 => p0.ProcessName.Equals("mysqld", StringComparison.CurrentCultureIgnoreCase)
                                                        && p0.MainModule.FileName.Equals(_monitorServiceList[serviceIndex].ExeFullName, StringComparison.CurrentCultureIgnoreCase));
                                if (p != null)
                                {
                                    return;
                                }
                            }
                            // Start is called only for a service that is neither starting nor
                            // running, so later restart passes leave it alone while it comes up.
                            if (service.Status != ServiceControllerStatus.StartPending && service.Status != ServiceControllerStatus.Running)
                            {
                                try
                                {
                                    service.Start();
                                    this.Invoke(new Action(() => lblError.Text = ""));
                                }
                                catch (Exception ex)
                                {
                                    LogUtil.Error(string.Format("启动服务{0}错误", service.ServiceName), ex);
                                }
                            }
                        }
                        else
                        {
                            if (service.Status == ServiceControllerStatus.Running)
                            {
                                // For any process other than mysqld the service is stopped and
                                // then every process with that name is killed, whatever its path.
                                if (!_monitorServiceList[serviceIndex].ProcessName.Equals("mysqld", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    service.Stop();
                                    Process[] p = Process.GetProcessesByName(_monitorServiceList[serviceIndex].ProcessName);
                                    if (p != null)
                                    {
                                        Array.ForEach(p, t => { t.Kill(); });
                                    }
                                }
                                else
                                {
                                    service.Stop();
                                    // WaitForStatus has no timeout here, so the call blocks until
                                    // the service reports Stopped, and then one more second
                                    // passes.
                                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (isStart)
                    {
                        bool IsExists = File.Exists(_monitorServiceList[serviceIndex].ExeFullName);

                        // The MySQL entry is launched hidden through RunExeFile only when no
                        // mysqld from its path runs; every other entry is opened through the shell
                        // with the argument "1" and SW_HIDE.
                        if (_monitorServiceList[serviceIndex].Name == "Mysql")
                        {
                            var p = Process.GetProcessesByName(_monitorServiceList[serviceIndex].ProcessName).FirstOrDefault(
                                p0 => p0.ProcessName.Equals("mysqld", StringComparison.CurrentCultureIgnoreCase)
                                                        && p0.MainModule.FileName.Equals(_monitorServiceList[serviceIndex].ExeFullName, StringComparison.CurrentCultureIgnoreCase));
                            if (p == null)
                            {
                                RunExeFile(_monitorServiceList[serviceIndex].ExeFullName, false);
                            }
                        }
                        else
                            ShellExecute(this.Handle, "open", _monitorServiceList[serviceIndex].ExeFullName, "1", null, (int)ShowWindowCommands.SW_HIDE);
                    }
                    else
                    {
                        var process = Process.GetProcessesByName(_monitorServiceList[serviceIndex].ProcessName);
                        if (process != null)
                        {
                            // A running mysqld from this entry's path is shut down through the
                            // mysqladmin next to it; otherwise every process with the entry's name
                            // is killed.
                            if (process.FirstOrDefault(p0 => p0.ProcessName.Equals("mysqld", StringComparison.CurrentCultureIgnoreCase)
                                                        && p0.MainModule.FileName.Equals(_monitorServiceList[serviceIndex].ExeFullName, StringComparison.CurrentCultureIgnoreCase)) != null)
                            {
                                string mysqlDir = Path.GetDirectoryName(_monitorServiceList[serviceIndex].ExeFullName);
                                CloseMysql(Path.Combine(mysqlDir, "mysqladmin"));
                            }
                            else
                            {
                                Array.ForEach(process, p => { p.Kill(); });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("启动或停止服务发生异常", ex);
            }
        }

        /// <summary>
        /// Comments out every setting in my.ini whose key names a cache or the buffer pool
        /// (query_cache_size, table_open_cache, innodb_buffer_pool_size, ...), so that the next
        /// start runs on the server's defaults. A missing file is logged, not thrown.
        /// </summary>
        private void ResetMysqlCache(string mysqlPath)
        {
            try
            {
                if (!File.Exists(mysqlPath))
                {
                    LogUtil.Warn("重置MySQL缓存配置：文件" + mysqlPath + "不存在！");
                    return;
                }
                // Encoding.Default reads and writes in the system ANSI code page, so the rewritten
                // file keeps the same byte encoding.
                string[] lines = File.ReadAllLines(mysqlPath, Encoding.Default);
                bool isChanged = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    int index = line.IndexOf('=');
                    // Lines without '=' or starting with it, and lines already commented with # or
                    // ;, are skipped, so a section header such as [mysqld] stays untouched.
                    if (index <= 0 || line.StartsWith("#") || line.StartsWith(";"))
                    {
                        continue;
                    }
                    // Dashes become underscores and case is dropped, so "Innodb-Buffer-Pool-Size =
                    // 1G" gives innodb_buffer_pool_size and matches, while key_buffer_size matches
                    // neither test.
                    string key = line.Substring(0, index).Trim().Replace('-', '_').ToLower();
                    if (key.Contains("cache") || key.Contains("buffer_pool"))
                    {
                        // The # is put before the untrimmed line, so its indentation is kept after
                        // the mark.
                        lines[i] = "#" + lines[i];
                        isChanged = true;
                        LogUtil.Info("重置MySQL缓存配置：已注释 " + line);
                    }
                }
                // The file is written back only when at least one line was commented out.
                if (isChanged)
                {
                    File.WriteAllLines(mysqlPath, lines, Encoding.Default);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("重置MySQL缓存配置发生异常", ex);
            }
        }

        /// <summary>
        /// Shows the current mode in lblRunModel and labels the button with the other mode.
        /// </summary>
        private void SetCurrentModeRemark()
        {
            if (_currentMode == RunMode.Service)
            {
                lblRunModel.Text = "服务";
                btnChange.Text = "切换到 EXE 运行模式";
            }
            else
            {
                lblRunModel.Text = "EXE";
                btnChange.Text = "切换到服务运行模式";
            }
        }

        /// <summary>
        /// Starts the countdown: the button is disabled, both polling loops are paused through
        /// _isCheckServiceStatusIng and the timer counts from 0; _changeWaitTimer_Tick undoes all
        /// three after _changeWaitSecond seconds.
        /// </summary>
        private void ReStartChangeWait()
        {
            btnChange.Enabled = false;
            this._isCheckServiceStatusIng = true;
            _changeWaitCurrent = 0;
            _changeWaitTimer.Enabled = true;
            _changeWaitTimer.Start();
        }

        /// <summary>
        /// The order matters: the countdown starts before the switch, and the new mode is written
        /// to config only after RunModeChange has updated _currentMode. A failed save is logged.
        /// </summary>
        private void btnChange_Click(object sender, EventArgs e)
        {
            ReStartChangeWait();
            RunModeChange();
            SetCurrentModeRemark();
            // A RunMode key that ReadServiceRunMode appended to the file is not in the configuration
            // opened before it, so it is added here.
            if (config.AppSettings.Settings["RunMode"] == null)
            {
                config.AppSettings.Settings.Add("RunMode", "Service");
            }
            // Service and Exe are the two values ReadServiceRunMode tells apart on the next start.
            config.AppSettings.Settings["RunMode"].Value = _currentMode == RunMode.Service ? "Service" : "Exe";
            try
            {
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception ex)
            {
                LogUtil.Error("保存运行模式发生异常", ex);
            }
        }

        /// <summary>
        /// Starts a file through the shell with a hidden window; when isWait is true the call
        /// blocks until that process exits. Start failures are logged.
        /// </summary>
        private void RunExeFile(string file, bool isWait)
        {
            try
            {
                using (Process p = new Process())
                {
                    ProcessStartInfo psi = new ProcessStartInfo(file);
                    psi.UseShellExecute = true;//加上这句才能隐藏bat窗口
                    psi.CreateNoWindow = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo = psi;
                    p.Start();
                    if (isWait)
                    {
                        p.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("启动bat文件发生异常", ex);
            }
        }

        /// <summary>
        /// Runs the batch file and waits for it, so the sc commands have finished before
        /// RunModeChange starts or stops any entry. Errors are logged and the caller carries on.
        /// </summary>
        private void RunBat(string batFile)
        {
            try
            {
                using (Process p = new Process())
                {
                    ProcessStartInfo psi = new ProcessStartInfo(batFile);
                    psi.UseShellExecute = false;//加上这句才能隐藏bat窗口
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    psi.CreateNoWindow = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo = psi;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("启动bat文件发生异常", ex);
            }
        }
        /// <summary>
        /// Switches mode. From Service, the batch sets each entry with a path to manual start and
        /// stops it, the chosen entries are stopped again through ServiceController, the mode
        /// becomes Exe and they are launched as processes. From Exe, the processes are stopped
        /// first, the mode becomes Service, the batch sets automatic start and the services are
        /// started. Entries are chosen from states recorded before the switch, since polling is
        /// paused.
        /// </summary>
        private void RunModeChange()
        {
            try
            {
                // false from Service mode yields the demand-start and stop script; true from Exe
                // mode yields the auto-start script.
                var batFile = CreateTempServiceBatFile(_currentMode == RunMode.Service ? false : true);
                if (_currentMode == RunMode.Service)
                {
                    RunBat(batFile);
                    for (int i = 0; i < _monitorServiceList.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                        {
                            // An entry is handled when it was running or its StartMode is not 2: a
                            // manual entry that was stopped is left alone, while an automatic one
                            // is started in the new mode even if it was stopped.
                            if (_currentServiceStatusDic[i] == 1 || _monitorServiceList[i].StartMode != 2)
                            {
                                StartOrStopService(i, false);
                            }
                        }
                    }
                    // The mode changes before the start loop, so StartOrStopService launches
                    // processes instead of services.
                    _currentMode = RunMode.Exe;
                    for (int i = 0; i < _monitorServiceList.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                        {
                            if (_currentServiceStatusDic[i] == 1 || _monitorServiceList[i].StartMode != 2)
                            {
                                StartOrStopService(i, true);
                            }
                        }
                    }
                }
                else
                {
                    // Every entry with a path is stopped as a process, running or not, before the
                    // services are switched back on.
                    for (int i = 0; i < _monitorServiceList.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                        {
                            StartOrStopService(i, false);
                        }
                    }
                    // Set before the batch and the restarts, so the following StartOrStopService
                    // calls go through ServiceController.
                    _currentMode = RunMode.Service;
                    RunBat(batFile);
                    for (int i = 0; i < _monitorServiceList.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                        {
                            if (_currentServiceStatusDic[i] == 1 || _monitorServiceList[i].StartMode != 2)
                            {
                                StartOrStopService(i, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("服务模式切换发生异常", ex);
            }
        }

        /// <summary>
        /// Writes temp.bat in the startup folder, replacing any earlier one, with sc commands for
        /// each entry that has a path, and returns its path. For a service X, isStart false gives
        /// sc config "X" start= demand then sc stop "X", and true gives sc config "X" start= auto.
        /// The last line, del %0&amp;exit, makes the script delete itself when it ends.
        /// </summary>
        private string CreateTempServiceBatFile(bool isStart)
        {
            string fileName = Path.Combine(Application.StartupPath, "temp.bat");
            StringBuilder sb = new StringBuilder();
            if (!isStart)
            {
                for (int i = 0; i < _monitorServiceList.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                    {
                        // sc expects the space after "start=" as part of its option syntax.
                        sb.Append(string.Format("sc config \"{0}\" start= demand", QuoteServiceName(_monitorServiceList[i].ServiceName)));
                        sb.Append(Environment.NewLine);
                        sb.Append(string.Format("sc stop \"{0}\"", QuoteServiceName(_monitorServiceList[i].ServiceName)));
                        sb.Append(Environment.NewLine);
                    }
                }
                sb.Append("del %0&exit");
            }
            else
            {
                for (int i = 0; i < _monitorServiceList.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(_monitorServiceList[i].Path))
                    {
                        sb.Append(string.Format("sc config \"{0}\" start= auto", QuoteServiceName(_monitorServiceList[i].ServiceName)));
                        sb.Append(Environment.NewLine);
                    }
                }
                sb.AppendFormat("del %0&exit");
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(stream, Encoding.Default))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                }
            }
            return fileName;
        }

        /// <summary>
        /// Prepares a name for the script's double quotes: quotes and line breaks are removed and %
        /// is doubled so cmd does not expand it, and null gives an empty string. For example
        /// my"svc%1 becomes mysvc%%1.
        /// </summary>
        private static string QuoteServiceName(string serviceName)
        {
            if (serviceName == null)
            {
                return string.Empty;
            }
            return serviceName.Replace("\"", string.Empty).Replace("%", "%%").Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Undoes the hide from Form1_Load and the designer's minimized start: shows the window,
        /// restores its normal size and activates it.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Visible = true;
            WindowState = FormWindowState.Normal;
            this.Activate();
        }

        /// <summary>
        /// On a session-end query or notice it records systemShutdown so the next FormClosing is
        /// not cancelled, then lets the base class handle the message as usual.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION || m.Msg == WM_ENDSESSION)
            {
                m.Result = IntPtr.Zero;
                systemShutdown = true;
            }
            base.WndProc(ref m);
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only one close gets through per session-end message, because the flag is cleared as
            // it is used.
            if (systemShutdown)
            {
                systemShutdown = false;
                return;
            }
            // Any other close, the title-bar button included, hides the window and is cancelled,
            // so the program keeps running in the tray until the tray menu's exit item is used.
            Visible = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Shuts down the MySQL entry's server with mysqladmin when a mysqld from its path runs,
        /// waits at most three checks of 1.5 seconds (4.5 s) for it to exit, then starts an
        /// immediate system shutdown with shutdown /s /t 0. Every exception is swallowed, including
        /// one that skips the shutdown command.
        /// </summary>
        private void CloseMysqlNormal()
        {
            try
            {
                Process p = null;
                var process = Process.GetProcessesByName("mysqld");
                var mysqlService = _monitorServiceList.Find(s => s.ProcessName.Equals("mysqld", StringComparison.CurrentCultureIgnoreCase));
                if (process.Length > 0 && mysqlService != null)
                {
                    p = process.FirstOrDefault(p0 => p0.MainModule.FileName.Equals(mysqlService.ExeFullName, StringComparison.CurrentCultureIgnoreCase));
                    if (p != null)
                    {
                        // Cutting at the last backslash leaves the folder, so C:\db\bin\mysqld.exe
                        // gives C:\db\bin, where mysqladmin is looked for.
                        string mysqlDir = mysqlService.ExeFullName.Remove(mysqlService.ExeFullName.LastIndexOf('\\'));
                        CloseMysql(Path.Combine(mysqlDir, "mysqladmin"));
                        int times = 0;
                        do
                        {
                            times++;
                            Thread.Sleep(1500);
                            LogUtil.Debug(string.Format("wait for mysql exit, times {0}", times));
                        } while (!p.HasExited && times < 3);
                    }
                }
                Process.Start("shutdown", "/s /t 0");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs mysqladmin with -hlocalhost -uroot shutdown, without a window and with its streams
        /// redirected. Reading standard error to the end blocks until mysqladmin closes that
        /// stream, so the call returns about when the shutdown request is done, and the text is
        /// logged.
        /// </summary>
        private void CloseMysql(string path)
        {
            LogUtil.Debug(string.Format("mysqladmin path is {0}", path));
            string arg = string.Format(@"""{0}"" {1}", path, @"-hlocalhost -uroot shutdown");
            using (Process p = new Process())
            {
                p.StartInfo.FileName = path;
                p.StartInfo.Arguments = @"-hlocalhost -uroot shutdown";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                LogUtil.Debug("result " + p.StandardError.ReadToEnd());
            }
        }
        /// <summary>
        /// Ends the message loop, then kills the current process, which also ends the two polling
        /// loops.
        /// </summary>
        private void tsmiExit_Click(object sender, EventArgs e)
        {
            Application.ExitThread();
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
        }

        /// <summary>
        /// Same steps as a tray double-click: show, restore and activate.
        /// </summary>
        private void tsmiShowForm_Click(object sender, EventArgs e)
        {
            Visible = true;
            WindowState = FormWindowState.Normal;
            this.Activate();
        }
    }
}

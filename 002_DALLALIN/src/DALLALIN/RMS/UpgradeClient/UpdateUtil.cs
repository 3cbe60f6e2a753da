/*
 * Finds installed components through the registry, builds paths to the MySQL tools, stops Windows
 * services and kills a fixed list of processes. Each Get...Path method reads one subkey under
 * HKEY_LOCAL_MACHINE\Software and returns its InstallPath only when IsInstall reads as 1;
 * otherwise it returns an empty string. StopServices uses two of those lookups to decide which
 * services to stop, then kills processes by name. ExecuteBatFile runs a batch file and returns its
 * standard-error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace DALLALIN.RMS.UpgradeClient {
    /// <summary>
    /// 利用工具类
    /// </summary>
    public static class UpdateUtil {
        public static string GetMySqlExe() {
            // The tools sit in a MySql\bin folder beside the service install folder. For install
            // path C:\App\Service this gives C:\App\Service\..\MySql\bin\mysql.exe, which resolves
            // to C:\App\MySql\bin\mysql.exe. With no install path the result is the relative
            // ..\MySql\bin\mysql.exe, which resolves against the current directory.
            return System.IO.Path.Combine(GetServicePath(), "..", "MySql", "bin", "mysql.exe");
        }

        public static string GetMySqlDump() {
            // Uses the same layout as GetMySqlExe but points at mysqldump.exe.
            return System.IO.Path.Combine(GetServicePath(), "..", "MySql", "bin", "mysqldump.exe");
        }

        /// <summary>
        /// 当前RMS服务的安装路径地址
        /// </summary>
        /// <returns></returns>
        public static string GetServicePath() {
            RegistryKey root = Registry.LocalMachine;
            RegistryKey software = root.OpenSubKey("Software");
            RegistryKey softnings = software.OpenSubKey("Cyterel");
            // A missing vendor key or component key gives an empty string, which StopServices
            // treats as not installed.
            if (softnings == null) {
                return string.Empty;
            }
            RegistryKey path = softnings.OpenSubKey("RMS_Service");
            if (path != null) {
                object isStall = path.GetValue("IsInstall");
                object installPath = path.GetValue("InstallPath");
                int isInstall;
                // A key that exists but has no IsInstall value reads as "" and counts as not
                // installed.
                int.TryParse(Convert.ToString(isStall), out isInstall);
                // Convert.ToString lets this work whether IsInstall is stored as the string "1" or
                // as a DWORD 1. Any other value, including 0, leaves the path unused.
                if (isInstall == 1 && installPath != null) {
                    return installPath.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到ROM打印服务的安装路径地址
        /// </summary>
        /// <returns></returns>
        public static string GetPrintRomPath() {
            // Same lookup as GetServicePath, against another component subkey.
            RegistryKey root = Registry.LocalMachine;
            RegistryKey software = root.OpenSubKey("Software");
            RegistryKey softnings = software.OpenSubKey("Cyterel");
            if (softnings == null) {
                return string.Empty;
            }
            RegistryKey path = softnings.OpenSubKey("ROMPrintService");
            if (path != null) {
                object isStall = path.GetValue("IsInstall");
                object installPath = path.GetValue("InstallPath");
                int isInstall;
                int.TryParse(Convert.ToString(isStall), out isInstall);
                if (isInstall == 1 && installPath != null) {
                    return installPath.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到ROM顾客端的安装路径地址
        /// </summary>
        /// <returns></returns>
        public static string GetDCBPath() {
            // Same lookup as GetServicePath, against another component subkey.
            RegistryKey root = Registry.LocalMachine;
            RegistryKey software = root.OpenSubKey("Software");
            RegistryKey softnings = software.OpenSubKey("Cyterel");
            if (softnings == null) {
                return string.Empty;
            }
            RegistryKey path = softnings.OpenSubKey("DCB");
            if (path != null) {
                object isStall = path.GetValue("IsInstall");
                object installPath = path.GetValue("InstallPath");
                int isInstall;
                int.TryParse(Convert.ToString(isStall), out isInstall);
                if (isInstall == 1 && installPath != null) {
                    return installPath.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到POS的安装路径地址
        /// </summary>
        /// <returns></returns>
        public static string GetPOSPath() {
            // Same lookup as GetServicePath, against another component subkey.
            RegistryKey root = Registry.LocalMachine;
            RegistryKey software = root.OpenSubKey("Software");
            RegistryKey softnings = software.OpenSubKey("Cyterel");
            if (softnings == null) {
                return string.Empty;
            }
            RegistryKey path = softnings.OpenSubKey("POS");
            if (path != null) {
                object isStall = path.GetValue("IsInstall");
                object installPath = path.GetValue("InstallPath");
                int isInstall;
                int.TryParse(Convert.ToString(isStall), out isInstall);
                if (isInstall == 1 && installPath != null) {
                    return installPath.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到KitPrint的安装地址
        /// </summary>
        /// <returns></returns>
        public static string GetKitPrintPath() {
            // Same lookup as GetServicePath, against another component subkey.
            RegistryKey root = Registry.LocalMachine;
            RegistryKey software = root.OpenSubKey("Software");
            RegistryKey softnings = software.OpenSubKey("Cyterel");
            if (softnings == null) {
                return string.Empty;
            }
            RegistryKey path = softnings.OpenSubKey("KitPrt");
            if (path != null) {
                object isStall = path.GetValue("IsInstall");
                object installPath = path.GetValue("InstallPath");
                int isInstall;
                int.TryParse(Convert.ToString(isStall), out isInstall);
                if (isInstall == 1 && installPath != null) {
                    return installPath.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 停止相关应用和服务
        /// </summary>
        public static void StopServices() {
            string rmsPath = GetServicePath();
            string printPath = GetPrintRomPath();
            string rmsService = "PDWRMSWebApi";
            string printService = "ROMPrintService";
            // Each service is stopped only when its component's install path is found. KillApps
            // runs afterwards in every case.
            if (!string.IsNullOrWhiteSpace(rmsPath)) {
                StopService(rmsService);
            }
            if (!string.IsNullOrWhiteSpace(printPath)) {
                StopService(printService);
            }
            KillApps();
        }

        /// <summary>
        /// 停止正在运行的指定服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        private static void StopService(string serviceName) {
            List<ServiceController> serviceList = ServiceController.GetServices().ToList();
            // The name is matched exactly and with case among the installed services, so an absent
            // service returns before ServiceController is used on it.
            bool isRunning = serviceList.Exists(t => t.ServiceName == serviceName);
            if (!isRunning) {
                return;
            }
            try {
                using (ServiceController sc = new ServiceController(serviceName)) {
                    if (sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending) {
                        // Stop only sends the request, and the method returns without waiting for
                        // the Stopped state. A service that is already stopped or stopping is left
                        // alone.
                        sc.Stop();
                    }

                }
            } catch (Exception ex) {
                // Failures are logged as warnings and not rethrown, so StopServices carries on.
                LogUtil.Warn(string.Format("停止{0}服务失败:{1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// 关闭正常运行的RMS相关应用
        /// </summary>
        public static void KillApps() {
            // The process names have no .exe extension, as GetProcessesByName expects, and the
            // split drops empty items.
            string apps = "POS,ServiceMonitor,ROMConfigurationTool,DCB,PrtService,WX6,DCB,MMCat,WXBL400,WXBL461,WXBL600,WXBL660,WXHY115,WXLX079,WXLX700,WXSYX100";
            foreach (var item in apps.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                try {
                    var processes = Process.GetProcessesByName(item);
                    if (processes != null && processes.Length > 0) {
                        // Kill does not wait for the process to exit. If one Kill throws, the
                        // remaining processes of that name are skipped, the catch logs the name
                        // and the loop goes on.
                        Array.ForEach(processes, p => p.Kill());
                    }
                } catch (Exception ex) {
                    LogUtil.Warn(string.Format("关闭进程“{0}”失败，原因：{1}", item, ex.Message));
                }
            }
        }
        /// <summary>
        /// 执行bat文件
        /// </summary>
        /// <param name="fileName">bat文件全路径名</param>
        /// <returns>执行过程中输出内容</returns>
        public static string ExecuteBatFile(string fileName) {
            using (Process p = new Process()) {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                // The batch file starts directly with no window, and only standard error is
                // returned. The standard-output lines read in the background are dropped because
                // no handler is attached.
                p.StartInfo.FileName = fileName;
                p.Start();
                // Standard output is drained in the background and standard error is read before
                // the wait, so a batch file that fills either pipe cannot block.
                p.BeginOutputReadLine();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return error;
            }
        }
    }
}

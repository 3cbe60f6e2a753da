/*
 * Runs an offline upgrade from a zip package on a background task. The package is unpacked beside
 * the zip, apps and services are stopped, and the database and installed app folders are backed
 * up. Each step listed in the package's Upgrate.xml is then applied, and MySQL and the service
 * monitor are restarted. The package, unpack folder, backup folders and parsed step list live in
 * static fields, so all instances share them and Start must run before any member that reads them.
 * Progress goes out through the SetMessage callback and the outcome through three events; a
 * failure after backup restores the database and app folders from the backup.
 */
namespace DALLALIN.RMS.UpgradeClient
{
    using Models;
    using Newtonsoft.Json;
    using Properties;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Configuration.Install;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;
    using System.Xml;

    public class UpgradeHandle
    {
        /// <summary>
        /// Folder names compared case-insensitively by CreateServiceUpgradeIndex. RecoveryFiles,
        /// BackApps and RestoreApps spell the same names as literals.
        /// </summary>
        private const string POS_FOLDER = "POS";
        private const string DCB_FOLDER = "DCB";
        private const string KITPRT_FOLDER = "KitPrt";
        private const string ROMPRINTSERVICE_FOLDER = "ROMPrintService";
        private const string SERVICE_FOLDER = "Service";
        private const string SERVICEMONITOR_FOLDER = "ServiceMonitor";
        /// <summary>
        /// Step list cached by GetUpgradeInfos for the life of the process. It reloads only while
        /// empty, so a second Start with another package in the same process reuses the first
        /// package's steps.
        /// </summary>
        private static List<UpgradeInfo> listUpgradeInfos = new List<UpgradeInfo>();
        /// <summary>
        /// Progress sink given to the constructor. Its second argument is the writeDb flag passed
        /// by SetMessageInner. When it is null, messages are dropped.
        /// </summary>
        private Action<string, bool> SetMessage;
        /// <summary>
        /// Backup folders, assigned once by the static constructor and shared by backup, restore
        /// and rollback.
        /// </summary>
        private static readonly string _bakAppDir = null;
        private static readonly string _bakDbDir = null;
        /// <summary>
        /// Set by Start and read by VersionFlag, GetUpdateDir, CreateServiceUpgradeIndex and the
        /// step methods. It is null until Start runs.
        /// </summary>
        private static FileInfo _upgradeZipFile = null;
        private static DirectoryInfo _unZipFileDir = null;
        /// <summary>
        /// Raised from the background task when unpacking, stopping apps or backing up fails. Apps
        /// and services may already be stopped at that point, and no rollback or restart follows.
        /// </summary>
        public event Action<string> OnBakAppAndSqlError;

        /// <summary>
        /// Raised from the background task in three cases, told apart by the string: creating the
        /// service index fails, a rollback finishes, or the rollback itself fails.
        /// </summary>
        public event Action<string> OnError;

        /// <summary>
        /// Raised after every step and the upgrade flag update succeed, before StartService runs.
        /// An exception thrown by a handler lands in the rollback catch in Start.
        /// </summary>
        public event Action OnSusscess;

        /// <summary>
        /// Runs once, on first use of the type, so every upgrade in one process shares one
        /// timestamped backup folder. The folder sits next to the service folder (the service path,
        /// then "..", then "bak_" plus a yyyyMMddHHmmss stamp). It falls back to the application
        /// base directory when no service path is configured. A leftover folder with the same stamp
        /// is deleted first, then db and apps subfolders are created. An I/O error here makes every
        /// later use of UpgradeHandle throw TypeInitializationException.
        /// </summary>
        static UpgradeHandle()
        {
            string bakBasePath = string.Empty;
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetServicePath()))
            {
                bakBasePath = Path.Combine(UpdateUtil.GetServicePath(), "..", "bak_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                bakBasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bak_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            if (Directory.Exists(bakBasePath))
            {
                Directory.Delete(bakBasePath, true);
            }
            Directory.CreateDirectory(bakBasePath);
            _bakDbDir = Path.Combine(bakBasePath, "db");
            _bakAppDir = Path.Combine(bakBasePath, "apps");

            Directory.CreateDirectory(_bakAppDir);
            Directory.CreateDirectory(_bakDbDir);
        }

        /// <summary>
        /// Name of the unpack folder, which Start takes from the zip name without extension, so
        /// v2.zip gives v2. It is written as Version into the update.xml files and saved as the
        /// upgrade flag. Reading it before Start throws NullReferenceException.
        /// </summary>
        private static string VersionFlag
        {
            get
            {
                return _unZipFileDir.Name;
            }
        }

        /// <summary>
        /// The callback may be null; messages are then dropped.
        /// </summary>
        public UpgradeHandle(Action<string, bool> setMessage)
        {
            this.SetMessage = setMessage;
        }

        /// <summary>
        /// The single-argument form passes true for writeDb.
        /// </summary>
        private void SetMessageInner(string msg)
        {
            if (this.SetMessage != null)
            {
                this.SetMessage(msg,true);
            }
        }
        private void SetMessageInner(string msg,bool writeDb)
        {
            if (this.SetMessage != null)
            {
                this.SetMessage(msg, writeDb);
            }
        }
        /// <summary>
        /// Returns at once because the work runs on a task that is not returned, so the outcome is
        /// known only through SetMessage and the events. currentVersion selects where in the step
        /// list to begin.
        /// </summary>
        public void Start(string currentVersion, FileInfo upgradeZipFile)
        {
            _upgradeZipFile = upgradeZipFile;
            // Unpack folder sits beside the zip and is named after it. For example, D:\pkg\v2.zip
            // unpacks into D:\pkg\v2, which is created first if missing.
            _unZipFileDir = new DirectoryInfo(Path.Combine(upgradeZipFile.Directory.FullName,Path.GetFileNameWithoutExtension(_upgradeZipFile.FullName)));
            if (!_unZipFileDir.Exists)
            {
                _unZipFileDir.Create();
            }
            // Everything below runs on a background task, so events and SetMessage calls come from
            // that task's thread and UI handlers must marshal back themselves.
            Task.Factory.StartNew(delegate
            {
                try
                {
                    SetMessageInner("正在解压缩升级文件：" + _upgradeZipFile.FullName);
                    ZipHelper.UnZip(_upgradeZipFile.FullName, _unZipFileDir.FullName, true);
                    SetMessageInner("开始升级，正在停止服务和关闭应用....");
                    // Stopping must finish before backup starts, so the backup sees stopped apps
                    // and services. The database and app backups then run in parallel, and both
                    // must finish.
                    Task task1 = Task.Factory.StartNew(() => StopAllApp());
                    task1.Wait();
                    SetMessageInner("正在备份数据和应用程序....");
                    Task task2 = Task.Factory.StartNew(() => this.BackDb());
                    Task task3 = Task.Factory.StartNew(() => BackApps());
                    Task.WaitAll(task2, task3);
                    SetMessageInner("备份数据和应用程序完成");
                }
                catch (Exception ex)
                {
                    // Any failure up to here ends the task. The error event fires, the message
                    // goes out with writeDb false, and apps stay stopped with no rollback.
                    if (this.OnBakAppAndSqlError != null)
                    {
                        this.OnBakAppAndSqlError("备份数据错误：" + ex.Message);
                    }
                    this.SetMessageInner("备份数据错误：" + ex.Message, false);
                    LogUtil.Error("备份数据出错", ex);
                    return;
                }
                try
                {
                    // Steps arrive sorted ascending by UpdateIndex. FindIndex picks the first step
                    // whose source equals the running version, or -1 if none does.
                    List<UpgradeInfo> list = GetUpgradeInfos();
                    LogUtil.Info("升级信息：" + JsonConvert.SerializeObject(list));
                    int index = list.FindIndex(delegate (UpgradeInfo o)
                    {
                        return o.Source == currentVersion;
                    });
                    try
                    {
                        SetMessageInner("正在创建升级包文件", false);
                        // The index file describes the step with the highest UpdateIndex, the
                        // final target. With an empty step list First throws, which lands in this
                        // inner catch: the error event fires and the task ends without rollback.
                        CreateServiceUpgradeIndex(list.OrderByDescending(o => o.UpdateIndex).First());
                        SetMessageInner("创建升级包文件完成", false);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Error("升级出现错误", ex);
                        SetMessageInner("升级出现错误:" + ex.Message, false);
                        if (this.OnError != null)
                        {
                            this.OnError("升级出现错误:" + ex.Message);
                        }
                        return;
                    }
                    SetMessageInner("正在升级数据库", false);
                    // No step starts at the running version. If that version already equals the
                    // last step's destination, the last step's SQL and files are applied again,
                    // without its .bat files. Otherwise no step runs, but the flag update and
                    // success path still follow.
                    if (index == -1)
                    {
                        if (currentVersion == list[list.Count - 1].Destination)
                        {
                            UpgradeInfo updateInfo = list[list.Count - 1];
                            Task task2 = Task.Factory.StartNew(new Action<object>(ExeSqlFile), updateInfo);
                            Task task3 = Task.Factory.StartNew(new Action<object>(UpgradeHandle.RecoveryFiles), updateInfo);
                            Task.WaitAll(task2, task3);
                        }

                    }
                    else
                    {
                        // Applies every step from the matching one to the end. Example: with steps
                        // A to B and B to C and current version B, index is 1, so only B to C
                        // runs. Within a step the .bat files run first, then SQL and file copying
                        // run in parallel. The next step waits for both.
                        for (int i = index; i < list.Count; i++)
                        {
                            UpgradeInfo updateInfo = list[i];
                            SetMessageInner(string.Format("正在升级到{0}版本....", updateInfo.Destination));
                            ExeBatFile(updateInfo);
                            Task task2 = Task.Factory.StartNew(new Action<object>(ExeSqlFile), updateInfo);
                            Task task3 = Task.Factory.StartNew(new Action<object>(UpgradeHandle.RecoveryFiles), updateInfo);
                            // Task.WaitAll rethrows a failure from either task wrapped in
                            // AggregateException, which reaches the rollback catch.
                            Task.WaitAll(task2, task3);
                        }
                    }
                    // Saves the unpack folder name as the upgrade flag. A failure here or in an
                    // OnSusscess handler triggers the rollback below.
                    RMSDbUtil.UpdateSystemConfigUpgradeFlag(VersionFlag);
                    SetMessageInner("正在启动服务....");
                    if (OnSusscess != null)
                    {
                        OnSusscess();
                    }
                    // A failed restart after a good upgrade is only logged and reported, and no
                    // rollback follows.
                    try
                    {
                        StartService();
                    }
                    catch (Exception ex)
                    {

                        LogUtil.Error("升级完成，但启动服务失败", ex);
                        SetMessageInner("升级完成，但启动服务失败，请手动启动", false);
                    }
                }
                catch (Exception ex)
                {
                    // Reached for failures in reading steps, running .bat or SQL files, copying
                    // files, updating the flag or the success handler. The database is restored
                    // from the backup file in the db backup folder, then app folders are copied
                    // back from the apps backup. OnError then reports the finished rollback before
                    // services restart.
                    LogUtil.Error("升级出现错误", ex);
                    try
                    {
                        SetMessageInner("升级出现错误,正在回滚....");
                        SetMessageInner("[回滚]正在还原数据库....");
                        DBHelper.RestoreDb(DBHelper.GetBackFileName(_bakDbDir));
                        SetMessageInner("[回滚]正在还原应用....");
                        UpgradeHandle.RestoreApps();
                        SetMessageInner("[回滚]正在启动服务....");
                        SetMessageInner("回滚完成",false);
                        if (OnError != null)
                        {
                            OnError("回滚完成");
                        }
                        try
                        {
                            StartService();
                        }
                        catch (Exception ex1)
                        {

                            LogUtil.Error("回滚完成，但启动服务失败", ex1);
                            SetMessageInner("回滚完成，但启动服务失败，请手动启动", false);
                        }
                    }
                    catch (Exception ex1)
                    {

                        // If restoring throws, the error event carries the rollback error and no
                        // restart is tried.
                        LogUtil.Error("回滚失败", ex1);
                        if (this.OnError != null)
                        {
                            this.OnError("回滚失败：" + ex1.Message);
                        }
                    }

                }
            });
        }

        /// <summary>
        /// Writes update.xml into the service folder for the given step, and is skipped when no
        /// service path is configured. The file lists the version, unpack folder and target
        /// version, plus one flag element for each client folder the step contains.
        /// </summary>
        private void CreateServiceUpgradeIndex(UpgradeInfo upgradeInfo)
        {

            LogUtil.Info("创建升级文件:" + JsonConvert.SerializeObject(upgradeInfo));
            if (string.IsNullOrWhiteSpace(UpdateUtil.GetServicePath()))
            {
                return;
            }
            // The step's package folder must exist: GetDirectories throws otherwise, and that ends
            // Start through its inner catch.
            string dir = Path.Combine(_unZipFileDir.FullName, upgradeInfo.UpdateFileDir);
            StringBuilder upgradeInfoSb = new StringBuilder();
            upgradeInfoSb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            upgradeInfoSb.Append("<Upgrade>");
            // The zip name without extension is the same text as VersionFlag, so this Version
            // matches the one WriteVersion puts in each client folder.
            upgradeInfoSb.AppendFormat("<Version>{0}</Version>", Path.GetFileNameWithoutExtension(_upgradeZipFile.Name));
            upgradeInfoSb.AppendFormat("<Folder>{0}</Folder>", _unZipFileDir.FullName);
            upgradeInfoSb.AppendFormat("<RMSVersion>{0}</RMSVersion>", upgradeInfo.Destination);
            upgradeInfoSb.AppendFormat("<Descption>{0}</Descption>", "");
            // Each of the four client folders found in the step is zipped into the unpack root as
            // POS.zip, DCB.zip and so on, and flagged with a 1 element. Folders named Service or
            // ServiceMonitor get no entry here.
            foreach (DirectoryInfo folder in new DirectoryInfo(dir).GetDirectories())
            {
                if (folder.Name.ToLower() == POS_FOLDER.ToLower())
                {
                    ZipHelper.ZipFileDirectory(folder.FullName, Path.Combine(_unZipFileDir.FullName, "POS.zip"), "");
                    upgradeInfoSb.Append("<PosIsUpdate>1</PosIsUpdate>");
                }
                if (folder.Name.ToLower() == DCB_FOLDER.ToLower())
                {
                    ZipHelper.ZipFileDirectory(folder.FullName, Path.Combine(_unZipFileDir.FullName, "DCB.zip"), "");
                    upgradeInfoSb.Append("<DcbIsUpdate>1</DcbIsUpdate>");
                }
                if (folder.Name.ToLower() == KITPRT_FOLDER.ToLower())
                {
                    ZipHelper.ZipFileDirectory(folder.FullName, Path.Combine(_unZipFileDir.FullName, "KitPrt.zip"), "");
                    upgradeInfoSb.Append("<KitPrtIsUpdate>1</KitPrtIsUpdate>");
                }
                if (folder.Name.ToLower() == ROMPRINTSERVICE_FOLDER.ToLower())
                {
                    ZipHelper.ZipFileDirectory(folder.FullName, Path.Combine(_unZipFileDir.FullName, "ROMPrintService.zip"), "");
                    upgradeInfoSb.Append("<PrintServiceIsUpdate>1</PrintServiceIsUpdate>");
                }
            }
            upgradeInfoSb.Append("</Upgrade>");
            string inxfilepath = Path.Combine(UpdateUtil.GetServicePath(), "update.xml");
            // Overwrites any earlier file. Encoding.UTF8 with File.WriteAllText writes a byte
            // order mark.
            File.WriteAllText(inxfilepath, upgradeInfoSb.ToString(), Encoding.UTF8);
            LogUtil.Info("升级包文件：" + inxfilepath);
        }

        /// <summary>
        /// Reads every Upgrate element anywhere in Upgrate.xml at the unpack root into a step. Each
        /// element needs destination, source, package and updateIndex attributes; a missing one
        /// throws NullReferenceException. updateIndex goes through TryConvertUtil.ToInt with 0 as
        /// the fallback argument. Without the file the result is empty, and because the cache
        /// reloads only while empty, the file is looked for again on the next call.
        /// </summary>
        private static List<UpgradeInfo> GetUpgradeInfos()
        {
            if (listUpgradeInfos.Count == 0)
            {
                List<UpgradeInfo> list = new List<UpgradeInfo>();
                string upGrateFile = Path.Combine(_unZipFileDir.FullName, "Upgrate.xml");
                if (File.Exists(upGrateFile))
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(upGrateFile);
                    XmlNodeList upNodes = xDoc.SelectNodes("//Upgrate");
                    if ((upNodes != null) && (upNodes.Count > 0))
                    {
                        foreach (XmlNode node in upNodes)
                        {
                            UpgradeInfo item = new UpgradeInfo {
                                Destination = node.Attributes["destination"].Value,
                                Source = node.Attributes["source"].Value,
                                UpdateFileDir = node.Attributes["package"].Value,
                                UpdateIndex=TryConvertUtil.ToInt(node.Attributes["updateIndex"].Value,0)
                            };
                            list.Add(item);
                        }
                    }
                    // Sorted ascending so Start walks steps in order. OrderBy is stable, so equal
                    // indexes keep file order.
                    list = list.OrderBy(o => o.UpdateIndex).ToList();
                }
                listUpgradeInfos = list;
            }
            return listUpgradeInfos;
        }

        /// <summary>
        /// Step folder is the package attribute under the unpack root, so package p1 gives
        /// &lt;unpack&gt;\p1.
        /// </summary>
        private static string GetUpdateDir(UpgradeInfo updateInfo)
        {
            return Path.Combine(_unZipFileDir.FullName, updateInfo.UpdateFileDir);
        }

        /// <summary>
        /// Runs each .bat file directly in the step folder, one after another in the order GetFiles
        /// returns; subfolders are not searched. A missing step folder is skipped without error.
        /// </summary>
        private void ExeBatFile(UpgradeInfo updateInfo)
        {
            DirectoryInfo info = new DirectoryInfo(GetUpdateDir(updateInfo));
            if (info.Exists)
            {
                foreach (FileInfo info2 in info.GetFiles("*.bat"))
                {
                    UpdateUtil.ExecuteBatFile(info2.FullName);
                }
            }
        }

        public static void RecoveryFiles(object updateInfo)
        {
            UpgradeInfo model = updateInfo as UpgradeInfo;
            DirectoryInfo dir = new DirectoryInfo(GetUpdateDir(model));
            if (dir.Exists)
            {
                string uninstExeFile = Path.Combine(dir.FullName, "Uninst.exe");
                // Uninst.exe from the step root, when present, overwrites the one in the parent of
                // each updated folder. For example, POS installed at C:\RMS\POS gets
                // C:\RMS\Uninst.exe.
                bool existsUninst = System.IO.File.Exists(uninstExeFile);
                foreach (DirectoryInfo dir2 in dir.GetDirectories())
                {
                    if (((dir2.Name == "POS") && !string.IsNullOrWhiteSpace(UpdateUtil.GetPOSPath())))
                    {
                        var posdir = new DirectoryInfo(UpdateUtil.GetPOSPath());
                        DirectoryHelper.CopyFolder(dir2, posdir);
                        if (existsUninst)
                        {
                            System.IO.File.Copy(uninstExeFile, Path.Combine(posdir.Parent.FullName, "Uninst.exe"), true);
                        }
                        WriteVersion(model, posdir);
                    }
                    if (((dir2.Name == "DCB") && !string.IsNullOrWhiteSpace(UpdateUtil.GetDCBPath())))
                    {
                        var posdir = new DirectoryInfo(UpdateUtil.GetDCBPath());
                        DirectoryHelper.CopyFolder(dir2, posdir);
                        if (existsUninst)
                        {
                            System.IO.File.Copy(uninstExeFile, Path.Combine(posdir.Parent.FullName, "Uninst.exe"), true);
                        }
                        WriteVersion(model, posdir);
                    }
                    if (((dir2.Name == "KitPrt") && !string.IsNullOrWhiteSpace(UpdateUtil.GetKitPrintPath())))
                    {
                        var posdir = new DirectoryInfo(UpdateUtil.GetKitPrintPath());
                        DirectoryHelper.CopyFolder(dir2, posdir);
                        if (existsUninst)
                        {
                            System.IO.File.Copy(uninstExeFile, Path.Combine(posdir.Parent.FullName, "Uninst.exe"), true);
                        }
                        WriteVersion(model, posdir);
                    }
                    if (((dir2.Name == "ROMPrintService") && !string.IsNullOrWhiteSpace(UpdateUtil.GetPrintRomPath())))
                    {
                        var posdir = new DirectoryInfo(UpdateUtil.GetPrintRomPath());
                        DirectoryHelper.CopyFolder(dir2, posdir);
                        if (existsUninst)
                        {
                            System.IO.File.Copy(uninstExeFile, Path.Combine(posdir.Parent.FullName, "Uninst.exe"), true);
                        }
                        WriteVersion(model, posdir);
                    }
                    if (((dir2.Name == "Service") && !string.IsNullOrWhiteSpace(UpdateUtil.GetServicePath())))
                    {
                        var posdir = new DirectoryInfo(UpdateUtil.GetServicePath());
                        DirectoryHelper.CopyFolder(dir2, posdir);
                        if (existsUninst)
                        {
                            System.IO.File.Copy(uninstExeFile, Path.Combine(posdir.Parent.FullName, "Uninst.exe"), true);
                        }
                    }
                    // Copied only into an existing ServiceMonitor folder beside the service
                    // folder. Without a service path directoryName stays empty and nothing is
                    // copied, and a missing folder skips to the next subfolder.
                    if (dir2.Name == "ServiceMonitor")
                    {
                        string target = UpdateUtil.GetServicePath();
                        string directoryName = string.Empty;
                        if (!string.IsNullOrWhiteSpace(target))
                        {
                            directoryName = Path.Combine(new DirectoryInfo(target).Parent.FullName, "ServiceMonitor");
                            if (!Directory.Exists(directoryName))
                            {
                                continue;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(directoryName))
                        {
                            DirectoryHelper.CopyFolder(dir2, new DirectoryInfo(directoryName));
                        }
                    }
                }
            }
        }

        private static void WriteVersion(UpgradeInfo upinfo, DirectoryInfo client)
        {
            string updateCxont = string.Format("<Update>\r\n  <Version>{0}</Version>\r\n  <RMSVersion>{1}</RMSVersion>\r\n  <Descption>\r\n    <![CDATA[\r\n    {2}\r\n    ]]>\r\n  </Descption>\r\n</Update>", VersionFlag, upinfo.Destination, "");
            DirectoryInfo updateDir = new DirectoryInfo(Path.Combine(client.FullName, "update"));
            if (!updateDir.Exists)
            {
                updateDir.Create();
            }
            File.WriteAllText(Path.Combine(updateDir.FullName, "update.xml"), updateCxont, Encoding.UTF8);
        }

        /// <summary>
        /// Runs each top-level .sql file in the step folder through DBHelper, in GetFiles order. A
        /// throw skips the remaining files and surfaces from Task.WaitAll in Start. It runs at the
        /// same time as RecoveryFiles for the same step.
        /// </summary>
        private void ExeSqlFile(object updateInfo)
        {
            DirectoryInfo info = new DirectoryInfo(GetUpdateDir(updateInfo as UpgradeInfo));
            if (info.Exists)
            {
                foreach (FileInfo info2 in info.GetFiles("*.sql"))
                {
                    DBHelper.ExcuteSqlFile(info2.FullName);
                }
            }
        }

        /// <summary>
        /// Kills client apps, then stops services. Start waits for both before backing up.
        /// </summary>
        public static void StopAllApp()
        {
            UpdateUtil.KillApps();
            UpdateUtil.StopServices();
        }

        /// <summary>
        /// Copies each configured installed folder into the apps backup, under the folder names
        /// RestoreApps reads back. It runs in parallel with BackDb. ServiceMonitor is included only
        /// when it exists beside the service folder.
        /// </summary>
        public static void BackApps()
        {
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetPOSPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(UpdateUtil.GetPOSPath()), new DirectoryInfo(Path.Combine(_bakAppDir, "POS")));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetDCBPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(UpdateUtil.GetDCBPath()), new DirectoryInfo(Path.Combine(_bakAppDir, "DCB")));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetKitPrintPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(UpdateUtil.GetKitPrintPath()), new DirectoryInfo(Path.Combine(_bakAppDir, "KitPrt")));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetPrintRomPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(UpdateUtil.GetPrintRomPath()), new DirectoryInfo(Path.Combine(_bakAppDir, "ROMPrintService")));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetServicePath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(UpdateUtil.GetServicePath()), new DirectoryInfo(Path.Combine(_bakAppDir, "Service")));
            }
            string target = UpdateUtil.GetServicePath();
            string directoryName = string.Empty;
            if (!string.IsNullOrWhiteSpace(target))
            {
                directoryName = Path.Combine(new DirectoryInfo(target).Parent.FullName, "ServiceMonitor");
                if (Directory.Exists(directoryName) && !string.IsNullOrWhiteSpace(directoryName))
                {
                    DirectoryHelper.CopyFolder(new DirectoryInfo(directoryName), new DirectoryInfo(Path.Combine(_bakAppDir, "ServiceMonitor")));
                }
            }
        }

        /// <summary>
        /// Writes the database backup into the db backup folder. The rollback finds it there again
        /// through DBHelper.GetBackFileName.
        /// </summary>
        public void BackDb()
        {
            DBHelper.BackupDb(_bakDbDir);
        }

        /// <summary>
        /// Mirror of BackApps: copies each backup folder back over its location. The configured
        /// paths are read again from UpdateUtil.
        /// </summary>
        public static void RestoreApps()
        {
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetPOSPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "POS")), new DirectoryInfo(UpdateUtil.GetPOSPath()));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetDCBPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "DCB")), new DirectoryInfo(UpdateUtil.GetDCBPath()));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetKitPrintPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "KitPrt")), new DirectoryInfo(UpdateUtil.GetKitPrintPath()));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetPrintRomPath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "ROMPrintService")), new DirectoryInfo(UpdateUtil.GetPrintRomPath()));
            }
            if (!string.IsNullOrWhiteSpace(UpdateUtil.GetServicePath()))
            {
                DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "Service")), new DirectoryInfo(UpdateUtil.GetServicePath()));
            }
            string target = UpdateUtil.GetServicePath();
            string directoryName = string.Empty;
            if (!string.IsNullOrWhiteSpace(target))
            {
                directoryName = Path.Combine(new DirectoryInfo(target).Parent.FullName, "ServiceMonitor");
                if (Directory.Exists(directoryName) && !string.IsNullOrWhiteSpace(directoryName))
                {
                    DirectoryHelper.CopyFolder(new DirectoryInfo(Path.Combine(_bakAppDir, "ServiceMonitor")), new DirectoryInfo(directoryName));
                }
            }
        }

        /// <summary>
        /// Does nothing without a service path. Otherwise it shuts MySQL down through mysqladmin in
        /// the MySql\bin folder beside the service folder, then starts the RMSMySQL Windows
        /// service. It then launches ServiceMonitor.exe when that folder exists. A failure in
        /// StopMysql or in the launch propagates to Start, which logs it without rollback.
        /// </summary>
        private void StartService()
        {
            string target = UpdateUtil.GetServicePath();
            string directoryName = string.Empty;
            if (!string.IsNullOrWhiteSpace(target))
            {
                StopMysql(Path.Combine(new DirectoryInfo(target).Parent.FullName, "MySql", "bin", "mysqlAdmin"));
                StartMysql();
                directoryName = Path.Combine(new DirectoryInfo(target).Parent.FullName, "ServiceMonitor");
                if (Directory.Exists(directoryName) && !string.IsNullOrWhiteSpace(directoryName))
                {
                    try
                    {
                        // Disposing the Process object only releases its handle; the started
                        // monitor keeps running.
                        using (Process process = new Process())
                        {
                            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(directoryName, "ServiceMonitor.exe"));
                            process.StartInfo = info;
                            process.Start();
                        }
                    }
                    catch (Exception exception2)
                    {
                        // Wraps the launch error so Start's log shows which program failed.
                        throw new Exception("启动程序ServiceMonitor.exe失败", exception2);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the given mysqladmin path with a shutdown command for root on localhost, with
        /// output redirected and no window. If the program cannot be started, Process.Start throws
        /// to StartService.
        /// </summary>
        private void StopMysql(string path)
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = path;
                process.StartInfo.Arguments = "-hlocalhost -uroot shutdown";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Waits at most 50 seconds. Standard error is read only when it has exited by then.
                if (process.WaitForExit(50000))
                {
                    LogUtil.Debug("result " + process.StandardError.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Starts the RMSMySQL service unless it is already starting or running, then waits up to
        /// 50 seconds for Running. Every error, including a missing service or the wait timing out,
        /// is only logged, so StartService goes on to the monitor.
        /// </summary>
        private void StartMysql()
        {
            try
            {
                using (ServiceController controller = new ServiceController("RMSMySQL"))
                {
                    if ((controller.Status != ServiceControllerStatus.StartPending) && (controller.Status != ServiceControllerStatus.Running))
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(50.0));
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.Error("启动服务Mysql错误", exp);
            }
        }


    }
}

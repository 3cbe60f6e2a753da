/*
 * Backs up, restores and runs scripts against the local MySQL database by building command lines
 * for the mysqldump and mysql executables and running them through cmd.exe. DBHelper reads the
 * server, port, user, password and database from the local connection string and formats the
 * arguments. It hands them to the single MySqlDbCmd instance, which adds the executable path,
 * quotes the redirected file path and returns whatever the tool wrote to standard error. Any error
 * text that is not blank counts as failure. Backup and restore then log the command with its
 * password masked and throw, while script execution only logs.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace DALLALIN.RMS.UpgradeClient {
    /// <summary>
    /// 本地数据库操作类
    /// </summary>
    public static class DBHelper {
        /// <summary>
        /// 执行SQL查询，返回第一个记录第一列的值
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>查询结果</returns>
        public static object ExcuteScalar(string sql) {
            // Opens a connection from the local connection string for this one call and returns
            // the first column of the first row.
            return MySqlHelper.ExecuteScalar(RMSDbUtil.GetLocalHostConntectionString(), sql);
        }

        /// <summary>
        /// 得到备份文件的名字
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        internal static string GetBackFileName(string directoryPath) {
            // The name is the database name plus ".sql" under the given folder, which is the same
            // path BackupDb writes. For folder C:\bak and database rms it yields C:\bak\rms.sql.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(RMSDbUtil.GetLocalHostConntectionString());
            return directoryPath + string.Format("\\{0}.sql", builder.Database);
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="directoryPath">备份文件存储路径，备份文件名：数据库名称.sql</param>
        internal static void BackupDb(string directoryPath) {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(RMSDbUtil.GetLocalHostConntectionString());
            string command;
            if (builder.Password.Length > 0) {
                // -R makes mysqldump include stored routines. The dump reaches the file through
                // cmd's > redirection, and FormatCommand later quotes the text after " > ".
                command = string.Format(" -h{0} -P{1} -u{2} -p\"{3}\" -R {4} > {5}", builder.Server, builder.Port, builder.UserID, builder.Password, builder.Database, directoryPath + string.Format("\\{0}.sql", builder.Database));
            } else {
                command = string.Format(" -h{0} -P{1} -u{2} -R {3} > {4}", builder.Server, builder.Port, builder.UserID, builder.Database, directoryPath + string.Format("\\{0}.sql", builder.Database));
            }
            string errorMsg = MySqlDbCmd.Instance.Excute(command);
            if (!string.IsNullOrWhiteSpace(errorMsg)) {
                LogUtil.Error("执行SQL：[" + MySqlDbCmd.HidePassword(command) + "]异常。" + errorMsg);
                throw new Exception(string.Format("备份数据库出错：{0}", errorMsg));
            }
        }

        /// <summary>
        /// 还原数据库
        /// </summary>
        /// <param name="backupFile">备份文件完全路径信息</param>
        internal static void RestoreDb(string backupFile) {
            string connectionString = RMSDbUtil.GetLocalHostConntectionString();
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
            using (var conn = new MySqlConnection(connectionString)) {
                // The database is dropped and created again before the import, so the dump loads
                // into an empty schema. Backticks in the name are doubled so it stays one quoted
                // identifier. If the database does not exist, DROP DATABASE fails and the
                // exception leaves the method before any import.
                MySqlCommand cmd = new MySqlCommand(string.Format(@"DROP DATABASE `{0}`;CREATE DATABASE /*!32312 IF NOT EXISTS*/`{0}` /*!40100 DEFAULT CHARACTER SET utf8 */;", builder.Database.Replace("`", "``")), conn);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            string command;
            if (builder.Password.Length > 0) {
                command = string.Format(" -h{0} -P{1} -u{2} -p\"{3}\" --default-character-set=utf8 {4} < {5}", builder.Server, builder.Port, builder.UserID, builder.Password, builder.Database, backupFile);
            } else {
                command = string.Format(" -h{0} -P{1} -u{2} --default-character-set=utf8 {3} < {4}", builder.Server, builder.Port, builder.UserID, builder.Database, backupFile);
            }
            LogUtil.Info("执行SQL：[" + MySqlDbCmd.HidePassword(command) + "]开始");
            // From here the schema is already empty, so a failed import leaves it holding only
            // what mysql loaded before it stopped.
            string errorMsg = MySqlDbCmd.Instance.ExcuteSqlFile(command);
            LogUtil.Info("执行SQL：[" + MySqlDbCmd.HidePassword(command) + "]完成");
            if (!string.IsNullOrWhiteSpace(errorMsg)) {
                LogUtil.Error("执行SQL：[" + MySqlDbCmd.HidePassword(command) + "]异常。" + errorMsg);
                throw new Exception(string.Format("还原数据库出错：{0}", errorMsg));
            }
        }

        /// <summary>
        /// 执行脚本文件
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        internal static string ExcuteSqlFile(string fullName) {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(RMSDbUtil.GetLocalHostConntectionString());
            string command;
            if (builder.Password.Length > 0) {
                // --force makes mysql go on after a failing statement, so one bad statement does
                // not stop the rest of the script.
                command = string.Format(" -h {0} -P {1} -u {2} -p\"{3}\" --force --no-beep --default-character-set=utf8 {4} < {5}", builder.Server, builder.Port, builder.UserID, builder.Password
                    , builder.Database, fullName);
            } else {
                command = string.Format(" -h {0} -P {1} -u {2} --force --no-beep --default-character-set=utf8 {3} < {4}", builder.Server, builder.Port, builder.UserID
                    , builder.Database, fullName);
            }
            string errorMsg = MySqlDbCmd.Instance.ExcuteSqlFile(command);
            if (!string.IsNullOrWhiteSpace(errorMsg)) {
                LogUtil.Error("执行SQL：[" + MySqlDbCmd.HidePassword(command) + "]异常。" + errorMsg);
                return string.Empty;
            }
            // Both branches return string.Empty, so the result does not show whether mysql
            // reported errors; those reach only the log.
            return string.Empty;
        }
    }

    /// <summary>
    /// MySql指令执行文件
    /// </summary>
    class MySqlDbCmd {
        /// <summary>
        /// Created once on first use of the class. The class holds no other state, so every caller
        /// shares this instance.
        /// </summary>
        private static MySqlDbCmd _instance = new MySqlDbCmd();
        public static MySqlDbCmd Instance { get { return _instance; } }
        public string Excute(string command) {
            // The executable path is wrapped in double quotes so that a folder name with spaces
            // stays one token for cmd.exe.
            string realCommand = string.Format(@"""{0}"" {1}", UpdateUtil.GetMySqlDump(), command);
            LogUtil.Info("开始执行：" + HidePassword(realCommand));
            using (Process p = new Process()) {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                // The command is typed into cmd.exe's standard input and followed by exit. This
                // lets cmd interpret the > or < redirection, which Process alone would not.
                p.Start();
                p.StandardInput.WriteLine(FormatCommand(realCommand, true));
                p.StandardInput.WriteLine("exit");
                // Standard error is read to its end before WaitForExit, and that text becomes the
                // method's result.
                string msg = p.StandardError.ReadToEnd();
                LogUtil.Info("通过命令行执行[" + HidePassword(FormatCommand(realCommand, false)) + "]完成，执行结果：[" + msg + "]");
                p.WaitForExit();
                return msg;
            }
        }

        public string ExcuteSqlFile(string command) {
            // Works like Excute, but runs mysql.exe and quotes the file after " < " instead of the
            // one after " > ".
            string realCommand = string.Format(@"""{0}"" {1}", UpdateUtil.GetMySqlExe(), command);
            LogUtil.Info("开始执行：" + HidePassword(realCommand));
            using (Process p = new Process()) {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.WriteLine(FormatCommand(realCommand, false));
                p.StandardInput.WriteLine("exit");
                string msg = p.StandardError.ReadToEnd();
                LogUtil.Info("通过命令行执行[" + HidePassword(FormatCommand(realCommand, false)) + "]完成，执行结果：[" + msg + "]");
                p.WaitForExit();

                return msg;
            }
        }

        /// <summary>
        /// 隐藏命令中的密码，用于写日志
        /// </summary>
        /// <param name="command">命令</param>
        /// <returns>隐藏密码后的命令</returns>
        internal static string HidePassword(string command) {
            if (string.IsNullOrEmpty(command)) {
                return command;
            }
            // Replaces the value after a lower-case " -p" with ******, whether the value is quoted
            // or a bare word. For -u root -p"abc" --force it yields -u root -p****** --force. The
            // -P port switch is untouched because the match is case-sensitive.
            return System.Text.RegularExpressions.Regex.Replace(command, @"(\s-p)(""[^""]*""|\S+)", "$1******");
        }

        /// <summary>
        /// Splits on the redirection marker and, when exactly one marker is found, wraps the file
        /// path on its right in double quotes. "x.exe" -u root &gt; C:\My Files\db.sql becomes
        /// "x.exe" -u root &gt; "C:\My Files\db.sql". A command with no marker, or with more than
        /// one, is rejoined unchanged.
        /// </summary>
        private string FormatCommand(string command, bool isExport) {
            string[] items = isExport ? System.Text.RegularExpressions.Regex.Split(command, " > ")
                                  : System.Text.RegularExpressions.Regex.Split(command, " < ");
            if (items.Length == 2) {
                items[1] = string.Format(@"{0}{1}{0}", "\"", items[1]);
            }
            return string.Join(isExport ? " > " : " < ", items);
        }
    }
}

/*
 * Static wrapper around log4net that sets up file logging in code rather than from a config file.
 * The static constructor loads a small XML setting that puts the root logger and a non-additive
 * "Biz" logger at DEBUG. Assigning SystemType calls SetLogger, which attaches rolling file
 * appenders under a directory chosen by SystemType: one per level on the main logger, and an
 * info-only appender on Biz. Debug, Info, Warn and Error write through the main logger;
 * WriteBizLog writes through Biz. Until SystemType is set, this class attaches no appenders.
 * StartDeleteLogFiles starts one background thread that periodically removes old files from the
 * appenders' directories, sparing business logs.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Config;
using System.Xml;
using System.IO;
using System.Threading;
using log4net.Filter;
using log4net.Layout;
using System;
using System.Linq;

namespace DALLALIN.RMS.ServiceMonitor
{
    public  static class LogUtil
    {
        //删除过期日志文件的线程
        private static Thread threadTraceLogFile;
        //是否已经开始删除日志文件
        private static bool _isStartDeleteLogFiles = false;

        /// <summary>
        /// 日志系统类型
        /// </summary>
        public enum LogSystemType
        {
            /// <summary>
            /// Each value selects a log directory in GetLogPath; ServiceMonitor and Other share the
            /// same folder.
            /// </summary>
            POS, DCB, PrintCenter,API,ServiceMonitor,ROMConfigurationTool,ROMPrintService, Other
        }

        /// <summary>
        /// Starts as Other, so GetLogPath returns Log\ until SystemType is assigned.
        /// </summary>
        private static LogSystemType _systemType = LogSystemType.Other;
        /// <summary>
        /// 日志系统类型
        /// </summary>
        public static LogSystemType SystemType
        {
            get { return _systemType; }
            // Every assignment rebuilds all appenders, even when the value is unchanged, so the
            // new appenders pick up the new directory.
            set { _systemType = value; SetLogger(); }
        }

        //运行中记录的日志
        private static ILog _log = LogManager.GetLogger(typeof(LogUtil));
        //业务日志
        private static ILog _bizLoger = LogManager.GetLogger("Biz");

        /// <summary>
        /// Rebuilds the Biz appender, then the main logger's appenders with all four level files
        /// enabled.
        /// </summary>
        public static void SetLogger()
        {
            SetBizLogConfig();
            ReloadLogConfig(true, true, true, true);
        }

        private static void SetBizLogConfig()
        {
            //业务日志
            Logger bizLogger = (Logger)_bizLoger.Logger;
            // Clearing first means repeated calls replace the appenders instead of stacking
            // duplicates that would write each line twice.
            bizLogger.RemoveAllAppenders();
            FileAppender bizFileAppender = CreateBizLoggerAppender();
            // Appenders built in code apply the properties set on them only when ActivateOptions
            // runs, so this must come before the appender is used.
            bizFileAppender.ActivateOptions();
            bizLogger.AddAppender(bizFileAppender);
        }

        /// <summary>
        /// Each flag adds the appender for that level. If all four are false, the main logger is
        /// left with no appenders of its own.
        /// </summary>
        private static void ReloadLogConfig(bool enabledError, bool enabledDebug, bool enabledInfo, bool enabledWarn)
        {
            Logger logger = (Logger)_log.Logger;
            logger.RemoveAllAppenders();
            if (enabledError)
            {
                FileAppender errorAppender = CreateErrorAppender();
                errorAppender.ActivateOptions();
                logger.AddAppender(errorAppender);
            }
            if (enabledDebug)
            {
                FileAppender debuggerAppender = CreateDebugAppender();
                debuggerAppender.ActivateOptions();
                logger.AddAppender(debuggerAppender);
            }
            if (enabledInfo)
            {
                FileAppender infoAppender = CreateInfoAppender();
                infoAppender.ActivateOptions();
                logger.AddAppender(infoAppender);
            }
            if (enabledWarn)
            {
                FileAppender warnAppender = CreateWarnAppender();
                warnAppender.ActivateOptions();
                logger.AddAppender(warnAppender);
            }
        }

        /// <summary>
        /// 启用/禁用调试日志
        /// </summary>
        /// <param name="enabledDebug"></param>
        public static void ReloadLogConfig(bool enabledDebug, bool enabledInfo, bool enabledWarn)
        {
            // This public overload always passes true for errors, so error logging cannot be
            // switched off through it.
            ReloadLogConfig(true, enabledDebug, enabledInfo, enabledWarn);
        }

        private static FileAppender CreateErrorAppender()
        {
            // File is given a directory only. With StaticLogFileName false, the file name comes
            // from DatePattern: the date as eight digits (yyyyMMdd) followed by _error.txt. In
            // Composite mode the file rolls both by date and by size, at 1024MB, keeping up to 100
            // size backups. PreserveLogFileNameExtension keeps .txt at the end when a backup
            // number is added.
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.AppendToFile = true;
            fileAppender.File = GetLogPath();
            fileAppender.ImmediateFlush = true;
            // MinimalLock opens the file only for each write, so other appenders or processes can
            // write to it between writes.
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.Name = "ErrorLog";
            fileAppender.DatePattern = "yyyyMMdd'_error.txt'";
            fileAppender.StaticLogFileName = false;
            fileAppender.MaxSizeRollBackups = 100;
            fileAppender.MaximumFileSize = "1024MB";
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.PreserveLogFileNameExtension = true;
            LevelRangeFilter filter = new LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Fatal;
            // The range Error..Fatal admits errors and fatals only, so this file holds nothing
            // below Error.
            filter.LevelMin = log4net.Core.Level.Error;
            filter.ActivateOptions();
            fileAppender.AddFilter(filter);
            // Each line is the timestamp and level in brackets, followed by the message.
            PatternLayout layout = new PatternLayout("[%d][%p]%message%newline");
            fileAppender.Layout = layout;
            return fileAppender;
        }

        /// <summary>
        /// Same settings as the error appender apart from the name, the _info.txt suffix and a
        /// filter that admits Info only.
        /// </summary>
        private static FileAppender CreateInfoAppender()
        {
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.AppendToFile = true;
            fileAppender.File = GetLogPath();
            fileAppender.ImmediateFlush = true;
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.Name = "InfoLog";
            fileAppender.DatePattern = "yyyyMMdd'_info.txt'";
            fileAppender.StaticLogFileName = false;
            fileAppender.MaxSizeRollBackups = 100;
            fileAppender.MaximumFileSize = "1024MB";
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.PreserveLogFileNameExtension = true;
            LevelRangeFilter filter = new LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Info;
            filter.LevelMin = log4net.Core.Level.Info;
            filter.ActivateOptions();
            fileAppender.AddFilter(filter);
            PatternLayout layout = new PatternLayout("[%d][%p]%message%newline");
            fileAppender.Layout = layout;
            return fileAppender;
        }
        /// <summary>
        /// Same settings again, with the _warn.txt suffix and a filter that admits Warn only.
        /// </summary>
        private static FileAppender CreateWarnAppender()
        {
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.AppendToFile = true;
            fileAppender.File = GetLogPath();
            fileAppender.ImmediateFlush = true;
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.Name = "WarnLog";
            fileAppender.DatePattern = "yyyyMMdd'_warn.txt'";
            fileAppender.StaticLogFileName = false;
            fileAppender.MaxSizeRollBackups = 100;
            fileAppender.MaximumFileSize = "1024MB";
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.PreserveLogFileNameExtension = true;
            LevelRangeFilter filter = new LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Warn;
            filter.LevelMin = log4net.Core.Level.Warn;
            filter.ActivateOptions();
            fileAppender.AddFilter(filter);
            PatternLayout layout = new PatternLayout("[%d][%p]%message%newline");
            fileAppender.Layout = layout;
            return fileAppender;
        }
        /// <summary>
        /// Named TraceLog but writes Debug-level events only, to files ending _debug.txt.
        /// </summary>
        private static FileAppender CreateDebugAppender()
        {
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.AppendToFile = true;
            fileAppender.File = GetLogPath();
            fileAppender.ImmediateFlush = true;
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.Name = "TraceLog";
            fileAppender.DatePattern = "yyyyMMdd'_debug.txt'";
            fileAppender.StaticLogFileName = false;
            fileAppender.MaxSizeRollBackups = 100;
            fileAppender.MaximumFileSize = "1024MB";
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.PreserveLogFileNameExtension = true;
            LevelRangeFilter filter = new LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Debug;
            filter.LevelMin = log4net.Core.Level.Debug;
            filter.ActivateOptions();
            fileAppender.AddFilter(filter);
            PatternLayout layout = new PatternLayout("[%d][%p]%message%newline");
            fileAppender.Layout = layout;
            return fileAppender;
        }

        /// <summary>
        /// Business-log appender: Info-only files ending _biz.txt, which the deletion thread skips
        /// by that suffix.
        /// </summary>
        private static FileAppender CreateBizLoggerAppender()
        {
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.AppendToFile = true;
            fileAppender.File = GetLogPath();
            fileAppender.ImmediateFlush = true;
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.Name = "BizInfologger";
            fileAppender.DatePattern = "yyyyMMdd'_biz.txt'";
            fileAppender.StaticLogFileName = false;
            fileAppender.MaxSizeRollBackups = 100;
            fileAppender.MaximumFileSize = "1024MB";
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.PreserveLogFileNameExtension = true;
            LevelRangeFilter levelRangeFilter = new LevelRangeFilter();
            levelRangeFilter.LevelMax = log4net.Core.Level.Info;
            levelRangeFilter.LevelMin = log4net.Core.Level.Info;
            levelRangeFilter.ActivateOptions();
            fileAppender.AddFilter(levelRangeFilter);
            // The level is left out of the layout, since this file only ever receives Info events.
            PatternLayout layout = new PatternLayout("[%d]%message%newline");
            fileAppender.Layout = layout;
            return fileAppender;
        }

        /// <summary>
        /// 取得日志目录
        /// </summary>
        /// <returns></returns>
        private static string GetLogPath()
        {
            // All returned paths are relative; the API, DCB, POS, PrintCenter and ROM types go one
            // level up into a shared Logs folder, each with its own subfolder.
            switch (_systemType)
            {
                case LogSystemType.API:
                    return @"..\Logs\Service\";
                case LogSystemType.DCB:
                    return @"..\Logs\DCB\";
                case LogSystemType.POS:
                    return @"..\Logs\POS\";
                case LogSystemType.PrintCenter:
                    return @"..\Logs\KitPrt\";
                case LogSystemType.ROMConfigurationTool:
                    return @"..\Logs\ROMConfigurationTool\";
                case LogSystemType.ROMPrintService:
                    return @"..\Logs\ROMPrintService\";
                case LogSystemType.ServiceMonitor:
                    return "Log\\";
                case LogSystemType.Other:
                default:
                    return @"Log\";
            }
        }


        /// <summary>
        /// 加载Root
        /// </summary>
        private static void LoadRootAndLogger()
        {
            // Both loggers are set to DEBUG so every level reaches the appenders, whose filters
            // then choose the file. additivity=false keeps Biz messages out of any root appenders.
            string xml = @"
<log4net>
    <root>
        <level value=""DEBUG"" />
    </root>
    <logger name=""Biz"" additivity=""false"">
        <level value=""DEBUG"" />
    </logger>
</log4net>
    ";

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            XmlConfigurator.Configure(xmlDocument.DocumentElement);

        }

        /// <summary>
        /// The static constructor runs before any member of LogUtil is used, so the logger levels
        /// are in place before SetLogger adds appenders.
        /// </summary>
        static LogUtil()
        {
            LoadRootAndLogger();
        }

        /// <summary>
        /// 打开所有日志
        /// </summary>
        public static void OpenAllLogFile()
        {
            // Lowers every logger that exists at this moment, in every repository, to Debug.
            // Loggers created later are not affected. Any failure is logged and then rethrown.
            try
            {
                foreach (var item in LogManager.GetAllRepositories())
                {
                    foreach (var myLogger in item.GetCurrentLoggers().OfType<Logger>())
                    {
                        myLogger.Level = log4net.Core.Level.Debug;
                    }
                }
            }
            catch (Exception ex)
            {
                Error("设置日志级别出错", ex);
                throw ex;
            }
        }

        public static void StartDeleteLogFiles(int reserveDay)
        {
            // The flag makes later calls return at once, so only one sweeping thread is started.
            if (_isStartDeleteLogFiles)
            {
                //只需执行一次
                return;
            }
            // Each pass waits one minute, sweeps, then sleeps 1000*60*60*2 = 7,200,000 ms. The
            // first sweep therefore comes about a minute after start, and later sweeps about every
            // two hours plus the sweep time.
            threadTraceLogFile = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        Thread.Sleep(1000 * 60);

                        foreach (var item in LogManager.GetAllRepositories())
                        {
                            try
                            {
                                foreach (var myLogger in item.GetCurrentLoggers().OfType<Logger>())
                                {
                                    // GetAppenders returns the appenders of the whole repository,
                                    // not just this logger, so each directory is swept once per
                                    // logger.
                                    var appenders = myLogger.Repository.GetAppenders();
                                    if (appenders == null || appenders.Length <= 0)
                                        continue;

                                    foreach (var appender in appenders)
                                    {
                                        if (appender is FileAppender)
                                        {
                                            FileAppender fileAppender = appender as FileAppender;
                                            if (!string.IsNullOrWhiteSpace(fileAppender.File))
                                            {
                                                // Every file in the folder that holds the appender's
                                                // file is a candidate, not only files this class
                                                // wrote.
                                                FileInfo logFileInfo = new FileInfo(fileAppender.File);
                                                var toDeleteFiles = logFileInfo.Directory.GetFiles().ToList().FindAll(o =>
                                                {
                                                    // A file is deleted when its creation time plus
                                                    // reserveDay days is earlier than now. With
                                                    // reserveDay 7, a file created 8 days ago is past
                                                    // the limit by a day and is deleted, while one
                                                    // created 6 days ago is kept. With reserveDay 0,
                                                    // every file not ending _biz.txt qualifies.
                                                    return !o.Name.EndsWith("_biz.txt") && o.CreationTime.AddDays(reserveDay) < DateTime.Now;
                                                });
                                                foreach (var toDeletefile in toDeleteFiles)
                                                {
                                                    try
                                                    {
                                                        // A failed delete, such as a file still open, is
                                                        // ignored so the rest of the sweep continues.
                                                        toDeletefile.Delete();
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catching errors per repository lets the other repositories still
                                // be swept.
                                Error("删除日志文件错误！", ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The outer catch keeps the loop, and so the thread, running after an
                        // unexpected error.
                        Error("删除日志文件错误！", ex);
                    }

                    Thread.Sleep(1000 * 60 * 60 * 2);
                }
            });
            // As a background thread it does not keep the process alive at exit.
            threadTraceLogFile.IsBackground = true;
            threadTraceLogFile.Start();

            _isStartDeleteLogFiles = true;
        }

        /// <summary>
        /// 打印调试信息
        /// </summary>
        /// <param name="message">调试信息</param>
        public static void Debug(string message)
        {
            // The enabled check skips formatting when Debug is off. The level text passed in does
            // not appear in the output, because the layout's %p adds the level.
            if (_log.IsDebugEnabled)
            {
                _log.Debug(FormatMessage(message, "Debug", string.Empty));
            }
        }

        /// <summary>
        /// Reflects the main logger's Debug state, so callers can skip building costly messages.
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                return _log.IsDebugEnabled;
            }
        }

        /// <summary>
        /// 打印信息信息
        /// </summary>
        /// <param name="message">信息信息</param>
        public static void Info(string message)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(FormatMessage(message, "Info", string.Empty));
            }
        }

        /// <summary>
        /// 打印警告信息
        /// </summary>
        /// <param name="message">警告信息</param>
        public static void Warn(string message)
        {
            if (_log.IsWarnEnabled)
            {
                _log.Warn(FormatMessage(message, "Warn", string.Empty));
            }
        }

        /// <summary>
        /// 打印错误信息
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message)
        {
            if (_log.IsErrorEnabled)
            {
                _log.Error(FormatMessage(message, "Error", string.Empty));
            }
        }

        /// <summary>
        /// 打印错误信息
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message, Exception ex)
        {
            if (_log.IsErrorEnabled)
            {
                // The exception's full text is appended straight after the message with no
                // separator; ex must not be null.
                _log.Error(FormatMessage(message, "Error", ex.ToString()));
            }
        }       

        /// <summary>
        /// 写入业务日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="module"></param>
        public static void WriteBizLog(string message, string module)
        {
            // A null message is dropped. A non-blank module is prefixed in 【】 brackets, so module
            // "Order" with message "paid" is written as 【Order】paid.
            if (message != null)
            {
                if (!string.IsNullOrWhiteSpace(module))
                {
                    message = "【" + module + "】" + message;
                }
                // Written at Info so it passes the Biz appender's Info-only filter.
                _bizLoger.Info(message);
            }
        }

        public static void WriteBizLog(string message)
        {
            // An empty module means no prefix is added.
            WriteBizLog(message, string.Empty);
        }

        private static string FormatMessage(string message, string level, string stackTrace)
        {
            // With string.Empty as stackTrace, the result is just the message.
            return message + stackTrace;
        }
        //格式化简单的带时间的字符串
        private static string FormatSimpleMessage(string message, string level)
        {
            string format = "{0}|{1}|{2}";
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return string.Format(format, level, date, message);
        }
    }
}

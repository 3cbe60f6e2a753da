/*
 * Wraps log4net for the whole program. The static constructor loads an inline XML configuration
 * that sets only levels: DEBUG on the root and on a separate "Biz" logger whose additivity is off.
 * No file output exists until SystemType is assigned, which rebuilds the appenders: the main
 * logger gets error, debug, info and warn rolling files and the Biz logger gets its own. Each
 * appender writes under the relative log folder with a date-stamped name and a level filter, so
 * each level lands in its own file. Callers use the static Debug/Info/Warn/Error methods and
 * WriteBizLog.
 */
using System;
using System.Linq;
using log4net;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System.Xml;
using System.Threading;
using System.IO;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 系统中的业务日志和调试日志 都用这个来写
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// Current log category; assigning it through SystemType triggers the appender rebuild.
        /// </summary>
        private static LogSystemType _systemType = LogSystemType.Other;
        /// <summary>
        /// Logger named after this class; it receives the leveled messages and holds the four file
        /// appenders.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(LogUtil));
        /// <summary>
        /// Separate business logger; with additivity false in the XML, its events do not also
        /// travel up to root appenders.
        /// </summary>
        private static ILog _bizLoger = LogManager.GetLogger("Biz");

        static Thread threadTraceLogFile;
        private static bool _isStartDeleteLogFiles = false;

        /// <summary>
        /// Static field initializers run first, so both loggers already exist when the XML below
        /// assigns their levels.
        /// </summary>
        static LogUtil()
        {
            LoadRootAndLogger();
        }

        public static LogSystemType SystemType
        {
            get { return _systemType; }
            // Every assignment, even of the same value, tears down and recreates all appenders.
            set
            {
                _systemType = value;
                SetLogger();
            }
        }

        public static void SetLogger()
        {
            SetBizLogConfig();
            // All four main appenders are enabled here; error would be forced on by the public
            // overload anyway.
            ReloadLogConfig(true, true, true);
        }

        private static void SetBizLogConfig()
        {
            // Cast to the log4net Hierarchy Logger because appender management is not exposed on
            // ILog.
            Logger log = (Logger)_bizLoger.Logger;
            // Removing first keeps repeated calls from attaching duplicate appenders that would
            // write each line twice.
            log.RemoveAllAppenders();
            FileAppender bizErrorFileAppender = CreateBizLoggerAppender();
            // ActivateOptions must run after the properties are set and before the appender is
            // added, so the settings take effect.
            bizErrorFileAppender.ActivateOptions();
            log.AddAppender(bizErrorFileAppender);
        }

        private static void ReloadLogConfig(bool enabledError, bool enabledDebug, bool enabledInfo, bool enabledWarn)
        {
            Logger log = (Logger)_log.Logger;
            // Clears previous appenders so a level passed as false really stops writing: it gets
            // no appender and its messages are dropped even though the logger level still allows
            // them.
            log.RemoveAllAppenders();
            if (enabledError)
            {
                FileAppender errorAppender = CreateErrorAppender();
                errorAppender.ActivateOptions();
                log.AddAppender(errorAppender);
            }
            if (enabledDebug)
            {
                FileAppender fileAppender = CreateDebugAppender();
                fileAppender.ActivateOptions();
                log.AddAppender(fileAppender);
            }
            if (enabledInfo)
            {
                FileAppender infoAppender = CreateInfoAppender();
                infoAppender.ActivateOptions();
                log.AddAppender(infoAppender);
            }
            if (enabledWarn)
            {
                FileAppender warnAppender = CreateWarnAppender();
                warnAppender.ActivateOptions();
                log.AddAppender(warnAppender);
            }
        }

        /// <summary>
        /// 因为error目前是默认级别所以不需要调整
        /// </summary>
        /// <param name="enabledDebug"></param>
        /// <param name="enabledInfo"></param>
        /// <param name="enabledWarn"></param>
        public static void ReloadLogConfig(bool enabledDebug, bool enabledInfo, bool enabledWarn)
        {
            // Error output cannot be switched off through this overload.
            ReloadLogConfig(true, enabledDebug, enabledInfo, enabledWarn);
        }

        private static FileAppender CreateErrorAppender()
        {
            // File is only a folder prefix and StaticLogFileName is false, so the date pattern
            // supplies the name, giving log\yyyyMMdd_error.txt. Composite rolling starts a new
            // file per day and also when a file passes 1024MB, keeping up to 100 size backups;
            // PreserveLogFileNameExtension keeps .txt at the end of backup names. MinimalLock
            // holds the file open only while a message is written.
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = GetLogPath(),
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Name = "ErrorLog",
                DatePattern = "yyyyMMdd'_error.txt'",
                StaticLogFileName = false,
                MaxSizeRollBackups = 100,
                MaximumFileSize = "1024MB",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension=true
            };

            // The range Error..Fatal puts both error and fatal events in this file, while each
            // other appender accepts exactly one level.
            log4net.Filter.LevelRangeFilter filter = new log4net.Filter.LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Fatal;
            filter.LevelMin = log4net.Core.Level.Error;
            filter.ActivateOptions();
            roller.AddFilter(filter);

            // Lines look like [timestamp][ERROR]message, with exception text, if any, already
            // appended to the message.
            var layout = new PatternLayout("[%d][%p]%message%newline");
            roller.Layout = layout;          

            return roller;
        }

        private static FileAppender CreateInfoAppender()
        {
            // Same rolling and locking settings as the error file; only the name, the _info.txt
            // date pattern and the filter differ.
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = GetLogPath(),
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Name = "InfoLog",
                DatePattern = "yyyyMMdd'_info.txt'",
                StaticLogFileName = false,
                MaxSizeRollBackups = 100,
                MaximumFileSize = "1024MB",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = true
            };

            // LevelMin and LevelMax are both Info, so warn or debug events sent to the same logger
            // are rejected here and written by their own appenders.
            log4net.Filter.LevelRangeFilter filter = new log4net.Filter.LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Info;
            filter.LevelMin = log4net.Core.Level.Info;
            filter.ActivateOptions();
            roller.AddFilter(filter);

            var layout = new PatternLayout("[%d][%p]%message%newline");
            roller.Layout = layout;

            return roller;
        }

        private static FileAppender CreateWarnAppender()
        {
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = GetLogPath(),
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Name = "WarnLog",
                DatePattern = "yyyyMMdd'_warn.txt'",
                StaticLogFileName = false,
                MaxSizeRollBackups = 100,
                MaximumFileSize = "1024MB",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = true
            };            

            // Warn-only filter; without it this file would collect every event the logger passes
            // on.
            log4net.Filter.LevelRangeFilter filter = new log4net.Filter.LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Warn;
            filter.LevelMin = log4net.Core.Level.Warn;
            filter.ActivateOptions();
            roller.AddFilter(filter);

            var layout = new PatternLayout("[%d][%p]%message%newline");
            roller.Layout = layout;

            return roller;
        }

        private static FileAppender CreateDebugAppender()
        {
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = GetLogPath(),
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Name = "TraceLog",
                DatePattern = "yyyyMMdd'_debug.txt'",
                StaticLogFileName = false,
                MaxSizeRollBackups = 100,
                MaximumFileSize = "1024MB",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = true
            };           

            // Debug events reach this filter only while the logger level is Debug or lower, which
            // the XML root level and OpenAllLogFile provide.
            log4net.Filter.LevelRangeFilter filter = new log4net.Filter.LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Debug;
            filter.LevelMin = log4net.Core.Level.Debug;
            filter.ActivateOptions();
            roller.AddFilter(filter);

            var layout = new PatternLayout("[%d][%p]%message%newline");
            roller.Layout = layout;

            return roller;
        }

        private static FileAppender CreateBizLoggerAppender()
        {
            // Attached only to the Biz logger; same folder and rolling settings, with files named
            // yyyyMMdd_biz.txt.
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = GetLogPath(),
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Name = "BizInfologger",
                DatePattern = "yyyyMMdd'_biz.txt'",
                StaticLogFileName = false,
                MaxSizeRollBackups = 100,
                MaximumFileSize = "1024MB",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = true
            };
            // WriteBizLog always logs at Info, the only level this filter accepts.
            log4net.Filter.LevelRangeFilter filter = new log4net.Filter.LevelRangeFilter();
            filter.LevelMax = log4net.Core.Level.Info;
            filter.LevelMin = log4net.Core.Level.Info;
            filter.ActivateOptions();
            roller.AddFilter(filter);

            // The level is left out of business lines, giving [timestamp]message.
            var layout = new PatternLayout("[%d]%message%newline");
            roller.Layout = layout;

            return roller;
        }

        /// <summary>
        /// 获取log路径
        /// 目前在这里先统一放个位置
        /// 以后需要再扩别的保存位置可在这里指定
        /// </summary>
        /// <returns></returns>
        private static string GetLogPath()
        {
            LogSystemType systemType = _systemType;
            // Every appender shares this relative folder; the trailing separator matters because
            // the date pattern is appended directly to it.
            return "log\\";
        }

        private static void LoadRootAndLogger()
        {
            // Only logger levels are configured here, no appenders; if SystemType is never
            // assigned, nothing is written to disk.
            string strXMLConfLog = @"
<log4net>
    <root>
        <level value=""DEBUG"" />
    </root>
    <logger name=""Biz"" additivity=""false"">
        <level value=""DEBUG"" />
    </logger>
</log4net>
    ";

            XmlDocument objXMLDocLog = new XmlDocument();
            objXMLDocLog.LoadXml(strXMLConfLog);
            log4net.Config.XmlConfigurator.Configure(objXMLDocLog.DocumentElement);
        }

        /// <summary>
        /// 将所有日志记录器的级别设为Debug
        /// </summary>
        public static void OpenAllLogFile()
        {
            try
            {
                // Affects only loggers that exist at the time of the call; a logger created later
                // starts with its configured or inherited level.
                foreach (ILoggerRepository rep in LogManager.GetAllRepositories())
                {
                    foreach (Logger log in rep.GetCurrentLoggers().OfType<Logger>())
                    {
                        log.Level = log4net.Core.Level.Debug;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure through the error file and rethrows it to the caller.
                Error("设置日志级别出错", ex);
                throw ex;
            }
        }

        #region debug级别日志方法（debug、info、warn、error、Fatal）
        /// <summary>
        /// 写debug日记
        /// </summary>
        /// <param name="message"></param>
        public static void Debug(string message)
        {
            // The enabled check skips building the message when the level is off; each level
            // method below follows the same pattern.
            if (_log.IsDebugEnabled) { _log.Debug(FormatMessage(message, "Debug", string.Empty)); }
        }

        public static bool IsDebugEnabled
        {
            get { return _log.IsDebugEnabled; }
        }

        /// <summary>
        /// 写信息日记
        /// </summary>
        /// <param name="message"></param>
        public static void Info(string message)
        {
            if (_log.IsInfoEnabled) { _log.Info(FormatMessage(message, "Info", string.Empty)); }
        }

        /// <summary>
        /// 写警告日记
        /// </summary>
        /// <param name="message"></param>
        public static void Warn(string message)
        {
            if (_log.IsWarnEnabled) { _log.Warn(FormatMessage(message, "Warn", string.Empty)); }
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message)
        {
            if (_log.IsErrorEnabled) { _log.Error(FormatMessage(message, "Error", string.Empty)); }
        }

        /// <summary>
        /// 写错误日记
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message, Exception ex)
        {
            // ex must not be null: ex.ToString() is called whenever error logging is enabled,
            // which the inline configuration allows.
            if (_log.IsErrorEnabled) { _log.Error(FormatMessage(message, "Error", ex.ToString())); }
        }
        #endregion

        #region 业务日志方法
        /// <summary>
        /// 写业务日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="module"></param>
        public static void WriteBizLog(string message, string module)
        {
            // A null message is ignored; an empty one is still written. With module "Download" and
            // message "done" the line becomes 【Download】done.
            if (message != null)
            {
                if (!string.IsNullOrWhiteSpace(module))
                {
                    message = "【" + module + "】" + message;
                }
                // Written only through the Biz logger, so it lands in the _biz file and not in the
                // main level files.
                _bizLoger.Info(message);
            }
        }

        /// <summary>
        /// 写入运行产品日志
        /// </summary>
        /// <param name="message"></param>
        public static void WriteBizLog(string message)
        {
            LogUtil.WriteBizLog(message, string.Empty);
        }

        #endregion

        private static string FormatMessage(string message, string level, string stackTrace)
        {
            // The message is followed directly by stackTrace with no separator; the non-exception
            // overloads pass an empty string, so their message is unchanged.
            return message + stackTrace;
        }

        private static string FormatSimpleMessage(string message, string level)
        {
            // Produces level|time|message in local time with milliseconds, for example
            // Info|yyyy-MM-dd HH:mm:ss.fff|started.
            string format = "{0}|{1}|{2}";
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return string.Format(format, level, time, message);
        }

        public enum LogSystemType
        {
            /// <summary>
            /// Other is the single member, so it is the only named value SystemType can take.
            /// </summary>
            Other = 0
        }
    }
}

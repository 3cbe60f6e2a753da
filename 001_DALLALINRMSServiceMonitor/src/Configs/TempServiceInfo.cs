/*
 * One monitored-program entry of the monitor section. Each property reads and writes the attribute
 * of the same camel-cased name through the base indexer. Only name is required, and it is the key
 * GetElementKey returns. ExeFullName has no ConfigurationProperty attribute, so it is never loaded
 * from or saved to the file and must be filled in by code after loading.
 */
using System.Configuration;

namespace DALLALIN.RMS.ServiceMonitor.Configs
{
    /// <summary>
    /// monitor 节中的一个监控程序；StartMode：1 自动，2 手动
    /// </summary>
    public class TempServiceInfo : ConfigurationElement
    {
        /// <summary>
        /// IsRequired means an entry without a name attribute makes the section fail to load rather
        /// than producing an unnamed entry.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("path")]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }

        [ConfigurationProperty("cfgExePath")]
        public string CfgExePath
        {
            get { return (string)this["cfgExePath"]; }
            set { this["cfgExePath"] = value; }
        }

        [ConfigurationProperty("logPath")]
        public string LogPath
        {
            get { return (string)this["logPath"]; }
            set { this["logPath"] = value; }
        }

        [ConfigurationProperty("processName")]
        public string ProcessName
        {
            get { return (string)this["processName"]; }
            set { this["processName"] = value; }
        }

        [ConfigurationProperty("remark")]
        public string Remark
        {
            get { return (string)this["remark"]; }
            set { this["remark"] = value; }
        }

        [ConfigurationProperty("serviceName")]
        public string ServiceName
        {
            get { return (string)this["serviceName"]; }
            set { this["serviceName"] = value; }
        }

        [ConfigurationProperty("startMode")]
        public int StartMode
        {
            // The attribute has no declared default, so an entry without startMode reads as 0,
            // which matches neither 1 nor 2 from the class summary.
            get { return (int)this["startMode"]; }
            set { this["startMode"] = value; }
        }

        /// <summary>
        /// 程序完整路径，用于与进程的 MainModule.FileName 比较
        /// </summary>
        public string ExeFullName { get; set; }
    }
}

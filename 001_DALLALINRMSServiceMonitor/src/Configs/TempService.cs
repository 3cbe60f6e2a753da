/*
 * A plain [Serializable] counterpart of TempServiceInfo with the same nine values as
 * auto-properties, so the list can be serialized without the configuration classes.
 */
using System;

namespace DALLALIN.RMS.ServiceMonitor.Configs
{
    /// <summary>
    /// 监控程序信息，写入 ServiceMonitor.dt 时使用
    /// </summary>
    [Serializable]
    public class TempService
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string CfgExePath { get; set; }
        public string LogPath { get; set; }
        public string ProcessName { get; set; }
        public string Remark { get; set; }
        public string ServiceName { get; set; }
        public int StartMode { get; set; }
        public string ExeFullName { get; set; }
    }
}

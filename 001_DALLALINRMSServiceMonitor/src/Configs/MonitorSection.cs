using System.Configuration;

namespace DALLALIN.RMS.ServiceMonitor.Configs
{
    /// <summary>
    /// 配置文件中的 monitor 节：需要监控的程序列表
    /// </summary>
    public class MonitorSection : ConfigurationSection
    {
        [ConfigurationProperty("services", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(MonitorServiceCollection))]
        public MonitorServiceCollection MonitorServiceCollection
        {
            get { return (MonitorServiceCollection)this["services"]; }
        }
    }

    /// <summary>
    /// 监控程序集合，按配置顺序保存，以 name 为键
    /// </summary>
    public class MonitorServiceCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TempServiceInfo();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TempServiceInfo)element).Name;
        }
    }
}

/*
 * Maps the monitor section of the configuration file onto a collection of TempServiceInfo entries.
 * The collection builds one element per configured entry and keys it by Name. The section writes
 * itself out in full on every save.
 */
using System.Configuration;

namespace DALLALIN.RMS.ServiceMonitor.Configs
{
    /// <summary>
    /// 配置文件中的 monitor 节：需要监控的程序列表
    /// </summary>
    public class MonitorSection : ConfigurationSection
    {
        /// <summary>
        /// IsDefaultCollection is false, so the entries sit under a child element named services
        /// and not directly inside the section.
        /// </summary>
        [ConfigurationProperty("services", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(MonitorServiceCollection))]
        public MonitorServiceCollection MonitorServiceCollection
        {
            get { return (MonitorServiceCollection)this["services"]; }
        }

        /// <summary>
        /// 每次保存都写出整个节：mono 以 Modified 方式保存时会丢掉自上次保存后未改动的节
        /// </summary>
        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, ConfigurationSaveMode.Full);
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
            // The key is the required name attribute, so each entry's name identifies it within
            // the collection.
            return ((TempServiceInfo)element).Name;
        }
    }
}

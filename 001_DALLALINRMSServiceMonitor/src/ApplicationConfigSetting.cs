/*
 * Gives one shared object for reading and writing appSettings entries in the running executable's
 * configuration file. Reads go straight to ConfigurationManager.AppSettings. Writes open the exe
 * configuration, add or update the key, save the file, and refresh the cached section so later
 * reads see the new value. A failed write is logged through LogUtil.Error and is not rethrown.
 */
using System;
using System.Configuration;

namespace DALLALIN.RMS.ServiceMonitor
{
    public class ApplicationConfigSetting
    {
        #region ApplicationConfigKeys
        /// <summary>
        /// Key names for the indexer; RUN_MODE reads or writes the "RunMode" entry.
        /// </summary>
        public class ApplicationConfigKeys
        {
            /// <summary>
            /// 运行方式：web or windows
            /// </summary>
            public const string RUN_MODE = "RunMode";
           
        }
        #endregion

        #region Private Field
        private static ApplicationConfigSetting _instance;
        private static object _sync = new object();
        #endregion


        #region ApplicationConfigSetting
        /// <summary>
        /// With the constructor private, Instance is the only way to get an object.
        /// </summary>
        private ApplicationConfigSetting() { }
        #endregion

        #region Instance
        public static ApplicationConfigSetting Instance
        {
            get
            {
                // Double-checked lock: the outer test avoids locking once the instance exists, and
                // the inner test stops two threads that both passed the outer test from each
                // creating one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new ApplicationConfigSetting();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region ItemAccess implementation
        public string this[string configKey]
        {
            get
            {
                // Returns null when the key is absent, because AppSettings is a
                // NameValueCollection.
                return ConfigurationManager.AppSettings[configKey];
            }
            set
            {
                try
                {
                    Configuration cfa = ConfigurationManager.OpenExeConfiguration(
                    ConfigurationUserLevel.None);

                    // A missing key has to be added, since there is no existing entry whose Value
                    // could be set.
                    if (cfa.AppSettings.Settings[configKey] == null)
                    {
                        cfa.AppSettings.Settings.Add(configKey, value);
                    }
                    else
                    {
                        cfa.AppSettings.Settings[configKey].Value = value;
                    }

                    cfa.Save();
                    // Without this refresh, ConfigurationManager keeps serving the values it
                    // cached earlier, so the getter would still return the old value.
                    ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception ex)
                {
                    // The error is only logged, so the caller gets no sign that the save failed.
                    LogUtil.Error("保存配置项" + configKey + "发生异常", ex);
                }
            }
        }
        #endregion
    }
}

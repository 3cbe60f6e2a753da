/*
 * Reads and writes shop settings in the local MySQL database. The system_config key/value rows are
 * cached in a static dictionary that is loaded on the first ShopConfigs access, and the getters
 * return "" or false for missing keys. Every query uses GetLocalHostConntectionString, which reads
 * the connection string from the service's Data\Settings.config through Settings.LoadSetting and
 * caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using System.IO;
using System.Data.SqlClient;
using System.Transactions;

namespace DALLALIN.RMS.UpgradeClient
{
    public static class RMSDbUtil
    {
        /// <summary>
        /// Stays empty until a non-blank connection string is read, and until then every lookup
        /// tries the file again.
        /// </summary>
        static string _connectionString = string.Empty;

        static Dictionary<string, string> shopConfigs = new Dictionary<string, string>();
        static object lockShopConfig = new object();
        public static Dictionary<string, string> ShopConfigs
        {
            get
            {
                // Only an empty dictionary triggers a load, so an empty system_config table is
                // queried again on every access.
                if (shopConfigs.Count == 0)
                {
                    InitShopConfigInfo();
                }
                return shopConfigs;
            }
        }

        public static void InitShopConfigInfo()
        {
            lock (lockShopConfig)
            {
                // Cleared before reloading; a duplicate key in the rows makes Add throw, leaving
                // the dictionary partly filled and passing the exception to the caller.
                shopConfigs.Clear();
                string sql = "select `key`,`value` from system_config";
                DataRowCollection drs = MySqlHelper.ExecuteDataset(GetLocalHostConntectionString(), sql).Tables[0].Rows;
                foreach (DataRow dr in drs)
                {
                    shopConfigs.Add(dr[0].ToString(), dr[1].ToString());
                }
            }

        }

        public static string GetMainCurrentVersion()
        {
            if (ShopConfigs.ContainsKey("db_use_version"))
            {
                return shopConfigs["db_use_version"];
            }
            return string.Empty;
        }

        public static string GetSubVersion()
        {
            if (ShopConfigs.ContainsKey("db_version"))
            {
                return ShopConfigs["db_version"];
            }
            return string.Empty;
        }


        public static string GetShopName()
        {
            if (ShopConfigs.ContainsKey("shop_name"))
            {
                return ShopConfigs["shop_name"];
            }
            return string.Empty;
        }

        public static string GetShopKey()
        {
            if (ShopConfigs.ContainsKey("shop_key"))
            {
                return ShopConfigs["shop_key"];
            }
            return string.Empty;
        }

        public static string GetShopCode()
        {
            if (ShopConfigs.ContainsKey("shop_code"))
            {
                return ShopConfigs["shop_code"];
            }
            return string.Empty;
        }

        public static bool IsRegistered()
        {
            // True only for the exact text "1"; a missing key or any other value gives false.
            return (ShopConfigs.ContainsKey("is_registered") && ShopConfigs["is_registered"] == "1");
        }

        public static string GetApiRunFlag()
        {
            string sql = "SELECT data_value FROM dictionary_data WHERE status_code=1 AND data_type=0 AND data_key='api_run_flag'";
            // Queried on every call instead of being cached; when no row matches, string.Empty is
            // passed as the fallback value.
            return TryConvertUtil.ToString(MySqlHelper.ExecuteScalar(GetLocalHostConntectionString(), sql), string.Empty);
        }

        public static void UpdateSystemConfigUpgradeFlag(string upgradeFlag)
        {
            // REPLACE INTO inserts the row, or replaces an existing row that clashes on a unique
            // key; a null flag is stored as "".
            string sql = "REPLACE INTO `system_config`(`value`,`key`,`remark`) VALUES(@upgradeFlag,'upgrade_flag','线下升级标识');";
            MySql.Data.MySqlClient.MySqlHelper.ExecuteNonQuery(GetLocalHostConntectionString(), sql, new MySqlParameter("@upgradeFlag", upgradeFlag ?? string.Empty));
        }
        

        /// <summary>
        /// 获得本地门店连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetLocalHostConntectionString()
        {
            if (string.IsNullOrWhiteSpace(_connectionString))
            {
                string servicePath = UpdateUtil.GetServicePath();
                // A blank service path is returned as it is and nothing is cached, so a later call
                // tries again.
                if (string.IsNullOrWhiteSpace(servicePath))
                    return servicePath;
                string configPath = Path.Combine(servicePath, "Data", "Settings.config");
                try
                {
                    // LoadSetting returns null when the file cannot be loaded. Dereferencing that
                    // throws, and the catch logs it and turns it into an empty string.
                    _connectionString = DALLALIN.RMS.UpgradeClient.Settings.LoadSetting(configPath).DBConnectionString;
                }
                catch (Exception ex)
                {
                    LogUtil.Error("读取数据库连接配置出错：" + configPath, ex);
                    _connectionString = string.Empty;
                }
            }
            return _connectionString;
        }
    }
}

/*
 * Exposes process-wide runtime values as static properties: paths built from the application base
 * directory and the ALLUSERSPROFILE environment variable, and the machine's IP, MAC address and
 * host name. Each network value is fetched from NetWorkUtil on first read and cached in a private
 * static field. A blank lookup result is not cached, so the next read tries again. The download
 * folder is created on demand whenever it is read.
 */
using System;
using System.IO;

namespace DALLALIN.RMS.UpgradeClient
{
    public static class AppRuntimes
    {
        /// <summary>
        /// 程序运行的根目录
        /// </summary>
        public static string RootPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// 系统用户路径
        /// </summary>
        public static string SystemUserPath
        {
            get
            {
                // ALLUSERSPROFILE is the Windows all-users profile folder; if the variable is
                // unset it comes back null and Path.Combine throws ArgumentNullException.
                string _systemUserPath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                return Path.Combine(_systemUserPath, "RMS");
            }
        }

        private static string _currentIP;
        private static string _currentMacAddr;
        private static string _currentHostName;

        /// <summary>
        /// 当前IP
        /// </summary>
        public static string CurrentIP
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_currentIP))
                {
                    _currentIP = NetWorkUtil.GetIP();
                }
                return _currentIP;
            }
        }

        /// <summary>
        /// 当前MAC地址
        /// </summary>
        public static string CurrentMacAddress
        {
            get
            {
                // Three lookups are tried in order, NetBios, then adapter, then DNS; the first
                // non-blank result is kept and later reads return it without any lookup.
                if (string.IsNullOrWhiteSpace(_currentMacAddr))
                {
                    _currentMacAddr = NetWorkUtil.GetMacAddressByNetBios();
                }
                if (string.IsNullOrWhiteSpace(_currentMacAddr))
                {
                    _currentMacAddr = NetWorkUtil.GetMacAddressByAdapter();
                }
                if (string.IsNullOrWhiteSpace(_currentMacAddr))
                {
                    _currentMacAddr = NetWorkUtil.GetMacAddressByDns();
                }
                return _currentMacAddr;
            }
        }

        /// <summary>
        /// 当前计算机名
        /// </summary>
        public static string CurrentHostName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_currentHostName))
                {
                    _currentHostName = NetWorkUtil.GetHostName();
                }
                return _currentHostName;
            }
        }

        public static bool IsRuning{get;set;}

        public static DirectoryInfo DownLoadSaveFolder
        {
            get
            {
                string DownLoadSavePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download");
                // The existence check runs on every read, so if the folder is deleted while
                // running it is recreated on the next access.
                if (!Directory.Exists(DownLoadSavePath))
                {
                    return Directory.CreateDirectory(DownLoadSavePath);
                }
                else
                {
                    return new DirectoryInfo(DownLoadSavePath);
                }
            }
        }
    }
}

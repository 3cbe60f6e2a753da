using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DALLALIN.RMS.UpgradeClient;

namespace DALLALIN.RMS.Tests
{
    /// <summary>
    /// Runs in a domain of the install's UpgradeClient folder (FormHost.CreateDomain) the steps
    /// that UpgradeHandle.Start takes after stopping the services, each through UpgradeHandle's
    /// and DBHelper's own methods, in Start's order.
    /// </summary>
    public class UpgradeSteps : MarshalByRefObject
    {
        private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly UpgradeHandle _handle = new UpgradeHandle((message, writeDb) => { });

        private static object Call(Type type, object target, string method, params object[] args)
        {
            return type.GetMethod(method, AnyMember).Invoke(target, args);
        }

        private static object Field(string name)
        {
            return typeof(UpgradeHandle).GetField(name, AnyMember).GetValue(null);
        }

        /// <summary>BackDb and BackApps; returns the backup folder.</summary>
        public string Backup()
        {
            _handle.BackDb();
            UpgradeHandle.BackApps();
            return Path.GetDirectoryName((string)Field("_bakDbDir"));
        }

        /// <summary>
        /// Unpacks the package, writes the service's update.xml, runs the steps of Upgrate.xml from
        /// the current version and sets upgrade_flag; returns the steps in the order run.
        /// </summary>
        public string[] Upgrade(string package, string currentVersion)
        {
            var zip = new FileInfo(package);
            var dir = new DirectoryInfo(Path.Combine(zip.Directory.FullName, Path.GetFileNameWithoutExtension(zip.Name)));
            typeof(UpgradeHandle).GetField("_upgradeZipFile", AnyMember).SetValue(null, zip);
            typeof(UpgradeHandle).GetField("_unZipFileDir", AnyMember).SetValue(null, dir);
            ZipHelper.UnZip(zip.FullName, dir.FullName, true);
            // A step's batch file runs here as a shell script, which needs the execute bit.
            foreach (FileInfo bat in dir.GetFiles("*.bat", SearchOption.AllDirectories))
            {
                StandInInstall.Exec("chmod", "+x " + bat.FullName);
            }
            var list = (List<UpgradeInfo>)Call(typeof(UpgradeHandle), null, "GetUpgradeInfos");
            Call(typeof(UpgradeHandle), _handle, "CreateServiceUpgradeIndex", list.OrderByDescending(o => o.UpdateIndex).First());
            var run = new List<string>();
            for (int i = list.FindIndex(o => o.Source == currentVersion); i < list.Count; i++)
            {
                Call(typeof(UpgradeHandle), _handle, "ExeBatFile", list[i]);
                Call(typeof(UpgradeHandle), _handle, "ExeSqlFile", list[i]);
                UpgradeHandle.RecoveryFiles(list[i]);
                run.Add(list[i].Source + ">" + list[i].Destination);
            }
            RMSDbUtil.UpdateSystemConfigUpgradeFlag((string)typeof(UpgradeHandle).GetProperty("VersionFlag", AnyMember).GetValue(null, null));
            return run.ToArray();
        }

        /// <summary>The rollback: RestoreDb from the backup file, then RestoreApps.</summary>
        public void Rollback()
        {
            Call(typeof(DBHelper), null, "RestoreDb", Call(typeof(DBHelper), null, "GetBackFileName", Field("_bakDbDir")));
            UpgradeHandle.RestoreApps();
        }
    }
}

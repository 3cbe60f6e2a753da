/*
 * Copies a folder tree onto another, recursing into subfolders before it copies the files at each
 * level, and skips .zip and .rar archives. When a target file cannot be overwritten, it is renamed
 * aside and the copy is tried again.
 */
using System;
using System.IO;

namespace DALLALIN.RMS.UpgradeClient {
    /// <summary>
    /// 文件夹辅助类
    /// </summary>
    internal static class DirectoryHelper {
        /// <summary>
        /// 更新文件夹
        /// </summary>
        /// <param name="from">源文件夹</param>
        /// <param name="to">目标文件夹</param>
        public static void CopyFolder(DirectoryInfo from, DirectoryInfo to) {
            // When the source is missing, nothing is created, not even the target folder.
            if (!from.Exists) {
                return;
            }
            // The tick count is taken once per call and keeps renamed-aside names distinct. With
            // tick 123456, app.dll becomes ___bak123456app.dllupdate.
            string timeRandom = Environment.TickCount.ToString();
            if (!to.Exists) {
                to.Create();
            }
            //先复制文件夹
            foreach (DirectoryInfo folder in from.GetDirectories()) {
                CopyFolder(folder, new DirectoryInfo(Path.Combine(to.FullName, folder.Name)));
            }
            //复制文件
            foreach (FileInfo file in from.GetFiles()) {
                if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar") {//升级压缩包
                    continue;
                }
                try {
                    File.Copy(file.FullName, Path.Combine(to.FullName, file.Name), true);
                } catch (IOException) {
                    // Only IOException leads to the rename-and-retry, and other exceptions from
                    // the first copy leave the method. A failed retry is logged, and the loop
                    // moves on to the next file.
                    LogUtil.Warn("目标文件" + file.Name + "正在被使用，使用更名替换");
                    try {
                        File.Move(Path.Combine(to.FullName, file.Name), Path.Combine(to.FullName, "___bak" + timeRandom + file.Name + "update"));
                        File.Copy(file.FullName, Path.Combine(to.FullName, file.Name), true);
                    } catch (Exception ex) {
                        LogUtil.Error(ex.Message, ex);
                    }
                }
            }
        }
    }
}

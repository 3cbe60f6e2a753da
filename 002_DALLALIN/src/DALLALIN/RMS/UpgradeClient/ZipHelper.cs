/*
 * Packs a folder tree into a zip file and unpacks a zip into a folder using SharpZipLib streams.
 * Zipping walks the tree recursively and stores entries under backslash-separated paths relative
 * to the root. It adds entries for empty folders and skips a few named folders and the running
 * application's folder. Unzipping reads the entries in order and skips any whose path resolves
 * outside the target folder. It creates folders as needed and writes each file unless the file
 * exists and overwriting is off.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace DALLALIN.RMS.UpgradeClient {
    /// <summary>
    /// 文件和文件夹的压缩与解压缩类
    /// </summary>
    public class ZipHelper {
        #region 压缩文件
        /// <summary>
        /// 压缩非空目录可递归文件夹
        /// </summary>
        /// <param name="strDirectory">需要压缩的目录</param>
        /// <param name="zipedFile">压缩后要存储的.zip文件</param>
        /// <param name="except">不需要压缩的文件夹</param>
        public static void ZipFileDirectory(string strDirectory, string zipedFile, string except = "") {
            using (FileStream fs = File.Create(zipedFile)) {
                using (ZipOutputStream s = new ZipOutputStream(fs)) {
                    LogUtil.Info("压缩多层目录");
                    // A trailing backslash on except is trimmed so that paths built from it can
                    // equal the enumerated entries. The root starts with an empty entry prefix.
                    ZipSetp(strDirectory, s, "", except.TrimEnd('\\'));
                }
            }
        }

        private static void ZipSetp(string strDirectory, ZipOutputStream s, string parentPath, string except) {
            LogUtil.Info("递归遍历目录" + strDirectory);
            if (strDirectory[strDirectory.Length - 1] != Path.DirectorySeparatorChar) {
                strDirectory += Path.DirectorySeparatorChar;
            }
            Crc32 crc = new Crc32();
            // The compares are exact, case-sensitive matches on full paths, so only MySql and
            // ServiceUpgrate directly inside except are skipped. With except C:\App, C:\App\MySql
            // is left out but C:\App\Sub\MySql is kept.
            string[] filenames = Directory.GetFileSystemEntries(strDirectory);
            foreach (string file in filenames)//遍历所有的文件和目录
            {
                //不要包含下面的文件
                if (file.Equals(Path.Combine(except, "MySql")) //不需要包含压缩文件夹下的MySQL文件夹
                       || file.Equals(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')) //不需要包含当前应用程序文件夹
                        || file.Equals(Path.Combine(except, "ServiceUpgrate"))) {//不需要包含ServiceUpgrate文件夹
                    continue;
                }
                if (Directory.Exists(file))//先当文件夹记录
                {
                    // An empty folder gets an entry whose name ends in a backslash so it still
                    // exists after unzipping. A folder that is not empty adds only its contents,
                    // under a prefix extended by its name.
                    if (Directory.GetFileSystemEntries(file).Length == 0) {//如果为空文件夹
                        ZipEntry empty_entry = new ZipEntry(parentPath + Path.GetFileName(file) + "\\");
                        s.PutNextEntry(empty_entry);
                    } else {
                        string pPath = parentPath;
                        pPath += Path.GetFileName(file);
                        pPath += "\\";
                        ZipSetp(file, s, pPath, except);
                    }
                } else //如果是文件
                {
                    using (FileStream fs = File.OpenRead(file)) {
                        // The whole file is loaded into memory so its CRC-32 and size can be set
                        // on the entry before PutNextEntry. Each entry is stamped with the time of
                        // zipping, not with the file's own time.
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        string fileName = parentPath + Path.GetFileName(file);
                        ZipEntry entry = new ZipEntry(fileName);
                        entry.DateTime = DateTime.Now;
                        entry.Size = fs.Length;
                        fs.Close();
                        crc.Reset();
                        crc.Update(buffer);
                        entry.Crc = crc.Value;
                        s.PutNextEntry(entry);
                        s.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }
        #endregion

        #region 解压文件
        /// <summary>
        /// 解压功能(解压压缩文件到指定目录)
        /// </summary>
        /// <param name="zipedFile">压缩文件路径</param>
        /// <param name="strDirectory">解压路径</param>
        /// <param name="overWrite">是否覆盖已存在的文件</param>
        public static void UnZip(string zipedFile, string directory, bool overWrite) {
            LogUtil.Info("解压缩一个 zip 文件" + zipedFile);
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipedFile))) {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null) {
                    string fileName = "";
                    fileName = theEntry.Name;
                    string baseName = Path.GetFileName(fileName);
                    if (!Directory.Exists(directory)) {
                        Directory.CreateDirectory(directory);
                    }
                    // Entries that resolve outside the target folder, such as ..\x.txt, are logged
                    // and skipped before anything is written.
                    if (!IsInsideDirectory(directory, Path.Combine(directory, fileName))) {
                        LogUtil.Warn("跳过解压路径不在目标目录内的条目：" + fileName);
                        continue;
                    }
                    // An entry whose name ends in a separator has no file name part and only
                    // creates its folder. Otherwise the entry's parent folders are created first.
                    if (baseName != "") {
                        string dirName = Path.GetDirectoryName(fileName);
                        baseName = Path.Combine(directory, dirName, baseName);
                        if (!Directory.Exists(Path.Combine(directory, dirName))) {
                            Directory.CreateDirectory(Path.Combine(directory, dirName));
                        }
                        // This equals overWrite || !File.Exists(baseName): an existing file is
                        // replaced only when overWrite is true.
                        if ((File.Exists(baseName) & overWrite) || !File.Exists(baseName)) {
                            using (FileStream streamWriter = File.Create(baseName)) {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true) {
                                    // Read returns the current entry's bytes in chunks of up to
                                    // 2048 and returns 0 at the end of the entry, which ends the
                                    // loop.
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0) {
                                        streamWriter.Write(data, 0, size);
                                    } else {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    } else {
                        if (!Directory.Exists(Path.Combine(directory, fileName))) {
                            Directory.CreateDirectory(Path.Combine(directory, fileName));
                        }
                    }
                }
                s.Close();
            }
        }

        private static bool IsInsideDirectory(string directory, string path) {
            // Both paths are made absolute and given exactly one trailing separator before a
            // case-insensitive prefix test. So C:\out2\a.txt is not inside C:\out, while the
            // target folder itself counts as inside. For folder C:\out and entry ..\evil.txt,
            // C:\evil.txt\ does not start with C:\out\, so the entry is rejected.
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}

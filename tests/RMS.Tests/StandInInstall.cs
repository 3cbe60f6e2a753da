/*
 * Builds a new install in a temporary folder with stubs/rms-install.sh and lets tests resolve its
 * backslash paths, run commands through Exec and kill processes by program path; Dispose kills the
 * install's four known programs but leaves the folder in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace DALLALIN.RMS.Tests
{
    /// <summary>
    /// A fresh stand-in install (stubs/rms-install.sh) in a folder of its own; disposing it ends
    /// the stand-in programs that run from it.
    /// </summary>
    public sealed class StandInInstall : IDisposable
    {
        public string Dir { get; }

        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries until a folder holds stubs/rms-install.sh; with
                // no such folder above, the path calls end in an exception.
                while (!File.Exists(Path.Combine(dir, "stubs", "rms-install.sh")))
                {
                    // The trailing slash is trimmed so GetDirectoryName yields the parent, e.g.
                    // /a/b/ gives /a rather than /a/b.
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                }
                return dir;
            }
        }

        public StandInInstall()
        {
            // The name is rms-test plus the first eight hex characters of a new GUID, e.g.
            // rms-test-3f2a9c1b.
            Dir = Path.Combine(Path.GetTempPath(), "rms-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Exec("bash", Path.Combine(Root, "stubs", "rms-install.sh") + " " + Dir);
        }

        public string PathOf(string relative)
        {
            // Backslashes become slashes, so Service\WebApi.exe maps to Dir/Service/WebApi.exe.
            return Path.Combine(Dir, relative.Replace('\\', '/'));
        }

        public static string Exec(string file, string arguments)
        {
            var psi = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // Both streams are read to the end before waiting; a non-zero exit throws with the
                // error output.
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(file + " " + arguments + " failed: " + error);
                }
                return output;
            }
        }

        /// <summary>Pids of the processes running from the given program path of this install.</summary>
        public int[] Running(string relative)
        {
            // In the script $0 is the program path given after it; the trailing true keeps the
            // exit code zero when the last /proc entry does not match, so Exec does not throw.
            string list = Exec("sh", "-c 'for p in /proc/[0-9]*; do [ \"$(readlink $p/exe)\" = \"$0\" ] && echo ${p#/proc/}; done; true' " + PathOf(relative));
            // Empty output gives an empty array.
            return list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        public void Kill(string relative)
        {
            foreach (int pid in Running(relative))
            {
                Exec("kill", "-9 " + pid);
            }
        }

        public void Dispose()
        {
            foreach (string exe in new[] { @"Service\WebApi.exe", @"Service\Proxy.exe", @"MySql\bin\mysqld.exe", @"ROMPrintService\ROMPrintService.exe" })
            {
                Kill(exe);
            }
            // Gives the killed processes a moment to be gone before the caller goes on.
            Thread.Sleep(500);
        }
    }
}

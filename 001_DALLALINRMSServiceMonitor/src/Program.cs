using System;
using System.Windows.Forms;

namespace DALLALIN.RMS.ServiceMonitor
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Setting SystemType creates the log appenders; without it nothing is written.
            LogUtil.SystemType = LogUtil.LogSystemType.ServiceMonitor;
            Application.Run(new Form1());
        }
    }
}

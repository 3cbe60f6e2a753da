/*
 * Application entry point: allows only one running instance through a named mutex, attaches the
 * file log appenders, routes unhandled UI-thread and background exceptions to ExceptionHandler,
 * then runs frmUpgrade as the main form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace DALLALIN.RMS.UpgradeClient
{
    static class Program
    {
        #region 公共变量定义
        /// <summary>
        /// 判断是否有升级程序正在运行
        /// </summary>
        public static Mutex mutex;
        #endregion
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool IsFirst;
            // Created already owned; IsFirst is false when another process holds the same name, so
            // a second launch shows a message and terminates itself. The static field keeps the
            // mutex referenced while the form runs.
            mutex = new Mutex(true, "UpgradeClient.exe", out IsFirst);
            if (!IsFirst)
            {
                MessageBox.Show("升级程序已经启动!", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Process.GetCurrentProcess().Kill();
                Environment.Exit(0);
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Assigning SystemType builds the log file appenders, so nothing reaches disk before
            // this line.
            LogUtil.SystemType = LogUtil.LogSystemType.Other;
            Control.CheckForIllegalCrossThreadCalls = false; //允许跨线程访问控件
            // Must be set before any form is created; CatchException routes UI-thread exceptions
            // to Application.ThreadException.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            ExceptionHandler Exp = new ExceptionHandler();
            Application.ThreadException += new ThreadExceptionEventHandler(Exp.Application_ThreadException);//UI线程未处理异常    
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Exp.CurrentDomain_UnhandledException);//非UI线程异常  
            Application.Run(new frmUpgrade());
        }
    }
}

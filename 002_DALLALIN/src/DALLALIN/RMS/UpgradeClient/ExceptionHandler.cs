/*
 * Handlers for the Windows Forms UI-thread exception event and the AppDomain unhandled-exception
 * event. Each logs the exception and shows its message in an error box. Both return normally, so
 * after a UI-thread exception the application keeps running.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 未处理异常：记录日志并提示用户
    /// </summary>
    public class ExceptionHandler
    {
        /// <summary>
        /// UI线程未处理异常
        /// </summary>
        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogUtil.Error("UI线程未处理异常", e.Exception);
            MessageBox.Show("程序发生错误：" + e.Exception.Message, "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 非UI线程未处理异常
        /// </summary>
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; ex is then null and the message falls back
            // to the object's string form.
            Exception ex = e.ExceptionObject as Exception;
            LogUtil.Error("非UI线程未处理异常", ex);
            MessageBox.Show("程序发生错误：" + (ex != null ? ex.Message : Convert.ToString(e.ExceptionObject)), "错误！", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

/*
 * Runs one endless background loop per process. On each pass it sends local bill logs that are not
 * yet uploaded to the server, grouped by the server bill id, and marks the sent rows as uploaded.
 * StartUploadLog starts the loop, UploadLog does one pass, and errors are logged so the next pass
 * retries.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 后台上传升级日志：把未上传的单据日志发送到服务器并标记为已上传
    /// </summary>
    public static class UpgradeLogUpload
    {
        /// <summary>
        /// The wait is in milliseconds and begins after a pass ends, so the time a pass takes is
        /// added to it.
        /// </summary>
        private const int UploadInterval = 3000;
        private static int _started = 0;

        public static void StartUploadLog()
        {
            // Exchange returns the old value: only the first caller sees 0 and starts the loop.
            // The flag is never reset, so later calls return at once.
            if (Interlocked.Exchange(ref _started, 1) == 1)
            {
                return;
            }
            // LongRunning asks for a dedicated thread, so the loop's sleeping does not hold a
            // thread-pool worker.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        UploadLog();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Error("上传升级日志出错", ex);
                    }
                    Thread.Sleep(UploadInterval);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private static void UploadLog()
        {
            string connectionString = RMSDbUtil.GetLocalHostConntectionString();
            // With no local connection configured, the pass does nothing and reports no error.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return;
            }
            // The inner join leaves out log rows whose bill row is gone. Ordering by log_id keeps
            // each bill's lines in insertion order, which GroupBy preserves.
            DataTable logs = MySqlHelper.ExecuteDataset(connectionString, "SELECT l.log_id,b.bill_id,l.content FROM auto_upgrade_bill_log l INNER JOIN auto_upgrade_bill b ON b.upgrade_bill_id=l.upgrade_bill_id WHERE l.is_uploaded=0 ORDER BY l.log_id").Tables[0];
            foreach (var bill in logs.Rows.Cast<DataRow>().GroupBy(dr => TryConvertUtil.ToInt(dr["bill_id"])))
            {
                // Logs are sent before they are marked. If sending throws, this bill and all later
                // ones stay unmarked and are sent again next pass. For example, with bills 3 and
                // 8, a failure on 8 leaves 3's rows marked and 8's rows pending.
                UpgradeRequest.UploadBillLog(bill.Key, bill.Select(dr => TryConvertUtil.ToString(dr["content"])).ToList());
                foreach (DataRow dr in bill)
                {
                    // Each row is marked with its own UPDATE. A failure partway leaves the
                    // remaining rows at 0, so they are uploaded again.
                    MySqlHelper.ExecuteNonQuery(connectionString, "UPDATE auto_upgrade_bill_log SET is_uploaded=1 WHERE log_id=@logId", new MySqlParameter("@logId", TryConvertUtil.ToInt(dr["log_id"])));
                }
            }
        }
    }
}

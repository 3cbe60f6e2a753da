/*
 * Reads and writes upgrade bills in the local MySQL database through MySqlHelper, fetching the
 * local connection string on every call. GetBill runs one shared SELECT with a caller-supplied
 * WHERE clause and keeps only the newest matching row. The update methods each change columns of
 * one row picked by upgrade_bill_id. UpdateBillStatus saves the status locally and then reports it
 * to the server through UpgradeRequest. AddBillLog queues log rows that UpgradeLogUpload sends
 * later.
 */
using System;
using System.Data;
using DALLALIN.RMS.UpgradeClient.Models;
using MySql.Data.MySqlClient;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 本地升级单据（表 auto_upgrade_bill）及其日志（表 auto_upgrade_bill_log，见 UpgradeBill.sql）
    /// </summary>
    public static class UpgradeBill
    {
        /// <summary>
        /// The column list matches the names GetBill reads. The trailing space is needed because
        /// the WHERE text is appended directly.
        /// </summary>
        private const string SelectBill = "SELECT upgrade_bill_id,bill_id,source_version,destination_version,destination_sub_version,upgrade_status,upgrade_packer_md5,upgrade_desc,bill_flag,failed_reason,created_by,sync_status,created_on,remark,down_complete_run FROM auto_upgrade_bill ";

        /// <summary>
        /// ExecuteNonQuery's affected-row count is ignored by every caller, so an update whose
        /// upgrade_bill_id matches no row passes silently.
        /// </summary>
        private static int Execute(string sql, params MySqlParameter[] parameters)
        {
            return MySqlHelper.ExecuteNonQuery(RMSDbUtil.GetLocalHostConntectionString(), sql, parameters);
        }

        private static AutoUpgradeBillInfo GetBill(string where, params MySqlParameter[] parameters)
        {
            // When several rows match, the highest upgrade_bill_id wins. For example, two rows for
            // one bill_id with ids 7 and 9 return row 9. The where text must begin with WHERE or
            // be empty.
            DataTable table = MySqlHelper.ExecuteDataset(RMSDbUtil.GetLocalHostConntectionString(), SelectBill + where + " ORDER BY upgrade_bill_id DESC LIMIT 1", parameters).Tables[0];
            if (table.Rows.Count == 0)
            {
                // Callers must check for null, because no matching row is not treated as an error.
                return null;
            }
            DataRow dr = table.Rows[0];
            return new AutoUpgradeBillInfo
            {
                UpgradeBillId = TryConvertUtil.ToInt(dr["upgrade_bill_id"]),
                BillId = TryConvertUtil.ToInt(dr["bill_id"]),
                SourceVersion = TryConvertUtil.ToString(dr["source_version"]),
                DestinationVersion = TryConvertUtil.ToString(dr["destination_version"]),
                DestinationSubVersion = TryConvertUtil.ToString(dr["destination_sub_version"]),
                UpgradeStatus = TryConvertUtil.ToInt(dr["upgrade_status"]),
                UpgradePackerMd5 = TryConvertUtil.ToString(dr["upgrade_packer_md5"]),
                UpgradeDesc = TryConvertUtil.ToString(dr["upgrade_desc"]),
                BillFlag = TryConvertUtil.ToString(dr["bill_flag"]),
                FailedReason = TryConvertUtil.ToString(dr["failed_reason"]),
                CreatedBy = TryConvertUtil.ToInt(dr["created_by"]),
                SyncStatus = TryConvertUtil.ToInt(dr["sync_status"]),
                CreatedOn = TryConvertUtil.ToDateTime(dr["created_on"]),
                Remark = TryConvertUtil.ToString(dr["remark"]),
                DownCompleteRun = TryConvertUtil.ToInt(dr["down_complete_run"])
            };
        }

        /// <summary>
        /// 当前未完成（5）且未取消（100）的最新单据，没有则返回 null
        /// </summary>
        public static AutoUpgradeBillInfo GetCurrentUpgradeInfo()
        {
            // A bill just created by CreateUpgradeInfo has status 1, so it counts as current until
            // its status becomes 5 or 100.
            return GetBill("WHERE upgrade_status NOT IN (5,100)");
        }

        public static AutoUpgradeBillInfo GetUpgradeBillInfo(int billId)
        {
            // The bill id is passed as a parameter. If several local rows share one bill_id, the
            // newest is returned.
            return GetBill("WHERE bill_id=@billId", new MySqlParameter("@billId", billId));
        }

        /// <summary>
        /// 按服务器单据新建本地单据：状态 1，新的 BillFlag（升级包及升级标识以它命名）
        /// </summary>
        public static void CreateUpgradeInfo(UpdateBillDTO bill)
        {
            // Each call inserts a new row even if one already exists for the same BillId; GetBill
            // then returns the newer one. Null DTO strings are stored as empty. created_on comes
            // from the database clock. Every call gets a fresh GUID as its bill flag.
            Execute("INSERT INTO auto_upgrade_bill(bill_id,source_version,destination_version,destination_sub_version,upgrade_status,upgrade_packer_md5,upgrade_desc,bill_flag,created_on) VALUES(@billId,@sourceVersion,@destinationVersion,@subVersion,1,@md5,@desc,@billFlag,NOW())",
                new MySqlParameter("@billId", bill.BillId),
                new MySqlParameter("@sourceVersion", bill.SourceMainVersion ?? string.Empty),
                new MySqlParameter("@destinationVersion", bill.MainVersion ?? string.Empty),
                new MySqlParameter("@subVersion", bill.SubVersion ?? string.Empty),
                new MySqlParameter("@md5", bill.UpgradePackerMd5 ?? string.Empty),
                new MySqlParameter("@desc", bill.UpgradeDesc ?? string.Empty),
                new MySqlParameter("@billFlag", Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// 保存单据状态并通知服务器（通知失败时抛出异常）
        /// </summary>
        public static void UpdateBillStatus(int upgradeBillId, int billId, Models.Enums.OfflineUpgradeStatus status, string failedReason)
        {
            // A status change from a failure path is reported with userId 0.
            UpdateBillStatus(upgradeBillId, billId, status, failedReason, 0);
        }

        public static void UpdateBillStatus(int upgradeBillId, int billId, Models.Enums.OfflineUpgradeStatus status, int userId)
        {
            // A user-triggered status change is reported with an empty failure reason.
            UpdateBillStatus(upgradeBillId, billId, status, string.Empty, userId);
        }

        private static void UpdateBillStatus(int upgradeBillId, int billId, Models.Enums.OfflineUpgradeStatus status, string failedReason, int userId)
        {
            // The local row changes first, with no transaction around the server call. If the call
            // below throws, the new local status stays and the exception reaches the caller.
            Execute("UPDATE auto_upgrade_bill SET upgrade_status=@status,failed_reason=@failedReason WHERE upgrade_bill_id=@upgradeBillId",
                new MySqlParameter("@status", (int)status),
                new MySqlParameter("@failedReason", failedReason ?? string.Empty),
                new MySqlParameter("@upgradeBillId", upgradeBillId));
            // failedReason may still be null here; UpgradeRequest.UpdateBillStatus sends it as an
            // empty string.
            UpgradeRequest.UpdateBillStatus(billId, status, failedReason, userId);
        }

        public static void UpdateBillInfo(int upgradeBillId, string sourceVersion, string destinationVersion, string subVersion, string md5)
        {
            // All four columns are overwritten together; null arguments become empty strings
            // rather than leaving old values.
            Execute("UPDATE auto_upgrade_bill SET source_version=@sourceVersion,destination_version=@destinationVersion,destination_sub_version=@subVersion,upgrade_packer_md5=@md5 WHERE upgrade_bill_id=@upgradeBillId",
                new MySqlParameter("@sourceVersion", sourceVersion ?? string.Empty),
                new MySqlParameter("@destinationVersion", destinationVersion ?? string.Empty),
                new MySqlParameter("@subVersion", subVersion ?? string.Empty),
                new MySqlParameter("@md5", md5 ?? string.Empty),
                new MySqlParameter("@upgradeBillId", upgradeBillId));
        }

        public static void UpdateBillFlag(int upgradeBillId, string billFlag)
        {
            Execute("UPDATE auto_upgrade_bill SET bill_flag=@billFlag WHERE upgrade_bill_id=@upgradeBillId",
                new MySqlParameter("@billFlag", billFlag),
                new MySqlParameter("@upgradeBillId", upgradeBillId));
        }

        public static void UpdateBillDownCompleteRun(int upgradeBillId, bool downCompleteRun)
        {
            // The flag is stored as 1 or 0 and comes back through ToInt as the DownCompleteRun
            // integer.
            Execute("UPDATE auto_upgrade_bill SET down_complete_run=@downCompleteRun WHERE upgrade_bill_id=@upgradeBillId",
                new MySqlParameter("@downCompleteRun", downCompleteRun ? 1 : 0),
                new MySqlParameter("@upgradeBillId", upgradeBillId));
        }

        /// <summary>
        /// 记录单据日志，由 UpgradeLogUpload 上传到服务器
        /// </summary>
        public static void AddBillLog(int upgradeBillId, string content)
        {
            // is_uploaded is left to the table default. UpgradeLogUpload picks up only rows where
            // it is 0.
            Execute("INSERT INTO auto_upgrade_bill_log(upgrade_bill_id,content,created_on) VALUES(@upgradeBillId,@content,NOW())",
                new MySqlParameter("@upgradeBillId", upgradeBillId),
                new MySqlParameter("@content", content ?? string.Empty));
        }
    }
}

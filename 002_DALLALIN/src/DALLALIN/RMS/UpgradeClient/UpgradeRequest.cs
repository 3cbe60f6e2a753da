/*
 * Sends form fields plus the shop's code and key, reads the whole UTF-8 reply, and converts data
 * to the requested type, throwing when status is not 1. The public methods only fix the method
 * name and fields. Only CheckUpgradeProgram catches errors; the others pass exceptions to callers
 * such as UpgradeBill.UpdateBillStatus and UpgradeLogUpload.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using DALLALIN.RMS.UpgradeClient.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 升级服务器接口。每个请求都 POST 到 {UpgradeServerUrl}api/upgrade/{方法名}，表单带 shopCode、shopKey，
    /// 应答为 ActionResult 的 JSON：status 为 1 表示成功，data 为结果（失败时为错误信息）。
    /// </summary>
    public static class UpgradeRequest
    {
        /// <summary>
        /// Passed to HttpRequestUtil.SendByWebRequest on every request.
        /// </summary>
        private const int TimeOut = 30;

        private static string ServerUrl
        {
            get
            {
                string url = ConfigurationManager.AppSettings["UpgradeServerUrl"] ?? string.Empty;
                // Ensures exactly one slash before api/upgrade/, e.g. a setting ending in rms
                // becomes rms/. A missing setting leaves just a slash.
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        private static T Send<T>(string method, Dictionary<string, string> content)
        {
            // These keys are written into the caller's dictionary and overwrite any shopCode or
            // shopKey it already holds.
            content["shopCode"] = RMSDbUtil.GetShopCode();
            content["shopKey"] = RMSDbUtil.GetShopKey();
            string json;
            using (WebResponse response = HttpRequestUtil.SendByWebRequest(ServerUrl + "api/upgrade/" + method, content, TimeOut, true, null))
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                json = reader.ReadToEnd();
            }
            // An empty body deserializes to null and hits the formatted error below. A body that
            // is not JSON makes this line throw a Json.NET exception instead.
            ActionResult result = JsonConvert.DeserializeObject<ActionResult>(json);
            if (result == null || result.status != 1)
            {
                // On failure, data carries the server's error text. For example, status 0 with
                // data "no bill" becomes 升级服务器[CheckUpgradeBill]返回错误：no bill.
                throw new Exception(string.Format("升级服务器[{0}]返回错误：{1}", method, result == null ? json : Convert.ToString(result.data)));
            }
            // data is a JToken for objects and arrays, a plain value for a string or a number.
            return result.data == null ? default(T) : JToken.FromObject(result.data).ToObject<T>();
        }

        /// <summary>
        /// 检查升级程序本身是否有新版本，返回新版本的下载地址，没有则返回空
        /// </summary>
        public static string CheckUpgradeProgram(string version)
        {
            try
            {
                // Both "no newer version" and any failure come back as an empty string, so callers
                // cannot tell them apart.
                return Send<string>("CheckUpgradeProgram", new Dictionary<string, string> { { "version", version } }) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogUtil.Error("检查升级程序版本出错", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 服务端不允许升级的时间段，格式 "HH:mm,HH:mm"
        /// </summary>
        public static List<string> GetNowAllowTimeSpanForServiceUpgrade()
        {
            // A null data is turned into an empty list, so callers can iterate without a null
            // check.
            return Send<List<string>>("GetNowAllowTimeSpanForServiceUpgrade", new Dictionary<string, string>()) ?? new List<string>();
        }

        /// <summary>
        /// 服务器上该单据的信息，没有则返回 null
        /// </summary>
        public static UpdateBillDTO CheckUpgradeBill(int billId)
        {
            // Unlike CheckUpgradeProgram, server and network errors propagate to the caller here.
            return Send<UpdateBillDTO>("CheckUpgradeBill", new Dictionary<string, string> { { "billId", billId.ToString() } });
        }

        /// <summary>
        /// 服务器为本门店当前版本提供的升级单据，没有则返回 null
        /// </summary>
        public static UpdateBillDTO CheckCanUpgrade()
        {
            // The version sent is the store's current main version, read from the local database
            // on each call.
            return Send<UpdateBillDTO>("CheckCanUpgrade", new Dictionary<string, string> { { "version", RMSDbUtil.GetMainCurrentVersion() } });
        }

        /// <summary>
        /// 通知服务器单据状态
        /// </summary>
        public static void UpdateBillStatus(int billId, Models.Enums.OfflineUpgradeStatus status, string failedReason, int userId)
        {
            // The status is sent as its integer value; the result data is ignored.
            Send<object>("UpdateBillStatus", new Dictionary<string, string>
            {
                { "billId", billId.ToString() },
                { "status", ((int)status).ToString() },
                { "failedReason", failedReason ?? string.Empty },
                { "userId", userId.ToString() }
            });
        }

        /// <summary>
        /// 上传单据的升级日志，logs 为日志内容
        /// </summary>
        public static void UploadBillLog(int billId, List<string> logs)
        {
            // The list travels as one JSON array string inside a single form field.
            Send<object>("UploadBillLog", new Dictionary<string, string>
            {
                { "billId", billId.ToString() },
                { "logs", JsonConvert.SerializeObject(logs) }
            });
        }
    }
}

// Stand-in for the RMS upgrade server, which cannot be had here: a small HTTP server on
// 127.0.0.1 that answers UpgradeClient's UpgradeRequest calls from a data folder.
//
// Wire contract shared with UpgradeRequest:
//   POST /api/upgrade/{method}, form-urlencoded, always with shopCode and shopKey; the answer is
//   ActionResult JSON {"status":1,"data":...}; status 0 with the error text in data on failure.
//     CheckUpgradeProgram (version)              data: download url of a newer UpgradeClient, or ""
//     GetNowAllowTimeSpanForServiceUpgrade       data: ["HH:mm,HH:mm", ...]
//     CheckUpgradeBill (billId)                  data: UpdateBillDTO of that bill of the shop, or null
//     CheckCanUpgrade (version)                  data: UpdateBillDTO offered to the shop at that version, or null
//     UpdateBillStatus (billId, status, failedReason, userId)    stored; data: null
//     UploadBillLog (billId, logs = JSON array of strings)        stored; data: null
//   GET /download/{file} serves packages/{file} with its Content-Length.
//
// Data folder:
//   bills.json    [{ "ShopCode", "BillId", "SourceMainVersion", "MainVersion", "SubVersion", "BillStatus",
//                    "OfflineUpgradeStatus", "ServiceUpdateStatus", "ServiceMsg", "UpgradeDesc",
//                    "Package" (file in packages/), "UpgradePackerMd5" (optional: else the package's MD5) }]
//   client.json   { "Version": "3.1", "Package": "UpgradeClient.zip" }  (optional: newest UpgradeClient;
//                 offered until its package has been downloaded once, as the shop then runs it)
//   timespans.json ["HH:mm,HH:mm", ...]  (optional)
//   packages/     package files
//   received/     what the server was told: statuses.txt ("billId<TAB>status<TAB>userId<TAB>reason" a line),
//                 logs.txt ("billId<TAB>line" a line); the last status of a bill is answered as its
//                 OfflineUpgradeStatus unless bills.json sets 100 (cancelled) or 101 (retry).
// The data folder is read again on every request, so a run may change it while the server runs.
//
// Usage: mono UpgradeServer.exe PORT DATA_FOLDER
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    public static class Program
    {
        private static string _data;
        private static string _baseUrl;
        private static readonly object Sync = new object();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpgradeServer PORT DATA_FOLDER");
                Environment.Exit(2);
            }
            _data = Path.GetFullPath(args[1]);
            _baseUrl = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            Directory.CreateDirectory(Path.Combine(_data, "received"));
            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUrl);
            listener.Start();
            Console.WriteLine("upgrade server (stand-in) on " + _baseUrl + ", data in " + _data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/download/"))
                {
                    Download(context, Path.GetFileName(path));
                    return;
                }
                NameValueCollection form;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
                object data;
                int status = 1;
                try
                {
                    lock (Sync)
                    {
                        data = Answer(path.Substring(path.LastIndexOf('/') + 1), form);
                    }
                }
                catch (Exception ex)
                {
                    status = 0;
                    data = ex.Message;
                }
                Console.WriteLine(path + " " + string.Join("&", form.AllKeys.Where(k => k != "shopKey").Select(k => k + "=" + form[k])) + " -> " + status);
                Write(context, 200, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status, data })), "application/json");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Write(context, 500, Encoding.UTF8.GetBytes(ex.Message), "text/plain");
            }
        }

        private static object Answer(string method, NameValueCollection form)
        {
            string shopCode = form["shopCode"];
            switch (method)
            {
                case "CheckUpgradeProgram":
                    JObject client = ReadJson("client.json") as JObject;
                    if (client != null && new Version((string)client["Version"]) > new Version(form["version"])
                        && !File.Exists(Path.Combine(_data, "received", "client-downloaded")))
                    {
                        return _baseUrl + "download/" + (string)client["Package"];
                    }
                    return string.Empty;
                case "GetNowAllowTimeSpanForServiceUpgrade":
                    return ReadJson("timespans.json") ?? new JArray();
                case "CheckUpgradeBill":
                    return Bills(shopCode).FirstOrDefault(b => (int)b["BillId"] == int.Parse(form["billId"]));
                case "CheckCanUpgrade":
                    return Bills(shopCode).FirstOrDefault(b => (string)b["SourceMainVersion"] == form["version"]);
                case "UpdateBillStatus":
                    Append("statuses.txt", form["billId"] + "\t" + form["status"] + "\t" + form["userId"] + "\t" + form["failedReason"]);
                    return null;
                case "UploadBillLog":
                    foreach (string line in JsonConvert.DeserializeObject<List<string>>(form["logs"]))
                    {
                        Append("logs.txt", form["billId"] + "\t" + line.Replace("\r", " ").Replace("\n", " "));
                    }
                    return null;
                default:
                    throw new Exception("unknown method " + method);
            }
        }

        /// <summary>The shop's bills as UpdateBillDTO, with package address, MD5 and last status.</summary>
        private static IEnumerable<JObject> Bills(string shopCode)
        {
            var statuses = new Dictionary<int, int>();
            string statusFile = Path.Combine(_data, "received", "statuses.txt");
            if (File.Exists(statusFile))
            {
                foreach (string[] parts in File.ReadAllLines(statusFile).Select(l => l.Split('\t')))
                {
                    statuses[int.Parse(parts[0])] = int.Parse(parts[1]);
                }
            }
            foreach (JObject bill in (ReadJson("bills.json") as JArray ?? new JArray()).OfType<JObject>())
            {
                if ((string)bill["ShopCode"] != shopCode)
                {
                    continue;
                }
                var dto = (JObject)bill.DeepClone();
                string package = Path.Combine(_data, "packages", (string)bill["Package"] ?? string.Empty);
                dto["PackerAddr"] = _baseUrl + "download/" + (string)bill["Package"];
                if (dto["UpgradePackerMd5"] == null && File.Exists(package))
                {
                    using (var md5 = MD5.Create())
                    using (var stream = File.OpenRead(package))
                    {
                        dto["UpgradePackerMd5"] = string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
                    }
                }
                int offline = (int?)bill["OfflineUpgradeStatus"] ?? 1;
                if (offline != 100 && offline != 101 && statuses.ContainsKey((int)bill["BillId"]))
                {
                    dto["OfflineUpgradeStatus"] = statuses[(int)bill["BillId"]];
                }
                yield return dto;
            }
        }

        private static JToken ReadJson(string name)
        {
            string file = Path.Combine(_data, name);
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
        }

        private static void Append(string name, string line)
        {
            File.AppendAllText(Path.Combine(_data, "received", name), line + "\n");
        }

        private static void Download(HttpListenerContext context, string name)
        {
            string file = Path.Combine(_data, "packages", name);
            if (!File.Exists(file))
            {
                Write(context, 404, Encoding.UTF8.GetBytes("not found"), "text/plain");
                return;
            }
            Console.WriteLine("/download/" + name);
            JObject client = ReadJson("client.json") as JObject;
            if (client != null && (string)client["Package"] == name)
            {
                Append("client-downloaded", name);
            }
            Write(context, 200, File.ReadAllBytes(file), "application/octet-stream");
        }

        private static void Write(HttpListenerContext context, int statusCode, byte[] body, string contentType)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }
    }
}

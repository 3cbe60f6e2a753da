/*
 * Builds and sends HttpWebRequest calls that carry a fixed set of identifying headers: the device
 * flag and version stored by SetHttpRequestUtil, and the Base64 form of the host name taken from
 * AppRuntimes. The dictionary overload URL-encodes form fields into a UTF-8 body and hands off to
 * the byte-array overload, which applies timeout, caller headers and method before returning the
 * raw response. SetHttpRequestUtil should run before the first request, otherwise the mac and
 * X-Version headers are sent empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;

namespace DALLALIN.RMS.UpgradeClient
{
    public class HttpRequestUtil
    {
        private static string _currentHostName = string.Empty;

        public static void SetHttpRequestUtil(string serviceSigleFlag,string version)
        {
            ServiceSigleFlag = serviceSigleFlag;
            Version = version;
        }

        /// <summary>
        /// 当前设备服务标识
        /// </summary>
        public static string ServiceSigleFlag { get; set; }

        public static string Version { get; set; }

        /// <summary>
        /// 当前计算机名
        /// 已编码之后的
        /// </summary>
        private static string CurrentHostName
        {
            get
            {
                // Cached after the first non-blank host name; if AppRuntimes returns a blank name
                // the field stays empty, the header is sent empty and encoding is retried on the
                // next request. For host name "PC" the UTF-8 bytes 0x50 0x43 encode to "UEM=".
                if (!string.IsNullOrWhiteSpace(_currentHostName))
                {
                    return _currentHostName;
                }
                if (!string.IsNullOrWhiteSpace(AppRuntimes.CurrentHostName))
                {
                    _currentHostName = CommonUtil.EncodeBase64(Encoding.UTF8, AppRuntimes.CurrentHostName);
                }
                return _currentHostName;
            }
        }

        /// <summary>
        /// 通过WebRequest发送http请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="content"></param>
        /// <param name="timeout"></param>
        /// <param name="isPostRequest"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public static WebResponse SendByWebRequest(string uri, Dictionary<string, string> content, int timeout, bool isPostRequest, Dictionary<string, string> headers)
        {
            byte[] contents = null;
            // A null or empty dictionary leaves contents null, which the byte-array overload
            // treats as an empty POST body.
            if (content != null && content.Keys.Count > 0)
            {
                string _params = BuilderBodyParams(content);
                contents = Encoding.UTF8.GetBytes(_params);
            }
            return SendByWebRequest(uri, contents, timeout, isPostRequest, headers);
        }

        public static WebResponse SendByWebRequest(string uri, byte[] content, int timeout, bool isPostRequest, Dictionary<string, string> headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            request.Headers.Add("mac", ServiceSigleFlag == null ? string.Empty : ServiceSigleFlag);
            request.Headers.Add("machine", CurrentHostName);
            request.Headers.Add("ajax", "true");
            request.Headers.Add("X-Version", Version == null ? string.Empty : Version);
            //代理设置
            request.Proxy = null; 
            // Timeout is given in seconds: 30 becomes 30000 ms; zero or negative keeps
            // HttpWebRequest's default.
            if (timeout > 0)
            {
                request.Timeout = timeout * 1000;
            }
            if (headers != null && headers.Count > 0)
            {
                foreach (string hd in headers.Keys)
                {
                    // WebHeaderCollection.Add would append to an existing value, so a matching key
                    // is removed first and the caller's value replaces the default; a
                    // caller-supplied mac header, for example, overrides ServiceSigleFlag.
                    if (request.Headers.AllKeys.Contains(hd))
                    {
                        request.Headers.Remove(hd);
                    }
                    request.Headers.Add(hd, headers[hd]);
                }
            }
            if (isPostRequest)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                if (content != null && content.Length > 0)
                {
                    // ContentLength must be set before GetRequestStream opens the body stream.
                    request.ContentLength = content.Length;
                    using (Stream sm = request.GetRequestStream())
                    {
                        sm.Write(content, 0, content.Length);
                        sm.Close();
                    }
                }
                else
                {
                    request.ContentLength = 0;
                }
            }
            else
            {
                // For GET the content bytes are neither sent nor added to the URI; any parameters
                // must already be in uri.
                request.Method = "GET";
            }
            // GetResponse throws WebException on timeouts and non-success status codes; on success
            // the caller owns the response and must dispose it.
            WebResponse response = request.GetResponse();
            request = null;
            return response;
        }


        /// <summary>
        /// 拼装成http的body请求报文
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string BuilderBodyParams(Dictionary<string, string> content)
        {
            List<string> textParams = new List<string>();
            foreach (string field in content.Keys)
            {
                // Only values are URL-encoded, keys go in unchanged; {a: "x y", b: "1"} gives
                // "a=x+y&b=1" in the dictionary's enumeration order.
                textParams.Add(string.Format("{0}={1}", field, HttpUtility.UrlEncode(content[field])));
            }
            return string.Join("&", textParams);
        }
    }
}

/*
 * Small stateless helpers: an MD5 hex digest of a UTF-8 string, Base64 encoding with a
 * caller-chosen text encoding, and JSON serialization through JavaScriptSerializer.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace DALLALIN.RMS.UpgradeClient
{
    public static class CommonUtil
    {
        public static string ConvertToMD5(string inputString)
        {
            byte[] Bytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString));
            StringBuilder builder = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so the 16-byte digest yields a
            // 32-character string; byte 0x0A gives "0a".
            foreach (byte num in Bytes)
            {
                builder.Append(num.ToString("x2"));
            }
            return builder.ToString();
        }
        /// <summary>
        /// 编码
        /// </summary>
        public static string EncodeBase64(Encoding encoding, string code)
        {
            string encode = "";
            // GetBytes runs before the try block, so a null code or encoding throws here rather
            // than falling back to the input.
            byte[] bytes = encoding.GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        public static string SerializeObject(object obj)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer.Serialize(obj);
        }
    }
}

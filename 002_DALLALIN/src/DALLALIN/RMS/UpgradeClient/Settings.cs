/*
 * Holds configuration read from an XML file, mainly the local and headquarters database connection
 * strings. Intance loads one shared copy from Data\Settings.config under the application base
 * directory and throws when it cannot, while LoadSetting(path) reads any file and returns null on
 * failure. Both rely on DeserializeWithXML, and DBName and GetIPEndPoint derive values from stored
 * strings.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Net;

namespace DALLALIN.RMS.UpgradeClient
{
    [Serializable]
    public class Settings
    {
        const string SETTING_FILE_NAME = "Settings.config";
        const string SETTING_FILE_DIR = "Data";

        private static Settings _intance = null;
        private static object locker = new object();

        public string DBConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Supplies HQDBConnectionString on demand; as a private field it is not part of the XML
        /// form.
        /// </summary>
        private Func<string> _hQDBConnectionStringFun;

        public void SetHQDBConnectionStringFun(Func<string> fun)
        {
            _hQDBConnectionStringFun = fun;
        }

        private string hQDBConnectionString;

        /// <summary>
        /// 获取总部数据库连接
        /// </summary>
        public string HQDBConnectionString
        {
            get
            {
                // The delegate runs only while the stored value is blank, and its result is kept,
                // so it runs once unless it returns a blank string. A value set directly,
                // including one read from the XML, takes precedence.
                if (string.IsNullOrWhiteSpace(hQDBConnectionString) && _hQDBConnectionStringFun != null)
                {
                    hQDBConnectionString = _hQDBConnectionStringFun.Invoke();
                }
                return hQDBConnectionString;
            }
            set
            {
                hQDBConnectionString = value;
            }
        }

        public string IsTestModel            {
            get;
            set;
        }

        public int TimeOut
        {
            get;
            set;
        }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public string ShopID
        {
            get;
            set;
        }

        /// <summary>
        /// 获取当前数据库名称
        /// </summary>
        public string DBName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DBConnectionString))
                {
                    return string.Empty;
                }
                // Splitting on '=' and ';' makes names and values alternate, so the database name
                // is the item after the "database" name, wherever that entry stands.
                string[] dbItems = DBConnectionString.Split('=', ';');
                // For "server=h;database=shop;uid=u" the split gives server, h, database, shop,
                // uid, u; the match is at index 2, so "shop" is returned. The value is not
                // trimmed, so "database= shop" yields " shop", and a final "database" with nothing
                // after it returns "".
                int index = Array.FindIndex(dbItems, t => t.Trim().Equals("database", StringComparison.OrdinalIgnoreCase));
                if (index < 0 || index + 1 >= dbItems.Length)
                {
                    return string.Empty;
                }
                return dbItems[index + 1];
            }
        }

        public static Settings Intance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists. If
                // LoadSetting throws, _intance stays null and the next access tries again.
                if (_intance == null)
                {
                    lock (locker)
                    {
                        if (_intance == null)
                        {
                            LoadSetting();

                        }
                    }
                }
                return _intance;
            }
        }

        public static Settings LoadSetting(string filePath)
        {
            Settings result = null;
            try
            {
                // A missing file, or XML that DeserializeWithXML rejects and logs, gives null
                // without an exception; this catch covers read errors such as an IOException.
                result = DeserializeFormFileWithXML<Settings>(filePath);                
            }
            catch (Exception ex)
            {
                LogUtil.Error("加载Setting设置文件出错！", ex);
            }
            return result;
        }

        private static void LoadSetting()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTING_FILE_DIR, SETTING_FILE_NAME);
            // Unlike LoadSetting(path), a missing file or a null result throws here, so Intance
            // never hands out null.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("未找到配置文件！");
            }
            try
            {
                _intance = DeserializeFormFileWithXML<Settings>(fileName);
            }
            catch (Exception ex)
            {
                LogUtil.Error("读取系统配置文件发生错误", ex);
            }
            if (_intance == null)
            {
                throw new Exception("读取配置文件出错，请检查！");
            }
        }

        public static IPEndPoint GetIPEndPoint(string URL)
        {

            URL = URL.ToLower();
            URL = URL.Replace("tcp:", "");
            URL = URL.Replace("/", "");
            string[] tmp = URL.Split(':');
            return new IPEndPoint(IPAddress.Parse(tmp[0].Replace("localhost", "127.0.0.1")), int.Parse(tmp[1]));
        }


        /// <summary>
        /// 加载对象,XML形式
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <typeparam name="T">对象类型</typeparam>
        /// <returns>对象</returns>
        public static T DeserializeFormFileWithXML<T>(string fileName)
        {
            // A missing file gives default(T), which is null for Settings, without an exception.
            if (!File.Exists(fileName))
                return default(T);

            return DeserializeWithXML<T>(LoadFormFile(fileName));
        }

        private static string LoadFormFile(string fileName)
        {
            string content = string.Empty;
            // FileShare.Read lets other readers open the file at the same time; the StreamReader
            // decodes as UTF-8 unless a byte-order mark says otherwise.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    content = reader.ReadToEnd();
                }
            }
            return content;
        }

        /// <summary>
        /// 序列化为XML形式
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>序列化后XML串</returns>
        private static string SerializeWithXML(object obj)
        {
            // A null object gives "", and so does any serialization failure after it is logged.
            if (obj == null)
            {
                return string.Empty;
            }
            string result = "";
            try
            {
                XmlSerializer bFormatter = XmlSerializer.FromTypes(new[] { obj.GetType() }).FirstOrDefault();
                using (var mStream = new System.IO.MemoryStream())
                using (XmlTextWriter writer = new XmlTextWriter(mStream, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    //去掉命名空间
                    XmlSerializerNamespaces nmspace = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps the serializer from
                    // adding the xsi and xsd declarations to the root element.
                    nmspace.Add("", "");
                    bFormatter.Serialize(writer, obj, nmspace);
                    // Rewinds to the start so the reader gets everything the writer produced.
                    mStream.Seek(0, 0);

                    using (StreamReader reader = new StreamReader(mStream))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("序列化失败,XML形式", ex);
                result = "";

            }
            return result;
        }



        /// <summary>
        /// 反序列化为XML形式
        /// </summary>
        /// <param name="source">XML串</param>
        /// <typeparam name="T">对象类型</typeparam>
        /// <returns>对象</returns>
        public static T DeserializeWithXML<T>(string source)
        {
            T result = default(T);
            try
            {
                // The reader prohibits DTDs and has no resolver, so a document with a DOCTYPE
                // makes it throw. That failure, malformed XML, or a null source is logged and
                // returns default(T).
                XmlSerializer bFormatter = XmlSerializer.FromTypes(new[] { typeof(T) }).FirstOrDefault();
                using (var m_Stream = new MemoryStream(Encoding.UTF8.GetBytes(source))) //把XML串放进内存流中准备反序列化
                using (XmlReader xmlReader = XmlReader.Create(m_Stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    result = (T)bFormatter.Deserialize(xmlReader); //反序列化
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("反序列化对象失败[XML形式]", ex);
            }
            return result;
        }
    }
}

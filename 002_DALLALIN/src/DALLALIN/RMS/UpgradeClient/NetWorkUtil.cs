/*
 * Collects network facts about the local machine and sends HTTP requests. The IP helpers resolve
 * the host name through DNS and keep IPv4 addresses sorted by their text, and GetIP, GetIPs and
 * GetSegmentIP all build on GetHostName. Three independent MAC lookups go through NetBIOS calls,
 * through the IP Helper adapter list checked against the Tcpip interface registry keys, and
 * through WMI adapter configuration; each swallows errors and returns an empty string. The request
 * helpers build form-encoded GET or POST calls with HttpWebRequest, return the response body as
 * text and let request failures reach the caller. The class keeps no state between calls, and the
 * nested types exist only to marshal native buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Management;
using System.Web;
 

namespace DALLALIN.RMS.UpgradeClient
{
    public static class NetWorkUtil
    {
        /// <summary>
        /// Managed mirror of the head of each native adapter record that GetAdaptersAddresses
        /// writes as a linked list. It is a class with sequential layout so Marshal.PtrToStructure
        /// can refill one existing instance per node. Field order and sizes must match the native
        /// layout, or every field after a mismatch reads the wrong bytes. PhysicalAddress holds 8
        /// bytes, of which GetMacAddressByAdapter reads the first 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class IP_Adapter_Addresses
        {
            public uint Length;
            public uint IfIndex;
            public IntPtr Next;
            public IntPtr AdapterName;
            public IntPtr FirstUnicastAddress;
            public IntPtr FirstAnycastAddress;
            public IntPtr FirstMulticastAddress;
            public IntPtr FirstDnsServerAddress;
            public IntPtr DnsSuffix;
            public IntPtr Description;
            public IntPtr FriendlyName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] PhysicalAddress;
            public uint PhysicalAddressLength;
            public uint flags;
            public uint Mtu;
            public uint IfType;
            public uint OperStatus;
            public uint Ipv6IfIndex;
            public uint ZoneIndices;
            public IntPtr FirstPrefix;
        }

        /// <summary>
        /// Command codes, the success code and buffer sizes for the Netbios call; NUM_NAMEBUF and
        /// MAX_LANA also fix the array lengths in ASTAT and LANA_ENUM.
        /// </summary>
        internal enum NCBCONST
        {
            NCBNAMSZ = 16,
            MAX_LANA = 254,
            NCBENUM = 0x37,
            NRC_GOODRET = 0x00,
            NCBRESET = 0x32,
            NCBASTAT = 0x33,
            NUM_NAMEBUF = 30,
        }

        /// <summary>
        /// Control block passed by reference to Netbios. ncb_command selects the operation,
        /// ncb_buffer and ncb_length describe an unmanaged buffer the call fills, and ncb_lana_num
        /// picks the adapter; the ByValArray sizes must match the native block.
        /// </summary>
        internal struct NCB
        {
            public byte ncb_command;
            public byte ncb_retcode;
            public byte ncb_lsn;
            public byte ncb_num;
            public IntPtr ncb_buffer;
            public ushort ncb_length;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ncb_callname;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ncb_name;

            public byte ncb_rto;
            public byte ncb_sto;
            public IntPtr ncb_post;
            public byte ncb_lana_num;
            public byte ncb_cmd_cplt;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ncb_reserve;

            public IntPtr ncb_event;
        }

        /// <summary>
        /// Fixed-size head of the NCBASTAT result; only adapter_address, the 6-byte hardware
        /// address, is read here.
        /// </summary>
        internal struct ADAPTER_STATUS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] adapter_address;
            public byte rev_major;
            public byte reserved0;
            public byte adapter_type;
            public byte rev_minor;
            public ushort duration;
            public ushort frmr_recv;
            public ushort frmr_xmit;
            public ushort iframe_recv_err;
            public ushort xmit_aborts;
            public uint xmit_success;
            public uint recv_success;
            public ushort iframe_xmit_err;
            public ushort recv_buff_unavail;
            public ushort t1_timeouts;
            public ushort ti_timeouts;
            public uint reserved1;
            public ushort free_ncbs;
            public ushort max_cfg_ncbs;
            public ushort max_ncbs;
            public ushort xmit_buf_unavail;
            public ushort max_dgram_size;
            public ushort pending_sess;
            public ushort max_cfg_sess;
            public ushort max_sess;
            public ushort max_sess_pkt_size;
            public ushort name_count;
        }

        /// <summary>
        /// One entry of the name table that follows ADAPTER_STATUS in the NCBASTAT buffer; its
        /// marshalled size times NUM_NAMEBUF sets that buffer's length.
        /// </summary>
        internal struct NAME_BUFFER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] name;
            public byte name_num;
            public byte name_flags;
        }

        /// <summary>
        /// Managed holder only: just its adapt field is filled, by copying ADAPTER_STATUS out of
        /// the unmanaged buffer, so this struct is never marshalled and LayoutKind.Auto plays no
        /// part in the buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ASTAT
        {
            public ADAPTER_STATUS adapt;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NCBCONST.NUM_NAMEBUF)]
            public NAME_BUFFER[] NameBuff;
        }

        /// <summary>
        /// Result of NCBENUM: length says how many leading entries of lana hold valid adapter
        /// numbers, out of room for MAX_LANA (254).
        /// </summary>
        internal struct LANA_ENUM
        {
            public byte length;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NCBCONST.MAX_LANA)]
            public byte[] lana;
        }

        /// <summary>
        /// The native result is read as char and narrowed to byte before each comparison with
        /// NRC_GOODRET.
        /// </summary>
        [DllImport("NETAPI32.DLL")]
        internal static extern char Netbios(ref NCB ncb);
        /// <summary>
        /// Fills a caller-supplied buffer with a linked list of adapter records; pOutBufLen carries
        /// the buffer size in and, when that is too small, the needed size back out.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        public static extern uint GetAdaptersAddresses(uint Family, uint flags, IntPtr Reserved, IntPtr PAdaptersAddresses, ref uint pOutBufLen);

        #region 获取IP信息

        /// <summary>
        /// 测试网络的连通性
        /// </summary>
        /// <param name="hostNameOrAddress"></param>
        /// <returns></returns>
        public static bool Ping(string hostNameOrAddress)
        {
            // Sends one echo request with a 1000 ms timeout; any status other than Success gives
            // false, and so does any exception, after it is logged.
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions pingOptions = new System.Net.NetworkInformation.PingOptions();
                pingOptions.DontFragment = true;
                string data = "test network";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                System.Net.NetworkInformation.PingReply reply = ping.Send(hostNameOrAddress, 1000);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                LogUtil.Error(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// 获得主机名称
        /// </summary>
        /// <returns></returns>
        public static string GetHostName()
        {
            // Starts empty so a DNS failure returns "" rather than null; GetIP() and GetIPs() then
            // pass that empty name on to GetHostEntry.
            string hostName = string.Empty;
            try
            {
                hostName = System.Net.Dns.GetHostName();
            }
            catch (Exception ex)
            {
                LogUtil.Error("解析当前主机名称失败", ex);
            }
            return hostName;
        }

        /// <summary>
        /// 获取当前主机地址
        /// </summary>
        /// <returns></returns>
        public static string GetIP()
        {
            return GetIP(GetHostName());
        }
        public static List<string> GetIPs()
        {
            // Yields every IPv4 address of the local host, sorted by text, or an empty list when
            // resolution fails.
            return GetIPs(GetHostName());
        }
        /// <summary>
        /// 获取IP与子网掩码，求算其广播地址
        /// </summary>
        /// <returns></returns>
        public static string GetBroadcast(string ipAddress, string subnetMask)
        {
            // Parse throws on malformed input, which is not caught here. Both addresses must
            // produce the same number of bytes, because the loop indexes the mask by the address's
            // length.
            System.Net.IPAddress ip = System.Net.IPAddress.Parse(ipAddress); //主机的ip地址
            System.Net.IPAddress subNetMask = System.Net.IPAddress.Parse(subnetMask);
            byte[] ipAdressBytes = ip.GetAddressBytes();
            byte[] subnetMaskBytes = subNetMask.GetAddressBytes();
            for (int i = 0; i < ipAdressBytes.Length; i++)
            {
                ipAdressBytes[i] = (byte)(~subnetMaskBytes[i] | ipAdressBytes[i]);
            }
            return new System.Net.IPAddress(ipAdressBytes).ToString();
        }

        /// <summary>
        /// 获取当前主机地址
        /// </summary>
        /// <returns></returns>
        public static string GetIP(string hostName)
        {
            string currentIP = string.Empty;
            try
            {
                System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(hostName);
                if (host != null && host.AddressList != null && host.AddressList.Length > 0)
                {
                    System.Net.IPAddress ipForm = null;
                    if (host.AddressList.Length > 1)
                    {
                        ipForm = host.AddressList.Where(t => t.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).OrderBy(t => t.ToString()).FirstOrDefault();
                    }
                    else
                    {
                        // A lone address is taken whatever its family, so this branch can return
                        // an IPv6 address.
                        ipForm = host.AddressList[0];
                    }
                    if (ipForm != null)
                    {
                        currentIP = ipForm.ToString();
                    }
                }               
            }
            catch (Exception ex)
            {
                LogUtil.Error("获取当前IP失败", ex);
            }
            return currentIP;
        }

        public static string GetSegmentIP(string ip)
        {
            // GetIPs catches its own errors, so this call outside the try still yields a list,
            // possibly empty; the method returns the local address sharing ip's prefix, else the
            // first in sorted order.
            List<string> ips = GetIPs();
            try
            {
                // The parse here only validates the input: an invalid ip throws into the empty
                // catch and falls through to ips[0], or "" when no address was found.
                System.Net.IPAddress.Parse(ip);
                string ipSegment = ip.Substring(0, ip.LastIndexOf(".") + 1);
                foreach(string ipTemp in ips)
                {
                    if(ipTemp.StartsWith(ipSegment))
                    {
                        return ipTemp;
                    }
                }                
            }
            catch
            {
 
            }
            return ips.Count > 0 ? ips[0] : string.Empty;
        }

        public static List<string> GetIPs(string hostName)
        {
            List<string> currentIPs = new List<string>();
            try
            {
                System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(hostName);
                if (host != null && host.AddressList != null && host.AddressList.Length > 0)
                {
                    // Only IPv4 addresses are kept, ordered by their text, which is the order
                    // GetSegmentIP relies on when it falls back to ips[0].
                    foreach (System.Net.IPAddress ip in host.AddressList.Where(t => t.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).OrderBy(t => t.ToString()))                    
                    {
                       currentIPs.Add(ip.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and the list filled so far, normally empty, is
                // returned.
                LogUtil.Error("获取当前IP失败", ex);
            }
            return currentIPs;
        }
        #endregion

        #region 获取MAC地址

        /// <summary>
        /// 方法一：使用NetBios获取Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressByNetBios()
        {
            // Stays "" when enumeration or any adapter reset fails, and when any exception is
            // thrown.
            string mac_dest = "";
            try
            {
                string t = "";
                int macSrc_leg;
                NCB ncb;
                ASTAT adapter = default(ASTAT);
                LANA_ENUM lenum;
                ncb = new NCB();
                ncb.ncb_command = (byte)(NCBCONST.NCBENUM);
                // The buffer must hold a whole LANA_ENUM so the call can write the length byte and
                // all MAX_LANA slots.
                macSrc_leg = Marshal.SizeOf(typeof(LANA_ENUM));
                ncb.ncb_buffer = Marshal.AllocHGlobal(macSrc_leg);
                ncb.ncb_length = (ushort)macSrc_leg;
                byte retCode = (byte)Netbios(ref ncb);
                lenum = (LANA_ENUM)Marshal.PtrToStructure(ncb.ncb_buffer, typeof(LANA_ENUM));
                // The buffer is copied into lenum and freed before the return code is checked, so
                // the early return below does not leak it.
                Marshal.FreeHGlobal(ncb.ncb_buffer);
                if (retCode != (byte)(NCBCONST.NRC_GOODRET))
                    return "";

                // Each adapter number must be reset before NCBASTAT can query it; one failed reset
                // ends the whole lookup with "".
                for (int i = 0; i < lenum.length; i++)
                {
                    ncb.ncb_command = (byte)(NCBCONST.NCBRESET);
                    ncb.ncb_lana_num = lenum.lana[i];
                    if ((byte)Netbios(ref ncb) != (byte)(NCBCONST.NRC_GOODRET))
                        return "";

                    ncb.ncb_command = (byte)(NCBCONST.NCBASTAT);
                    ncb.ncb_lana_num = lenum.lana[i];
                    // '*' as the call name asks NCBASTAT for the status of the local adapter.
                    ncb.ncb_callname[0] = (byte)'*';

                    // Room for the status block plus NUM_NAMEBUF (30) name entries, although only
                    // the status part is copied back.
                    macSrc_leg = Marshal.SizeOf(typeof(ADAPTER_STATUS)) + Marshal.SizeOf(typeof(NAME_BUFFER)) * (int)NCBCONST.NUM_NAMEBUF;
                    ncb.ncb_buffer = Marshal.AllocHGlobal(macSrc_leg);
                    ncb.ncb_length = (ushort)macSrc_leg;
                    byte statusCode = (byte)Netbios(ref ncb);
                    adapter.adapt = (ADAPTER_STATUS)Marshal.PtrToStructure(ncb.ncb_buffer, typeof(ADAPTER_STATUS));
                    Marshal.FreeHGlobal(ncb.ncb_buffer);
                    // Freed before this check, as above, so a failed status query leaves nothing
                    // allocated and the loop simply moves on.
                    if (statusCode == (byte)(NCBCONST.NRC_GOODRET))
                    {
                        if (i > 0)
                            t += ":";
                        t = string.Format("{0,2:X}:{1,2:X}:{2,2:X}:{3,2:X}:{4,2:X}:{5,2:X}",
                            adapter.adapt.adapter_address[0],
                            adapter.adapt.adapter_address[1],
                            adapter.adapt.adapter_address[2],
                            adapter.adapt.adapter_address[3],
                            adapter.adapt.adapter_address[4],
                            adapter.adapt.adapter_address[5]);
                    }
                }
                // {0,2:X} pads with a space, not a zero, so byte 0x0A formats as " A"; replacing
                // spaces gives "0A", as in "00:1A:2B:3C:4D:5E".
                mac_dest = t.Replace(' ', '0');
            }
            catch
            {
            }
            return mac_dest;
        }
        /// <summary>
        /// 方法二：通过网络适配器获取Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressByAdapter()
        {
            string dest = "";
            try
            {
                IntPtr ptrBuffers = default(IntPtr);
                // Starts with a 100-byte buffer; when the first call returns 111, it frees it and
                // calls again with the size the call wrote into ulongBufferLen.
                uint ulongBufferLen = 100;
                ptrBuffers = Marshal.AllocHGlobal(100);
                uint value = GetAdaptersAddresses(0, 0, IntPtr.Zero, ptrBuffers, ref ulongBufferLen);
                if (value == 111)
                {
                    Marshal.FreeHGlobal(ptrBuffers);
                    ptrBuffers = Marshal.AllocHGlobal((int)ulongBufferLen);
                    GetAdaptersAddresses(0, 0, IntPtr.Zero, ptrBuffers, ref ulongBufferLen);
                }
                IP_Adapter_Addresses ipaa = new IP_Adapter_Addresses();
                IntPtr oldip = ptrBuffers;
                // Walks the native list through Next until IntPtr.Zero, overwriting the single
                // ipaa instance for each node.
                while (oldip != IntPtr.Zero)
                {
                    Marshal.PtrToStructure(oldip, ipaa);
                    string adname = Marshal.PtrToStringAnsi(ipaa.AdapterName);
                    string description = Marshal.PtrToStringAuto(ipaa.FriendlyName);
                    string macSrc = string.Empty;
                    // Six upper-case hex pairs joined by colons, such as "00:1A:2B:3C:4D:5E"; the
                    // last two bytes of PhysicalAddress are ignored.
                    for (int i = 0; i < 6; i++)
                    {
                        macSrc += string.Format("{0:X2}", ipaa.PhysicalAddress[i]);
                        if (i < 5) macSrc += ":";
                    }
                    // An adapter counts only when its AdapterName exists as a subkey of the Tcpip
                    // Interfaces key; the first such adapter's address is returned and the walk
                    // stops.
                    Microsoft.Win32.RegistryKey adKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces").OpenSubKey(adname);
                    if (adKey != null)
                    {
                        dest = macSrc;
                        break;
                    }
                    oldip = ipaa.Next;
                }
                // Freed only after the walk, because every Next pointer points into this same
                // buffer.
                Marshal.FreeHGlobal(ptrBuffers);
            }
            catch
            {
            }
            return dest;
        }
        /// <summary>
        /// 方法三：通过WMI获取Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressByDns()
        {
            string macAddress = "";
            try
            {
                string hostName = System.Net.Dns.GetHostName();
                ManagementClass MC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection MOC = MC.GetInstances();
                foreach (ManagementObject MO in MOC)
                {
                    // Takes the first configuration WMI lists with IPEnabled true, in WMI's
                    // enumeration order, and returns its MacAddress text as WMI formats it.
                    if (MO["IPEnabled"].ToString() == "True")
                    {
                        macAddress = MO["MacAddress"].ToString();
                        break;
                    }
                }
            }
            catch(Exception)
            {

            }
            return macAddress;
        }
        #endregion

        #region post、get 方式请求url
        /// <summary>
        /// get 方式请求URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string ResponseByGet(string url, string param)
        {
            // An empty url throws before any request is made; a null or empty param leaves the URL
            // unchanged.
            if (string.IsNullOrEmpty(url))
                throw new Exception("url不能为空值");
            url = url.Trim();
            if (!string.IsNullOrEmpty(param))
            {

                // Adds "?" unless the URL already ends with it, or "&" when the URL already has a
                // query string.
                if (!url.EndsWith("?"))
                    url += url.Contains("?") ? "&" : "?";
                // For url "page?x=1" and param "y=2" this gives "page?x=1&y=2"; for "page" it
                // gives "page?y=2", and for "page?" it gives "page?y=2".
                url += param;
            }

            try
            {
                // The body is decoded as UTF-8 whatever charset the response declares; request
                // errors, including WebException for error status codes, are rethrown to the
                // caller.
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string html = sr.ReadToEnd();
                sr.Close();
                return html;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// post 方式请求url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string ResponseByPost(string url, string param)
        {
            if (string.IsNullOrEmpty(url))
                throw new Exception("url不能为空值");
            url = url.Trim();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // param is sent unchanged as a UTF-8 form body with ContentLength set to its byte
                // count, so any URL-encoding must already be done; without param no body is
                // written.
                if (!string.IsNullOrEmpty(param))
                {
                    byte[] parArrayByte = Encoding.UTF8.GetBytes(param);
                    request.ContentLength = parArrayByte.Length;
                    Stream par = request.GetRequestStream();
                    par.Write(parArrayByte, 0, parArrayByte.Length);
                    par.Close();
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string html = sr.ReadToEnd();
                sr.Close();
                return html;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        public static string SendPostRequest(string url, Dictionary<string, string> parameters)
        {
            // Form-encodes parameters through ToParamString and sends them as the POST body;
            // parameters must not be null.
            return SendRequest(url, "POST", parameters);
        }

        public static string SendGetRequest(string url, Dictionary<string, string> parameters)
        {
            return SendRequest(url, "GET", parameters);
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="httpMethod"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static String SendRequest(string url, string httpMethod, Dictionary<string, string> parameters)
        {
            StreamWriter requestWriter = null;
            StreamReader responseReader = null;
            String responseData = null;
            // parameters must be non-null, since Count is read here for GET and ToParamString
            // enumerates it for POST. A GET with parameters appends them after ? or &; a method
            // other than GET or POST sends no parameters at all.
            if (httpMethod == "GET" && parameters.Count > 0)
            {
                url = url + (url.Contains("?") ? "&" : "?") + ToParamString(parameters);
            }

            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = httpMethod;
            request.ContentType = "application/x-www-form-urlencoded";
            // Turns off the Expect: 100-continue handshake, so the body is sent without waiting
            // for the server's interim reply; the setting lives on the ServicePoint shared by
            // requests to that host.
            request.ServicePoint.Expect100Continue = false;
            Stream responseStream = null;
            try
            {
                if (httpMethod == "POST")
                {
                    // StreamWriter encodes as UTF-8 by default; closing it completes the body, and
                    // nulling it leaves the finally block only a writer that an exception left
                    // open.
                    requestWriter = new StreamWriter(request.GetRequestStream());
                    requestWriter.Write(ToParamString(parameters));
                    requestWriter.Close();
                    requestWriter = null;
                }
                responseStream = request.GetResponse().GetResponseStream();
                responseReader = new System.IO.StreamReader(responseStream);
                responseData = responseReader.ReadToEnd();
            }
            finally
            {
                // Cleanup runs whether or not the request failed; nothing is caught here, so
                // exceptions reach the caller after the streams are closed.
                if (requestWriter != null)
                {
                    requestWriter.Close();
                    requestWriter = null;
                }

                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream = null;
                }

                if (responseReader != null)
                {
                    responseReader.Close();
                    responseReader = null;
                }

                request = null;
            }
            return responseData;
        }


        /// <summary>
        /// 发送Post请求
        /// </summary>
        /// <param name="data"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string SendPOST(byte[] data, string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // as yields null when the URL's scheme does not create an HttpWebRequest, and that
            // case becomes an ApplicationException.
            if (request == null) throw new ApplicationException(string.Format("Invalid url string: {0}", url));
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // data must be non-null; all of it is written as the body before the response is
            // requested.
            request.ContentLength = data.Length;
            Stream sendDataStream = request.GetRequestStream();
            sendDataStream.Write(data, 0, data.Length);
            sendDataStream.Close();
            Stream responseStream;
            try
            {
                responseStream = request.GetResponse().GetResponseStream();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            string resultText = string.Empty;
            // The response is decoded as UTF-8; disposing the reader also closes responseStream,
            // so the later Close only repeats it.
            using (var SR = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8")))
            {
                resultText = SR.ReadToEnd();
            }
            responseStream.Close();
            return resultText;
        }
        public static string ToParamString(Dictionary<string, string> self)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> pair in self)
            {
                // Only values are URL-encoded and keys go in unchanged: {a: "x y", b: "1&2"} gives
                // "a=x+y&b=1%262", in the dictionary's enumeration order, and an empty dictionary
                // gives "".
                list.Add(string.Format("{0}={1}", pair.Key, HttpUtility.UrlEncode(pair.Value)));
            }
            return string.Join("&", list);
        }
        #endregion
    }
}

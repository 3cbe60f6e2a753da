namespace DALLALIN.RMS.ServiceMonitor
{
    public class Consts
    {
        /// <summary>
        /// 程序集公司
        /// </summary>
        public const string AssemblyCompany = "示例科技有限公司";

        /// <summary>
        /// 程序集著作权
        /// </summary>
        public const string AssemblyCopyright = "Copyright © Example Software 2012-2017";

        /// <summary>
        /// 程序集版本
        /// </summary>
        public const string AssemblyVersion = "6.0.0";

        /// <summary>
        /// 程序集文件版本
        /// </summary>
        public const string AssemblyFileVersion = "6.0.0";
    }
}

namespace DALLALIN.RMS.ServiceMonitor.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static CultureInfo resourceCulture;
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// 有程序停止时的托盘图标
        /// </summary>
        internal static Icon n_y
        {
            get
            {
                return (Icon)ResourceManager.GetObject("n_y", resourceCulture);
            }
        }

        /// <summary>
        /// 全部运行时的托盘图标
        /// </summary>
        internal static Icon n_z
        {
            get
            {
                return (Icon)ResourceManager.GetObject("n_z", resourceCulture);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("DALLALIN.RMS.ServiceMonitor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}

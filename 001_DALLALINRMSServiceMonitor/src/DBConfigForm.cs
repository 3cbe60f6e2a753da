/*
 * Dialog that edits a MySQL connection string held as the text of the first DBConnectionString
 * element in an XML file at a given path. On load it parses that string into the text boxes. OK
 * rebuilds the string from the boxes, adds fixed charset, zero-date and pool settings, writes it
 * into the same element and closes. The test button opens a connection built the same way and
 * reports the outcome in a message box. Both load and save call First(), so the file must exist
 * and contain that element.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DALLALIN.RMS.ServiceMonitor
{
    public partial class DBConfigForm : Form
    {
        private string _cfgPath;

        /// <summary>
        /// The name argument appears in both the window title and the group box title; the minimize
        /// and maximize buttons are hidden.
        /// </summary>
        public DBConfigForm(string name, string cfgPath)
        {
            InitializeComponent();
            Text = string.Format("{0}参数配置",name);
            this.groupBox1.Text = string.Format("{0}连接配置",name);
            MaximizeBox = false;
            MinimizeBox = false;
            _cfgPath = cfgPath;
            
        }

        private void DBConfigForm_Load(object sender, EventArgs e)
        {
            XDocument appConfig = XDocument.Load(_cfgPath);
            // First() throws if the file has no DBConnectionString element, and that exception is
            // not caught here.
            string connectionString = appConfig.Descendants("DBConnectionString").First().Value;
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
            // A stored string with no server counts as unconfigured, so the boxes keep their
            // designer defaults.
            if (string.IsNullOrEmpty(builder.Server))
                return;

            this.txtDBServer.Text = builder.Server;
            this.txtDBName.Text = builder.Database;
            this.txtDBPwd.Text = builder.Password;
            this.txtDBUser.Text = builder.UserID;
            this.txtPort.Text = Convert.ToString(builder.Port);           
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string path = _cfgPath;
            XDocument appConfig = XDocument.Load(_cfgPath);
            var connectionString = appConfig.Descendants("DBConnectionString").First();
            // Only this element's text is replaced; the rest of the XML file is saved unchanged.
            connectionString.Value = this.BuildConnectionString();
            appConfig.Save(path);
            Close();
        }

        private string BuildConnectionString()
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = this.txtDBServer.Text;
            builder.Database = this.txtDBName.Text;
            builder.Password = this.txtDBPwd.Text;
            builder.UserID = this.txtDBUser.Text;
            // These values are not shown in the form, so on OK they overwrite whatever charset,
            // zero-date or pool settings the file had.
            builder.CharacterSet = "utf8";
            builder.AllowZeroDateTime = true;
            builder.MaximumPoolSize = 10000;
            builder.Port = 3306;
            // TryParse sets port to 0 on failure, so "3306" gives 3306 and an empty box or "abc"
            // leaves Port at the default 3306.
            uint port = 3306;
            if (uint.TryParse(this.txtPort.Text, out port))
                builder.Port = port;

            return builder.ConnectionString;            
        }

        private void btnTestDbConnect_Click(object sender, EventArgs e)
        {
            MySqlConnection conn = new MySqlConnection(this.BuildConnectionString());
            try
            {
                conn.Open();
                conn.Close();
                MessageBox.Show("数据库连接成功");
            }
            catch
            {
                MessageBox.Show("数据库连接失败");
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A successful Open is closed at once. Any exception from Open shows only a generic
        /// failure message, without its detail.
        /// </summary>
        private void BtnTestDbConnectClick(object sender, EventArgs e)
        {
            MySqlConnection conn = new MySqlConnection(this.BuildConnectionString());
            try
            {
                conn.Open();
                conn.Close();
                MessageBox.Show("数据库连接成功");
            }
            catch
            {
                MessageBox.Show("数据库连接失败");
            }
        }
    }
}

/*
 * Loads the settings through DatabaseHelper into the form's fields, validates and writes them back
 * as a freshly built XML file, and lets the user open a test SQL connection. FrmMain_Load runs
 * once on form load and copies DatabaseHelper's static values into the controls. btnSave_Click
 * reads only the controls and replaces the whole file at DatabaseHelper.configFileName. Server
 * name, user, password, database and share password are written encrypted with DESEncrypt; every
 * other value is written as plain text.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using DBUtility;

namespace BackBillCfg
{
    /// <summary>
    /// 后台划价服务设置：编辑服务读取的BackBillcfg.xml。
    /// </summary>
    public partial class FrmMain : Form
    {
        public FrmMain()
        {
            InitializeComponent();
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // With no file yet LoadCfg returns and the fields stay empty.
            DatabaseHelper.LoadCfg();
            txtServerName.Text = DatabaseHelper.SqlHost;
            txtUserName.Text = DatabaseHelper.SqlUid;
            txtPassword.Text = DatabaseHelper.SqlPwd;
            txtDataBase.Text = DatabaseHelper.SqlDbname;
            txtShareDir.Text = DatabaseHelper.ShareDir;
            txtShareUid.Text = DatabaseHelper.ShareUid;
            txtSharePwd.Text = DatabaseHelper.SharePwd;
            txtWorkGroup.Text = DatabaseHelper.ShareWorkGroup;
            txtLocalLogDir.Text = DatabaseHelper.LocalLogDir;
            txtBackUpDir.Text = DatabaseHelper.BackPath;
            txtExeTime.Text = DatabaseHelper.Exetime;
            txtExeTime2.Text = DatabaseHelper.Exetime2;
            // The value must lie within the designer's 0..86400 range, because NumericUpDown
            // throws when Value is set outside Minimum..Maximum.
            numTransSec.Value = DatabaseHelper.iTransSec;
            int days;
            // BackDays is stored as text, so a missing or non-numeric value such as "x" shows as 0
            // instead of failing the load.
            numBackUpDays.Value = Int32.TryParse(DatabaseHelper.BackDays, out days) ? days : 0;
            chkIsLocal.Checked = DatabaseHelper.IsLocal;
            chkChangeSrc.Checked = DatabaseHelper.IsMedstat;
            chkIsBackup.Checked = DatabaseHelper.IsBackData;
            chkIsCancelPresc.Checked = DatabaseHelper.IsCancelPresc;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // 服务按HH:mm:ss逐秒比较执行时间，所以两位的时、分、秒缺一不可。
            DateTime time;
            // The check runs before any XML is built, so a bad time leaves the existing file
            // untouched. An empty box passes and is saved as an empty element; "2:30:00" is
            // rejected for its one-digit hour, while "02:30:00" is accepted.
            foreach (TextBox txt in new TextBox[] { txtExeTime, txtExeTime2 })
            {
                if (txt.Text.Length > 0 && !DateTime.TryParseExact(txt.Text, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    lblMsg.Text = "执行时间格式应为HH:mm:ss，例如02:30:00";
                    return;
                }
            }

            XmlDocument cfgXml = new XmlDocument();
            XmlElement root = cfgXml.CreateElement("DBServerInformation");
            cfgXml.AppendChild(root);
            XmlElement sqlServer = cfgXml.CreateElement("SQLServer");
            root.AppendChild(sqlServer);
            AddNode(sqlServer, "ServerName", DESEncrypt.Encrypt(txtServerName.Text));
            AddNode(sqlServer, "UserName", DESEncrypt.Encrypt(txtUserName.Text));
            // An empty password is saved as an empty element rather than encrypted. Server, user
            // and database are encrypted even when empty.
            AddNode(sqlServer, "Password", txtPassword.Text.Length > 0 ? DESEncrypt.Encrypt(txtPassword.Text) : "");
            AddNode(sqlServer, "DataBase", DESEncrypt.Encrypt(txtDataBase.Text));
            AddNode(root, "sharedir", txtShareDir.Text);
            AddNode(root, "shareuid", txtShareUid.Text);
            AddNode(root, "sharepwd", txtSharePwd.Text.Length > 0 ? DESEncrypt.Encrypt(txtSharePwd.Text) : "");
            AddNode(root, "workgroup", txtWorkGroup.Text);
            AddNode(root, "LocalLogDir", txtLocalLogDir.Text);
            AddNode(root, "BackUpDir", txtBackUpDir.Text);
            AddNode(root, "ExeTime", txtExeTime.Text);
            AddNode(root, "ExeTime2", txtExeTime2.Text);
            AddNode(root, "TransSec", ((int)numTransSec.Value).ToString());
            AddNode(root, "BackUpDays", ((int)numBackUpDays.Value).ToString());
            AddNode(root, "IsLocal", chkIsLocal.Checked ? "1" : "0");
            AddNode(root, "ChangeSrc", chkChangeSrc.Checked ? "1" : "0");
            AddNode(root, "IsBackup", chkIsBackup.Checked ? "1" : "0");
            AddNode(root, "IsCancelPresc", chkIsCancelPresc.Checked ? "1" : "0");
            // Save overwrites the whole file. Any element the form does not write is lost, and an
            // I/O exception here is not caught.
            cfgXml.Save(DatabaseHelper.configFileName);
            lblMsg.Text = "保存成功！";
        }

        /// <summary>
        /// Creates the element through the parent's owner document and appends it in call order,
        /// which fixes the element order in the saved file. An empty value produces an element with
        /// no text node.
        /// </summary>
        private static void AddNode(XmlElement parent, string name, string value)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            if (value.Length > 0)
            {
                node.InnerText = value;
            }
            parent.AppendChild(node);
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                // The connection is opened only to prove it works and is disposed at once. Any
                // exception, from building or opening it, ends up as the message in lblMsg.
                using (System.Data.SqlClient.SqlConnection cnn = DatabaseHelper.GetSqlCnn())
                {
                    cnn.Open();
                }
                lblMsg.Text = "连接成功！";
            }
            catch (Exception ex)
            {
                lblMsg.Text = "连接失败：" + ex.Message;
            }
        }
    }
}

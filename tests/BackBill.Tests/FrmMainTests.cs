/*
 * Drives the settings program's FrmMain window through its controls, looked up by name. Both
 * programs are pointed at one settings file inside a fresh SqlStandIn folder. One test fills every
 * field and checks that a one-digit hour is refused without writing the file. It then saves, reads
 * the file back through the service's LoadCfg and reopens the window to see the values again. The
 * other test writes the settings file directly and checks the Test button's message for a good
 * login and for a wrong password.
 */
extern alias svc;
extern alias cfg;
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using DatabaseHelper = cfg::DatabaseHelper;
using DbHelper = svc::DbHelper;

namespace BackBill.Tests
{
    /// <summary>
    /// The settings window as BackBillCfg's Program creates it (needs a display: xvfb-run).
    /// </summary>
    public class FrmMainTests : IDisposable
    {
        private readonly SqlStandIn sql = new SqlStandIn();
        private readonly string file;

        public FrmMainTests()
        {
            // Both static file names are set, so the window saves and the service loads the same
            // file; it lies inside sql.Dir, so Dispose deletes it with the folder.
            file = Path.Combine(sql.Dir, "BackBillcfg.xml");
            DatabaseHelper.configFileName = file;
            DbHelper.configFileName = file;
        }

        private static Form Open()
        {
            Form form = new cfg::BackBillCfg.FrmMain();
            form.Show();
            // Lets pending window messages run before the test sets or reads any control.
            Application.DoEvents();
            return form;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // The true argument searches nested containers too, and the first match is taken. An
            // unknown name throws IndexOutOfRangeException; a control of another type throws
            // InvalidCastException.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static void Type(Form form, string name, string text)
        {
            Get<TextBox>(form, name).Text = text;
        }

        [Fact]
        public void SettingsSavedInTheWindowAreReadByTheServiceAndShownAgain()
        {
            Form form = Open();
            Type(form, "txtServerName", "127.0.0.1," + sql.Port);
            Type(form, "txtUserName", "sa");
            Type(form, "txtPassword", SqlStandIn.Password);
            Type(form, "txtDataBase", "master");
            Type(form, "txtShareDir", "/srv/share");
            Type(form, "txtShareUid", "backbill");
            Type(form, "txtSharePwd", "共享pass");
            Type(form, "txtWorkGroup", "WORKGROUP");
            Type(form, "txtLocalLogDir", "/srv/local");
            Type(form, "txtBackUpDir", "/srv/backup");
            Type(form, "txtExeTime", "2:30:00");
            Get<NumericUpDown>(form, "numTransSec").Value = 20;
            Get<NumericUpDown>(form, "numBackUpDays").Value = 7;
            Get<CheckBox>(form, "chkIsLocal").Checked = true;
            Get<CheckBox>(form, "chkIsBackup").Checked = true;

            // The service compares ExeTime as HH:mm:ss, so a one-digit hour is refused.
            Get<Button>(form, "btnSave").PerformClick();
            // The refused save must leave no file behind, and the message must name the required
            // format.
            Assert.False(File.Exists(file));
            Assert.Contains("HH:mm:ss", Get<Label>(form, "lblMsg").Text);

            Type(form, "txtExeTime", "02:30:00");
            Get<Button>(form, "btnSave").PerformClick();
            form.Close();

            DbHelper.LoadCfg();
            // Each expected value pairs by position with the DbHelper field in the second array.
            // iTransSec compares as the int 20 but BackDays as the string "7". Exetime2, IsMedstat
            // and IsCancelPresc were never set in the window and are expected empty or false.
            Assert.Equal(new object[] { "127.0.0.1," + sql.Port, "sa", SqlStandIn.Password, "master", "/srv/share", "backbill", "共享pass", "WORKGROUP", "/srv/local", "/srv/backup", "02:30:00", "", 20, "7", true, false, true, false },
                new object[] { DbHelper.SqlHost, DbHelper.SqlUid, DbHelper.SqlPwd, DbHelper.SqlDbname, DbHelper.ShareDir, DbHelper.ShareUid, DbHelper.SharePwd, DbHelper.ShareWorkGroup, DbHelper.LocalLogDir, DbHelper.BackPath, DbHelper.Exetime, DbHelper.Exetime2, DbHelper.iTransSec, DbHelper.BackDays, DbHelper.IsLocal, DbHelper.IsMedstat, DbHelper.IsBackData, DbHelper.IsCancelPresc });

            // A new window shows the saved values, so the form loads the same file when it opens.
            form = Open();
            Assert.Equal("共享pass", Get<TextBox>(form, "txtSharePwd").Text);
            Assert.Equal("02:30:00", Get<TextBox>(form, "txtExeTime").Text);
            Assert.Equal(20, Get<NumericUpDown>(form, "numTransSec").Value);
            Assert.True(Get<CheckBox>(form, "chkIsBackup").Checked);
            form.Close();
        }

        [Fact]
        public void ConnectionTestReportsWhetherTheServerTookTheLogin()
        {
            // The second WriteCfg changes only the password while the form stays open. The test
            // therefore expects the Test button to read the file on each click, not once on open.
            sql.WriteCfg(file);
            Form form = Open();
            Get<Button>(form, "btnTest").PerformClick();
            Assert.Equal("连接成功！", Get<Label>(form, "lblMsg").Text);

            sql.WriteCfg(file, "Password=wrong");
            Get<Button>(form, "btnTest").PerformClick();
            Assert.Contains("连接失败：Login failed for user 'sa'.", Get<Label>(form, "lblMsg").Text);
            form.Close();
        }

        /// <summary>
        /// Stops the server and deletes its folder, including the settings file.
        /// </summary>
        public void Dispose()
        {
            sql.Dispose();
        }
    }
}

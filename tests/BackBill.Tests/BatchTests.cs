/*
 * Drives the service's nightly batch without real waiting by calling OnScheduleTick directly with
 * a chosen signal time. Each test instance prepares the same databases, tables and rows, and
 * points the service's static DbHelper.configFileName into the helper's directory. Each test
 * writes its own config file and then checks the outcome through stored-procedure calls recorded
 * in master..exec_log, the PrescFlag column, backup files and the daily log file.
 */
extern alias svc;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Xunit;
using DbHelper = svc::DbHelper;

namespace BackBill.Tests
{
    /// <summary>
    /// The nightly batch, run by BackBillSvc.OnScheduleTick at ExeTime against the SQL Server stand-in.
    /// </summary>
    public class BatchTests : IDisposable
    {
        private readonly SqlStandIn sql = new SqlStandIn();
        private readonly svc::BackBill.Service.BackBillSvc service = new svc::BackBill.Service.BackBillSvc();
        /// <summary>
        /// The timer is never started by the tests. It is passed as the tick's sender, and its
        /// Enabled flag afterwards shows whether the batch re-enabled it.
        /// </summary>
        private readonly Timer timer = new Timer();

        public BatchTests()
        {
            // configFileName is static, so each test instance must set it before any config is
            // written or loaded.
            DbHelper.configFileName = Path.Combine(sql.Dir, "BackBillcfg.xml");
            sql.Exec("create database hiscomm", "create database inpadm", "create database ordadm", "create database outpdoctor", "create database MedStat",
                "create table hiscomm.dbo.hospital_config (stop_limit float)",
                "insert into hiscomm.dbo.hospital_config values (500)",
                "create table inpadm.dbo.pats_in_hospital (patient_id text, visit_id int, valid_money float, ward_code text, action text, bed_no int)",
                "insert into inpadm.dbo.pats_in_hospital values ('P1', 1, 800, 'W1', 'A', 1), ('P2', 2, 320, 'W1', 'A', 2), ('P3', 1, 900, '', 'A', 3)",
                "create table ordadm.dbo.orders (patient_id text, visit_id int, order_no int, order_sub_no int, order_class text, app_no text, order_text text, order_status int, perform_times int, bill_times int, billing_attr int, perform_status text)",
                "insert into ordadm.dbo.orders values ('P1', 1, 1, 1, 'A', 'X1', '换药', 2, 2, 1, 1, 'A'), ('P1', 1, 2, 1, 'A', 'X2', '护理', 2, 1, 1, 1, 'A'), ('P2', 2, 1, 1, 'A', 'X3', '输液', 2, 3, 0, 1, 'A')",
                "create table outpdoctor.dbo.Presc_Master (id int, visit_date text, PrescFlag text)",
                "insert into outpdoctor.dbo.Presc_Master values (1, '2000-01-01 08:00:00', ''), (2, '2000-01-01 08:00:00', null), (3, '2000-01-01 08:00:00', 'A'), (4, '2999-01-01 08:00:00', '')");
        }

        private void Tick(string time)
        {
            // ElapsedEventArgs has no public constructor, so reflection calls the non-public one
            // that takes the signal time. "02:30:01.2" becomes today at 02:30:01.200.
            ElapsedEventArgs e = (ElapsedEventArgs)Activator.CreateInstance(typeof(ElapsedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { DateTime.Today.Add(TimeSpan.Parse(time)) }, null);
            service.OnScheduleTick(timer, e);
        }

        private string[] Calls(string proc)
        {
            // Returns the recorded argument lists for one procedure in call order, so an empty
            // array means the procedure never ran.
            return sql.Query("select args from master..exec_log where proc = '" + proc + "' order by id").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        private string Flags()
        {
            // Rows are joined in id order, and a NULL flag becomes "" through DBNull.ToString.
            // Four rows with flags "", null, "A", "" read ",,A,".
            return string.Join(",", sql.Query("select PrescFlag from outpdoctor..Presc_Master order by id").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void BatchAtExeTimeBillsRunsStatisticsVoidsPrescriptionsAndBacksUp()
        {
            sql.Exec("create database inpbill");
            sql.WriteCfg(DbHelper.configFileName, "ExeTime=02:30:00", "IsLocal=1", "ChangeSrc=1", "IsCancelPresc=1", "IsBackup=1", "BackUpDays=7");
            string backup = sql.Folder("backup");
            File.WriteAllText(Path.Combine(backup, "old.bak"), "");
            File.SetLastWriteTime(Path.Combine(backup, "old.bak"), DateTime.Now.AddDays(-8));
            File.WriteAllText(Path.Combine(backup, "recent.bak"), "");
            File.SetLastWriteTime(Path.Combine(backup, "recent.bak"), DateTime.Now.AddDays(-6));

            // One second before ExeTime nothing may run.
            Tick("02:29:59");
            Assert.Empty(Calls("Up_BeforeBillBedChargeNew30"));

            Tick("02:30:00");
            // P2's valid_money 320 is under stop_limit 500; P3 has no ward.
            string bed = Assert.Single(Calls("Up_BeforeBillBedChargeNew30"));
            // Only the date part of the bed-charge argument is fixed, so the check uses
            // StartsWith.
            Assert.StartsWith("[\"P1\", 1, \"" + DateTime.Now.ToString("yyyy-MM-dd"), bed);
            // Only X1 is billed. X2 has perform_times equal to bill_times, and X3 belongs to P2,
            // who gets no bed charge.
            Assert.Equal(new[] { "[\"P1\", 1, 1, 1, \"A\", \"X1\", \"换药\", \"1\"]" }, Calls("up_InpPatientOrderBillNEW"));
            Assert.Equal(new[] { "[\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\"]" }, Calls("Up_PerformMiddleStat"));
            // Rows 1 and 2 (empty and NULL flag, dated 2000) become C. Row 3 keeps A, and row 4,
            // dated 2999, stays empty.
            Assert.Equal("C,C,A,", Flags());
            // With BackUpDays=7, the file 8 days old is deleted and the one 6 days old is kept.
            Assert.False(File.Exists(Path.Combine(backup, "old.bak")));
            Assert.True(File.Exists(Path.Combine(backup, "recent.bak")));
            string[] baks = Directory.GetFiles(backup, "*_*.bak").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            // Dropping the last 20 characters strips "_yyyyMMdd_HHmmss.bak" (1+8+1+6+4) and leaves
            // the database name. The ordinal sort puts "MedStat" first because uppercase sorts
            // before lowercase.
            Assert.Equal(new[] { "MedStat", "inpbill", "ordadm", "outpdoctor" }, baks.Select(n => n.Substring(0, n.Length - 20)).ToArray());
            Assert.All(baks, n => Assert.Matches(@"_\d{8}_\d{6}\.bak$", n));
            Assert.True(timer.Enabled);
        }

        [Fact]
        public void StepsTurnedOffInSettingsStayOffAndWithoutIsLocalNoPatientIsSkipped()
        {
            sql.Exec("create database inpbill");
            sql.WriteCfg(DbHelper.configFileName, "ExeTime=02:30:00", "IsLocal=1", "ChangeSrc=1", "IsCancelPresc=1", "IsBackup=1");
            // The first config is loaded and then replaced before the tick. The outcome therefore
            // depends on the file present at tick time, not on values loaded earlier.
            DbHelper.LoadCfg();
            sql.WriteCfg(DbHelper.configFileName, "ExeTime=02:30:00");

            Tick("02:30:00");
            // Two bed-charge and two order calls here, against one each in the first test, where
            // IsLocal=1.
            Assert.Equal(2, Calls("Up_BeforeBillBedChargeNew30").Length);
            Assert.Equal(2, Calls("up_InpPatientOrderBillNEW").Length);
            Assert.Empty(Calls("Up_PerformMiddleStat"));
            Assert.Equal(",,A,", Flags());
            Assert.Empty(Directory.GetFiles(sql.Folder("backup")));
        }

        [Fact]
        public void ATickThatComesLateForExeTimeStillRunsTheBatchOnce()
        {
            sql.Exec("create database inpbill");
            sql.WriteCfg(DbHelper.configFileName, "ExeTime=02:30:00");

            // The tick due in the second 02:30:00 comes at 02:30:01.2.
            Tick("02:29:59.6");
            // Neither tick falls within the second 02:30:00, yet the late one still triggers the
            // batch. The next tick proves it does not run twice.
            Tick("02:30:01.2");
            Assert.Equal(2, Calls("Up_BeforeBillBedChargeNew30").Length);
            Tick("02:30:02.2");
            Assert.Equal(2, Calls("Up_BeforeBillBedChargeNew30").Length);
        }

        [Fact]
        public void ABackupThatTakesLongerThanThirtySecondsIsNotCutOff()
        {
            sql.WriteCfg(DbHelper.configFileName);
            // The stand-in's backup waits while another connection holds the database, here for 35 s.
            SqlConnection writer = new SqlConnection(string.Format("server=127.0.0.1,{0};uid=sa;pwd={1};database=ordadm;Pooling=false", sql.Port, SqlStandIn.Password));
            writer.Open();
            new SqlCommand("begin exclusive transaction", writer).ExecuteNonQuery();
            // The writer connection holds the exclusive transaction for 35 s and is disposed on a
            // background continuation, while BackupDB runs and must still return true. MessageEx
            // supplies the assertion message if it fails.
            System.Threading.Tasks.Task.Delay(35000).ContinueWith(t => writer.Dispose());

            Assert.True(DbHelper.BackupDB("ordadm", Path.Combine(sql.Folder("backup"), "ordadm.bak")), DbHelper.MessageEx);
        }

        [Fact]
        public void FailedStatementsAreReportedAndTheBatchGoesOnAndTheTimerComesBack()
        {
            // BackUpDays=x is not numeric, so the tick must not fail while reading it.
            sql.WriteCfg(DbHelper.configFileName, "ExeTime=02:30:00", "IsBackup=1", "BackUpDays=x");
            DbHelper.LoadCfg();
            Assert.False(DbHelper.ExSqlSql("update nosuchdb..t set a = 1"));
            Assert.Contains("Database 'nosuchdb' does not exist", DbHelper.MessageEx);

            // No database inpbill: every billing call fails, and each patient is still reached.
            Tick("02:30:00");
            Assert.Contains("Database 'inpbill' does not exist", DbHelper.MessageEx);
            string log = File.ReadAllText(Path.Combine(sql.Dir, "local", "log", "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            // Split returning 3 pieces means the order-loop marker appears twice in today's log,
            // although every billing call fails.
            Assert.Equal(3, log.Split(new[] { "循环处理医嘱" }, StringSplitOptions.None).Length);
            Assert.Contains("结束进行划价", log);
            Assert.True(timer.Enabled);
        }

        public void Dispose()
        {
            // The timer is disposed before the helper, which owns the directory and databases.
            timer.Dispose();
            sql.Dispose();
        }
    }
}

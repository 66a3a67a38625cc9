/*
 * Runs a Windows service driven by two System.Timers timers, which OnStart starts after
 * DbHelper.LoadCfg has filled DbHelper's static settings from the XML file. timSyn fires every
 * TransSec seconds and copies the files named by the two MEDIA rows with most hits between a
 * shared or backup folder and LocalLogDir, in the direction set by DbHelper.IsMedstat. The
 * one-second timer runs OnScheduleTick. Once a day after ExeTime, that method bills inpatients
 * through stored procedures, then runs statistics, prescription cancellation and database backups
 * as their flags allow. Settings are re-read on every tick and every connection, and progress goes
 * to a daily log.
 */
using DBUtility;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace BackBill.Service
{
    public partial class BackBillSvc : ServiceBase
    {
        /// <summary>
        /// Copy timer. Its Elapsed events arrive on thread-pool threads and AutoReset is left at
        /// true, so a new timSyn_Elapsed call starts every interval whether or not the previous one
        /// has finished.
        /// </summary>
        private System.Timers.Timer timSyn;
        /// <summary>
        /// One-second schedule timer. OnScheduleTick turns it off for the length of a batch and
        /// back on afterwards.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Snapshot of DbHelper.IsLocal, taken once in OnStart. timSyn_Elapsed reads this snapshot,
        /// so a change to IsLocal in the file alters the copy mode only after a restart.
        /// BackBillProc reads the live DbHelper.IsLocal instead.
        /// </summary>
        private bool IsLocalCpy = false;
        /// <summary>
        /// SignalTime of the previous schedule tick, or MinValue until the first one. Each tick
        /// checks whether ExeTime falls in the span that starts here.
        /// </summary>
        private DateTime lastTick = DateTime.MinValue;

        public BackBillSvc()
        {
            // InitializeComponent only sets ServiceName, which matches the name ProjectInstaller
            // registers.
            InitializeComponent();
        }

        public void main1()
        {
        }

        protected override void OnStart(string[] args)
        {
            WriteLog("启动服务");
            try
            { 
            // With no settings file, LoadCfg returns at once and every setting keeps its default,
            // so iTransSec stays 0 and becomes 30 below. A missing node or a bad number throws
            // instead, and timSyn is then not built.
            DbHelper.LoadCfg();

            timSyn = new System.Timers.Timer();
            int iInterval = DbHelper.iTransSec;
                IsLocalCpy = DbHelper.IsLocal;

                if (iInterval == 0)
                {
                    // Example: TransSec 0 gives 30, so the interval is 30 × 1000 = 30000 ms;
                    // TransSec 5 gives 5000 ms.
                    iInterval = 30;
                }
                timSyn.Interval = iInterval * 1000D;
                timSyn.Elapsed += new System.Timers.ElapsedEventHandler(timSyn_Elapsed);
                timSyn.Enabled = true;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, without ex.Message.
                WriteLog("服务启动发生错误：" + ex.StackTrace);
            }

            // Built outside the try, so the daily batch is still scheduled when loading the
            // settings or building timSyn has thrown.
            timer = new System.Timers.Timer();
            timer.Interval = 1000D; //设置计时器事件间隔执行时间
            timer.Elapsed += new System.Timers.ElapsedEventHandler(OnScheduleTick); //到达时间的时候执行事件；
            timer.AutoReset = true;   //设置是执行一次（false）还是一直执行(true)；
            timer.Enabled = true;     //是否执行System.Timers.Timer.Elapsed事件；

        }

        

        /// <summary>
        /// Runs once a second. The batch fires on the first tick at or past ExeTime since the tick
        /// before, so a tick that drifts past that second or comes late still runs the day's batch,
        /// once. ExeTime must use two-digit fields such as "02:30:00".
        /// </summary>
        public void OnScheduleTick(object source, ElapsedEventArgs e)
        {
           // Re-read every second, so changes to ExeTime and the step flags apply from the next
           // tick. It sits before the try below, so a failed read ends only this tick and leaves
           // the timer running.
           DbHelper.LoadCfg();

            // On the first tick, last is one second before SignalTime, so the first window is one
            // second long. lastTick is moved forward before the check, so the next window starts
            // where this one ends.
            DateTime last = lastTick == DateTime.MinValue ? e.SignalTime.AddSeconds(-1) : lastTick;
            lastTick = e.SignalTime;
            TimeSpan exeAt;
            // Stays MaxValue when ExeTime does not parse, so an empty or malformed ExeTime means
            // the batch never runs.
            DateTime due = DateTime.MaxValue;
            if (TimeSpan.TryParseExact(DbHelper.Exetime, @"hh\:mm\:ss", null, out exeAt))
            {
                // due becomes the first ExeTime strictly after last. Example with ExeTime
                // 02:30:00: last at 02:29:59.8 gives due today at 02:30:00. Last at 02:30:00.8
                // also gives today at 02:30:00, but that is not after last, so due moves to
                // tomorrow.
                due = last.Date.Add(exeAt);
                if (due <= last)
                {
                    due = due.AddDays(1);
                }
            }

            // Fires when due lies in (last, SignalTime]. Continuing the example, a tick at
            // 02:30:00.8 that follows one at 02:29:59.8 runs the batch, and the next tick finds
            // due a day ahead.
            if (due <= e.SignalTime)
            {
                // The sender is the one-second timer that OnStart attaches this handler to.
                System.Timers.Timer t = (System.Timers.Timer)source;
                try
                {
                    // Ticks stop while the batch runs and resume when it ends, even after a step
                    // has failed.
                    t.Enabled = false;
                    WriteLog("开始进行划价");
                    // BackBillProc, BackUpDatabase and CancelPresc catch and log their own errors,
                    // so a failure in one of them still lets the later steps run. Medstat has no
                    // try of its own. An exception from it, such as a failed connection open,
                    // skips cancellation and backup and lands in the catch below.
                    BackBillProc();
                    WriteLog("结束进行划价");
                    if (DbHelper.IsMedstat)
                    {
                        WriteLog("开始后台统计");
                        Medstat();
                        WriteLog("结束后台统计");
                    }

                    if (DbHelper.IsCancelPresc)
                    {
                        WriteLog("作废处方开始");
                        CancelPresc();
                        WriteLog("作废处方结束");
                    }
                    
                    if (DbHelper.IsBackData)
                    {
                        WriteLog("备份数据库开始,路径："+DbHelper.BackPath);
                        // BackDays must parse as an integer. An empty or non-numeric BackUpDays
                        // throws FormatException here and skips the backup.
                        BackUpDatabase(DbHelper.BackPath + "\\", Int32.Parse(DbHelper.BackDays));
                        WriteLog("备份数据库结束!");
                    }


                }
                catch (Exception ex)
                {
                    // Only ex.Message reaches the log here, not the stack trace.
                    WriteLog(ex.Message);
                }
                finally
                {
                    t.Enabled = true;
                }

            }

        }

        /// <summary>
        /// Bills each patient in a ward whose action is not 'F', ordered by bed_no descending. For
        /// each patient it runs the bed-charge procedure with the current time. It then runs the
        /// order-billing procedure once per order that is billable (billing_attr 1), performed
        /// (perform_status 'A') more times than billed, and whose status is neither 1 nor 4.
        /// ExSqlSql turns SQL errors into a false return, so a failed procedure does not stop the
        /// loop. A failed query or connection throws and ends the whole run in the catch.
        /// </summary>
        public void BackBillProc()
        {
            try
            {
                WriteLog("开始划价BackBillProc！");
                double dLeastMoney = 0.00;
                string sSql = "Select * from hiscomm.dbo.hospital_config";

                // IsLocal also switches on the balance floor. With no hospital_config row,
                // dLeastMoney stays 0.00, so only patients with a negative valid_money are
                // skipped.
                if (DbHelper.IsLocal)
                {
                    WriteLog("设置了低于限制金额停止划价");
                    DataSet dsHospital = DbHelper.reSqlDs(sSql);
                    if (dsHospital.Tables[0] != null && dsHospital.Tables[0].Rows.Count > 0)
                    {
                        WriteLog("设置了低于限制金额停止划价，金额："+dsHospital.Tables[0].Rows[0]["stop_limit"].ToString());
                        // Example: a stop_limit of 500 skips a patient whose valid_money is 320.5
                        // and bills one with 500. A null stop_limit gives an empty string, which
                        // double.Parse rejects, ending the run in the catch.
                        dLeastMoney = double.Parse(dsHospital.Tables[0].Rows[0]["stop_limit"].ToString());
                    }
                }

                WriteLog("开始循环查询病人！");

                sSql = "Select patient_id,visit_id,valid_money from inpadm.dbo.pats_in_hospital where ward_code <>'' and action <>'F' order by bed_no desc ";
                DataSet dsPats = DbHelper.reSqlDs(sSql);
                if (dsPats.Tables[0] != null && dsPats.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow drPat in dsPats.Tables[0].Rows)
                    {

                        // Without IsLocal no patient is skipped, not even one with a negative
                        // balance. The && also keeps double.Parse from running, so a null
                        // valid_money throws only when IsLocal is on.
                        if (DbHelper.IsLocal && double.Parse(drPat["valid_money"].ToString()) < dLeastMoney)
                        {
                            WriteLog("【" + drPat["patient_id"].ToString() + "】病人费用低于警戒线！！！");
                            continue;
                        }

                        //划价床位费
                        WriteLog("划价床位费");
                        // billTime is sent as a "yyyy-MM-dd HH:mm:ss" string taken separately for
                        // each patient, so patients billed in one run get slightly different
                        // times.
                        sSql = "exec inpbill.dbo.Up_BeforeBillBedChargeNew30 @patientId, @visitId, @billTime";
                        // The bool result is not checked. A failure leaves its text only in
                        // DbHelper.MessageEx.
                        DbHelper.ExSqlSql(sSql,
                            new SqlParameter("@patientId", drPat["patient_id"].ToString()),
                            new SqlParameter("@visitId", drPat["visit_id"]),
                            new SqlParameter("@billTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                        WriteLog("循环处理医嘱");

                        //循环处理医嘱
                        string sqlOrd = "Select Patient_Id,Visit_id,Order_No,Order_Sub_No,Order_Class,App_No,Order_Text " +
                                        " from ordadm.dbo.orders " +
                                        " where   order_status <> 1 and order_status <> 4 and " +
                                        "   perform_times > bill_times and billing_attr = 1 and perform_status ='A' " +
                                        "   and patient_id = @patientId and Visit_Id = @visitId";
                        DataSet dsOrd = DbHelper.reSqlDs(sqlOrd,
                            new SqlParameter("@patientId", drPat["patient_id"].ToString()),
                            new SqlParameter("@visitId", drPat["visit_id"]));
                        // An order query that matches nothing gives an empty table, and that
                        // patient gets only the bed charge.
                        if (dsOrd != null && dsOrd.Tables[0]!= null)
                        {
                            foreach (DataRow drOrd in dsOrd.Tables[0].Rows)
                            {
                                // The last argument is the literal '1' for every order. Patient id
                                // and the text columns are sent as strings; visit id and order
                                // numbers are sent as their raw column values.
                                sSql = "exec inpbill.dbo.up_InpPatientOrderBillNEW @patientId, @visitId, @orderNo, @orderSubNo, @orderClass, @appNo, @orderText, '1'";
                                DbHelper.ExSqlSql(sSql,
                                    new SqlParameter("@patientId", drPat["patient_id"].ToString()),
                                    new SqlParameter("@visitId", drPat["visit_id"]),
                                    new SqlParameter("@orderNo", drOrd["order_no"]),
                                    new SqlParameter("@orderSubNo", drOrd["order_sub_no"]),
                                    new SqlParameter("@orderClass", drOrd["order_class"].ToString()),
                                    new SqlParameter("@appNo", drOrd["app_no"].ToString()),
                                    new SqlParameter("@orderText", drOrd["order_text"].ToString()));
                            }
                        }
                        
                    }

                }
            }

            catch (Exception ex)
            {
                // DbHelper.MessageEx holds the last SQL error recorded by DbHelper and nothing
                // clears it, so the logged text may include an older failure alongside this
                // exception.
                string msg1 = "";
                if (!string.IsNullOrWhiteSpace(DbHelper.MessageEx))
                {
                    msg1 = DbHelper.MessageEx + "\r\n后台划价执行发生错误：" + ex.Message + ex.StackTrace;
                }
                else
                {
                    msg1 = DbHelper.MessageEx + "\r\n后台划价执行发生错误：" + ex.Message + ex.StackTrace;
                }
                WriteLog(msg1);

            }
        }

        //后台统计
        private void Medstat()
        {
            // Runs the statistics procedure for today's date, written inline as a 'yyyy-MM-dd'
            // literal. This ExSqlSql overload keeps the default 30-second command timeout, not the
            // parameter overload's 3600 s.
            string sql = @"exec MedStat.dbo.Up_PerformMiddleStat  '" + System.DateTime.Now.ToString("yyyy-MM-dd") + "'";
            DbHelper.ExSqlSql(sql);
        }

        //备份数据库
        private void BackUpDatabase(string path, int backDay)
        {
            // Runs before the try, so a failed database list propagates to OnScheduleTick, and
            // neither pruning nor backups happen.
            string sql = " SELECT * FROM master..sysdatabases where DBid>6";
            DataSet ds = DbHelper.reSqlDs(sql);
            string dbName = "";
            string dbFileName = "";
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Prunes before backing up: each .bak created more than backDay days before now is
                // deleted. Example: backDay 7 on a run at 02:30 deletes files created before 02:30
                // seven days earlier. backDay 0 deletes every earlier .bak.
                foreach (string files in Directory.GetFiles(path, "*.bak"))
                {
                    if (File.GetCreationTime(files) < DateTime.Now.AddDays(-backDay))
                    {
                        File.Delete(files);
                    }
                }

                if (ds != null && ds.Tables[0] != null)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        dbName = dr["name"].ToString();
                        // Each file is named database name + "_yyyyMMdd_HHmmss.bak", stamped with
                        // the start of its own backup, so several databases in one run get
                        // distinct names.
                        dbFileName = path + "\\" + dbName + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + @".bak";
                        WriteLog("开始备份数据库:" + dbName);
                        // A failed backup returns false, which is not checked, so the loop moves
                        // on to the next database. The error text is kept only in
                        // DbHelper.MessageEx.
                        DbHelper.BackupDB(dbName, dbFileName);    //备份
                    }
                }
            }
            catch (Exception ex)
            {
                // As in BackBillProc, MessageEx may carry an earlier SQL error.
                string msg1 = "";
                if (!string.IsNullOrWhiteSpace(DbHelper.MessageEx))
                {
                    msg1 = DbHelper.MessageEx + "\r\n 备份数据库发生错误：" + ex.Message + ex.StackTrace;
                }
                else
                {
                    msg1 = DbHelper.MessageEx + "\r\n备份数据库发生错误：" + ex.Message + ex.StackTrace;
                }
                WriteLog(msg1);

            }
        }

        //作废处方
        private void CancelPresc()
        {
            try
            {
                // Marks with 'C' every prescription whose PrescFlag is null or empty and whose
                // visit_date is before the database server's current time from getdate(). SQL
                // errors come back as a false return from ExSqlSql. What reaches this catch comes
                // from outside the command, such as opening the connection.
                string sql =
                    "update  outpdoctor..Presc_Master set PrescFlag='C' where  (PrescFlag is null or PrescFlag ='') and visit_date<getdate()";
                DbHelper.ExSqlSql(sql);
            }
            catch (Exception ex)
            {
                string msg1 = "";
                if (!string.IsNullOrWhiteSpace(DbHelper.MessageEx))
                {
                    msg1 = DbHelper.MessageEx + "\r\n 作废处方发生错误：" + ex.Message + ex.StackTrace;
                }
                else
                {
                    msg1 = "\r\n 作废处方发生错误：" + ex.Message + ex.StackTrace;
                }
                WriteLog(msg1);

            }
        }

        /// <summary>
        /// 定时执行
        /// </summary>
        /// <param name="interval">执行间隔时间,单位为毫秒</param>
        /// <param name="action">执行的方法</param>
        public static void SetTimeout(double interval, Action action)
        {
            // Runs the action once after interval ms on a thread-pool thread. The handler disables
            // the timer before invoking the action, so the default AutoReset of true does not
            // repeat it.
            var timer = new Timer(interval);
            timer.Elapsed += (sender, e) =>
            {
                timer.Enabled = false;
                action.Invoke();
            };
            timer.Enabled = true;
        }

        /// <summary>
        /// 写LOG
        /// </summary>
        /// <param name="readme"></param>
        public void writestr(string readme)
        {
            // File.Exists is false for a folder, so CreateDirectory runs on every call. It does
            // nothing when the folder already exists.
            if (!File.Exists(@"c:\backbilllog\"))
                Directory.CreateDirectory(@"c:\backbilllog\"); //默认创建文件夹
            string[] files = Directory.GetFiles(@"c:\backbilllog\");//日志文件异常清理
            foreach (string files_point in files)
            {
                // Takes the text after the last dot. Only a lowercase "txt" matches, and those log
                // files are deleted when their creation time is more than one month old, before
                // each write.
                string aa = files_point.Substring(files_point.LastIndexOf('.') + 1);//文件类型名
                if (aa == "txt")
                {
                    if (File.GetCreationTime(files_point) < DateTime.Now.AddMonths(-1))//日志存储最长周期
                    {
                        File.Delete(files_point);//删除文件
                    }
                }
            }
            // Appends to one file per day, named yyyyMMdd_Log.txt, and creates it if absent.
            StreamWriter sw = new StreamWriter(@"c:\backbilllog\" + DateTime.Now.ToString("yyyyMMdd") + @"_Log.txt", true);
            sw.Write("\r\n事件：" + readme + "\r\n操作时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.Close();
        }

        /// <summary>
        /// Copies one file for each of the two MEDIA names with the most hits. With ChangeSrc off
        /// (IsMedstat false), files go to LocalLogDir from the share, or from BackPath when IsLocal
        /// was set at start. With ChangeSrc on, they go the other way. Both copy paths skip a file
        /// whose target already exists. The query runs outside any try, so a failure there ends
        /// this call with no entry from this method.
        /// </summary>
        private void timSyn_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // One stopwatch is restarted for each file, so each logged time covers a single copy.
            Stopwatch stopwatch = new Stopwatch();

            DataSet ds_media = DbHelper.reSqlDs("select top 2 media_name from MEDIA order by hits desc");
            WriteLog("读取数据库");
            foreach (DataRow row in ds_media.Tables[0].Rows)
            {

                string media_name = row["media_name"].ToString();
                // Reloads settings for each file, so share and folder paths follow edits to the
                // file. The copy mode still comes from IsLocalCpy.
                DbHelper.LoadCfg();
                if (!IsLocalCpy)
                {
                    stopwatch.Restart();
                    WriteLog("开始测试角色模拟");
                    string shareMedia = DbHelper.ShareDir + @"\" + media_name;
                    string localMedia = DbHelper.LocalLogDir + @"\" + media_name;
                    if (!DbHelper.IsMedstat)
                    {
                        // Runs the copy under the share account's network credentials through
                        // RoleCpy.CopyAsUser.
                        RoleCpy.RoleCpy.CopyAsUser(DbHelper.ShareUid, DbHelper.ShareWorkGroup, DbHelper.SharePwd, shareMedia, localMedia);
                    }
                    else
                    {
                        RoleCpy.RoleCpy.CopyAsUser(DbHelper.ShareUid, DbHelper.ShareWorkGroup, DbHelper.SharePwd, localMedia, shareMedia);
                    }
                    WriteLog("结束测试角色模拟");
                    stopwatch.Stop();
                    WriteLog(string.Format("角色模拟耗时{0}豪秒。", stopwatch.ElapsedMilliseconds));

                }

                else
                {
                    //本地局域网拷贝
                    stopwatch.Restart();
                    WriteLog("开始本地拷贝");
                    string shareMedia = DbHelper.BackPath + @"\" +media_name;
                    string localMedia = DbHelper.LocalLogDir + @"\" + media_name;
                    if (!DbHelper.IsMedstat)
                    {
                        LocalCpy(shareMedia, localMedia);
                    }
                    else
                    {
                        LocalCpy(localMedia, shareMedia);
                    }
                    WriteLog("结束本地拷贝");
                    stopwatch.Stop();
                    WriteLog(string.Format("本地拷贝耗时{0}豪秒。", stopwatch.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Copies source to desc only when desc does not exist, so an existing target is never
        /// overwritten. Any error, such as a missing source, is logged and not rethrown.
        /// </summary>
        public static void LocalCpy(string source,string desc)
        { 
            try
            {
                if (!File.Exists(desc))
                {
                    File.Copy(source, desc);
                    WriteLog(string.Format("源目录：{0};目标目录：{1}",source,desc));
                }
                else
                {
                    WriteLog(string.Format("目标文件{0}已经存在！",desc));
                }
            }
            catch (Exception ex)
            {
                WriteLog("本地拷贝文件失败！原因："+ex.Message);

            }


        }

        protected override void OnStop()
        {
            // timSyn is not made when loading the settings in OnStart threw.
            if (timSyn != null)
            {
                timSyn.Enabled = false;
            }
            timer.Enabled = false;
        }


        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteLog(string msg)
        {
            // Writes to LocalLogDir\log, one file per day named log_yyyyMMdd.txt. This is a
            // different file from DbHelper.WriteLog's, which uses the program folder.
            string dir = DbHelper.LocalLogDir + @"\log\";
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            string sFileName = DateTime.Now.ToString("yyyyMMdd");
            dir = dir + @"\log_" + sFileName + ".txt";
            
            
            StreamWriter sw = null;
            // A new StreamWriter creates the day's file. An existing file is opened for appending,
            // so earlier entries are kept.
            if (!System.IO.File.Exists(dir))
            {
                sw = new System.IO.StreamWriter(dir);
            }
            else
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(dir);
                sw = fi.AppendText();
            }
            msg = "**********************************************************\r\n" + msg; 
            // Each entry starts with the time ("02:30:00"), two spaces and a line of asterisks,
            // with the message on the next line. WriteLine adds one more line break after the
            // trailing "\r\n", which leaves a blank line between entries.
            msg = DateTime.Now.ToString("HH:mm:ss") + "  " + msg + "\r\n";
            sw.WriteLine(msg);
            sw.Close();
        }
    }
}

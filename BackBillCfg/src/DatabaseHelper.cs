/*
 * Holds settings read from an XML file beside the executable and runs SQL Server commands and
 * queries with them. Each connection comes from GetSqlCnn, which rereads the file through LoadCfg
 * and builds the connection string from decrypted values, so edits to the file apply on the next
 * call. The settings live in public static fields shared by the whole process. ExSqlSql and Exec
 * report failure by returning false and leaving the error text in MessageEx. WriteLog appends
 * timestamped entries to a daily text file in a log folder beside the executable.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using DBUtility;


public class DatabaseHelper
{
    #region 变量区
    public static string strEncrypt = "mireza2612693985";    //  数据库加密串
    /// <summary>
    /// Holds the error text of the latest failed ExSqlSql or Exec call; success does not clear it,
    /// so read it only after a false return.
    /// </summary>
    public static string MessageEx = ""; 		//异常返回值
    public static string SqlHost = "";
    public static string SqlUid = "";
    public static string SqlPwd = "";
    public static string SqlDbname = "";
    public static string MsqlCnnstr = "";
    public static string ShareDir = "";
    public static string ShareUid = "";
    public static string SharePwd = "";
    public static string LocalLogDir = "";
    public static string BackPath = "";
    public static string ShareWorkGroup = "";
    public static string Exetime = "";
    public static string Exetime2 = "";
    public static bool IsLocal = false;
    /// <summary>
    /// Resolved against the folder the executable starts from, not the current working directory.
    /// </summary>
    public static string configFileName = Application.StartupPath + @"\BackBillcfg.xml";
    public static int iTransSec = 0;
    public static bool IsMedstat = false; // 互联网挂号转统计
    public static bool IsCancelPresc = false; // 处方执行退药更新
    public static bool IsBackData = false; // 备份数据
    public static string BackDays = ""; // 备份保存数据的天数

    #endregion
    public DatabaseHelper()
    {
    }
    #region 数据库操作

    /// <summary>
    /// Returns an unopened connection that the caller must open and dispose; the configuration file
    /// is read again on every call.
    /// </summary>
    public static SqlConnection GetSqlCnn()
    {
        LoadCfg();

        SqlConnection cnn = new SqlConnection(MsqlCnnstr);
        return cnn;
    }

    public static void LoadCfg()
    {
        XmlDocument xd = new XmlDocument();
        // Without the file every field keeps its current value, which on first use is an empty
        // connection string, so the failure shows up later when a connection is opened.
        if (!File.Exists(configFileName))
        {
            return;
        }


        xd.Load(configFileName);
        // Nodes read without a null check are required: a missing one makes InnerText throw, and
        // fields already set from this file keep their new values.
        ShareDir = xd.SelectSingleNode("//DBServerInformation//sharedir").InnerText;
        SharePwd = xd.SelectSingleNode("//DBServerInformation//sharepwd").InnerText;

        ShareWorkGroup=xd.SelectSingleNode("//DBServerInformation//workgroup").InnerText;
        Exetime = xd.SelectSingleNode("//DBServerInformation//ExeTime").InnerText;

        Exetime2 = xd.SelectSingleNode("//DBServerInformation//ExeTime2").InnerText;

        // TransSec must hold an integer, or Parse throws.
        iTransSec = Int32.Parse(xd.SelectSingleNode("//DBServerInformation//TransSec").InnerText);

        IsLocal = false;
        // Only the exact text "1" turns a flag on; "true" or " 1" leaves it false.
        if (xd.SelectSingleNode("//DBServerInformation//IsLocal").InnerText == "1")
        {
            IsLocal = true;
        }

        BackPath = xd.SelectSingleNode("//DBServerInformation//BackUpDir").InnerText;

        // ChangeSrc, IsBackup, BackUpDays and IsCancelPresc are optional, and each flag stays
        // false when its node is absent.
        XmlNode xn = xd.SelectSingleNode("//DBServerInformation//ChangeSrc");
        IsMedstat = false;
        if (xn != null)
        {
            if (xd.SelectSingleNode("//DBServerInformation//ChangeSrc").InnerText == "1")
            {
                IsMedstat = true;
            }
        }
        // 备份数据
        xn = xd.SelectSingleNode("//DBServerInformation//IsBackup");
        IsBackData = false;
        if (xn != null)
        {
            if (xd.SelectSingleNode("//DBServerInformation//IsBackup").InnerText == "1")
            {
                IsBackData = true;
            }
        }
        // BackDays is not reset first, so a missing node keeps the value from an earlier load.
        xn = xd.SelectSingleNode("//DBServerInformation//BackUpDays");
        if (xn != null)
        {
            BackDays = xn.InnerText;
        }

        xn = xd.SelectSingleNode("//DBServerInformation//IsCancelPresc");
        IsCancelPresc = false;
        if (xn != null)
        {
            if (xd.SelectSingleNode("//DBServerInformation//IsCancelPresc").InnerText == "1")
            {
                IsCancelPresc = true;
            }
        }

        // Passwords go through Decrypt only when non-empty, so an empty password stays empty.
        // Server, user and database names are always decrypted and must be hex ciphertext.
        if (SharePwd.Length > 0)
        {
            SharePwd = DESEncrypt.Decrypt(SharePwd);
        }


        ShareUid = xd.SelectSingleNode("//DBServerInformation//shareuid").InnerText;
        LocalLogDir = xd.SelectSingleNode("//DBServerInformation//LocalLogDir").InnerText;
        SqlHost = DESEncrypt.Decrypt(xd.SelectSingleNode("//DBServerInformation//SQLServer//ServerName").InnerText);
        SqlUid = DESEncrypt.Decrypt(xd.SelectSingleNode("//DBServerInformation//SQLServer//UserName").InnerText);
        SqlPwd = xd.SelectSingleNode("//DBServerInformation//SQLServer//Password").InnerText;
        if (SqlPwd.Length > 0)
            SqlPwd = DESEncrypt.Decrypt(xd.SelectSingleNode("//DBServerInformation//SQLServer//Password").InnerText);
        SqlDbname = DESEncrypt.Decrypt(xd.SelectSingleNode("//DBServerInformation//SQLServer//DataBase").InnerText);

        // Connect Timeout is in seconds, so 18000 allows up to five hours to connect.
        MsqlCnnstr = string.Format(@"server={0};uid={1}; pwd={2};database={3};Connect Timeout=18000;App=BackBill", SqlHost, SqlUid, SqlPwd, SqlDbname);
    }
    #region	备份数据库到文件
    public static bool BackupDB(string databaseName, string filename)
    {
        // Escapes the name for a bracketed identifier and the path for a quoted literal, so
        // database a]b and path D:\x's.bak become [a]]b] and 'D:\x''s.bak'. A null argument
        // becomes empty, and SQL Server resolves the path on its own machine.
        string strCommand = @"backup database [" + (databaseName ?? "").Replace("]", "]]") + "] to disk = '" + (filename ?? "").Replace("'", "''") + "'";
        return DatabaseHelper.ExSqlSql(strCommand);
    }
	#endregion
	
    public static bool ExSqlSql(string P_str_cmdtxt)
    {
        SqlConnection conn1 = DatabaseHelper.GetSqlCnn();
        // Open runs outside the try, so a connection failure throws to the caller instead of
        // returning false.
        conn1.Open();

        SqlCommand cmd = new SqlCommand(P_str_cmdtxt, conn1);
        // One hour, in seconds, instead of the 30-second default.
        cmd.CommandTimeout = 3600;

        try
        {
            cmd.ExecuteNonQuery();
            return true;
        }
        catch (Exception ex)
        {
            // Keeps the stack trace too, while Exec stores only the message.
            MessageEx = ex.Message + "\r\n" + ex.StackTrace;
            return false;
        }
        finally
        {
            // Disposing closes the connection whether or not the command succeeded.
            conn1.Dispose();
        }
    }

    public static DataSet reSqlDs(string P_str_cmdtxt)
    {
        SqlConnection conn1 = DatabaseHelper.GetSqlCnn();
        SqlDataAdapter da1 = new SqlDataAdapter(P_str_cmdtxt, conn1);
        da1.SelectCommand.CommandTimeout = 3600;
        DataSet ds1 = new DataSet();
        // The connection starts closed, so Fill opens and closes it itself; each result set
        // becomes one table.
        da1.Fill(ds1);
        conn1.Dispose();
        return ds1;
    }
    /// <summary>
    /// 查询是否存在记录
    /// </summary>
    public static bool ExitsRecord(string P_str_cmdtxt)
    {
        SqlConnection conn1 = DatabaseHelper.GetSqlCnn();
        SqlDataAdapter da1 = new SqlDataAdapter(P_str_cmdtxt, conn1);
        da1.SelectCommand.CommandTimeout = 3600;
        DataSet ds1 = new DataSet();
        da1.Fill(ds1);
        // True when the first result set has at least one row. A statement that returns no result
        // set leaves Tables empty, and Tables[0] then throws.
        if (ds1.Tables[0].Rows.Count > 0)
        {
            conn1.Dispose();
            return true;
        }
        conn1.Dispose();
        return false;
    }

    public static DataTableCollection GetTables(DataSet Ds)
    {
        return Ds.Tables;
    }

    /// <summary>
    /// Unlike the others this is an instance method. It sets no CommandTimeout, so the 30-second
    /// default applies, and MessageEx gets only the message.
    /// </summary>
    public bool Exec(string sql)
    {
        SqlConnection conn1 = DatabaseHelper.GetSqlCnn();
        conn1.Open();

        SqlCommand cmd = new SqlCommand(sql, conn1);

        try
        {
            cmd.ExecuteNonQuery();
            return true;
        }
        catch (Exception ex)
        {
            MessageEx = ex.Message;
            return false;
        }
        finally
        {
            conn1.Dispose();
        }
    }

    /// <summary>
    /// 记录日志
    /// </summary>
    public static void WriteLog(string msg)
    {
        string AppstartPath;
        AppstartPath = System.Windows.Forms.Application.StartupPath + @"\log";
        if (!System.IO.Directory.Exists(AppstartPath))
        {
            System.IO.Directory.CreateDirectory(AppstartPath);
        }

        string now;
        System.IO.StreamWriter sw;
        System.IO.FileInfo finfo;
        now = DateTime.Now.ToString("yyyyMMdd");
        // One file per day, named from the yyyyMMdd form of the date, so all of a day's entries
        // collect in the same file.
        AppstartPath = AppstartPath + @"\log_" + now + ".txt";

        sw = null;
        if (!System.IO.File.Exists(AppstartPath))
        {
            sw = new System.IO.StreamWriter(AppstartPath);
        }
        else
        {
            finfo = new System.IO.FileInfo(AppstartPath);
            sw = finfo.AppendText();
        }

        msg = "**********************************************************\r\n" + msg + "\n\r";
        // The time is prepended after the separator was added, so each entry starts with the time
        // followed by the asterisk line.
        msg = DateTime.Now.ToString("HH:mm:ss  ") + msg + "\n\r";

        sw.WriteLine(msg);
        // Closing flushes the entry and releases the file so the next call can append.
        sw.Close();
    }
    #endregion
}

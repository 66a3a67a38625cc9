/*
 * Holds the program's settings and its database access in static members. LoadCfg reads
 * BackBillcfg.xml from the program folder into static fields, decrypting through DESEncrypt the
 * SQL Server name, user and database, and the passwords when they are present. It then builds
 * MsqlCnnstr from them. GetSqlCnn calls LoadCfg before every connection, so each query runs
 * against the settings currently in the file. ExSqlSql and Exec turn command errors into a false
 * return and store the text in MessageEx, while reSqlDs and ExitsRecord let exceptions through.
 * Every field is shared by all callers, including the service's timer threads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DBUtility;

public class DbHelper
{
   
    /// <summary>
    /// Last error text, set by ExSqlSql or Exec. Each failure overwrites it, and nothing here
    /// clears it.
    /// </summary>
    public static  string  MessageEx = "", SqlHost = "", SqlUid = ""; 
    public static string SqlPwd = "", SqlDbname = "";
    /// <summary>
    /// Built by LoadCfg from the four decrypted SQL settings.
    /// </summary>
    public static string MsqlCnnstr = "";//*****数据库连接字符串

    //连接他人共享文件夹
    public static string ShareDir = "", ShareUid = "",SharePwd = "";//右键共享的文件夹

    public static string LocalLogDir = "";//本机存放数据文件夹

    /// <summary>
    /// Fixed when the class is first used: BackBillcfg.xml in the program folder.
    /// </summary>
    public static string configFileName = Application.StartupPath + @"\BackBillcfg.xml";//配置文件
    public static string strEncrypt = "";
    public static string BackPath = "";

    public static string ShareWorkGroup = "";
    /// <summary>
    /// Copy interval in seconds, read from TransSec; 0 until loaded.
    /// </summary>
    public static int iTransSec = 0;

    public static bool IsLocal =false; //本地局域网拷贝，不使用角色模拟
    /// <summary>
    /// Daily batch time from ExeTime, which OnScheduleTick reads as hh:mm:ss.
    /// </summary>
    public static string Exetime = "";

    public static string Exetime2 = "";

    /// <summary>
    /// Set from the ChangeSrc node. It serves both as the statistics flag and as the choice of copy
    /// direction.
    /// </summary>
    public static bool IsMedstat = false;

    public static bool IsCancelPresc = false;

    public static bool IsBackData = false;
    /// <summary>
    /// Kept as text from BackUpDays; the caller parses it as a day count.
    /// </summary>
    public static string BackDays = "";

    
    public DbHelper()
    {
    }
    /// <summary>
    /// 连接SQL数据库
    /// </summary>
    /// <returns></returns>
    public static SqlConnection GetSqlCnn()
    {
        // Re-reads the settings file on every call, so each connection costs a file read. A
        // missing file keeps the previous values.
        LoadCfg();
        SqlConnection cnn = new SqlConnection(MsqlCnnstr);
        return cnn;
    }

    /// <summary>
    /// 加载配置文件
    /// </summary>
    public static void LoadCfg()
    {
        XmlDocument cfgXml = new XmlDocument();
        // With no file the method returns and every field keeps its current value, which are the
        // defaults until a load succeeds.
        if (!File.Exists(configFileName)) return;
        cfgXml.Load(configFileName);

            // Nodes are matched anywhere under DBServerInformation. ChangeSrc, IsBackup and
            // IsCancelPresc are null-checked; every other node read here must exist. A missing one
            // makes InnerText throw NullReferenceException partway through, leaving the fields
            // read before it updated and the rest at their old values.
            ShareDir = cfgXml.SelectSingleNode("//DBServerInformation//sharedir").InnerText;
            SharePwd = cfgXml.SelectSingleNode("//DBServerInformation//sharepwd").InnerText;
            ShareWorkGroup = cfgXml.SelectSingleNode("//DBServerInformation//workgroup").InnerText;
            // Int32.Parse throws FormatException for an empty or non-numeric TransSec.
            iTransSec = Int32.Parse(cfgXml.SelectSingleNode("//DBServerInformation//TransSec").InnerText);

            Exetime = cfgXml.SelectSingleNode("//DBServerInformation//ExeTime").InnerText;
            Exetime2 = cfgXml.SelectSingleNode("//DBServerInformation//ExeTime2").InnerText;

            // Each flag is set from the file on every load: absent, or not "1", is off.
            IsLocal = false;
            // Only the exact text "1" turns a flag on; " 1" or "true" leaves it off.
            if (cfgXml.SelectSingleNode("//DBServerInformation//IsLocal").InnerText == "1")
            {
                IsLocal = true;
            }

            BackPath = cfgXml.SelectSingleNode("//DBServerInformation//BackUpDir").InnerText;

            XmlNode node = cfgXml.SelectSingleNode("//DBServerInformation//ChangeSrc");
            IsMedstat = false;
            if (node != null)
            {
                if (cfgXml.SelectSingleNode("//DBServerInformation//ChangeSrc").InnerText == "1")
                {
                    IsMedstat = true;
                }
            }

            node = cfgXml.SelectSingleNode("//DBServerInformation//IsBackup");
            IsBackData = false;
            if (node != null)
            {
                //备份数据库
                if (cfgXml.SelectSingleNode("//DBServerInformation//IsBackup").InnerText == "1")
                {
                    IsBackData = true;
                }
            }


            BackDays= cfgXml.SelectSingleNode("//DBServerInformation//BackUpDays").InnerText;

            node = cfgXml.SelectSingleNode("//DBServerInformation//IsCancelPresc");
            IsCancelPresc = false;
            if (node != null)
            { 
                //作废处方
                if (cfgXml.SelectSingleNode("//DBServerInformation//IsCancelPresc").InnerText == "1")
                {
                    IsCancelPresc = true;
                }
            }

            // The share password is stored encrypted and is decrypted only when non-empty. The
            // share user name is read as plain text.
            if (SharePwd.Length>0)
            { 
            SharePwd = DBUtility.DESEncrypt.Decrypt(SharePwd);
            } 

            ShareUid = cfgXml.SelectSingleNode("//DBServerInformation//shareuid").InnerText;
           
            LocalLogDir =cfgXml.SelectSingleNode("//DBServerInformation//LocalLogDir").InnerText;


            // Server name, user name and database are always decrypted, so they must be hex text
            // produced by DESEncrypt.Encrypt.
            SqlHost = DBUtility.DESEncrypt.Decrypt(cfgXml.SelectSingleNode("//DBServerInformation//SQLServer//ServerName").InnerText);

            
            SqlUid =DBUtility.DESEncrypt.Decrypt(cfgXml.SelectSingleNode("//DBServerInformation//SQLServer//UserName").InnerText);
           
            SqlPwd = cfgXml.SelectSingleNode("//DBServerInformation//SQLServer//Password").InnerText;

             // The SQL password is decrypted only when non-empty, so an empty password stays
             // empty.
             if (SqlPwd.Length>0)
               {
                SqlPwd = DBUtility.DESEncrypt.Decrypt(cfgXml.SelectSingleNode("//DBServerInformation//SQLServer//Password").InnerText);
               }
          
               SqlDbname = DBUtility.DESEncrypt.Decrypt(cfgXml.SelectSingleNode("//DBServerInformation//SQLServer//DataBase").InnerText);

            // Connect Timeout is in seconds, 18000 here. App sets the application name that SQL
            // Server shows for the session.
            MsqlCnnstr = string.Format("server={0};uid={1}; pwd={2};database={3};Connect Timeout=18000;App=BackBill",
                             SqlHost, SqlUid, SqlPwd, SqlDbname);

    }
     
    /// <summary>
    /// 备份数据库
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="filename"></param>

    public static bool BackupDB(string databaseName, string filename)
    {
        // BACKUP DATABASE accepts variables for both the database name and the disk path, so both
        // are sent as parameters. The parameter overload of ExSqlSql gives the backup up to 3600 s
        // and returns false on failure.
        string strSql = "backup database @databaseName to disk = @filename";
        return ExSqlSql(strSql, new SqlParameter("@databaseName", databaseName), new SqlParameter("@filename", filename));

    }
    
  


    /// <summary>
    /// 执行SQl语句
    /// </summary>
    /// <param name="P_str_cmdtxt"></param>
    public static bool ExSqlSql(string P_str_cmdtxt)
    {

        // A failed Open throws to the caller instead of returning false. Only errors raised while
        // running the command become false plus MessageEx.
        SqlConnection Cnn = GetSqlCnn();
        Cnn.Open();

        // This overload leaves CommandTimeout at the default 30 s.
        SqlCommand comm = new SqlCommand(P_str_cmdtxt, Cnn);
        try
        {
            comm.ExecuteNonQuery();
            return true;
        }

        catch (Exception e)
        {
            MessageEx = e.Message + "\r\n" + e.StackTrace;
            return false;
        }

        finally
        {
            Cnn.Dispose();
        }
    }

    /// <summary>
    /// 执行带参数的SQl语句
    /// </summary>
    /// <param name="P_str_cmdtxt"></param>
    /// <param name="parameters"></param>
    public static bool ExSqlSql(string P_str_cmdtxt, params SqlParameter[] parameters)
    {

        // Same contract as the overload above, with parameters bound by name and reSqlDs's one-hour
        // CommandTimeout, as BackupDB's backups outlast the default 30 seconds.
        SqlConnection Cnn = GetSqlCnn();
        Cnn.Open();

        SqlCommand comm = new SqlCommand(P_str_cmdtxt, Cnn);
        // A SqlParameter can belong to only one command, so callers pass new instances on every
        // call, as BackBillSvc does.
        comm.Parameters.AddRange(parameters);
        comm.CommandTimeout = 3600;
        try
        {
            comm.ExecuteNonQuery();
            return true;
        }

        catch (Exception e)
        {
            MessageEx = e.Message + "\r\n" + e.StackTrace;
            return false;
        }

        finally
        {
            Cnn.Dispose();
        }
    }


    /// <summary>
    /// 执行SQL Select 语句 返回DataSet
    /// </summary>
    /// <param name="P_str_cmdtxt"></param>
    /// <returns></returns>
    public static DataSet reSqlDs(string P_str_cmdtxt)
    {
        // Fill opens the closed connection and closes it again. Unlike ExSqlSql, SQL errors
        // propagate to the caller.
        SqlConnection SqlCnn = GetSqlCnn();


        SqlDataAdapter Db_Sqlca = new SqlDataAdapter(P_str_cmdtxt, SqlCnn);
        Db_Sqlca.SelectCommand.CommandTimeout = 3600;
        DataSet Ds_Dccq = new DataSet();
        // Each result set becomes one table. A SELECT that matches no rows still yields an empty
        // Tables[0].
        Db_Sqlca.Fill(Ds_Dccq);
        SqlCnn.Dispose();
        return Ds_Dccq;
    }

    /// <summary>
    /// 执行带参数的SQL Select 语句 返回DataSet
    /// </summary>
    /// <param name="P_str_cmdtxt"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static DataSet reSqlDs(string P_str_cmdtxt, params SqlParameter[] parameters)
    {
        SqlConnection SqlCnn = GetSqlCnn();


        SqlDataAdapter Db_Sqlca = new SqlDataAdapter(P_str_cmdtxt, SqlCnn);
        Db_Sqlca.SelectCommand.CommandTimeout = 3600;
        Db_Sqlca.SelectCommand.Parameters.AddRange(parameters);
        DataSet Ds_Dccq = new DataSet();
        Db_Sqlca.Fill(Ds_Dccq);
        SqlCnn.Dispose();
        return Ds_Dccq;
    }

    /// <summary>
    /// Returns true when the query's first result set has at least one row.
    /// </summary>
    public static bool ExitsRecord(string P_str_cmdtxt)
    {
        SqlConnection SqlCnn = GetSqlCnn();


        SqlDataAdapter Db_Sqlca = new SqlDataAdapter(P_str_cmdtxt, SqlCnn);
        Db_Sqlca.SelectCommand.CommandTimeout = 3600;
        DataSet Ds_Dccq = new DataSet();
        Db_Sqlca.Fill(Ds_Dccq);
        if (Ds_Dccq.Tables[0].Rows.Count > 0)
        {
            SqlCnn.Dispose();
            return true;
        }
        SqlCnn.Dispose();
        return false;
    
      

    }

    public static DataTableCollection GetTables(DataSet Ds)
    {
        return Ds.Tables;
    }
    

  
    /// <summary>
    /// 执行插入、修改与删除语句
    /// </summary>
    /// <param name="sql"></param>
    /// <returns></returns>
    public bool Exec(String sql)
    {

        // Same flow as ExSqlSql(string), but on an instance. Here MessageEx joins the message and
        // stack trace without a line break.
        SqlConnection Cnn = GetSqlCnn();
        Cnn.Open();

        SqlCommand comm = new SqlCommand(sql, Cnn);
        try
        {
            comm.ExecuteNonQuery();
            return true;
        }
        catch (Exception e)
        {

            MessageEx = e.Message + e.StackTrace;
            return false;
        }
        finally
        {
            Cnn.Dispose();
        }
    }

    /// <summary>
    /// 写日 志信息
    /// </summary>
    /// <param name="msg"></param>
      public static  void WriteLog(string msg)
    {
        // Writes to a log folder under the program folder, one file per day named
        // log_yyyyMMdd.txt. BackBillSvc.WriteLog uses LocalLogDir instead, and RoleCpy logs
        // through this method.
        string dir = System.Windows.Forms.Application.StartupPath + @"\log";
        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        string sFileName = DateTime.Now.ToString("yyyyMMdd");
        dir = dir + @"\log_" + sFileName + ".txt";
        StreamWriter sw = null;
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
        // Each entry ends with "\n\r" followed by the line break that WriteLine adds.
        msg = DateTime.Now.ToString("HH:mm:ss") + "  " + msg + "\n\r";
        sw.WriteLine(msg);
        sw.Close();
    }
     
}

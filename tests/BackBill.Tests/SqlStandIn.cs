/*
 * Per instance, runs stubs/sqlserver.py through python3 on a free loopback port, with its data in
 * a fresh temp folder Dir. Tests get helpers around it: folders under Dir, statements and queries
 * over SqlClient as sa, and a BackBillcfg.xml pointing at this server. The assembly attribute
 * turns off parallel test runs across the assembly. Dispose kills the process and deletes Dir, so
 * everything a test creates there goes with it.
 */
extern alias svc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackBill.Tests
{
    /// <summary>
    /// Starts stubs/sqlserver.py on a free port with a fresh data folder, which also holds the
    /// settings file and the folders that a test's settings name.
    /// </summary>
    public sealed class SqlStandIn : IDisposable
    {
        public const string Password = "secret";
        /// <summary>
        /// Found once, when the class is first used. Tests read stubs/sqlserver.py and the built
        /// bin files relative to it.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "backbill-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process server;

        public SqlStandIn()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so the Python
            // process can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(Dir);
            ProcessStartInfo psi = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --data \"{2}\" --password {3}",
                Path.Combine(Root, "stubs", "sqlserver.py"), Port, Path.Combine(Dir, "sql"), Password));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            server = Process.Start(psi);
            // Blocks until the script prints its first line, which must start with "listening"
            // before the server is used.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine());
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until a folder holds BackBill.slnx. If none
            // does, GetDirectoryName ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "BackBill.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public string Folder(string name)
        {
            string path = Path.Combine(Dir, name);
            // CreateDirectory does nothing if the folder exists, so WriteCfg and tests can ask for
            // the same folder repeatedly.
            Directory.CreateDirectory(path);
            return path;
        }

        public void Exec(params string[] statements)
        {
            // Uses the password the server was started with. Statements run in order, each as its
            // own command on one open connection.
            using (SqlConnection cnn = new SqlConnection(string.Format("server=127.0.0.1,{0};uid=sa;pwd={1};database=master", Port, Password)))
            {
                cnn.Open();
                foreach (string sql in statements)
                    new SqlCommand(sql, cnn).ExecuteNonQuery();
            }
        }

        public DataTable Query(string sql)
        {
            DataTable table = new DataTable();
            // Fill opens and closes the connection itself.
            new SqlDataAdapter(sql, string.Format("server=127.0.0.1,{0};uid=sa;pwd={1};database=master", Port, Password)).Fill(table);
            return table;
        }

        /// <summary>
        /// Writes BackBillcfg.xml as the settings program does, pointing at this stand-in; each
        /// "Name=value" replaces a default.
        /// </summary>
        public string WriteCfg(string file, params string[] settings)
        {
            // Keys are case sensitive and are written as element names. "IsLocal=1" replaces a
            // default, while "islocal=1" would add a separate element.
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["ServerName"] = "127.0.0.1," + Port;
            values["UserName"] = "sa";
            values["Password"] = Password;
            values["DataBase"] = "master";
            foreach (string name in new string[] { "sharedir", "shareuid", "sharepwd", "workgroup", "ExeTime", "ExeTime2" })
                values[name] = "";
            values["LocalLogDir"] = Folder("local");
            values["BackUpDir"] = Folder("backup");
            values["TransSec"] = "1";
            values["BackUpDays"] = "7";
            foreach (string name in new string[] { "IsLocal", "ChangeSrc", "IsBackup", "IsCancelPresc" })
                values[name] = "0";
            foreach (string setting in settings)
                values[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            string[] sqlServer = { "ServerName", "UserName", "Password", "DataBase" };
            StringBuilder xml = new StringBuilder("<DBServerInformation><SQLServer>");
            foreach (string name in sqlServer)
                xml.AppendFormat("<{0}>{1}</{0}>", name, svc::DBUtility.DESEncrypt.Encrypt(values[name]));
            xml.Append("</SQLServer>");
            // Only a non-empty share password is encrypted; an empty one is written empty.
            if (values["sharepwd"].Length > 0)
                values["sharepwd"] = svc::DBUtility.DESEncrypt.Encrypt(values["sharepwd"]);
            foreach (KeyValuePair<string, string> pair in values)
            {
                // Every other value, including keys added only by a test, is written as a plain
                // element directly under the root.
                if (Array.IndexOf(sqlServer, pair.Key) < 0)
                    xml.AppendFormat("<{0}>{1}</{0}>", pair.Key, pair.Value);
            }
            File.WriteAllText(file, xml.Append("</DBServerInformation>").ToString());
            return file;
        }

        public void Dispose()
        {
            // The server is killed and awaited before deleting Dir, so its data files under
            // Dir/sql are no longer in use.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }
}

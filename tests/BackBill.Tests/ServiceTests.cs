/*
 * Copies the built service, its config and two native .so libraries into a temp bin folder and
 * links mono-service.exe beside them. It also fills a MEDIA table with hit counts. Each test
 * places files in the backup, local or share folder, writes a settings file into bin and starts
 * the service as a separate mono process. It then polls the target folder for the copies the
 * service makes. Dispose kills that process before the server and all folders are removed.
 */
extern alias svc;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace BackBill.Tests
{
    /// <summary>
    /// BackBillSvc started as the README says, under mono-service from a copy of the build output,
    /// syncing the MEDIA files against the SQL Server stand-in.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly SqlStandIn sql = new SqlStandIn();
        private readonly string bin, local, backup;
        private Process service;

        public ServiceTests()
        {
            bin = sql.Folder("bin");
            local = sql.Folder("local");
            backup = sql.Folder("backup");
            foreach (string file in new string[] { "BackBill.Service.exe", "BackBill.Service.exe.config", "libadvapi32.so", "libkernel32.so" })
                File.Copy(Path.Combine(SqlStandIn.Root, "bin", file), Path.Combine(bin, file));
            // WaitForExit ensures the link exists before Start runs it through mono.
            Process.Start("ln", "-s /usr/lib/mono/4.5/mono-service.exe " + Path.Combine(bin, "mono-service.exe")).WaitForExit();
            // Hits of 9, 5 and 1 make b.mp4 and a.mp4 the two most hit files, so c.mp4 should
            // never be copied.
            sql.Exec("create table MEDIA (media_name text, hits int)", "insert into MEDIA values ('a.mp4', 5), ('b.mp4', 9), ('c.mp4', 1)");
        }

        private void Start(params string[] settings)
        {
            sql.WriteCfg(Path.Combine(bin, "BackBillcfg.xml"), settings);
            // All three {0} placeholders are bin, so the lock file, the service and its
            // BackBillcfg.xml share one folder.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("{0}/mono-service.exe -l:{0}/lock {0}/BackBill.Service.exe", bin));
            psi.UseShellExecute = false;
            service = Process.Start(psi);
        }

        private static void Put(string dir, string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        private static string WaitFor(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            // Polls up to 150 times at 100 ms, about 15 seconds. The extra 200 ms gives a
            // just-created file time to be fully written. If the file never appears, ReadAllText
            // throws FileNotFoundException and the test fails.
            for (int i = 0; i < 150 && !File.Exists(path); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(path);
        }

        [Fact]
        public void LocalModeCopiesTheTwoMostHitFilesEachWayWithoutOverwriting()
        {
            Put(backup, "a.mp4", "A");
            Put(backup, "b.mp4", "B");
            Put(backup, "c.mp4", "C");
            Put(local, "a.mp4", "old");
            Start("IsLocal=1", "TransSec=1");

            Assert.Equal("B", WaitFor(local, "b.mp4"));
            // a.mp4 already existed locally with "old", so the copy must not replace it.
            Assert.Equal("old", File.ReadAllText(Path.Combine(local, "a.mp4")));
            Assert.False(File.Exists(Path.Combine(local, "c.mp4")));

            // ChangeSrc=1 turns the direction round, read again on each sync.
            File.Delete(Path.Combine(backup, "a.mp4"));
            // The file is rewritten while the service runs. Deleting backup's a.mp4 first gives
            // the reversed copy a free target, and its "old" content shows the direction.
            sql.WriteCfg(Path.Combine(bin, "BackBillcfg.xml"), "IsLocal=1", "TransSec=1", "ChangeSrc=1");
            Assert.Equal("old", WaitFor(backup, "a.mp4"));
            Assert.Equal("B", File.ReadAllText(Path.Combine(backup, "b.mp4")));
        }

        [Fact]
        public void ShareModeCopiesThroughRoleCpyUnderTheShareCredentials()
        {
            string share = sql.Folder("share");
            Put(share, "a.mp4", "A");
            Put(share, "b.mp4", "B");
            Start("IsLocal=0", "TransSec=1", "sharedir=" + share, "shareuid=backbill", "sharepwd=pass", "workgroup=WORKGROUP");

            Assert.Equal("B", WaitFor(local, "b.mp4"));
            Assert.Equal("A", WaitFor(local, "a.mp4"));
            // The log lies under bin/log, named by today's date, and must contain the 源文件： marker
            // written for share copies.
            Assert.Contains("源文件：", File.ReadAllText(Path.Combine(bin, "log", "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt")));
        }

        public void Dispose()
        {
            // service stays null if setup fails before Start. Waiting for exit lets the process
            // release its files before sql.Dispose deletes the folder.
            if (service != null)
            {
                service.Kill();
                service.WaitForExit();
            }
            sql.Dispose();
        }
    }
}

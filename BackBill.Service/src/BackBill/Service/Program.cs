/*
 * Entry point. It hooks AppDomain.UnhandledException to log any unhandled exception, then passes
 * one BackBillSvc to ServiceBase.Run, which hands it to the service control manager and blocks
 * until the service stops.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BackBill.Service
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e) { HandleException((Exception)e.ExceptionObject); };

            ServicesToRun = new ServiceBase[] {

                new BackBillSvc()

            };

            ServiceBase.Run(ServicesToRun);
           
        }

        private static void HandleException(Exception ex)
        {
            System.IO.StreamWriter sw = null;

            try
            {
                // Appends to error.txt in the program folder: the local time, the message, then
                // ex.ToString() with type and stack trace.
                sw = new System.IO.StreamWriter(System.IO.Path.Combine(
                   AppDomain.CurrentDomain.BaseDirectory, "error.txt"), true);
                sw.WriteLine(DateTime.Now + " " + ex.Message + ex.ToString());
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }
    }
}

/*
 * Starts the Windows Forms application on an STA thread with visual styles enabled and runs
 * FrmMain as its main form.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using DBUtility;
namespace BackBillCfg
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}

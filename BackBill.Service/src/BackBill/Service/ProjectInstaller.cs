/*
 * Installer that the install tool finds through RunInstaller(true). It registers BackBillSvc to
 * run as LocalSystem with automatic start and, once the install is committed, starts the service
 * if it is stopped.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace BackBill.Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            this.Committed += new InstallEventHandler(serviceProcessInstaller_Committed);

        }



        private void serviceProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {


        }

        private void serviceProcessInstaller_Committed(object sender, InstallEventArgs e)
        {
                using (var serviceController = new ServiceController(this.serviceInstaller.ServiceName))
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    serviceController.Start();
                }
        }

    }
}

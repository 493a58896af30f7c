/*
 * Registers the Windows service at install time: RunInstaller(true) marks this class for the
 * install tools, and InitializeComponent adds a process installer under LocalSystem plus a service
 * installer named BrilavelService with automatic start. Before uninstall, a running service is
 * stopped first.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrilavelService
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller BrilavelInstaller;
		private System.ComponentModel.IContainer components = null;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

        private void BrilavelInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
		}

        private void BrilavelInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            ServiceController serviceController = new ServiceController(BrilavelInstaller.ServiceName);
			try {
				if (serviceController.Status == ServiceControllerStatus.Running) {
					serviceController.Stop();
					// WaitForStatus has no timeout, so it blocks until Stopped; any exception is
					// swallowed so uninstall still proceeds.
					serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
				}
			} catch (Exception) {
			}
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.BrilavelInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller
			// 
			this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller.Password = null;
			this.serviceProcessInstaller.Username = null;
			// 
			// BrilavelInstaller
			// 
            this.BrilavelInstaller.Description = "Allows Data Interchange between Clients and Partcheck";
            this.BrilavelInstaller.DisplayName = "Brilavel Service";
            this.BrilavelInstaller.ServiceName = "BrilavelService";
            this.BrilavelInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.BrilavelInstaller.AfterInstall += BrilavelInstaller_AfterInstall;
            this.BrilavelInstaller.BeforeUninstall += BrilavelInstaller_BeforeUninstall;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.BrilavelInstaller});

		}
	}
}

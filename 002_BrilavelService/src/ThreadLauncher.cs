/*
 * Windows service that hands its lifecycle to one ProcessLauncher: the constructor creates it,
 * OnStart calls start and OnStop calls stop, so the service controller drives both calls on the
 * same instance.
 */
using System.ComponentModel;
using System.ServiceProcess;
using FennoTro;

namespace BrilavelService
{
	public class ThreadLauncher : ServiceBase
	{
		protected ProcessLauncher processLauncher=null;
		private System.ComponentModel.IContainer components = null;

		public ThreadLauncher()
		{
			InitializeComponent();
			processLauncher = new ProcessLauncher();
		}

		protected override void OnStart(string[] args)
		{
			processLauncher.start();
		}

		protected override void OnStop()
		{
			processLauncher.stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The runtime service name set here differs from the installer's registered name
		/// "BrilavelService".
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}
	}
}

using System.ServiceProcess;

namespace BrilavelService
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// Only one service runs in this process, so the array holds just the launcher.
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] 
			{ 
				new ThreadLauncher() 
			};
			// Blocks until the service control manager stops the service; OnStart must return
			// promptly for startup to succeed.
			ServiceBase.Run(ServicesToRun);
		}
	}
}

using System;
using System.Diagnostics;
using System.Linq;

namespace ConConnect.Services
{
	/// <summary>
	/// Entry point of the application, will check if the application is already running, and if not create and launch it.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// Enforcing single instance used by ConConnect
			// See https://newbedev.com/how-do-you-pass-command-line-arguments-to-a-wpf-application and https://stackoverflow.com/a/58697616/11197830
			var proc = Process.GetCurrentProcess();
			// Stripping ".vshost" lets a debugger-hosted copy and a normal copy detect each other
			// as the same application.
			string processName = proc.ProcessName.Replace(".vshost", "");

			Process runningProcess = Process.GetProcesses().FirstOrDefault(x => 
				(x.ProcessName == processName || x.ProcessName == proc.ProcessName || 
				 x.ProcessName == proc.ProcessName + ".vshost") && x.Id != proc.Id);

			// Check if there are no other instances
			if (runningProcess == null)
			{
				// Setup the NLog logging
				Logger.SetupLogging();

				// Write separator line - new application run started
				Logger.WriteLogSeparatorLine();

				// Store log
				Logger.StoreLog("User started the application", LoggingEventFrom.USER); 

				// Set static LaunchArgs to the constructed application, to be used in MainWindow
				var app = new App();
				app.LaunchArgs = args;
				app.InitializeComponent();
				// Run blocks until the application exits, so the two lines after it only run at
				// shutdown.
				app.Run();
				
				Logger.GenLogger.Info("Opened the window");
				MainWindow.HandleParameter(args);
			}
			else
			{
				// A second launch without arguments simply exits; with arguments they are joined
				// by spaces and forwarded to the first instance.
				if (args.Length != 0)
				{
					Services.UnsafeNative.SendMessage(runningProcess.MainWindowHandle, string.Join(" ", args));
				}
			}
		}
	}
}

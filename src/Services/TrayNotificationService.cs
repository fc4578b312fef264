using System;
using System.Windows;
using System.Windows.Shell;

namespace ConConnect.Services
{
    public class TrayNotificationService
    {
        private static readonly NLog.ILogger Log = Logger.GenLogger;
        
        /// <summary>
        /// Shows a connection lost notification using the taskbar overlay
        /// </summary>
        public static void ShowConnectionLostNotification()
        {
            Log.Info("ShowConnectionLostNotification called");
            
			try
			{
				// Invoke runs synchronously on the UI thread, so this works from WebSocket or
				// background threads and blocks the caller until the overlay is set.
				Application.Current.Dispatcher.Invoke(() =>
				{
					// Use the taskbar overlay system
					var mainWindow = Application.Current.MainWindow as MainWindow;
					if (mainWindow != null)
					{
						// Show error overlay on taskbar button (visible in taskbar region)
						if (mainWindow.TaskbarItemInfo == null)
						{
							// A window may start without taskbar info; creating it here makes the
							// error state visible.
							mainWindow.TaskbarItemInfo = new TaskbarItemInfo();
						}
						
						// Error state with a full progress value paints the whole taskbar button
						// red rather than a partial bar.
						mainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
						mainWindow.TaskbarItemInfo.ProgressValue = 1.0;
						
						Log.Info($"TaskbarItemInfo set to Error, WindowState: {mainWindow.WindowState}");
						Log.Info("Connection lost notification shown via taskbar");
					}
				});
			}
			catch (Exception ex)
			{
				// Failures are only logged, so losing the overlay never interrupts connection
				// handling.
				Log.Warn("Error showing tray notification", ex);
			}
		}

		/// <summary>
		/// Clears the notification from the taskbar
		/// </summary>
		public static void ClearNotification()
		{
			try
			{
				// Same threading rule as above: taskbar info belongs to the UI thread.
				Application.Current.Dispatcher.Invoke(() =>
				{
					var mainWindow = Application.Current.MainWindow as MainWindow;
					if (mainWindow != null)
					{
						// Clear the taskbar error overlay
						mainWindow.TaskbarItemInfo = new TaskbarItemInfo { ProgressState = TaskbarItemProgressState.None };
					}
				});
			}
			catch (Exception ex)
			{
				Log.Warn("Error clearing notification", ex);
			}
		}
	}
}

/*
 * Returns the application to its login window: it resets the contact-centre status, closes other
 * windows, tears down the current main window, router and connection manager, and builds a fresh
 * MainWindow. ResetToLoginState queues two dispatcher operations in order: first the status reset,
 * then the teardown in ShowLoginWindow. The teardown clears static fields of MainWindow by
 * reflection and forces garbage collection. After a 200 ms delay it queues another dispatcher
 * operation, which creates and shows the new window and only then closes the old, hidden one. Each
 * teardown step catches and logs its own exceptions, so a failure in one step does not skip the
 * later ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ConConnect.Services.ConnectionStatus;
using System.Threading.Tasks;
using NLog;
using ConConnect.Services.AltatecCommunications;
using ConConnect.Windows;

namespace ConConnect.Services
{
    public class ApplicationResetService
    {
        private static readonly ILogger Log = Logger.GenLogger;
        
        private readonly ConnectionStatusManager connectionManager;
        private readonly Router router;

        /// <summary>
        /// Both dependencies are stored as given. They are the same instances that the teardown
        /// later disposes, and ShowLoginWindow checks each for null before doing so.
        /// </summary>
        public ApplicationResetService(ConnectionStatusManager connectionManager, Router router)
        {
            this.connectionManager = connectionManager;
            this.router = router;
        }

        /// <summary>
        /// Can be called from any thread, since all UI work is posted with BeginInvoke. It returns
        /// before either operation runs. Both are queued at the default Normal priority, so the
        /// status reset runs before the teardown queued by ShowLoginWindow. That means the
        /// connection manager is still undisposed when its status is reset.
        /// </summary>
        public void ResetToLoginState()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                }
                catch (Exception ex)
                {
                    Log.Warn("Exception in connection status reset: " + ex.Message, ex);
                }
            }));

            // Close all windows
            ShowLoginWindow();
        }

        void ShowLoginWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Captured before MainWindow is cleared below, so the old window can still be
                    // cleaned up here and closed later by the delayed callback.
                    var oldMainWindow = Application.Current.MainWindow as MainWindow;
                    
                    var windowsToClose = new List<Window>();
                    // Every open window that is not a MainWindow is closed. Each Close has its own
                    // try/catch, so one failing window does not stop the others from closing.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (!(window is MainWindow))
                        {
                            windowsToClose.Add(window);
                        }
                    }
                    
                    foreach (var window in windowsToClose)
                    {
                        try
                        {
                            window.Close();
                            Log.Debug($"Closed window: {window.GetType().Name}");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Failed to close window {window.GetType().Name}: {ex.Message}");
                        }
                    }
                    Application.Current.MainWindow = null;
                    
                    if (oldMainWindow != null)
                    {
                        try
                        {
                            // The lookup is by name for a non-public instance field. If no such
                            // field exists, GetField returns null and cancellation is skipped. If
                            // the value is not a CancellationTokenSource, the as-cast yields null
                            // and Cancel is skipped.
                            var cancellationTokenSourceField = typeof(MainWindow).GetField("m_cts", 
                                BindingFlags.NonPublic | BindingFlags.Instance);
                            if (cancellationTokenSourceField != null)
                            {
                                var cancellationTokenSource = cancellationTokenSourceField.GetValue(oldMainWindow) as CancellationTokenSource;
                                cancellationTokenSource?.Cancel();
                            }

                            if (oldMainWindow is IDisposable disposableWindow)
                            {
                                disposableWindow.Dispose();
                            }

                            // Clearing DataContext and Content detaches the old window's bindings
                            // and visual tree before it is hidden.
                            oldMainWindow.DataContext = null;
                            oldMainWindow.Content = null; // Clear UI content
                            // Hidden here and closed once the new window is shown, so closing it
                            // never closes the application's last window.
                            oldMainWindow.Hide(); // Hide before destruction
                            
                            Log.Debug("Old MainWindow cleaned up and hidden successfully");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Failed to cleanup old MainWindow: {ex.Message}");
                        }
                    }
                    
                    try
                    {
                        if (router != null)
                        {
                            // Disposed only if the router's runtime type implements IDisposable;
                            // otherwise this step does nothing.
                            if (router is IDisposable disposableRouter)
                            {
                                disposableRouter.Dispose();
                                Log.Debug("Router disposed successfully");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Failed to dispose router: {ex.Message}");
                    }

                    try
                    {
                        if (connectionManager != null)
                        {
                            // The connection manager is disposed only if its runtime type
                            // implements IDisposable. The new window built later receives its own
                            // new ConnectionStatusManager instead of this one.
                            if (connectionManager is IDisposable disposableConnectionManager)
                            {
                                disposableConnectionManager.Dispose();
                                Log.Debug("ConnectionManager disposed successfully");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Failed to dispose ConnectionManager: {ex.Message}");
                    }

                    // Clear static references in MainWindow using reflection
                    try
                    {
                        var mainWindowType = typeof(MainWindow);
                        // Both static fields are found by name as public statics, and the
                        // null-conditional calls make each step a no-op if a field is missing. If
                        // aTimer holds something other than a System.Timers.Timer, Stop and
                        // Dispose are skipped, but the field is still set to null.
                        var windowHandleField = mainWindowType.GetField("WindowHandle", 
                            BindingFlags.Static | BindingFlags.Public);
                        windowHandleField?.SetValue(null, IntPtr.Zero);
                        
                        var screenPopTimerField = mainWindowType.GetField("aTimer", 
                            BindingFlags.Static | BindingFlags.Public);
                        var screenPopTimer = screenPopTimerField?.GetValue(null) as System.Timers.Timer;
                        screenPopTimer?.Stop();
                        screenPopTimer?.Dispose();
                        screenPopTimerField?.SetValue(null, null);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Failed to clear static references: {ex.Message}");
                    }

                    // Force garbage collection to clean up any remaining references
                    // Force multiple GC cycles to ensure cleanup
                    for (int i = 0; i < 3; i++)
                    {
                        // Each round runs a full collection and waits for finalizers. The final
                        // Collect reclaims objects whose finalizers ran in the last round. All of
                        // this runs on the UI thread and blocks it until done.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    GC.Collect(); // Final cleanup
                    
                    // Create login window after a delay to ensure cleanup
                    Task.Delay(200).ContinueWith(_ =>
                    {
                        // The delay continuation runs on a thread-pool thread, so window creation
                        // is posted back to the dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // Final HotKey cleanup before creating new window
                                HotKey.UnregisterAll();
                                
                                // The window is assigned as MainWindow and shown before the old
                                // one is closed. Hot keys are unregistered just before it is
                                // constructed.
                                var newMainWindow = new MainWindow(new ConnectionStatusManager());
                                Application.Current.MainWindow = newMainWindow;
                                newMainWindow.Show();
                                oldMainWindow?.Close();
                                newMainWindow.Activate();
                                // Set after Activate, so the new window ends up restored rather
                                // than minimized or maximized.
                                newMainWindow.WindowState = WindowState.Normal;
                                
                                // Show user notification about reconnection possibility
                                TrayNotificationService.ShowConnectionLostNotification();
                                
                                Log.Info("Login window reset completed and activated");
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Failed to create new MainWindow: {ex.Message}", ex);
                            }
                        }));
                    });
                }
                catch (Exception ex)
                {
                    // Reached when something outside the inner try blocks throws, such as window
                    // enumeration or scheduling the delay. The fallback shows a new window at
                    // once, without the delay and without closing the old MainWindow.
                    Log.Error($"Critical error during login window reset: {ex.Message}", ex);
                    
                    // Emergency fallback: Try to at least show a new window
                    try
                    {
                        var emergencyWindow = new MainWindow(new ConnectionStatusManager());
                        Application.Current.MainWindow = emergencyWindow;
                        emergencyWindow.Show();
                        
                        Log.Info("Emergency MainWindow created after reset failure");
                    }
                    catch (Exception fallbackEx)
                    {
                        Log.Fatal($"Failed to create emergency window: {fallbackEx.Message}", fallbackEx);
                    }
                }
            }));
        }
    }
}

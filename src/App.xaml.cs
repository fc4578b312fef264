using ConConnect.Services;
using ConConnect.Services.ConnectionStatus;
using System.Windows;

namespace ConConnect
{
    /// <summary>
    /// Program.Main creates the application and sets LaunchArgs before Run; the main window is
    /// created on startup, and the windows and the websocket share the one EndpointManager.
    /// </summary>
    public partial class App : Application
    {
        public string[] LaunchArgs { get; set; }

        public EndpointManager EndpointManager { get; } = new EndpointManager();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var mainWindow = new ConConnect.MainWindow(new ConnectionStatusManager());
            MainWindow = mainWindow;
            // Handled before Show, so "autologin" is set by the time Window_Loaded reads it.
            ConConnect.MainWindow.HandleParameter(LaunchArgs);
            mainWindow.Show();
        }
    }
}

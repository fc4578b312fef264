using ConConnect.Services.ConnectionStatus;
using ConConnect.Services.AltatecCommunications;
using ConConnect.Windows;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace ConConnect.Services
{
    /// <summary>
    /// Owns the app's windows and keeps only one visible at a time. activeForm is whichever window
    /// is currently shown.
    /// </summary>
    public class Router
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        private MainWindow mainWindow;
        private ScreenPopWindow screenPopWindow;
        private ManualSearchWindow manualSearchWindow;

        public Window activeForm { get; set; }
        public bool connectedOk { get; set; }
        public bool showingScreenPop { get; set; }
        public bool displayScreenPopOnAnswer { get; set; }

        private string callIdBeingIgnored { get; set; }
        private string incomingCallId { get; set; }

        public AltatecComms altatecComms;
        private ConnectionStatusManager connectionManager;

        public Router(MainWindow mainWindow, ConnectionStatusManager connectionManager)
        {
            // Windows Vista and later report major version 6 or more.
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                SetProcessDPIAware(); // fix for windows zoom at higher and more granular scaling sizes
            }
            this.connectionManager = connectionManager;
            this.mainWindow = mainWindow;
            connectedOk = false;
            showingScreenPop = false;
            activeForm = mainWindow;

            // No previous window yet, so the main window starts in the bottom right corner of the
            // work area.
            Styling.SetStartPosition(activeForm, null);
        }

        private ClickToDialWindow ClickToDialWindow;

        /// <summary>
        /// Runs once per process. Later reconnects return early, so the existing ClickToDialWindow
        /// and its socket are kept.
        /// </summary>
        public void HandleSuccessfulConnection(MyWebSocket m_ws)
        {
            if (connectedOk)
            {
                return;
            }

            connectedOk = true;
            InitialiseAltatec();
            ClickToDialWindow = new ClickToDialWindow(m_ws, this, this.altatecComms, this.connectionManager);
            mainWindow.HideMainWindowAfterSuccessfulConnection();
        }

        /// <summary>
        /// Reports each step of the ALTATEC start to the status circles. The Call and Search
        /// buttons lead only to the ALTATEC windows, so they appear only once it has started.
        /// </summary>
        private void InitialiseAltatec()
        {
            connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.Initialising);
            AltatecOutcome outcome = altatecComms.InitialiseAltatec();
            if (outcome.success)
            {
                connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.Initialised);
                mainWindow.CallButton.Visibility = Visibility.Visible;
                mainWindow.SearchTaskbarButton.Visibility = Visibility.Visible;
            }
            else if (outcome.altatecErrorDetails.errorType == AltatecErrorType.MissingConnectionDetails)
            {
                connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.MissingConnectionDetails);
            }
            else if (outcome.altatecErrorDetails.errorType == AltatecErrorType.InitializeFailed)
            {
                connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.ConnectionFailed);
            }
            else
            {
                connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.InitialisationFailed);
            }
        }

        /// <summary>
        /// Writes into altatecComms, which this class never assigns itself. It must be set from
        /// outside before this is called.
        /// </summary>
        public void SetConnectionDetails(string SupplierID, string databaseName, string environmentEndpoint)
        {
            this.altatecComms.SupplierID = SupplierID;
            this.altatecComms.databaseName = databaseName;
            this.altatecComms.environmentEndpoint = environmentEndpoint;
        }

        public void BackToMainWindow()
        {
            SwitchToWindow(mainWindow);
        }

        public void NavigateToClickToDialForm()
        {
            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("User moved to Click To Dial window", LoggingEventFrom.USER);
            // ClickToDialWindow exists only after HandleSuccessfulConnection has run.
            SwitchToWindow(ClickToDialWindow);
            ClickToDialWindow.RefreshAltatecPatient();
        }

        public string numberBeingCalled { get; set; }

        public void ShowScreenPop(myContext myContext, MyWebSocket m_ws)
        {
            // Ignore this call if the user clicked ignore for this call, so repeated attempts
            // by the same caller do not keep popping up
            incomingCallId = m_ws.m_ctx.incomingCallId;

            // A caller the user chose to ignore stays ignored until a call with a different id
            // ends the screen pop with ignore set.
            if (incomingCallId == callIdBeingIgnored)
                return;

            // Only one screen pop at a time. A second incoming call while one is open is dropped,
            // not queued.
            if (showingScreenPop)
                return;
            showingScreenPop = true;

            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("Showing Screen Pop window - incoming call" +" from number "+ Utils.HideLastCharacters(myContext.incomingCli), LoggingEventFrom.CONTACT);
            screenPopWindow = new ScreenPopWindow(this, myContext, m_ws, this.connectionManager);

            SwitchToWindow(screenPopWindow);
        }

        public void ShowManualSearch(myContext myContext, MyWebSocket m_ws)
        {
            manualSearchWindow = new ManualSearchWindow(this, myContext, m_ws, this.connectionManager);
            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("User moved to Manual Search window", LoggingEventFrom.USER);

            SwitchToWindow(manualSearchWindow);
        }

        /// <summary>
        /// async void, so callers return before the old window is hidden. The new window is shown
        /// first and the old one is hidden 200 ms later to avoid a moment with nothing on screen,
        /// unless a later switch has gone back to it.
        /// </summary>
        private async void SwitchToWindow(Window window)
        {
            Styling.SetStartPosition(window, activeForm);

            Window previousForm = activeForm;
            activeForm = window;
            window.Show();
            await Task.Delay(200);

            if (previousForm != activeForm)
            {
                previousForm.Hide();
            }
        }

        public void CloseScreenPop(bool ignoreThisCall = false)
        {
            // Recorded even when no pop-up is showing, so a later pop for the same call id is
            // still suppressed.
            if (ignoreThisCall)
                callIdBeingIgnored = incomingCallId;

            if (!showingScreenPop)
                return;

            showingScreenPop = false;
            Logger.StoreLog("Closing Screen Pop window", LoggingEventFrom.CONTACT);
            BackToMainWindow();
        }
    }
}

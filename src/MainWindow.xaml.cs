/*
 * Main window of a desktop agent client that signs an agent in to a contact centre over a
 * websocket session, shows the connection and agent state, and places outbound calls from a chosen
 * queue. The constructor hooks the connection-status events, the global hotkey and the router.
 * Window_Loaded fills in saved credentials and starts BackgroundUIUpdater, which on every tick
 * reads the session context in m_ws on the UI thread and redraws the labels, buttons and icons.
 * Numbers reach the Telno box from command-line or window-message parameters, or from the hotkey
 * copying the current selection; the loop dials whatever is in that box once queues are loaded and
 * the agent state allows calls. A number typed into TelnoUX and confirmed with Enter is validated
 * and dialled at once instead. Dispose cancels the loop's token, disposes the session and detaches
 * the status handlers.
 */
using AdysTech.CredentialManager;
using ConConnect.Services;
using ConConnect.Services.ConnectionStatus;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ConConnect
{
    [ExcludeFromCodeCoverage]
    public partial class MainWindow : Window, IDisposable
    {
        private readonly NLog.ILogger Log = Logger.GenLogger;
        /// <summary>
        /// Current websocket session; null until the first Connect click, and replaced with a new
        /// instance on every later Connect. Methods that read m_ws.m_ctx without a null check
        /// expect a session to exist.
        /// </summary>
        private MyWebSocket m_ws;
        private ConnectionStatusManager connectionManager;
        /// <summary>
        /// Shared by validation and normalisation of numbers typed into TelnoUX, so both use the
        /// same rules.
        /// </summary>
        private readonly PhoneNumberNormalisationConfig phoneNumberNormalisationConfig = new PhoneNumberNormalisationConfig();
        /// <summary>
        /// Set in the Loaded handler, because a WPF window has no native handle before it is
        /// loaded.
        /// </summary>
        public static IntPtr WindowHandle { get; private set; }
        /// <summary>
        /// Ends BackgroundUIUpdater: cancelling it stops the pending tick, and disposing it makes
        /// the next Token read throw ObjectDisposedException, which also ends the loop.
        /// </summary>
        private CancellationTokenSource m_cts;
        public static System.Timers.Timer aTimer { get; private set; }
        private Router router;
        /// <summary>
        /// Becomes true only when Load_Queues finds at least one queue. It gates all dialling and
        /// stops the queue list being added to the combo box twice.
        /// </summary>
        private bool m_queues_loaded = false;
        /// <summary>
        /// Tracks whether the window is expanded, so the hide and show animations alternate; the
        /// Call and Search buttons flip it after animating.
        /// </summary>
        bool isBeingShown = true;
        private EndpointManager endpointManager;

        public MainWindow(ConnectionStatusManager connectionManager)
        {
            this.InitializeComponent();

            // The hook is added on Loaded rather than in the constructor because the handle only
            // exists then. It takes the application's main window handle, so it expects this
            // window to be that main window.
            Loaded += delegate (object s, RoutedEventArgs e)
            {
                WindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                HwndSource.FromHwnd(WindowHandle)?.AddHook(new HwndSourceHook(HandleMessages));
            };

            SetupHotKey();

            this.connectionManager = connectionManager;
            this.connectionManager.OnCcConnectionStatusChange += OnCcConnectionStatusChanged;
            this.connectionManager.OnAltatecConnectionStatusChange += OnAltatecConnectionStatusChanged;

            InitializeComponent();

            // The router gets this window and the status manager so it can open follow-on windows
            // and report the connection state.
            router = new Router(this, connectionManager);
            router.altatecComms = new Services.AltatecCommunications.AltatecComms(new Services.AltatecCommunications.AltatecXmlParser());
            Topmost = false;
            this.ConnectButton.Content = DynamicStrings.ConnectToContactCentre;
            CallButton.Visibility = Visibility.Hidden;
            this.SearchTaskbarButton.Visibility = Visibility.Hidden;
            SetBranding(Properties.Settings.Default.VanillaVersion);
            // UNAVAILABLE is the starting status until an agent state has arrived.
            AgentState.SetImageForAgentStatus(AgentState.UNAVAILABLE, AgentStateIcon);
            // If the provider returns no version, the null-conditional leaves the label reading
            // just "v".
            endpointManager = ((App)Application.Current).EndpointManager;
            this.VersionLabel.Content = "v" + endpointManager.ApplicationVersionProvider.GetRunningVersion()?.ToString();
        }

        /// <summary>
        /// Each of the three settings is parsed on its own, ignoring case, and falls back to Shift,
        /// Win or N when it does not parse. The text built alongside is shown in ErrorLabel.
        /// Example: settings "Control", "Alt", "D" give "Hotkey set to: Control + Alt + D". The
        /// polling loop clears that label on the first connected tick.
        /// </summary>
        private void SetupHotKey()
        {
            Key key = Key.N;
            KeyModifier keyModifierA = KeyModifier.Shift;
            KeyModifier keyModifierB = KeyModifier.Win;

            string msg = "Hotkey set to: ";

            string hotkey = Properties.Settings.Default.HotKey;
            string keyModifierAstring = Properties.Settings.Default.KeyModifier1;
            string keyModifierBstring = Properties.Settings.Default.KeyModifier2;

            if (!Enum.TryParse(keyModifierAstring, true, out keyModifierA))
            {
                Logger.GenLogger.Warn("Hotkey Modifier failed: " + keyModifierAstring + " is not a valid hotkey - Modifier set to SHIFT");
                keyModifierA = KeyModifier.Shift;
                msg = msg + " Shift";
            }
            else
            {
                msg = msg + keyModifierAstring;
            }
            if (!Enum.TryParse(keyModifierBstring, true, out keyModifierB))
            {
                Logger.GenLogger.Warn("Hotkey Modifier failed: " + keyModifierBstring + " is not a valid modifier - Modifer set to WIN");
                keyModifierB = KeyModifier.Win;
                msg = msg + " + WIN";
            }
            else
            {
                msg = msg + " + " + keyModifierBstring;
            }

            if (!Enum.TryParse(hotkey, true, out key))
            {
                Logger.GenLogger.Warn("Hotkey setting failed: " + hotkey + " is not a valid hotkey. Hotkey set to N");
                key = Key.N;
                msg = msg + " + N";
            }
            else
            {
                msg = msg + " + " + Properties.Settings.Default.HotKey;
            }
            // The two modifiers are merged into one mask with |, so any two distinct modifiers act
            // together with the key.
            new HotKey(key, keyModifierA | keyModifierB, OnHotKeyHandler, true);

            ErrorLabel.Content = msg;
        }

        #region branding
        /// <summary>
        /// Only the vanilla setting changes anything: it hides the branded logos and resets the
        /// connect text. With false, the layout from XAML is left as it is.
        /// </summary>
        void SetBranding(bool VanillaVersion)
        {
            if (VanillaVersion)
            {
                ConConnectLogo.Visibility = Visibility.Hidden;
                GammaLogo1.Visibility = Visibility.Hidden;
                GammaLogo2.Visibility = Visibility.Hidden;
                GammaLogo3.Visibility = Visibility.Hidden;
                ConnectButton.Content = DynamicStrings.ConnectToContactCentre;
            }
        }
        #endregion
        #region average Loading code

        /// <summary>
        /// Only the first argument is read, split on ';'. "config" shows the settings button.
        /// "autologin" marks the hidden AutoLogon label, which Window_Loaded reads once.
        /// "queue=NAME" sets the target queue, and "tel:NUMBER" fills Telno for the polling loop to
        /// dial. Example: "tel:%2B44%20123;queue=Sales" sets TargetQueue to "Sales" and Telno to
        /// StripChars("+44 123"). Unknown tokens are ignored, and nothing happens if the main
        /// window is not a MainWindow.
        /// </summary>
        public static void HandleParameter(string[] argsInput)
        {
            if (argsInput == null) return;
            if (argsInput.Length == 0) return;
            string[] tokens = argsInput[0].Split(';');
            MainWindow mainWindow;
            for (var i = 0; i < tokens.Length; i++)
            {
                mainWindow = Application.Current?.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    if (tokens[i] == "config")
                    {
                        mainWindow.SettingsButton.Visibility = Visibility.Visible;
                    }
                    else if (tokens[i] == "autologin")
                    {
                        mainWindow.AutoLogon.Content = "true";
                    }
                    else
                    {
                        var parts = tokens[i].Split('=');
                        // Only the piece after the first '=' is used, so "queue=a=b" targets queue
                        // "a".
                        if (parts.Length > 1 && parts[0] == "queue")
                        {
                            mainWindow.TargetQueue.Content = DecodeUrlString(parts[1]);
                        }
                        else
                        {
                            parts = tokens[i].Split(':');
                            // Likewise only the piece after the first ':' is kept, so "tel:1:2"
                            // passes "1" on.
                            if (parts.Length > 1 && parts[0] == "tel")
                            {
                                mainWindow.Telno.Text = myContext.StripChars(DecodeUrlString(parts[1]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-null string from GetMessage is treated as a parameter string. The window is
        /// restored if minimised, brought to the front and handed the text as if it were the
        /// command line. Because HandleParameter reads only element 0, only the first
        /// space-separated word counts. Unrecognised messages are left unhandled for other hooks.
        /// </summary>
        static IntPtr HandleMessages(IntPtr handle, int message, IntPtr wParameter, IntPtr lParameter, ref bool handled)
        {
            string value = UnsafeNative.GetMessage(message, lParameter);
            if (value != null)
            {
                if (Application.Current.MainWindow == null)
                {   // It's possible for another instance to send us a windows message
                    // while we are still starting up. Just ignore it.
                    return IntPtr.Zero;
                }

                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                }

                UnsafeNative.SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);

                HandleParameter(value.Split(' '));
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Unescapes repeatedly until the text stops changing, so nested encoding is fully undone.
        /// Example: "%252B1" becomes "%2B1" and then "+1", which is returned.
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
                return newUrl;
        }
        #endregion

        #region api commands

        // Function to dial the number
        public void CCdial(string telno,int QueueID)
        {
            // Characters are stripped before the international code is added, so formatted numbers
            // like "(01) 234" reach AddInternationalCountryCode in a cleaned form.
            string ScrubbedTelno = myContext.StripChars(telno);
            // The id is always 1 and the destination gets the international country code.
            dialRequest dialrequest = new dialRequest { type = "outboundCall", destination = (myContext.AddInternationalCountryCode(ScrubbedTelno)), queueId = QueueID, id = 1};
            m_ws.sendMessage(dialrequest);
        }

        // Function to exit wrapup
        public void CCExitWrapup()
        {
            // Nothing is sent without a current call id, because the request names the call it
            // applies to.
            if (m_ws.m_ctx.incomingCallId != null)
            {
                DisconnectRequest disconnectRequest = new DisconnectRequest { type = "exitTimedStatus", callId = m_ws.m_ctx.incomingCallId, id = 1 };
                m_ws.sendMessage(disconnectRequest, false);
            }
        }
        // Function to Disconnect from the Call
        public void CCDisconnect()
        {
            // Same guard as CCExitWrapup: with no incoming call id there is no call to disconnect,
            // and the click does nothing.
            if (m_ws.m_ctx.incomingCallId != null)
            {
                DisconnectRequest disconnectRequest = new DisconnectRequest { type = "disconnectCall", callId = m_ws.m_ctx.incomingCallId, id = 1 };
                m_ws.sendMessage(disconnectRequest, false);
            }
        }

        #endregion functions

        #region UI Events
        // UI processing
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If Loaded runs again, the previous source is disposed and a new one is made, so the
            // old loop exits through its ObjectDisposedException path.
            m_cts?.Dispose();
            m_cts = new System.Threading.CancellationTokenSource();
            // Captured here, on the UI thread, so each tick of the background loop can be
            // scheduled back onto that thread.
            TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // Same target name that the loop writes to after the first connected tick, so the last
            // successful login is offered next time.
            NetworkCredential cred = CredentialManager.GetCredentials("ConConnect/" + Environment.UserName, CredentialType.Generic);
            if (cred != null)
            {
                UserNameTextBox.Text = cred.UserName;
                PasswordBox.Password = cred.Password;
            }
  
            // LongRunning asks for a dedicated thread, because the loop blocks that thread for the
            // window's whole life.
            Task.Factory.StartNew(() => 
            { 
                BackgroundUIUpdater(uiScheduler);
            }, m_cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);


            // Set only by an "autologin" parameter that arrived before loading. Raising Click runs
            // ConnectButton_Click just as a user click would.
            if (this.AutoLogon.Content.ToString() == "true")
            {
                this.ConnectButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Polling loop. Every UIUpdatePeriodMillis it runs one update on the UI scheduler and
        /// waits for it, so no two updates ever overlap. Cancelling or disposing m_cts ends the
        /// loop through the exceptions caught below; any other error in a tick is logged and the
        /// loop goes on.
        /// </summary>
        private void BackgroundUIUpdater(TaskScheduler uiScheduler)
        {
            // Counts failed attempts to dial the waiting number. The number is dropped on the 42nd
            // failure: the count climbs 0..40, then the next failure sees 41 > 40, logs, clears
            // Telno and resets.
            int LoopCount = 0;
            // Heartbeat counter: the log line is written on every 32nd connected tick, when the
            // count has reached 31.
            int DebugLoopCount = 0;
            string OldState = "NoOldState";
            string NewState = "NoNewState";
            // Once a connection has been seen, a later non-connected status shows "reconnecting"
            // instead of bringing back the login fields.
            bool hasConnected = false;
            // Lets credentials be written once per loop run rather than on every connected tick.
            bool CredentialUpdated = false;


            while (true)
            {
                try
                {
                    if (m_cts == null || m_cts.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // The delay continues on the UI scheduler and the loop blocks until that work
                    // is done, so one cycle lasts the period plus the UI work. If the token is
                    // cancelled first, the continuation is cancelled and GetResult throws, which
                    // the OperationCanceledException catch turns into an exit.
                    Task.Delay(TimeSpan.FromMilliseconds(Properties.Settings.Default.UIUpdatePeriodMillis)).ContinueWith((d, e) =>
                    {
                        if (m_ws != null)
                        {
                            if (m_ws.m_tokenExpired)
                            {
                                MessageBox.Show(" ConConnect: Login token expired - application will close. Restart the application and Login again");
                                Utils.Shutdown("User closing application");
                            }

                            // Repainted on every tick as well as in the status event handler, so
                            // the circle matches the current status even if an event was missed.
                            ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(connectionManager.CcConnectionStatus));
                            if (connectionManager.CcConnectionStatus == ContactCentreConnectionStatus.Connected)
                            {
                                hasConnected = true;
                                LabelAgentStateText.Content = m_ws.m_ctx.agentState_name;
                                AgentNameLabel.ToolTip = endpointManager?.SavedDomain?.Description;
                                AgentState.SetImageForAgentStatus((int) m_ws.m_ctx.agentState, AgentStateIcon);

                                if (LabelAgentStateText.Content != null)
                                {
                                    NewState = LabelAgentStateText.Content.ToString();
                                }
                                if (OldState != NewState && NewState != "NoNewState")
                                {
                                    Logger.GenLogger.Info("Agent State LABEL  Changing: " + NewState + " from " + OldState);
                                }

                                ActivateActionButton();
                                hideLogin(true);
                                AgentNameLabel.Content = m_ws.agentName;
                                ConnectButton.Content = UIStrings.Disconnect;
                                // Called on every connected tick, not just once, so the router
                                // receives the session repeatedly.
                                router.HandleSuccessfulConnection(m_ws);
                                // Shown again on each tick while the call is incoming and the
                                // router asks for a pop on answer.
                                if (m_ws.m_ctx.agentState == StatusEnum.INCOMINGCALL && router.displayScreenPopOnAnswer)
                                {
                                    router.ShowScreenPop(m_ws.m_ctx, m_ws);
                                }
                                ErrorLabel.Content = string.Empty;
                                // Runs on every connected tick; a required update shuts the
                                // application down from inside the loop.
                                HandleApplicationVersionCheck();
                            }
                            else
                            {
                                // The connect handler treats any text other than the connect label
                                // as cancel or log off, so showing Cancel here turns the next
                                // click into an abort.
                                if (connectionManager.CcConnectionStatus == ContactCentreConnectionStatus.Connecting && !hasConnected)
                                {
                                    ConnectButton.Content = UIStrings.Cancel;
                                }
                                else
                                {
                                    if (hasConnected)
                                    {
                                        LabelAgentStateText.Content = UIStrings.RECONNECTING;
                                        AgentState.SetImageForAgentStatus(AgentState.RECONNECTING, AgentStateIcon);
                                    }
                                    else
                                    {
                                        hideLogin(false);

                                        ConnectButton.Content = DynamicStrings.ConnectToContactCentre;
                                    }
                                }
                            }
                        }

                        // Checked separately from the session block, so credential saving, queue
                        // loading and dialling depend only on the status manager.
                        if (connectionManager.CcConnectionStatus == ContactCentreConnectionStatus.Connected)
                        {
                            if (!CredentialUpdated)
                            {
                                NetworkCredential cred = new NetworkCredential(UserNameTextBox.Text, PasswordBox.Password);
                                CredentialManager.SaveCredentials("ConConnect/" + Environment.UserName, cred);
                                CredentialUpdated = true;
                            }

                            // An empty queue list leaves m_queues_loaded false, so Load_Queues
                            // runs again on every tick and keeps writing its error after the
                            // earlier clear.
                            if (!m_queues_loaded && m_ws.m_ctx.myQueues != null)
                            {
                                Load_Queues();
                            }
                            if (!string.IsNullOrEmpty(Telno.Text))
                            {
                                // A false result leaves the number in Telno, so it is retried on
                                // the next tick until it is dialled or dropped.
                                if (!TriggerOutboundCall(Telno.Text))
                                {
                                    if (LoopCount > 40)
                                    {
                                        Logger.GenLogger.Info("Could not dial: " + Telno.Text);
                                        Telno.Text = string.Empty;
                                        LoopCount = 0;
                                    }
                                    else
                                    {
                                        LoopCount = LoopCount + 1;
                                    }
                                }
                            }
                            UpdateInfoLabel();

                            if (DebugLoopCount > 30)
                            {
                                Logger.GenLogger.Info("MainWindowLoop Still running");
                                DebugLoopCount = 0;
                            }
                            else
                            {
                                DebugLoopCount = DebugLoopCount + 1;
                            }
                            // Stored at the end of the tick, so the next tick's NewState is
                            // compared with what was shown this time.
                            if (LabelAgentStateText.Content != null)
                            {
                                OldState = LabelAgentStateText.Content.ToString();
                            }
                        }
                    }, m_cts?.Token ?? CancellationToken.None, uiScheduler).GetAwaiter().GetResult();
                }
                catch (ObjectDisposedException)
                {
                    Log.Debug("BackgroundUIUpdater: CancellationTokenSource disposed during shutdown, exiting update loop gracefully");
                    break;
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("BackgroundUIUpdater: Operation cancelled by user or system, stopping background UI updates");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "BackgroundUIUpdater: error in a UI update");
                }
            }
        }

        /// <summary>
        /// Returns true only when a dial request was sent. That needs three things: an agent state
        /// that allows calls, loaded queues, and a queue that resolves to an id. A queue named by a
        /// "queue=" parameter wins over the combo box. Telno and the target queue are both cleared
        /// after sending, so the next number uses the combo selection unless a new parameter names
        /// a queue.
        /// </summary>
        private bool TriggerOutboundCall(string Telno)
        {
            bool result = false;
            if (Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws))
            {
                if (m_queues_loaded)
                {
                    int queueId;
                    if (!string.IsNullOrEmpty(TargetQueue.Content.ToString()))
                    {
                        queueId = Select_Queue(TargetQueue.Content.ToString());
                    }
                    else
                    {
                        // Combo index equals list index because Load_Queues adds names in list
                        // order.
                        queueId = m_ws.m_ctx.myQueues[QueueComboBox.SelectedIndex].id;
                    }

                    if (queueId != -1)
                    {
                        CCdial(Telno, queueId);
                        this.Telno.Text = string.Empty;
                        this.TargetQueue.Content = string.Empty;
                        result = true;
                    }
                    else
                    {
                        // A named queue that does not match is logged on every retry until the
                        // loop's failure counter drops the number.
                        Logger.StoreLog("failed to dial -  invalid queue: " + this.TargetQueue.Content?.ToString() + "passed in tel: string", LoggingEventFrom.USER);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// During an incoming call or wrap-up, a state-styled button takes the icon's place so the
        /// agent can end the call or the wrap-up. The z-index swap keeps the visible control on top
        /// of the hidden one.
        /// </summary>
        private void ActivateActionButton()
        {
            if (m_ws.m_ctx.agentState == StatusEnum.INCOMINGCALL || m_ws.m_ctx.agentState == StatusEnum.TIMED)
            {
                AgentState.SetImageForAgentStatusButton((int)m_ws.m_ctx.agentState, DisconnectButton);
                AgentStateIcon.Visibility = Visibility.Hidden;
                DisconnectButton.Visibility = Visibility.Visible;
                AgentStateIcon.SetValue(Panel.ZIndexProperty, 1);
                DisconnectButton.SetValue(Panel.ZIndexProperty, 10);
            }
            else
            {
                AgentStateIcon.Visibility = Visibility.Visible;
                DisconnectButton.Visibility = Visibility.Hidden;
                AgentStateIcon.SetValue(Panel.ZIndexProperty, 10);
                DisconnectButton.SetValue(Panel.ZIndexProperty, 1);
            }
        }

        /// <summary>
        /// Sets TelnoUX by priority. A waiting number is shown first, as is and with no style
        /// change. Otherwise an incoming caller ID is shown in bold blue, and an alerting or
        /// dialling caller ID in bold orange. Any other state resets the style but keeps the text.
        /// Whether the agent can currently place calls makes the box read-only and grey.
        /// </summary>
        private void UpdateInfoLabel()
        {
            if (!string.IsNullOrEmpty(Telno.Text))
            {
                TelnoUX.Text = Telno.Text;
            }
            else if (m_ws.m_ctx.agentState == StatusEnum.INCOMINGCALL)
            {
                TelnoUX.FontWeight = FontWeights.UltraBold;
                TelnoUX.Foreground = Brushes.Blue;
                TelnoUX.Text = m_ws.m_ctx.incomingCli;
            }
            else if (m_ws.m_ctx.agentState == AgentState.ALERTING)
            {
                TelnoUX.FontWeight = FontWeights.UltraBold;
                TelnoUX.Foreground = Brushes.Orange;
                TelnoUX.Text = m_ws.m_ctx.incomingCli;
            }
            else if (m_ws.m_ctx.agentState == AgentState.DIALLING_CONTACT)
            {
                TelnoUX.FontWeight = FontWeights.UltraBold;
                TelnoUX.Foreground = Brushes.Orange;
                TelnoUX.Text = m_ws.m_ctx.incomingCli;
            }
            else
            {
                TelnoUX.FontWeight = FontWeights.Normal;
                TelnoUX.Foreground = Brushes.Black;
            }

            TelnoUX.IsReadOnly = !Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws);
            TelnoUX.Background = TelnoUX.IsReadOnly ? Brushes.LightGray : Brushes.White;
        }

        private static void SetTimer(int SecondsDuration)
        {
            aTimer = new System.Timers.Timer(SecondsDuration);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += OnTimedEvent;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Console.WriteLine("The Elapsed event was raised at {0:HH:mm:ss.fff}",e.SignalTime);

        }

        /// <summary>
        /// The button's text picks the action. Any text other than the connect label means cancel
        /// or log off: the session is disconnected and the other connection's status is reset to
        /// NotStarted. The connect label means a fresh session replaces any old one, and the text
        /// becomes Cancel until the loop sees Connected and shows Disconnect.
        /// </summary>
        private async void ConnectButton_Click(object sender, EventArgs e)
        {
            if ((string) ConnectButton.Content != DynamicStrings.ConnectToContactCentre) // Cancel and Logoff
            {
                this.ConnectButton.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                this.ConnectButton.Content = DynamicStrings.ConnectToContactCentre;

                if (m_ws != null)
                {
                    await m_ws.DisconnectAsync(true);
                }
                ConnectButton.IsEnabled = true;
                Mouse.OverrideCursor = Cursors.Arrow;
                connectionManager.AltatecConnectionStatusChanged(AltatecConnectionStatus.NotStarted);
                
            }
            else
            {
                if (m_ws != null)
                { 
                    // The old session is disposed before a new one is made, so at most one session
                    // object is held at a time.
                    m_ws.Dispose();
                }

                m_ws = new MyWebSocket(this.router, this.connectionManager);
                this.ConnectButton.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                m_ws.Connect(this.UserNameTextBox.Text, this.PasswordBox.Password, Properties.Settings.Default.CompanyId);

                this.ConnectButton.IsEnabled = true;
                Mouse.OverrideCursor = Cursors.Arrow;
                this.ConnectButton.Content = UIStrings.Cancel;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging any part of its body with the left button.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var SettingsWindow = new SettingsWindow();
            SettingsWindow.ShowDialog();
        }

        /// <summary>
        /// The animation runs only while the window is expanded, so repeated calls do not hide it
        /// twice. The window stays on top afterwards.
        /// </summary>
        public void HideMainWindowAfterSuccessfulConnection()
        {
            if (isBeingShown)
            {
                Animations.HideFormAnimation(router, this, MainWindow.HeightProperty);
            }
            isBeingShown = false;
            Topmost = true;
        }

        private void ExitIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Do you want to close ConConnect?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Logger.GenLogger.Info("calling shutdown - 1");
                Utils.Shutdown("User closing application");
            }
        }
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.GenLogger.Info("calling shutdown - from LogoutButton_Click");
            // Logout shuts this copy down and starts a new one as it exits, so the new copy does
            // not find this one still running and quit.
            Application.Current.Exit += (s, a) => System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Utils.Shutdown("User closing application");
            
        }

        private void hideLogin(bool hide)
        {
            if (hide)
            {
                UserNameLabel.Visibility = Visibility.Hidden;
                PasswordLabel.Visibility = Visibility.Hidden;

                this.UserNameTextBox.Visibility = Visibility.Hidden;
                this.PasswordBox.Visibility = Visibility.Hidden;
            }
            else
            {
                UserNameLabel.Visibility = Visibility.Visible;
                PasswordLabel.Visibility = Visibility.Visible;
                this.UserNameTextBox.Visibility = Visibility.Visible;
                this.PasswordBox.Visibility = Visibility.Visible;
            }
        }
        private void OnAltatecConnectionStatusChanged(object sender, AltatecConnectionStatusChangeEventArgs e)
        {
            // Writes to the UI without going through the dispatcher, unlike the contact-centre
            // handler below, so this handler needs to be raised on the UI thread.
            ALTATECCircle.Fill = new SolidColorBrush(ConnectionStatusManager.AltatecStatusToColor(e.Status));
        }
        private void OnCcConnectionStatusChanged(object sender, ContactCentreConnectionStatusChangeEventArgs e)
        {
            // Queued with BeginInvoke so the contact-centre status event can be raised from any
            // thread. Only failure-type statuses set an error; other statuses just recolour the
            // circle.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(e.Status));
                if (e.Status == ContactCentreConnectionStatus.Failed ||
                     e.Status == ContactCentreConnectionStatus.TimedOut)
                {
                    ErrorLabel.Content = "Could not connect to Horizon Contact. Please contact your system administrator.";
                }
                if (e.Status == ContactCentreConnectionStatus.CouldNotObtainConnectionDetails)
                {
                    ErrorLabel.Content = "Could not obtain ALTATEC connection details. Please contact Support.";
                }
                if (e.Status == ContactCentreConnectionStatus.NoValidDomain)
                {
                    ErrorLabel.Content = "Login to Horizon Contact failed. No valid domain provided";
                }

            }));
           
        }

        /// <summary>
        /// When another button is the one that hides the window, the click moves to click-to-dial.
        /// Otherwise it toggles the window: it hides when shown, or refreshes the patient and shows
        /// again when hidden. The refresh happens only when this instance is also a
        /// ClickToDialWindow; otherwise the click moves to click-to-dial.
        /// </summary>
        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
             
            if (CallButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                Utils.MoveToClickToDial(router, this);
            }
            else
            {
                if (isBeingShown)
                {
                    Animations.HideFormAnimation(router, this, MainWindow.HeightProperty);
                }
                else
                {
                    ClickToDialWindow clicktodialform = (object)this as ClickToDialWindow;
                    if (clicktodialform != null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        clicktodialform.RefreshAltatecPatient();
                        Mouse.OverrideCursor = Cursors.Arrow;
                        Animations.ShowFormAnimation(router, this, MainWindow.HeightProperty);
                    }
                    else
                    {
                        Utils.MoveToClickToDial(router, this);
                    }
                }
                isBeingShown = !isBeingShown;
            }          
        }

        /// <summary>
        /// Names go in list order, so a combo index can be used straight as a queue-list index.
        /// With no queues an error is shown and the flag stays false.
        /// </summary>
        private void Load_Queues()
        {
            if (!m_ws.m_ctx.myQueues.Any())
            {
                this.ErrorLabel.Content = "Cannot dial - no outbound queue configured";
            }
            else
            {
                for (int i = 0; i < m_ws.m_ctx.myQueues.Count; i++)
                {
                    this.QueueComboBox.Items.Add(m_ws.m_ctx.myQueues[i].name);
                }
                this.QueueComboBox.SelectedIndex = 0;
            }
            if (m_ws.m_ctx.myQueues.Count > 0)
            {
                m_queues_loaded = true;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the name; the first match is also selected in the combo
        /// box. Example: with Sales (id 7) and Support (id 9), "Support" selects index 1 and
        /// returns 9, while "support" returns -1 and sets the error.
        /// </summary>
        private int Select_Queue(string queue_name)
        {
            ErrorLabel.Content = string.Empty;
            for (int i = 0; i < m_ws.m_ctx.myQueues.Count; i++)
            {
                if (m_ws.m_ctx.myQueues[i].name == queue_name)
                {
                    this.QueueComboBox.SelectedIndex = i;
                    return m_ws.m_ctx.myQueues[i].id;
                }
            }
            this.ErrorLabel.Content = "Cannot dial - no outbound queue matches";
            return -1;
        }

        private void SearchTaskbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTaskbarButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                router.ShowManualSearch(m_ws.m_ctx, m_ws);
            }
            else
            {
                if (isBeingShown)
                {
                    Animations.HideFormAnimation(router, this, MainWindow.HeightProperty);
                }
                else
                {
                    // A screen-pop window opens manual search instead, and returns before
                    // isBeingShown is flipped.
                    if (this is ScreenPopWindow)
                    {
                        router.ShowManualSearch(m_ws.m_ctx, m_ws);
                        return;
                    }
                    else
                    {
                        Animations.ShowFormAnimation(router, this, MainWindow.HeightProperty);
                    }
                }
                isBeingShown = !isBeingShown;
            }
        }

        private void Minimize_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private async void Telno_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        private async void Telno_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnHotKeyHandler(HotKey hotkey)
        {
            DialHighlightedNumber();
        }

        /// <summary>
        /// The clipboard is saved first and restored after the selection has been copied and read,
        /// so the user's clipboard content comes back. Writing the result to Telno is enough to
        /// dial, because the polling loop dials any non-empty Telno.
        /// </summary>
        private void DialHighlightedNumber()
        {
            var ccd = new Services.CopyClipboard();
            ccd.StoreCurrentClipBoardValue();

            // Blocks the UI thread until the copied text is read. The first await in CopyNumber
            // uses ConfigureAwait(false), so the code after it is not posted back to the blocked
            // thread.
            string scrubbed = myContext.StripChars(CopyNumber(ccd).GetAwaiter().GetResult());
            this.Telno.Text = scrubbed;

            ccd.RestoreCurrentClipBoardValue();
        }

        private async Task<string> CopyNumber(Services.CopyClipboard cc)
        {
            // The copy runs on a thread-pool task, away from the UI thread waiting in
            // DialHighlightedNumber.
            var copyTask = Task.Factory.StartNew(() => Services.CopyClipboard.fetchSelectionToClipboard());
            
            await copyTask.ConfigureAwait(false);
            copyTask.Wait();
            return await cc.getClipBoardValue();
        }

        /// <summary>
        /// Chooses by state: an incoming call is disconnected and wrap-up is ended. In any state
        /// the displayed number is cleared.
        /// </summary>
        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_ws.m_ctx.agentState == StatusEnum.INCOMINGCALL)
            {
                CCDisconnect();
            }
            else if (m_ws.m_ctx.agentState == StatusEnum.TIMED)
            {
                CCExitWrapup();
            }
            this.TelnoUX.Text = string.Empty;
        }

        private void TelnoUX_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void TelnoUX_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void TelnoUX_DragEnter(object sender, MouseButtonEventArgs e)
        {
            // Copying the shown number into Telno hands it to the polling loop, which dials it on
            // its next connected tick.
            Telno.Text = TelnoUX.Text;
        }

        private void TelnoUX_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void TelnoUX_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the queue selected in the combo box. Nothing is dialled until the queues are
        /// loaded, because before that there is no session or selected queue.
        /// </summary>
        void DialNumber(string phoneNumber)
        {
            if (!m_queues_loaded)
            {
                return;
            }
            int queueId = m_ws.m_ctx.myQueues[QueueComboBox.SelectedIndex].id;
            // Stored on the router before the request is sent, so the number is known there once
            // the call progresses.
            router.numberBeingCalled = phoneNumber;
            // Only a masked form of the number is logged.
            Logger.StoreLog("Placing Outbound Call from Queue " + queueId.ToString() + " to number " + Utils.HideLastCharacters(phoneNumber), LoggingEventFrom.CONTACT);
            DialNumber(queueId, phoneNumber);
        }

        void DialNumber(int queueId, string phoneNumber)
        {
            // Adds the country code but does not strip characters; the Enter path passes a number
            // that has already been normalised.
            dialRequest dialrequest = new dialRequest { type = "outboundCall", destination = myContext.AddInternationalCountryCode(phoneNumber), queueId = queueId, id = 1 };
            m_ws.sendMessage(dialrequest);
        }

        private void TelnoUX_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // An empty or whitespace message means the number is valid. The dial then goes
                // straight out on the combo queue, bypassing Telno and TargetQueue.
                ValidateNumberResponse validateNumberResponse = PhoneNumberValidationService.Validate(TelnoUX.Text, phoneNumberNormalisationConfig);
                if (string.IsNullOrWhiteSpace(validateNumberResponse.Message))
                {
                    DialNumber(PhoneNumberValidationService.NormaliseNumber(TelnoUX.Text, phoneNumberNormalisationConfig));
                }
                else
                {
                    MessageBox.Show(validateNumberResponse.Message, Properties.Settings.Default.AgentType + ": Invalid Phone Number", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        /// <summary>
        /// A new checker runs on each connected tick. A required update shows a message on the
        /// default desktop and shuts down. A recommended one only sets InfoLabel, and any other
        /// result does nothing.
        /// </summary>
        private void HandleApplicationVersionCheck()
        {

            var applicationVersionChecker = new ApplicationVersionChecker();
            var applicationCheckResult = applicationVersionChecker.CheckAndHandleVersion(endpointManager.SettingsProvider, out var message, out var caption);
            switch (applicationCheckResult)
            {
                case ApplicationVersionCheckerResult.UpdateRequired:
                    System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    Utils.Shutdown(caption);
                    break;
                case ApplicationVersionCheckerResult.UpdateRecommended:
                    InfoLabel.Content = message;
                    break;
                default:
                    break;

            }
        }
        public void Dispose()
        {
            try
            {
                // Cancel comes before Dispose so a waiting tick is cancelled. After that, the
                // loop's next Token read throws ObjectDisposedException and the loop exits.
                m_cts?.Cancel();
                m_cts?.Dispose();
                m_ws?.Dispose(); 
                
                // Detaching stops the status manager from calling into this window after disposal.
                if (connectionManager != null)
                {
                    connectionManager.OnCcConnectionStatusChange -= OnCcConnectionStatusChanged;
                    connectionManager.OnAltatecConnectionStatusChange -= OnAltatecConnectionStatusChanged;
                }
                
                aTimer?.Stop();
                aTimer?.Dispose();
                
                Log.Debug("MainWindow disposed successfully");
            }
            catch (Exception ex)
            {
                // Failures during disposal are logged and not rethrown.
                Log.Warn($"Error during MainWindow disposal: {ex.Message}");
            }
        }
    }
}

#endregion UIEvents

/*
 * An always-on-top WPF window that shows the agent's name and state and the patient currently open
 * in the patient system, and lets the agent call that patient's home or mobile number from a
 * chosen queue. The constructor subscribes to ConnectionStatusManager events to colour two status
 * circles. It then starts a long-running background loop that queues a UI-thread refresh of the
 * agent details and call buttons every UIUpdatePeriodMillis. Patient data is fetched on demand
 * through altatecComms, when the agent refreshes or expands the window, and is kept in
 * currentPatient for SetCallButtons and the dial handlers. Dialling builds a dialRequest and sends
 * it over the shared MyWebSocket, while the hide and show buttons flip isBeingShown and animate
 * the window height through Router.
 */
using ConConnect.Services;
using ConConnect.Services.ConnectionStatus;
using ConConnect.Services.AltatecCommunications;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ConConnect
{
    [ExcludeFromCodeCoverage]
    public partial class ClickToDialWindow : Window
    {
        /// <summary>
        /// Shared NLog logger, also handed to AltatecErrorHandler when ALTATEC calls fail.
        /// </summary>
        private static readonly NLog.ILogger Log = Logger.GenLogger;
        /// <summary>
        /// The token is passed to StartNew and checked at the top of every BackgroundUIUpdater
        /// iteration, which stops the loop once cancellation is requested.
        /// </summary>
        private System.Threading.CancellationTokenSource m_cts;
        private MyWebSocket m_ws;
        private Router router;
        private AltatecComms altatecComms;
        private ConnectionStatusManager connectionManager;
        /// <summary>
        /// This is null until a refresh succeeds, and refreshPatient sets it back to null whenever
        /// a lookup fails.
        /// </summary>
        private Registration currentPatient { get; set; }
        /// <summary>
        /// Set to true the first time ShowPatientDetails displays a record, and never reset in this
        /// class; SetCallButtons requires it as well as a non-null currentPatient.
        /// </summary>
        private bool m_patient_selected = false;
        /// <summary>
        /// True while the window is expanded. The hide and show handlers flip it after animating,
        /// but not on their early-return paths.
        /// </summary>
        bool isBeingShown = true;

        public ClickToDialWindow(MyWebSocket webSocket, Router router, AltatecComms altatecComms, ConnectionStatusManager connectionManager)
        {
            this.connectionManager = connectionManager;
            connectionManager.OnAltatecConnectionStatusChange += OnAltatecConnectionStatusChanged;
            connectionManager.OnCcConnectionStatusChange += OnCcConnectionStatusChanged;

            Topmost = true;
            this.altatecComms = altatecComms;
            this.router = router;
            this.m_ws = webSocket;
            InitializeComponent();
            // The button starts with the hide label because the window opens expanded, matching
            // isBeingShown being true.
            CallButton.Content = UIStrings.HideButton;
            // This must run after InitializeComponent, because ALTATECCircle and ContactCentreCircle
            // are created there.
            SetConnectionStatusOnStartup();

            // Fills the patient labels with placeholders so that no stale or empty text shows
            // before a patient is loaded.
            clearPatientrecord();

            this.m_cts = new System.Threading.CancellationTokenSource();

            // The scheduler is captured here on the constructing UI thread. The loop runs on a
            // pool thread and posts its control updates back through this scheduler, because WPF
            // controls may only be touched from their own thread.
            System.Threading.Tasks.TaskScheduler uiScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            // LongRunning asks for a dedicated thread, because this loop blocks for its whole life
            // on Wait.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                BackgroundUIUpdater(uiScheduler);
            }, this.m_cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        void SetConnectionStatusOnStartup()
        {
            ALTATECCircle.Fill = new SolidColorBrush(ConnectionStatusManager.AltatecStatusToColor(connectionManager.AltatecConnectionStatus));
            ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(connectionManager.CcConnectionStatus));
        }

        /// <summary>
        /// Unlike the contact-centre handler, this sets controls directly without going through the
        /// Dispatcher, so it must be raised on the UI thread.
        /// </summary>
        void OnAltatecConnectionStatusChanged(object sender, AltatecConnectionStatusChangeEventArgs e)
        {
            ALTATECCircle.Fill = new SolidColorBrush(ConnectionStatusManager.AltatecStatusToColor(e.Status));

            if (e.Status == AltatecConnectionStatus.ConnectionFailed)
            {
                // The Logout button only appears after an ALTATEC connection failure and otherwise
                // stays collapsed.
                LogoutButton.Visibility = Visibility.Visible;
            }
        }

        void OnCcConnectionStatusChanged(object sender, ContactCentreConnectionStatusChangeEventArgs e)
        {
            // BeginInvoke queues the update onto the UI thread without blocking the thread that
            // raised the event.
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(e.Status));

                // Failed and TimedOut show the same message, and any other status leaves
                // ErrorLabel unchanged.
                if (e.Status == ContactCentreConnectionStatus.Failed
                || e.Status == ContactCentreConnectionStatus.TimedOut)
                {
                    ErrorLabel.Content = "Could not connect to Horizon Contact. Please contact your system administrator.";
                }

                if (e.Status == ContactCentreConnectionStatus.CouldNotObtainConnectionDetails)
                {
                    ErrorLabel.Content = "Could not obtain ALTATEC connection details. Please contact Support.";
                }
            }));
        }

        private void clearPatientrecord()
        {
            PatientNameLabel.Content = " ";
            PatientHomePhoneLabel.Content = " ";
            PatientRecordNumberStreet.Content = " ";
            PatientRecordVillageTown.Content = " ";
            PatientRecordCountyPostcode.Content = " ";
            PatientRecordHomePhone.Content = "No Home Phone Provided";
            PatientRecordMobile.Content = "No Mobile Phone Provided";
        }

        /// <summary>
        /// A null record returns at once and leaves both currentPatient and the displayed labels as
        /// they were.
        /// </summary>
        public void ShowPatientDetails(Registration patientRecord)
        {
            if (patientRecord == null) { return; };

            this.currentPatient = patientRecord;

            // reset display
            this.clearPatientrecord();

            m_patient_selected = true;

            // Address and every name and address part must be non-null, because concatStrings
            // reads their Length.
            PatientNameLabel.Content = concatStrings(patientRecord.FirstNames, patientRecord.FamilyName);
            PatientRecordNumberStreet.Content = concatStrings(patientRecord.Address.HouseNameFlat, patientRecord.Address.Street);
            PatientRecordVillageTown.Content = concatStrings(patientRecord.Address.Village, patientRecord.Address.Town);
            PatientRecordCountyPostcode.Content = concatStrings(patientRecord.Address.County, patientRecord.Address.PostCode);

            // A null phone number keeps the "No ... Provided" placeholder, but an empty string
            // replaces it with blank text.
            if (patientRecord.HomeTelephone != null)
            {
                PatientRecordHomePhone.Content = patientRecord.HomeTelephone;
            }
            if (patientRecord.Mobile != null)
            {
                PatientRecordMobile.Content = patientRecord.Mobile;
            }
        }

        /// <summary>
        /// Joins two parts with one space and skips an empty part. For example, ("John","Smith")
        /// gives "John Smith", ("","Smith") gives "Smith", and ("John","") gives "John". firstPart
        /// must never be null, and secondPart must not be null when firstPart is non-empty.
        /// </summary>
        private string concatStrings(string firstPart, string secondPart)
        {
            string result = firstPart;
            if (result.Length == 0)
            {
                result = secondPart;
            }
            else if (secondPart.Length != 0)
            {
                result = result + " " + secondPart;
            }
            return result;
        }

        /// <summary>
        /// Each pass creates a delay task, attaches the UI update as its continuation on
        /// uiScheduler, and blocks on Wait. Updates therefore happen at most once per period and
        /// never overlap. Cancellation ends the loop by throwing OperationCanceledException from
        /// ThrowIfCancellationRequested.
        /// </summary>
        void BackgroundUIUpdater(System.Threading.Tasks.TaskScheduler uiScheduler)
        {
            if (this.m_cts == null) { this.m_cts = new System.Threading.CancellationTokenSource(); }

            for (; ; )
            {
                m_cts.Token.ThrowIfCancellationRequested();

                // The token given here is the continuation's state argument e, not a cancellation
                // token for it.
                System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(ConConnect.Properties.Settings.Default.UIUpdatePeriodMillis)).
                    ContinueWith(
                    // update UI                
                    (d, e) =>
                    {
                        this.AgentNameLabel.Content = this.m_ws.agentName;
                        this.LabelAgentStateText.Content = this.m_ws.m_ctx.agentState_name;
                        AgentState.SetImageForAgentStatus((int)this.m_ws.m_ctx.agentState, this.AgentStateIcon);
                        AgentState.SetIconForAgentStatus((int)this.m_ws.m_ctx.agentState);

                        // When the agent's status forbids calls, both buttons are disabled
                        // whatever patient is loaded; otherwise SetCallButtons makes the decision.
                        if (Utils.CanPlaceCallsWithCurrentAgentStatus(this.m_ws))
                        {
                            SetCallButtons();
                        }
                        else
                        {
                            CallMobileButton.IsEnabled = false;
                            CallHomeButton.IsEnabled = false;
                        }


                    }, m_cts.Token, uiScheduler)
                    .Wait();
            }
        }

        private void DialPatient(string PhoneNumber)
        {
            // The combo box index maps straight onto myQueues. This relies on ComboBox_Loaded
            // adding queue names in myQueues order and on an item being selected.
            int selectedQueueId = this.m_ws.m_ctx.myQueues[this.QueueComboBox.SelectedIndex].id;
            this.router.numberBeingCalled = PhoneNumber;

            // Only a masked form of the number is written to the log.
            Logger.StoreLog($"Placing Outbound Call from Queue {selectedQueueId} to number {Utils.HideLastCharacters(PhoneNumber)}", LoggingEventFrom.CONTACT);

            this.CallCurrentPatient(selectedQueueId, PhoneNumber);
        }

        public void CallCurrentPatient(int QueueID, string PhoneNumber)
        {
            dialRequest dr = new dialRequest
            {
                type = "outboundCall",
                destination = myContext.AddInternationalCountryCode(PhoneNumber),
                queueId = QueueID,
                id = 1
            };

            this.m_ws.sendMessage(dr, true);

        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // With no queues the combo box stays empty. SetCallButtons' Count check then keeps
            // both call buttons disabled, so DialPatient is never reached with an invalid index.
            if (m_ws.m_ctx.myQueues.Count == 0)
            {
                ErrorLabel.Content = "Cannot dial - no outbound queue configured";
                return;
            }

            for (int j = 0; j < m_ws.m_ctx.myQueues.Count; j++)
            {
                this.QueueComboBox.Items.Add(m_ws.m_ctx.myQueues[j].name);
            }
            // Selecting the first queue ensures DialPatient always has a valid index to read.
            this.QueueComboBox.SelectedIndex = 0;
        }

        private void CallHomeButton_Click_1(object sender, RoutedEventArgs e)
        {
            // This click can only happen while SetCallButtons has the button enabled, which
            // requires currentPatient and a home number.
            this.DialPatient(currentPatient.HomeTelephone);
        }

        private void CallMobileButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialPatient(currentPatient.Mobile);
        }

        private void RefreshButton_Click_1(object sender, RoutedEventArgs e)
        {
            RefreshAltatecPatient();
        }

        public void RefreshAltatecPatient()
        {
            // The ALTATEC calls below run synchronously on the UI thread, so a wait cursor covers
            // them.
            Mouse.OverrideCursor = Cursors.Wait;
            refreshPatient();
            SetCallButtons();
            Mouse.OverrideCursor = null;
        }

        public void refreshPatient()
        {
            // A failed lookup stores null here, and ShowPatientDetails then returns early. The old
            // labels stay on screen, but SetCallButtons disables calling.
            currentPatient = GetCurrentPatientRecord();
            ShowPatientDetails(currentPatient);
        }

        private Registration GetCurrentPatientRecord()
        {
            Registration newPatient = new Registration();

            var currentPatientIdResponse = this.altatecComms.GetCurrentPatientID();
            // Any ALTATEC error text goes to ErrorLabel before the success check, so failures are
            // shown as well as returning null.
            AltatecErrorHandler.DisplayErrorsIfAny(currentPatientIdResponse, this.ErrorLabel, Log);
            if (!currentPatientIdResponse.success) { return null; }
            // An id of -1 means ALTATEC has no patient open.
            if (currentPatientIdResponse.altatecData.currentPatientId == -1)
            {
                ErrorLabel.Content = "No Patient Selected";
                return null;
            }

            var currentPatientOutcome = this.altatecComms.GetPatientDemographic(currentPatientIdResponse.altatecData.currentPatientId);
            AltatecErrorHandler.DisplayErrorsIfAny(currentPatientOutcome, this.ErrorLabel, Log);
            if (!currentPatientOutcome.success) { return null; }

            return currentPatientOutcome.altatecData.patientRecord;
        }

        public void SetCallButtons()
        {
            // All three conditions must hold: a record is loaded, a patient has been shown at
            // least once, and at least one queue exists.
            if (currentPatient != null && m_patient_selected && (this.m_ws.m_ctx.myQueues.Count > 0))
            {
                // The call status is checked again here because RefreshAltatecPatient calls this
                // method directly, without the background loop's own check.
                CallHomeButton.IsEnabled = (currentPatient.HomeTelephone != null) && Utils.CanPlaceCallsWithCurrentAgentStatus(this.m_ws);
                CallMobileButton.IsEnabled = (currentPatient.Mobile != null) && Utils.CanPlaceCallsWithCurrentAgentStatus(this.m_ws);
            }
            else
            {
                CallMobileButton.IsEnabled = false;
                CallHomeButton.IsEnabled = false;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void ExitIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("Do you want to close ConConnect?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Utils.Shutdown("User closing application");
            }
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Shuts this copy down and starts a new instance of this executable as it exits.
            Application.Current.Exit += (s, a) => System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            Utils.Shutdown("User closing application");
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the button that Utils reports as hiding this window toggles it; any other click
            // switches to the click-to-dial view instead.
            var buttonThatHidesWindow = Utils.GetButtonThatHidesWindow(router, this);
            if (this.CallButton != buttonThatHidesWindow)
            {
                Utils.MoveToClickToDial(router, this);
                return;
            }

            if (isBeingShown == true)
            {
                Animations.HideFormAnimation(router, this, ClickToDialWindow.HeightProperty);
            }
            else
            {
                ClickToDialWindow window = this as ClickToDialWindow;

                if (window != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The patient is re-read from ALTATEC before expanding, so the shown window has
                    // current details.
                    window.RefreshAltatecPatient();
                    Mouse.OverrideCursor = null;
                    Animations.ShowFormAnimation(router, this, ClickToDialWindow.HeightProperty);
                }
                else
                {
                    Utils.MoveToClickToDial(router, this);
                }
            }

            // Reached after either animation, so the flag follows the new state. The early return
            // above leaves it unchanged.
            isBeingShown = !isBeingShown;
        }

        private void SearchTaskbarButton_Click(object sender, RoutedEventArgs e)
        {
            var buttonThatHidesWindow = Utils.GetButtonThatHidesWindow(router, this);
            if (this.SearchTaskbarButton != buttonThatHidesWindow)
            {
                router.ShowManualSearch(this.m_ws.m_ctx, this.m_ws);
                return;
            }

            if (isBeingShown == true)
            {
                Animations.HideFormAnimation(router, this, ClickToDialWindow.HeightProperty);
            }
            else
            {
                // For a ScreenPopWindow, expanding opens manual search instead of animating, and
                // it returns without flipping isBeingShown.
                if (this is ScreenPopWindow)
                {
                    router.ShowManualSearch(this.m_ws.m_ctx, this.m_ws);
                    return;
                }
                else
                {
                    Animations.ShowFormAnimation(router, this, ClickToDialWindow.HeightProperty);
                }

            }

            isBeingShown = !isBeingShown;
        }

        private void Minimize_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using System.Threading;
using System.Windows.Threading;
using ConConnect.Services;
using ConConnect.Services.ConnectionStatus;
using ConConnect.Services.AltatecCommunications;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ConConnect.Windows
    //  Class for the UI based Manual Search Window. The window is an extension of the WPF Window class
{

    public partial class ManualSearchWindow : Window
    {
        /// <summary>
        /// Search results, connection lights and agent state for the manual phone search; the agent
        /// labels are refreshed on a periodic loop.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private CancellationTokenSource m_cts;
        private MyWebSocket m_ws;
        private bool firstPatient = true;
        private bool isBeingShown = true;
        private myContext m_context;
        private AltatecComms altatecComms;
        /// <summary>
        /// Matches any run of characters other than digits and '+', so typed text containing one is
        /// rejected as a whole.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9+]+"); //regex that matches disallowed text
        private readonly ConnectionStatusManager connectionManager;
        /// <summary>
        /// Index of the last row of the current results whose patient was switched in
        /// successfully, or -1 before any; a failed switch reselects this row or clears the
        /// selection.
        /// </summary>
        private int m_PrevRowIndex;
        private Router router;


        public ManualSearchWindow(Router router, myContext myContext, MyWebSocket m_ws, ConnectionStatusManager connectionManager)
        {
            this.connectionManager = connectionManager;
            altatecComms = router.altatecComms;
            this.router = router;
            this.m_ws = m_ws;
            Topmost = true;

            m_context = myContext;
            InitializeComponent();

            connectionManager.OnAltatecConnectionStatusChange += OnAltatecConnectionStatusChanged;
            connectionManager.OnCcConnectionStatusChange += OnCcConnectionStatusChanged;
            SetConnectionStatusOnStartup();

            SearchTaskbarButton.Content = "↑ Hide";
            SearchingLabel.Visibility = Visibility.Hidden;

            // initialise the background thread that deals with UI work in a synchronisation way, to avoid cross thread issues
            CancellationTokenSource cts = new CancellationTokenSource();
            TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // LongRunning gives the polling loop its own thread, because it blocks on Wait and
            // would otherwise hold a pool thread for the window's lifetime.
            Task.Factory.StartNew(() =>
            {
                BackgroundUIUpdater(uiScheduler);
            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        // Displays a list of results based of the patients that have one or more matching phone numbers
        async Task<Task> SearchBasedOnNumber()
        {
            // The short delay lets the wait cursor and the "Searching..." label render before the
            // search call, which runs on the UI thread and blocks it.
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Delay(100);

            string phoneNumberText = PhoneNumberInsertedTextBox.Text;
            Services.Logger.StoreLog("Manual search from user, number " + Utils.HideLastCharacters(phoneNumberText),
                LoggingEventFrom.USER);

            // The number is sent with any international country code removed.
            AltatecOutcome altatecOutcome = altatecComms.GetMatchedPatients(myContext.RemoveInternationalCountryCode(phoneNumberText));
            AltatecErrorHandler.DisplayErrorsIfAny(altatecOutcome, ErrorLabel, logger);
            // The searching label is hidden whether or not the search succeeded; on failure the
            // grid stays empty and only the error label is shown.
            SearchingLabel.Visibility = Visibility.Hidden;

            if (altatecOutcome.success)
            {
                FillDataGridValues(altatecOutcome.altatecData.patientSearch);
            }

            Mouse.OverrideCursor = Cursors.Arrow;

            // Returns a completed task so callers can await the whole method; the inner task
            // carries nothing.
            return Task.CompletedTask;
        }

        private void SetConnectionStatusOnStartup()
        {
            ALTATECCircle.Fill = new SolidColorBrush(ConnectionStatusManager.AltatecStatusToColor(connectionManager.AltatecConnectionStatus));
            ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(connectionManager.CcConnectionStatus));
        }

        /// <summary>
        /// Once the clinical system connection has failed, the log out button stays visible; a
        /// later status change does not hide it.
        /// </summary>
        private void OnAltatecConnectionStatusChanged(object sender, AltatecConnectionStatusChangeEventArgs e)
        {
            ALTATECCircle.Fill = new SolidColorBrush(ConnectionStatusManager.AltatecStatusToColor(e.Status));
            if (e.Status == AltatecConnectionStatus.ConnectionFailed)
            {
                LogoutButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Contact centre status changes are marshalled to the UI thread through the dispatcher
        /// before any control is touched.
        /// </summary>
        private void OnCcConnectionStatusChanged(object sender, ContactCentreConnectionStatusChangeEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(e.Status));
                if (e.Status == ContactCentreConnectionStatus.Failed || e.Status == ContactCentreConnectionStatus.TimedOut)
                {
                    ErrorLabel.Content = "Could not connect to Horizon Contact. Please contact your system administrator.";
                }

                if (e.Status == ContactCentreConnectionStatus.CouldNotObtainConnectionDetails)
                {
                    ErrorLabel.Content = "Could not obtain ALTATEC connection details. Please contact Support.";
                }
            }));
        }

        /// <summary>
        /// Runs on a background thread and, each UIUpdatePeriodMillis, posts a label refresh to the
        /// UI scheduler, waiting for it before the next period so updates never pile up.
        /// </summary>
        private void BackgroundUIUpdater(TaskScheduler uiScheduler)
        {
            if (m_cts == null)
            {
                m_cts = new CancellationTokenSource();
            }

            while (true)
            {
                // m_cts is created here and not by the constructor's source, so only cancelling
                // m_cts ends this loop; the exception then ends the task.
                m_cts.Token.ThrowIfCancellationRequested();

                Task
                    .Delay(TimeSpan.FromMilliseconds(Properties.Settings.Default.UIUpdatePeriodMillis))
                    .ContinueWith((d, e) =>
                    {
                        //This ensures that the UI gets updated before we attempt to catch up
                        AgentNameLabel.Content = m_ws.agentName;
                        // Agent state values outside DIALLING to ON_CALL close the window back to
                        // login on the next refresh.
                        LabelAgentStateText.Content = m_ws.m_ctx.agentState_name;
                        AgentState.SetImageForAgentStatus((int)m_ws.m_ctx.agentState, AgentStateIcon);

                        //If in the ManualSearchWindow they go back to logged out state, close them back to the login window
                        if (m_context.agentState < AgentState.DIALLING ||
                            m_context.agentState > AgentState.ON_CALL) { router.CloseScreenPop(false); }

                    }, m_cts.Token, uiScheduler).Wait();
            }
        }

        // The result of hitting the back button
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            router.CloseScreenPop(true);
        }

        // The result of clicking a datagrid row in the search results
        private void PatientsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            //Without this, the combination of Loading a page and clicking {EXRL-353}
            if (PatientsDataGrid.SelectedCells.Count == 0) { return; }

            // A selection change fires for the initial selection, for reselection after a failed
            // switch and for a click; only a real change of row switches the patient.
            Mouse.OverrideCursor = Cursors.Wait;

            // A DBID that will not convert yields 0, which is then compared with the current
            // patient and may be sent to the swap call.
            int intSelectedPatientId = getSelectedPatientID();
            // The current patient is read first so that clicking the patient already open does not
            // trigger a swap.
            AltatecOutcome altatecOutcomeCurrentPatientId = altatecComms.GetCurrentPatientID();
            if (!altatecOutcomeCurrentPatientId.success)
            {
                AltatecErrorHandler.DisplayErrorsIfAny(altatecOutcomeCurrentPatientId, ErrorLabel, logger);
                Mouse.OverrideCursor = Cursors.Arrow;
                return;
            }
            // Only attempt to switch if the patient is different
            if (intSelectedPatientId != altatecOutcomeCurrentPatientId.altatecData.currentPatientId)
            {
                //Only change the patient on click of a different row, not on row remember of selection {EXRL-353}
                if (m_PrevRowIndex != PatientsDataGrid.SelectedIndex || firstPatient)
                {
                    if (switchAltatec(intSelectedPatientId))
                        firstPatient = false;
                }
            }

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        // Gets the ALTATEC patient ID for the DBID value of the patients return in the search results
        //  Returns zero on error
        private int getSelectedPatientID()
        {
            int intSelectedPatientId = 0;
            DataGridCellInfo cellInfoAltatecSmartCardNo = PatientsDataGrid.SelectedCells[0];
            // The cast assumes every grid row is a Patient, which holds because the grid is only
            // filled from patient search results.
            Patient patient = (Patient)cellInfoAltatecSmartCardNo.Item; //Patients are guaranteed in the datagrid {EXRL-353}

            try
            {
                // DBID is converted with Convert.ToInt32, so non-numeric or out-of-range values
                // log a warning and leave the result at 0.
                intSelectedPatientId = Convert.ToInt32(patient.DBID);
            }
            catch (FormatException)
            {
                logger.Warn("CANT convert DBID from StringDrawGrid to int - Input string is not a sequence of digits.");
            }
            catch (OverflowException)
            {
                logger.Warn("CANT convert DBID from StringDrawGrid to int  - The number cannot fit in an Int32.");
            }

            return intSelectedPatientId;
        }

        // Switches the patient to the one passed in the argument by calling the altatecApi and passing back the result
        private bool switchAltatec(int intPatientId)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            AltatecOutcome altatecOutcomeSwap = altatecComms.SwapPatient(intPatientId);
            AltatecErrorHandler.DisplayErrorsIfAny(altatecOutcomeSwap, ErrorLabel, logger);

            Mouse.OverrideCursor = Cursors.Arrow;

            // On failure the previous row is reselected; that raises the selection event again,
            // where the index check stops a second swap. With no previous row the selection is
            // cleared, which the handler ignores.
            if (!altatecOutcomeSwap.success)
            {
                // Undo the click for the unswitched patient - the error message has already been displayed
                object patient = m_PrevRowIndex < 0 ? null : PatientsDataGrid.Items[m_PrevRowIndex];
                PatientsDataGrid.SelectedItem = patient;
                return false;
            }

            // Recorded only after a successful swap, so a failed swap rolls back to the last
            // patient actually opened.
            m_PrevRowIndex = PatientsDataGrid.SelectedIndex; // Remember the selection in case we need to switch back
            return true;
        }


        // Fills the Search Results Data Grid with the list of patients in the argument handed back from Altatec EMISPAtientSearchAPI
        private void FillDataGridValues(System.Collections.Generic.List<Patient> patients)
        {
            ObservableCollection<Patient> observableCollection = new ObservableCollection<Patient>();
            for (int i = 0; i < patients.Count; i++)
            {
                observableCollection.Add(patients[i]);
            }
            // No row of the new results has been switched in yet.
            m_PrevRowIndex = -1;
            // Setting DataContext rebinds the grid through its ItemsSource binding, replacing the
            // previous results.
            PatientsDataGrid.DataContext = observableCollection;
        }

        // Resets the Search Results Data Grid back to empty values e.g. After a failed or incomplete search
        private Task EmptyDataGridValues()
        {
            ObservableCollection<Patient> observableCollection = new ObservableCollection<Patient>();
            PatientsDataGrid.DataContext = observableCollection;
            return Task.CompletedTask;
        }

        // Triggered when window is clicked and mouse is clicked down on it
        // Ensures this small window allows us to move it around the desktop
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        // Triggered when the exit button is clicked
        // Ensures the user is aware they are closing the Con Connect application
        private void ExitIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("Do you want to close ConConnect?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Utils.Shutdown("User closing application");
            }
        }

        // When the logout button is clicked, this will "log out" of the entire software without really doing so
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // This shuts this copy down and starts a new instance of the .exe as it exits
            Application.Current.Exit += (s, a) => System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Utils.Shutdown("User closing application");
        }

        //Handle both dialling the number and searching the number
        private async void SearchByNumberButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSearchingLabelAndSearchPatients();
        }

        //Filter Out Invalid Characters
        private void PhoneNumberInsertedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops it, so only digits and '+' reach the text box;
            // pasted text does not raise this event.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            if (CallButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                Utils.MoveToClickToDial(router, this);
                return;
            }

            if (isBeingShown)
            {
                Animations.HideFormAnimation(router, this, HeightProperty);
            }
            else
            {
                // ManualSearchWindow cannot itself be a ClickToDialWindow, so this branch always
                // moves to click to dial.
                if ((object)this is ClickToDialWindow clickToDialWindow)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    clickToDialWindow.RefreshAltatecPatient();
                    Mouse.OverrideCursor = Cursors.Arrow;

                    Animations.ShowFormAnimation(router, this, HeightProperty);
                }
                else
                {
                    Utils.MoveToClickToDial(router, this);
                }
            }

            // isBeingShown flips after every hide or show, so it tracks the animation state; an
            // early return leaves it unchanged.
            isBeingShown = !isBeingShown;
        }

        private void SearchTaskbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTaskbarButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                router.ShowManualSearch(m_ws.m_ctx, m_ws);
                return;
            }

            if (isBeingShown)
            {
                Animations.HideFormAnimation(router, this, HeightProperty);
            }
            else
            {
                // A hidden screen pop opens a fresh manual search instead of expanding.
                if (this is ScreenPopWindow)
                {
                    router.ShowManualSearch(m_ws.m_ctx, m_ws);
                    return;
                }

                Animations.ShowFormAnimation(router, this, HeightProperty);
            }

            isBeingShown = !isBeingShown;
        }

        private void Minimize_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void SearchByNumberButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        private async void PhoneNumberInsertedTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ShowSearchingLabelAndSearchPatients();
            }
        }

        /// <summary>
        /// Clears old results first, then yields at Loaded priority so the label is drawn before
        /// the blocking search starts.
        /// </summary>
        protected async void ShowSearchingLabelAndSearchPatients()
        {
            await EmptyDataGridValues();

            SearchingLabel.Visibility = Visibility.Visible;
            //Sort of Hack, This asynchronously invokes the thread for a specific priority just to set something to display, and then continue with the rest of the logic in the function.
            await this.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Loaded);

            await SearchBasedOnNumber();
        }
    }
}

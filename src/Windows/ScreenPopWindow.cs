using ConConnect.Services;
using ConConnect.Services.ConnectionStatus;
using ConConnect.Windows;

namespace ConConnect
{
    /// <summary>
    /// The manual search window, opened on an answered call with the caller's number already
    /// searched, so the agent sees the caller's matching patients.
    /// </summary>
    public class ScreenPopWindow : ManualSearchWindow
    {
        public ScreenPopWindow(Router router, myContext myContext, MyWebSocket m_ws, ConnectionStatusManager connectionManager)
            : base(router, myContext, m_ws, connectionManager)
        {
            PhoneNumberInsertedTextBox.Text = myContext.incomingCli;
            ShowSearchingLabelAndSearchPatients();
        }
    }
}

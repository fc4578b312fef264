/*
 * Keeps the current ALTATEC and contact-centre connection states, raises an event on each
 * state-change call, and maps states to WPF colours for display. The contact-centre state and the
 * last HTTP status code are coupled: setting a non-OK code switches the state to HttpStatusCode,
 * and moving the state to anything else resets the code to OK. Events fire on every call, even
 * when the state hasn't changed.
 */
using System;
using System.Net;



namespace ConConnect.Services.ConnectionStatus
{
    public class ConnectionStatusManager
    {
        /// <summary>
        /// This is a public field, so assigning it directly changes the state without raising
        /// OnAltatecConnectionStatusChange; AltatecConnectionStatusChanged does both.
        /// </summary>
        public AltatecConnectionStatus AltatecConnectionStatus;

        private ContactCentreConnectionStatus myWebSocketState;
        /// <summary>
        /// Starts as 0, not OK, until a state change or an assignment sets it.
        /// </summary>
        private HttpStatusCode httpStatusCode;

        public ContactCentreConnectionStatus CcConnectionStatus
        {
            get => myWebSocketState;

            private set
            {
                // Setting OK through the property raises nothing, so this reset can't re-enter
                // ContactCentreConnectionStatusChanged. For example, after HttpStatusCode =
                // NotFound has put the state at HttpStatusCode, a later change to Connected sets
                // the code back to OK.
                if (value != ContactCentreConnectionStatus.HttpStatusCode)
                {
                    HttpStatusCode = HttpStatusCode.OK;
                }
                myWebSocketState = value;
            }
        }

        public HttpStatusCode HttpStatusCode
        {
            get => httpStatusCode;
            // The code is stored first, and a non-OK code then switches the contact-centre state
            // to HttpStatusCode and raises its event, so handlers read the new HttpStatusCode.
            set
            {
                httpStatusCode = value;
                if (value != HttpStatusCode.OK)
                {
                    ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.HttpStatusCode);
                }
            }
        }

        public event EventHandler<AltatecConnectionStatusChangeEventArgs>
            OnAltatecConnectionStatusChange;

        public event EventHandler<ContactCentreConnectionStatusChangeEventArgs>
            OnCcConnectionStatusChange;

        public void AltatecConnectionStatusChanged(AltatecConnectionStatus newStatus)
        {
            // The field is set before the event fires so handlers reading AltatecConnectionStatus see
            // the new value.
            this.AltatecConnectionStatus = newStatus;
            RaiseAltatecConnectionStatusChangedEvent(new AltatecConnectionStatusChangeEventArgs(newStatus));
        }

        /// <summary>
        /// Virtual, so a subclass can change or intercept how the event is raised; with no
        /// subscribers nothing is invoked.
        /// </summary>
        protected virtual void RaiseAltatecConnectionStatusChangedEvent(AltatecConnectionStatusChangeEventArgs args)
        {
            OnAltatecConnectionStatusChange?.Invoke(this, args);
        }

        /// <summary>
        /// The state is assigned first, which may reset HttpStatusCode, so handlers then see both
        /// updated values.
        /// </summary>
        public void ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus newStatus)
        {
            CcConnectionStatus = newStatus;
            RaiseCcConnectionStatusChangedEvent(new ContactCentreConnectionStatusChangeEventArgs(newStatus));
        }

        protected virtual void RaiseCcConnectionStatusChangedEvent(ContactCentreConnectionStatusChangeEventArgs args)
        {
            OnCcConnectionStatusChange?.Invoke(this, args);
        }

        /// <summary>
        /// Only Initialised is green; NotStarted and Initialising are light grey, and every failure
        /// or unknown value is red.
        /// </summary>
        public static System.Windows.Media.Color AltatecStatusToColor(AltatecConnectionStatus status)
        {
            switch (status)
            {
                case AltatecConnectionStatus.NotStarted:
                    return System.Windows.Media.Colors.LightGray;
                case AltatecConnectionStatus.MissingConnectionDetails:
                    return System.Windows.Media.Colors.Red;
                case AltatecConnectionStatus.ConnectionFailed:
                    return System.Windows.Media.Colors.Red;
                case AltatecConnectionStatus.Initialising:
                    return System.Windows.Media.Colors.LightGray;
                case AltatecConnectionStatus.InitialisationFailed:
                    return System.Windows.Media.Colors.Red;
                case AltatecConnectionStatus.Initialised:
                    return System.Windows.Media.Colors.LimeGreen;
                default:
                    return System.Windows.Media.Colors.Red;
            }
        }

        /// <summary>
        /// Unknown values are plain gray here, unlike the ALTATEC mapping, which turns them red.
        /// </summary>
        public static System.Windows.Media.Color CcStatusToColor(ContactCentreConnectionStatus status)
        {
            switch (status)
            {
                case ContactCentreConnectionStatus.None:
                    return System.Windows.Media.Colors.LightGray;
                case ContactCentreConnectionStatus.Connecting:
                    return System.Windows.Media.Colors.LightGray;
                case ContactCentreConnectionStatus.Failed:
                    return System.Windows.Media.Colors.Red;
                case ContactCentreConnectionStatus.HttpStatusCode:
                    return System.Windows.Media.Colors.Red;
                case ContactCentreConnectionStatus.TimedOut:
                    return System.Windows.Media.Colors.Red;
                // Connected is the only state shown green; None and Connecting are light grey.
                case ContactCentreConnectionStatus.Connected:
                    return System.Windows.Media.Colors.LimeGreen;
                case ContactCentreConnectionStatus.NoValidDomain:
                    return System.Windows.Media.Colors.Red;
                case ContactCentreConnectionStatus.CouldNotObtainConnectionDetails:
                    return System.Windows.Media.Colors.Red;
                default:
                    return System.Windows.Media.Colors.Gray;
            }
        }
    }
}

/*
 * Immutable event arguments for the two connection-status events. Each carries the new ALTATEC or
 * contact-centre status, set once in its constructor and exposed through a get-only property.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ConConnect.Services.ConnectionStatus
{
    /// <summary>
    /// Plain carrier holding the new ALTATEC state for OnAltatecConnectionStatusChange handlers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AltatecConnectionStatusChangeEventArgs : EventArgs
    {
        public AltatecConnectionStatusChangeEventArgs(AltatecConnectionStatus status)
        {
            Status = status;
        }

        public AltatecConnectionStatus Status { get; }
    }

    /// <summary>
    /// The contact-centre counterpart, passed to OnCcConnectionStatusChange handlers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ContactCentreConnectionStatusChangeEventArgs : EventArgs
    {
        public ContactCentreConnectionStatusChangeEventArgs(ContactCentreConnectionStatus status)
        {
            Status = status;
        }

        public ContactCentreConnectionStatus Status { get; }
    }
}

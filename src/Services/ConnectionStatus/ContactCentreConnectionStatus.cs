/*
 * Contact centre connection states: progress plus distinct failure causes such as timeouts.
 */
namespace ConConnect.Services.ConnectionStatus
{
    public enum ContactCentreConnectionStatus
    {
        None,
        Connecting,
        Failed,
        HttpStatusCode,
        TimedOut,
        Connected,
        CouldNotObtainConnectionDetails,
        NoValidDomain
    }
}

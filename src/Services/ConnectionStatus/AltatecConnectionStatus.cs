/*
 * Altatec connection states, from not started through initialisation success or failure.
 */
namespace ConConnect.Services.ConnectionStatus
{
    public enum AltatecConnectionStatus
    {
        NotStarted,
        MissingConnectionDetails,
        ConnectionFailed,
        Initialising,
        InitialisationFailed,
        Initialised,
    }
}

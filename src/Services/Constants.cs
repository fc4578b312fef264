/*
 * Shared constants: a flags enum of keyboard modifiers, an enum tagging logged event sources, and
 * UI text for buttons and agent status labels.
 */
using System;

namespace ConConnect.Services
{
    /// <summary>
    /// Flags lets modifiers combine bitwise, since Alt, Ctrl, Shift and Win are distinct powers of
    /// two; for example, Ctrl|Shift is 6, and each bit can be tested on its own.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8,
        /// <summary>
        /// NoRepeat is 16384 (0x4000), far above the four key bits, so OR-ing it with any key
        /// combination never clashes.
        /// </summary>
        NoRepeat = 16384
    }

    /// <summary>
    /// Tags a logged event with its source: the contact centre, Altatec, or the user.
    /// </summary>
    public enum LoggingEventFrom
    {
        CONTACT,
        ALTATEC,
        USER
    }

    /// <summary>
    /// Caption text for buttons and display text for agent statuses.
    /// </summary>
    public static class Strings
    {
        public const String ConnectToHorizonContact = "Connect to Contact";
        public const String RetryAltatec = "Retry Altatec";
        public const String Disconnect = "Disconnect";
        public const String Cancel = "Cancel";
        public const String CallButton = "☏ Call";
        public const String SearchButton = "🔍 Search";
        public const String HideButton = "↑ Hide";

        public const String AVAILABLE = "Available";
        public const String DIALLING = "Dialling";
        public const String ALERTING = "Alerting";
        public const String ON_CALL = "On Call";
        public const String WRAP_UP = "Wrap Up";
        /// <summary>
        /// Distinct states share display text: three dialling states all show "Dialling" and three
        /// backoff states all show "Call Failed", so the text alone cannot tell these states apart.
        /// </summary>
        public const String RESERVED_FOR_DIALLING = "Dialling";
        public const String DIALLING_CONTACT = "Dialling";
        public const String OFFLINE = "Offline";
        public const String UNAVAILABLE = "Unavailable";
        public const String BACKOFF_CALL_FAILED = "Call Failed";
        public const String BACKOFF_CALL_FAILED_NO_PICKUP = "Call Failed";
        public const String BACKOFF_CALL_FAILED_BUSY = "Call Failed";
        public const String TAPI_DEVICE_BUSY = "Busy";
        public const String XSI_LINE_ALERTING = "Line Being Called";
        public const String XSI_LINE_OFF_HOOK = "Line Off Hook";
        public const String XSI_LINE_BUSY = "Line Busy";
        public const String XSI_LINE_DND = "Line DND Set";
        public const String MS_TEAMS_BUSY = "Teams: Busy";
        public const String MS_TEAMS_DND = "Teams: DND";
        public const String HANDLING_EMAIL = "Handling an Email";
        public const String HANDLING_WORK_ITEM = "Handling a Work Item";
        public const String HANDLING_CHAT = "Handling a Chat";
        public const String BREAK_REASONS_START_VALUE = "On a Break";

    }
}

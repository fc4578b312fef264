/*
 * Maps integer agent state codes to a picture resource, a tray icon URI and a display string.
 * Codes above BREAK_REASONS_START_VALUE are treated as break reasons before any exact match is
 * tried. Unknown codes fall back to a gray block picture, or, for text, to an empty string with a
 * logged error. The two file-name lookups feed the three setters, which build pack URIs into the
 * application's Resources folder, while GetAgentStatusText takes its strings from UIStrings. The
 * class holds no state, so its methods can be called in any order.
 */
using System;
using System.Windows.Media.Imaging;

using NLog;
using System.Windows.Controls;
using System.Windows;

namespace ConConnect.Services
{
    public static class AgentState
    {
        /// <summary>
        /// Telephony states run from -1 to 5 plus 50, other availability and line states from 100
        /// to 153, and break reasons from 1000 upward. All three lookups below switch over these
        /// same values, so a new constant needs a case in each switch or it falls to that switch's
        /// default.
        /// </summary>
        public const int RECONNECTING = -1;
        public const int AVAILABLE = 0;
        public const int DIALLING = 1;
        public const int ALERTING = 2; // phone is ringing
        public const int ON_CALL = 3;
        public const int WRAP_UP = 4; // just ended call
        public const int RESERVED_FOR_DIALLING = 5;
        public const int DIALLING_CONTACT = 50;
        public const int OFFLINE = 100;
        public const int UNAVAILABLE = 101;
        public const int BACKOFF_CALL_FAILED = 102;
        public const int BACKOFF_CALL_FAILED_NO_PICKUP = 103;
        public const int BACKOFF_CALL_FAILED_BUSY = 104;
        public const int TAPI_DEVICE_BUSY = 105;
        public const int XSI_LINE_ALERTING = 106;
        public const int XSI_LINE_OFF_HOOK = 107;               // A line is off hook
        public const int XSI_LINE_BUSY = 108;                   // A line is in use
        public const int XSI_LINE_DND = 109;
        public const int MS_TEAMS_BUSY = 110;
        public const int MS_TEAMS_DND = 111;
        public const int HANDLING_EMAIL = 151;
        public const int HANDLING_WORK_ITEM = 152;
        public const int HANDLING_CHAT = 153;

        /// <summary>
        /// Acts as a threshold: any code above it is a break reason, so break reasons need no
        /// constant of their own. The image and icon lookups test strictly greater than and handle
        /// exactly 1000 in their switch, while the text lookup tests greater than or equal.
        /// </summary>
        public const int BREAK_REASONS_START_VALUE = 1000;

        /// <summary>
        /// Looks up the file name and sets the image's source to a new BitmapImage built from a
        /// pack URI. A null name, which only OFFLINE and UNAVAILABLE produce, clears the source so
        /// no picture shows.
        /// </summary>
        public static void SetImageForAgentStatus(int agentstatus, Image image)
        {
            string fileName = GetImageFileNameForAgentStatus(agentstatus);
            if (fileName == null)
            {
                image.Source = null;
            }
            else
            {
                // The application pack URI refers to a resource built into the application itself,
                // so each file name returned by the lookup must exist under Resources as a
                // resource for the bitmap to load.
                string uriS = "pack://application:,,,/Resources/" + fileName;
                BitmapImage myImage = new BitmapImage(new Uri(uriS));
                image.Source = myImage;
            }
        }

        /// <summary>
        /// Uses the same lookup as SetImageForAgentStatus, but creates a fresh, vertically centred
        /// Image on each call and replaces the whole button content with it. Any text on the button
        /// is lost, and a null name clears the content.
        /// </summary>
        public static void SetImageForAgentStatusButton(int agentstatus, Button button)
        {
            string fileName = GetImageFileNameForAgentStatus(agentstatus);
            if(fileName == null)
            {
                button.Content = null;
            }
            else
            {
                string uriS = "pack://application:,,,/Resources/" + fileName;
                BitmapImage myImage = new BitmapImage(new Uri(uriS));
                Image image = new Image()
                {
                    Source = myImage,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                };
                button.Content = image;
            }
        }

        /// <summary>
        /// For OFFLINE and UNAVAILABLE the file name is null, so there is no icon and the URI is
        /// null.
        /// </summary>
        public static Uri SetIconForAgentStatus(int agentstatus)
        {
            string fileName = GetIconFileNameForAgentStatus(agentstatus);
            return fileName == null ? null : new Uri("pack://application:,,,/Resources/" + fileName, UriKind.Absolute);
        }

        /// <summary>
        /// Picks the in-window picture for a state. The break-reason test runs before the switch,
        /// so 1005, for example, returns the cafe picture without reaching any case, while 7
        /// matches no case and falls to the gray block default.
        /// </summary>
        public static string GetImageFileNameForAgentStatus(int agentstatus)
        {
            if (agentstatus > BREAK_REASONS_START_VALUE)
                return "local_cafe_indigo_icon.png";

            switch (agentstatus)
            {                
                case AVAILABLE:
                    return "support_agent_green_icon.png";
                case DIALLING:
                    return "arrow_forward_red_icon.png";
                case ALERTING:
                    return "arrow_forward_orange_icon.png";
                case ON_CALL:
                    return "phone_in_talk_red_icon.png";
                case WRAP_UP:
                    return "edit_note_yellow_icon.png";
                case RESERVED_FOR_DIALLING:
                    return "arrow_forward_orange_icon.png";
                case DIALLING_CONTACT:
                    return "arrow_forward_red_icon.png";
                case OFFLINE:
                case UNAVAILABLE:
                    // Null is the signal the setters use to clear the picture rather than load
                    // one.
                    return null;
                case RECONNECTING:
                case BACKOFF_CALL_FAILED:
                case BACKOFF_CALL_FAILED_NO_PICKUP:
                case BACKOFF_CALL_FAILED_BUSY:
                    return "block_gray_icon.png";
                case TAPI_DEVICE_BUSY:
                    return "XSI-line-busy.png";
                case XSI_LINE_ALERTING:
                    return "arrow_forward_orange_icon.png";               
                case XSI_LINE_OFF_HOOK:
                    return "arrow_forward_red_icon.png";                   
                case XSI_LINE_BUSY:
                    return "XSI-line-busy.png";
                case XSI_LINE_DND:
                    return "do_not_disturb_gray_icon.png";
                case MS_TEAMS_BUSY:
                    return "XSI-line-busy.png";
                case MS_TEAMS_DND:
                    return "do_not_disturb_gray_icon.png";

                case HANDLING_EMAIL:
                    return "handling-email.png";
                case HANDLING_WORK_ITEM:
                    return "handling-work-items.png";
                case HANDLING_CHAT:
                    return "handling-chat.png";
                case BREAK_REASONS_START_VALUE:
                    return "local_cafe_indigo_icon.png";
                // Unknown codes, including negatives other than RECONNECTING and gaps such as 6 or
                // 120, get the gray block picture rather than null, so only OFFLINE and
                // UNAVAILABLE show nothing.
                default:
                    return "block_gray_icon.png";
            }
        }

        /// <summary>
        /// Tray icon lookup. It differs from the image lookup only for AVAILABLE and for break
        /// reasons above 1000, which get .ico files.
        /// </summary>
        public static string GetIconFileNameForAgentStatus(int agentstatus)
        {
            // Exactly 1000 fails this strict test and reaches its case below, where it gets the
            // cafe png rather than the .ico file that 1001 and above get.
            if (agentstatus > BREAK_REASONS_START_VALUE)
                return "telephone-icon.ico";

            switch (agentstatus)
            {
                case AVAILABLE:
                    return "telephone_available.ico";
                case DIALLING:
                    return "arrow_forward_red_icon.png";
                case ALERTING:
                    return "arrow_forward_orange_icon.png";
                case ON_CALL:
                    return "phone_in_talk_red_icon.png";
                case WRAP_UP:
                    return "edit_note_yellow_icon.png";
                case RESERVED_FOR_DIALLING:
                    return "arrow_forward_orange_icon.png";
                case DIALLING_CONTACT:
                    return "arrow_forward_red_icon.png";
                case OFFLINE:
                case UNAVAILABLE:
                    return null;
                case RECONNECTING:
                case BACKOFF_CALL_FAILED:
                case BACKOFF_CALL_FAILED_NO_PICKUP:
                case BACKOFF_CALL_FAILED_BUSY:
                    return "block_gray_icon.png";
                case TAPI_DEVICE_BUSY:
                    return "XSI-line-busy.png";
                case XSI_LINE_ALERTING:
                    return "arrow_forward_orange_icon.png";
                case XSI_LINE_OFF_HOOK:
                    return "arrow_forward_red_icon.png";
                case XSI_LINE_BUSY:
                    return "XSI-line-busy.png";
                case XSI_LINE_DND:
                    return "do_not_disturb_gray_icon.png";
                case MS_TEAMS_BUSY:
                    return "XSI-line-busy.png";
                case MS_TEAMS_DND:
                    return "do_not_disturb_gray_icon.png";

                case HANDLING_EMAIL:
                    return "handling-email.png";
                case HANDLING_WORK_ITEM:
                    return "handling-work-items.png";
                case HANDLING_CHAT:
                    return "handling-chat.png";
                case BREAK_REASONS_START_VALUE:
                    return "local_cafe_indigo_icon.png";
                default:
                    return "block_gray_icon.png";
            }
        }

        /// <summary>
        /// Returns the display string for a state from UIStrings; the parameter is a long, but the
        /// int constants still match as case labels. A code of 1000 or more without its own case
        /// returns the single break-reason string, so 1003 gives
        /// UIStrings.BREAK_REASONS_START_VALUE. Anything else unmatched, such as 6 or -2, is logged
        /// as an error and yields an empty string.
        /// </summary>
        public static string GetAgentStatusText(long agentStateID, ILogger log)
        {
            switch (agentStateID)
            {
                case RECONNECTING:
                    return UIStrings.RECONNECTING;                    
                case AVAILABLE:
                    return UIStrings.AVAILABLE;
                case DIALLING:
                    return UIStrings.DIALLING;
                case ALERTING:
                    return UIStrings.ALERTING;
                case ON_CALL:
                    return UIStrings.ON_CALL;
                case WRAP_UP:
                    return UIStrings.WRAP_UP;
                case RESERVED_FOR_DIALLING:
                    return UIStrings.RESERVED_FOR_DIALLING;
                case DIALLING_CONTACT:
                    return UIStrings.DIALLING_CONTACT;
                case OFFLINE:
                    return UIStrings.OFFLINE;
                case UNAVAILABLE:
                    return UIStrings.UNAVAILABLE;
                case BACKOFF_CALL_FAILED:
                    return UIStrings.BACKOFF_CALL_FAILED;
                case BACKOFF_CALL_FAILED_NO_PICKUP:
                    return UIStrings.BACKOFF_CALL_FAILED_NO_PICKUP;
                case BACKOFF_CALL_FAILED_BUSY:
                    return UIStrings.BACKOFF_CALL_FAILED_BUSY;
                case TAPI_DEVICE_BUSY:
                    return UIStrings.TAPI_DEVICE_BUSY;
                case XSI_LINE_ALERTING:
                    return UIStrings.XSI_LINE_ALERTING;
                case XSI_LINE_OFF_HOOK:
                    return UIStrings.XSI_LINE_OFF_HOOK;
                case XSI_LINE_BUSY:
                    return UIStrings.XSI_LINE_BUSY;
                case XSI_LINE_DND:
                    return UIStrings.XSI_LINE_DND;
                case MS_TEAMS_BUSY:
                    return UIStrings.MS_TEAMS_BUSY;
                case MS_TEAMS_DND:
                    return UIStrings.MS_TEAMS_DND;
                case HANDLING_EMAIL:
                    return UIStrings.HANDLING_EMAIL;
                case HANDLING_WORK_ITEM:
                    return UIStrings.HANDLING_WORK_ITEM;
                case HANDLING_CHAT:
                    return UIStrings.HANDLING_CHAT;
                default:
                    if (agentStateID >= BREAK_REASONS_START_VALUE)
                        return UIStrings.BREAK_REASONS_START_VALUE;
                    else
                    {
                        // The logger is used only on this path, so a caller passing null throws
                        // here for an unhandled code below 1000.
                        log.Error("setAgentState: Unhandled agent state " + agentStateID.ToString());
                        return "";
                    }
            }
        }
    }
}

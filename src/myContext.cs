using System.Collections.Generic;
using System.Text.RegularExpressions;
using ConConnect.Properties;
using ConConnect.Services;

namespace ConConnect
{
    /// <summary>
    /// The agent's live session state as the websocket messages report it, and the number helpers
    /// shared by the windows that dial and search.
    /// </summary>
    public class myContext
    {
        /// <summary>
        /// Null until the registerUser response fills it.
        /// </summary>
        public List<Queue> myQueues;
        /// <summary>
        /// UNAVAILABLE until the server reports a state, so nothing dials before then.
        /// </summary>
        public long agentState = AgentState.UNAVAILABLE;
        public string agentState_name;
        public string incomingCallId;
        public string incomingCli;

        /// <summary>
        /// Removes whatever TelnoValidationRegex matches; with "[^0-9]" only digits are left.
        /// </summary>
        public static string StripChars(string text)
        {
            return Regex.Replace(text, Settings.Default.TelnoValidationRegex, "");
        }

        /// <summary>
        /// Digits only, with the country code: a leading "00" is dropped and a single leading "0"
        /// becomes the country code. "01234 567890" gives "441234567890".
        /// </summary>
        public static string AddInternationalCountryCode(string number)
        {
            string digits = StripChars(number);
            if (digits.StartsWith("00"))
            {
                return digits.Substring(2);
            }
            if (digits.StartsWith("0"))
            {
                return Settings.Default.CountryCode + digits.Substring(1);
            }
            return digits;
        }

        /// <summary>
        /// The national form: "+441234567890", "00441234567890" and "441234567890" all give
        /// "01234567890". The country code alone only counts on a number of more than 10 digits.
        /// </summary>
        public static string RemoveInternationalCountryCode(string number)
        {
            string digits = StripChars(number);
            string countryCode = Settings.Default.CountryCode;
            if (digits.StartsWith("00" + countryCode))
            {
                return "0" + digits.Substring(2 + countryCode.Length);
            }
            if (digits.StartsWith(countryCode) && digits.Length > 10)
            {
                return "0" + digits.Substring(countryCode.Length);
            }
            return digits;
        }
    }

    /// <summary>
    /// Agent states that the main window's disconnect button acts on.
    /// </summary>
    public static class StatusEnum
    {
        public const long INCOMINGCALL = AgentState.ON_CALL;
        public const long TIMED = AgentState.WRAP_UP;
    }
}

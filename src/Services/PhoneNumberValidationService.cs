using System.Linq;
using System.Text.RegularExpressions;

namespace ConConnect.Services
{
    /// <summary>
    /// Checks and normalises a number typed into the main window before it is dialled.
    /// </summary>
    public static class PhoneNumberValidationService
    {
        private static readonly Regex allowedCharacters = new Regex(@"^[0-9 +\-().]*$");
        private static readonly Regex formattingCharacters = new Regex(@"[ \-.]");

        /// <summary>
        /// Message is empty when the number can be dialled. A number of up to MaxExtensionLength
        /// digits is an extension; a longer one needs its area or country code.
        /// </summary>
        public static ValidateNumberResponse Validate(string text, PhoneNumberNormalisationConfig config)
        {
            ValidateNumberResponse response = new ValidateNumberResponse { Message = string.Empty };
            if (string.IsNullOrWhiteSpace(text))
            {
                response.Message = "Please enter a phone number.";
            }
            else if (!allowedCharacters.IsMatch(text))
            {
                response.Message = "The phone number contains invalid characters.";
            }
            else
            {
                string number = formattingCharacters.Replace(text, "").Replace("(", "").Replace(")", "");
                if (number.Count(char.IsDigit) > config.MaxExtensionLength &&
                    !number.StartsWith(config.NationalEscape) &&
                    !number.StartsWith(config.InternationalEscape) &&
                    !number.StartsWith("+"))
                {
                    response.Message = "Please enter the number with its area or country code.";
                }
            }
            return response;
        }

        /// <summary>
        /// "+44 (0)1234 567890" and "0044 1234 567890" give "01234567890"; "+33 1 23 45 67 89"
        /// gives "0033123456789".
        /// </summary>
        public static string NormaliseNumber(string text, PhoneNumberNormalisationConfig config)
        {
            string number = formattingCharacters.Replace(text, "");
            if (number.StartsWith("+") || number.StartsWith(config.InternationalEscape))
            {
                // "(0)" after a country code is the national prefix, which is not dialled from abroad.
                number = number.Replace("(0)", "");
            }
            number = number.Replace("(", "").Replace(")", "");
            if (number.StartsWith("+"))
            {
                number = config.InternationalEscape + number.Substring(1);
            }
            if (number.StartsWith(config.InternationalEscape + config.CountryCode))
            {
                number = config.NationalEscape + number.Substring(config.InternationalEscape.Length + config.CountryCode.Length);
            }
            return number;
        }
    }
}

/*
 * Immutable set of phone-number normalisation settings. The parameterless constructor reads all
 * four values from application settings, while the other takes them explicitly, so callers can
 * supply values without reading settings.
 */
namespace ConConnect.Services
{
    public class PhoneNumberNormalisationConfig
    {
        public int MaxExtensionLength { get; }
        public string InternationalEscape { get; }
        public string NationalEscape { get; }
        public string CountryCode { get; }

        /// <summary>
        /// The settings are copied once here, so later changes to the settings do not affect an
        /// existing instance.
        /// </summary>
        public PhoneNumberNormalisationConfig()
        {
            MaxExtensionLength = Properties.Settings.Default.PhoneMaxExtensionLength;
            InternationalEscape = Properties.Settings.Default.PhoneInternationalEscape;
            NationalEscape = Properties.Settings.Default.PhoneNationalEscape;
            CountryCode = Properties.Settings.Default.PhoneCountryCode;
        }

        public PhoneNumberNormalisationConfig(int maxExtensionLength, string internationalEscape,
            string nationalEscape, string countryCode)
        {
            MaxExtensionLength = maxExtensionLength;
            InternationalEscape = internationalEscape;
            NationalEscape = nationalEscape;
            CountryCode = countryCode;
        }
    }
}

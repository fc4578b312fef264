/*
 * Builds the "Connect to" caption from the configured contact centre name on every read.
 */
using ConConnect.Properties;

namespace ConConnect.Services
{
    public static class DynamicStrings
    {
        public static string ConnectToContactCentre
        {
            get { return "Connect to " + Settings.Default.ContactCentreName; }
        }
    }
}

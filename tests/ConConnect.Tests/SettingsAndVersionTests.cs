/*
 * Checks how the discovery endpoint URL is built from CompanyId, how versions are compared against
 * the minimum and warning versions, and how Utils masks the end of a string.
 */
using System;
using ConConnect.Properties;
using ConConnect.Services;
using Xunit;

namespace ConConnect.Tests
{
    public class SettingsAndVersionTests
    {
        [Fact]
        public void DiscoveryEndpointCarriesTheCompanyIdOrADash()
        {
            // Settings.Default is shared by the whole process, so the original CompanyId is
            // restored in the finally block.
            string companyId = Settings.Default.CompanyId;
            try
            {
                // An empty CompanyId puts a dash in its place in the URL path.
                Settings.Default.CompanyId = "";
                Assert.Equal("https://primary-domain.example/api/v1/postfix/-/ConConnect", new DefaultSettingsProvider().DiscoveryEndpoint);
                Settings.Default.CompanyId = "acme";
                Assert.Equal("https://primary-domain.example/api/v1/postfix/acme/ConConnect", new DefaultSettingsProvider().DiscoveryEndpoint);
            }
            finally
            {
                Settings.Default.CompanyId = companyId;
            }
        }

        [Theory]
        [InlineData("1.9", ApplicationVersionCheckerResult.UpdateRequired)]
        [InlineData("3.0", ApplicationVersionCheckerResult.UpdateRecommended)]
        [InlineData("3.1", ApplicationVersionCheckerResult.UpToDate)]
        public void VersionCheck(string running, ApplicationVersionCheckerResult expected)
        {
            // For example, 1.9 is below the 2.0 minimum, so an update is required. 3.0 equals the
            // warning version and still gets the recommendation, so that comparison is inclusive.
            // 3.1 is up to date.
            var settings = new TestSettingsProvider { MinimumClientVersion = new Version(2, 0), WarningClientVersion = new Version(3, 0) };
            var checker = new ApplicationVersionChecker(new TestVersionProvider { Version = Version.Parse(running) });

            Assert.Equal(expected, checker.CheckAndHandleVersion(settings, out string message, out _));
            // A message is produced exactly when the result is not up to date.
            Assert.Equal(expected == ApplicationVersionCheckerResult.UpToDate, message == null);
        }

        [Theory]
        [InlineData("07123456", "07123***")]
        [InlineData("12", "**")]
        [InlineData(null, "")]
        public void HideLastCharacters(string text, string expected)
        {
            Assert.Equal(expected, Utils.HideLastCharacters(text, 3));
        }
    }
}

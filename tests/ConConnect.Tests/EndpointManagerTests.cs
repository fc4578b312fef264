/*
 * Tests EndpointManager's login flow through a fake IHttpService and, once, through the real
 * HttpService against a local listener. The tests cover a saved domain, domains from discovery and
 * the copy of them stored in settings, choosing between several accepting domains, retries on
 * transient statuses, and the errors thrown when no endpoint can be used. HttpServiceTests checks
 * HttpService's response size limit and its URL scheme check.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using ConConnect.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConConnect.Tests
{
    public class EndpointManagerTests
    {
        /// <summary>
        /// A successful login body. The tests compare only the token field.
        /// </summary>
        private const string Token = "{\"token\":\"token-0123456789\",\"loginTime\":1000}";

        [Fact]
        public void LogsInToTheSavedDomainThroughHttpService()
        {
            // This test goes through the real HttpService, so the request body and headers the
            // server saw can be checked.
            using (var server = new LocalHttpServer(Token))
            {
                // The domain includes the listener's port and is both the saved domain and the
                // only configured one.
                string domain = "127.0.0.1:" + server.Port;
                var settings = new TestSettingsProvider { SavedDomainJson = "{\"domain\":\"" + domain + "\"}" };
                settings.Domains.Add(domain);
                var versions = new TestVersionProvider();
                var manager = new EndpointManager(new HttpService(settings, versions), settings, versions);

                EndPointResult result = manager.FindWorkingEndpointAndLogin("agent", "secret", "acme");

                Assert.True(result.IsSuccess);
                Assert.Equal("token-0123456789", result.LoginResponse.token);
                Assert.Equal(domain, manager.SavedDomain.Domain);
                JObject body = JObject.Parse(server.LastBody);
                Assert.Equal("agent", (string)body["username"]);
                Assert.Equal("secret", (string)body["password"]);
                Assert.Equal("acme", (string)body["organisationPostfix"]);
                Assert.Equal("ConConnect/1.2.3.4", server.LastHeaders["User-Agent"]);
                Assert.Equal("1.2.3.4", server.LastHeaders["X-Agent-Version"]);
            }
        }

        [Fact]
        public void DiscoveredDomainsAreTriedAndStoredAndAStaleSavedDomainIsDropped()
        {
            // Discovery lists only new.example, so the saved old.example is never posted to, and
            // the saved domain is replaced by the discovered one.
            var settings = new TestSettingsProvider
            {
                DiscoveryEndpoint = "https://discovery.example/acme/ConConnect",
                SavedDomainJson = "{\"domain\":\"old.example\"}",
            };
            settings.Domains.Add("configured.example");
            var http = new FakeHttpService
            {
                OnGet = url => (HttpStatusCode.OK, "{\"con_connect\":{\"domains\":[{\"domain\":\"new.example\",\"description\":\"New\"}],\"login_timeout_ms\":1000,\"login_retries\":1,\"minimum_client_version\":\"1.0\"}}"),
                OnPost = url => url.StartsWith("http://new.example/") ? (HttpStatusCode.OK, Token) : (HttpStatusCode.BadRequest, null),
            };
            var manager = new EndpointManager(http, settings, new TestVersionProvider());

            Assert.True(manager.FindWorkingEndpointAndLogin("agent", "secret", "acme").IsSuccess);

            Assert.DoesNotContain(http.Posts, url => url.Contains("old.example"));
            Assert.Equal("New", manager.SavedDomain.Description);
            Assert.Contains("new.example", settings.DiscoveredDomainsJson);
            // The minimum client version in the discovery response is written back to settings.
            Assert.Equal(new Version(1, 0), settings.MinimumClientVersion);
        }

        [Fact]
        public void DiscoveryWithoutRetriesOrTimeoutUsesTheSettingsValues()
        {
            // This discovery response has no login timeout, retries or minimum version, yet the
            // login still succeeds, using the values from settings.
            var settings = new TestSettingsProvider
            {
                DiscoveryEndpoint = "https://discovery.example/acme/ConConnect",
                SavedDomainJson = "{\"domain\":\"d.example\"}",
            };
            settings.Domains.Add("configured.example");
            var http = new FakeHttpService
            {
                OnGet = url => (HttpStatusCode.OK, "{\"con_connect\":{\"domains\":[{\"domain\":\"d.example\",\"description\":\"D\"}]}}"),
                OnPost = url => url.StartsWith("http://d.example/") ? (HttpStatusCode.OK, Token) : (HttpStatusCode.BadRequest, null),
            };
            var manager = new EndpointManager(http, settings, new TestVersionProvider());

            Assert.True(manager.FindWorkingEndpointAndLogin("agent", "secret", "acme").IsSuccess);
        }

        [Fact]
        public void AFailedDiscoveryFallsBackToTheStoredDiscoveredDomains()
        {
            // No OnGet is set, so discovery throws, and the domains stored from an earlier
            // discovery are tried instead.
            var settings = new TestSettingsProvider
            {
                DiscoveryEndpoint = "https://discovery.example/acme/ConConnect",
                DiscoveredDomainsJson = "[{\"domain\":\"stored.example\",\"description\":\"Stored\"}]",
            };
            settings.Domains.Add("configured.example");
            var http = new FakeHttpService
            {
                OnPost = url => url.StartsWith("http://stored.example/") ? (HttpStatusCode.OK, Token) : (HttpStatusCode.BadRequest, null),
            };
            var manager = new EndpointManager(http, settings, new TestVersionProvider());

            Assert.True(manager.FindWorkingEndpointAndLogin("agent", "secret", "acme").IsSuccess);
            Assert.Equal("stored.example", manager.SavedDomain.Domain);
        }

        [Fact]
        public void WhenSeveralDomainsAcceptTheLoginTheFirstListedIsReturnedAndSaved()
        {
            var settings = new TestSettingsProvider();
            settings.Domains.Add("first.example");
            settings.Domains.Add("second.example");
            // The second domain answers after the first, so it is the last to succeed.
            var firstCalled = new ManualResetEventSlim();
            var http = new FakeHttpService
            {
                OnPost = url =>
                {
                    // The token echoes the host, so the assertions can tell which domain's login
                    // was kept.
                    string domain = new Uri(url).Host;
                    if (domain == "first.example")
                    {
                        firstCalled.Set();
                    }
                    else
                    {
                        // If both domains are posted to at once, this holds the second back until
                        // the first has been reached. The 5-second timeout keeps the second from
                        // hanging if the first is never called.
                        firstCalled.Wait(5000);
                        Thread.Sleep(200);
                    }
                    return (HttpStatusCode.OK, "{\"token\":\"" + domain + "\"}");
                },
            };
            var manager = new EndpointManager(http, settings, new TestVersionProvider());

            EndPointResult result = manager.FindWorkingEndpointAndLogin("agent", "secret", "acme");

            Assert.Equal("first.example", result.LoginResponse.token);
            Assert.Equal("first.example", manager.SavedDomain.Domain);
        }

        [Theory]
        [InlineData(HttpStatusCode.ServiceUnavailable, 3)]
        [InlineData(HttpStatusCode.BadRequest, 1)]
        public void OnlyATransientStatusIsRetried(HttpStatusCode status, int expectedAttempts)
        {
            // Every post returns the given status with a null body, so no attempt succeeds.
            var http = new FakeHttpService { OnPost = url => (status, null) };
            var manager = new EndpointManager(http, new TestSettingsProvider(), new TestVersionProvider());

            // With 3 attempts allowed, a 503 is posted three times, while a 400 stops after the
            // first.
            Assert.False(manager.TryLoginWithRetry("a.example", "agent", "secret", "acme", 3, 1000).IsSuccess);
            Assert.Equal(expectedAttempts, http.Posts.Count);
        }

        [Fact]
        public void NoConfiguredDomainsThrowsConfigurationException()
        {
            // There are no configured domains and no discovery endpoint, so there is nothing to
            // try.
            var manager = new EndpointManager(new FakeHttpService(), new TestSettingsProvider(), new TestVersionProvider());
            Assert.Throws<ConfigurationException>(() => manager.FindWorkingEndpointAndLogin("agent", "secret", "acme"));
        }

        [Fact]
        public void WhenNoEndpointWorksTheLastFailureIsThrown()
        {
            var refused = new WebException("refused", WebExceptionStatus.TrustFailure);
            var settings = new TestSettingsProvider();
            settings.Domains.Add("a.example");
            var manager = new EndpointManager(new FakeHttpService { OnPost = url => throw refused }, settings, new TestVersionProvider());

            // Assert.Same shows that the exact WebException from the last attempt is rethrown, not
            // wrapped.
            Assert.Same(refused, Assert.Throws<WebException>(() => manager.FindWorkingEndpointAndLogin("agent", "secret", "acme")));
        }
    }

    public class HttpServiceTests
    {
        [Fact]
        public void AResponseOver255KBThrows()
        {
            // The body is 256 × 1024 = 262,144 ASCII characters, so as many bytes, which is just
            // past 255 KB.
            using (var server = new LocalHttpServer(new string('x', 256 * 1024)))
            {
                var service = new HttpService(new TestSettingsProvider(), new TestVersionProvider());
                Assert.Throws<InvalidDataException>(() => service.Get($"http://127.0.0.1:{server.Port}/", 5000, out _, out _));
            }
        }

        [Fact]
        public void AUrlThatIsNotHttpOrHttpsIsRefused()
        {
            var service = new HttpService(new TestSettingsProvider(), new TestVersionProvider());
            // A non-HTTP scheme such as ftp is rejected with an ArgumentException.
            Assert.Throws<ArgumentException>(() => service.Post("ftp://127.0.0.1/login", "{}", 1000, out _, out _, out _));
        }
    }
}

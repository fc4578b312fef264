/*
 * Picks a server domain to log in to and keeps that choice in settings.
 * FindWorkingEndpointAndLogin drives the flow. It can refresh the domain list from a discovery
 * endpoint through GetDiscoveryConfig, drops a saved domain that is no longer listed, then tries
 * the saved domain, the discovered domains and the configured domains in that order, stopping at
 * the first successful login. Each login goes through TryLoginWithRetry, which posts through the
 * injected IHttpService and retries only transient failures. The discovered list, the saved domain
 * and the version thresholds all live in the ISettingsProvider, so later calls see what earlier
 * ones stored, and SavedDomain also feeds the address helpers.
 */
using ConConnect.Interfaces;
using ConConnect.Models;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace ConConnect.Services
{
    public class EndpointManager
    {
        private readonly IHttpService httpService;
        private readonly ISettingsProvider settingsProvider;

        private readonly IApplicationVersionProvider applicationVersionProvider;

        /// <summary>
        /// The shorter constructors fill each missing dependency with its default implementation.
        /// The three-argument constructor is the only place the fields are set.
        /// </summary>
        public EndpointManager() : this(new HttpService(), new DefaultSettingsProvider(), new ApplicationVersionProvider())
        {
        }

        public EndpointManager(IHttpService httpService) : this(httpService, new DefaultSettingsProvider(), new ApplicationVersionProvider())
        {
        }

        public EndpointManager(IHttpService httpService, ISettingsProvider settingsProvider) : this(httpService, settingsProvider, new ApplicationVersionProvider())
        {
        }

        public EndpointManager(IHttpService httpService, ISettingsProvider settingsProvider, IApplicationVersionProvider applicationVersionProvider)
        {
            this.httpService = httpService;
            this.settingsProvider = settingsProvider;
            this.applicationVersionProvider = applicationVersionProvider;
        }

        private const string NoValidDomain = "No valid domain provided";
        private const string NoValidEndpointFound = "No valid endpoint found";
        private const string SavedDomainIsNotInTheDomainsList = "The '{0}' saved domain is not in the domains list";
        private const string discoveryResponseIsEmpty = "Discovery response is empty";
        private const string discoveryResponseTooLarge = "Discovery response too large";
        private const string loginResponseIsNotJson = "Login response is not JSON";
        private const string noDomainsInDiscoveryResponse = "No domains in discovery response";
        private const string discoveryResponseIsNotValidJson = "Discovery response is not valid JSON";
        private const string discoveryResponseIsNotJson = "Discovery response is not JSON";
        /// <summary>
        /// Discovery bodies longer than 261,120 characters (256 × 1024 − 1024) are rejected before
        /// parsing.
        /// </summary>
        private const int MaxDiscoveryResponseSize = 256 * 1024 - 1024;

        public DomainInfo SavedDomain
        {
            // Each read deserializes a new DomainInfo from the stored JSON, so changes to a
            // returned object are kept only if it is assigned back. Comparisons elsewhere
            // therefore go by the Domain string, not by instance. Missing or unreadable JSON reads
            // as null.
            get
            {
                if (string.IsNullOrEmpty(settingsProvider.SavedDomainJson))
                {
                    return null;
                }
                try
                {
                    return JsonConvert.DeserializeObject<DomainInfo>(settingsProvider.SavedDomainJson);
                }
                catch (Exception ex)
                {
                    Logger.GenLogger.Warn($"Failed to deserialize saved domain JSON: {ex.Message}");
                    return null;
                }
            }
            set
            {
                // The setter changes the object passed in: an empty or whitespace Description is
                // replaced by the Domain value before serializing. Assigning null clears the
                // stored JSON.
                if (value != null)
                {
                    // Workaround: if no label is set, empty description is breaking the logic 
                    if (string.IsNullOrWhiteSpace(value.Description))
                    {
                        value.Description = value.Domain;
                        Logger.GenLogger.Debug($"Initialized empty description for saved domain: {value.Domain}");
                    }
                    Logger.GenLogger.Debug($"Saving domain: {value.Domain} with description: {value.Description}");
                }
                else
                {
                    Logger.GenLogger.Debug("Clearing saved domain");
                }
                settingsProvider.SavedDomainJson = value != null ? JsonConvert.SerializeObject(value) : null;
            }
        }

        public ISettingsProvider SettingsProvider => settingsProvider;
        public IApplicationVersionProvider ApplicationVersionProvider => applicationVersionProvider;

        public string GetWebSocketAddress()
        {
            return $"wss://{SavedDomain?.Domain}";
        }
        public string GetHttpsAddress()
        {
            return $"https://{SavedDomain?.Domain}";
        }

        /// <summary>
        /// Reads only stored discovered domains, without doing any network requests.
        /// Returns an empty list if no stored data or deserialization fails.
        /// </summary>
        private List<DomainInfo> GetDiscoveredDomainInfos()
        {
            if (string.IsNullOrEmpty(settingsProvider.DiscoveredDomainsJson))
            {
                return new List<DomainInfo>();
            }
            try
            {
                return JsonConvert.DeserializeObject<List<DomainInfo>>(settingsProvider.DiscoveredDomainsJson) ?? new List<DomainInfo>();
            }
            catch
            {
                return new List<DomainInfo>();
            }
        }

        /// <summary>
        /// Finds a working endpoint with authentications.
        /// </summary>
        /// <param name="userName">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="companyId">The company ID for authentication.</param>
        /// <returns>The EndPointResult object representing the working endpoint.</returns>
        public EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId)
        {
            // At least one configured domain is required, even when discovery supplies its own
            // list.
            if (settingsProvider.Domains.Count == 0)
            {
                throw new ConfigurationException(NoValidDomain);
            }

            // Discovery runs only when an endpoint is configured. Otherwise the stored discovered
            // list is cleared, so stored results cannot steer this login.
            DiscoveryConfig discovery = null;
            if (!string.IsNullOrWhiteSpace(settingsProvider.DiscoveryEndpoint))
            {
                // The discovery exception is discarded here because GetDiscoveryConfig logs it,
                // and a null result falls back to the stored list below.
                discovery = GetDiscoveryConfig(out var _);
            }
            else
            {
                settingsProvider.DiscoveredDomainsJson = null;
            }

            // Domain names come from the discovery result when there is one, otherwise from the
            // stored discovered list.
            var discoveredDomains = GetDiscoveredDomainsList(discovery);

            // A saved domain is dropped when it is missing from a non-empty discovered list. When
            // nothing was discovered, it is dropped if it is missing from a non-empty configured
            // list, and configured names are compared after trailing slashes are trimmed.
            var configuredDomains = GetConfiguredDomains(settingsProvider);
            if (SavedDomain != null && discoveredDomains.Any() && !discoveredDomains.Contains(SavedDomain.Domain))
            {
                var removedDomain = SavedDomain.Domain;
                SavedDomain = null;
                Logger.GenLogger.Warn(string.Format(SavedDomainIsNotInTheDomainsList, removedDomain));
            }
            else if (SavedDomain != null && !discoveredDomains.Any() && configuredDomains.Any() && !configuredDomains.Contains(SavedDomain.Domain))
            {
                var removedDomain = SavedDomain.Domain;
                SavedDomain = null;
                Logger.GenLogger.Warn(string.Format(SavedDomainIsNotInTheDomainsList, removedDomain));
            }

            // Tracks the outcome of the most recent phase so its exception can be rethrown at the
            // end. A phase that tried no domain sets it to null.
            EndPointResult lastResult = null;

            if (SavedDomain != null)
            {
                // The saved domain is tried first, with the full per-domain retry count.
                // Discovery's retries and timeout are used when they are positive, otherwise the
                // settings values apply. Example: discovery LoginRetries 0 and settings
                // LoginRetries 3 give three attempts.
                var res = TryLoginAndSetEndpointWithRetry(SavedDomain, userName, password, companyId, discovery?.LoginRetries > 0 ? discovery.LoginRetries : settingsProvider.LoginRetries, discovery?.LoginTimeout > 0 ? discovery.LoginTimeout : settingsProvider.LoginTimeout);
                lastResult = res;
                if (res.IsSuccess)
                {
                    return res;
                }
            }

            // TryDomainInfosWithRetries adds every domain it attempts to this set, so the
            // configured fallback skips those domains.
            var triedDomains = new HashSet<string>();

            if (discoveredDomains.Any())
            {
                // The full DomainInfo entries are read back from the stored list, which a
                // successful discovery has just overwritten. The saved domain is excluded because
                // it was already tried.
                var discoveredDomainInfos = GetDiscoveredDomainInfos()
                    .Where(d => d.Domain != SavedDomain?.Domain)
                    .ToList();
                var discoveredRes = TryDomainInfosWithRetries(
                    discoveredDomainInfos,
                    userName, password, companyId,
                    discovery?.LoginRetries > 0 ? discovery.LoginRetries : settingsProvider.LoginRetries,
                    discovery?.LoginTimeout > 0 ? discovery.LoginTimeout : settingsProvider.LoginTimeout,
                    triedDomains);
                lastResult = discoveredRes;
                if (discoveredRes != null && discoveredRes.IsSuccess)
                {
                    return discoveredRes;
                }
            }

            // Configured domains that are not yet attempted and are not the saved domain are tried
            // last, with the settings' retries and timeout. Example: configured a, b and c, with b
            // already tried as a discovered domain, leaves a and c.
            var fallbackDomains = configuredDomains
                .Where(d => !triedDomains.Contains(d) && d != SavedDomain?.Domain)
                .ToList();
            if (fallbackDomains.Any())
            {
                // Configured entries carry only a name, so a success here saves a DomainInfo
                // without a description, which the SavedDomain setter then fills from the name.
                var fallbackDomainInfos = fallbackDomains.Select(d => new DomainInfo { Domain = d }).ToList();
                var fallbackResult = TryDomainInfosWithRetries(
                    fallbackDomainInfos,
                    userName, password, companyId,
                    settingsProvider.LoginRetries,
                    settingsProvider.LoginTimeout,
                    triedDomains);
                lastResult = fallbackResult;
                if (fallbackResult != null && fallbackResult.IsSuccess)
                {
                    return fallbackResult;
                }
            }

            // When every phase fails, the last recorded exception is rethrown. Failures that
            // recorded no exception, such as a non-transient HTTP status, end in a generic
            // WebException.
            throw lastResult?.ResponseException ?? new WebException(NoValidEndpointFound);
        }

        /// <summary>
        /// Each round tries every domain in parallel with one attempt each, so retries counts
        /// rounds. For example, 3 domains and retries = 2 give up to 6 logins. With several
        /// successes in one round the first in list order is returned, and only it is saved.
        /// </summary>
        private EndPointResult TryDomainInfosWithRetries(List<DomainInfo> domainInfos,
            string userName, string password, string companyId,
            int retries, int timeout,
            HashSet<string> triedDomains)
        {
            EndPointResult lastResult = null;
            // Each round starts a new parallel pass over the whole list, including domains that
            // failed in earlier rounds.
            for (int i = 0; i < retries; i++)
            {
                var results = domainInfos
                    .AsParallel()
                    .AsOrdered()
                    .Select(domainInfo =>
                    {
                        // HashSet is not thread-safe and this lambda runs on several threads at
                        // once, so the adds are serialized.
                        lock (triedDomains)
                        {
                            triedDomains.Add(domainInfo.Domain);
                        }
                        // One attempt per call keeps the retrying at the round level instead of
                        // inside each domain.
                        return TryLoginWithRetry(domainInfo.Domain, userName, password, companyId, 1, timeout);
                    })
                    .ToList();

                // AsOrdered keeps the results in list order, so results[i] belongs to domainInfos[i].
                var success = results.FirstOrDefault(r => r != null && r.IsSuccess);
                if (success != null)
                {
                    // IndexOf finds the first result equal by reference to success, which is its
                    // own slot, so the matching DomainInfo is the one persisted.
                    SavedDomain = domainInfos[results.IndexOf(success)];
                    return success;
                }

                // Keeps the last non-null result in list order from this round. With an empty list
                // or zero retries the method returns null.
                lastResult = results.LastOrDefault(r => r != null);
            }
            return lastResult;
        }

        /// <summary>
        /// Fetches the discovery document with up to DiscoveryRetries attempts, stores its domain
        /// list and version thresholds, and returns it. If no attempt succeeds, it builds a config
        /// from the stored domain list with the settings' login values, or returns null. The out
        /// parameter carries the last attempt's exception, or null.
        /// </summary>
        public DiscoveryConfig GetDiscoveryConfig(out Exception discoveryDomainException)
        {
            discoveryDomainException = null;

            // Zero or negative DiscoveryRetries skips the fetch and goes straight to the stored
            // list.
            for (int attempt = 0; attempt < settingsProvider.DiscoveryRetries; attempt++)
            {
                try
                {
                    // Cleared on each attempt, so a transient status after an earlier exception
                    // does not report that older exception.
                    discoveryDomainException = null;

                    var discoveryDomain = settingsProvider.DiscoveryEndpoint;
                    if (string.IsNullOrWhiteSpace(discoveryDomain))
                    {
                        return null;
                    }

                    var response = httpService.Get(discoveryDomain, settingsProvider.DiscoveryTimeout, out HttpStatusCode statusCode, out string contentType);
                    // A 200 response is checked in this order: non-blank, within the size cap,
                    // JSON content type, parseable, and holding at least one domain. Each failed
                    // check throws, and the general catch below ends the retries.
                    if (statusCode == HttpStatusCode.OK)
                    {
                        if (string.IsNullOrWhiteSpace(response))
                        {
                            throw new InvalidDataException(discoveryResponseIsEmpty);
                        }
                        if (response.Length > MaxDiscoveryResponseSize)
                        {
                            throw new InvalidDataException(discoveryResponseTooLarge);
                        }
                        if (!contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new JsonReaderException(discoveryResponseIsNotJson);
                        }
                        DiscoveryConfig result;
                        try
                        {
                            // The config sits under the wrapper's XConn property. A parse error of
                            // any kind is reported as JsonReaderException.
                            result = JsonConvert.DeserializeObject<DiscoveryConfigWrapper>(response)?.XConn;
                        }
                        catch
                        {
                            throw new JsonReaderException(discoveryResponseIsNotValidJson);
                        }
                        if (result?.Domains == null || !result.Domains.Any())
                        {
                            throw new InvalidDataException(noDomainsInDiscoveryResponse);
                        }

                        // Only a fully valid response replaces the stored domain list, so a bad
                        // response leaves the previous list for the fallback below.
                        settingsProvider.DiscoveredDomainsJson = JsonConvert.SerializeObject(result.Domains);
                        // Both version thresholds are replaced on every successful discovery with
                        // whatever the version provider returns.
                        settingsProvider.MinimumClientVersion = applicationVersionProvider.TryParseOrNull(result.MinimumClientVersion, "MinimumClientVersion", Logger.GenLogger);
                        settingsProvider.WarningClientVersion = applicationVersionProvider.TryParseOrNull(result.WarningClientVersion, "WarningClientVersion", Logger.GenLogger);
                        return result;
                    }
                    // A non-200 status that is not transient ends the loop. A transient status
                    // moves on to the next attempt without recording an exception.
                    if (!IsTransientStatus(statusCode))
                    {
                        break;
                    }
                }
                catch (WebException webEx)
                {
                    discoveryDomainException = webEx;
                    // Only timeouts and transport failures are retried; any other WebException
                    // stops discovery at once.
                    if (IsTransientWebException(webEx))
                    {
                        continue;
                    }
                    break;
                }
                catch (Exception ex)
                {
                    discoveryDomainException = ex;
                    break;
                }
            }

            // Stored domains from an earlier successful discovery are reused with the settings'
            // login timeout and retries, because the stored JSON keeps only the domain list.
            if (!string.IsNullOrEmpty(settingsProvider.DiscoveredDomainsJson))
            {
                try
                {
                    var discoveredDomains = JsonConvert.DeserializeObject<List<DomainInfo>>(settingsProvider.DiscoveredDomainsJson);
                    if (discoveredDomains != null && discoveredDomains.Any())
                    {
                        Logger.GenLogger.Debug($"Using stored discovered domains: {discoveredDomains.Count} domains found");
                        return new DiscoveryConfig
                        {
                            Domains = discoveredDomains,
                            LoginTimeout = settingsProvider.LoginTimeout,
                            LoginRetries = settingsProvider.LoginRetries
                        };
                    }
                    else
                    {
                        Logger.GenLogger.Debug("Stored discovered domains JSON is empty or null");
                    }
                }
                catch (Exception ex)
                {
                    Logger.GenLogger.Warn($"Failed to deserialize discovered domains JSON: {ex.Message}");
                }
            }

            // Reached when neither the fetch nor the stored list gave domains. The logged
            // exception can be null if every attempt ended on a transient status.
            Logger.GenLogger.Warn(discoveryDomainException);
            return null;
        }

        /// <summary>
        /// Works like TryLoginWithRetry but also persists the given DomainInfo on success, keeping
        /// its description.
        /// </summary>
        private EndPointResult TryLoginAndSetEndpointWithRetry(DomainInfo domainInfo, string userName, string password, string companyId, int maxRetries, int timeout)
        {
            var result = TryLoginWithRetry(domainInfo.Domain, userName, password, companyId, maxRetries, timeout);
            if (result != null && result.IsSuccess)
            {
                SavedDomain = domainInfo;
            }
            return result;
        }

        private static bool IsTransientStatus(HttpStatusCode code)
        {
            int c = (int)code;
            // Transient means any 5xx status, 429, or a zero status. Example: 503 and 429 are
            // retried, while 401 and 404 are not.
            return (c >= 500 && c < 600) || c == 429 || code == 0;
        }

        private static bool IsTransientWebException(WebException ex)
        {
            // A null exception counts as not transient.
            if (ex == null) { return false; }
            // Retry on timeout and transport-level issues.
            return ex.Status == WebExceptionStatus.Timeout ||
                   ex.Status == WebExceptionStatus.ConnectFailure ||
                   ex.Status == WebExceptionStatus.NameResolutionFailure ||
                   ex.Status == WebExceptionStatus.ReceiveFailure ||
                   ex.Status == WebExceptionStatus.SendFailure;
        }

        /// <summary>
        /// Posts the login up to maxRetries times, retrying only transient statuses and transient
        /// web exceptions. A 200 JSON response returns at once, and its token decides success. A
        /// non-transient status returns an empty result, and other exceptions return at once
        /// carrying that exception. A maxRetries of zero or less returns a result without trying.
        /// </summary>
        public EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId, int maxRetries, int timeout)
        {
            int retryCount = 0;
            Exception lastException = null;

            while (retryCount < maxRetries)
            {
                try
                {
                    // The scheme follows the IsHttps setting, and domain is inserted as-is between
                    // the scheme and LogonPath.
                    var url = "http" + (settingsProvider.IsHttps ? "s" : string.Empty) + "://" + domain + Properties.Settings.Default.LogonPath;
                    var body = LoginJsonHelper.Create(userName, password, companyId);

                    // currentWebRequest is kept in the result so callers can reach the request,
                    // including the cookie container HttpService attaches to it.
                    var response = httpService.Post(url, body, timeout, out HttpStatusCode statusCode, out string contentType, out var currentWebRequest);
                    if (statusCode == HttpStatusCode.OK)
                    {
                        // A 200 response with a non-JSON content type throws InvalidDataException,
                        // which the general catch below turns into a failed result without
                        // retrying.
                        if (!contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException(loginResponseIsNotJson);
                        }
                        // A JSON body without a token is still returned, but IsSuccess treats it
                        // as a failure.
                        var serializer = new JsonSerializer();
                        using (var sr = new StringReader(response))
                        {
                            using (var jsonTextReader = new JsonTextReader(sr))
                            {
                                return new EndPointResult(
                                    (LoginResponse)serializer.Deserialize(jsonTextReader, typeof(LoginResponse)),
                                    currentWebRequest, null);
                            }
                        }
                    }
                    if (IsTransientStatus(statusCode))
                    {
                        retryCount++;
                        continue;
                    }
                    else
                    {
                        // A non-transient status gives up at once with no response and no
                        // exception.
                        return new EndPointResult(null, null, null);
                    }
                }
                catch (WebException webEx)
                {
                    // Transient network failures count as attempts, and the exception is kept so
                    // it can be reported if every attempt fails.
                    lastException = webEx;
                    if (IsTransientWebException(webEx))
                    {
                        retryCount++;
                        continue;
                    }
                    else
                    {
                        // Non-transient WebException: do not retry.
                        Logger.GenLogger.Warn(webEx);
                        return new EndPointResult(null, null, webEx);
                    }
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    Logger.GenLogger.Warn(ex);
                    return new EndPointResult(null, null, ex);
                }
            }

            // lastException holds the most recent exception seen, which may come before later
            // transient statuses, or null if no exception occurred.
            return new EndPointResult(null, null, lastException);
        }

        private List<string> GetDiscoveredDomainsList(DiscoveryConfig discovery)
        {
            // A discovery config takes precedence. When the config or its Domains is null, the
            // stored list is used.
            var discoveredDomains = discovery?.Domains?.Select(d => d.Domain)?.ToList();
            return discoveredDomains ??
                GetDiscoveredDomainInfos()
                    .Select(d => d.Domain)
                    .ToList();
        }

        private static List<string> GetConfiguredDomains(ISettingsProvider settingsProvider)
        {
            var domains = new List<string>();
            foreach (var domain in settingsProvider.Domains ?? new System.Collections.Specialized.StringCollection())
            {
                // Trailing slashes are trimmed so "host/" matches "host" in comparisons. A null
                // Domains collection yields an empty list.
                domains.Add(domain.TrimEnd('/'));
            }
            return domains;
        }
    }
}

/*
 * Exposes application settings through ISettingsProvider, applying defaults and building the
 * discovery URL. Most setters throw NotSupportedException. The two JSON properties write through
 * to Settings.Default and save immediately, and the two Version properties are plain in-memory
 * values with no defaults.
 */
using System;
using System.Collections.Specialized;
using ConConnect.Interfaces;
using ConConnect.Properties;

namespace ConConnect.Services
{
    public class DefaultSettingsProvider : ISettingsProvider
    {
        private const string NotSupportedExceptionMessage = "Changing property values is only supported in test scenarios.";
        private const int DefaultTimeOutMilliseconds = 10000;
        
        public StringCollection Domains
        {
            // A null stored collection yields a new empty collection on every read, so changes
            // made to it are not kept.
            get => Settings.Default.Domains ?? new StringCollection();
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public string SavedDomainJson
        {
            get => Settings.Default.SavedDomainJson;
            set
            {
                // Every assignment saves all application settings immediately; the same applies to
                // DiscoveredDomainsJson.
                Settings.Default.SavedDomainJson = value;
                Settings.Default.Save();
            }
        }
        public string DiscoveredDomainsJson
        {
            get => Settings.Default.DiscoveredDomainsJson;
            set
            {
                Settings.Default.DiscoveredDomainsJson = value;
                Settings.Default.Save();
            }
        }
        public string DiscoveryEndpointPostfix
        {
            get => Settings.Default.CompanyId;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public string DiscoveryEndpoint
        {
            get
            {
                var endpoint = Settings.Default.DiscoveryEndpoint;
                var agentType = AgentType;
                var overrideKey = DiscoveryEndpointPostfix;
                
                // A blank endpoint gives null. Otherwise a trailing slash is ensured, then the
                // postfix (with its own trailing slash) or "-/" is inserted before the agent type.
                // For example, endpoint "base", postfix "x1" and agent type "Agent" give
                // "base/x1/Agent", while a blank postfix gives "base/-/Agent".
                if (string.IsNullOrWhiteSpace(endpoint))
                    return null;

                var url = endpoint;
                if (!url.EndsWith("/"))
                    url += "/";

                if (!string.IsNullOrWhiteSpace(overrideKey))
                {
                    if (!overrideKey.EndsWith("/"))
                        overrideKey += "/";

                    url = $"{url}{overrideKey}{agentType}";
                }
                else
                {
                    url = $"{url}-/{agentType}";
                }

                return url;
            }
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public int DiscoveryTimeout
        {
            // Zero or negative stored values fall back to 10000 ms; LoginTimeout follows the same
            // rule.
            get => Settings.Default.DiscoveryTimeoutMilliSeconds <= 0 ? DefaultTimeOutMilliseconds : Settings.Default.DiscoveryTimeoutMilliSeconds;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public int DiscoveryRetries
        {
            // Zero or negative stored values fall back to 2 retries; LoginRetries follows the same
            // rule.
            get => Settings.Default.DiscoveryRetries <= 0 ? 2 : Settings.Default.DiscoveryRetries;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public int LoginTimeout
        {
            get => Settings.Default.LoginTimeoutMilliSeconds <= 0 ? DefaultTimeOutMilliseconds : Settings.Default.LoginTimeoutMilliSeconds;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }

        public int LoginRetries
        {
            get => Settings.Default.LoginRetries <= 0 ? 2 : Settings.Default.LoginRetries;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public string AgentType
        {
            // A null stored agent type falls back to "ConConnect", which also feeds the last
            // segment of DiscoveryEndpoint.
            get => Settings.Default.AgentType ?? "ConConnect";
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public bool IsHttps
        {
            // Always true, regardless of any stored setting.
            get => true;
            set => throw new NotSupportedException(NotSupportedExceptionMessage);
        }
        public Version WarningClientVersion { get; set; }
        public Version MinimumClientVersion { get; set; }
    }
}

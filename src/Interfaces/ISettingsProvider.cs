/*
 * Read/write settings for domain discovery and login: endpoints, timeouts, retry counts, cached
 * domain JSON, protocol choice and client version thresholds.
 */
using System;
using System.Collections.Specialized;

namespace ConConnect.Interfaces
{
    public interface ISettingsProvider
    {
        /// <summary>
        /// StringCollection comes from System.Collections.Specialized, which is why that using
        /// directive is present.
        /// </summary>
        StringCollection Domains { get; set; }
        string DiscoveryEndpoint { get; set; }
        int DiscoveryTimeout { get; set; }
        int DiscoveryRetries { get; set; }
        int LoginTimeout { get; set; }
        int LoginRetries { get; set; }
        string SavedDomainJson { get; set; }
        string DiscoveredDomainsJson { get; set; }
        string DiscoveryEndpointPostfix { get; set; }
        string AgentType { get; set; }
        bool IsHttps { get; set; }
        Version WarningClientVersion { get; set; }
        Version MinimumClientVersion { get; set; }
    }
}

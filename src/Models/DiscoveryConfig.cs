/*
 * Shapes for a discovery JSON document read with Newtonsoft.Json. The wrapper takes the root
 * object's con_connect key, whose value gives the domain list with descriptions, a login timeout,
 * a retry count and two client-version strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ConConnect.Models
{
    // Wrapper to handle the root key
    public class DiscoveryConfigWrapper
    {
        [JsonProperty("con_connect")]
        public DiscoveryConfig XConn { get; set; }
    }

    public class DiscoveryConfig
    {
        [JsonProperty("domains")]
        public List<DomainInfo> Domains { get; set; }

        /// <summary>
        /// Bound from login_timeout_ms, so the value is in milliseconds; a document without the key
        /// leaves it at 0.
        /// </summary>
        [JsonProperty("login_timeout_ms")]
        public int LoginTimeout { get; set; }

        [JsonProperty("login_retries")]
        public int LoginRetries { get; set; }

        [JsonProperty("warning_client_version")]
        public string WarningClientVersion { get; set; }

        [JsonProperty("minimum_client_version")]
        public string MinimumClientVersion { get; set; }
    }

    public class DomainInfo
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}

/*
 * Plain data shapes for the requests, replies and events exchanged with the contact-centre
 * service. None of them contain logic: each class is only a set of public get/set properties.
 * Anything that reads or writes them by name relies on those property names, so their lowercase
 * spelling is kept exactly as it stands. Requests carry a type string that names the operation,
 * and most replies add request and status fields alongside it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ConConnect
{
    [ExcludeFromCodeCoverage]
    class LoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }
        public string organisationPostfix { get; set; }
        public string filterReseller { get; set; }
        public string filterCompany { get; set; }
        public string agentType { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class RegisterRequest
    {
        public string type { get; set; }
        public string token { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class Heartbeat
    {
        public string type { get; set; }
        public string token { get; set; }
    }
    [ExcludeFromCodeCoverage]
    public class LoginResponse
    {
        public string token { get; set; }
        public long loginTime { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class AltatecDetailsResponse {
        public string supplierId { get; set; }
        public string altatecOrganisationId { get; set; }
        public string environmentEndpoint { get; set; }
        public bool displayScreenPopOnAnswer { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class ReceivedMessage
    {
        public string type { get; set; }
        public string request { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class Response
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class RegisterResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        public RegisterData data { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class RegisterData
    {
        public long userId { get; set; }
        public UserOwnedItems userOwnedItems { get; set; }
        /// <summary>
        /// Lists and arrays in these classes default to null rather than empty when nothing sets
        /// them, so readers must check before iterating.
        /// </summary>
        public List<UserRegistrationData> userData { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class UserRegistrationData
    {
        public long id { get; set; }
        public string name { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class UserOwnedItems
    {
        public List<Queue> queues { get; set; }
    }
    [ExcludeFromCodeCoverage]
    public class Queue
    {
        /// <summary>
        /// The id is an int, the same type as dialRequest.queueId, so DialPatient can pass a
        /// queue's id straight through as the dial queue.
        /// </summary>
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int allowOutbound { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class StatsRegister
    {
        public string type { get; set; }
        public string[] serviceNumbers { get; set; }
        public string[] queues { get; set; }
        public string[] emailQueues { get; set; }
        /// <summary>
        /// Agents is a long[] rather than a string[], which matches the long agentid carried by
        /// StatsData and AgentManagerEvent.
        /// </summary>
        public long[] agents { get; set; }
        public string[] agentOverviews { get; set; }
        public string[] campaigns { get; set; }
        public string[] nonVoiceQueues { get; set; }
        public string[] company { get; set; }
        public string[] imports { get; set; }
        public int id { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class StatsRegisterResponse
    {
        public string type { get; set; }
        public StatsData data { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class StatsData
    {
        public long agentid { get; set; }
        public LiveStatsData live { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class LiveStatsData
    {
        public long status { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class AgentManagerEvent
    {

        public string type { get; set; }
        public string subtype { get; set; }
        public long agentid { get; set; }
        public long status { get; set; }
        public long targetstatus { get; set; }
        /// <summary>
        /// The property and its type share the lowercase name call.
        /// </summary>
        public call call { get; set; }    

    }

    [ExcludeFromCodeCoverage]
    public class call
    {
        public string callId { get; set; }
        public callerInfo callerInfo { get; set; }
    }
    [ExcludeFromCodeCoverage]
    public class DisconnectRequest
    {
        public string type { get; set; }
        public string callId { get; set; }
        public int id { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class callerInfo
    {
        public string cli { get; set; }
        /// <summary>
        /// This is a string, not a bool, so its values are compared as text.
        /// </summary>
        public string cliRestricted { get; set; }
        public string ServiceNumber { get; set; }

    }
    [ExcludeFromCodeCoverage]
    public class dialRequest
    {
        public string type { get; set; }
        /// <summary>
        /// CallCurrentPatient fills this with the dialled number after passing it through
        /// myContext.AddInternationalCountryCode.
        /// </summary>
        public string destination { get; set; }
        public int queueId { get; set; }
        /// <summary>
        /// CallCurrentPatient sets this to 1 on every outbound call request.
        /// </summary>
        public int id { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class dialResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        /// <summary>
        /// The data type has no properties, so nothing inside a reply's data payload can be read
        /// through this property.
        /// </summary>
        public data data { get; set; }

        public int id { get; set; }

    }
    [ExcludeFromCodeCoverage]
    class data
    {
    }
    [ExcludeFromCodeCoverage]
    class ErrorResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Adds error text to the same type, request and status fields that Response carries.
        /// </summary>
        public string error { get; set; }
    }
}

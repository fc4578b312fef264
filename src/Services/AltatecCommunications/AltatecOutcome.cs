using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ConConnect.Services.AltatecCommunications
{
    [ExcludeFromCodeCoverage]
    public class AltatecOutcome
    {
        public bool success { get; set; }
        public AltatecErrorDetails altatecErrorDetails { get; set; }
        public AltatecData altatecData { get; set; }

        /// <summary>
        /// The Altatec error handler overwrites success and altatecErrorDetails. On success
        /// altatecErrorDetails becomes null, while altatecData always stays a fresh empty object.
        /// </summary>
        public AltatecOutcome(AltatecRequest altatecRequest, int? outcome, string errorDescriptionFromAltatec, AltatecErrorType predefinedError = AltatecErrorType.NoError, string extraExplanationForUser = "")
        {
            success = false;
            altatecErrorDetails = new AltatecErrorDetails();
            altatecData = new AltatecData();
            AltatecErrorHandler.CompleteErrorDetailsIfAny(altatecRequest, this, outcome, errorDescriptionFromAltatec, predefinedError, extraExplanationForUser);
        }
    }
}

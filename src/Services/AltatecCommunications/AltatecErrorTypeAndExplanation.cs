using System.Diagnostics.CodeAnalysis;

namespace ConConnect.Services.AltatecCommunications
{
    [ExcludeFromCodeCoverage]
    public class AltatecErrorTypeAndExplanation
    {
        public AltatecErrorType errorType { get; set; }
        /// <summary>
        /// Shown after the error message, e.g. the raw code of an unknown outcome.
        /// </summary>
        public string extraExplanationForUser { get; set; }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace ConConnect.Services.AltatecCommunications
{
    [ExcludeFromCodeCoverage]
    public class AltatecErrorTypeAndExplanation
    {
        public AltatecErrorType errorType { get; set; }
        /// <summary>
        /// Not read by the error handler.
        /// </summary>
        public string extraExplanationForUser { get; set; }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace ConConnect.Services.AltatecCommunications
{
    [ExcludeFromCodeCoverage]
    public class AltatecErrorDetails
    {
        public AltatecErrorType errorType { get; set; }
        public string errorDescriptionForUser { get; set; }
        /// <summary>
        /// Raw text from Altatec; it is logged, not shown to staff.
        /// </summary>
        public string errorDescriptionFromAltatec { get; set; }
    }
}

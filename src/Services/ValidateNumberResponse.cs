namespace ConConnect.Services
{
    /// <summary>
    /// ValidateNumberResponse model
    /// </summary>
    public class ValidateNumberResponse
    {
        /// <summary>
        /// Value indicating whether to replace text
        /// </summary>
        public bool IsReplaceText { get; set; }

        /// <summary>
        /// Message to be displayed to the user
        /// </summary>
        public string Message { get; set; }
    }
}

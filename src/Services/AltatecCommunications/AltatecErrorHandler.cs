/*
 * Turns the outcome of a request into either success or a user-facing error.
 * CompleteErrorDetailsIfAny either takes a predefined error type as given or asks
 * AltatecErrorParser to classify the integer outcome for that request kind. It then builds
 * AltatecErrorDetails pairing a staff message with the raw description. DisplayErrorsIfAny later
 * puts that message on a label and logs the raw text. The AltatecOutcome passed in is changed in
 * place, so that same instance carries the result onward.
 */
using ConConnect.Services.AltatecCommunications.AltatecErrors;
using NLog;
using System.Windows.Controls;

namespace ConConnect.Services.AltatecCommunications
{
    public static class AltatecErrorHandler
    {
        /// <summary>
        /// Fills in altatecOutcome in place and also returns it. A predefined error skips outcome-code
        /// parsing, so outcome is ignored in that case.
        /// </summary>
        public static AltatecOutcome CompleteErrorDetailsIfAny(AltatecRequest altatecRequest, AltatecOutcome altatecOutcome, int? outcome, string errorDescriptionFromAltatec, AltatecErrorType predefinedError = AltatecErrorType.NoError, string extraExplanationForUser = "")
        {
            // Any value other than the NoError default marks the outcome failed straight away, and
            // the details are built from that type.
            if (predefinedError != AltatecErrorType.NoError)
            {
                altatecOutcome.success = false;
                altatecOutcome.altatecErrorDetails = CreateErrorDetailsBasedOnErrorType(predefinedError, errorDescriptionFromAltatec, extraExplanationForUser);
                return altatecOutcome;
            }

            // Only the request kinds listed in the switch below are parsed. For any other
            // AltatecRequest the result is a fresh AltatecErrorTypeAndExplanation with its fields
            // at their defaults, and the caller's extra explanation is dropped.
            AltatecErrorTypeAndExplanation altatecErrorTypeAndExplanation = GetErrorTypeAndExplanationDependingOnRequest(altatecRequest, outcome, extraExplanationForUser);

            // NoError sets altatecErrorDetails to null, so code must check success before reading
            // the details, as DisplayErrorsIfAny does.
            if (altatecErrorTypeAndExplanation.errorType == AltatecErrorType.NoError)
            {
                    altatecOutcome.success = true;
                    altatecOutcome.altatecErrorDetails = null;          
            }
            else
            {
                altatecOutcome.success = false;
                // The parser's explanation replaces the one passed in, so extra text from the
                // caller survives only if the parser carries it through.
                altatecOutcome.altatecErrorDetails = CreateErrorDetailsBasedOnErrorType(altatecErrorTypeAndExplanation.errorType, errorDescriptionFromAltatec, altatecErrorTypeAndExplanation.extraExplanationForUser);
            }
            return altatecOutcome;
        }

        /// <summary>
        /// Dispatches on the request kind to the matching AltatecErrorParser method. Each method
        /// receives the raw outcome, which may be null, together with the caller's extra
        /// explanation.
        /// </summary>
        private static AltatecErrorTypeAndExplanation GetErrorTypeAndExplanationDependingOnRequest(AltatecRequest altatecRequest, int? outcome, string extraExplanationForUser)
        {
            var altatecErrorTypeAndExplanation = new AltatecErrorTypeAndExplanation();
            switch (altatecRequest)
            {
                case AltatecRequest.InitializeWithId:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseInitializationError(outcome, extraExplanationForUser);
                    break;                
                case AltatecRequest.SwapPatient:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseSwapPatientError(outcome, extraExplanationForUser);
                    break;
                case AltatecRequest.GetCurrentPatientID:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseGetCurrentPatientIdError(outcome, extraExplanationForUser);
                    break;
                case AltatecRequest.GetPatientDemographics:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseGetPatientDemographicError(outcome, extraExplanationForUser);
                    break;
                case AltatecRequest.GetMatchedPatients:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseGetMatchedPatientError(outcome, extraExplanationForUser);
                    break;
                case AltatecRequest.LogoutAltatec:
                    altatecErrorTypeAndExplanation = AltatecErrorParser.ParseLogOutError(outcome, extraExplanationForUser);
                    break;
            }

            return altatecErrorTypeAndExplanation;
        }
        /// <summary>
        /// The staff message comes from the error type, not from the raw description, which is kept
        /// separately for logging.
        /// </summary>
        public static AltatecErrorDetails CreateErrorDetailsBasedOnErrorType(AltatecErrorType altatecErrorType, string errorDescriptionFromAltatec, string extraExplanationForUser = "")
        {
            return new AltatecErrorDetails()
            {
                errorType = altatecErrorType,
                errorDescriptionForUser = ParseErrorTypeToErrorDescriptionForUser(altatecErrorType, extraExplanationForUser),
                errorDescriptionFromAltatec = errorDescriptionFromAltatec
            };
        }

        /// <summary>
        /// Turns an error type into a message for staff, with any extra explanation appended after
        /// a space. Several access-denied types and Altatec Web not running share one message.
        /// </summary>
        public static string ParseErrorTypeToErrorDescriptionForUser(AltatecErrorType altatecErrorType, string extraExplanationForUser = "")
        {
            string parsedErrorDescriptionForUser;

            // For example, NoPatientsFound with extra text "123" yields "No patient found under
            // that number 123". A type with no case here, such as InitializeFailed, gets the
            // generic unhandled message.
            switch (altatecErrorType)
            {
                case AltatecErrorType.MissingConnectionDetails:
                    parsedErrorDescriptionForUser = "Error: Missing Connection Details. Please contact Support.";
                    break;
                case AltatecErrorType.NotLoggedInToAltatec:
                    parsedErrorDescriptionForUser = "You are not logged in to Altatec Web. Please login to Altatec Web and try again.";
                    break;
                case AltatecErrorType.GenericInitializationError:
                    parsedErrorDescriptionForUser = "Error on Initialize with Altatec systems. Please contact Support.";
                    break;
                case AltatecErrorType.AbsentServerOrIncorrectDetails:
                    parsedErrorDescriptionForUser = "Error: Absent Server or Incorrect Details. Please contact Support.";
                    break;
                case AltatecErrorType.UnmatchedSupplierId:
                    parsedErrorDescriptionForUser = "Error: Unmatched Supplier Id. Please contact Support.";
                    break;
                case AltatecErrorType.UnhandledInitializationError:
                    parsedErrorDescriptionForUser = "Error: Unhandled Initialization Error. Please contact Support.";
                    break;
                case AltatecErrorType.SwapPatientFailed:
                    parsedErrorDescriptionForUser = "Cannot swap patient: Unsaved changes on Altatec Web.";
                    break;
                case AltatecErrorType.NoPatientsFound:
                    parsedErrorDescriptionForUser = "No patient found under that number";
                    break;
                case AltatecErrorType.GetCurrentPatientAccessDenied:
                case AltatecErrorType.GetPatientDemographicAccessDenied:
                case AltatecErrorType.GetMatchedPatientAccessDenied:
                case AltatecErrorType.SwapPatientAltatecWebNotRunning:
                    parsedErrorDescriptionForUser = "Connection Error. Please login to Altatec Web and restart this program.";
                    break;
                default:
                    parsedErrorDescriptionForUser = "Altatec Unhandled Error. Please contact Support.";
                    break;
            }

            // The check compares with the empty string, so a null explanation counts as present
            // and only appends a trailing space.
            if (extraExplanationForUser != "")
                return parsedErrorDescriptionForUser + " " + extraExplanationForUser;

            return parsedErrorDescriptionForUser;
        }

        /// <summary>
        /// On failure this assumes altatecErrorDetails is set. Only the technical description from
        /// Altatec is logged, not the message shown to the user.
        /// </summary>
        public static void DisplayErrorsIfAny(AltatecOutcome altatecOutcome, Label errorLabel, ILogger Log)
        {
            // Success blanks the label so that a message from an earlier failure does not linger.
            if (altatecOutcome.success)
            {
                errorLabel.Content = string.Empty;
                return;
            }

            // CompleteErrorDetailsIfAny sets the details on every failure path, which meets the
            // assumption in the summary.
            errorLabel.Content = altatecOutcome.altatecErrorDetails.errorDescriptionForUser;
            Logger.StoreLog(altatecOutcome.altatecErrorDetails.errorDescriptionFromAltatec, LoggingEventFrom.ALTATEC);
        }
    }
}

/*
 * Translates the integer outcome of each ALTATEC request into an AltatecErrorTypeAndExplanation,
 * with one static method per request kind. Each method is a switch, and any code it doesn't list
 * falls to that request's Unhandled error type. No method keeps state. The caller's explanation
 * text passes through unchanged unless the default branch replaces it with the code itself.
 */
namespace ConConnect.Services.AltatecCommunications.AltatecErrors
{
    /// <summary>
    /// Maps numeric outcomes from each ALTATEC request to an error type; NoError means the code counts
    /// as success for that request.
    /// </summary>
    public static class AltatecErrorParser
    {
        /// <summary>
        /// Only 4 counts as success for initialisation, while 1, 2, 3 and -1 each name a specific
        /// failure. For example, (2, "x") gives AbsentServerOrIncorrectDetails with "x", and (7,
        /// "x") gives UnhandledInitializationError with "7".
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseInitializationError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            switch (outcome)
            {
                case -1:
                    errorType = AltatecErrorType.GenericInitializationError;
                    break;
                case 1:
                    errorType = AltatecErrorType.NotLoggedInToAltatec;
                    break;
                case 2:
                    errorType = AltatecErrorType.AbsentServerOrIncorrectDetails;
                    break;
                case 3:
                    errorType = AltatecErrorType.UnmatchedSupplierId;
                    break;
                case 4:
                    break;
                // A null outcome matches no case and lands here; a null int? prints as an empty
                // string, so the caller's explanation is replaced by "". A 0, which intObjToInt
                // returns when conversion fails, also falls here.
                default:
                    errorType = AltatecErrorType.UnhandledInitializationError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }

        /// <summary>
        /// Two codes, 1 and 3, both count as success here, while 2 is access denied and -1 is a
        /// technical error.
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseGetCurrentPatientIdError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            switch (outcome)
            {
                case -1:
                    errorType = AltatecErrorType.GetCurrentPatientTechnicalError;
                    break;
                case 1:
                    break;
                case 2:
                    errorType = AltatecErrorType.GetCurrentPatientAccessDenied;
                    break;
                case 3:
                    break;
                default:
                    errorType = AltatecErrorType.UnhandledGetCurrentPatientError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }

        /// <summary>
        /// Success is 1 only; here 3 maps to GetPatientDemographicPatientNotFound, unlike the
        /// current-patient mapping, where 3 is success.
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseGetPatientDemographicError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            switch (outcome)
            {
                case -1:
                    errorType = AltatecErrorType.GetPatientDemographicTechnicalError;
                    break;
                case 1:
                    break;
                case 2:
                    errorType = AltatecErrorType.GetPatientDemographicAccessDenied;
                    break;
                case 3:
                    errorType = AltatecErrorType.GetPatientDemographicPatientNotFound;
                    break;
                default:
                    errorType = AltatecErrorType.UnhandledGetPatientDemographicError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }

        /// <summary>
        /// 3 maps to NoPatientsFound, so an empty search comes back as an error type. For example,
        /// (3, "x") returns NoPatientsFound with "x" kept.
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseGetMatchedPatientError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            switch (outcome)
            {
                case -1:
                    errorType = AltatecErrorType.GetMatchedPatientTechnicalError;
                    break;
                case 1:
                    break;
                case 2:
                    errorType = AltatecErrorType.GetMatchedPatientAccessDenied;
                    break;
                case 3:
                    errorType = AltatecErrorType.NoPatientsFound;
                    break;
                default:
                    errorType = AltatecErrorType.UnhandledGetMatchedPatientError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }


        /// <summary>
        /// No case handles 2, so that code is reported as UnhandledSwapPatientError with "2" as the
        /// explanation; 3 maps to SwapPatientAltatecWebNotRunning.
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseSwapPatientError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            switch (outcome)
            {
                case 1:
                    break;
                case -1:
                    errorType = AltatecErrorType.SwapPatientFailed;
                    break;
                case 3:
                    errorType = AltatecErrorType.SwapPatientAltatecWebNotRunning;
                    break;
                default:
                    errorType = AltatecErrorType.UnhandledSwapPatientError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }

        /// <summary>
        /// Ignores outcome entirely: every code, null included, gives NoError with the caller's
        /// explanation unchanged.
        /// </summary>
        public static AltatecErrorTypeAndExplanation ParseLogOutError(int? outcome, string extraExplanationForUser)
        {
            var returnValue = new AltatecErrorTypeAndExplanation();
            var errorType = AltatecErrorType.NoError;

            returnValue.errorType = errorType;
            returnValue.extraExplanationForUser = extraExplanationForUser;


            return returnValue;
        }

    }
}

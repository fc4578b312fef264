namespace ConConnect.Services.AltatecCommunications
{
    public enum AltatecErrorType
    {
        /// <summary>
        /// Being the first member, NoError is what an unset AltatecErrorType field holds.
        /// </summary>
        NoError, //The default value for error codes
        MissingConnectionDetails,
        NotLoggedInToAltatec,
        //For errors associated with the "initialize" method
        GenericInitializationError,
        AbsentServerOrIncorrectDetails,
        UnmatchedSupplierId,
        UnhandledInitializationError,
        //For errors associated with the "GetCurrentPatient" method
        GetCurrentPatientTechnicalError,
        GetCurrentPatientAccessDenied,
        UnhandledGetCurrentPatientError,
        //For errors associated with the "GetPatientDemograpics" method
        GetPatientDemographicTechnicalError,
        GetPatientDemographicAccessDenied,
        GetPatientDemographicPatientNotFound,
        UnhandledGetPatientDemographicError,
        //For errors associated with the "GetMatchedPatients" method
        GetMatchedPatientTechnicalError,
        GetMatchedPatientAccessDenied,
        UnhandledGetMatchedPatientError,
        /// <summary>
        /// Members from here on are not grouped under a single method like the ones above.
        /// </summary>
        NoPatientsFound,
        SwapPatientFailed,
        SwapPatientAltatecWebNotRunning,
        UnhandledSwapPatientError,
        InitializeFailed,
        GetCurrentPatientIDFailed,
        GetMatchedPatientsFailed
    }

    public enum AltatecRequest
    {
        InitializeWithId,
        GetCurrentPatientID,
        GetPatientDemographics,
        GetMatchedPatients,
        SwapPatient,
        LogoutAltatec
    }
}

/*
 * Drives one ALTATEC patient-access COM object through a session. InitialiseAltatec checks the
 * three connection properties and opens the session, filling the session id that the later
 * requests send. GetCurrentPatientID, GetPatientDemographic, GetMatchedPatients and SwapPatient
 * each make one COM call and wrap its numeric code and description in an AltatecOutcome. Codes go
 * through intObjToInt, except in SwapPatient, and patient XML reaches the injected parser only
 * when the outcome reports success.
 */
using System;
using System.Collections.Generic;
using ConConnect.Models;
using ConConnect.Services.AltatecCommunications.AltatecErrors;


namespace ConConnect.Services.AltatecCommunications
{
    /// <summary>
    /// Wraps one COM patient-access object; every call after InitialiseAltatec relies on the sessionID
    /// it fills in, so initialise before any other request.
    /// </summary>
    public class AltatecComms
    {
        /// <summary>
        /// Turns the XML strings returned by the demographics and search calls into Patient data;
        /// it is called only after a successful outcome.
        /// </summary>
        private readonly AltatecXmlParser parser;

        private static readonly NLog.ILogger Log = Logger.GenLogger;
        /// <summary>
        /// Passed unchanged, together with uci and volumeGroup, as fixed arguments to
        /// InitializeWithID.
        /// </summary>
        private static readonly int applicationType = 2;
        private static readonly string uci = "NA";
        private static readonly string volumeGroup = "NA";

        // ALTATEC WEB

        private EM_PACC.PatientAccessALTATECWebV4_3Class patientAccessALTATECWeb = new EM_PACC.PatientAccessALTATECWebV4_3Class();


        public string databaseName { get; set; }
        public string SupplierID { get; set; }
        public string environmentEndpoint { get; set; }
        /// <summary>
        /// Starts empty and is filled by ref during InitializeWithID; every later COM call sends
        /// it, so those calls run against whatever session that initialisation produced.
        /// </summary>
        public object sessionID = "";
        public string m_emConnecterror = "";

        public AltatecComms(AltatecXmlParser parser)
        {
            this.parser = parser;

        }
        #region ALTATEC INITIALISE
        /// <summary>
        /// Returns MissingConnectionDetails without touching COM when any of SupplierID,
        /// environmentEndpoint or databaseName is null or empty. A COM exception becomes
        /// InitializeFailed, carrying the exception message and no numeric outcome.
        /// </summary>
        public AltatecOutcome InitialiseAltatec()
        {
            if (SupplierID == "" || SupplierID == null ||
                environmentEndpoint == "" || environmentEndpoint == null ||
                databaseName == "" || databaseName == null)
            {
                StoreLog("InitializeWithId() not called: Missing Connection Details");
                return new AltatecOutcome(AltatecRequest.InitializeWithId, null, "", AltatecErrorType.MissingConnectionDetails, "");
            }

            try
            {
                StoreLog("InitializeWithId()");
                return InitializewithID();
            }
            catch (Exception e)
            {
                StoreLog("InitializeWithId() error: " + e.Message);
                return new AltatecOutcome(AltatecRequest.InitializeWithId, null, e.Message, AltatecErrorType.InitializeFailed, "");

            }
        }

        private AltatecOutcome InitializewithID()
        {
            object outcomeStr = null, outcome = null;
            // InitializeWithID takes these four slots by reference, but nothing reads them
            // afterwards.
            object unused1 = null, unused2 = null, unused3 = null, unused4 = null;
            patientAccessALTATECWeb.InitializeWithID(applicationType, environmentEndpoint, uci, volumeGroup, databaseName, SupplierID, ref unused1, ref unused2, ref unused3, ref unused4, ref outcomeStr, ref outcome, ref sessionID);

            // A code that can't be converted becomes 0 here instead of throwing, and the outcome
            // is still built with NoError, so the numeric code alone carries any COM-side failure.
            int outcomeInt = intObjToInt(outcome, "outcome");

            AltatecOutcome altatecOutcome = new AltatecOutcome(AltatecRequest.InitializeWithId, outcomeInt, (string)outcomeStr, AltatecErrorType.NoError, "");
            StoreLog("InitializeWithId() outcome " + outcomeInt.ToString());
            return altatecOutcome;

        }

        public AltatecOutcome GetCurrentPatientID()
        {
            object resultDescription, err;
            int outcomeInt, ID;

            try
            {
                StoreLog("GetCurrentPatientID()");
                // A thrown COM error is caught below and reported as GetCurrentPatientIDFailed;
                // err, not resultDescription, holds the numeric code.
                patientAccessALTATECWeb.GetCurrentPatientID((string)sessionID, out ID, out resultDescription, out err);
                outcomeInt = intObjToInt(err, "outcome");
            }
            catch (Exception e)
            {
                StoreLog("GetCurrentPatientID() error: " + e.Message);
                return new AltatecOutcome(AltatecRequest.GetCurrentPatientID, null, e.Message, AltatecErrorType.GetCurrentPatientIDFailed, "");
            }

            AltatecOutcome outcome = new AltatecOutcome(AltatecRequest.GetCurrentPatientID, outcomeInt, (string)resultDescription, AltatecErrorType.NoError, "");
            StoreLog("GetCurrentPatientID() outcome: " + outcomeInt.ToString() + ", patient Id: " + ID.ToString());
            // ID is copied into the result only on success, though the log line above records it
            // either way.
            if (outcome.success)
                outcome.altatecData.currentPatientId = ID;

            return outcome;
        }
        #endregion

        #region ALTATEC COMMUNICATIONS
        public AltatecOutcome GetPatientDemographic(int patientId)
        {

            int Outcome;

            object PatientDemographicStr = "";
            object ResultDescription1 = "";
            object ResultStr = 0;
            StoreLog("GetPatientDemographics()");
            // This method has no try/catch, so a COM exception here reaches the caller instead of
            // becoming an outcome.
            patientAccessALTATECWeb.GetPatientDemographics((string)sessionID, patientId, ref PatientDemographicStr, ref ResultDescription1, ref ResultStr);
            Outcome = intObjToInt((string)ResultStr, "Outcome");
            AltatecOutcome outcome = new AltatecOutcome(AltatecRequest.GetPatientDemographics, Outcome, (string)ResultDescription1, AltatecErrorType.NoError, "");
            if (outcome.success)
            {
                outcome.altatecData.patientRecord = parser.ParsePatientDemographicXml(PatientDemographicStr);
                // The parsed record is passed through Utils.EditRegistrationDetails before being
                // logged, not written as parsed.
                StoreLog("GetPatientDemographics() outcome: " + Outcome.ToString() + ", patientRecord: " + Utils.EditRegistrationDetails(outcome.altatecData.patientRecord));
            }
            else
            {
                StoreLog("GetPatientDemographics() outcome: " + Outcome.ToString());
            }

            return outcome;
        }

        public AltatecOutcome GetMatchedPatients(string SearchString)
        {

            object PatientSearchStr, ResultDescription1, ResultStr;
            // Starts empty and is handed to the parser, whose return value becomes patientSearch.
            List<Patient> patientSearch = new List<Patient>();

            try
            {
                StoreLog("GetMatchedPatient()");
                patientAccessALTATECWeb.GetMatchedPatient(sessionID.ToString(), SearchString, out PatientSearchStr, out ResultDescription1, out ResultStr);
            }
            catch (Exception e)
            {
                StoreLog("GetMatchedPatient() error: " + e.Message);
                return new AltatecOutcome(AltatecRequest.GetMatchedPatients, null, e.Message, AltatecErrorType.GetMatchedPatientsFailed, "");
            }

            int Outcome = intObjToInt((string)ResultStr, "Outcome");

            AltatecOutcome outcome = new AltatecOutcome(AltatecRequest.GetMatchedPatients, Outcome, (string)ResultDescription1, AltatecErrorType.NoError, "");
            if (outcome.success)
            {
                outcome.altatecData.patientSearch = parser.ParsePatientsXml(patientSearch, PatientSearchStr);
                StoreLog("GetMatchedPatient() outcome: " + Outcome.ToString() + ", patientSearch Ids: " + Utils.EditPatientsDetails(outcome.altatecData.patientSearch));
            }
            else
            {
                StoreLog("GetMatchedPatient() outcome: " + Outcome.ToString());
            }

            return outcome;
        }

        public AltatecOutcome SwapPatient(int patientID)
        {

            StoreLog("SwapPatient() Target Patient Id: " + patientID.ToString());
            // No try/catch here either, so a COM exception propagates to the caller.
            patientAccessALTATECWeb.SwapPatient((string)sessionID, patientID, out object resultDescription, out object resultStr);
            // Convert.ToInt32 is called directly, so a null result gives 0 but a non-numeric one
            // throws instead of being logged as intObjToInt would.
            AltatecOutcome outcome = new AltatecOutcome(AltatecRequest.SwapPatient, Convert.ToInt32(resultStr), (string)resultDescription, AltatecErrorType.NoError, "");
            StoreLog("SwapPatient() outcome: " + resultStr?.ToString());
            return outcome;
        }

        #endregion
        #region CLOSE
        public void LogOutAltatec()
        {

            StoreLog("Logout()");
            // Logout takes no session argument and its result isn't checked; nothing here clears
            // sessionID.
            patientAccessALTATECWeb.Logout();
        }
        #endregion
        /// <summary>
        /// Converts a COM out value to int: "3" gives 3 and null gives 0. A non-numeric string, or
        /// a value beyond Int32 range, logs a warning naming reason and also yields 0, so a failed
        /// conversion reads the same as a real 0 code. Other exception types, such as
        /// InvalidCastException, are not caught.
        /// </summary>
        public int intObjToInt(object intToChange, string reason)
        {
            int convertedInt = 0;

            try
            {
                convertedInt = Convert.ToInt32(intToChange);
            }
            catch (System.FormatException)
            {
                string prob = "Input string is not a sequence of digits.";
                Log.Warn("CANT convert object to int for " + reason + "- " + prob);
            }
            catch (System.OverflowException)
            {
                string prob = "The number cannot fit in an Int32.";
                Log.Warn("CANT convert object to int for " + reason + " - " + prob);
            }

            return convertedInt;
        }

        private void StoreLog(string message)
        {
            // Routes every message from this class through the shared Logger under the ALTATEC
            // source.
            Logger.StoreLog(message, LoggingEventFrom.ALTATEC);
        }
    }
}

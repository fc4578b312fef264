// Plain stand-in for the ALTATEC patient-access COM object (EM_PACC), which can't be had here.
// It serves patient registrations from an XML file whose path is the environmentEndpoint given
// to InitializeWithID (see patients.xml beside it). Where the clinical system is installed, the
// COM reference to EM_PACC takes its place.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EM_PACC
{
    public class PatientAccessALTATECWebV4_3Class
    {
        private static readonly XNamespace medicalRecord = "http://www.e-mis.com/emisopen/MedicalRecord";

        private XElement registrations;
        private string currentSessionId;
        private int currentPatientId = -1;

        /// <summary>
        /// Outcome 4 and a new session id when the data file exists; outcome 2 when it does not.
        /// </summary>
        public void InitializeWithID(int applicationType, string environmentEndpoint, string uci, string volumeGroup,
            string databaseName, string supplierId, ref object unused1, ref object unused2, ref object unused3,
            ref object unused4, ref object outcomeDescription, ref object outcome, ref object sessionId)
        {
            if (!File.Exists(environmentEndpoint))
            {
                outcomeDescription = "No patient data at " + environmentEndpoint;
                outcome = 2;
                return;
            }
            registrations = XElement.Load(environmentEndpoint);
            currentSessionId = Guid.NewGuid().ToString();
            currentPatientId = -1;
            outcomeDescription = "Initialised";
            outcome = 4;
            sessionId = currentSessionId;
        }

        /// <summary>
        /// The patient last opened by SwapPatient, or -1 before any.
        /// </summary>
        public void GetCurrentPatientID(string sessionId, out int patientId, out object resultDescription, out object outcome)
        {
            patientId = -1;
            if (!IsSession(sessionId, out resultDescription, out outcome))
            {
                return;
            }
            patientId = currentPatientId;
            outcome = 1;
        }

        public void GetPatientDemographics(string sessionId, int patientId, ref object demographics, ref object resultDescription, ref object outcome)
        {
            if (!IsSession(sessionId, out resultDescription, out outcome))
            {
                outcome = outcome.ToString();
                return;
            }
            XElement registration = FindRegistration(patientId);
            if (registration == null)
            {
                resultDescription = "Patient not found";
                outcome = "3";
                return;
            }
            demographics = new XElement(medicalRecord + "MedicalRecord", new XElement(registration)).ToString();
            outcome = "1";
        }

        /// <summary>
        /// The registrations whose HomeTelephone or Mobile equals the search text.
        /// </summary>
        public void GetMatchedPatient(string sessionId, string searchText, out object matches, out object resultDescription, out object outcome)
        {
            matches = null;
            if (!IsSession(sessionId, out resultDescription, out outcome))
            {
                outcome = outcome.ToString();
                return;
            }
            XElement[] patients = registrations.Elements(medicalRecord + "Registration")
                .Where(r => (string)r.Element(medicalRecord + "HomeTelephone") == searchText ||
                            (string)r.Element(medicalRecord + "Mobile") == searchText)
                .Select(r => new XElement(medicalRecord + "Patient", r.Elements()))
                .ToArray();
            if (patients.Length == 0)
            {
                resultDescription = "No matching patients";
                outcome = "3";
                return;
            }
            matches = new XElement(medicalRecord + "PatientMatches", new XElement(medicalRecord + "PatientList", patients)).ToString();
            outcome = "1";
        }

        /// <summary>
        /// A known patient becomes the current one (1); an unknown id gives -1.
        /// </summary>
        public void SwapPatient(string sessionId, int patientId, out object resultDescription, out object outcome)
        {
            if (!IsSession(sessionId, out resultDescription, out outcome))
            {
                return;
            }
            if (FindRegistration(patientId) == null)
            {
                resultDescription = "Patient not found";
                outcome = -1;
                return;
            }
            currentPatientId = patientId;
            outcome = 1;
        }

        public void Logout()
        {
            currentSessionId = null;
            currentPatientId = -1;
        }

        /// <summary>
        /// A call from another session than the open one answers 2.
        /// </summary>
        private bool IsSession(string sessionId, out object resultDescription, out object outcome)
        {
            if (currentSessionId == null || sessionId != currentSessionId)
            {
                resultDescription = "Not logged in";
                outcome = 2;
                return false;
            }
            resultDescription = "OK";
            outcome = null;
            return true;
        }

        private XElement FindRegistration(int patientId)
        {
            return registrations.Elements(medicalRecord + "Registration")
                .FirstOrDefault(r => (string)r.Element(medicalRecord + "DBID") == patientId.ToString());
        }
    }
}

/*
 * Holds what a request can return: the current patient id, a list of search matches and one full
 * registration record.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ConConnect.Services.AltatecCommunications
{
    [ExcludeFromCodeCoverage]
    public class AltatecData
    {
        public int currentPatientId { get; set; }
        public List<Patient> patientSearch { get; set; }
        public Registration patientRecord { get; set; }
    }
}

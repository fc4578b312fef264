/*
 * Tests AltatecComms against a temporary XML file of three registrations named as its environment
 * endpoint. xUnit builds a new instance for each test, so every test gets its own file and an
 * AltatecComms that has not yet been initialised, and Dispose deletes the file afterwards. The
 * tests cover the checks on connection details, search by phone number, and swapping the current
 * patient and reading their demographics.
 */
using System;
using System.IO;
using System.Linq;
using ConConnect.Services.AltatecCommunications;
using Xunit;

namespace ConConnect.Tests
{
    public class AltatecCommsTests : IDisposable
    {
        /// <summary>
        /// Registrations 7 and 8 share the home number 01234567890, while 9 has a different one.
        /// Only 7 has an address and a mobile number.
        /// </summary>
        private const string Registrations = @"<Registrations xmlns=""http://www.e-mis.com/emisopen/MedicalRecord"">
  <Registration><DBID>7</DBID><FamilyName>Doe</FamilyName><FirstNames>Jane</FirstNames>
    <Address><HouseNameFlat>3</HouseNameFlat><Street>High Street</Street><Village>Little Ford</Village><Town>Bigtown</Town><County>Shire</County><PostCode>AB1 2CD</PostCode></Address>
    <HomeTelephone>01234567890</HomeTelephone><Mobile>07700900123</Mobile></Registration>
  <Registration><DBID>8</DBID><FamilyName>Roe</FamilyName><FirstNames>Richard</FirstNames>
    <HomeTelephone>01234567890</HomeTelephone></Registration>
  <Registration><DBID>9</DBID><FamilyName>Poe</FamilyName><FirstNames>Ann</FirstNames>
    <HomeTelephone>01999999999</HomeTelephone></Registration>
</Registrations>";

        /// <summary>
        /// GetTempFileName creates an empty file, and the constructor then fills it with the
        /// registrations.
        /// </summary>
        private readonly string dataFile = Path.GetTempFileName();
        private readonly AltatecComms altatecComms = new AltatecComms(new AltatecXmlParser());

        public AltatecCommsTests()
        {
            File.WriteAllText(dataFile, Registrations);
            altatecComms.SupplierID = "supplier";
            altatecComms.databaseName = "organisation";
            // The endpoint is a file path, which is all these tests need to initialise and search.
            altatecComms.environmentEndpoint = dataFile;
        }

        public void Dispose()
        {
            File.Delete(dataFile);
        }

        [Fact]
        public void InitialiseNeedsTheConnectionDetails()
        {
            // An empty SupplierID counts as a missing connection detail.
            altatecComms.SupplierID = "";
            AltatecOutcome missing = altatecComms.InitialiseAltatec();
            Assert.False(missing.success);
            Assert.Equal(AltatecErrorType.MissingConnectionDetails, missing.altatecErrorDetails.errorType);

            altatecComms.SupplierID = "supplier";
            Assert.True(altatecComms.InitialiseAltatec().success);
            // With no swap yet, the current patient ID reads back as -1 even though the call
            // succeeds.
            AltatecOutcome current = altatecComms.GetCurrentPatientID();
            Assert.True(current.success);
            Assert.Equal(-1, current.altatecData.currentPatientId);
        }

        [Fact]
        public void InitialiseWithAnUnreachableEndpointFails()
        {
            // A path that does not exist is reported as an absent server or incorrect details.
            altatecComms.environmentEndpoint = dataFile + ".missing";
            AltatecOutcome outcome = altatecComms.InitialiseAltatec();
            Assert.False(outcome.success);
            Assert.Equal(AltatecErrorType.AbsentServerOrIncorrectDetails, outcome.altatecErrorDetails.errorType);
        }

        [Fact]
        public void SearchByNumberReturnsTheMatchingPatients()
        {
            altatecComms.InitialiseAltatec();
            AltatecOutcome outcome = altatecComms.GetMatchedPatients("01234567890");
            Assert.True(outcome.success);
            // Both registrations with that home number come back, in file order. Registration 7 is
            // first, and its address is read as well.
            Assert.Equal(new[] { "7", "8" }, outcome.altatecData.patientSearch.Select(p => p.DBID));
            Assert.Equal("Doe", outcome.altatecData.patientSearch[0].FamilyName);
            Assert.Equal("Bigtown", outcome.altatecData.patientSearch[0].Address.Town);

            // A number that matches nobody is a failure with a message for the user, not an empty
            // successful result.
            AltatecOutcome none = altatecComms.GetMatchedPatients("02000000000");
            Assert.False(none.success);
            Assert.Equal(AltatecErrorType.NoPatientsFound, none.altatecErrorDetails.errorType);
            Assert.Equal("No patient found under that number", none.altatecErrorDetails.errorDescriptionForUser);
        }

        [Fact]
        public void SwapPatientOpensThatPatientsDemographics()
        {
            altatecComms.InitialiseAltatec();
            Assert.True(altatecComms.SwapPatient(7).success);

            int currentId = altatecComms.GetCurrentPatientID().altatecData.currentPatientId;
            Assert.Equal(7, currentId);
            // The demographics are fetched by the ID read back after the swap, which checks that
            // the swap really changed the current patient.
            Registration record = altatecComms.GetPatientDemographic(currentId).altatecData.patientRecord;
            Assert.Equal("Jane", record.FirstNames);
            Assert.Equal("Doe", record.FamilyName);
            Assert.Equal("High Street", record.Address.Street);
            Assert.Equal("AB1 2CD", record.Address.PostCode);
            Assert.Equal("01234567890", record.HomeTelephone);
            Assert.Equal("07700900123", record.Mobile);
        }

        [Fact]
        public void SwapToAnUnknownPatientFailsAndKeepsTheCurrentOne()
        {
            altatecComms.InitialiseAltatec();
            altatecComms.SwapPatient(8);
            // 404 is not a DBID in the file, so the swap fails and registration 8 stays current.
            AltatecOutcome outcome = altatecComms.SwapPatient(404);
            Assert.False(outcome.success);
            Assert.Equal(AltatecErrorType.SwapPatientFailed, outcome.altatecErrorDetails.errorType);
            Assert.Equal(8, altatecComms.GetCurrentPatientID().altatecData.currentPatientId);
        }
    }
}

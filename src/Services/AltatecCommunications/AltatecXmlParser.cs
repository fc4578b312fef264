/*
 * Deserializes patient XML, received as strings, into the Registration and Patient classes
 * declared here. Both parse methods load the text into an XmlDocument and bind the prefix x to the
 * root element's namespace so XPath can reach namespaced elements. They then select the wanted
 * nodes and run XmlSerializer on each one. The supporting classes put every element in one shared
 * namespace, which must match the incoming document for the fields to fill. Failures after loading
 * are logged rather than thrown.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ConConnect.Services.AltatecCommunications
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class Code
    {
        /// <summary>
        /// An XmlElement namespace makes the serializer match only elements in that namespace;
        /// elements from any other namespace leave the property null.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string value { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Scheme { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Term { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class Address
    {
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string HouseNameFlat { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Street { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Village { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Town { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string County { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string PostCode { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class CurrentStatus
    {
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public Code Code { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    public class Registration
    {
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string DBID { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string RefID { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string DateOfBirth { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Sex { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string FamilyName { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string CallingName { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string FirstNames { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Title { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string NhsNumber { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public Address Address { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string HomeTelephone { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Mobile { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Email { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public CurrentStatus CurrentStatus { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    public class Patient
    {
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string DBID { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string RefID { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string DateOfBirth { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Sex { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string FamilyName { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string CallingName { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string FirstNames { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string Title { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public string NhsNumber { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public Address Address { get; set; }
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")] public CurrentStatus CurrentStatus { get; set; }
        public Object Image { get; set; }
    }

    public class AltatecXmlParser
    {
        private static readonly ILogger Log = Logger.GenLogger;

        /// <summary>
        /// The argument is cast to string, so an object of another type throws
        /// InvalidCastException. LoadXml sits outside the try, so text that is not well-formed XML
        /// throws to the caller rather than returning null.
        /// </summary>
        public Registration ParsePatientDemographicXml(object demograhicRecord)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml((string)demograhicRecord);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            // The x prefix is bound to whatever namespace the root element uses. The XPath below
            // therefore works for any URI, but it assumes MedicalRecord and Registration share
            // that namespace.
            ns.AddNamespace("x", xmlDoc.DocumentElement.NamespaceURI);
            try
            {
                // If no node matches, nodefinal is null and reading its NamespaceURI throws inside
                // the try, so the method logs and returns null.
                var nodefinal = xmlDoc.SelectSingleNode("//x:MedicalRecord/x:Registration", ns);
                var reader = new XmlNodeReader(nodefinal);
                // Passing the node's namespace as the default lets the serializer accept a
                // Registration root in that namespace.
                var newserializer = new XmlSerializer(typeof(Registration), nodefinal.NamespaceURI);
                return (Registration)newserializer.Deserialize(reader);
            }
            catch (Exception exc)
            {
                Log.Error("failed to deserialize  patientdemographic : " + exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Appends to the list passed in and returns that same list, so matches are added to
        /// whatever the caller already holds.
        /// </summary>
        public List<Patient> ParsePatientsXml(List<Patient> patients, object matches)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml((string)matches);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("x", xmlDoc.DocumentElement.NamespaceURI);
            try
            {
                // An empty result is not an error: the loop is skipped and the list comes back
                // unchanged.
                var nodes = xmlDoc.SelectNodes("//x:PatientMatches/x:PatientList/x:Patient", ns);
                foreach (XmlNode node in nodes)
                {
                    var reader = new XmlNodeReader(node);
                    var newserializer = new XmlSerializer(typeof(Patient), node.NamespaceURI);
                    // A new XmlSerializer is built for each node. If one node fails, patients
                    // added before it stay in the list and later nodes are skipped, so a partial
                    // list is returned.
                    patients.Add((Patient)newserializer.Deserialize(reader));
                }
            }
            catch (Exception exc)
            {
                Log.Error("failed to deserialize matched patient" + exc.ToString());
            }
            return patients;
        }
    }
}

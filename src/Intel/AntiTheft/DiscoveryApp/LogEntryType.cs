using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace Intel.AntiTheft.DiscoveryApp
{
    [Serializable]
    [GeneratedCode("wsdl", "2.0.50727.3038")]
    [XmlTypeAttribute(Namespace = "https://discover-at.intel.com/Services/")]
    public enum LogEntryType
    {
        Undefined = 0,
        Error = 1,
        Informational = 2,
        ApplicationStarted = 3,
        ApplicationEnded = 4,
        OSEdition = 5,
        OSArchitecture = 6,
        OSVersion = 7,
        OSLocale = 8,
        OSLanguage = 9,
        OSCompatibility = 10,
        HardwareManufacturer = 11,
        HardwareModel = 12,
        HardwareProcessor = 13,
        ATCapable = 14,
        ATAlreadyEnrolled = 15,
        SoftwareIntel = 16,
        SoftwareMcAfee = 17,
        SoftwareAbsolute = 18,
        SoftwareNorton = 19,
        Result = 20,
        UniqueID = 21,
        ATVersion = 22,
        CheckTDTVersion = 23,
        DiscoveryAppVersion = 24,
    }
}

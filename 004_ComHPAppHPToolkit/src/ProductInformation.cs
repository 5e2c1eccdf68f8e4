/*
 * Holds product and network details of a device for XmlSerializer in the pls namespace, with one
 * element per public field. Each bool ending in Specified is ignored as an element. When
 * deserializing it is set true if its partner element was present, and when serializing its
 * partner is written only if the flag is true.
 */
using System.Xml.Serialization;

namespace Com.HP.App.HPToolkit {
    /// <summary>
    /// Both the type and the root element use the same namespace, so deserialization only accepts a
    /// root element in that namespace.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/pls/dev/1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/pls/dev/1.0", IsNullable=false)]
    public class ProductInformation {
        
        public string ProductName;
        
        public string FormatterNumber;
        
        public string PrinterNumber;
        
        public string ProductSerialNumber;
        
        public string ServiceID;
        
        /// <summary>
        /// Unless DfaDataSpecified is set true, this value is left out when serializing.
        /// </summary>
        public short DfaData;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DfaDataSpecified;
        
        public string FirmwareDatecode;
        
        /// <summary>
        /// This field has no Specified partner, so it is always written, even when it is 0.
        /// </summary>
        public short MaxPrintResolution;
        
        public short MaxColorPrintResolution;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxColorPrintResolutionSpecified;
        
        public short ControllerNumber;
        
        public bool DuplexInstalled;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DuplexInstalledSpecified;
        
        public short PrintEnginePPM;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintEnginePPMSpecified;
        
        public string TelecomVersion;
        
        public bool ADFInstalled;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ADFInstalledSpecified;
        
        public short IPv4Status;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IPv4StatusSpecified;
        
        public string IPAddress;
        
        /// <summary>
        /// sbyte fields map to the XML Schema byte type, range -128 to 127.
        /// </summary>
        public sbyte EnableShowIPOnCP;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableShowIPOnCPSpecified;
        
        public short IPv6Status;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IPv6StatusSpecified;
        
        public string IPv6Address;
        
        public string HardwareAddress;
        
        public string HostName;
        
        public sbyte PhotoCardStatus;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhotoCardStatusSpecified;
        
        public short PhotoCardSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhotoCardSizeSpecified;
        
        public sbyte PasswordSet;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PasswordSetSpecified;
    }
}

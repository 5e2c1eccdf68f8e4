/*
 * Maps the preload installer's XML configuration onto plain classes that XmlSerializer can read
 * and write, all bound to one XML namespace. PreloadConfig is the root. Its four arrays hold the
 * language, OS and driver choices and the file list, while scalar elements carry the debug flag
 * and path settings. Each File names a source and a target and carries language, os and driver
 * attributes. The standalone list classes describe the same lists when they appear as root
 * elements of their own.
 */
#pragma warning disable 1591

namespace Com.HP.App.Preload {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class File {
        
        /// <summary>
        /// Public fields without attributes serialize as child elements named after the field, so
        /// Name, InstalledName, CDPath and InstallPath are read from elements with those exact
        /// names.
        /// </summary>
        public string Name;
        
        public string InstalledName;
        
        public string CDPath;
        
        public string InstallPath;
        
        /// <summary>
        /// These three come from attributes on the File element rather than child elements; when an
        /// attribute is absent, the field stays null.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string language;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string os;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string driver;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class CopyFiles {
        
        /// <summary>
        /// XmlElement on the array makes File elements repeat directly under CopyFiles with no
        /// extra wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("File")]
        public File[] File;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    public class Driver {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;
        
        /// <summary>
        /// XmlText takes the element's inner text, so &lt;Driver id="x"&gt;text&lt;/Driver&gt;
        /// gives id "x" and Value "text".
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class DriverList {
        
        [System.Xml.Serialization.XmlElementAttribute("Driver")]
        public Driver[] Driver;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class Language {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class LanguageList {
        
        [System.Xml.Serialization.XmlElementAttribute("Language")]
        public Language[] Language;
    }
    
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class OS {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    public class OSList {
        
        [System.Xml.Serialization.XmlElementAttribute("OS")]
        public OS[] OS;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.vendor.example/imaging/pls/dev/1.0", IsNullable=false)]
    public class PreloadConfig {
        
        /// <summary>
        /// With no XmlArray attribute, the array is wrapped in a LanguageList element holding one
        /// Language item per entry. IsNullable=false means a null entry is skipped instead of
        /// written with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Language[] LanguageList;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public OS[] OSList;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Driver[] DriverList;
        
        /// <summary>
        /// The same wrapping rule applies here: a CopyFiles element holds File items, each read
        /// through the File class above.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public File[] CopyFiles;
        
        /// <summary>
        /// Read as xs:boolean, so the text must be "true", "false", "1" or "0"; any other text
        /// makes deserialization fail.
        /// </summary>
        public bool DebugLog;
        
        public string AppRunLocation;
        
        public string BaseExtractPath;
        
        public string SetupGUIDKey;
    }
#pragma warning restore 1591

    /// <summary>
    /// Follows the usual .NET event pattern of sender plus an arguments object, so subscribers
    /// attach with += to an event declared with this type.
    /// </summary>
    public delegate void FileCopiedEventHandler(object sender, FileCopiedEventArgs e);
}

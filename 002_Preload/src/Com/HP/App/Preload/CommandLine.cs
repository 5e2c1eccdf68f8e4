/*
 * Describes for XmlSerializer the XML form of a set of command-line arguments. CommandLineArgs is
 * the root element, and the child elements of each CommandLine element fill its public fields by
 * name.
 */
using System.Xml.Serialization;

namespace Com.HP.App.Preload
{
    [XmlTypeAttribute(Namespace = "http://www.vendor.example/schemas/imaging/pls/dev/1.0")]
    [XmlRootAttribute(Namespace = "http://www.vendor.example/schemas/imaging/pls/dev/1.0", IsNullable = false)]
    public class CommandLine
    {
        public string Language;
        public string OS;
        public string Driver;
        public bool SelfExtractingEXE;
        public string PathName;
        public string ExtractPathName;
    }

    [XmlTypeAttribute(Namespace = "http://www.vendor.example/schemas/imaging/pls/dev/1.0")]
    [XmlRootAttribute(Namespace = "http://www.vendor.example/schemas/imaging/pls/dev/1.0", IsNullable = false)]
    public class CommandLineArgs
    {
        /// <summary>
        /// Each array item is written as a CommandLine element directly under the root, with no
        /// wrapping array element.
        /// </summary>
        [XmlElementAttribute("CommandLine")]
        public CommandLine[] CommandLine;

    }
}

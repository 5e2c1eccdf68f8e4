/*
 * XML-serialization shapes for a driver list: a root holding Model entries, each with Driver child
 * elements and name, inherits, connectionType and partNumber attributes.
 */
using System;
using System.Xml.Serialization; 

namespace Com.HP.App.HPToolkit.HPDevice {
	[XmlRoot(Namespace="", IsNullable=false)]
    public class DriverList {
		[XmlElement("Model")]
		public DriverListModel[] Model;
	}

    public class DriverListModel {
		[XmlElement("Driver")]
		public string[] Driver;
		[XmlAttribute]
		public String name; 
		[XmlAttribute]
		public String inherits; 
		[XmlAttribute]
		public String connectionType; 
		[XmlAttribute]
		public String partNumber;
    }
}

/*
 * Maps a device definition XML document through XmlSerializer: the DeviceDefinition root holds a
 * file format, one model, constructor settings, named connections and a list of objects.
 * Connections and constructor settings reuse the same value and object shapes, and objects can
 * refer to other objects by name in their parameter lists.
 */
using System;

namespace Com.HP.App.HPToolkit.HPDevice
{
	/// <summary>
	/// An empty namespace means the root element is read and written without an XML namespace.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class DeviceDefinition
	{
		
		public DeviceDefinitionFileFormat FileFormat;
		
		public DeviceDefinitionModelList ModelList;
		
		public DeviceDefinitionConstructorList ConstructorList;
		
		/// <summary>
		/// Each array entry is a &lt;Connection&gt; element nested inside &lt;ConnectionList&gt;.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("Connection", typeof(DeviceDefinitionConnection), IsNullable=false)]
		public DeviceDefinitionConnection[] ConnectionList;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("Object", typeof(ObjectListTypeObject), IsNullable=false)]
		public ObjectListTypeObject[] ObjectList;
	}
	
	public class DeviceDefinitionFileFormat
	{
		
		public string Format;
		
		public decimal Version;
	}
	
	public class DeviceDefinitionConnection
	{
		
		/// <summary>
		/// ValueType here resolves to the class declared in this namespace, not System.ValueType.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("Value", typeof(ValueType), IsNullable=false)]
		public ValueType[] ValueList;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("Object", typeof(ObjectListTypeObject), IsNullable=false)]
		public ObjectListTypeObject[] ObjectList;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name;
	}
	
	public class ValueType
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string dataType;
		
		/// <summary>
		/// The element's text becomes Value, while name and dataType come from its attributes.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value;
	}
	
	public class ObjectListTypeObject
	{
		
		public string ClassName;
		
		/// <summary>
		/// Two item attributes let ParameterList mix &lt;UseObject&gt; strings and &lt;Value&gt;
		/// elements in document order, hence object[].
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("UseObject", typeof(string), IsNullable=false)]
		[System.Xml.Serialization.XmlArrayItemAttribute("Value", typeof(ValueType), IsNullable=false)]
		public object[] ParameterList;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string assembly;
	}
	
	public class DeviceDefinitionConstructorList
	{
		
		[System.Xml.Serialization.XmlArrayItemAttribute("Value", typeof(ValueType), IsNullable=false)]
		public ValueType[] ValueList;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("Object", typeof(ObjectListTypeObject), IsNullable=false)]
		public ObjectListTypeObject[] ObjectList;
	}
	
	public class DeviceDefinitionModelListModel
	{
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string inherits;
		
		/// <summary>
		/// The model's text content, with the inherits attribute read alongside it.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value;
	}
	
	public class DeviceDefinitionModelList
	{

		public DeviceDefinitionModelListModel Model;
	}
}

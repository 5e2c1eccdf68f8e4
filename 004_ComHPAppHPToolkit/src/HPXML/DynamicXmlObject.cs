/*
 * Deserializes the XML stream supplied by DynamicXmlBase into an instance of a type chosen at run
 * time, and serializes objects back to a device target through XMLSource. Setting TargetTypeName
 * with a "TypeName, AssemblyName" string loads the type, stores it in DynXmlType, and hands the
 * type name to the base. DynamicObj then reads XmlStream with a serializer for that type.
 * Deserialization and send failures are logged and kept in m_lastError instead of being thrown,
 * while a failure to resolve the type is rethrown.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPStreams;

namespace Com.HP.App.HPToolkit.HPXML
{
    public class DynamicXmlObject : DynamicXmlBase
    {
        public DynamicXmlObject(ConnectionStreams connection, string xmlURLFile,
                           params object[] inheritanceList)
            : base(connection, xmlURLFile, inheritanceList)
        {
        }

        public object DynamicObj
        {
            get
            {
                // Each get builds a new serializer and closes the stream afterwards, whether it
                // succeeds or fails.
                Stream s = XmlStream;

                try
                {
                    // An unset DynXmlType throws inside this try, so it is logged and the getter
                    // returns null.
                    XmlSerializer serializer = new XmlSerializer(DynXmlType);
                    object dynamicObj = serializer.Deserialize(s);                    
                    return dynamicObj;
                }
                catch (Exception e)
                {
                    DebugOutput.WriteLine("---> DynamicXmlObject.DynamicObj: " + m_connection.Address + " Error while deserializing object: " + e.Message, DebugOutput.VMIN);
                    m_lastError = e.Message;
                }
                finally
                {
                    s.Close();
                }

                return null;
            }
        }

		private String GetXmlFilename(string request)
		{
			return null;
		}

		protected Object GetInternalElement(string elemName)
		{
			return "not supported";
		}

		protected void SetInternalElement(string elemName, Object obj)
		{
		}

		private void StartPolling()
		{
		}

		private void StopPolling()
		{
		}

		public void RemoveElementChangeListener(string listener)
		{
		}

		public void SetElement(string elemName, Object obj)
		{
		}

		public bool SetXMLElements(string target, Object xmlObject, int timeout)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(xmlObject.GetType());
			using (StringWriter writer = new StringWriter())
			{
				xmlSerializer.Serialize(writer, xmlObject);
				// A StringWriter makes the serializer write a utf-16 declaration, so the text is
				// switched to utf-8 before sending.
				writer.GetStringBuilder().Replace("utf-16", "utf-8");
				XMLSource source = new XMLSource(m_connection, target, writer.ToString(), timeout);

				// Success is judged only by LastError on the XMLSource after construction.
				if (source.LastError != null)
				{
					DebugOutput.WriteLine("DynamicXML exception calling into XMLSource: {0}", DebugOutput.VMIN, source.LastError);
					m_lastError = source.LastError;
					return false;
				}
			}
			
			return true;
		}

		protected Type RetrieveDynXmlObjectType(string[] objTokens)
		{
			Assembly assemb;

			//Load Dll into memory
			string dll = objTokens[1].Trim();
			try
			{
				// Only FileNotFoundException falls back to the executing assembly; other load
				// errors propagate to the TargetTypeName setter.
				assemb = Assembly.Load(dll);
			}
			catch (FileNotFoundException fnfe)
			{
				DebugOutput.WriteLine("---> DynamicXmlObject.RetrieveDynXmlObjectType, Trying to load, {0}, using other means: {1}",
					DebugOutput.VMMED, dll, fnfe.Message);

				// This is a workaround to access the interface library of 
				// HPToolkitModel. Dynamic Object Base classes should not
				// need interface library access.
				assemb = Assembly.GetExecutingAssembly();
			}

			//Get the type of the dynamic object class from the assembly that was loaded
			//(into memory) earlier; throws if the class does not exist in it.
			return assemb.GetType((objTokens[0]).Trim(), true, true);
		}

		protected Type DynXmlType
		{
			get
			{
				if (m_dynXmlType == null)
				{
					throw new System.NullReferenceException("---> DynamicXmlObject.DynXmlType: Dynamic XML Type is null.");
				}
				return m_dynXmlType;
			}
			set
			{
				m_dynXmlType = value;
			}
		}

		protected string[] GetObjectDescriptionTokens(string pageNameMap)
		{			
			// Example: "Com.X.Foo, FooLib" gives ["Com.X.Foo", " FooLib"], and the tokens are
			// trimmed when used. Tokens past the second are ignored. With no comma the result is
			// null, and indexing it in TargetTypeName throws.
			string[] objTokens = pageNameMap.Split(',');		
					  		  	
			if (objTokens.Length > 1)
			{
				return objTokens;
			} 
			
			return null;
		}

        protected override string TargetTypeName
        {
            set
            {
				try
				{
                    // Any failure is logged and then rethrown, leaving the base target type name
                    // unchanged.
                    string[] objTokens = GetObjectDescriptionTokens(value);
                    DynXmlType = RetrieveDynXmlObjectType(objTokens);
                    base.TargetTypeName = objTokens[0];
                }
                catch (Exception e)
                {
                    DebugOutput.WriteLine("---> DynamicXmlBase.DynamicObj: " + m_connection.Address + " Error: " + e.Message, DebugOutput.VMIN);
                    throw e;
                }
            }
        }
    }
}

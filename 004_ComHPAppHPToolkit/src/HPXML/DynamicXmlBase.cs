namespace Com.HP.App.HPToolkit.HPXML
{
	using System;
	using System.IO;
	using System.Text;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Data;

	public abstract class DynamicXmlBase
	{
		protected HPStreams.ConnectionStreams m_connection;
		protected string m_xmlURLFile;
		protected XMLSource m_xmlSource;
		protected string m_targetTypeName;
		protected string m_targetLocation;
		protected HPXmlDocument m_xmlDoc;
		protected string m_lastError;
		protected Type m_dynXmlType;
        protected ArrayList m_inheritanceList;
				
		public DynamicXmlBase(HPStreams.ConnectionStreams connection, string xmlURLFile, params Object[] inheritanceList)
		{
			m_connection = connection;
			m_xmlURLFile = xmlURLFile;
			m_lastError = "initializing";
			if (inheritanceList.Length > 0) {
				m_inheritanceList = (ArrayList)inheritanceList[0];
			}
		}
		
		public bool Update(string updateTarget, int timeout)
		{
			bool retVal = false;

			// need to ensure that our targetLocation is up to date, so
			// we need to 'reset' the target type name.
			this.TargetTypeName = updateTarget;

			// get the objectlist.xml document from device
			try
			{
				m_xmlSource = this.RetrieveXMLSource(m_connection, this.TargetLocation, timeout);
				m_lastError = m_xmlSource.LastError;
			}
			catch (System.Exception ex)
			{
				HPTools.HPDebug.DebugOutput.WriteLine("---> DynamicXML.Update() problem: " + ex.Message, HPTools.HPDebug.DebugOutput.VMIN);
				m_lastError = IHPToolkit_ErrorConstants.ProxyNoConnection;
			}

			if (m_lastError == null)
			{
				// if no last error, get the XmlDataDocument look for the proper fields/source
				m_xmlDoc = m_xmlSource.XmlDataDocument;
				m_lastError = m_xmlDoc.LastError;

				if (m_lastError == null)
				{
					retVal = true;
				}
				else
				{
					throw new DevKitBaseException("Error updationg the XML doc in DynamicXMLBase.  Last Error = {0}", m_lastError);
				}
			}

			return retVal;
		}

		protected XMLSource RetrieveXMLSource(HPStreams.ConnectionStreams connection, string target, int timeout)
		{
			try
			{
				return new XMLSource(connection, target, timeout);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}

		protected virtual string TargetTypeName
		{
			get { return m_targetTypeName; }
			set 
			{
				try
				{
					this.TargetLocation = LookupLocationFromType(value);
				}
				catch (System.Exception ex)
				{
					HPTools.HPDebug.DebugOutput.WriteLine("---> DynamicXmlBase.TargetTypeName: " + m_connection.Address + " Error: " + ex.Message, HPTools.HPDebug.DebugOutput.VMIN);
					throw ex;
				}
				m_targetTypeName = value;

			}
		}
		
		protected string TargetLocation
		{
			get { return m_targetLocation; }
			set { m_targetLocation = value; }
		}

		protected string LookupLocationFromType(string type)
		{

			if(m_inheritanceList != null && m_inheritanceList.Count!=0) {
				foreach(string productLine in m_inheritanceList)
				{
					string directoryPath = (string)HPTools.Preferences.GetValue("ProductsDirectory") + System.IO.Path.DirectorySeparatorChar + productLine + System.IO.Path.DirectorySeparatorChar + "TypeToLocation.txt";
					if(File.Exists(directoryPath)) {
						string xmlUrl = GetXmlUrl(directoryPath, type);
						if(xmlUrl != null) return xmlUrl;
					}
				}
		} else {
			//Go to DK/DPL/Products to fetch the TypeToLocation.txt
			string defaultDirectoryPath = (string)HPTools.Preferences.GetValue("ProductsDirectory") + System.IO.Path.DirectorySeparatorChar + m_xmlURLFile;
			return GetXmlUrl(defaultDirectoryPath, type);
		}
			return null;
		}

		protected string GetXmlUrl(string xmlURLFile, string type)
		{
			StreamReader reader=null;
			try
			{
				reader = new StreamReader(xmlURLFile);
				string line;

				while ((line = reader.ReadLine()) != null)
				{
					// parse each lien based on the '=' character
					string[] valuePair = line.Split(new char[] {'='});
					if (valuePair[0].Equals(type))
					{
						return valuePair[1].Trim();
					}
				}
			}
			catch(System.Exception e)
			{
				HPTools.HPDebug.DebugOutput.WriteLine("---> DynamicXmlBase.GetXmlUrl(), (" + m_connection.Address + "), " + e.Message, HPTools.HPDebug.DebugOutput.VMIN);
				throw e;
			}
			finally
			{
				if(reader!=null)
					reader.Close();
			}

			// this means we are no where, and cannot execute
			return null;
		}
		
		public HPXmlDocument DynXmlDocument
		{
			get 
			{ 
				if (m_xmlDoc == null)
					throw new NullReferenceException("XmlDocument cannot be retrieved until a successful Update() has been performed.");
				
				return m_xmlDoc; 
			}
		}

		public Stream XmlStream
		{
			get { return new MemoryStream(Encoding.UTF8.GetBytes(this.DynXmlDocument.OuterXml)); }
		}

		public string LastError
		{
			get { return m_lastError; }
		}

		public bool SetMultipleElements(string target, string elements, int timeout)
		{
			lock(this)
			{
				bool retVal = false;

				XMLSource tempXmlSource = new XMLSource(m_connection, target, elements, timeout);
				if (tempXmlSource.LastError == null)
				{
					retVal = true;
				}
				else
				{
					m_lastError = tempXmlSource.LastError;
				}

				return retVal;
			}
		}

		public bool SetMultipleElements(string target, NameValueCollection elements, int timeout)
		{
			lock(this)
			{
				bool retVal = false;

				XMLSource tempXmlSource = new XMLSource(m_connection, target, elements, timeout);
				if (tempXmlSource.LastError == null)
				{
					retVal = true;
				}
				else
				{
					m_lastError = tempXmlSource.LastError;
				}

				return retVal;
			}
		}
	}

	/// <summary>
	/// This implementation of DynamicXmlBase is for when a dataset is required rather than just the underlying
	/// .Net XmlDocument.
	/// </summary>
	public class DynamicXMLDataSet : DynamicXmlBase
	{
		public DynamicXMLDataSet(HPStreams.ConnectionStreams connection, string xmlURLFile, params Object[] inheritanceList)
			: base(connection, xmlURLFile, inheritanceList)
		{}

		public DataSet Data
		{
			get 
			{
				DataSet dataSet = new DataSet();

				try
				{
					HPXmlDocument doc = m_xmlSource.XmlDataDocument;

					// convert the result doc to a datastream
					string strOuterXml = doc.OuterXml;
					MemoryStream outerDataStream = new MemoryStream(Encoding.UTF8.GetBytes(strOuterXml));

					dataSet.ReadXml(outerDataStream);

					outerDataStream.Close();
				}
				catch (System.Exception e)
				{
                    HPTools.HPDebug.DebugOutput.WriteLine("DataSet exception: {0}", HPTools.HPDebug.DebugOutput.VMIN, e.Message);
					dataSet = null;
				}

				return dataSet;
			}
		}

		/// <summary>
		/// This method takes a pageNameMap (ie, a list of values separates by ','s which a represent an objecttype/assembly name
		/// and tabs).
		/// </summary>
		/// <param name="pageNameMap">An object type pair map, a comma and tab seperated object type info list.</param>
		/// <returns>This objects object type/tab names</returns>
		protected string[] GetObjectDescriptionTokens(string pageNameMap)
		{
			string[] objectTokens = pageNameMap.Split(new char[] {','});

			{
				if (objectTokens.Length > 1)
					return objectTokens;
			}

			return null;
		}

		protected override string TargetTypeName
		{
			set
			{
				try
				{
					// break the value into and find the object type and the pageName if it was in the value param
					string[] tokens = this.GetObjectDescriptionTokens(value);

					if (tokens == null)
						throw new DevKitBaseException("No assembly name in {0}.", value);	
			
					// set the object type to the regular base
					base.TargetTypeName = tokens[0];
				}
				catch (System.Exception ex)
				{
					HPTools.HPDebug.DebugOutput.WriteLine("---> DynamicXMLDataSet.TargetTypeName: " + m_connection.Address + " Error: " + ex.Message, HPTools.HPDebug.DebugOutput.VMIN);
				throw ex;

				}
			}
		}
	}
}

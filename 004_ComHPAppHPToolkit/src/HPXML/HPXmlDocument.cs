using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPXML
{
    public class HPXmlDocument : XmlDocument
    {
        #region XML document

        private XmlTextReader reader;
        private Hashtable xmlDataTable;
        private XmlNode topNode;    
        private string m_lastError;

        public HPXmlDocument() : base()
        {
        }

        /// <summary>
        /// Constructs a new HPXmlDocument from a string.  The contents of the string is parsed and
        /// a hash is built of all the devices and sub-devices, their attributes and their values.
        /// This hash is then available with the GetEntryEnumerator and GetDataTable methods.
        /// </summary>
        /// <param name="xmlData">A string of xmlData from a device.</param>
        /// <exception cref="System.NullReferenceException">The string xmlData object was null.</exception>
        public HPXmlDocument(string xmlData) : base()
        {
            if (xmlData == null)
            {
                throw new NullReferenceException();
            }

            // initialize
            try
            {
                StringBuilder categoryStack = new StringBuilder();
                xmlDataTable = new Hashtable();

                // some firmware will have tabs and special characters in this string... remove
                // them
                PreserveWhitespace = false;
                XmlResolver = null;
                LoadXml( xmlData );
                topNode = DocumentElement.CloneNode(true);

                ParseDeviceXML( topNode, categoryStack );
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("--> HPXmlDocument() STRING exception: {0}", DebugConstants.DISPLAY_ERRORS, e.Message);
                m_lastError = "res_xml_parse_exception";
            }
            finally
            {
			    DebugOutput.WriteLine("--> HPXmlDocument(): XML STRING output:\r\n{0}", DebugConstants.NETWORK_DATA, xmlData);
            }

        }

        /// <summary>
        /// Constructs a new HPXmlDocument from a stream.  The contents of the stream is parsed and
        /// a hash is built of all the devices and sub-devices, their attributes and their values.
        /// This hash is then available with the GetEntryEnumerator and GetDataTable methods.
        /// </summary>
        /// <param name="xmlStream">A stream object containing device xml.</param>
        /// <exception cref="HPXMLException">The input stream was null.</exception>
        public HPXmlDocument (Stream xmlStream) : base ()
        {
            if (xmlStream == null)
            {
                throw new HPXMLException("input stream is null");
            }

            try
            {
                StringBuilder categoryStack = new StringBuilder();
                xmlDataTable = new Hashtable();

                reader = new XmlTextReader( xmlStream );
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.XmlResolver = null;
                Load(reader);
                topNode = DocumentElement.CloneNode(true);

                ParseDeviceXML( topNode, categoryStack );

            }
			catch (Exception e)
			{
				DebugOutput.WriteLine("--> HPXmlDocument() STREAM exception: {0}", DebugConstants.DISPLAY_ERRORS, e.Message);
                m_lastError = "res_xml_parse_exception";
			}
            finally
            {
			    DebugOutput.WriteLine("--> HPXmlDocument(): XML STREAM output:\r\n{0}", DebugConstants.NETWORK_DATA, OuterXml);
                if (reader != null)
                {
				    reader.Close();
                }
            }
        }

        /// <summary>
        /// When an exception occurs while trying to create an HPXmlDocument object, the LastError will be set
        /// to a error string.
        /// </summary>
        public string LastError
        {
            get
            {
                return m_lastError;
            }
        }

        #endregion

        #region XML Parsing and Querying

        private void ParseDeviceXML(XmlNode node, StringBuilder xmlBuf)
        {
            XmlNode lastChild;

            if (node != null)
            {
                if (node.HasChildNodes)
                {
                    if (node != topNode)
                    {
                        if (xmlBuf.Length == 0)
                        {
                            xmlBuf.Append( node.Name );
                        }
                        else
                        {
                            xmlBuf.Append( "." + node.Name );
                        }
                    }
                    node = node.FirstChild;
                    while (node != null)
                    {
                        // if the child of this node is "id" do not add it to the xpath, but
                        //    use it as the identifier to distiguish between multiple categories
                        //    of the same name

                        if (node.Name == "id")
                        {
                            lastChild = node.FirstChild;
                            if (lastChild != null)
                                xmlBuf.Append("." + lastChild.Value);
                            node = node.NextSibling;
                            ParseDeviceXML(node, new StringBuilder(xmlBuf.ToString()));
                            if (node != null)
                                node = node.NextSibling;
                        }
                        else
                        {
                            ParseDeviceXML(node, new StringBuilder(xmlBuf.ToString()));
                            node = node.NextSibling;
                        }
                    }
                }
                else
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        xmlBuf.Append("." + node.Name);
                    }
                    xmlDataTable[xmlBuf.ToString()] = node.Value;

                    DebugOutput.WriteLine("--> HPXmlDocument.ParseDeviceXML(), XML Data: {0} = {1}",
                        DebugConstants.NETWORK_DATA, xmlBuf.ToString(), node.Value);
                }
            }
        }

        public IDictionaryEnumerator GetEntryEnumerator (string filterString)
        {
            IDictionaryEnumerator dEnum = xmlDataTable.GetEnumerator();

            if (filterString == null)
            {
                return xmlDataTable.GetEnumerator();
            }
            else
            {
                Hashtable temp = new Hashtable();

                while (dEnum.MoveNext() == true)
                {
                    if (-1 != ((string)dEnum.Key).IndexOf(filterString))
                    {
                        temp.Add(dEnum.Key, dEnum.Value);

                        DebugOutput.WriteLine("{0} = {1}", DebugConstants.NETWORK_DATA, dEnum.Key, dEnum.Value);
                    }
                }

                if (temp.Count == 0)
                {
                    return null;
                }
                return temp.GetEnumerator();
            }
        }

        public Hashtable GetDataTable(string filterString)
        {
            IDictionaryEnumerator dEnum = xmlDataTable.GetEnumerator();

            if (filterString == null)
            {
                return xmlDataTable;
            }
            else
            {
                Hashtable temp = new Hashtable();

                while (dEnum.MoveNext() == true)
                {
                    if (-1 != ((string)dEnum.Key).IndexOf(filterString))
                    {
                        temp.Add(dEnum.Key, dEnum.Value);

                        DebugOutput.WriteLine("{0} = {1}", DebugConstants.NETWORK_DATA, dEnum.Key, dEnum.Value);
                    }
                }

                if (temp.Count == 0)
                {
                    return null;
                }
                return temp;
            }
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPStreams;

namespace Com.HP.App.HPToolkit.HPXML
{
    /// <summary>
    /// This class works in conjunction with the XPath Query Mappings and XML documents of the same name to 
    /// allow one to obtain values of xml nodes within an xml document.  The XPathMapping file allows
    /// developers to include in external assemblies, XPath Queries that will effect the retrieval of values
    /// within an xml document.  This class will automatically link into this file and will create a hashtable 
    /// of the XPath queries that can be fetched by the querying string.
    /// </summary>
    public class DynamicXPathObject : DynamicXmlBase
    {
        private Hashtable xpathExpressions = new Hashtable();

        /// <param name="connection">Connection Streams object.</param>
        /// <param name="xmlURLFile">URL of the xml document.</param>
        /// <param name="xpathQueryFile">FilePath of the XPath Query mappings file.</param>
        /// <param name="inheritanceList">A List of objects that will be included in this DynamicXmlObject.</param>
        public DynamicXPathObject(ConnectionStreams connection, string xmlURLFile, 
            string xpathQueryFile, params object[] inheritanceList) : 
            base(connection, xmlURLFile, inheritanceList)
        {
            ReadXPathQueries(xpathQueryFile);
        }

        /// <summary>
        /// Query the xml document for an xpath element, which could be a query for a node's innerText or
        /// attribute's value.  This query returns a string.
        /// </summary>
        /// <param name="xpath">Key of the XPathMapping that contains the xpath.</param>
        /// <returns>String value of node's innerText or attribute's value.</returns>
        public string QueryString(string xpath)
        {
            string retVal = "";

            try
            {
                string xpathExpression = (string)(xpathExpressions[ xpath ]);
                if (xpathExpression == null)
                {
                    throw new HPXMLException("Unable to perform XPath Query in DynamicXPathObject.QueryString.  There is no corresponding xpath expression for {0} in the mapping file.", xpath);
                }

                XPathNavigator navigator = DynXmlDocument.CreateNavigator();
                XPathExpression navigatorQuery = navigator.Compile(xpathExpression);
                XPathNodeIterator nodeIterator = navigator.Select(navigatorQuery);

                while(nodeIterator.MoveNext())
                {
                    XPathNavigator newNavigator = nodeIterator.Current.Clone();
                    newNavigator.MoveToFirstChild();
                    retVal = newNavigator.Value;
                }
            }
            catch (XPathException XPe)
            {
                throw new HPXMLException("Exception in DynamicXPathObject.QueryString - {0} \n {1}", XPe.Message, XPe.StackTrace.ToString());
            }
            catch (Exception e)
            {
                throw new HPXMLException("Exception in DynamicXPathObject.QueryString - {0} \n {1}", e.Message, e.StackTrace.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Query the xml document for an xpath element, which could be a query for a node's innerText or
        /// attribute's value.  This query returns a string.  Every step of the xpath is qualified with
        /// the device's pls namespace.
        /// </summary>
        /// <param name="xpath">Key of the XPathMapping that contains the xpath.</param>
        /// <returns>String value of node's innerText or attribute's value.</returns> 
        public string QueryStringNS(string xpath)
        {
            string retVal = "";

            try
            {
                string xpathExpression = (string)(xpathExpressions[xpath]);
                if (xpathExpression == null)
                {
                    throw new HPXMLException("Unable to perform XPath Query in DynamicXPathObject.QueryString.  There is no corresponding xpath expression for {0} in the mapping file.", xpath);
                }

                XPathNavigator navigator = DynXmlDocument.CreateNavigator();
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(navigator.NameTable);
                namespaceManager.AddNamespace("plsNS", "http://www.hp.com/schemas/imaging/pls/dev/1.0");
                xpathExpression = xpathExpression.Replace("/", "/plsNS:");
                XPathExpression navigatorQuery = navigator.Compile(xpathExpression);
                navigatorQuery.SetContext(namespaceManager);

                XPathNodeIterator nodeIterator = navigator.Select(navigatorQuery);

                while (nodeIterator.MoveNext())
                {
                    XPathNavigator newNavigator = nodeIterator.Current.Clone();
                    newNavigator.MoveToFirstChild();
                    retVal = newNavigator.Value;
                }
            }
            catch (XPathException XPe)
            {
                throw new HPXMLException("Exception in DynamicXPathObject.QueryString - {0} \n {1}", XPe.Message, XPe.StackTrace.ToString());
            }
            catch (Exception e)
            {
                throw new HPXMLException("Exception in DynamicXPathObject.QueryString - {0} \n {1}", e.Message, e.StackTrace.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Query the xml document for an xpath element, which could be a query for a node's nodeIterator.  This method
        /// returns an XPathNodeIterator.
        /// </summary>
        /// <param name="xpath">Key of the XPathMapping that contains the xpath.</param>
        /// <returns>XPathNodeIterator of objects meeting the XPath Query criteria.</returns>
        public XPathNodeIterator GetXPathNavigator( string xpath)
        {
            XPathExpression retExpr;

            string xpathExpression = (string)(xpathExpressions[ xpath ]);
            if (xpathExpression == null)
			{
				throw new HPXMLException("Unable to perform XPath Query in DynamicXPathObject.GetXPathNavigator.  There is no corresponding xpath expression for {0} in the mapping file.", xpath);
			}

            XPathNavigator navigator = DynXmlDocument.CreateNavigator();
            retExpr = navigator.Compile(xpathExpression);
            XPathNodeIterator nodeIterator = navigator.Select(retExpr);

            return nodeIterator.Clone();
        }

        /// <summary>
        /// Query the xml document for an xpath element, which could be a query for a node's nodeIterator.  This method
        /// returns an XPathNodeIterator.  Every step of the xpath is qualified with the device's pls namespace.
        /// </summary>
        /// <param name="xpath">Key of the XPathMapping that contains the xpath.</param>
        /// <returns>XPathNodeIterator of objects meeting the XPath Query criteria.</returns>
        public XPathNodeIterator GetXPathNavigatorNS(string xpath)
        {
            XPathExpression retExpr;
            string xpathExpression = (string)(xpathExpressions[xpath]);
            if (xpathExpression == null)
            {
                throw new HPXMLException("Unable to perform XPath Query in DynamicXPathObject.GetXPathNavigator.  There is no corresponding xpath expression for {0} in the mapping file.", xpath);
            }
            XPathNavigator navigator = DynXmlDocument.CreateNavigator();
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(navigator.NameTable);
            namespaceManager.AddNamespace("plsNS", "http://www.hp.com/schemas/imaging/pls/dev/1.0");
            if (xpathExpression[0] == '/')
            {
                xpathExpression = xpathExpression.Substring(1);
            }
            xpathExpression = "plsNS:" + xpathExpression.Replace("/", "/plsNS:");
            retExpr = navigator.Compile(xpathExpression);
            retExpr.SetContext(namespaceManager);
            XPathNodeIterator nodeIterator = navigator.Select(retExpr);

            return nodeIterator.Clone();
        }

        /// <summary>
        /// Private method that reads the XPath Query mappings file, parses it and fills a
        /// hashtable internally.  The hashtable can then be queried by other methods implemented
        /// in this class that leverage the XPath Query mappings.
        /// </summary>
        /// <param name="xpathQueryFile">FilePath of the XPath Query mappings file.</param>
        private void ReadXPathQueries(string xpathQueryFile)
        {
            xpathExpressions.Clear();
            StreamReader mapReader = null;

            try
            {
                mapReader = new StreamReader(xpathQueryFile);

                string s;
                while((s = mapReader.ReadLine()) != null)
                {
                    if(s.IndexOf('=') < 0)
                        continue;
        
                    // Split every line into 2 tokens at the '='
                    int index;
                    index = s.IndexOf('=',0);
                    string key = s.Substring( 0, index );            
                    string val = s.Substring( index + 1 );            
        
                    // Add the tokens to the hash table 
                    if ( key.Length > 0 )
                        xpathExpressions[ key.Trim() ] = val.Trim() ;
                }        
            }
            catch(Exception Ex)
            {
                DebugOutput.WriteLine("---> DynamicXPathObject.ReadXpathQueries() threw an exception: " + Ex.Message, DebugConstants.DISPLAY_ERRORS);
                throw Ex;
            }
            finally
            {
                if (mapReader != null)
                {
                    mapReader.Close();
                }
            }

            if (this.xpathExpressions.Count < 1)
            {
                throw new HPXMLException("There were no xpath entries in the XPath Query Mappping File - {0}.", xpathQueryFile);
            }
        }
    }
}

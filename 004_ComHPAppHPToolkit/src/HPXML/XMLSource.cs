using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

using Com.HP.App.HPTools.HPDebug;

using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPToolkit.HPProxy;

namespace Com.HP.App.HPToolkit.HPXML
{
    public class XMLSource
    {
        /// <summary>
        /// Use this constructor to issue a straight http request with no optional elements.
        /// </summary>
        /// <param name="connection">The connection streams.</param>
        /// <param name="location">The information URL. Format is standard http Url or
        /// file:///yada-yada.</param>
        /// <param name="timeout">A timeout in milliseconds.</param>
        /// <example>
        /// http://203.0.113.4/hp/device/DeviceInformation/View?Contents=SummaryPaperTray
        /// </example>
        public XMLSource (ConnectionStreams connection, string location, int timeout)
        {
            if (connection is FileConnectionStreams)
            {
                FileProxy fp = new FileProxy((FileConnectionStreams)connection, location);
                StoreByteArray(fp.FileStream);
            }
            else if (connection is HBDLLConnectionStreams)
            {
                string tmpXMLFileName = location.Substring(location.LastIndexOf("/") + 1);
                ((HBDLLConnectionStreams)connection).XMLFileName = tmpXMLFileName;
                ((HBDLLConnectionStreams)connection).OpenConnection(-1, false);
                StoreByteArray(((HBDLLConnectionStreams)connection).Streams);
            }
            else
            {
                m_dataContent = this.GetXMLContentFromHTTPRequest(connection, location, timeout);
            }
        }

        /// <summary>
        /// Use this constructor to issue an http request carrying the given elements.
        /// </summary>
        /// <param name="connection">The connection streams.</param>
        /// <param name="location">The information URL. Format is standard http Url or
        /// file:///yada-yada.</param>
        /// <param name="elements">The elements to send to the device.</param>
        /// <param name="timeout">A timeout in milliseconds.</param>
        /// <example>
        /// http://203.0.113.4/hp/device/DeviceInformation/View?Contents=SummaryPaperTray
        /// </example>
        public XMLSource(ConnectionStreams connection, string location, NameValueCollection elements, int timeout)
        {
            if (connection is FileConnectionStreams)
            {
                new FileProxy((FileConnectionStreams)connection, location);
            }
            else
            {
                HttpRequest req = new HttpRequest(location, elements, true);
                SetElements(connection, req.Request, timeout);
            }
        }

        /// <summary>
        /// Use this constructor to POST xml to the device.  For a file connection the
        /// xml is stored in a local file instead.
        /// </summary>
        /// <param name="connection">The connection streams.</param>
        /// <param name="location">The information URL. Format is standard http Url or
        /// file:///yada-yada.</param>
        /// <param name="elements">The xml to POST to the device</param> 
        /// <param name="timeout">A timeout in milliseconds.</param>
        /// <example>
        /// http://203.0.113.4/hp/device/ConfigDynamicDna/SnmpSettingsConfiguration/Edit
        /// </example>
        public XMLSource (ConnectionStreams connection, string location, string elements, int timeout)
        {
            if (connection is FileConnectionStreams)
            {
                // file system write...
                string path = GetAppPath(location);
                using (FileStream fs = File.Create(path))
                {
                    byte[] data = UTF8Encoding.UTF8.GetBytes(elements);
                    fs.Write(data, 0, data.Length);
                }
            }
            else
            {
               HttpRequest req = new HttpRequest(location, elements);
                SetElements(connection, req.Request, timeout);
            }
        }

        /// <summary>
        /// Calculate the path to store the XML posted to device
        /// </summary>
        /// <param name="location">The target location</param>
        /// <returns>Physical path to file.</returns>
        protected string GetAppPath (string location)
        {
            StringBuilder path;

            path = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            // Create the company directory if it does not exist
            path.Append(Path.DirectorySeparatorChar).Append("MellaDor");
            if (!Directory.Exists(path.ToString()))
            {
                Directory.CreateDirectory(path.ToString());
            }

            // Create the product directory if it does not exist
            path.Append(Path.DirectorySeparatorChar).Append("ToolboxFX").Append(Path.DirectorySeparatorChar).Append("SetXML").Append(Path.DirectorySeparatorChar);
            if (!Directory.Exists(path.ToString()))
            {
                Directory.CreateDirectory(path.ToString());
            }

            // Take the last portion of the location string as the file name
            if (location != null && !location.Equals(string.Empty))
            {
                string[] locSplit = location.Split(new char[] { '/' });
                if (locSplit.Length > 0)
                {
                    path.Append(locSplit[locSplit.Length - 1]);
                }
            }
            return path.ToString();
        }

        /// <summary>
        /// Issue a HTTP request to a device using a connection, location and timeout values
        /// passing back the xml content.
        /// </summary>
        /// <param name="connection">The device connection streams.</param>
        /// <param name="location">The relative path to the device</param>
        /// <param name="timeout">retrieve xml timeout value.</param>
        /// <returns>byte array of returned xml document</returns>
        protected byte[] GetXMLContentFromHTTPRequest (ConnectionStreams connection, string location, int timeout)
        {
            HttpRequest req = new HttpRequest(location);
            HttpProxy proxy = new HttpProxy();
            ProxyReturnValue retValue = proxy.ProcessRequest(connection, req.Request, timeout);
            byte[] content = null;

            // Look at errors -- everything returned in the content field
            if (retValue.GetErrorCode() == ErrorCodesFromProxy.errOK)
            {
                content = retValue.GetContent();
            }
            else
            {
                m_lastError = retValue.GetErrorCode().ToString();
            }
            return content;
        }

        /// <summary>
        /// Retrieval of xml content over an HBDLL connection; no content is returned.
        /// </summary>
        /// <param name="connection">The device connection streams.</param>
        /// <param name="location">The file system path of the xml doc.</param>
        /// <returns>Always null.</returns>
        protected byte[] GetXMLContentFromHBDLL(ConnectionStreams connection, string location)
        {
            return null;
        }

        /// <summary>
        /// Issue a straight HTTP POST to the device -- typically used to send information
        /// to the device used in most cases for Config requests.
        /// </summary>
        /// <param name="connection">The device connection streams.</param>
        /// <param name="request">The HTTP/XML request.. see HTML POST.</param>
        /// <param name="timeout">Timeout to wait for POST response.</param>
        protected void SetElements(ConnectionStreams connection, string request, int timeout)
        {
            HttpProxy proxy = new HttpProxy();
            ProxyReturnValue retValue = proxy.ProcessRequest(connection, request, timeout);

            // Look at errors -- everything returned in the content field
            if (retValue.GetErrorCode() == ErrorCodesFromProxy.errOK)
            {
                retValue.GetContent();
            }
            else
            {
                m_lastError = retValue.GetErrorCode().ToString();
            }
        }

        /// <summary>
        /// Store the contents of a stream as a byte array.
        /// </summary>
        /// <param name="dataStream">the stream containing xml data</param>
        protected void StoreByteArray(Stream dataStream)
        {
            try
            {
                StreamReader reader = new StreamReader(dataStream);
                m_dataContent = UTF8Encoding.UTF8.GetBytes(reader.ReadToEnd());
                dataStream.Close();
            }
            catch (Exception ex)
            {
                DebugOutput.WriteLine("File does not exist: {0}", DebugOutput.VMIN, ex.Message);
                m_lastError = IHPToolkit_ErrorConstants.ProxyHTTP404;
            }
        }

        /// <summary>
        /// Get the data that was retrieved from the HTTP source or constructed
        /// from the byte array passed in.
        /// </summary>
        public HPXmlDocument XmlDataDocument
        {
            get
            {
                if (m_dataContent == null)
                {
                    throw new NullReferenceException("The data must be valid before retrieving the XmlDocument.");
                }

                HPXmlDocument xmlDevice = new HPXmlDocument(UTF8Encoding.UTF8.GetString( m_dataContent ));
                m_lastError = xmlDevice.LastError;
                return xmlDevice;
            }
        }

        /// <summary>
        /// When this object is constructed and has an error parsing or obtaining the destinated XML source,
        /// this read-only field will contain an errorCode that can be parsed for localization.
        /// </summary>
        public string LastError
        {
            get { return m_lastError; }
        }

        #region private global container for xml data to be parsed
        byte [] m_dataContent;
        private string m_lastError;
        #endregion
    }
}

/*
 * Adapts HBDLLStreams to the ConnectionStreams open and close calls. The XML file name must be
 * assigned through XMLFileName before OpenConnection, which builds a fresh in-memory stream from
 * it. Closing disposes that stream and sets m_streams to null. IsConnectionClosed reports closed
 * exactly when m_streams is null, and the timeout and secure arguments play no part.
 */
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPStreams
{

    /// <summary>
    /// This class provides HBDLL interface connection.
    /// </summary>
    public class HBDLLConnectionStreams : ConnectionStreams
    {
        /// <summary>
        /// xml file name
        /// </summary>
        protected string m_xmlFileName;

        /// <summary>
        /// Constructs the HBDLL connection streams. The format of the address is xxxx->xxxxxxxxxx
		/// where the prefix designates the type of port, and the succeeding part designates a MAC address.
        /// </summary>
        /// <param name="deviceAddress">The Device address. (for eg, hb_250351->001122334455 where
		/// hb_250351 is the prefix, and 001122334455 the MAC address).
        /// Where hb_250351 is device model and 001122334455 is mac address.</param>
        public HBDLLConnectionStreams(string deviceAddress)
            : base(deviceAddress)
        {

            // Only logs. No stream is created until OpenConnection runs.
            DebugOutput.WriteLine("HBDLLConnectionStreams - device Address = {0} >>", DebugOutput.VMMED, deviceAddress);
            DebugOutput.WriteLine("HBDLLConnectionStreams <<", DebugOutput.VMMED);
        }

        /// <summary>
        /// Open HBDLL Connection
        /// </summary>
        /// <param name="timeout">The timeout is not used in this context.</param>
        /// <param name="secure">This attribute is also not used in this context.</param>
        public override void OpenConnection(int timeout, bool secure)
        {
            // Without a file name there is nothing to load, so opening fails with a plain
            // Exception rather than a ConnectionException.
            if (m_xmlFileName == null)
            {
                throw new System.Exception("xmlFileName must be set!");
            }

            // Each open builds a new stream from the current address and file name, so a changed
            // XMLFileName takes effect on the next open.
            m_streams = new HBDLLStreams(m_address, m_xmlFileName);
        }

        /// <summary>
        /// This method closes the current connection 
        /// </summary>
        public override void CloseConnection()
        {
            // Call this only while the connection is open, because m_streams must be set. Setting
            // it to null afterwards makes IsConnectionClosed report true.
            m_streams.Close();
            m_streams = null;
        }

        /// <summary>
        /// Closes current connection and re-open a new connection.
        /// </summary>
        /// <param name="timeout">The timeout is not used in this context.</param>
        /// <param name="secure">This attribute is also not used in this context.</param>
        public override void ReOpenConnection(int timeout, bool secure)
        {
            m_streams.Close();
            m_streams = null;
            // With no file name set, the connection is left closed with m_streams null, instead of
            // throwing as OpenConnection does.
            if (m_xmlFileName != null)
            {
                m_streams = new HBDLLStreams(m_address, m_xmlFileName);
            }
        }

        /// <summary>
        /// returns whether the connection (underlying HBDLLStream) is closed.
        /// </summary>
        /// <returns>True if the connection is closed, otherwise false.</returns>
        public override bool IsConnectionClosed()
        {
            if (m_streams != null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Gets or sets XML file name
        /// </summary>
        public string XMLFileName
        {
            get
            {
                if (m_xmlFileName == null)
                    return null;
                else
                    return m_xmlFileName;
            }

            set
            {
                m_xmlFileName = value;
            }
        }
    }
}

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// A ConnectionStreams object contains a HPStream object which is tied to its address
	/// and port number so that it uniquely identifies anything that is connected to your host.
	/// </summary>
	public abstract class ConnectionStreams : IDeviceObject
	{
		protected HPStream	m_streams;
		protected string	m_address;
		protected int		m_bufferSize = 8192;

		/// <summary>
		/// The constructor of this class indicates that the socket has not yet been instantiated,
		/// but will be.
		/// </summary>
		/// <param name="address">The address is to be specified as IPAddress:port</param>
		public ConnectionStreams(string address)
		{
			m_address = address;
		}

		/// <summary>
		/// Open method that allows a user to specify what the timeout period should be.
		/// </summary>
		/// <param name="timeout">Timeout (in milliseconds) to be placed onto the socket.</param>
		/// <param name="secure">This specifies to open a secure connection</param>
		public abstract void OpenConnection(int timeout, bool secure);

		/// <summary>
		/// This method will close any current sockets and will reopen a socket to the given
		/// ip address and port.
		/// </summary>
		/// <param name="timeout">The timeout, in milliseconds, that the socket will be reinitialized to</param>
		/// <param name="secure">The indication for whether or not to re-initialize to a secured socket</param>
		public abstract void ReOpenConnection(int timeout, bool secure);

		/// <summary>
		/// This method closes the IP connection and cleans up data associated.
		/// </summary>
		public abstract void CloseConnection();

		/// <summary>This property gets a reference to the stream of this device</summary>
		public HPStream Streams
		{
			get { return m_streams; }
		}

		/// <summary>This property will adjust the buffer size of the header and stream buffers. </summary>
		public int BufferSize
		{
			get { return m_bufferSize; }
			set { m_bufferSize = value; }
		}

		/// <summary>
		/// The address of this specific device.
		/// </summary>
		public string Address
		{
			get { return m_address; }
		}

		/// <summary>
		/// The address of this device can be updated based on the auto discovery of devices in the network.
		/// </summary>
		public string SetAddress
		{
			set { m_address = value; }
		}

		/// <summary>Gets the encoding of this connections forced encoder.</summary>
		public System.Text.Encoding Encoding
		{
			get { return System.Text.Encoding.UTF8;}
		}

		/// <summary>This is a last ressort clean-up method for the connections.</summary>
		public void CleanUp()
		{
			CloseConnection();
			m_streams = null;
			m_address = null;
		}

		/// <summary>After the constructor requirements are met (ie, creation of m_streams),
		/// this method is called to see if the connection to the ip address and port is closed.</summary>
		///<returns>Returns True if the connection to the ip address and port is closed</returns>
		public abstract bool IsConnectionClosed();
	}	
}

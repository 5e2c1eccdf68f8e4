/*
 * Wraps a TCP connection to a device as a readable, writable, non-seekable stream. The constructor
 * connects on a worker thread and waits at most the timeout, using the ConnectionTimeout
 * preference when -1 is given. If no client exists after the wait, it closes and throws
 * ConnectionException. Any read or write failure closes the connection and is rethrown as
 * ConnectionException; once closed, reads return 0 or -1 and writes do nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// This class will manage a HPStream over a TCP socket connection to a device.
	/// </summary>
	public class IPSocketStreams : HPStream
	{
		#region Declarations
		private MyTcpClient _clientSocket;
		private NetworkStream _stream;
		private string _address;
		private int _portNum;
		private int _timeout;
		private bool _abandoned;
		#endregion

		#region Constructors
		public IPSocketStreams(string address, int portNum, int timeout) : base(address)
		{
			_address = address;
			_portNum = portNum;
			_timeout = timeout;
			// Connecting runs on a separate thread so that Join can bound the wait, since the
			// client constructor connects synchronously.
			Thread startSocket = new Thread(new ThreadStart(StartSocket));
			startSocket.Start();
			// Only the local copy changes; _timeout keeps -1, which StartSocket reads to apply the
			// preference value to the socket timeouts.
			if (timeout == -1)
				timeout = (int)(Preferences.GetValue(
					"ConnectionTimeout")
					);
			startSocket.Join(timeout);

			// A connect that throws inside StartSocket (whose Close nulls _clientSocket) and one
			// that outlasts the wait both end here; a connect that completes later is closed by
			// StartSocket.
			lock (this) {
				if (_clientSocket == null) {
					_abandoned = true;
					Close();
					throw new ConnectionException("IPSocketStreams constructor, Could not connect: " + _address);
				}
			}
		}

		private void StartSocket()
		{
			try	{
				_clientSocket = new MyTcpClient(_address, _portNum);
				if (_timeout == -1) {
					// If no timeout value was supplied, use default as specified
					// in the Preferences.ConnectionTimeout. The read and write timeout
					// values must be the same as the Connection time out becuase they are
					// both determined by value of ConnectionTimout specified in Preferences.
					_clientSocket.ReceiveTimeout  = (int)(Preferences.GetValue(
						"ConnectionTimeout")
						);
					_clientSocket.SendTimeout = (int)(Preferences.GetValue(
						"ConnectionTimeout") 
						);
				}
				else {
					// Else, supplied value is used.
					_clientSocket.ReceiveTimeout  = _timeout;
					_clientSocket.SendTimeout = _timeout;
				}

				_stream = _clientSocket.GetStream();

				DebugOutput.WriteLine(
					"IPSocketStreams.StartSocket: {0}, Connection established through local port {1}",
					(int)LoggingLevel.INFO,
					_address,
					((IPEndPoint)_clientSocket.GetSocket.LocalEndPoint).Port.ToString()
					);				
				lock (this) {
					if (_abandoned)
						Close();
				}
			}
			catch (Exception e) {
				DebugOutput.WriteLine(
					"IPSocketStreams.StartSocket: {0}, Could not connect: {1}",
					(int)LoggingLevel.WARN,
					_address,
					e.Message
					);
				Close();
			}
		}
		#endregion

		#region HPStream Methods
		public override void Close()
		{
			try {
				// Skipped when the client is already null, so repeated Close calls, or Close after
				// a failed connect, only reach base.Close.
				if( _clientSocket != null ) 
				{
					DebugOutput.WriteLine(
						"IPSocketStreams.StartSocket: {0}, Connection closed through local port {1}",
						(int)LoggingLevel.INFO,
						_address,
						((IPEndPoint)_clientSocket.GetSocket.LocalEndPoint).Port.ToString()
						);				
					_stream.Close();
					_clientSocket.Close();
					// Nulling the client marks the stream closed for Read and Write, which check
					// it before touching _stream.
					_clientSocket = null;
				}
			} 
			catch ( Exception e ) {
				DebugOutput.WriteLine(
					"IPSocketStreams.StartSocket: {0}, Connection attempted to close, but didn't actually close through local port {1}: {2}",
					(int)LoggingLevel.ERROR,
					_address,
					((IPEndPoint)_clientSocket.GetSocket.LocalEndPoint).Port.ToString(),
					e.Message
					);				
				// A failed close is reported as ConnectionException, and base.Close is then not
				// reached.
				throw new ConnectionException("IPSocketStreams.Close(): " + m_address + ", Could not close connection: " + e.Message);
			}
			base.Close();
		}
		#endregion

		#region Stream Members
		public override bool CanRead 
		{
			get {
				return true;
			}
		}

		public override bool CanWrite 
		{
			get {
				return true;
			}
		}

		public override bool CanSeek 
		{
			get {
				return false;
			}
		}

		/// <summary>
		/// Length and Position always report 0, and setting Position has no effect.
		/// </summary>
		public override long Length
		{
			get {
				return 0;
			}
		}

		public override long Position
		{
			get {
				return 0;
			}
			set {
				// Do Nothing.
			}
		}


		public override int Read()
		{
			// Returns the byte value 0 to 255, or -1 when the connection is closed or no byte was
			// read.
			int b = -1;
			if( _clientSocket != null ) {
				byte[] temp = new byte[1];
				b = Read(temp, 0, 1);
				if (b > 0) 
					b = temp[0];
				else
					b = -1;
			}
			return b;
		}		

		public override int Read(byte[] buffer)
		{
			// Returns 0 when the connection is already closed, the same value NetworkStream gives
			// at end of stream.
			int bytesRead = 0;
			if( _clientSocket != null ) {
				try {
					bytesRead = _stream.Read(buffer, 0, buffer.Length);
				}
				catch ( Exception e ) {
					// Close runs before the throw, so later calls see a null client instead of the
					// failed connection.
					Close();
					throw new ConnectionException("IPSocketStreams.Read(): " + m_address + ", Could not read from socket: " + e.Message);
				}
			}
			return bytesRead;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int bytesRead = 0;
			if( _clientSocket != null ) {
				try {
					bytesRead = _stream.Read(buffer, offset, count);
				}
				catch ( Exception e ) {
					Close();
					throw new ConnectionException("IPSocketStreams.Read(): " + m_address + ", Could not read from socket: " + e.Message);
				}
			}
			return bytesRead;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			if( _clientSocket != null ) {
				try {
					_stream.Write(buffer, offset, count);
				}
				catch ( Exception e ) {
					Close();
					throw new ConnectionException("IPSocketStreams.Write(): " + m_address + ", Could not write to socket: " + e.Message);
				}
			}
		}		

		public override void Flush() {
			// Do Nothing.  	
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			// IP Streams are not seekable, return 0.
			return 0;
		}

		public override void SetLength(long value)
		{
			// Do nothing.
		}
		#endregion
	}

	/// <summary>
	/// Adds no behaviour of its own beyond the GetSocket property, which exposes TcpClient's
	/// protected Client socket so that log lines can report its local port.
	/// </summary>
	public class MyTcpClient : TcpClient
	{
		public MyTcpClient(string addr, int port)
			: base(addr,port)
		{
		}
		public Socket GetSocket
		{
			get {return Client;}
		}
	}
}

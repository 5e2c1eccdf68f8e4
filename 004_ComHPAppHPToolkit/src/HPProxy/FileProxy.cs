using System;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.HPToolkit.HPProxy
{
	/// <summary>
	/// The <see cref="FileProxy"/> class provides a way to access
	/// files stored on the host.
	/// </summary>
	public class FileProxy
	{
		protected FileConnectionStreams m_connection;

		/// <summary>
		/// Constructor for <see cref="FileProxy"/>.
		/// </summary>
		/// <param name="connection">A FileConnectionStreams object</param>
		/// <param name="location">The path to a file</param>
		public FileProxy(FileConnectionStreams connection, string location)
		{
			connection.Path = location;
			connection.OpenConnection(-1, false);
			this.m_connection = connection;
		}//End FileProxy

		/// <summary>
		/// A property that returns the stream associated with a file connection.
		/// </summary> 
		public HPStream FileStream
		{
			get
			{
				if (m_connection.IsConnectionClosed())
				{
					// Connection Exception, connection must be opened before streams can be retrieved.
					throw new ConnectionException("--> FileProxy.FileStream (" + m_connection.Address + "): Connection must be opened before streams can be retrieved.");
				}
				return m_connection.Streams;
			}
		}//End FileStream
	}
}

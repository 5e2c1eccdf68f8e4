using System;
using System.Threading;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	///    This class is a specialization of ConnectionStreams.  It properly handles resource sharing with the composite stream.
	///    When a device is broadcasting, multiple objects may have to access a single CompositeStream. See bug 2-00148869 for more details.
	/// </summary>
	public class CompositeConnectionStreams: ConnectionStreams
	{
		// state machine to know what to do with the connection stream
		// possible values are OPENED/CLOSED
		private string m_portAddressState;

		// counter that indicates how many threads are waiting for this port for
		// resource
		private int m_numWaitingThreads;

		/// <summary>
		///    Constructor - Sets up the association between an address(IP:port) and a composite stream.
		/// </summary>
		/// <param name="address">IPAddress:port pair, the create socket connection</param>
		public CompositeConnectionStreams(string address) : base(address)
		{
			m_numWaitingThreads = 0;
			m_portAddressState = "CLOSED";
		}

		/// <summary>
		///    Create a connection to a device.
		/// </summary>
		/// <param name="timeout">timeout (in milliseconds) to be placed onto the socket </param>
		/// <param name="secure">This will decide whether to use a secure closed or not</param>
		public override void OpenConnection(int timeout, bool secure)
		{
			lock(this)
			{
				// if m_address, stream, and socket are in use...
				if (m_portAddressState.Equals("OPENED"))
				{
					// we'll increment the wait count becuase there is a caller that have to wait for this port to be
					// freed to make a securesocket
					m_numWaitingThreads++;

					// wait for m_address to be freed
					HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStreams.OpenConnection(): (" + m_address + ") , PORT ALREADY IN USE, increasing waiting thread count to " + m_numWaitingThreads, HPTools.HPDebug.DebugOutput.VMAX);
					try
					{
						Monitor.Wait(this);
					}
					catch(Exception e)
					{
						HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStream.OpenConnection(): (" + m_address + ") Thread Exception: " + e.Message + "\nCurrent waiting thread count is " + m_numWaitingThreads, HPTools.HPDebug.DebugOutput.VMIN);
					}
					HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStream.OpenConnection(): (" + m_address + ") waiting thread is free, current waiting thread count is " + m_numWaitingThreads, HPTools.HPDebug.DebugOutput.VMAX);
				}
				else
				{
					// free, then securesocket goes to this port
					HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStreams.OpenConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Opening connection...", HPTools.HPDebug.DebugOutput.VMAX);	
			
					// create an appropriate stream type, and mashup the table pieces
					m_streams = new CompositeStreams(m_address);

					m_portAddressState = "OPENED";
				}
			}
		}

		/// <summary>
		///    Close the socket and cleanup.
		/// </summary>
		public override void CloseConnection()
		{
			lock(this)
			{
				HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStreams.CloseConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Closing connection...", HPTools.HPDebug.DebugOutput.VMAX);

				// if no one is using the port
				if (m_numWaitingThreads == 0)
				{
					// if the port was opened...
					if (m_portAddressState.Equals("OPENED"))
					{
						try
						{
							m_streams.Close(); 
						}
						catch(ConnectionException e)
						{
							HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStreams.CloseConnections(): (" + m_address + ") , Closing connection failed! - {0}", HPTools.HPDebug.DebugOutput.VMIN, e.Message);
						}
						finally
						{
							m_portAddressState = "CLOSED";
						}
					}
				}
				else // threads are waiting to open the port
				{
					HPTools.HPDebug.DebugOutput.WriteLine("-------> CompositeConnectionStreams.CloseConnection: (" + m_address + ") in close(), since there are threads waiting to open a connection, decrease thread count and notify next thread to proceed.", HPTools.HPDebug.DebugOutput.VMAX);

					// ok to open, set closed, wait threads decrease, and notify a thread (n_n)yes
					// blocking threads get a chance
					m_numWaitingThreads--;
					Monitor.Pulse(this);
				}
			}
		}

		/// <summary>
		///    This method is used in cases of auto-discovery where we don't close the connection and reopen it.
		///    This method handles things differently from the original plan, but works the same.
		/// </summary>
		/// <param name="timeout"> timeout (in milliseconds) to be placed onto the socket </param>
		/// <param name="secure">This will decide whether to use a secure closed or not</param>
		public override void ReOpenConnection(int timeout, bool secure)
		{
			m_streams.Close(); 
			m_streams = new CompositeStreams(m_address);
		}

		/// <summary>
		/// This method checks the m_portAddressState if it is 'CLOSED'
		/// or not
		/// </summary>
		/// <returns></returns>
		public override bool IsConnectionClosed()
		{
			if(!m_portAddressState.Equals("CLOSED"))
				return false;

			return true;
		}
	}
}

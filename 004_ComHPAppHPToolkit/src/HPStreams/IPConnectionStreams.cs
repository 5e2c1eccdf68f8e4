/*
 * Shares one IP connection among threads in turn. OpenConnection either creates a plain or secure
 * socket stream and marks the port OPENED, or, if the port is already OPENED, counts the caller as
 * waiting and blocks on this object's monitor. CloseConnection either closes the stream when
 * nobody is waiting, or hands the still-open stream to one waiter by decrementing the count and
 * pulsing. Both methods run under lock(this), which Monitor.Wait and Pulse require. Each
 * OpenConnection must be matched by exactly one CloseConnection, or the waiter count and the
 * handoff go out of step.
 */
using Com.HP.App.HPTools.HPDebug;
namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// Provides connection streams to a device reachable over IP.
	/// </summary>
	public class IPConnectionStreams : ConnectionStreams
	{
		/// <summary>
		/// port number for IP connection.
		/// </summary>
		protected int m_portNum;
        /// <summary>
        /// Stores String representation of the port address state. if  the port address 
        /// is open then it gets updated to "OPENED" ,if port is closed then it gets updated
        /// to "CLOSED"
        /// </summary>
		private string m_portAddressState;
        /// <summary>
        /// This stores the number of threads waiting for accesing ALREADY USED socket.
        /// </summary>
        private int m_numWaitingThreads;
        


		/// <summary>
		/// This instantiates the IPConnectionStreams with the given Device address and Port number.
		/// The format of the address is x.x.x.x:port or x.x.x.x.
		/// </summary>
		/// <param name="address">The address of the device in the form x.x.x.x:port or x.x.x.x</param>
		/// <param name="portNum">The port number to use for this connection.</param>
		public IPConnectionStreams(string address, int portNum) : base(address)
		{
			// The connection starts CLOSED with no waiters, and no stream exists until
			// OpenConnection runs.
			m_portNum=portNum;
            m_numWaitingThreads = 0;
            m_portAddressState = "CLOSED";
		}


		/// <summary>
		/// Opens a socket stream to transfer generic data stream.
		/// It opens a secure stream for transferring encrypted data if secure is set.
		/// </summary>
        /// <param name="timeout">The time value to wait for successful connection to device</param>
        /// <param name="secure">To check whether a secure connection is required.</param>
		public override void OpenConnection(int timeout, bool secure)
		{
            // Locking this instance guards the state string and the waiter count together, and it
            // is the monitor that Wait and Pulse below use. Outside code that locks the same
            // instance shares this monitor.
            lock (this)
            {
                /* wait if the port is open already : the current user should close it's 
                 * connection before it can be used again */

                if (m_portAddressState.Equals("OPENED"))
                {
                    // The waiter is counted before the wait begins. That way a CloseConnection
                    // that runs while this thread has released the lock inside Wait sees a waiter
                    // and hands the stream over instead of closing it.
                    m_numWaitingThreads++;
                    DebugOutput.WriteLine("-------> IPConnectionStreams.OpenConnection(): (" + m_address + ") , PORT ALREADY IN USE, increasing waiting thread count to " + m_numWaitingThreads, DebugOutput.VMAX);
                    try
                    {
                         // Wait releases the lock and blocks until a CloseConnection pulses, then
                         // reacquires the lock. It waits once, not in a loop. On return, this
                         // thread uses the m_streams left open by the previous holder, with the
                         // state still OPENED and no new stream created.
                         System.Threading.Monitor.Wait(this);
                    }
                    catch (System.Exception e)
                    {
                        // An exception from the wait is only logged, and the method then returns
                        // as if the port had been handed over.
                        DebugOutput.WriteLine("-------> IPConnectionStreams.OpenConnection(): (" + m_address + ") Thread Exception: " + e.Message + "\nCurrent waiting thread count is " + m_numWaitingThreads, DebugOutput.VMIN);
                    }
                    DebugOutput.WriteLine("-------> IPConnectionStreams.OpenConnection(): (" + m_address + ") waiting thread is free, current waiting thread count is " + m_numWaitingThreads, DebugOutput.VMAX);
                    
                }
                else 
                {
                    /* It creates a secure data stream, 
                     *   unless secure attribute is specified as false . */
                    
                    DebugOutput.WriteLine("-------> IPConnectionStreams.OpenConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Opening connection...", DebugOutput.VMAX);

                    // The secure stream is built from the address and timeout only. m_portNum is
                    // used just for the plain socket stream.
                    if (secure)
                    {
                        m_streams = new IPSecureSocketStreams(m_address, timeout);
                    }
                    else
                    {
                        m_streams = new IPSocketStreams(m_address, m_portNum, timeout);
                    }

                    // The state is set only after the stream constructor returns. If creating the
                    // stream throws, the state stays CLOSED and the next caller tries again.
                    m_portAddressState = "OPENED";
                }
            }
		}
		/// <summary>
		/// This method closes the current socket connection. 
        /// If there are other threads queued waiting on the socket, then call to 
        /// CloseConnection() will release them 1 at a time
		/// </summary>
		/// <exception>ConnectionException</exception>
		public override void CloseConnection()
		{
            lock (this)
            {
                /* First try to close the connection, 
                 * after this socket should be available to other processes */
                DebugOutput.WriteLine("-------> IPConnectionStreams.CloseConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Closing connection...", DebugOutput.VMAX);
                // Example: A opens; B and C call OpenConnection and wait, so the count is 2. A
                // closes: the count drops to 1 and B resumes. B closes: the count drops to 0 and C
                // resumes. C closes: the count is 0 and the state is OPENED, so the stream is
                // really closed and the state becomes CLOSED.
                if (m_numWaitingThreads == 0)
                {
                    if(m_portAddressState.Equals("OPENED"))
                    {
                        try
                        {
                            // Only ConnectionException is caught and logged. Other exceptions
                            // propagate, but the finally block still marks the port CLOSED before
                            // they do.
                            m_streams.Close();       //close the port after every transaction            
                        }
                        catch (ConnectionException  e)
                        {
                            DebugOutput.WriteLine("-------> IPConnectionStreams.CloseConnections(): (" + m_address + ") , Closing connection failed! - {0}", DebugOutput.VMIN, e.Message);
                        }
                        finally
                        {
                            m_portAddressState = "CLOSED";
                        }
                    }

                }
                else //there are threads waiting. decrease the waiting thread count and notify this next thread.
                {

                    DebugOutput.WriteLine("-------> IPConnectionStreams.CloseConnection: (" + m_address + ") in close(), since there are threads waiting to open a connection, decrease thread count and notify next thread to proceed.", DebugOutput.VMMED);
                    // The stream stays open here because the woken waiter continues with it.
                    m_numWaitingThreads--;
                    // Pulse wakes at most one waiter. That thread can proceed only after this lock
                    // is released at the end of the block.
                    System.Threading.Monitor.Pulse(this);

                }
            }
		}

        //close connection and open a new connection
        /// <summary>
        /// This method retries the connection to IP devices.
        /// </summary>
        /// <param name="timeout">The time interval that u want to apply</param>
        /// <param name="secure">
        /// To specify whether Secure socket connection is required. Set it to false
        /// If u want to create Non Secure socket stream.</param>
		public override void ReOpenConnection(int timeout, bool secure)
		{
			// m_streams must already be set by an earlier OpenConnection. This method runs without
			// the lock and changes neither the state nor the waiter count.
			m_streams.Close();
            if (secure)
			{
				m_streams = new IPSecureSocketStreams(m_address,timeout);
			}
			else
			{
				m_streams = new IPSocketStreams(m_address,m_portNum,timeout);
			}
		}

        /// <summary>
        /// Returns the state of port connection as Boolean, True (if the port is already closed)
        /// False (if the port is open).
        /// </summary>
        /// <returns>Returns the state of port (True or false)</returns>
        public override bool IsConnectionClosed()
        {
            // Reports only the state string. While the stream is being passed from one thread to
            // the next, it stays OPENED.
            if (!m_portAddressState.Equals("CLOSED"))
            {
                return false;
            }
            return true;
        }

	}
}

/*
 * Shares one Dot4 printer-port connection among threads in turn. OpenConnection creates a
 * Dot4Streams and marks the port OPENED, or, if the port is already OPENED, counts the caller and
 * blocks on this object's monitor. CloseConnection closes the stream only when no thread is
 * waiting; otherwise it decrements the count and pulses one waiter, which continues on the
 * still-open stream. The state string and waiter count are changed only under lock(this), except
 * that ReOpenConnection runs without the lock.
 */
using System;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// Dot4ConnectionStreams extends ConnectionStreams, providing connections to data streams of a dot4 printer port.
	/// </summary>
	public class Dot4ConnectionStreams : ConnectionStreams
	{
        // portNum is required in the constructor even though it is not used, to provide consistency with IPConnectionStreams, so a generic dot4 port creation
        // can be used in the device print classes.
        /// <summary>
        /// An integer for the port number to communicate on.
        /// </summary>
		protected int m_portNum;
		/// <summary>
		/// Represents the service name of the windows driver.
		/// </summary>
		protected string m_serviceName;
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
		/// This instantiates the Dot4ConnectionStreams with the given printer address, Port number and
		/// service name.
		/// The format of the address is device_id (i.e. MFG:HP;MDL:K3Z72A;CLS:CMPRMRS79...)
		/// </summary>
		/// <param name="address">The Device id of the device in the form MFG:xxxx;MDL:xxxxx</param>
		/// <param name="portNum">The port number to communicate on</param>
		/// <param name="serviceName">The service name of the requested connection driver</param>
		public Dot4ConnectionStreams(string address, int portNum, string serviceName)
            : base(address)
		{
			// Stores the port number and service name for every Dot4Streams built later. The port
			// starts CLOSED with no waiters.
			m_portNum = portNum;
			m_serviceName = serviceName;
            m_numWaitingThreads = 0;
            m_portAddressState = "CLOSED";
		}


		/// <summary>
		/// This method creates a dot4 io connection stream
		/// </summary>
        /// <param name="timeout">The time value to wait for successful connection to device</param>
        /// <param name="secure">This attribute is not used for dot4 connections.</param>
		public override void OpenConnection(int timeout, bool secure)
		{
            // lock(this) is required by Monitor.Wait and Pulse. It also keeps the state string and
            // waiter count consistent between simultaneous opens and closes.
            lock (this)
            {
                /* wait if the port is open already : the current user should close it's 
                 * connection before it can be used again */

                if (m_portAddressState.Equals("OPENED"))
                {

                    // The waiter is counted before the wait begins. That way a CloseConnection
                    // running while this thread is inside Wait hands the stream over instead of
                    // closing it.
                    m_numWaitingThreads++;
                    DebugOutput.WriteLine("-------> Dot4ConnectionStreams.OpenConnection(): (" + m_address + ") , PORT ALREADY IN USE, increasing waiting thread count to " + m_numWaitingThreads, DebugOutput.VMAX);

                    try
                    {
                        // Wait releases the lock until a pulse arrives, then reacquires it. The
                        // thread returns once, creates no new stream, and uses the Dot4Streams
                        // opened by the previous holder.
                        System.Threading.Monitor.Wait(this);
                    }
                    catch (System.Exception e)
                    {
                        // An exception from the wait is only logged, and the caller proceeds as
                        // though the port had been handed over.
                        DebugOutput.WriteLine("-------> Dot4ConnectionStream.OpenConnection(): (" + m_address + ") Thread Exception: " + e.Message + "\nCurrent waiting thread count is " + m_numWaitingThreads, DebugOutput.VMIN);
                    }

                    DebugOutput.WriteLine("-------> Dot4ConnectionStream.OpenConnection(): (" + m_address + ") waiting thread is free, current waiting thread count is " + m_numWaitingThreads, DebugOutput.VMAX);

                }
                else
                {
                    DebugOutput.WriteLine("-------> Dot4ConnectionStreams.OpenConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Opening connection...", DebugOutput.VMAX);

                    // The timeout argument is not passed on. The stream is built from the device
                    // id, port number, service name and a fixed true.
                    m_streams = new Dot4Streams(m_address, m_portNum, m_serviceName, true);
                    // The port is marked OPENED only after Dot4Streams has been constructed, so a
                    // failed construction leaves it CLOSED for the next caller.
                    m_portAddressState = "OPENED";
                }
            }
		}

		/// <summary>
		/// This method closes the current port connection, in case of dot4 port.
		/// </summary>
		/// <exception>ConnectionException</exception>
		public override void CloseConnection()
		{
            lock (this)
            {
                /* First try to close the connection, 
                 * after this socket should be available to other processes */
                DebugOutput.WriteLine("-------> Dot4ConnectionStreams.CloseConnection(): (" + m_address + ") , current waiting thread count is " + m_numWaitingThreads + ", Closing connection...", DebugOutput.VMAX);
                // Example: with one user and no waiters, the stream is closed and the state goes
                // to CLOSED. With two waiters queued, the first two closes only hand the stream
                // over, and the third close actually closes it.
                if (m_numWaitingThreads == 0)
                {
                    if(m_portAddressState.Equals("OPENED"))
                    {
                        try
                        {
                            // Only ConnectionException is caught. Any other exception still
                            // propagates, but the finally block marks the port CLOSED first.
                            m_streams.Close();       //close the port after every transaction            
                        }
                        catch (ConnectionException e)
                        {
                            DebugOutput.WriteLine("-------> Dot4ConnectionStreams.CloseConnections(): (" + m_address + ") , Closing connection failed! - {0}", DebugOutput.VMIN, e.Message);
                        }
                        finally
                        {
                            m_portAddressState = "CLOSED";
                        }
                    }

                }
                else //there are threads waiting. decrease the waiting thread count and notify this next thread.
                {
                    DebugOutput.WriteLine("-------> Dot4ConnectionStreams.CloseConnection: (" + m_address + ") in close(), since there are threads waiting to open a connection, decrease thread count and notify next thread to proceed.", DebugOutput.VMAX);
                    // The stream stays open because the pulsed waiter continues with it. The count
                    // reaches 0 only when the last waiter is released.
                    m_numWaitingThreads--;
                    // Pulse wakes at most one waiting thread, which resumes after this lock is
                    // released.
                    System.Threading.Monitor.Pulse(this);

                }
            }
		}

        //close connection and open a new connection
        /// <summary>
        /// This method retries the connection to dot4 devices.
        /// </summary>
        /// <param name="timeout">The time interval that u want to apply</param>
        /// <param name="secure">This attribute is not used for dot4 connections.</param>
		public override void ReOpenConnection(int timeout, bool secure)
		{
			// m_streams must already be set by an earlier OpenConnection. This method runs without
			// the lock and changes neither the state nor the waiter count.
			m_streams.Close();
			m_streams = new Dot4Streams(m_address,m_portNum,m_serviceName, true);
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

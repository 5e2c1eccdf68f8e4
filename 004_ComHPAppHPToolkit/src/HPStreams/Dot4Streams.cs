/*
 * Wraps a dot4 channel to a device as an HPStream. The constructor opens the channel through the
 * static Dot4StreamsInterface and throws ConnectionException if that fails. Reads, writes and
 * Close then call the same interface without passing any channel handle. m_didChannelOpen gates
 * every call into the interface, so after a failed open none is made. The stream only moves
 * forward: length and position report zero, and seeking does nothing.
 */
using System.IO;
using Com.HP.App.HPToolkit.HPStreams;

namespace Com.HP.App.HPToolkit.HPStreams
{
    public class Dot4Streams : HPStream
    {
        private bool m_didChannelOpen;
        private string m_serviceName;

        /// <summary>
        /// portNum and useStream go straight to OpenConnection. The service name is stored first so
        /// that later error messages can name the channel.
        /// </summary>
        public Dot4Streams(string address, int portNum, string serviceName, bool useStream) :
            base(address)
        {
            m_serviceName = serviceName;
            // open the channel to the device
            m_didChannelOpen = Dot4StreamsInterface.OpenConnection(address, portNum, serviceName, useStream);
            if (!m_didChannelOpen)
            {
                throw new ConnectionException("Dot4Streams constructor: " + address + ", Could not open dot4 channel: " + serviceName);
            }
        }

		/// <summary>
		/// The channel is closed only if it was opened. A failed close throws before base.Close
		/// runs.
		/// </summary>
		override public void Close()
        {
            if (m_didChannelOpen)
            {
                bool result = Dot4StreamsInterface.Close();
                if (!result)
                {
                    throw new ConnectionException("Dot4Streams.Close(): " + m_address + 
						", Could not close dot4 channel: " + m_serviceName);
                }
            }
            base.Close();
        }

    #region Stream Variables

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return 0; }
        }

        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
                if (Position > 0)
                {
                    Position = value;
                }
            }
        }

    #endregion
        
    #region Stream IO

        /// <summary>
        /// Reads one byte through the three-argument Read and returns its value, 0 to 255. It
        /// returns -1 if the channel is closed or the interface read fails.
        /// </summary>
        public override int Read()
        {
            int returnCnt = -1;

            if (m_didChannelOpen)
            {
                byte[] oneByte = new byte[ 1 ];

                // Call the other read function with a buff 
                returnCnt = this.Read( oneByte, 0, 1 );

                if (returnCnt != -1)
                {
                    returnCnt = oneByte[ 0 ];
                }
            }
            return returnCnt;
        }
        
        /// <summary>
        /// bytesRead starts as the buffer length and is passed by ref, so the interface gets the
        /// capacity and hands back the count it read. For example, a 512-byte buffer with 40 bytes
        /// returned gives 40. A closed channel gives 0.
        /// </summary>
        public override int Read(byte[] buffer)
        {
            ulong bytesRead=0;

            if (m_didChannelOpen)
            {
                bytesRead = (ulong) buffer.Length;
                if (!Dot4StreamsInterface.Read(buffer, ref bytesRead))
                {
                    return -1;
                }
            }

            return (int)bytesRead;
        }

        /// <summary>
        /// Reads into a new count-sized array and copies it into buffer starting at offset. Returns
        /// -1 when the interface fails and 0 when count is zero or the channel is closed.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            ulong cnt = (ulong)count;

            // Create a temporary buffer to read the exact amount of bytes needed.
            byte[] tmpBuffer = new byte[cnt];

			if (m_didChannelOpen && cnt != 0)
			{
	            if (!Dot4StreamsInterface.Read(tmpBuffer, ref cnt))
		        {
			        return -1;
				}

				// Now move the amount of bytes that were read to the buffer for the caller
	            for( int i =0; i < tmpBuffer.Length; i++ )
		        {
			        buffer[ i+offset ] = tmpBuffer[i];
				}

	            return (int)cnt;
			}

			return 0;			// didn't read anything, so return 0
        }

        /// <exception cref="ConnectionException">Trouble writing to stream.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The interface takes a whole array, so the requested slice is copied out first;
            // offset 4 with count 10 copies buffer[4] through buffer[13]. If the channel is
            // closed, nothing is sent and no error is raised.
            byte[] buffData = new byte[count];

    		// create a temporary buffer that contains only what you will send
    	    for( int i = 0; i < buffData.Length; i++ )
	        {
		        buffData[ i ] = buffer[ i+offset ];
		    }

			// only write if the channel is open
			if (m_didChannelOpen)
			{
	            ulong transfCount = (ulong)count;
	
		        // Only the boolean result decides success; the count handed back through
		        // transfCount is not checked.
		        if (!Dot4StreamsInterface.Write(buffData, ref transfCount))
			    {
				    throw new ConnectionException("Dot4Streams.Write(): " + m_address + 
						", Could not write data to dot4 channel: " + m_serviceName);
			    }
			}
        }

        /// <summary>
        /// Write passes data straight to the interface, and this class holds no buffer, so there is
        /// nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

    #endregion
        
    #region Seeking

        /// <summary>
        /// Returns 0 without moving, which agrees with CanSeek being false.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

    #endregion

    }
}

/*
 * Wraps a bulk channel on a composite USB device as a forward-only HPStream, passing every
 * transfer to USBCompStreamsInterface. The constructor opens the channel and throws if that fails,
 * so a constructed instance always starts with an open channel. Close releases the channel before
 * closing the base stream. The bulk calls work on whole arrays, so the offset-based Read and Write
 * copy through a scratch array sized to count. Length and Position always report 0 and Seek does
 * nothing, so data can only be consumed in order.
 */
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPStreams
{
    /// <summary>
    /// This class provides HPStream for Composite USB Device to perform USB BULK
    /// </summary>
    public class CompositeStreams : HPStream
    {
        /// <summary>
        /// True once OpenBulk has succeeded. It decides whether Close calls CloseBulk and whether
        /// the read and write paths reach the device at all.
        /// </summary>
        private bool m_didChannelOpen;

        /// <summary>
        /// This instantiates a CompositeStreams and attempts to open it.  
        /// 
        /// It will be an invalid connection if no device is open for the passed path
        /// 
        /// The format of the address for Composite Control Path is COMP_CONTROL_PATH
        /// </summary>
        /// <param name="address">The address of the device being accessed</param>
        /// <exception>ConnectionException</exception>
        public CompositeStreams(string address)
            : base(address)
        {
            // The address goes to OpenBulk unchanged. The result is kept so that Close knows
            // whether there is a channel to release.
            m_didChannelOpen = USBCompStreamsInterface.OpenBulk(address);

            // Throwing here means callers never receive an instance whose channel failed to open.
            // The message carries the address for diagnosis.
            if (!m_didChannelOpen)
                throw new ConnectionException("CompositeStreams constructor: " + address);
        }
        
        /// <summary>
        /// Closes the stream and releases any system resources associated with the stream
        /// </summary>
        /// <exception>ConnectionException</exception>
        public override void Close()
        {
            // CloseBulk is attempted only when the channel was opened. If it fails, the exception
            // is thrown before base.Close runs, so the base stream is not closed in that case.
            if (m_didChannelOpen) 
            {
                bool result = USBCompStreamsInterface.CloseBulk();

                if (!result)
                    throw new ConnectionException("CompositeStreams.CloseBulk(): " + m_address);
            }
            
            base.Close();
        }

        /// <summary>
        /// This overrides the method in the base class to indicate CompositeStreams can Read
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// This overrides the method in the base class to indicate CompositeStreams can Write
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// This overrides the method in the base class to indicate CompositeStreams can't Seek
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This overrides the method in the base class to indicate CompositeStreams always has a length of 0
        /// </summary>
        public override long Length
        {
            get
            {
                return 0;
            }
        }
        
        /// <summary>
        /// This gets and sets the position of the CompositeStreams
        /// </summary>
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

        /// <summary>
        /// This overrides the read method in the base class to Read a byte
        /// </summary>
        /// <returns>The byte read as an int</returns>
        public override int Read()
        {
            // -1 is returned when the channel is not open or the one-byte read reports failure or
            // no byte. Otherwise the method returns the first element of the one-byte buffer as an
            // int in the range 0 to 255.
            int byteRead = -1;

            if (m_didChannelOpen == true)
            {
                byte[] oneByte = new byte[1];

                // Goes through the three-argument overload, so even a single byte takes the
                // scratch-array copy path.
                byteRead = Read(oneByte, 0, 1);
                if (byteRead > 0)
                {
                    byteRead = oneByte[0];
                }
                else
                {
                    byteRead = -1;
                }
            }
            
            return byteRead;
        }

        /// <summary>
        /// This polymorphic method performs a read on the stream from the specified buffer 
        /// and returns the number of bytes read
        /// </summary>
        /// <param name="buffer">The byte buffer to read the data into</param>
        /// <returns> The number of bytes read</returns>
        public override int Read(byte[] buffer)
        {
            // Starts at zero, so a channel that is not open yields 0 rather than -1.
            ulong bytesRead = 0;

            if (m_didChannelOpen == true)
            {
                // The whole buffer length is requested. For example, a 512-byte buffer asks
                // ReadBulk for 512. Whatever value bytesRead holds after the call is what the
                // method returns as the count.
                bytesRead = (ulong)buffer.Length;
                
                bool result = USBCompStreamsInterface.ReadBulk(buffer, ref bytesRead);
                
                if (!result)
                {
                    return (-1);
                }
            }

            return ((int)bytesRead);
        }
        /// <summary>
        /// This polymorphic method performs a read on the stream with the specified beginning offset of the buffer
        /// and the specified number of bytes to read.
        /// This method returns the number of bytes read or returns -1 if there was an error reading from
        /// stream.
        /// </summary>
        /// <param name="buffer">The buffer to be read into</param>
        /// <param name="offset">The byte offset in buffer to begin the read operation</param>
        /// <param name="count">The number of bytes to read</param>
        /// <returns>The number of bytes read</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Count is widened through uint to the ulong that the bulk call takes. For example, a
            // count of 100 becomes 100UL.
            ulong bytesRead = (ulong)(uint)count;
            // The bulk read fills this scratch array from index 0. Its contents are then copied
            // into buffer starting at offset.
            byte[] tempBuffer = new byte[bytesRead];

            if (m_didChannelOpen == true)
            {
                // A zero-byte request returns at once without touching the device.
                if (bytesRead == 0)
                    return 0;

                // On success, bytesRead holds the count left by ReadBulk, and that value is what the
                // method returns.
                bool result = USBCompStreamsInterface.ReadBulk(tempBuffer, ref bytesRead);
                
                if (!result)
                {
                    return (-1);
                }

                // All count elements of the scratch array are copied into buffer starting at
                // offset, so buffer must hold at least offset + count elements. For example,
                // offset 10 and count 4 write buffer[10] through buffer[13].
                for (int i = 0; i < tempBuffer.Length; i++)
                    buffer[i + offset] = tempBuffer[i];
                
                return ((int)bytesRead);
            }
            
            // A channel that is not open reads as 0 bytes, not -1.
            return 0;
        }

        /// <summary>
        /// This method performs a write on the stream to the specified buffer from the specified offset of
        /// the buffer, and for the specified number of bytes.
        /// </summary>
        /// <param name="buffer">The buffer to write</param>
        /// <param name="offset">The offset of the buffer to start the write from</param>
        /// <param name="count">The number of bytes to write</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] tempBuffer = new byte[count];

            // The count bytes starting at offset are copied out before the open check, so buffer
            // must hold offset + count elements. For example, offset 2 and count 3 send buffer[2],
            // buffer[3] and buffer[4].
            for (int i = 0; i < tempBuffer.Length; i++)
                tempBuffer[i] = buffer[i + offset];

            // If the channel is not open, the copied data is dropped without an error.
            if (m_didChannelOpen == true)
            {
                ulong bytesToWrite = (ulong)count;
                // WriteBulk receives the full count through a ref argument. Only its boolean
                // result is examined afterwards.
                bool res = USBCompStreamsInterface.WriteBulk(tempBuffer, ref bytesToWrite);                
                
                // A failed bulk write is raised as a ConnectionException carrying the address,
                // whereas reads report failure by returning -1.
                if (!res)
                    throw new ConnectionException("CompositeStreams.WriteBulk(): " + m_address);

                // Every successful write blocks the calling thread for 500 ms before returning, so
                // n writes take at least n × 0.5 seconds.
                System.Threading.Thread.Sleep(500);
            }

        }
        
        /// <summary>
        /// This overrides the flush method in the base class.  Since the underlying CompositeStreams
        /// class doesn't support Flush, it's a No-OP on this method.
        /// </summary>
        public override void Flush()
        {
            // Just a no-op for this method
        }
        
        /// <summary>
        /// This is a No-OP.  It can never seek, so it just returns 0.
        /// </summary>
        /// <param name="offset">The offset to seek to</param>
        /// <param name="origin">The starting point to seek from</param>
        /// <returns>0</returns>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return 0;
        }

        /// <summary>
        /// This is a No-OP.  It can never be set, so it just returns.
        /// </summary>
        /// <param name="value">The number of bytes from the beginning of the stream to set this stream to</param>
        public override void SetLength(long value)
        {
            // Just a no-op for this method
        }
    }
}

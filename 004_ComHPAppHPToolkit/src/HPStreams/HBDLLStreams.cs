/*
 * Serves a device's XML description as a read-only in-memory stream. The constructor has
 * HBCDLLStreamsInterface fill a StringBuilder for the given XML file and device address, encodes
 * the text as UTF-8, and wraps the bytes in a non-writable MemoryStream. Every HPStream member
 * then forwards to that MemoryStream. m_memoryOpen records whether Close has run, so the
 * single-byte Read can return -1 afterwards.
 */
using System;
using System.IO;
using System.Text;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPStreams
{
    /// <summary>
    /// This class provides a MemoryStream holding the XML data obtained for a device
    /// and makes it available to back-end processes.
    /// </summary>
    public class HBDLLStreams : HPStream
    {
        /// <summary>
        /// This provides memory stream for storing byte stream.
        /// </summary>
        protected MemoryStream m_memoryStream;
        /// <summary>
        /// This gets document status as to whether it is open or not
        /// </summary>
        protected bool m_memoryOpen;

        /// <summary>
        /// This instantiates the HBDLLStreams with the given device address. The format of the address is, hb_250351->001122334455
        /// where hb_250351 is device model number and 001122334455 is the printer MAC address.
        /// </summary>
        /// <param name="deviceAddress">The address of the device. format : hb_250351->001122334455
        /// Where hb_250351 is device model number and 001122334455 is mac address</param>
        /// <param name="xmlFileName">The xml file name</param>
        public HBDLLStreams(string deviceAddress, string xmlFileName)
            : base(deviceAddress)
        {
            // The builder starts empty with a capacity of 4096 characters. Its final text becomes
            // the fixed byte array behind the MemoryStream, so an empty result gives a stream of
            // Length 0 whose first read returns 0 bytes.
            StringBuilder xmlStringBuffer = new StringBuilder(null, 4096);

            // This returns the xml string for the device.
            HBCDLLStreamsInterface.UpdateXMLData(xmlFileName, deviceAddress, xmlStringBuffer);

            // Encoding the xml data and store them into memory stream.
            byte[] xmlByteData = Encoding.UTF8.GetBytes(xmlStringBuffer.ToString());


            // Create memory stream.
            m_memoryStream = new MemoryStream(xmlByteData, false);

            // The MemoryStream was constructed with writable set to false, so its content can
            // neither grow nor change. Write and SetLength throw NotSupportedException, and
            // CanWrite reports false.
            m_memoryOpen = true;
        }

        /// <summary>
        /// Closes the memory stream.
        /// </summary>
        public override void Close()
        {
            // Closing disposes the MemoryStream. Afterwards, forwarding members such as Read(buf,
            // offset, count), Length and Seek throw ObjectDisposedException.
            m_memoryStream.Close();

            // Cleared so that the single-byte Read returns -1 after Close instead of reaching the
            // disposed stream.
            m_memoryOpen = false;

            base.Close();
        }

        /// <summary>
        /// This overrides the base Read method to read the next byte in the stream.
        /// </summary>
        /// <returns>Returns the byte read as an int, or -1 if no byte was read</returns>
        public override int Read()
        {
            int byteRead = -1;
            if (m_memoryOpen == true)
            {
                byte[] oneByte = new byte[1];

                // A one-byte read returns 0 at the end of the data, and the branch below turns
                // that into -1. Otherwise the byte is returned; for example, a leading '<' of the
                // XML gives 60.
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
        /// This overrides the base read method, performs a read on the stream 
        /// and returns the number of bytes read.
        /// </summary>
        /// <param name="buf">The buffer to be read into</param>
        /// <returns>The number of bytes read</returns>
        public override int Read(byte[] buf)
        {
            // Fills the buffer from index 0 up to buf.Length bytes. A null buf fails on buf.Length
            // before the MemoryStream is reached.
            return Read(buf, 0, buf.Length);
        }

        /// <summary>
        /// This overrides the base read method, performs a read on the stream 
        /// with the specified beginning offset of the buffer, and the specified number of bytes 
        /// to read.  This method returns the number of bytes read.
        /// </summary>
        /// <param name="buf">The buffer to be read into</param>
        /// <param name="offset">The byte offset in buffer to begin the read operation</param>
        /// <param name="count">The number of bytes to read</param>
        /// <returns>The number of bytes read</returns>
        /// <exception>ArgumentNullException, ArgumentOutOfRangeException, IOException</exception>
        public override int Read(byte[] buf, int offset, int count)
        {
            // MemoryStream copies the smaller of count and the bytes remaining, then advances
            // Position. For example, with 10 bytes left, a request for 4096 returns 10 and the
            // next call returns 0.
            return m_memoryStream.Read(buf, offset, count);
        }

        /// <summary>
        /// This overrides the base write method, performs a write on the stream 
        /// </summary>
        /// <param name="buf">The byte buffer to write to the stream</param>
        /// <param name="offset">The offset of the buffer to start the write from</param>
        /// <param name="count">The number of bytes to write</param>
        public override void Write(byte[] buf, int offset, int count)
        {
            // This always fails on this stream, because the MemoryStream was created non-writable.
            m_memoryStream.Write(buf, offset, count);
        }

        /// <summary>
        /// This overrides the base CanRead method.
        /// </summary>
        /// <returns>The read status of underlying MemoryStream</returns>
        public override bool CanRead
        {

            get
            {
                // Becomes false once Close has disposed the MemoryStream.
                return m_memoryStream.CanRead;
            }

        }


        /// <summary>
        /// This overrides the base CanWrite method.
        /// </summary>
        /// <returns>The write status of underlying MemoryStream</returns>
        public override bool CanWrite
        {
            get
            {
                // Always false here, since the bytes were wrapped as non-writable.
                return m_memoryStream.CanWrite;
            }
        }


        /// <summary>
        /// This overrides the base CanSeek method.  
        /// </summary>
        /// <returns>The seek status of underlying MemoryStream</returns>
        public override bool CanSeek
        {
            get
            {
                // True until Close, because a MemoryStream over an array supports seeking.
                return m_memoryStream.CanSeek;
            }
        }

        /// <summary>
        /// The length of underlying MemoryStream
        /// </summary>
        public override long Length
        {

            get
            {
                // Counts UTF-8 bytes, not characters. For example, an 'é' in the XML adds 2.
                return m_memoryStream.Length;
            }
        }

        /// <summary>
        /// This gets and sets the position of the memory stream.
        /// </summary>
        public override long Position
        {
            get
            {
                return m_memoryStream.Position;
            }

            set
            {
                // MemoryStream rejects a negative value with ArgumentOutOfRangeException. A
                // position past Length is accepted, and later reads then return 0.
                if (m_memoryStream.Position >= 0)
                {
                    m_memoryStream.Position = value;
                }
            }
        }

        /// <summary>
        /// Flush all buffers related to Underlying memory stream.
        /// </summary>
        public override void Flush()
        {
            // There is nothing to write out for a MemoryStream.
            m_memoryStream.Flush();
        }

        /// <summary>
        /// This method allows to seek from the beginning of the stream or relative to 
        /// the beginning or end.  This method returns the actual offset after seek occurs.
        /// </summary>
        /// <param name="offset">The number of bytes to seek from the beginning, current position, or end of the stream</param>
        /// <param name="origin">SeekOrigin for offset</param>
        /// <returns>The actual Offset from the beginning of the stream</returns>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            // Seeking past the end is allowed, while seeking before the start throws IOException.
            // For example, Seek(-5, SeekOrigin.End) on 100 bytes returns 95.
            return m_memoryStream.Seek(offset, origin);
        }

        /// <summary>
        /// This method allows you to set the size of the stream, either to increase or decrease it's Length.
        /// </summary>
        /// <param name="value">The Length in bytes to set this stream to</param>
        public override void SetLength(long value)
        {
            // Throws NotSupportedException because the MemoryStream is not writable.
            m_memoryStream.SetLength(value);
        }
    }
}

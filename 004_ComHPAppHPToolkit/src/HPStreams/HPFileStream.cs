/*
 * Exposes a file on disk as an HPStream by forwarding every member to a FileStream opened
 * read-only. The constructor opens the file at once, so a missing or locked path throws there.
 * m_fileOpen records whether Close has run, so the single-byte Read stops using the disposed
 * FileStream.
 */
using System.IO;
using System.Security.Permissions;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// The HPFileStream class provides method access to HPStream from a file provided
	/// by the file system
	/// </summary>
	public class HPFileStream : HPStream
	{
		/// <summary>
		/// Standard FileStream containing access to the file
		/// </summary>
		protected FileStream m_fileStream;
		/// <summary>
		/// Flag to indicate whether this file is available
		/// </summary>
		protected bool m_fileOpen;

        /// <summary>
		///  This instantiates the HPFileStream with the given path.
        /// </summary>
        /// <param name="path">The path to the file, ex: "c:\Program Files\HP\Device ToolKit\PS1200.hcff"</param>
        /// <exception>Stream exceptions</exception>
        public HPFileStream(string path)
			:base(path)
		{
            // FileMode.Open requires the file to exist and throws FileNotFoundException otherwise.
            // FileAccess.Read makes the stream read-only, and FileShare.Read lets other handles
            // read but not write while this one is open.
            m_fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			  
			m_fileOpen=true;
		}

		/// <summary>
		/// This overrides the base Close method to close it's underlying stream as well as update state info
		/// </summary>
		public override void Close()
		{
			// This disposes the FileStream. Afterwards, forwarding members such as Read(buf,
			// offset, count), Length and Seek throw ObjectDisposedException.
			m_fileStream.Close();

			// Makes the single-byte Read return -1 after Close.
			m_fileOpen = false;
			
			base.Close();
		}

	    /// <summary>
	    /// This overrides the base Read method to read the next byte in the file
	    /// </summary>
	    /// <returns>The byte read as an int, or -1 if no byte was read</returns>
	    public override int Read()
	    {
		    int byteRead = -1;

		    if (m_fileOpen == true)
		    {
		        byte[] oneByte = new byte[1];

		        // At end of file the one-byte read returns 0, which the branch below maps to -1.
		        // Otherwise the byte is returned as an int in the range 0 to 255.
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
	    /// <param name="buf">The byte buffer to read the data into</param>
	    /// <returns> The number of bytes read</returns>
	    public override int Read(byte[] buf)
	    {
		    // Fills the buffer from index 0. A null buf throws on buf.Length.
		    return Read(buf,0,buf.Length);
	    }

	    /// <summary>
	    /// This polymorphic method performs a read on the stream with the specified beginning offset of the buffer
	    /// and the specified number of bytes to read.
	    /// This method returns the number of bytes read.
	    /// </summary>
	    /// <param name="buf">The buffer to be read into</param>
	    /// <param name="offset">The byte offset in buffer to begin the read operation</param>
	    /// <param name="count">The number of bytes to read</param>
	    /// <returns>The number of bytes read</returns>
	    public override int Read(byte[] buf, int offset, int count)
	    {
		    // May return fewer bytes than count, and returns 0 only at end of file. Callers that
		    // need exactly count bytes must loop.
		    return m_fileStream.Read(buf,offset,count);
	    }

	    /// <summary>
	    /// This method performs a write on the stream to the specified buffer from the specified offset of
	    /// the buffer, and for the specified number of bytes.
	    /// </summary>
	    /// <param name="buf">The buffer to write</param>
	    /// <param name="offset">The offset of the buffer to start the write from</param>
	    /// <param name="count">The number of bytes to write</param>
	    public override void Write(byte[] buf, int offset, int count)
	    {
		    // Always throws NotSupportedException here, because the file was opened with
		    // FileAccess.Read.
		    m_fileStream.Write(buf,offset,count);
	    }

	    /// <summary>
	    /// This overrides the CanRead method to return the underlying FileStream CanRead property
	    /// </summary>
	    public override bool CanRead
	    {
		    get
		    {
			    return m_fileStream.CanRead;
		    }
	    }

	    /// <summary>
	    /// This overrides the CanWrite methodto return the underlying FileStream CanWrite property
	    /// </summary>
	    public override bool CanWrite
	    {
		    get
		    {
			    // False for this class, since the file is opened read-only.
			    return m_fileStream.CanWrite;
		    }
	    }

	    /// <summary>
	    /// This overrides the CanSeek method to return the underlying FileStream CanSeek property
	    /// </summary>
	    public override bool CanSeek
	    {
		    get
		    {
			    return m_fileStream.CanSeek;
		    }
	    }
	
	    /// <summary>
	    /// This overrides the length method to return the Length of the underlying FileStream
	    /// </summary>
	    public override long Length
	    {
		    get
		    {
			    return m_fileStream.Length;
		    }
	    }

	    /// <summary>
	    /// This gets and sets the position of the file stream.
	    /// </summary>
	    public override long Position
	    {
		    get
		    {
			    return m_fileStream.Position;
		    }

		    set
		    {
			    // FileStream rejects a negative value with ArgumentOutOfRangeException. A value
			    // past Length is accepted, and later reads then return 0.
			    if (m_fileStream.Position >= 0)
			    {
				    m_fileStream.Position = value;
			    }
		    }
	    }

	    /// <summary>
	    /// This overrides the flush method to flush the underlying FileStream.
	    /// </summary>
	    public override void Flush()
	    {
		    // Nothing is pending to write, since the stream is read-only.
		    m_fileStream.Flush();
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
		    // Seeking before the start throws IOException. For example, Seek(-10, SeekOrigin.End)
		    // on a 1000-byte file returns 990.
		    return m_fileStream.Seek(offset,origin);
	    }

	    /// <summary>
	    /// This method allows you to set the size of the stream, either to increase or decrease it's Length.
	    /// </summary>
	    /// <param name="value">The Length in bytes to set this stream to</param>
	    public override void SetLength(long value)
	    {
		    // Throws NotSupportedException because the stream was opened without write access.
		    m_fileStream.SetLength(value);
	    }
	}
}

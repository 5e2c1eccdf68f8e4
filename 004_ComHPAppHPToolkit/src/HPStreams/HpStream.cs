using System.IO;

namespace Com.HP.App.HPToolkit.HPStreams
{
    /// <summary>
    ///  HPStream is an abstract class which inherits the Stream std lib class.
    /// </summary>
    public abstract class HPStream : Stream
    {
        public string m_address;

        public HPStream(string address)
        {
            m_address = address;
        }

        /// <summary>
        /// Supports reading a single byte at a time.
        /// </summary>
        public abstract int Read();

        /// <summary>
        /// Supports taking in bulk.
        /// </summary>
        public abstract int Read(byte[] buf);
    }
}

using System;
using System.Runtime.InteropServices;

namespace Com.HP.App.HPToolkit.HPStreams
{
    public struct IStreamsInterface_ErrorConstants
    {
        //DOT4_ErrorEvent status  - Non error event constant, used as default
        public static readonly string Non_Error_Event = "01";
    }
    //
    // Wrapper for the HP Streams framework DLL.  This provides a managed interface
    // to the HP Streams framework, which supports both read and write operations on
    // a device.
    //
    public class Dot4StreamsInterface
    {
        /// <summary>
        /// No handle is returned or passed. Later Read, Write, Available and Close calls act on
        /// whatever connection the native library currently holds.
        /// </summary>
        [DllImport ("d4channel", EntryPoint = "OpenConnection")]
        public static extern bool OpenConnection (string address, int port, string serviceName, bool stream);

        [DllImport ("d4channel", EntryPoint = "Close")]
        public static extern bool Close ();

        /// <summary>
        /// size is in-out: it goes in as the byte count and comes back as the count actually
        /// transferred. bytes must hold at least size bytes.
        /// </summary>
        [DllImport ("d4channel", EntryPoint = "Read")]
        public static extern bool Read (byte[] bytes, ref ulong size);

        [DllImport ("d4channel", EntryPoint = "Write")]
        public static extern bool Write (byte[] bytes, ref ulong size);

        [DllImport ("d4channel", EntryPoint = "Available")]
        public static extern ulong Available ();

        [DllImport ("d4channel", EntryPoint = "SetTimeout")]
        public static extern void SetTimeout (ulong timeout);
        //Constructor
        public Dot4StreamsInterface ()
        {
            // All entry points are static, so creating an instance only prints this message.
            Console.WriteLine ("StreamInterface constructor: initializing...");
        }
    }
}

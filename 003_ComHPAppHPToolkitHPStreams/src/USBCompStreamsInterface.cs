using System;
using System.Runtime.InteropServices;

namespace Com.HP.App.HPToolkit.HPStreams
{
    //
    // Wrapper for the HP Streams framework DLL.  This provides a managed interface
    // to the HP Streams framework, which supports both read and write operations on
    // a device.
    //
    public class USBCompStreamsInterface
    {
        /// <summary>
        /// No handle is kept, so every call below acts on the single bulk channel held inside the
        /// native library.
        /// </summary>
        [DllImport ("FXCompChannel", EntryPoint = "OpenBulk")]
        public static extern bool OpenBulk (string port);

        [DllImport ("FXCompChannel", EntryPoint = "CloseBulk")]
        public static extern bool CloseBulk ();

        /// <summary>
        /// size is in-out: it is the requested count on entry and the transferred count on return.
        /// The array must be at least that long.
        /// </summary>
        [DllImport ("FXCompChannel", EntryPoint = "ReadBulk")]
        public static extern bool ReadBulk (byte[] bytes, ref ulong size);

        [DllImport ("FXCompChannel", EntryPoint = "WriteBulk")]
        public static extern bool WriteBulk (byte[] bytes, ref ulong size);

        [DllImport ("FXCompChannel", EntryPoint = "BytesAvailable")]
        public static extern ulong BytesAvailable ();

        /// <summary>
        /// Call this after a false return to get the native reason.
        /// </summary>
        [DllImport ("FXCompChannel", EntryPoint = "GetLastStatus")]
        public static extern ulong GetLastStatus ();

        [DllImport ("FXCompChannel", EntryPoint = "GetTimeout")]
        public static extern ulong GetTimeout ();

        [DllImport ("FXCompChannel", EntryPoint = "SetTimeout")]
        public static extern void SetTimeout (ulong timeout);
        //Constructor
        public USBCompStreamsInterface()
        {
            // Members are static, so this constructor only logs.
            Console.WriteLine("CompositeStreamInterface constructor: initializing...");
        }
    }
}

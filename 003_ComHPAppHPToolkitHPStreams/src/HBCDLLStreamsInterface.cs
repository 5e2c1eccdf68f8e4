/*
 * Declares static P/Invoke entry points into hppatusg01.dll that refresh XML data for a named port
 * and report whether that port's device is connected.
 */
#define TRACE
using System.Runtime.InteropServices;
using System.Text;

namespace Com.HP.App.HPToolkit.HPStreams
{
    //
    // Wrapper for hppatusg01.dll. Provides a managed interface
    // to the Port service DLL on Windows.
    //
    public class HBCDLLStreamsInterface
    {
        /// <summary>
        /// Native code writes its result into the StringBuilder, so its capacity must be set large
        /// enough before the call.
        /// </summary>
        [DllImport("hppatusg01.dll", CharSet = CharSet.Auto, EntryPoint = "UpdateXMLData")]
        public static extern long UpdateXMLData 
        ([MarshalAs(UnmanagedType.LPTStr)]string pXMLFileName, 
         [MarshalAs(UnmanagedType.LPTStr)]string pPortName, 
         [MarshalAs(UnmanagedType.LPTStr)] StringBuilder  pXMLBuffer);

        /// <summary>
        /// The native status code comes back unchanged, and callers must interpret it.
        /// </summary>
        [DllImport("hppatusg01.dll", EntryPoint = "IsDeviceConnected")]
        public static extern long IsDeviceConnected([MarshalAs(UnmanagedType.LPTStr)]string pPortName);

    }
}

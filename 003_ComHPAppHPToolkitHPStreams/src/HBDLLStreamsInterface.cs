#define TRACE
using System;
using System.Text;
using UtXMLData;

namespace Com.HP.App.HPToolkit.HPStreams
{
    //
    // Wrapper for the UtXMLData routines of the hppatusg library. Provides a managed interface
    // to the Port service on Windows.
    //
    public class HBDLLStreamsInterface
    {
        //Constructor
        public HBDLLStreamsInterface()
        {
            Console.WriteLine("HBDLLStreamInterface constructor: initializing...");
        }

        /// <summary>
        /// The native library fills xmlBuffer in place, and its status code is passed back
        /// unchanged. Size the buffer's capacity before calling.
        /// </summary>
        public static long UpdateXMLData(string xmlFileName, string deviceAddress, StringBuilder xmlBuffer)
        {
            long rConnStatus = UtXMLDataClass.UpdateXMLData(xmlFileName, deviceAddress, xmlBuffer);
            return rConnStatus;
        }

        /// <summary>
        /// The status comes straight from UtXMLDataClass, and no mapping to connected or not
        /// connected is done here.
        /// </summary>
        public static long IsDeviceConnected(string deviceAddress)
        {
            long rConnStatus = UtXMLDataClass.IsDeviceConnected(deviceAddress);
            return rConnStatus;
        }
    }
}

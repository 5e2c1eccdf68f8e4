/*
 * Stand-in for the UtXMLData assembly of the port service, which is not available here. Both
 * calls hand on to the port-service library hppatusg01 (whose native stand-in is in
 * stubs/native) and return its status unchanged.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace UtXMLData
{
	public class UtXMLDataClass
	{
		[DllImport("hppatusg01", EntryPoint = "UpdateXMLData")]
		private static extern long NativeUpdateXMLData(string xmlFileName, string portName, StringBuilder xmlBuffer);

		[DllImport("hppatusg01", EntryPoint = "IsDeviceConnected")]
		private static extern long NativeIsDeviceConnected(string portName);

		public static long UpdateXMLData(string xmlFileName, string deviceAddress, StringBuilder xmlBuffer)
		{
			return NativeUpdateXMLData(xmlFileName, deviceAddress, xmlBuffer);
		}

		public static long IsDeviceConnected(string deviceAddress)
		{
			return NativeIsDeviceConnected(deviceAddress);
		}
	}
}

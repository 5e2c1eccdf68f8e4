using System;
using System.Threading;
using Com.HP.App.HPTools;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.HPToolkit.Example
{
	/// <summary>
	/// Finds the model of a product id, builds its ClientDevice on the given address and port and
	/// prints the model name, serial number and firmware date code. With "watch" it then asks the
	/// device for its ProductInformation every few seconds and reports when it goes offline and
	/// comes back.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: ToolkitExample <product id> <address> <port> [NETWORK|FILE|USB|COMPOSITE|HBDLL] [watch]");
				return 1;
			}

			string productsDirectory = (string)Preferences.GetValue("ProductsDirectory");
			ModelFinder finder = new ModelFinder(productsDirectory);
			DriverListModel model = finder[args[0]];
			if (model == null)
			{
				Console.WriteLine("Unknown product id: {0}", args[0]);
				return 1;
			}

			string connection = args.Length > 3 ? args[3] : "NETWORK";
			int port = Int32.Parse(args[2]);
			string portName = model.name + "_" + args[1] + "_" + port;
			ClientDevice device = new ClientDevice(model, portName, args[1], port, null, String.Empty,
				productsDirectory, connection, finder.Parents, null);

			Console.WriteLine("Model: {0}", device.Model);
			Console.WriteLine("Serial number: {0}", device.ProductSerialNumber);
			Console.WriteLine("Firmware date code: {0}", device.FirmwareDatecode);

			if (args.Length > 4 && args[4].Equals("watch"))
			{
				DynamicData data = (DynamicData)device["DynamicDeviceXML"];
				data.DeviceDisconnected += delegate { Console.WriteLine("DeviceDisconnected"); };
				data.DeviceConnected += delegate { Console.WriteLine("DeviceConnected"); };
				while (true)
				{
					string error;
					ProductInformation info = (ProductInformation)data.GetDynamicObject("ProductInformation", -1, out error);
					Console.WriteLine("ProductInformation: {0}", info != null ? info.ProductName : "error " + error);
					Thread.Sleep(3000);
				}
			}

			device.CleanUp();
			return 0;
		}
	}
}

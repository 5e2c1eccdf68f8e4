/*
 * Gives a device's model name, serial number, firmware date code, MAC address and IPv6 addresses,
 * caching each one in a field after first use. Serial number and date code are read first from the
 * persistence store, keyed by the device's port name. If the store has nothing, they come from a
 * ProductInformation object fetched from the device's dynamic XML, and a fetched value is written
 * back to the store. The three Retrieve methods share _productInformation and _infoRetrieved, so
 * whichever runs first fetches the object and later calls reuse it. MAC and IPv6 values are only
 * read from and written to the store.
 */
using System;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using System.Text;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// This class is used to retrieve more specific model information from the device.
	/// </summary>
	public class ModelInfoRetriever
	{
		//common to every device!
		public readonly string DeviceModel = "Model";

		protected ClientDevice _device;
		protected ProductInformation _productInformation;
		/// <summary>
		/// Becomes true once _productInformation has been fetched successfully; later serial-number
		/// and date-code retrievals then skip the device query.
		/// </summary>
		protected bool _infoRetrieved;
		protected string _modelName;
		protected string _macAddress;
		protected string[] _ipv6Addresses;
		protected string _serialNumber;
		protected string _fwDateCode;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">ClientDevice</param>
		public ModelInfoRetriever(ClientDevice device)
		{
			_device = device;
		}

		protected string RetrieveModelName()
		{
			//retrieve the more specific model name from the device
			Boolean useDeviceModel = (Boolean)_device["useDeviceModel"];

			// The device's useDeviceModel flag gates every query; when it is false, null is
			// returned and callers fall back to other values.
			if (useDeviceModel)
			{
				try
				{
					// Unlike the other Retrieve methods, this one queries the device every time
					// without checking _infoRetrieved; only the ModelName cache prevents repeats.
					DynamicData infoXML = (DynamicData)_device["DynamicDeviceXML"];

					string error;
					_productInformation = (ProductInformation)infoXML.GetDynamicObject("ProductInformation", -1, out error);

					// A non-null error or a null object counts as failure, and the method then
					// returns null; the other Retrieve methods then query the device again.
					_infoRetrieved = (error == null && _productInformation != null);
					if (_infoRetrieved) 
					{
						return _productInformation.ProductName;
					}
					else
						DebugOutput.WriteLine("Could not retrieve model name from device.", (int)LoggingLevel.ERROR);
				}
				catch(Exception e)
				{
					DebugOutput.WriteLine("Could not retrieve model name from device: {0}", (int)LoggingLevel.ERROR, e.Message);
				}
			}
			return null;
		}

		protected string RetrieveSerialNumber()
		{
			Boolean useDeviceModel = (Boolean)_device["useDeviceModel"];

			if (useDeviceModel)
			{
				try 
				{
					// Reuses the object fetched by an earlier Retrieve call instead of querying
					// the device again.
					if (_infoRetrieved == true) {
						return _productInformation.ProductSerialNumber;
					} 
					else {
						DynamicData infoXML = (DynamicData)_device["DynamicDeviceXML"];

						string error;
						_productInformation = (ProductInformation)infoXML.GetDynamicObject("ProductInformation", -1, out error);

						if (error == null && _productInformation != null) {
							_infoRetrieved = true;
							return _productInformation.ProductSerialNumber;
						}
						else
							DebugOutput.WriteLine("Could not retrieve serial number from device.", (int)LoggingLevel.ERROR);
					}
				}
				catch(Exception e)
				{
					DebugOutput.WriteLine("Could not retrieve serial number from device: {0}", (int)LoggingLevel.ERROR, e.Message);
				}
			}
			return null;
		}

		protected string RetrieveFWDateCode()
		{
			Boolean useDeviceModel = (Boolean)_device["useDeviceModel"];

			if (useDeviceModel)
			{
				try 
				{
					if (_infoRetrieved == true) {
						return _productInformation.FirmwareDatecode;
					} 
					else {
						DynamicData infoXML = (DynamicData)_device["DynamicDeviceXML"];

						string error;
						_productInformation = (ProductInformation)infoXML.GetDynamicObject("ProductInformation", -1, out error);

						if (error == null && _productInformation != null) {
							_infoRetrieved = true;
							return _productInformation.FirmwareDatecode;
						}
						else
							DebugOutput.WriteLine("Could not retrieve FW Date code from device.", (int)LoggingLevel.ERROR);
					}
				}
				catch(Exception e)
				{
					DebugOutput.WriteLine("Could not retrieve FW Date code from device: {0}", (int)LoggingLevel.ERROR, e.Message);
				}
			}
			return null;
		}
		#region accessors
		/// <summary>
		/// Gets the model name of the device
		/// </summary>
		public string ModelName
		{
			get
			{
				// Only a name supplied by the device is cached; fallback names are returned
				// without caching, so each read retries the device.
				if (_modelName == null)
				{
					string modelStr = RetrieveModelName();

					if (modelStr == null) {
						// we failed to retrieve a more specific model name from the device
						// so retrieve the more general model name
						string modelText = (string)_device["modelText"];
						// Fallback order is the device's modelText entry, then its generic Model
						// entry.
						if (modelText != null)
							return modelText;
						else
							return (string)_device[DeviceModel];
					}
					else
						_modelName = modelStr;
				}
				return _modelName;
			}
		}


		public string[] IPv6Addresses
		{
			get
			{

				// A null result from the store is not cached, so the store is read again on the
				// next get.
				if (_ipv6Addresses == null)
				{
					PersistedString ipv6Store = (PersistedString)PersistenceManager.GetObject(
						_device.PortName,
						"IPv6Addresses"
						);

					if(ipv6Store != null)
						_ipv6Addresses = ipv6Store.StringValue.Split(' ');

				}
				return _ipv6Addresses;
			}

			set	{
				_ipv6Addresses = value;

				// Assigning null stores an empty string, so a later read from the store splits it
				// into a single empty entry rather than null.
				PersistedString ipv6Store = new PersistedString(ConvertIPv6AddressesToString(value));
				PersistenceManager.SetObject(
					_device.PortName,
					"IPv6Addresses",
					ipv6Store
					);
			}
		}

		private string ConvertIPv6AddressesToString(string[] addrs)
		{
			// The counter keeps a separator off the last address, e.g. [a, b, c] becomes "a b c".
			int i = 0;
			StringBuilder sb = new StringBuilder();
			if(addrs != null)
			{
				foreach(string str in addrs)
				{
					i++;
					sb.Append(str);
					if(i < addrs.Length)
						sb.Append(' ');
				}
			}	

			return sb.ToString();
		}
		/// <summary>
		/// Get/Set the MAC Address
		/// </summary>
		public string MacAddress
		{
			get
			{
				if (_macAddress == null)
				{
					PersistedString macStore = (PersistedString)PersistenceManager.GetObject(
						_device.PortName,
						"MACAddress"
						);

					if(macStore != null)
						_macAddress = macStore.StringValue;
				}
				return _macAddress;
			}

			set
			{
				_macAddress = value;

				// Every set writes the store under the port name, so the value is also seen by
				// later instances for the same port.
				PersistedString macStore = new PersistedString(value);
				PersistenceManager.SetObject(
					_device.PortName,
					"MACAddress",
					macStore
					);
			}
		}

		/// <summary>
		/// Gets the Model Serial number from the device.
		/// </summary>
		public string ProductSerialNumber
		{
			get
			{
				if (_serialNumber == null)
				{
					PersistedString snStore = (PersistedString)PersistenceManager.GetObject(
						_device.PortName,
						"ProductSerialNumber"
						);

					// The store is checked before the device, so a persisted value takes
					// precedence over a live query.
					if (snStore != null) {
						_serialNumber = snStore.StringValue;
					}
					else
					{
						_serialNumber = RetrieveSerialNumber();
						// Only a real value is persisted; on failure, eight # characters are
						// cached in the field but not stored, so this instance stops asking while
						// a new instance queries again.
						if (_serialNumber != null)
						{
							snStore = new PersistedString(_serialNumber);
							PersistenceManager.SetObject(
								_device.PortName,
								"ProductSerialNumber",
								snStore
								);
						}
						else // failed to retrieve the serial number
							_serialNumber = "########";
					}
				}
				return _serialNumber;
			}
		}

		/// <summary>
		/// Gets the Firmware date code from the device
		/// </summary>
		public string FirmwareDatecode
		{
			get
			{
				if (_fwDateCode == null)
				{
					PersistedString fwDateCodeStore = (PersistedString)PersistenceManager.GetObject(
						_device.PortName,
						"FirmwareDatecode"
						);

					if (fwDateCodeStore != null) {
						_fwDateCode = fwDateCodeStore.StringValue;
					}
					else
					{
						_fwDateCode = RetrieveFWDateCode();
						// The same rule as the serial number applies: persist a real date code,
						// and cache the # placeholder only in memory.
						if (_fwDateCode != null)
						{
							fwDateCodeStore = new PersistedString(_fwDateCode);
							PersistenceManager.SetObject(
								_device.PortName,
								"FirmwareDatecode",
								fwDateCodeStore
								);
						}
						else // failed to retrieve the fw date code
							_fwDateCode = "########";
					}
				}
				return _fwDateCode;
			}
		}
		#endregion
	}
}

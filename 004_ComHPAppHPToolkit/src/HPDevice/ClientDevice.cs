/*
 * Represents one printer as seen from the client side, on top of the keyed store that Device
 * provides through this[key], BaseGet and BaseSet. The constructor creates a ModelInfoRetriever
 * and then runs DiscoverDevice; the MAC address is copied onto the retriever only when discovery
 * succeeds. Most properties either read keyed entries such as "Connection", "DynamicDeviceXML" and
 * "HTTPStreams", or pass through to the retriever. DeviceIdentifier is worked out on first read
 * and cached, and RefreshDeviceID can overwrite that cache. CleanUp shuts down every stored
 * IDeviceObject and then empties the store.
 */
using System;
using System.Collections;
using System.Text;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPProxy;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPTools.HPDebug;
namespace Com.HP.App.HPToolkit.HPDevice
{
	public class ClientDevice: Device
	{
		protected Device _device;
		protected ArrayList _friendlyNames;
		protected string _clientName;
		protected string _portName;
		protected string _ipv6Addresses;
		protected ModelInfoRetriever _modelRetriever;
		protected string _deviceID;

		public ClientDevice(DriverListModel devModel, string portName, string devAddress, int devPort, string[] ipv6Addresses, string macAddress, string devDocumentPath, 
			string incomingConnectionType, System.Collections.Specialized.NameValueCollection parents, Hashtable additionalInfo)
			: base(devModel, portName, devAddress, devPort, devDocumentPath, incomingConnectionType, parents, additionalInfo)
		{
			_friendlyNames = new ArrayList();
			_clientName = "localhost";
			_portName = portName;
			
			//Query device to get model information
			_modelRetriever = new ModelInfoRetriever(this);

			// Discovery runs inside the constructor, after _modelRetriever has been assigned. When
			// Discover returns false, the retriever's MacAddress is left as it was.
			DiscoverDevice discoverDevice = new DiscoverDevice(this, m_connectionType, devAddress, ipv6Addresses, macAddress);
			bool discovered = discoverDevice.Discover();
			if (discovered)
			{
				this._modelRetriever.MacAddress = macAddress;
			}
		}
 		
		public void AddFriendlyName(string friendlyName)
		{
			// Duplicates are ignored, so each name is held once, in the order it was first added.
			if (!_friendlyNames.Contains(friendlyName))
			{
				_friendlyNames.Add(friendlyName);
			}
		}

		public void RemoveFriendlyName(string friendlyName)
		{
			if (_friendlyNames.Contains(friendlyName))
			{
				_friendlyNames.Remove(friendlyName);
			}
		}

		/// <summary>
		/// Flag to indicate if device has connected to the HTTPProxy OR 
		/// has established STATUS connection (StatusTable) with HTTPProxy
		/// </summary>
		public bool HasDeviceEstablishedConnection
		{
			get
			{
				// Returns false when there is no retriever or no "DynamicDeviceXML" entry.
				// Otherwise the answer comes from DidDeviceConnect on that entry.
				if (_modelRetriever != null)
				{
					DynamicData dyndata = (DynamicData)this["DynamicDeviceXML"];
					return dyndata != null && dyndata.DidDeviceConnect;
				}
				else
					return false;
			}
		}

		public string DeviceIdentifier
		{
			get 
			{
				// For a "Network" connection the identifier is the hardware address with colons
				// swapped for underscores; "00:1A:2B" becomes "00_1A_2B". If no address can be
				// read, Address is used instead. If there is no DynamicDeviceXML entry, _deviceID
				// stays null, and the next read tries again.
				if (_deviceID == null)
				{
					string connection = (string)this["Connection"];
					if (connection != null && connection.Equals("Network"))
					{
						//we need to obtain HW address:
						DynamicData dyndata = (DynamicData)this["DynamicDeviceXML"];
						if (dyndata != null)
						{
							string id = GetDeviceID(dyndata);
							if (id == null)
								_deviceID = Address;
							else
								_deviceID = id;
						}
					}
					else
						_deviceID = Address;
				}
				return _deviceID;
			}
			set
			{
				_deviceID = value;
			}
		}

		public bool IsNetworkConnected()
		{
			string connection = (string)this["Connection"];
			// Calling Equals on the literal means a missing (null) "Connection" entry gives false
			// rather than an exception.
			if ("Network".Equals(connection))
				return true;
			else
				return false;
		}

		public void RefreshDeviceID()
		{
			DynamicData dyndata = (DynamicData)this["DynamicDeviceXML"];
			if (dyndata != null)
			{
				// This may store null when product information cannot be read. In that case the
				// next DeviceIdentifier read rebuilds the value from scratch.
				_deviceID = GetDeviceID(dyndata);
			}
		}

		private string GetDeviceID(DynamicData dynData)
		{
			string error;
			ProductInformation pinfo = (ProductInformation) dynData.GetDynamicObject("ProductInformation", -1, out error);
			// Returns null when the lookup reports an error or gives no object. Callers treat that
			// null as "use Address".
			if (error == null && pinfo != null)
			{
				StringBuilder did = new StringBuilder(pinfo.HardwareAddress, pinfo.HardwareAddress.Length);
				did.Replace(':', '_');
			    return did.ToString();
			}
			return null;

		}

		/// <summary>
		///  Checks whether the device can be reached, so that no HTTP Proxy packets are sent to 
		///  devices that are in "OFFLINE" mode.
		/// </summary>
		/// <returns></returns>
		public bool IsDeviceConnected()
		{
			// "FILE" devices always count as reachable. "HBDLL" devices are checked by the native
			// interface, where any nonzero result means connected. Every other type gets a HEAD
			// request for alerts.xml through the proxy, and only errConnection counts as offline;
			// any other proxy error still returns true.
			if (m_connectionType.Equals("FILE"))
				return true;
			if (m_connectionType.Equals("HBDLL"))
			{
				if (0 != HBCDLLStreamsInterface.IsDeviceConnected(Address))
					return true;
				else
					return false;
			}
			//else non-file type device, then check
			HttpRequest request=new Com.HP.App.HPToolkit.HPProxy.HttpRequest("/hp/device/alerts.xml", Com.HP.App.HPToolkit.HPProxy.MethodFilter.Head);
			HttpProxy proxy=new HttpProxy();
			ProxyReturnValue result=proxy.ProcessRequest((ConnectionStreams)this["HTTPStreams"], request.Request, -1);
			if (result.GetErrorCode() == ErrorCodesFromProxy.errConnection)
				return false;
			else
				return true;
		}

		public string FriendlyName
		{
			get 
			{
				// Gives back the first name added, or null when the list is empty.
				foreach (string s in _friendlyNames)
					return s;
				return null;
			}
		}

		public ArrayList FriendlyNames
		{
			get { return _friendlyNames; }
		}

		public Device Device
		{
			get { return this; }
		}

		public string Address
		{
			get { return (string)this[DeviceAddress]; }
		}

		/// <summary>
		/// This property sets ALL address references in the device object. 
		/// If discover determines the device has a new address, then call this.
		/// </summary>
		public string SetAddress
		{
			set
			{
				// The HTTPStreams connection is pointed at the new address before the stored
				// DeviceAddress is changed, so later requests and Address agree.
				ConnectionStreams connection = (ConnectionStreams)this["HTTPStreams"];
				connection.SetAddress = value;
				BaseSet(DeviceAddress, value);
			}
		}
		public string PortName
		{
			get { return _portName; }
		}

		public string Port
		{ 
			get { return (string)this[DevicePort]; }
		}

		public string Model
		{
			get { return _modelRetriever.ModelName; }
		}

		public string MacAddress
		{
			get { return _modelRetriever.MacAddress; }
		}

		public string ProductSerialNumber
		{
			get { return _modelRetriever.ProductSerialNumber; }
		}

		public string FirmwareDatecode
		{
			get { return _modelRetriever.FirmwareDatecode; }
		}

		public string ConnectionType
		{
			get { return m_connectionType; }
		}

		public string[] IPv6Addresses
		{
			get { return _modelRetriever.IPv6Addresses; }
		}

		public ModelInfoRetriever ModelInformation
		{
			get
			{
				return _modelRetriever;
			}
		}

		public DriverListModel DriverList
		{
			get { return (DriverListModel)BaseGet(Drivers); }
		}
		
		/// <summary>
		/// Stop DynamicXML thread and supply extensions
		/// </summary>
		public void CleanUp()
		{
			object value;
			IDeviceObject device;

			// An exception from one object's CleanUp is logged and the loop goes on to the
			// remaining keys. BaseClear then removes every entry, whether or not it was an
			// IDeviceObject.
			foreach (string key in BaseGetAllKeys())
			{
				value = this[key];
				device= value as IDeviceObject;
				if (device!=null)
				{
					try
					{
						device.CleanUp();
					}
					catch (Exception e)
					{
						DebugOutput.WriteLine("Exception occurred while removing device {0}: {1}", DebugOutput.VMIN, PortName, e.Message);
					}
				}
			}
			BaseClear();
		}

		public override string ToString()
		{
			StringBuilder device = new StringBuilder();
			device.Append("ClientName=").Append(this._clientName);
					
			if (this != null)
			{
				device.Append(", Model=").Append((string)this[Device.DeviceModel]);
				device.Append(", Address=").Append(this.Address);
				device.Append(", ProductSerialNumber=").Append(this.ProductSerialNumber);
				device.Append("\n\rFriendly names: ");	
				IEnumerator ienum = _friendlyNames.GetEnumerator();
				bool first = true;
				// The first flag puts commas only between names, so "a,b" has no trailing comma.
				while (ienum.MoveNext())
				{					
					string name = (string) ienum.Current;
					if (!first)
						device.Append(",");
					else
						first = false;
					device.Append(name);
				}	
				device.Append("Device contents\r\n").Append(base.ToString());	
			}					
			return device.ToString();
		}
	}
	//class ClientDevice
}
//namespace Com.HP.App.HPToolkit.HPDevice

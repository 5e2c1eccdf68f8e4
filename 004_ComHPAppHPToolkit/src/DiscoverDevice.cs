/*
 * Finds a network device whose stored address may be out of date and points the device object at
 * an address that answers. Discover() tries the device's current address first, then the caller's
 * IPv6 list, then the IPv6 list already held in the device's model information, and finally a MAC
 * lookup through the native SDI functions. Each candidate is written to the device with SetAddress
 * and probed by DidDeviceConnect. That probe fetches the product-information XML and, when a MAC
 * is known, compares the reported hardware address with it. Discover(string) fills the address
 * fields and flags that Connect and the properties read.
 */
using System;
using System.Collections;
using System.Text;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPXML;
using Com.HP.App.HPToolkit.HPStreams;
using System.IO;
using System.Runtime.InteropServices;

namespace Com.HP.App.HPToolkit
{
    public class DiscoverDevice
    {
        /// <summary>
        /// Status codes returned by the native SDI functions. The class compares results with 0 for
        /// success and checks SDI_NO_V6_ADDRESSES by name; no other value is tested.
        /// </summary>
        protected enum SDIERR : int
        {
            SDI_SUCCESS = 0,
            SDI_FALSE = 1,
            SDI_SYNTAX_ERROR = 2,
            SDI_GENERAL_ERROR = 3,
            SDI_NETWORK_ERROR = 4,
            SDI_INVALID_INDEX = 5,
            SDI_INVALID_FILE_PATH = 6,
            SDI_INVALID_LANGUAGE = 7,
            SDI_INVALID_FILTER = 8,
            SDI_INVALID_PRINT_PATH = 9,
            SDI_INVALID_JETDIRECT_COMMUNITY_NAME = 10,
            SDI_INVALID_JETDIRECT_PASSWORD = 11,
            SDI_NOT_CONFIGURED_IP = 12,
            SDI_NOT_CONFIGURED_IPX = 13,
            SDI_NOT_CONFIGURED_BINDERY = 14,
            SDI_NOT_CONFIGURED_NDS = 15,
            SDI_NOT_LOGGED_IN = 16,
            SDI_NOT_ENOUGH_CHAR_SPACE = 17,
            SDI_DISCOVERY_IN_PROGRESS = 18,
            SDI_NO_DISCOVERY_IN_PROGRESS = 19,
            SDI_NO_PRINT_PATH_FOUND = 20,
            SDI_BINDERY_NOT_SUPPORTED = 21,
            SDI_NDS_NOT_SUPPORTED = 22,
            SDI_IPX_NOT_SUPPORTED = 23,
            SDI_IP_NOT_SUPPORTED = 24,
            SDI_NDS_ILLEGAL_CONTEXT = 25,
            SDI_NDS_DUPLICATE_OBJECT = 26,
            SDI_NDS_INSUFFICIENT_RIGHTS = 27,
            SDI_PORT_MONITOR_ERROR = 28,
            SDI_DUPLICATE_PORT_NAME = 29,
            SDI_FUNCTION_NOT_SUPPORTED = 30,
            SDI_INVALID_IP = 31,
            SDI_INVALID_TICKET = 32,
            SDI_NO_V6_ADDRESSES = 33
        }

        /// <summary>
        /// Device being probed: each attempt overwrites its address, and a successful IPv6 attempt
        /// may replace its ModelInformation.IPv6Addresses.
        /// </summary>
        ClientDevice    _theDevice;
        string          _connectionType;
        string          _macAddress;
        /// <summary>
        /// Holds the caller's address until a successful IPv4 MAC lookup overwrites it.
        /// </summary>
        string          _ipv4Address;
        /// <summary>
        /// Starts as the caller's list, which may be null, and is replaced by the space-split list
        /// from a successful IPv6 lookup.
        /// </summary>
        string[]        _ipv6Addresses;
        /// <summary>
        /// Together with the two flags below, cleared at the start of every Discover(string) call.
        /// A successful lookup sets this flag and exactly one of the IPv4 and IPv6 flags.
        /// </summary>
        bool            _isDeviceDiscovered;
        bool            _isDeviceIPv4;
        bool            _isDeviceIPv6;

        /// <summary>
        /// TCP/IP using SDI using MAC and return IP address via handle
        /// </summary>
        [DllImport("hpzjcd01.dll", EntryPoint = "SDI_discoverMAC")]
        protected static extern SDIERR SDI_discoverMAC(
            string                      addr,
            string                      modelFilter,
            IntPtr                      pDiscoveryCallback,
            IntPtr                      pPrivateData);

        /// <summary>
        /// Reports how many devices the last SDI_discoverMAC call found. Discover(string) ignores
        /// this call's status and reads only the count.
        /// </summary>
        [DllImport("hpzjcd01.dll", EntryPoint = "SDI_getNumDiscoveredDevices")]
        protected static extern SDIERR SDI_getNumDiscoveredDevices(
            out Int32   numDevices);

        /// <summary>
        /// SDIERR SDI_getIPAddress( INT  iDeviceIndex,    unique to devices in our network
        ///                          CHAR* addr,           ip-address located in text format 
        ///                          UINT  bufSize,        size of addr should be [16] array size in bytes
        ///                          UINT* sizeCopied);    actual read size of the file   
        /// </summary>
        [DllImport("hpzjcd01.dll", EntryPoint = "SDI_getIPAddress", CharSet = CharSet.Auto)]
        protected static extern SDIERR SDI_getIPAddress(
            Int32                       iDeviceIndex,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder  addr,
            UInt32                      bufSize,
            out UInt32                  sizeCopied);

        /// <summary>
        /// SDIERR SDI_getIPv6Addresses(INT iDeviceIndex, CHAR* addrList, UINT bufSize, UINT* numAddresses, UINT* numCopied);
        /// </summary>
        [DllImport("hpzjcd01.dll", EntryPoint = "SDI_getIPv6Addresses", CharSet = CharSet.Auto)]
        protected static extern SDIERR SDI_getIPv6Addresses(
            Int32                       iDeviceIndex,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder   addrList, 
            UInt32                      bufSize, 
            out UInt32                  numAddresses, 
            out UInt32                  numCopied);

        /// <summary>
        /// Takes the connection type and all addresses from the device itself rather than from the
        /// caller.
        /// </summary>
        public DiscoverDevice(ClientDevice device)
        {
            InitializeVars(device, device.ConnectionType, device.Address, device.IPv6Addresses, device.MacAddress);
        }

        /// <summary>
        /// Constructor that allows IP addresses to try prior to MAC Discovery
        /// </summary>
        public DiscoverDevice(ClientDevice device, string connectionType, string devAddress, string[] ipv6Addresses, string macAddress)
        {
            InitializeVars(device, connectionType, devAddress, ipv6Addresses, macAddress);
        }

        /// <summary>
        /// Shared by both constructors. The flags start false, so Connect does nothing but restore
        /// the address until a lookup has succeeded.
        /// </summary>
        private void InitializeVars(ClientDevice device, string connectionType, string devAddress, string[] ipv6Addresses, string macAddress)
        {
            _theDevice = device;
            _connectionType = connectionType;
            _macAddress = macAddress;
            _ipv6Addresses = ipv6Addresses;
            _ipv4Address = devAddress;
            _isDeviceIPv4 = false;
            _isDeviceIPv6 = false;
            _isDeviceDiscovered = false;
        }

        /// <summary>
        /// Discover an HP device.  First, will see if the original address or original 
        /// ipv6 addresses work, then will use the MAC address.
        /// </summary>
        public bool Discover()
        {
            // The string comparison is case-sensitive, so any value other than exactly "NETWORK"
            // or "FILE" falls to the last branch and is reported as connected.
            if (_connectionType.Equals("NETWORK"))
            {
                // Each probe overwrites the device address, so the starting address is saved here
                // and put back when every candidate fails.
                string orgAddress = _theDevice.Address;
                DebugOutput.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", DebugOutput.TRACE_INFO, orgAddress);
                // IP Addresses are known
                if (!DidDeviceConnect())
                {
                    // try the command line parameter IPv6 addresses first, may be faster than any devices
                    if (_ipv6Addresses != null)
                    {
                        foreach (string testAddr in _ipv6Addresses)
                        {
                            // Empty entries are skipped so that a blank address is never probed.
                            if (!testAddr.Equals(String.Empty))
                            {
                                _theDevice.SetAddress = testAddr;
                                DebugOutput.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", DebugOutput.TRACE_INFO, testAddr);
                                // When an address from the caller's list answers, that whole list
                                // is copied into the model information.
                                if (DidDeviceConnect())
                                {
                                    // keep the miscellaneous ipv6 addresses, the device address variable will be added though
                                    _theDevice.ModelInformation.IPv6Addresses = _ipv6Addresses;
                                    return true;
                                }
                            }
                        }
                    }

                    // try the MF ipv6 addresses using the in memory MF device, first
                    string[] addrResults = _theDevice.ModelInformation.IPv6Addresses;
                    // Second source is the IPv6 list the device object already holds. On success
                    // that list is left as it is.
                    if (addrResults != null)
                    {
                        foreach (string testAddr in addrResults)
                        {
                            if (!testAddr.Equals(String.Empty))
                            {
                                _theDevice.SetAddress = testAddr;
                                if (DidDeviceConnect())
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // IP Address is probably wrong, use the MAC address
                    if (Discover(_macAddress))
                    {
                        // A successful lookup sets only one of the two flags, so just one of these
                        // branches runs.
                        if (IsDeviceIPv4)
                        {
                            _theDevice.SetAddress = IPv4Address;
                            DebugOutput.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", DebugOutput.TRACE_INFO, IPv4Address);
                            if (DidDeviceConnect())
                            {
                                return true;
                            }
                        }
                        else if (IsDeviceIPv6)
                        {
                            // Probes the list that the lookup produced. The first address that
                            // answers is kept, and the whole list goes into the model information.
                            foreach (string testAddr in IPv6Addresses)
                            {
                                if (!testAddr.Equals(String.Empty))
                                {
                                    _theDevice.SetAddress = testAddr;
                                    DebugOutput.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", DebugOutput.TRACE_INFO, testAddr);
                                    if (DidDeviceConnect())
                                    {
                                        _theDevice.ModelInformation.IPv6Addresses = IPv6Addresses;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The address the device already had answered, so nothing is changed.
                    return true;
                }
                // reset the device, completely FAILED to connect
                _theDevice.SetAddress = orgAddress;
            }
            else if(_connectionType.Equals("FILE"))
            {
                DebugOutput.WriteLine("DiscoverDevice.Discover() using FILE", DebugOutput.TRACE_INFO);
                // File connections are never treated as discovered.
                return false;
            }
            else
            {
                // Any other connection type, for example USB, is assumed to be reachable as it
                // stands.
                DebugOutput.WriteLine("DiscoverDevice.Discover() connection: {0}", DebugOutput.TRACE_INFO, _connectionType);
                // USB Connection, connected already
                return true;
            }
            // Reached only for NETWORK after every candidate failed and the starting address was
            // restored.
            return false;
        }

        /// <summary>
        /// Just test by trying to retrieve one attribute
        /// </summary>
        protected bool DidDeviceConnect()
        {
            // Starts as the no-connection error, so a missing ProductInformation attribute or a
            // failed Update counts as a failed probe.
            string lastError = IHPToolkit_ErrorConstants.ProxyNoConnection;

            HPStreams.ConnectionStreams streams = (ConnectionStreams)_theDevice["HTTPStreams"];
            string product = (string)_theDevice[ClientDevice.ProductPath];
            string xmlPath = (string)_theDevice["xmlURLPath"];
            // Builds the XML path under the product folder; for example, product "P" and path
            // "info.xml" give "P\info.xml" on Windows.
            xmlPath = product + Path.DirectorySeparatorChar + xmlPath;
            ArrayList inheritList = _theDevice.InheritanceList;
            DynamicXmlObject xml = new DynamicXmlObject(streams, xmlPath, inheritList);
            string attribute = (string)_theDevice["ProductInformation"];
            ProductInformation pi = null;

            // The ProductInformation object and the error from the XML request are read only when
            // the update succeeded.
            if (attribute != null && xml.Update(attribute, -1))
            {
                pi = (ProductInformation)xml.DynamicObj;
                // The request's own error replaces the default; null or any other code lets the
                // checks below go on.
                lastError = xml.LastError;
            }
            // If the IP connection failed, a "904" gets put in memory, other petitions may log additional 904s
            if (lastError != null && lastError.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection))
            {
                return false;
            }
            // if the XML port replies to network requests, then it is good enough for HPLIP
            else if (String.IsNullOrEmpty(_macAddress))
            {
                // When no MAC is known, any answering device is accepted, even one whose identity
                // cannot be checked.
                return true;
            }
            // need to test the MAC address
            else if (pi != null && _macAddress != null && String.Compare(ConvertMacAddress(_macAddress), 
                    ConvertMacAddress(pi.HardwareAddress), true) == 0)
            {
                // Accepts the device when its reported hardware address equals the stored MAC
                // after colons are removed, ignoring case; for example, "00:1a:2b:3c:4d:5e"
                // matches "001A2B3C4D5E".
                return true;
            }
            // The request did not fail with the no-connection error, but no product information
            // was returned or the MAC did not match.
            return false;
        }

        /// <summary>
        /// Removes colons by splitting and rejoining; for example, "00:1A:2B" becomes "001A2B".
        /// Input without a colon, including null, is returned unchanged, and other separators such
        /// as dashes are kept.
        /// </summary>
        protected string ConvertMacAddress(string macAddress)
        {
            StringBuilder addrResult = new StringBuilder();

            if (macAddress != null && macAddress.Contains(":"))
            {
                string[] addr = macAddress.Split(':');
                foreach (string portion in addr)
                {
                    addrResult.Append(portion);
                }
            }
            else
            {
                return macAddress;
            }
            return addrResult.ToString();
        }

        /// <summary>
        /// Discover() will call the SDI API to resolve the MAC address
        /// </summary>
        public bool Discover(string macAddress)
        {
            // Asks the native library to resolve the MAC. It stores either one IPv4 address or a
            // list of IPv6 addresses, and returns true only if one of them was read.
            bool returnVal = false;
            // Clearing first means a failed lookup reports not-discovered even after an earlier
            // success.
            _isDeviceIPv4 = false;
            _isDeviceIPv6 = false;
            _isDeviceDiscovered = false;

            try
            {
                // resolve the network address of the device
                SDIERR err = SDI_discoverMAC(macAddress, null, IntPtr.Zero, IntPtr.Zero);
                // Any status other than success leaves the result false.
                if (err == 0)
                {
                    int numDevices;
                    SDI_getNumDiscoveredDevices(out numDevices);

                    // Only a single match is used; zero or several matching devices leave the
                    // result false.
                    if (numDevices == 1)
                    {
                        uint numIPv6Addrs;
                        uint bufferLen;

                        // Sizing call: with a null buffer and size 0 it reports the address count
                        // and the buffer length needed. SDI_NO_V6_ADDRESSES sends the lookup to
                        // IPv4, and every other status takes the IPv6 path.
                        err = SDI_getIPv6Addresses(0, null, 0, out numIPv6Addrs, out bufferLen);
                        if (err == SDIERR.SDI_NO_V6_ADDRESSES)
                        {
                            // Getting the length of the IP4 address string
                            err = SDI_getIPAddress(0, null, 0, out bufferLen);

                            // The length reported by the sizing call decides whether a read
                            // happens; a length of zero leaves the result false.
                            if (bufferLen > 0)
                            {
                                uint buffSize = bufferLen;
                                // The buffer capacity matches the length reported. The second call
                                // fills it and reuses bufferLen for the amount copied.
                                StringBuilder resultIPv4 = new StringBuilder((int)bufferLen);
                                err = SDI_getIPAddress(0, resultIPv4, buffSize, out bufferLen);
                                if (err == 0)
                                {
                                    _ipv4Address = resultIPv4.ToString();
                                    _isDeviceIPv4 = true;
                                    _isDeviceIPv6 = false;
                                    _isDeviceDiscovered = true;
                                    returnVal = true;
                                }
                            }
                        }
                        else
                        {
                            // Same two-step pattern for IPv6: allocate the reported length, then
                            // read, with success also needing a nonzero copied size.
                            uint buffSize = bufferLen;
                            StringBuilder resultIPv6 = new StringBuilder((int)bufferLen);
                            err = SDI_getIPv6Addresses(0, resultIPv6, buffSize, out numIPv6Addrs, out bufferLen);
                            if( err == 0 && bufferLen > 0)
                            {
                                // The native list is space-separated; for example, "fe80::1
                                // 2001:db8::5" gives two entries. Repeated spaces give empty
                                // entries, which Discover() skips.
                                _ipv6Addresses = resultIPv6.ToString().Split(' ');

                                _isDeviceIPv4 = false;
                                _isDeviceIPv6 = true;
                                _isDeviceDiscovered = true;
                                returnVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a failure to load the native library, are logged, and the
                // method returns false.
                DebugOutput.WriteLine("DiscoverDevice.Discover() exception: {0}", DebugOutput.TRACE_INFO, e.Message);
            }
            return returnVal;
        }

        /// <summary>
        /// Probes again with the result of the last Discover(string) without running a new lookup.
        /// The saved address is restored if nothing answers.
        /// </summary>
        public bool Connect()
        {
            string orgAddress = _theDevice.Address;

            // IP Addresses are known
            if (IsDeviceIPv4)
            {
                _theDevice.SetAddress = IPv4Address;
                if (DidDeviceConnect())
                {
                    return true;
                }
            }
            else if (IsDeviceIPv6)
            {
                // Unlike Discover(), empty entries are not skipped here; each one is written to
                // the device and probed.
                foreach (string testAddr in IPv6Addresses)
                {
                    _theDevice.SetAddress = testAddr;
                    if (DidDeviceConnect())
                    {
                        return true;
                    }
                }
            }
            // reset the device, completely FAILED to connect
            _theDevice.SetAddress = orgAddress;
            return false;
        }

        #region Properties

        /// <summary>
        /// Either the caller's list or the list from the last IPv6 lookup, whichever was set most
        /// recently; it may be null.
        /// </summary>
        public string[] IPv6Addresses { get { return _ipv6Addresses; } }

        /// <summary>
        /// The caller's address until an IPv4 lookup replaces it.
        /// </summary>
        public string IPv4Address { get { return _ipv4Address; } }

        /// <summary>
        /// True only after the most recent Discover(string) call read an address.
        /// </summary>
        public bool IsDeviceDiscovered { get { return _isDeviceDiscovered; } }

        public bool IsDeviceIPv4 { get { return _isDeviceIPv4; } }

        public bool IsDeviceIPv6 { get { return _isDeviceIPv6; } }
        #endregion
    }
}

using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPToolkit.HPProxy;
using Com.HP.App.HPToolkit.HPXML;
using Com.HP.App.HPToolkit.HPDevice;
using System.Data;
using System.Timers;
using System.Net.Sockets;
using Com.HP.App.HPTools;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// The <see cref="DynamicData"/> class provides a method that
	/// creates an XmlObjectModel object used to request or send
	/// dynamic data to a device.
	/// </summary>
	public class DynamicData : IDeviceObject
	{
		/// <summary>Event fired when a device has connected.  This event is used when the HPToolkit polls a device for this information.  Unlike the device object, this object tracks when its communication channel goes offline.</summary>
		public event InfoRetrieved DeviceConnected;
		/// <summary>Event fired when a device has been disconnected.  This event is used when the HPToolkit polls a network device for this information.  Unlike the device object, this object tracks when its communication channel goes online.</summary>
		public event InfoRetrieved DeviceDisconnected;

		/// <summary>Flag to determine if the device hast fired its device connect event.</summary>
		private bool _firedDeviceConnected = false;
		/// <summary>The device information.</summary>
		private ClientDevice _theDevice = null;
		/// <summary>The way to communicate with the device.</summary>
		private ConnectionStreams _connection = null;
		/// <summary>The type definition file.</summary>
		private string _typeFile = null;
		/// <summary>The list of the objects used to inherit parameters.</summary>
		private ArrayList _inheritanceList = null;
		/// <summary>The static tree response.</summary>
		private object _staticTree = null;
		/// <summary>The polling thread for determining device online status</summary>
		protected Thread _tracker = null;
		/// <summary>Flag to determine whether a requests have failed even after trying .</summary>
		protected bool _failed = false;
		/// <summary>Flag for an information request.</summary>
		protected bool _infoRetrieved = false;
		/// <summary>Timer for polling (on device)</summary>
		protected System.Timers.Timer _devicePollingTimer = null;
		/// <summary>
		/// Function to force release of memory used by the Application.
		/// </summary>
		/// <param name="process">Handle to the process.</param>
		/// <param name="minimumWorkingSetSize">Lower limit in bytes for the working set of the process</param>
		/// <param name="maximumWorkingSetSize">Upper limit of bytes for the working set of the process</param>
		/// <returns>Nonzero on success, zero otherwise</returns>
		[DllImportAttribute("kernel32.dll", EntryPoint="SetProcessWorkingSetSize")]
		static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
		

		/// <summary>
		/// Constructor for <see cref="DynamicData"/>.
		/// </summary>
		/// <param name="device">The device information.</param>
		public DynamicData(ClientDevice device)
		{
			_failed = false;
			_theDevice = device;

			_connection = (ConnectionStreams) _theDevice["HTTPStreams"];
			string productFolder = (string) _theDevice[Device.ProductPath];
			string fileName = (string) _theDevice["xmlURLPath"];
			_typeFile = productFolder + Path.DirectorySeparatorChar + fileName;
			_inheritanceList = device.InheritanceList;
		}//End DynamicData
		public static DateTime savedDate = DateTime.Now;

		/// <summary>
		/// A method used to retrieve the top level object (of a page)
		/// that contains dynamic data.
		/// </summary>
		/// <param name="pageName">Request target</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>An object</returns>
		public object GetDynamicObject(String pageName, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{
				//default
				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
					string requestTarget = (string)_theDevice[pageName];

					//see if target is valid
					if(requestTarget != null)
					{
						if(dynXml.Update(requestTarget, timeout)) 
						{
							object dynObj = dynXml.DynamicObj;
							error = dynXml.LastError;
							return dynObj;
						}
						else
						{
							error = dynXml.LastError;
						}
					}
					else
					{
						error = IHPToolkit_ErrorConstants.ProxyNoConnection;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection)) 
					{
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return null;
			}
		}//End GetDynamicObject

		/// <summary>
		/// A method that retrieves static tree dynamic object.
		/// </summary>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>An object</returns>
		public object GetStaticTreeObject(int timeout, out string error) 
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{

				//defaults
				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed) 
				{
					//sanity checks
					if(_staticTree == null)
					{
						DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
						string requestTarget = (string)_theDevice["StaticTree"];

						//see if target is valid
						if(requestTarget != null)
						{
							if(dynXml.Update(requestTarget, timeout)) 
							{
								_staticTree = dynXml.DynamicObj;
								error = dynXml.LastError;
								return _staticTree;
							}
							else
							{
								error = dynXml.LastError;
							}
						}
						else
						{
							error = IHPToolkit_ErrorConstants.ProxyNoConnection;
						}
					}
					else
					{
						error = null;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection)) 
					{
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return _staticTree;
			}
		}//End GetStaticTreeObject

		/// <summary>
		/// A method used to retrieve an HPXmlDocument with dynamic data.
		/// </summary>
		/// <param name="pageName">Request target</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>An HPXmlDocument</returns>
		public HPXmlDocument GetDynamicXML(String pageName, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{
				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXML dynXml = new DynamicXML(_connection, _typeFile, new Object[]{_inheritanceList});
					string requestTarget = (string)_theDevice[pageName];

					//see if target is valid
					if(requestTarget != null)
					{
						if(dynXml.Update(requestTarget, timeout)) 
						{
							error = dynXml.LastError;
							return dynXml.DynXmlDocument;
						}
						else
						{
							error = dynXml.LastError;
						}
					}
					else
					{
						error = IHPToolkit_ErrorConstants.ProxyNoConnection;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection)) 
					{
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return null;
			}
		}//End GetDynamicXML

		/// <summary>
		/// A method used to retrieve a dataset object with dynamic data.
		/// </summary>
		/// <param name="pageName">Request target</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>A dataset object</returns>
		public DataSet GetDynamicDataSet(string pageName, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{

				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXMLDataSet dynXml = new DynamicXMLDataSet(_connection, _typeFile, new Object[]{_inheritanceList});
					string requestTarget = (string)_theDevice[pageName];

					//see if target is valid
					if(requestTarget != null)
					{
						if(dynXml.Update(requestTarget, timeout)) 
						{
							error = dynXml.LastError;
							return dynXml.Data;
						}
						else
						{
							error = dynXml.LastError;
						}
					}
					else
					{
						error = IHPToolkit_ErrorConstants.ProxyNoConnection;
					}
				
					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection)) 
					{
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return null;
			}
		}//End GetDynamicDataSet

		/// <summary>
		/// A method used to retrieve the unformatted data from the given target.
		/// </summary>
		/// <param name="request">Request target</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>Raw binary data in the form of a byte array</returns>
		public byte[] GetRawData(string request, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{
				//defaults
				byte[] response = null;
				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					HttpRequest httpReq = new HttpRequest(request);
					HttpProxy ewsProxy = new HttpProxy();
					ProxyReturnValue pReturn = ewsProxy.ProcessRequest(_connection, httpReq.Request, timeout);
					error = pReturn.GetErrorCode()+"";
					
					//check response
					if(pReturn.GetErrorCode() == ErrorCodesFromProxy.errOK)
					{
						response = pReturn.GetContent();
					}				

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection))
					{	
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return response;
			}
		}//End GetRawData

		/// <summary>
		/// A method used to set values using XML object elements.
		/// </summary>
		/// <param name="location">The target to set</param>
		/// <param name="xmlObject">The object with value</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">Error code</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool SetDynamicXMLElements(string location, object xmlObject, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{
				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
					if(dynXml.SetXMLElements(location, xmlObject, timeout))
					{
						error = null;
						return true;
					}
					else
					{
						error = dynXml.LastError;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection))
					{	
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return false;
			}
		}//End SetDynamicXMLElements

		/// <summary>
		/// A method used to set value given multiple key value target settings.
		/// </summary>
		/// <param name="location">The target to set</param>
		/// <param name="elements">The value to set</param>
		/// <param name="timeout">The connection timeout</param>
		/// <param name="error">The error is exists</param>
		/// <returns>true if successful, false otherwise.</returns>
		public bool SetDynamicElements(string location, string elements, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{

				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
					if(dynXml.SetMultipleElements(location, elements, timeout))
					{
						error = null;
						return true;
					}
					else
					{
						error = dynXml.LastError;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection))
					{	
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return false;
			}
		}//End SetDynamicElements
		
		/// <summary>
		/// A method used to set value given multiple key value target settings.
		/// </summary>
		/// <param name="location">The target to set</param>
		/// <param name="elements">The value to set</param>
		/// <param name="timeout">The connection timeout</param>
		/// <param name="error">The error is exists</param>
		/// <returns>true if successful, false otherwise.</returns>
		public bool SetDynamicElements(string location, NameValueCollection elements, int timeout, out string error)
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{

				error = IHPToolkit_ErrorConstants.ProxyNoConnection;

				if(!_failed)
				{
					//sanity checks
					DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
					if(dynXml.SetMultipleElements(location, elements, timeout))
					{
						error = null;
						return true;
					}
					else
					{
						error = dynXml.LastError;
					}

					//check for network communication error
					if(error != null && error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection))
					{	
						_tracker = new Thread(new ThreadStart(SetDeviceDisconnected));
						_tracker.Start();
					}
				}
				return false;
			}
		}//End SetDynamicElements

		/// <summary>
		/// Attempt to restart the polling thread on a device that has timed out.
		/// </summary>
		public void EnablePolling()
		{
			DebugOutput.WriteLine(">>> DynamicData.ActivatePolling for device: {0}", DebugOutput.TRACE_INFO, new object[]{_theDevice.PortName});

			if (_devicePollingTimer != null)
			{
				DebugOutput.WriteLine("DynamicData.ActivatePolling: re-enabling polling for device: {0}", DebugOutput.VMMED, new object[]{_theDevice.PortName});
				// Reset the timer to the polling interval and start it again
				int interval = (int)Preferences.GetValue("ConnectionPollRate");
				_devicePollingTimer.Interval = interval;
				_devicePollingTimer.Enabled = true;
			}
		}// EnablePolling

		/// <summary>
		/// Suspend polling on a device that has timed out.
		/// </summary>
		public void SuspendPolling()
		{
			DebugOutput.WriteLine(">>> DynamicData.SuspendPolling for device: {0}", DebugOutput.TRACE_INFO, new object[]{_theDevice.PortName});

			if (_devicePollingTimer != null)
			{
				DebugOutput.WriteLine("DynamicData.SuspendPolling: shutting down polling for device: {0}", DebugOutput.VMMED, new object[]{_theDevice.PortName});
				// Toggle the timer to false
				this._devicePollingTimer.Enabled = false;
			}
		}// SuspendPolling

		/// <summary>
		/// A method used to internal indicate that the device has timed
		/// out or the connection was broken.
		/// </summary>
		private void SetDeviceDisconnected()
		{
			//lock section since several tracker threads can run at once
			lock(this)
			{
				_failed = true;
				_firedDeviceConnected = false;
			
				//Only create a new devicePollingTimerThread if one does not exist
				if(_devicePollingTimer == null)
				{
					int interval = (int)Preferences.GetValue("ConnectionPollRate");
					_devicePollingTimer = new System.Timers.Timer();
					_devicePollingTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
					_devicePollingTimer.Interval = interval;
					_devicePollingTimer.Enabled = true;

					if (DeviceDisconnected != null)
					{
						DeviceDisconnected(this, new EventArgs());
					}
				}//End if
			}
		}//End SetDeviceDisconnected

		/// <summary>
		/// Explicitly invoked when the device device polling timer reachs zero.
		/// </summary>
		/// <remarks>
		/// Checks to see if the device is online and accessible.	If it is, fires
		/// the network connect event, else does nothing.
		/// </remarks>
		private void OnTimedEvent(Object state, ElapsedEventArgs e)
		{
			CheckDeviceConnection();
		}//End OnTimedEvent

		/// <summary>
		/// Explicitly invoked to see if the device can be successfully polled over
		/// the network.
		/// </summary>
		private void CheckDeviceConnection()
		{
			//lock section since this can be an asynchronous request
			lock(this)
			{
				string error = null;
				Object dynObject = null;

				try
				{
					dynObject = this.InternalGetDynamicObject("ProductInformation", -1, out error);
				}
				catch(Exception ex)
				{
					DebugOutput.WriteLine("DynamicData.CheckDeviceConnection, Exception from I/O: {0}", DebugOutput.VMMED, new object[]{ex.Message});
				}

				//cleanup memory allocations
				RefreshMemory();

				if(dynObject != null)
				{
					// destroy the timer first, thereby obviating the need for subsidiary synchronization
					if (_devicePollingTimer != null)
					{
						_devicePollingTimer.Dispose();
						_devicePollingTimer = null;
					}
					_failed = false;
				}//End if
			}

			if (!_failed && DeviceConnected != null)
			{
				DebugOutput.WriteLine("DynamicData.CheckDeviceConnection, internal polling connection to device SUCCEEDED.  Notifying listeners the device is online.", DebugOutput.VMMED);

				// explicitly retrieve the deviceID
				_theDevice.RefreshDeviceID();

				if(!_firedDeviceConnected)
				{
					_firedDeviceConnected = true;
					if(DeviceConnected != null)
					{
						DeviceConnected(this, new EventArgs());
					}
				}
			}
			else if (!_failed)
			{
				// explicitly retrieve the deviceID
				_theDevice.RefreshDeviceID();
				DebugOutput.WriteLine("DynamicData.CheckDeviceConnection, internal polling connection to device SUCCEEDED.  No one registered for device communication callback.", DebugOutput.VMMED);
			}
			else
			{
				DebugOutput.WriteLine("DynamicData.CheckDeviceConnection, internal polling connection to device FAILED.", DebugOutput.VMMED);
			}
		}//End CheckDeviceConnection

		/// <summary>
		/// A method used to retrieve the top level object (of a page)
		/// that contains dynamic data.
		/// </summary>
		/// <param name="pageName">Request target</param>
		/// <param name="timeout">Connection timeout</param>
		/// <param name="error">The result</param>
		/// <returns>An object</returns>
		private object InternalGetDynamicObject(String pageName, int timeout, out string error)
		{
			//sanity checks
			DynamicXmlObject dynXml = new DynamicXmlObject(_connection, _typeFile, new Object[]{_inheritanceList});
			string requestTarget = (string)_theDevice[pageName];

			//see if target is valid
			if(requestTarget != null)
			{
				if(dynXml.Update(requestTarget, timeout)) 
				{
					error = dynXml.LastError;
					return dynXml.DynamicObj;
				}
				else
				{
					error = dynXml.LastError;

					// are we offline?
					if (error.Equals(IHPToolkit_ErrorConstants.ProxyNoConnection) && (_theDevice.IsNetworkConnected()))
					{
                        //if ip address has changed then use last seen device's ip address to search for printer at that address
                        string[] addresses = _theDevice.ModelInformation.IPv6Addresses;
                        DiscoverDevice discoverDevice = new DiscoverDevice(_theDevice, 
                                                        "NETWORK", 
                                                        _theDevice.Address,
                                                        addresses,
                                                        _theDevice.MacAddress);
                        
						if (discoverDevice.Discover())
						{
							//device found
							return new Object();
						}
						else
						{
							//device not found
							return null;
						}
					}
				}
			}
			else
			{
				error = "res_err_bad_page_name";
			}

			return null;
		}//End InteralGetDynamicObject

		/// <summary>
		/// A method to release unused memory.
		/// </summary>
		private void RefreshMemory()
		{
			Mutex mutex = new Mutex();
			bool isUpdateTime = false;

			DebugOutput.WriteLine("DynamicData:RefreshMemory Called.", DebugOutput.VMMED);

			try
			{
				mutex.WaitOne();
				DateTime newDate = DateTime.Now;
				if(newDate.Subtract(savedDate).TotalSeconds > 10)
				{
					isUpdateTime = true;
					savedDate = newDate;
				}//End if

				if(isUpdateTime)
				{
					DebugOutput.WriteLine("DynamicData:RefreshMemory Executed at Time: {0}.", DebugOutput.VMMED, new object[]{DateTime.Now.TimeOfDay.ToString()});
				
					try
					{
						int minSize = ((IntPtr)Preferences.GetValue("MinWorkingSet")).ToInt32();
						int maxSize = ((IntPtr)Preferences.GetValue("MaxWorkingSet")).ToInt32();

						GC.Collect();
						GC.WaitForPendingFinalizers();
							
						// Only done on Windows NT based systems.
						if(Environment.OSVersion.Platform == PlatformID.Win32NT)
						{
							SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, minSize, maxSize);
							GC.GetTotalMemory(true);
						}
					}
					catch(Exception ex)
					{
						DebugOutput.WriteLine("DynamicData.RefreshMemory(): {0}", DebugOutput.VMMED, new object[]{ex.Message});
					}	//End try/catch
				}//End if
				mutex.ReleaseMutex();
			}
			catch(Exception e)
			{
				DebugOutput.WriteLine("DynamicData:RefreshMemory: " + e.Message, DebugOutput.VMMED);
			}//End try/catch
		}//End RefreshMemory

		/// <summary>
		/// A property that gets the port name this object represents.
		/// </summary>
		/// <value>The port string</value>
		public string PortName
		{
			get {return _theDevice.PortName;}
		}//End PortName

		/// <summary>
		/// A property that gets whether or not the device connected via
		/// network.
		/// </summary>
		/// <value>True on successful network connect, false otherwise.</value>
		public bool DidDeviceConnect
		{	get {return !_failed;}
		}//End _failed

		/// <summary>
		/// Cleans up any object references the DynamicData object contains.
		/// </summary> 
		public void CleanUp()
		{
			// Check to see if there is any polling going on - shut it down if so
			if (_devicePollingTimer != null)
			{
				_devicePollingTimer.Dispose();
				_devicePollingTimer = null;
			}

			// Shut down the status checking thread
			if (_tracker != null)
			{
				_tracker.Abort();
				_tracker = null;
			}

            this.DeviceConnected = null;

            //Remove object refrerences
            this._theDevice = null;
            this._connection = null;
            this._typeFile = null;
            this._inheritanceList = null;
            this._staticTree = null;
            this._infoRetrieved = false;
            this._devicePollingTimer = null;
		}
	}//End DynamicData
}

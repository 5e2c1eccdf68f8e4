/*
 * Keeps one polling callback per client type and broadcasts enable or disable requests to all of
 * them. Register adds a client's FUSCallBack to the DevicePolling event and records the client's
 * full type name. UnRegister removes both again. EnableDevicePolling and DisableDevicePolling
 * raise the event with true or false. ShutDown drops the name list and marks the module disposed,
 * and UnRegister checks for that null list and only logs.
 */
using System;
using System.Collections;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
    public class FUSManager : IStartupModule
    {
        
        // A multicast delegate for DevicePolling
        protected event DevicePollingEventHandler DevicePolling;
        /// <summary>
        /// Holds the full type names of registered clients, so registration is tracked per type
        /// rather than per instance.
        /// </summary>
        protected ArrayList _registrarList;

        protected bool _disposed;

        public FUSManager()
        {
            _registrarList = new ArrayList();
        }

        public void Register(IFUSEvents fusClient)
        {
            // If another object of the same class has already registered, this one's callback is
            // not added.
            if(!_registrarList.Contains(fusClient.GetType().FullName))
            {
                DevicePolling += new DevicePollingEventHandler(fusClient.FUSCallBack);
                AddRegistrar(fusClient.GetType().FullName);
                DebugOutput.WriteLine("FUSManager.Register(): {0} has registered.", DebugOutput.VMMED, fusClient.GetType().FullName);
            }
        }

        public void UnRegister(IFUSEvents fusClient)
        {
            if(_registrarList != null)
            {
                if(_registrarList.Contains(fusClient.GetType().FullName))
                {
                    // Delegate removal matches on both target object and method, so it takes
                    // effect only when fusClient is the same instance that registered; the type
                    // name is removed either way.
                    DevicePolling -= new DevicePollingEventHandler(fusClient.FUSCallBack);
                    RemoveRegistrar(fusClient.GetType().FullName);
                    DebugOutput.WriteLine("FUSManager.UnRegister(): {0} has unregistered.", DebugOutput.VMMED, fusClient.GetType().FullName);
                }
            }
            else
            {
                DebugOutput.WriteLine("FUSManager.UnRegister(): Called with: {0}.  _registrarList is null.", DebugOutput.VMMED, fusClient.GetType().FullName);
            }
        }

        public void DisableDevicePolling()
        {
            // The event field is null when no client is subscribed, so nothing is raised then.
            if( DevicePolling != null )
            {
                // The args carry false here and true in EnableDevicePolling; every subscribed
                // FUSCallBack receives the same args object.
                DevicePollingEventArgs eventArgs = new DevicePollingEventArgs(false);
                DevicePolling( this, eventArgs );
            }
        }

        public void EnableDevicePolling()
        {
            if( DevicePolling != null )
            {
                DevicePollingEventArgs eventArgs = new DevicePollingEventArgs(true);
                DevicePolling( this, eventArgs );
            }
        }

        protected void AddRegistrar(string registrar)
        {
            _registrarList.Add(registrar);
        }

        protected void RemoveRegistrar(string registrar)
        {
            _registrarList.Remove(registrar);
        }

        public override string ToString()
        {
            return GetType().FullName;
        }

        public void ShutDown()
        {
            // Only the name list is dropped; the DevicePolling subscriptions stay attached.
            _registrarList = null;
            _disposed = true;
        }
        public bool ModuleDisposed
        {
            get{ return _disposed; }
        }
        /// <summary>
        /// Nothing is taken from the other modules; the table is ignored.
        /// </summary>
        public void InitializeModule(Hashtable modules)
        {
        }
    }
}

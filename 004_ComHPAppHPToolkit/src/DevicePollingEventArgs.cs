using System;

namespace Com.HP.App.HPToolkit
{
    /// <summary>
    /// This class extends the EventArgs class providing additional information -
    /// whether polling is on or off.
    /// </summary>
    public class DevicePollingEventArgs: EventArgs
    {
        private string _devRef;
        private bool _pollingOnOff;

        /// <summary>
        /// Constructor - creates EventArgs information object for determining if device polling is
        /// on or off.
        /// </summary>
        /// <param name="onOff">Is external polling on or off - when true, external app is polling.</param>
        public DevicePollingEventArgs(bool onOff)
        {
            _pollingOnOff = onOff;
        }

        /// <summary>
        /// Constructor - creates EventArgs information object for determining if device polling is
        /// on or off.
        /// </summary>
        /// <param name="devRef">Device reference - typically a IP address.</param>
        /// <param name="onOff">Is external polling on or off - when true, external app is polling.</param>
        public DevicePollingEventArgs(string devRef, bool onOff)
        {
            _devRef = devRef;
            _pollingOnOff = onOff;
        }

        /// <summary>
        /// Indicates whether or not the external app that inserted this device is polling.
        /// when true, usses the main HPToolkit threading to poll on its behalf.
        /// </summary>
        public bool PollingState
        {
            get { return _pollingOnOff; }
        }

        /// <summary>
        /// Device reference - a way for SNMPProxy to identify device based on a key value.
        /// </summary>
        public string DeviceRef
        {
            get
            {
                return _devRef;
            }
        }

    }
}

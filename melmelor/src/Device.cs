using System;
namespace melmelor
{
    /// <summary>
    /// Represents a device
    /// </summary>
    public class Device
    {

        /// <summary>
        /// Name of the device
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Address of the device
        /// For BlueTooth device address is Bluetooth address
        /// For Audio jack, the device AddressStr will be empty
        /// For Serial port, the device address is the device name.
        /// </summary>
        private string _deviceAddress;

        /// <summary>
        /// Communication type of the device
        /// </summary>
        private CommunicationType _commType;

        /// <summary>
        /// Values are stored as given with no checks; an audio-jack device may carry an empty
        /// address.
        /// </summary>
        public Device(String deviceName, String deviceAddress, CommunicationType commType)
        {
            this._deviceName = deviceName;
            this._deviceAddress = deviceAddress;
            this._commType = commType;
        }

        /// <returns>the device name</returns>
        public string getDeviceName()
        {
            return this._deviceName;
        }

        /// <returns>the device AddressStr</returns>
        public string getDeviceAddress()
        {
            return this._deviceAddress;
        }

        /// <returns>the communication type of the device</returns>
        public CommunicationType getCommunicationType()
        {
            return this._commType;
        }
    }
}

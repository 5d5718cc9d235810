namespace melmelor
{
    /// <summary>
    /// This interface reports the devices that are found during the search.
    /// </summary>
    public interface SearchListener
    {
        /// <summary>
        /// This method is called when a device is discovered during the search.  This is called for every device discovered.
        /// </summary>
        /// <param name="devObj">The device that was discovered</param>
        void onDeviceDiscovered(Device devObj);

        /// <summary>
        /// This method is called when the device search completes.
        /// </summary>
        void onDiscoveryComplete();
    }
}

/*
 * A per-process singleton TaltanorReader reporting RP45USB. Because the constructor is private,
 * getInstance, which creates it on the first call and then reuses it, is its only source.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class RP45USBDeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private RP45USBDeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new RP45USBDeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.RP45USB;
        }
    }
}

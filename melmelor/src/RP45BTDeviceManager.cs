/*
 * A per-process singleton TaltanorReader reporting RP45BT. Because the constructor is private,
 * getInstance, which creates it on the first call and then reuses it, is its only source.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class RP45BTDeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private RP45BTDeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new RP45BTDeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.RP45BT;
        }
    }
}

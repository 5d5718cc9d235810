/*
 * A per-process singleton TaltanorReader reporting MOBY5500. Because the constructor is private,
 * getInstance, which creates it on the first call and then reuses it, is its only source.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class MOBY5500DeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private MOBY5500DeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new MOBY5500DeviceManager();
            }
            return devMgr;
        }
        public override DeviceType? getType()
        {
            return DeviceType.MOBY5500;
        }
    }
}

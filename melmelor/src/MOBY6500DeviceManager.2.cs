/*
 * A per-process singleton TaltanorReader reporting MOBY6500. Because the constructor is private,
 * getInstance, which creates it on the first call and then reuses it, is its only source.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class MOBY6500DeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private MOBY6500DeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new MOBY6500DeviceManager();
            }
            return devMgr;
        }
        public override DeviceType? getType()
        {
            return DeviceType.MOBY6500;
        }
    }
}

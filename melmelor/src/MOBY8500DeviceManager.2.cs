/*
 * A per-process singleton TaltanorReader that reports MOBY8500 as its type; getInstance builds it
 * on the first call and returns that same object afterwards.
 */
namespace melmelor
{
    class MOBY8500DeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private MOBY8500DeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new MOBY8500DeviceManager();
            }
            return devMgr;
        }
        public override DeviceType? getType()
        {
            return DeviceType.MOBY8500;
        }
    }
}

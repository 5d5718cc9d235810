/*
 * A per-process singleton TaltanorReader that reports MOBY3000 as its type; getInstance builds it
 * on the first call and returns that same object afterwards.
 */
namespace melmelor
{
    class MOBY3000DeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private MOBY3000DeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new MOBY3000DeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.MOBY3000;
        }
    }
}

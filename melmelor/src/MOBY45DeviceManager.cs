using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Device manager for the Moby 4500 types (DEVICE_TYPE_MOBY45_*). One instance per type, built on
    /// first use; each reports the type it was made for, which Reader checks before adding the
    /// revocation-list entries of a transaction.
    /// </summary>
    class MOBY45DeviceManager : TaltanorReader
    {
        private static readonly Dictionary<DeviceType, DeviceManager> devMgrs = new Dictionary<DeviceType, DeviceManager>();

        private readonly DeviceType deviceType;

        private MOBY45DeviceManager(DeviceType deviceType)
        {
            this.deviceType = deviceType;
        }

        public static DeviceManager getInstance(DeviceType deviceType)
        {
            lock (devMgrs)
            {
                DeviceManager devMgr;
                if (!devMgrs.TryGetValue(deviceType, out devMgr))
                {
                    devMgr = new MOBY45DeviceManager(deviceType);
                    devMgrs.Add(deviceType, devMgr);
                }
                return devMgr;
            }
        }

        public override DeviceType? getType()
        {
            return deviceType;
        }
    }
}

using System;

namespace melmelor
{
    /// <summary>
    /// Maps the code nativeIsReady returns to a DeviceStatus: the code is the member's value, and
    /// a code outside the enum is Unknown.
    /// </summary>
    public static class RUADeviceStatus
    {
        public static DeviceStatus? getDeviceStatusFromCode(int code)
        {
            if (Enum.IsDefined(typeof(DeviceStatus), code))
            {
                return (DeviceStatus)code;
            }
            return DeviceStatus.Unknown;
        }
    }
}

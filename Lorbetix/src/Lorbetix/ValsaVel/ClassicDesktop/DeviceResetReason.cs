namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum DeviceResetReason
    {
        /// <summary>
        /// UNKNOWN is first, so it is the default value.
        /// </summary>
        UNKNOWN,                    // Unknown reason
        APP_RESET_DEVICE,           // App sends command to reset device
        FIRMWARE_SELF_TEST,
        RECOVERY_ATTEMPT,
        DEVICE_RESET
    }
}

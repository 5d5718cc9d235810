/*
 * Supplies the single RP45USB device manager. It reports type RP45USB and creates its RP45USB
 * keypad and display controls on first request, then returns the cached ones from inherited
 * TaltanorReader fields.
 */
namespace melmelor
{
    class RP45USBDeviceManager : TaltanorReader
    {
        /// <summary>
        /// Each manager subclass has its own static field, so this instance is separate from other
        /// models' managers. getInstance is the only creator because the constructor is private.
        /// </summary>
        private static DeviceManager devMgr;

        private RP45USBDeviceManager()
        {

        }

        public static DeviceManager getInstance()
        {
            if (devMgr == null)
            {
                devMgr = new RP45USBDeviceManager();
            }

            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.RP45USB;
        }

        public override KeyPadControl getKeyPadControl()
        {
            if (m_KeyPadControl == null)
            {
                m_KeyPadControl = new RP45USBKeyPadControl();
            }

            return m_KeyPadControl;
        }

        public override DisplayControl getDisplayControl()
        {
            if (m_DisplayControl == null)
            {
                m_DisplayControl = new RP45USBDisplayControl();
            }

            return m_DisplayControl;
        }
    }
}

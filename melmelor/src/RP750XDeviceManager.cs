/*
 * A per-process singleton for the RP750x, built on IDTechReader rather than TaltanorReader;
 * getInstance creates it on the first call and then reuses it.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class RP750XDeviceManager : IDTechReader
    {
        private static DeviceManager devMgr;

        private RP750XDeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new RP750XDeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.RP750x;
        }

        /// <summary>
        /// Creates an RP750X keypad control on first request and caches it in the inherited field;
        /// getDisplayControl does the same for the display.
        /// </summary>
        public override KeyPadControl getKeyPadControl()
        {
            if (null == this.m_KeyPadControl)
            {
                this.m_KeyPadControl = new RP750XKeyPadControl();
            }
            return this.m_KeyPadControl;
        }

        public override DisplayControl getDisplayControl()
        {
            if (null == this.m_DisplayControl)
            {
                this.m_DisplayControl = new RP750XDisplayControl();
            }
            return this.m_DisplayControl;
        }

    }
}

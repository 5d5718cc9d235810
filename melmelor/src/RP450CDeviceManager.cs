/*
 * A per-process singleton TaltanorReader for the RP450c, created on the first getInstance call,
 * that swaps in RP450C-specific keypad and display controls.
 */
namespace melmelor
{
    using System.Diagnostics.CodeAnalysis;

    class RP450CDeviceManager : TaltanorReader
    {
        private static DeviceManager devMgr;

        private RP450CDeviceManager() { }

        public static DeviceManager getInstance()
        {
            if (null == devMgr)
            {
                devMgr = new RP450CDeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.RP450c;
        }

        /// <summary>
        /// Creates the control on first request and caches it in the inherited field, so later
        /// calls return the same object; getDisplayControl works the same way.
        /// </summary>
        public override KeyPadControl getKeyPadControl()
        {
            if (null == this.m_KeyPadControl)
            {
                this.m_KeyPadControl = new RP450CKeyPadControl();
            }
            return this.m_KeyPadControl;
        }

        public override DisplayControl getDisplayControl()
        {
            if (null == this.m_DisplayControl)
            {
                this.m_DisplayControl = new RP450CDisplayControl();
            }
            return this.m_DisplayControl;
        }

    }
}

using melmelor;

namespace melmelor
{
    /// <summary>
    /// Implementation of DeviceManager interface for MOBY6500 Device which uses
    /// TaltanorReader.
    /// </summary>
    internal class MOBY6500DeviceManager : TaltanorReader
    {
        /// <summary>
        /// Lazy singleton without locking; concurrent first calls may each construct an instance.
        /// </summary>
        private static DeviceManager devMgr;

        private MOBY6500DeviceManager()
        {
        }


        /// <summary>
        /// gets MOBY6500DeviceManager object for MOBY6500 Device.
        /// </summary>
        /// <returns></returns>
        public static DeviceManager getInstance()
        {
            // After the first call the cached instance is always returned.
            if (devMgr == null)
            {
                devMgr = new MOBY6500DeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.MOBY6500;
        }

        /// <summary>
        /// returns MOBY6500KeyPadControl object for keypad controls
        /// for MOBY6500 Reader.
        /// </summary>
        /// <returns></returns>
        public override KeyPadControl getKeyPadControl()
        {
            // The keypad control is created lazily and cached in the inherited field.
            if (m_KeyPadControl == null)
            {
                m_KeyPadControl = new MOBY6500KeyPadControl();
            }
            return m_KeyPadControl;
        }

        /// <summary>
        /// returns MOBY6500DisplayControl object for display controls
        /// for MOBY6500 Reader.
        /// </summary>
        /// <returns></returns>
        public override DisplayControl getDisplayControl()
        {
            // The display control is created lazily and cached in the inherited field.
            if (m_DisplayControl == null)
            {
                m_DisplayControl = new MOBY6500DisplayControl();
            }
            return m_DisplayControl;
        }
    }
}

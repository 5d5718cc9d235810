namespace melmelor
{
    /// <summary>
    /// Implementation of DeviceManager interface for MOBY8500 Device which uses
    /// TaltanorReader.
    /// </summary>
    class MOBY8500DeviceManager : TaltanorReader
    {
        /// <summary>
        /// Lazy singleton without locking; racing first calls can create two instances.
        /// </summary>
        private static DeviceManager devMgr;

        private MOBY8500DeviceManager()
        {
        }


        /// <summary>
        /// gets MOBY8500DeviceManager object for MOBY8500 Device.
        /// </summary>
        /// <returns></returns>
        public static DeviceManager getInstance()
        {
            // The first instance created is returned from then on.
            if (devMgr == null)
            {
                devMgr = new MOBY8500DeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.MOBY8500;
        }

        /// <summary>
        /// returns MOBY8500KeyPadControl object for keypad controls
        /// for MOBY8500 Reader.
        /// </summary>
        /// <returns></returns>
        public override KeyPadControl getKeyPadControl()
        {
            // Created once and reused after that.
            if (m_KeyPadControl == null)
            {
                m_KeyPadControl = new MOBY8500KeyPadControl();
            }
            return m_KeyPadControl;
        }

        /// <summary>
        /// returns MOBY8500DisplayControl object for display controls
        /// for MOBY8500 Reader.
        /// </summary>
        /// <returns></returns>
        public override DisplayControl getDisplayControl()
        {
            // Created once and shared by all callers.
            if (m_DisplayControl == null)
            {
                m_DisplayControl = new MOBY8500DisplayControl();
            }
            return m_DisplayControl;
        }
    }
}

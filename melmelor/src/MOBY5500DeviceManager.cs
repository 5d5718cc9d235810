namespace melmelor
{
    /// <summary>
    /// Implementation of DeviceManager interface for MOBY5500 Device which uses
    /// TaltanorReader.
    /// </summary>
    internal class MOBY5500DeviceManager : TaltanorReader
    {
        /// <summary>
        /// Lazy singleton without locking; a race on the first call can create two instances.
        /// </summary>
        private static DeviceManager devMgr;

        private MOBY5500DeviceManager()
        {
        }


        /// <summary>
        /// gets MOBY5500DeviceManager object for MOBY5500 Device.
        /// </summary>
        /// <returns></returns>
        public static DeviceManager getInstance()
        {
            // Once created, the same instance is always returned.
            if (devMgr == null)
            {
                devMgr = new MOBY5500DeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.MOBY5500;
        }

        /// <summary>
        /// returns MOBY5500KeyPadControl object for keypad controls
        /// for MOBY5500 Reader.
        /// </summary>
        /// <returns></returns>
        public override KeyPadControl getKeyPadControl()
        {
            // Created on first request and reused after that.
            if (m_KeyPadControl == null)
            {
                m_KeyPadControl = new MOBY5500KeyPadControl();
            }
            return m_KeyPadControl;
        }

        /// <summary>
        /// returns MOBY5500DisplayControl object for display controls
        /// for MOBY5500 Reader.
        /// </summary>
        /// <returns></returns>
        public override DisplayControl getDisplayControl()
        {
            // Created on first request and shared by all callers.
            if (m_DisplayControl == null)
            {
                m_DisplayControl = new MOBY5500DisplayControl();
            }
            return m_DisplayControl;
        }
    }
}

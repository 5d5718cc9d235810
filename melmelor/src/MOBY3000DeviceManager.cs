namespace melmelor
{
    /// <summary>
    /// Implementation of DeviceManager interface for MOBY3000 Device which uses
    /// TaltanorReader.
    /// </summary>
    internal class MOBY3000DeviceManager : TaltanorReader
    {
        /// <summary>
        /// Lazy singleton without locking, so two threads racing on the first call can each create
        /// an instance.
        /// </summary>
        private static DeviceManager devMgr;

        private MOBY3000DeviceManager()
        {
        }

        /// <summary>
        /// gets MOBY3000DeviceManager object for MOBY3000 Device.
        /// </summary>
        /// <returns></returns>
        public static DeviceManager getInstance()
        {
            // The first call fixes the instance that is returned for the life of the process.
            if (devMgr == null)
            {
                devMgr = new MOBY3000DeviceManager();
            }
            return devMgr;
        }

        public override DeviceType? getType()
        {
            return DeviceType.MOBY3000;
        }

        /// <summary>
        /// returns MOBY3000KeyPadControl object for keypad controls
        /// for MOBY3000 Reader.
        /// </summary>
        /// <returns></returns>
        public override KeyPadControl getKeyPadControl()
        {
            // Created once and cached in the inherited field, so every caller shares one keypad
            // control.
            if (m_KeyPadControl == null)
            {
                m_KeyPadControl = new MOBY3000KeyPadControl();
            }
            return m_KeyPadControl;
        }

        /// <summary>
        /// returns MOBY3000DisplayControl object for display controls
        /// for MOBY3000 Reader.
        /// </summary>
        /// <returns></returns>
        public override DisplayControl getDisplayControl()
        {
            // Cached like the keypad control, so all callers share one display control.
            if (m_DisplayControl == null)
            {
                m_DisplayControl = new MOBY3000DisplayControl();
            }
            return m_DisplayControl;
        }
    }
}

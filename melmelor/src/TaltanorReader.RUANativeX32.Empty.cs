namespace melmelor
{
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        partial class RUANativeX32
        {
        }
    }
}

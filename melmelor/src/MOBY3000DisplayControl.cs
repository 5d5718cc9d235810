using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Implementation of DisplayControl interface for MOBY3000
    /// which uses TaltanorReader.
    /// </summary>
    internal class MOBY3000DisplayControl : DisplayControl
    {
        /// <summary>
        /// Each display control owns its own TaltanorReader rather than the device manager singleton;
        /// every call is forwarded unchanged.
        /// </summary>
        TaltanorReader taltanorReader = new TaltanorReader();

        public void enableBackLight(bool enable, DeviceResponseHandler handler)
        {
            // The handler receives the result; this method returns nothing itself.
            taltanorReader.enableBackLight(enable, handler);

        }

        public void clearDisplay(DeviceResponseHandler handler)
        {
            taltanorReader.clearDisplay(handler);
        }

        public void writeText(int row, int column, DisplayTextCharset charset, string text, DeviceResponseHandler handler)
        {
            taltanorReader.writeText(row, column, charset, text, handler);
        }

        public void returnToHomeScreen(DeviceResponseHandler handler)
        {
            taltanorReader.returnToHomeScreen(handler);
        }

        public void showMenuOptions(string menuTitle, List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler handler)
        {
            taltanorReader.showMenuOptions(menuTitle, menuOptions, charset, handler);
        }
    }
}

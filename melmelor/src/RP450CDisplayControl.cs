/*
 * Implements DisplayControl by passing each call's arguments unchanged to an inner TaltanorReader.
 * It adds no checks, and results reach the caller only through the DeviceResponseHandler given
 * with each call.
 */
namespace melmelor
{
    using System.Collections.Generic;

    /// <summary>
    /// Forwards every call to its own TaltanorReader, a separate object from the RP450CDeviceManager
    /// instance.
    /// </summary>
    class RP450CDisplayControl : DisplayControl
    {
        /// <summary>
        /// Created together with the control, so the display control cached by RP450CDeviceManager
        /// keeps one reader for its whole lifetime.
        /// </summary>
        TaltanorReader taltanorReader = new TaltanorReader();

        public void enableBackLight(bool enable, DeviceResponseHandler handler)
        {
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

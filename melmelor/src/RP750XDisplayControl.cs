/*
 * Implements DisplayControl by forwarding each call, arguments unchanged, to its own IDTechReader.
 * That reader is created with the control and is distinct from the RP750XDeviceManager singleton.
 * Replies come back only through each call's DeviceResponseHandler.
 */
namespace melmelor
{
    using System.Collections.Generic;

    class RP750XDisplayControl : DisplayControl
    {
        IDTechReader idtechReader = new IDTechReader();

        public void enableBackLight(bool enable, DeviceResponseHandler handler)
        {
            idtechReader.enableBackLight(enable, handler);
        }

        public void clearDisplay(DeviceResponseHandler handler)
        {
            idtechReader.clearDisplay(handler);
        }

        public void writeText(int row, int column, DisplayTextCharset charset, string text, DeviceResponseHandler handler)
        {
            // Row, column and charset are passed on unchecked; any range rule is up to
            // IDTechReader.writeText.
            idtechReader.writeText(row, column, charset, text, handler);
        }

        public void returnToHomeScreen(DeviceResponseHandler handler)
        {
            idtechReader.returnToHomeScreen(handler);
        }

        public void showMenuOptions(string menuTitle, List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler handler)
        {
            idtechReader.showMenuOptions(menuTitle, menuOptions, charset, handler);
        }
    }
}

using System;
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Display adapter for the RP45BT. Every call goes unchanged to its own TaltanorReader instance,
    /// so row, column and charset rules come from that reader.
    /// </summary>
    class RP45BTDisplayControl : DisplayControl
    {
        private TaltanorReader taltanorReader = new TaltanorReader();

        public void enableBackLight(bool enable, DeviceResponseHandler handler)
        {
            taltanorReader.enableBackLight(enable, handler);
        }

        public void clearDisplay(DeviceResponseHandler handler)
        {
            taltanorReader.clearDisplay(handler);
        }

        public void writeText(int row, int column, DisplayTextCharset charset, String text, DeviceResponseHandler handler)
        {
            taltanorReader.writeText(row, column, charset, text, handler);
        }

        public void returnToHomeScreen(DeviceResponseHandler handler)
        {
            taltanorReader.returnToHomeScreen(handler);
        }

        /// <summary>
        /// The menu is sent in list order, which sets the order shown on screen.
        /// </summary>
        public void showMenuOptions(String menuTitle, List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler handler)
        {
            taltanorReader.showMenuOptions(menuTitle, menuOptions, charset, handler);
        }
    }
}

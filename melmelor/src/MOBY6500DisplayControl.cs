/*
 * Provides display control for the MOBY6500 by forwarding each call and its handler unchanged to a
 * TaltanorReader that this object creates. No argument is validated here, so the reader enforces
 * any limits on positions, charsets or menu contents.
 */
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Implementation of DisplayControl interface for MOBY6500
    /// which uses TaltanorReader.
    /// </summary>
    class MOBY6500DisplayControl : DisplayControl
    {
        /// <summary>
        /// Owns its own TaltanorReader; the methods only forward calls.
        /// </summary>
        TaltanorReader taltanorReader = new TaltanorReader();

        public void enableBackLight(bool enable, DeviceResponseHandler handler)
        {
            taltanorReader.enableBackLight(enable, handler); ;

        }

        public void clearDisplay(DeviceResponseHandler handler)
        {
            taltanorReader.clearDisplay(handler);
        }

        public void writeText(int row, int column, DisplayTextCharset charset, string text, DeviceResponseHandler handler)
        {
            // Row, column, charset and text are forwarded in the same order; results come back
            // only through the handler.
            taltanorReader.writeText(row, column, charset, text, handler);
        }

        public void returnToHomeScreen(DeviceResponseHandler handler)
        {
            taltanorReader.returnToHomeScreen(handler);
        }

        public void showMenuOptions(string menuTitle, List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler handler)
        {
            // The menu title and option list go to the reader untouched; an empty or null list is
            // not screened here.
            taltanorReader.showMenuOptions(menuTitle, menuOptions, charset, handler);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using Mode = emvswipeapi_pcwd.CheckCardMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The emvswipe engine (DeviceController) and its listener: the audio jack (DeviceSession2 through
    /// the jack stand-in) or a USB group-2 reader (the host engine through the usb_hid stand-in);
    /// each test ends the session it started.
    /// </summary>
    public abstract class IccChannel : IDisposable
    {
        internal readonly Listener<AudioRouteType> events = new Listener<AudioRouteType>();
        internal readonly DeviceController controller = DeviceController.Create(null);

        protected IccChannel()
        {
            controller.SetCardReader(events.Proxy);
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES", StringTable.fns(-1170986364) + ":" + StringTable.fns(-1170986357));
        }

        public virtual void Dispose()
        {
            if (controller.GetSessionState() == LinkState.Audio)
            {
                controller.Disconnect();
            }
            if (controller.GetSessionState() == LinkState.Bluetooth)
            {
                controller.StopSession();
                events.Expect("OnUsbFallback");
            }
        }

        internal static string Ascii(string text)
        {
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text));
        }
    }
}

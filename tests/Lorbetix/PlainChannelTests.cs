using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SimulatedReaders;
using Xunit;
using LinkMode = global::Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;
using Mode = wisepad_pcwd_ver1.CheckCardMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The wisepad engine (PaymentTerminal) and its listener, over its Bluetooth link (a socat
    /// pseudo-terminal) or its USB link (the usb_hid stand-in); each test stops the link it started.
    /// </summary>
    public abstract class PlainChannel : IDisposable
    {
        internal const string BluetoothUp = "OnBluetoothConnected", BluetoothDown = "OnBluetoothDisconnected",
            UsbUp = "OnUsbConnected", UsbDown = "OnUsbDisconnected", Error = "OnError", SelectApplication = "OnRequestSelectApplication",
            OnlineProcess = "OnRequestOnlineProcess", FinalConfirm = "OnRequestFinalConfirm";

        internal readonly Listener<IBluetoothEvents> events = new Listener<IBluetoothEvents>();
        internal readonly PaymentTerminal terminal = PaymentTerminal.GetInstance();
        internal readonly string pty = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));
        private Process socat;
        private SerialReader reader;

        protected PlainChannel()
        {
            terminal.SetListener(events.Proxy);
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES", StringTable.fns(-1170986370) + ":" + StringTable.fns(-1170986395));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LORBETIX_READER_PROTOCOL", null);
            // The link mode goes back to NONE on the thread that reports the stop, so wait for it.
            if (terminal.GetLinkState() == LinkMode.BLUETOOTH)
            {
                terminal.StopBluetooth();
                events.Expect(BluetoothDown);
            }
            if (terminal.GetLinkState() == LinkMode.USB)
            {
                terminal.StopUsb();
                events.Expect(UsbDown);
            }
            if (reader != null)
            {
                reader.Dispose();
            }
            if (socat != null && !socat.HasExited)
            {
                socat.Kill();
            }
        }

        /// <summary>A socat pty pair: the link opens the returned path, the reader (if any) PATH.dev.</summary>
        internal string Pty(bool withReader)
        {
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + pty + " pty,raw,echo=0,link=" + pty + ".dev") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(pty) && File.Exists(pty + ".dev")); i++)
            {
                Thread.Sleep(50);
            }
            if (withReader)
            {
                reader = new SerialReader(pty + ".dev");
            }
            return pty;
        }

        internal void Connect(string link)
        {
            if (link == "bluetooth")
            {
                terminal.StartBluetooth(Pty(true));
                events.Expect(BluetoothUp);
            }
            else
            {
                terminal.StartUsb();
                events.Expect(UsbUp);
            }
        }
    }

    /// <summary>
    /// A reader of the TLV protocol only, on the Bluetooth link (FacadeTests carry the jobs, and the
    /// same refusal on USB, through the facade).
    /// </summary>
    [Collection("UsbHid")]
    public class PlainChannelTests : PlainChannel
    {
        [Fact]
        public void AReaderOfTheTlvProtocolOnlyIsAnInvalidProtocol()
        {
            Environment.SetEnvironmentVariable("LORBETIX_READER_PROTOCOL", "tlv");
            terminal.StartBluetooth(Pty(true));
            Assert.Equal(DeviceError.INVALID_PROTOCOL, events.Expect(Error, typeof(DeviceError), typeof(string))[0]);
        }
    }
}

using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using LinkMode = Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;

/// <summary>
/// PaymentTerminal's Bluetooth link: the paired reader's serial port, opened by name and wrapped in
/// JALDAZO.BluetoothPort. GetPort hands the open port on when the facade switches the reader to the
/// TLV protocol (after Reset).
/// </summary>
internal sealed class BluetoothLink : PlainLink
{
    private JALDAZO.BluetoothPort port;

    internal BluetoothLink(PaymentTerminal terminal) : base(terminal)
    {
    }

    internal bool SendPacket(KeyDerivationBase packet)
    {
        return Send(packet);
    }

    internal void OnStatusReply(DerivedKeyProvider reply)
    {
        Answered();
    }

    /// <summary>HandleFrame's call for status 240/242; it passes no frames.</summary>
    internal void OnReadyStatus(DerivedKeyProvider reply, OutgoingFrame next)
    {
        Ready();
    }

    /// <summary>Opens the port; a port that does not open reports FAIL_TO_START_BTV2.</summary>
    internal void Open(string name)
    {
        try
        {
            SerialPort serial = new SerialPort(name, 115200);
            serial.Open();
            port = new JALDAZO.BluetoothPort(serial);
            port.setFunc(Receive);
            RaiseDataReceivedOnMono(serial);
        }
        catch (Exception e)
        {
            terminal.SetLinkMode(LinkMode.NONE);
            terminal.StartErrorRequest(DeviceError.FAIL_TO_START_BTV2, e.Message);
            return;
        }
        Begin();
    }

    internal void OnDataReply()
    {
        Answered();
    }

    internal void Close()
    {
        if (port != null)
        {
            port.stop();
            port = null;
        }
        terminal.BeginResetLink();
    }

    internal byte GetLastCommand()
    {
        return LastCommand;
    }

    internal JALDAZO.BluetoothPort GetPort()
    {
        return port;
    }

    protected override bool Write(byte[] bytes)
    {
        JALDAZO.BluetoothPort open = port;
        if (open == null || !open.Opened)
        {
            return false;
        }
        open.write(bytes);
        return true;
    }

    protected override void Connected()
    {
        terminal.BeginCloseLink();
    }

    /// <summary>
    /// Mono's SerialPort never raises DataReceived, which BluetoothPort waits on; under Mono a thread
    /// raises it through the port's own OnDataReceived while bytes wait, for as long as the port is
    /// open.
    /// </summary>
    private static void RaiseDataReceivedOnMono(SerialPort serial)
    {
        MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
        if (Type.GetType("Mono.Runtime") == null || raise == null)
        {
            return;
        }
        new Thread(() =>
        {
            while (serial.IsOpen)
            {
                try
                {
                    if (serial.BytesToRead > 0)
                    {
                        raise.Invoke(serial, new object[] { null });
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(10);
            }
        }) { IsBackground = true }.Start();
    }
}

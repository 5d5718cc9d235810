using System.Threading;
using LORBETIX_USB_HID;
using LinkMode = Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;

/// <summary>
/// PaymentTerminal's USB link to a group-1 reader (the first of its two VID/PID pairs that is
/// plugged in). The wire frames travel as a byte stream in output reports
/// [0x01][control hi][control lo][length hi][length lo][up to 58 bytes][XOR of bytes 1..] (control:
/// bits 7-4 the last report's index, 3-0 this one's) and come back in input reports [0x06][same]; a
/// report of length 0 is an acknowledgement and carries nothing.
/// </summary>
internal sealed class UsbLink : PlainLink
{
    private static readonly string[][] Pairs =
    {
        new string[] { StringTable.fns(-1170986392), StringTable.fns(-1170986395) },
        new string[] { StringTable.fns(-1170986370), StringTable.fns(-1170986395) }
    };

    private usb_hid device;

    private volatile bool running;

    internal UsbLink(PaymentTerminal terminal) : base(terminal)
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

    internal void Open()
    {
        Open(string.Empty);
    }

    /// <summary>
    /// Opens the first plugged-in pair whose VID and PID the device path names (any pair for an empty
    /// path); none reports FAIL_TO_START_USB.
    /// </summary>
    internal void Open(string name)
    {
        foreach (string[] pair in Pairs)
        {
            usb_hid hid = new usb_hid();
            if ((name.Length == 0 || name.Contains(pair[0]) && name.Contains(pair[1])) && usb_hid.USB_HID_Detect(pair[0], pair[1])
                && hid.USB_HID_Dev_Open(pair[0], pair[1]) == usb_hid.UsbConnectStatus.TARGET_DEVICE_OPENED)
            {
                device = hid;
                running = true;
                new Thread(ReadLoop) { IsBackground = true }.Start();
                Begin();
                return;
            }
        }
        terminal.SetLinkMode(LinkMode.NONE);
        terminal.StartErrorRequest(DeviceError.FAIL_TO_START_USB, string.Empty);
    }

    internal void OnDataReply()
    {
        Answered();
    }

    internal void Close()
    {
        running = false;
        if (device != null)
        {
            device.USB_HID_Dev_Close();
            device = null;
        }
        // A link whose reader refused the protocol goes on to the session manager: it never came
        // up here, so no disconnect is reported for it.
        if (!refused)
        {
            terminal.BeginDisconnect();
        }
    }

    internal byte GetLastCommand()
    {
        return LastCommand;
    }

    protected override bool Write(byte[] bytes)
    {
        usb_hid hid = device;
        int last = (bytes.Length - 1) / 58;
        for (int index = 0; index <= last; index++)
        {
            int length = System.Math.Min(58, bytes.Length - index * 58);
            byte[] report = new byte[hid == null ? 0 : hid.Get_OutputReportSize()];
            if (hid == null || last > 15 || report.Length < length + 6)
            {
                return false;
            }
            report[0] = 0x01;
            report[2] = (byte)(last << 4 | index);
            report[3] = (byte)(length >> 8);
            report[4] = (byte)length;
            System.Array.Copy(bytes, index * 58, report, 5, length);
            byte[] covered = new byte[length + 4];
            System.Array.Copy(report, 1, covered, 0, covered.Length);
            report[length + 5] = Checksum2.Compute(covered);
            if (!hid.USB_WriteData(ref report))
            {
                return false;
            }
        }
        return true;
    }

    protected override void Connected()
    {
        terminal.BeginDelayedNotify();
    }

    private void ReadLoop()
    {
        while (running)
        {
            usb_hid hid = device;
            byte[] report = new byte[64];
            if (hid == null || !hid.USB_ReadData(ref report, false, 1000) || report[0] != 0x06)
            {
                continue;
            }
            int length = report[3] << 8 | report[4];
            if (length > 0 && length + 6 <= report.Length)
            {
                byte[] bytes = new byte[length];
                System.Array.Copy(report, 5, bytes, 0, length);
                Receive(bytes);
            }
        }
    }
}

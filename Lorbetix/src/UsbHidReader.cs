using LORBETIX_USB_HID;
using System;
using System.Threading.Tasks;

/// <summary>
/// A USB HID reader transport. Messages are split into checksummed reports, sent pieces are counted
/// in pendingAcks, and a background poll reassembles replies into replyBuffer.
/// </summary>
sealed class UsbHidReader : ReaderBase
{
    private usb_hid hidDevice;
    private string vendorId;
    private string productId;
    private int reportSize;
    private int maxPayloadSize;
    private int messageCounter;
    private int lastDirection;
    private int pendingAcks;
    private ConnectionType connectionType;
    private AudioHost host;
    private AudioSink responseHandler;
    private Task pollingTask;

    internal UsbHidReader(AudioHost dev)
    {
        host = dev;
        // This buffer holds one reassembled reply. Readers reset and report an error if a reply
        // would exceed its size.
        replyBuffer = new byte[2000];
    }

    internal void LogDebug(string level)
    {
    }

    public bool HasPendingPackets()
    {
        if (pendingAcks > 0)
            return true;
        return false;
    }

    public void SetResponseHandler(AudioSink d)
    {
        this.responseHandler = d;
    }

    /// <summary>
    /// Sends an opening command, a single report that is not waited on (last is false). Polling
    /// starts only after a successful send.
    /// </summary>
    public bool TryStartSession()
    {
        this.SetMessageLength(6);

        SetMessage(TlvCodec2.HexStringToBytes(StringTable.fns(-1170933346)));

        if (SendMessage(false, 1000))
        {
            StartPolling();
            host.NotifyConnected();
            return true;
        }

        host.Log((LogLevel)16, string.Empty);
        return false;
    }

    /// <summary>
    /// Prefers the feature-report device if it is detected, otherwise falls back to the other
    /// vendor and product IDs using output reports.
    /// </summary>
    public override bool Connect()
    {
        hidDevice = new usb_hid();
        hidDevice.Async_mode = true;

        if (usb_hid.USB_HID_Detect(StringTable.fns(-1170986370), StringTable.fns(-1170986395)))
        {
            connectionType = ConnectionType.MAGTEK;
            vendorId = StringTable.fns(-1170986370);
            productId = StringTable.fns(-1170986395);
            LogDebug(StringTable.fns(-1170950090));
        }
        else
        {
            connectionType = ConnectionType.KEYBOARD;
            vendorId = StringTable.fns(-1170986364);
            productId = StringTable.fns(-1170986357);
            LogDebug(StringTable.fns(-1170950023));
        }
        if (hidDevice.USB_HID_Dev_Open(vendorId, productId) == usb_hid.UsbConnectStatus.TARGET_DEVICE_OPENED)
        {
            if (connectionType == ConnectionType.MAGTEK)
                reportSize = hidDevice.Get_FeatureReportSize();
            else
                reportSize = hidDevice.Get_OutputReportSize() - 1;

            // Each report carries a five-byte header and one checksum byte around the payload.
            maxPayloadSize = reportSize - 5 - 1;
            isOpen = true;
            return true;
        }
        return false;
    }

    public override void Disconnect()
    {
        hidDevice.USB_HID_Dev_Close();
        if (pollingTask != null)
        {
            // The device is closed first, so the poll loop can end. The wait is capped at one
            // second.
            pollingTask.Wait(1000);
            pollingTask = null;
        }
        isOpen = false;
    }

    public override bool IsAvailable()
    {
        return true;
    }

    /// <summary>
    /// Returns the zero-based index of the last packet. For example, with maxPayloadSize 58, a
    /// length of 120 gives 2, meaning three packets. A length of 0 gives -1.
    /// </summary>
    private int GetLastPacketIndex(int len)
    {
        return (len + maxPayloadSize - 1) / maxPayloadSize - 1;
    }

    /// <summary>
    /// Packs the 16-bit control word: bit 15 more, bit 14 ack, bits 13-11 direction, bits 10-8
    /// additional, bits 7-4 last index, bits 3-0 current index. Values wider than their field are
    /// masked off.
    /// </summary>
    private void EncodeControlWord(bool more, bool ack, int dir, int add, int remain, int current, out int dircur)
    {
        dircur = 0;
        if (more)
            dircur = dircur | 0x8000;
        if (ack)
            dircur = dircur | 0x4000;

        dircur = dircur | ((dir << 11) & 0x3800);
        dircur = dircur | ((add << 8) & 0x700);
        dircur = dircur | ((remain << 4) & 0xF0);
        dircur = dircur | (current & 0x0F);
    }

    private void DecodeControlWord(int dirrc, out bool more, out bool ack, out int dir, out int add, out int remain, out int current)
    {
        if ((dirrc & 0x8000) != 0)
            more = true;
        else
            more = false;

        if ((dirrc & 0x4000) != 0)
            ack = true;
        else
            ack = false;

        dir = (dirrc & 0x3800) >> 11;
        add = (dirrc & 0x700) >> 8;
        remain = (dirrc & 0x0F0) >> 4;
        current = dirrc & 0x0F;
    }

    /// <summary>
    /// Report layout: a report ID byte, the control word and length each big-endian, the payload,
    /// then a checksum over the control word, length and payload.
    /// </summary>
    private void BuildReport(int stx, int len, byte[] data, int start, out byte[] hidreport)
    {
        hidreport = new byte[len + 6];
        if (connectionType == ConnectionType.MAGTEK)
            hidreport[0] = 0x03;
        else
            hidreport[0] = 0x01;

        hidreport[1] = (byte)((stx >> 8) & 0xFF);
        hidreport[2] = (byte)(stx & 0xFF);
        hidreport[3] = (byte)((len >> 8) & 0xFF);
        hidreport[4] = (byte)(len & 0xFF);
        Array.Copy(data, start, hidreport, 5, len);

        byte[] LRC_calc = new byte[len + 4];
        Array.Copy(hidreport, 1, LRC_calc, 0, 4 + len);

        hidreport[5 + len] = Checksum2.ComputeLrc(LRC_calc);
    }

    public override bool SendMessage(bool last, int nextTimeout)
    {
        LogDebug(StringTable.fns(-1170933341));

        while (pendingAcks > 0) ;

        int tosend, total;
        int start = 0;

        total = GetMessageLength();
        if (!isOpen)
        {
            host.Log(LogLevel.NotConnected, string.Empty);
            return false;
        }

        tosend = GetLastPacketIndex(total);
        // Nothing is sent for an empty message.
        if (tosend < 0)
            return false;

        byte[] payload, bytemf;
        int i;
        int current = 0;
        byte[] shortpayload;
        int dirrc;
        int additional = 0;

        // Clears any stale feature reports so that old replies are not taken as acknowledgements
        // for this message.
        DrainFeatureReports();

        for (i = 0; i < tosend + 1; ++i)
        {
            current = i;
            EncodeControlWord(false, false, messageCounter, additional, tosend, current, out dirrc);
            if (tosend == current)
            {
                messageCounter++;
                // The direction field is three bits wide, and the counter cycles through 0 to 6.
                messageCounter = messageCounter % 7;
            }

            if (total > maxPayloadSize)
            {
                BuildReport(dirrc, maxPayloadSize, GetMessage(), start, out payload);
                start += maxPayloadSize;
                total -= maxPayloadSize;

                if (connectionType == ConnectionType.MAGTEK)
                {
                    LogDebug(StringTable.fns(-1170933323) + TlvCodec2.BytesToHex(payload));
                    if (!hidDevice.USB_WriteFeatureReport(ref payload))
                        return false;
                    // Each non-final packet waits for its acknowledgement before the next one is
                    // sent.
                    pendingAcks++;
                    WaitForReady(nextTimeout, pendingAcks);
                }
                else
                {
                    LogDebug(StringTable.fns(-1170932220) + TlvCodec2.BytesToHex(payload));
                    if (!hidDevice.USB_WriteData(ref payload))
                    {
                        host.Log(LogLevel.CommError, string.Empty);
                        return false;
                    }
                    pendingAcks++;
                    WaitForReady(nextTimeout, pendingAcks);
                }
            }
            else
            {
                if (connectionType == ConnectionType.MAGTEK)
                {
                    BuildReport(dirrc, total, GetMessage(), start, out bytemf);
                    LogDebug(StringTable.fns(-1170932118) + TlvCodec2.BytesToHex(bytemf));
                    if (!hidDevice.USB_WriteFeatureReport(ref bytemf))
                        return false;

                    // A single-packet message is not waited on here. It is waited on only when
                    // last is set.
                    if (tosend > 0)
                    {
                        pendingAcks++;
                        WaitForReady(nextTimeout, pendingAcks);
                    }
                }
                else
                {
                    BuildReport(dirrc, total, GetMessage(), start, out bytemf);
                    LogDebug(StringTable.fns(-1170932036) + TlvCodec2.BytesToHex(bytemf));

                    shortpayload = new byte[reportSize];
                    // The final packet is padded or clipped to the fixed report size.
                    Array.Copy(bytemf, 0, shortpayload, 0, Math.Min(bytemf.Length, shortpayload.Length));
                    LogDebug(StringTable.fns(-1170931963) + TlvCodec2.BytesToHex(shortpayload));
                    if (!hidDevice.USB_WriteData(ref shortpayload))
                        return false;

                    if (tosend > 0)
                    {
                        pendingAcks++;
                        WaitForReady(nextTimeout, pendingAcks);
                    }
                }
            }
        }

        if (last)
        {
            pendingAcks++;
            return WaitForReady(nextTimeout, pendingAcks);
        }
        return true;
    }

    public override bool WaitForIdle(int idleTimeOut)
    {
        return false;
    }

    /// <summary>
    /// Polls every 50 ms until the acknowledgement count drops below expected or the timeout
    /// passes.
    /// </summary>
    public bool WaitForReady(int lastTimeout, int expected)
    {
        for (int i = 0; i * 50 < lastTimeout; ++i)
        {
            if (pendingAcks < expected)
                return true;
            TlvCodec2.Sleep(50);
        }
        return false;
    }

    public void StartPolling()
    {
        pollingTask = Task.Factory.StartNew<Task>(PollLoop);
    }

    public void DrainFeatureReports()
    {
        byte[] inputBuffer = new byte[reportSize];

        if (connectionType == ConnectionType.MAGTEK)
        {
            do
            {
                // Repeats until the device reports a zero length, meaning its queue is empty.
                inputBuffer[0] = 0x03;  //Status request
                inputBuffer[1] = 0;     //Length=0
                hidDevice.USB_ReadFeatureReport(ref inputBuffer);
                LogDebug(StringTable.fns(-1170931901) + TlvCodec2.BytesToHex(inputBuffer));
            } while (inputBuffer[1] != 0);
        }
    }

    /// <summary>
    /// Reads feature reports until a full reply is reassembled, an empty acknowledgement arrives,
    /// or about timeout/10 reads go by with no data. Every exit decrements pendingAcks once, except
    /// that a timeout does not take it below zero.
    /// </summary>
    public bool ReadResponse(int timeout)
    {
        int len;
        byte[] data, hidreport;
        int num;
        byte[] remain;
        int remainCount;
        bool status = true;

        num = timeout / 10;
        hidreport = new byte[reportSize];

        while (num > 0)
        {
            TlvCodec2.Sleep(10);
            hidreport[0] = 0x03;    //Status request only for F/D report
            status = hidDevice.USB_ReadFeatureReport(ref hidreport);
            LogDebug(StringTable.fns(-1170931848) + TlvCodec2.BytesToHex(hidreport));
            if (hidreport[1] != 0 & status)
            {
                data = new byte[hidreport.Length - 1];
                Array.Copy(hidreport, 1, data, 0, hidreport.Length - 1);

                len = (data[3] << 8) + data[4];
                if (len > 0)
                {
                    // Any data resets the idle budget, so multi-packet replies are not cut short.
                    num = 500;
                    // Oversized lengths are rejected before copying, which keeps the indexes
                    // inside data and replyBuffer.
                    if (len + 6 > data.Length || receivedLength + len > replyBuffer.Length)
                    {
                        receivedLength = 0;
                        host.Log(LogLevel.CommError, ErrorMessages.edz);
                        pendingAcks--;
                        return false;
                    }
                    remain = new byte[len + 4];
                    Array.Copy(data, 1, remain, 0, len + 4);
                    if (data[len + 5] != Checksum2.ComputeLrc(remain))
                    {
                        receivedLength = 0;
                        host.Log(LogLevel.CommError, ErrorMessages.edz);
                        pendingAcks--;
                        return false;
                    }
                    int current;
                    byte[] packet, message;
                    int dirrc = (data[1] << 8) + data[2];
                    int additional;
                    bool more, ack;
                    DecodeControlWord(dirrc, out more, out ack, out lastDirection, out additional, out remainCount, out current);
                    if (additional != 0)
                    {
                        host.Log(LogLevel.CommError, String.Empty);
                        pendingAcks--;
                        return false;
                    }
                    packet = new byte[len];
                    Array.Copy(remain, 4, packet, 0, len);
                    Array.Copy(packet, 0, replyBuffer, receivedLength, len);
                    receivedLength += len;
                    // When the current index equals the last index, this is the final piece. The
                    // full message is then handed to responseHandler and the buffer is reset.
                    if (current == remainCount) // Last packet
                    {
                        if (remainCount > 0)
                            SendAcknowledgement(remainCount, current);
                        SetReplyLength(receivedLength);
                        receivedLength = 0;
                        pendingAcks--;
                        message = new byte[GetReplyLength()];
                        Array.Copy(replyBuffer, message, GetReplyLength());
                        responseHandler.OnMessageReceived(message);
                        return true;    // return true if current packet is last packet of message
                    }
                    // Acknowledges an intermediate packet so that the device sends the next one.
                    SendAcknowledgement(remainCount, current);
                }
                else
                {
                    pendingAcks--;
                    return true;
                }
            }
            else
                --num;
        }

        if (pendingAcks > 0)
            pendingAcks--;
        return false;
    }

    /// <summary>
    /// The output-report path. Report ID 0x06 carries framed data. Any other non-blank report
    /// reopens the device and clears pendingAcks.
    /// </summary>
    public bool ReadData(int timeOut)
    {
        LogDebug(StringTable.fns(-1170931819));
        byte[] data;
        int len, num;
        byte[] remain;
        int remainCount;
        int num1 = timeOut;
        // Timeouts under 100 still allow at least 100 waits of 10 ms each.
        if (num1 >= 100)
            num = timeOut / 10;
        else
            num = 100;

        data = new byte[reportSize];
        while (this.IsOpen())
        {
            Array.Clear(data, 0, data.Length);
            LogDebug(StringTable.fns(-1170931780));
            if (!hidDevice.USB_ReadData(ref data, false, num1))
            {
                LogDebug(StringTable.fns(-1170931758));
                hidDevice.USB_HID_Dev_Open(vendorId, productId);
                break;
            }
            LogDebug(StringTable.fns(-1170932721) + TlvCodec2.BytesToHex(data));
            while (num > 0)
            {
                if (data[0] == 0x06)
                    break;
                --num;
                TlvCodec2.Sleep(10);
            }
            if (data[0] == 0x06)
            {
                len = (data[3] << 8) + data[4];
                if (len > 0)
                {
                    if (len + 6 > data.Length || receivedLength + len > replyBuffer.Length)
                    {
                        receivedLength = 0;
                        host.Log(LogLevel.CommError, ErrorMessages.eea);
                        return false;
                    }
                    remain = new byte[len + 4];
                    Array.Copy(data, 1, remain, 0, len + 4);
                    if (data[len + 5] != Checksum2.ComputeLrc(remain))
                    {
                        receivedLength = 0;
                        host.Log(LogLevel.CommError, ErrorMessages.eea);
                        return false;
                    }
                    int current;
                    byte[] message;
                    byte[] dataBuffer;
                    int dirrc = (data[1] << 8) + data[2];
                    bool more, ack;
                    int additional;
                    DecodeControlWord(dirrc, out more, out ack, out lastDirection, out additional, out remainCount, out current);
                    dataBuffer = new byte[len];
                    Array.Copy(remain, 4, dataBuffer, 0, len);
                    Array.Copy(dataBuffer, 0, replyBuffer, receivedLength, len);
                    receivedLength += len;
                    if (current == remainCount) // Last packet
                    {
                        if (remainCount > 0)
                            SendAcknowledgement(remainCount, current);
                        SetReplyLength(receivedLength);
                        receivedLength = 0;
                        pendingAcks--;
                        message = new byte[GetReplyLength()];
                        Array.Copy(replyBuffer, message, GetReplyLength());
                        responseHandler.OnMessageReceived(message);
                        return true;    // return true if current packet is last packet of message
                    }
                    else
                        SendAcknowledgement(remainCount, current);
                }
                else
                {
                    LogDebug(StringTable.fns(-1170932679));
                    pendingAcks--;
                    return true;
                }
            }
            else
            {
                if (System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Replace(StringTable.fns(-1170951369), string.Empty) != string.Empty)
                    host.Log(LogLevel.CommError, string.Empty);
                hidDevice.USB_HID_Dev_Open(vendorId, productId);
                pendingAcks = 0;
                return false;
            }
            TlvCodec2.Sleep(100);
        }

        pendingAcks = 0;
        return false;
    }

    /// <summary>
    /// Sends an empty acknowledgement report that echoes the last and current packet indexes.
    /// </summary>
    public override void SendAcknowledgement(int remain, int current)
    {
        int dirrc;
        EncodeControlWord(false, false, 0, 0, remain, current, out dirrc);
        byte[] sndresponse;
        BuildReport(dirrc, 0, GetMessage(), 0, out sndresponse);
        if (connectionType == ConnectionType.MAGTEK)
        {
            LogDebug(StringTable.fns(-1170932641) + TlvCodec2.BytesToHex(sndresponse));
            this.hidDevice.USB_WriteFeatureReport(ref sndresponse);
        }
        else
        {
            LogDebug(StringTable.fns(-1170932641) + TlvCodec2.BytesToHex(sndresponse));
            this.hidDevice.USB_WriteData(ref sndresponse);
        }
    }

    /// <summary>
    /// Reads are done under lock(this) so that a poll does not overlap other locked access. The
    /// loop stops when IsOpen() becomes false.
    /// </summary>
    private async Task PollLoop()
    {
        while (this.IsOpen())
        {
            if (connectionType == ConnectionType.MAGTEK)
            {
                lock (this)
                {
                    ReadResponse(1000);
                }
            }
            else
            {
                lock (this)
                {
                    ReadData(1000);
                }
            }
            await Task.Delay(100);
        }
    }
}

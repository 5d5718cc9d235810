using System;
using System.Collections.Generic;

internal sealed partial class CardReaderController
{
    #region Methods - send messages to reader

    #region Methods - send messages to reader - private

    // Sends a command with the given channel and optional data.
    internal void SendRaw(byte[] command, byte channel, byte[] data)
    {
        Log(StringTable.fns(-1170953397));

        // CurrentMessage is set before the lock is taken, so SendCode can resend this message even
        // when no transport is attached.
        CurrentMessage = new CommandMessage(command, DefaultFlag, channel, data);

        lock (syncLock)
        {
            // With no transport the message is stored but not sent, and no error is reported.
            if (transport != null)
            {
                transport.WriteMessage(CurrentMessage);
            }
        }
    }

    // Sends a command with the given channel and no data.
    internal void SendRaw(byte[] command, byte channel)
    {
        Log(StringTable.fns(-1170953397));

        SendRaw(command, channel, null);
    }

    // Resends the current message on the given channel until the resend limit is reached.
    internal void SendCode(byte code)
    {
        Log(StringTable.fns(-1170953378));

        // Once SendCount reaches MaxSendCount no more retries go out; an error is reported
        // instead, and which error depends on the channel code.
        if (SendCount < MaxSendCount)
        {
            if (CurrentMessage != null)
            {
                SendCount++;
                // The retry is a copy of the current message with the new code set on it, so
                // CurrentMessage keeps its original channel for later retries.
                CommandMessage retry = CurrentMessage.Clone();
                retry.SetChannel(code);
                lock (syncLock)
                {
                    if (transport != null)
                    {
                        transport.WriteMessage(retry);
                    }
                }
            }
        }
        else
        {
            // Failures on these two channels are reported with their own message, and the method
            // returns before the general error.
            if (code == Channel.Default || code == Channel.fcw)
            {
                Session.Log(LogLevel.CommError, ErrorMessages.edx);
                return;
            }
            Session.Log(LogLevel.CommError, ErrorMessages.edu);
        }
    }

    #endregion Methods - send messages to reader - private

    #region Checks

    // Whether a transport is present and the reader is online.
    internal bool CanSend()
    {
        // With no transport, NotConnected is reported with an empty message and nothing is sent.
        if (transport == null)
        {
            Session.Log(LogLevel.NotConnected, string.Empty);
            return false;
        }

        // An offline reader is handled by Session.ReportNotConnected(), and the caller must not send.
        if (!Session.IsConnected())
        {
            Session.ReportNotConnected();
            return false;
        }

        return true;
    }

    /// <summary>
    /// This always returns true, so the IsReady checks in the callers never stop a send.
    /// </summary>
    internal bool IsReady()
    {
        return true;
    }

    #endregion Checks

    #region Callers

    // Starts the handshake with a short padding block.
    internal bool StartHandshake()
    {
        Log(StringTable.fns(-1170953361));

        if (!Session.IsConnected())
        {
            Session.ReportNotConnected();
            return false;
        }

        string data = string.Empty;
        // The first field advertises the buffer size of the current transport; the reader sees
        // this before any other field, so it must stay first.
        string sizeField = TlvCodec2.EncodeField(AudioSink.BufferSizes[transport.GetChannelIndex()], ResourceKeys.LookupText125);
        data += sizeField;

        // The short handshake always sends exactly 10 padding bytes, 0 through 9, whatever the
        // buffer size.
        byte[] padding = new byte[10];
        for (int i = 0; i < padding.Length; i++)
        {
            // Each padding byte is its index modulo 256, so the pattern repeats 0..255 in buffers
            // longer than 256 bytes.
            padding[i] = (byte)(i & 255);
        }
        data += TlvCodec2.EncodeField(padding, ResourceKeys.LookupText137);

        if (StringUtil.SameText(Session.Settings.GetDevice().GetFirmwareVersion(), StringTable.fns(-1170979393))
            || StringUtil.SameText(Session.Settings.GetDevice().GetFirmwareVersion(), StringTable.fns(-1170979378)))
        {
            // For the two session values matched here, the transport flag is cleared before the
            // handshake is sent; every other value leaves it as it was.
            transport.amq = false;
        }

        // A plain handshake is not chunked; StartFileTransfer is the only caller shown that sets
        // this to true.
        Chunked = false;
        // Every new message resets the resend counter, so SendCode's limit counts retries of this
        // message only.
        SendCount = 0;
        CurrentMessage = new CommandMessage(CommandCodes.eid, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
        lock (syncLock)
        {
            transport.WriteMessage(CurrentMessage);
        }

        return true;
    }

    // Starts the handshake with a padding block that fills the transport's buffer.
    internal bool StartLongHandshake()
    {
        Log(StringTable.fns(-1170953355));

        if (!Session.IsConnected())
        {
            Session.ReportNotConnected();
            return false;
        }

        string data = string.Empty;
        string sizeField = TlvCodec2.EncodeField(AudioSink.BufferSizes[transport.GetChannelIndex()], ResourceKeys.LookupText125);
        data += sizeField;

        // The padding is sized so the whole block fills the transport buffer: buffer size minus
        // the size field already in data (data.Length / 2 bytes, since data is hex) minus 10 bytes
        // left for the padding field's own tag and length and the message framing. For example,
        // with a 256-byte buffer and a 6-byte size field, the padding is 256 - 10 - 6 = 240 bytes.
        byte[] padding = new byte[AudioSink.BufferSizes[transport.GetChannelIndex()] - 10 - data.Length / 2];
        for (int i = 0; i < padding.Length; i++)
        {
            padding[i] = (byte)(i & 255);
        }
        data += TlvCodec2.EncodeField(padding, ResourceKeys.LookupText137);

        if (StringUtil.SameText(Session.Settings.GetDevice().GetFirmwareVersion(), StringTable.fns(-1170979393))
            || StringUtil.SameText(Session.Settings.GetDevice().GetFirmwareVersion(), StringTable.fns(-1170979378)))
        {
            transport.amq = false;
        }

        Chunked = false;
        SendCount = 0;
        CurrentMessage = new CommandMessage(CommandCodes.eid, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
        lock (syncLock)
        {
            transport.WriteMessage(CurrentMessage);
        }

        return true;
    }

    // Starts a chunked file transfer with the given hex block.
    internal void StartFileTransfer(string hex)
    {
        lock (syncLock)
        {
            // CanSend runs inside the lock, so the transport cannot change between the check and
            // the send below.
            if (!CanSend())
            {
                return;
            }

            if (!TlvCodec2.IsValidHex(hex))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170953320));
                return;
            }

            // The length is hex characters divided by two, i.e. bytes; an 8-character hex string
            // gives a length of 4.
            string data = ResourceKeys.LookupText137 + TlvCodec2.EncodeLength(StringUtil.GetLength(hex) / 2) + hex;
            Chunked = true;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.eid, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Sends the name, value and check of the current key entry.
    internal void SendEntryTriple()
    {
        Log(StringTable.fns(-1170953309));

        lock (syncLock)
        {
            if (transport == null)
            {
                Session.Log(LogLevel.NotConnected, string.Empty);
                return;
            }

            if (!Session.IsConnected())
            {
                Session.ReportNotConnected();
                return;
            }

            // EntryIndex must be a valid index into KeyNames, KeyValues and KeyDescriptions at once; the three
            // arrays are read in parallel.
            string name = KeyNames[EntryIndex];
            string keyValue = KeyValues[EntryIndex];
            string check = KeyDescriptions[EntryIndex];

            string data = string.Empty;
            // Each value is hex, so its byte length is its string length divided by two; the three
            // fields go out in the order name, value, check.
            data = data + ResourceKeys.LookupText117 + TlvCodec2.EncodeLength(name.Length / 2) + name;
            data = data + ResourceKeys.LookupText140 + TlvCodec2.EncodeLength(keyValue.Length / 2) + keyValue;
            data = data + ResourceKeys.LookupText114 + TlvCodec2.EncodeLength(check.Length / 2) + check;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.eky, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Sends the next entry, or reports the collected status messages when all are sent.
    internal void SendNextEntry()
    {
        Log(StringTable.fns(-1170953280));

        // Once every entry is sent, or there are none, the collected status messages are reported
        // and nothing more is sent. This check comes before the transport check, so the final
        // report happens even when disconnected.
        if (Entries == null || ChunkIndex >= Entries.Length)
        {
            Session.ReportStatuses(StatusMessages);
            return;
        }

        if (transport == null)
        {
            Session.Log(LogLevel.NotConnected, string.Empty);
            return;
        }

        if (!Session.IsConnected())
        {
            Session.ReportNotConnected();
            return;
        }

        string entry = Entries[ChunkIndex];
        string data = ResourceKeys.LookupText114 + TlvCodec2.EncodeLength(entry.Length / 2) + entry;
        // The index moves forward before the send, so a failed send is not retried by calling this
        // method again; only SendCode resends it.
        ChunkIndex++;

        SendCount = 0;
        CurrentMessage = new CommandMessage(CommandCodes.eky, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
        transport.WriteMessage(CurrentMessage);
    }

    // Sends one chunk of the payload together with the last chunk index.
    internal void SendChunk(int index)
    {
        lock (syncLock)
        {
            if (transport == null)
            {
                Session.Log(LogLevel.NotConnected, string.Empty);
                return;
            }

            if (!Session.IsConnected())
            {
                Session.ReportNotConnected();
                return;
            }

            string data = string.Empty;
            string field;

            // This is the index of the last chunk, the number of chunks minus one. For example, a
            // 2500-byte payload with a ChunkSize of 1000 gives ceil(2.5) - 1 = 2.
            field = TlvCodec2.EncodeByType((int)Math.Ceiling((double)Payload.Length / ChunkSize) - 1, typeof(int));
            data = data + ResourceKeys.LookupText170 + TlvCodec2.EncodeLength(field.Length / 2) + field;

            field = TlvCodec2.EncodeByType(index, typeof(int));
            data = data + ResourceKeys.LookupText169 + TlvCodec2.EncodeLength(field.Length / 2) + field;

            // The last chunk holds only the bytes left over: with 2500 bytes and a ChunkSize of
            // 1000, chunk 2 holds 500 bytes. The index must stay at or below the last chunk index,
            // or the length goes negative.
            byte[] chunk = new byte[Math.Min(ChunkSize, Payload.Length - index * ChunkSize)];
            Array.Copy(Payload, index * ChunkSize, chunk, 0, chunk.Length);
            field = TlvCodec2.EncodeByType(chunk, typeof(byte[]));
            data = data + ResourceKeys.LookupText101 + TlvCodec2.EncodeLength(field.Length / 2) + field;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.eja, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Sends a reset request with an empty value.
    internal void RequestReset()
    {
        Log(StringTable.fns(-1170953238));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string value = string.Empty;
            // The value is empty, so this field carries a length of zero.
            string data = ResourceKeys.LookupText112 + TlvCodec2.EncodeLength(value.Length / 2) + value;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ekg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void FinishSession()
    {
        Log(StringTable.fns(-1170953229));

        // The transport is closed and the audio state is finished only when AudioConfig.IsAudioSessionOpen is
        // set; otherwise this call only logs.
        if (AudioConfig.IsAudioSessionOpen)
        {
            transport.Close();
            AudioConfig.End();
        }
    }

    // Requests the reader's identity.
    internal void RequestIdentity()
    {
        Log(StringTable.fns(-1170954214));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string data;
            string command;

            // On a secure USB session with authentication pending, the authenticated identity
            // command is sent once. RequiresAuth is cleared first, so the next call sends the
            // normal request.
            if (Session.GetLinkKind() == ConnectionState.Usb && AudioHost.GetCurrentSessionMode() == SessionMode.Secure && RequiresAuth)
            {
                RequiresAuth = false;
                command = TlvCodec2.BytesToHex(CommandCodes.eik);
                // The wrapped command code goes in as a hex field: its byte length followed by its
                // hex.
                data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(StringUtil.GetLength(command) / 2) + command;

                SendCount = 0;
                CurrentMessage = new CommandMessage(CommandCodes.emi, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
                transport.WriteMessage(CurrentMessage);
                return;
            }

            command = TlvCodec2.BytesToHex(CommandCodes.eii);
            data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(command.Length / 2) + command;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.emg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void RunLoader()
    {
        Log(StringTable.fns(-1170954206));

        new CardCommandSender(Session, this, transport).SendRequest();
    }

    internal void RunSync()
    {
        Log(StringTable.fns(-1170954175));

        new Saver(Session, this, transport).SaveConfigRecord();
    }

    // Requests the reader's version.
    internal void RequestVersion()
    {
        Log(StringTable.fns(-1170954154));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string command = TlvCodec2.BytesToHex(CommandCodes.eka);
            string data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(command.Length / 2) + command;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.emg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void SendConfigValue()
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string command = TlvCodec2.BytesToHex(CommandCodes.eqi);
            string data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(StringUtil.GetLength(command) / 2) + command;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.emg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void SendDeviceName()
    {
        Log(StringTable.fns(-1170954122));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string command = TlvCodec2.BytesToHex(CommandCodes.eju);
            string data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(command.Length / 2) + command;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.emg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Encodes the given options and sends them to the reader.
    internal void LoadSlotTable(Dictionary<string, object> options)
    {
        Log(StringTable.fns(-1170954082));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string field;
            object value;
            string data = string.Empty;

            // The buffer-size field always leads, even when options is null; in that case only
            // this field is sent.
            field = TlvCodec2.EncodeField(AudioSink.BufferSizes[transport.GetChannelIndex()], ResourceKeys.LookupText125);
            data += field;
            // RequiresAuth is cleared here and set again only by a slot value of zero below, so it
            // never carries over from an earlier call.
            RequiresAuth = false;

            if (options != null)
            {
                try
                {
                    // Each option is optional. A missing key adds nothing, but a value that cannot
                    // be encoded reports its own error and stops the whole send.
                    value = StringUtil.Get(options, StringTable.fns(-1170988333));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText88);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977491));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988313));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText156);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977463));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988276));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.dpi);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977572));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988262));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText37);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977566));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988241));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.dst);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980131));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988225));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText196);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980123));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988210));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText197);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980084));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170985486));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText17);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977748));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988194));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText223);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980076));
                            return;
                        }
                    }

                    value = StringUtil.Get(options, StringTable.fns(-1170988181));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText328);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954080));
                            return;
                        }
                    }

                    // A slot value of zero requires authentication on a secure USB session.
                    value = StringUtil.Get(options, StringTable.fns(-1170988166));
                    if (value != null)
                    {
                        try
                        {
                            int? slot = null;
                            // The slot may come as an int or as a numeric string; any other type
                            // adds no slot field and raises no error.
                            if (value is int)
                            {
                                slot = (int)value;
                            }
                            else if (value is string)
                            {
                                slot = IntegerParser.ParseInt((string)value);
                            }

                            if (slot.HasValue)
                            {
                                if (slot.Value == 0)
                                {
                                    RequiresAuth = true;
                                }

                                // On a secure USB session with slot zero, the slot field is left
                                // out; the message is sent with the authenticated command code
                                // instead.
                                if (Session.GetLinkKind() != ConnectionState.Usb || AudioHost.GetCurrentSessionMode() != SessionMode.Secure || !RequiresAuth)
                                {
                                    // The slot is sent offset by two, so slot 0 goes out as 2 and
                                    // slot 3 as 5.
                                    field = TlvCodec2.EncodeField(slot.Value + 2, ResourceKeys.LookupText397);
                                    if (field != null)
                                    {
                                        data += field;
                                    }
                                    else
                                    {
                                        Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954037));
                                        return;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // Any other exception while reading the options stops the send with a generic
                    // invalid-input error.
                    Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954032));
                    return;
                }
            }

            // The command code chosen below depends on RequiresAuth as left by the slot handling
            // above.
            Compressed = false;
            SendCount = 0;
            if (Session.GetLinkKind() == ConnectionState.Usb && AudioHost.GetCurrentSessionMode() == SessionMode.Secure && RequiresAuth)
            {
                CurrentMessage = new CommandMessage(CommandCodes.eik, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            }
            else
            {
                CurrentMessage = new CommandMessage(CommandCodes.eii, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            }
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void RequestSettings()
    {
        Log(StringTable.fns(-1170954016));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            if (!IsReady())
            {
                return;
            }

            string command = TlvCodec2.BytesToHex(CommandCodes.eon);
            string data = ResourceKeys.LookupText150 + TlvCodec2.EncodeLength(command.Length / 2) + command;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.emg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void RunExport()
    {
        Log(StringTable.fns(-1170953984));

        new Exporter(Session, this, transport).RequestExtendedInfo();
    }

    internal void RunImport(Dictionary<string, object> options)
    {
        Log(StringTable.fns(-1170953939));

        new Importer(Session, this, transport).Import(options);
    }

    internal void RunRefresh()
    {
        Log(StringTable.fns(-1170953933));

        new Refresher(Session, this, transport).RequestStatus();
    }

    internal void RequestLogin()
    {
        lock (syncLock)
        {
            Log(StringTable.fns(-1170953889));

            if (!CanSend())
            {
                return;
            }

            if (!IsReady())
            {
                return;
            }

            string value = StringTable.fns(-1170988750);
            string data = ResourceKeys.LookupText168 + TlvCodec2.EncodeLength(value.Length / 2) + value;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.eig, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void RunFill(Dictionary<string, object> options)
    {
        Log(StringTable.fns(-1170953881));

        new Filler(Session, this, transport).Fill(options);
    }

    internal void RunBind(Dictionary<string, object> options)
    {
        Log(StringTable.fns(-1170953852));

        new Binder(Session, this, transport).Bind(options);
    }

    // Encodes the profile options, including the encryption parameters and data block, and sends them.
    internal void SendProfile(Dictionary<string, object> profile)
    {
        Log(StringTable.fns(-1170953810));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string data = string.Empty;
            string field;
            // The profile always starts with the buffer-size field; the option fields that follow
            // are added in a fixed order.
            data += TlvCodec2.EncodeField(AudioSink.BufferSizes[transport.GetChannelIndex()], ResourceKeys.LookupText125);

            object value = StringUtil.Get(profile, StringTable.fns(-1170988194));
            if (value != null)
            {
                field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText103);
                if (field != null)
                {
                    data += field;
                }
                else
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }

            value = StringUtil.Get(profile, StringTable.fns(-1170988262));
            if (value != null)
            {
                field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText37);
                if (field != null)
                {
                    data += field;
                }
                else
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }

            object encryptionParam1 = StringUtil.Get(profile, StringTable.fns(-1170989181));
            object encryptionParam2 = StringUtil.Get(profile, StringTable.fns(-1170989144));
            object encryptionParam3 = StringUtil.Get(profile, StringTable.fns(-1170989134));
            object encryptionParam4 = StringUtil.Get(profile, StringTable.fns(-1170953778));
            // The four encryption parameters are encoded together, and only when at least one of
            // them is present.
            if (encryptionParam1 != null || encryptionParam2 != null || encryptionParam3 != null || encryptionParam4 != null)
            {
                field = TlvCodec2.EncodeEncryptionParams(encryptionParam1, encryptionParam2, encryptionParam3, encryptionParam4);
                if (field == null)
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
                data += field;
            }

            object dataValue = StringUtil.Get(profile, StringTable.fns(-1170978677));
            object dataOption = StringUtil.Get(profile, StringTable.fns(-1170953762));
            if (dataValue != null)
            {
                // The data option is used only together with the data value; an option given
                // without a value is ignored.
                field = TlvCodec2.EncodeDataTlv(dataValue, dataOption);
                if (field == null)
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
                data += field;
            }

            value = StringUtil.Get(profile, StringTable.fns(-1170989104));
            if (value != null)
            {
                field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText151);
                if (field != null)
                {
                    data += field;
                }
                else
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }

            value = StringUtil.Get(profile, StringTable.fns(-1170953756));
            if (value != null)
            {
                field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText102);
                if (field != null)
                {
                    data += field;
                }
                else
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ejg, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Encodes the limit options and sends them.
    internal void SendLimits(Dictionary<string, object> limits)
    {
        Log(StringTable.fns(-1170952696));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string field;
            object value;
            string data = string.Empty;

            // A null limits dictionary sends the command with an empty body.
            if (limits != null)
            {
                try
                {
                    value = StringUtil.Get(limits, StringTable.fns(-1170952675));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText112);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952681));
                            return;
                        }
                    }

                    value = StringUtil.Get(limits, StringTable.fns(-1170977832));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText76);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952647));
                            return;
                        }
                    }

                    value = StringUtil.Get(limits, StringTable.fns(-1170988262));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText37);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170977566));
                            return;
                        }
                    }

                    value = StringUtil.Get(limits, StringTable.fns(-1170988241));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.dst);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980131));
                            return;
                        }
                    }

                    value = StringUtil.Get(limits, StringTable.fns(-1170988225));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText196);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980123));
                            return;
                        }
                    }

                    value = StringUtil.Get(limits, StringTable.fns(-1170988210));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText197);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170980084));
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text becomes the error message.
                    Session.Log(LogLevel.InvalidInput, ex.ToString() ?? string.Empty);
                    return;
                }
            }

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ela, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Validates the device configuration and sends its two encoded values.
    internal void LoadSlotTable(Dictionary<string, string> config)
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            // The whole config is validated before any field is encoded, so an invalid config
            // sends nothing.
            if (!TlvCodec2.ValidateDeviceConfig(config))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952629));
                return;
            }

            string data = string.Empty;
            if (config != null)
            {
                try
                {
                    string field;
                    object value = StringUtil.Get(config, StringTable.fns(-1170952609));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText186);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }

                    value = StringUtil.Get(config, StringTable.fns(-1170952599));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText25);
                        if (field != null)
                        {
                            data += field;
                        }
                        else
                        {
                            Session.Log(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.Log(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.enc, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Validates the hex profile name and sends it.
    internal void SendProfileName(string name)
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            if (!TlvCodec2.IsValidHex(name))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170953320));
                return;
            }

            Dictionary<string, string> config = new Dictionary<string, string>();
            // The name is wrapped in a one-entry config so it passes the same validation as the
            // full device config.
            StringUtil.Put(config, StringTable.fns(-1170952603), name);
            if (!TlvCodec2.ValidateDeviceConfig(config))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952590));
                return;
            }

            string data = ResourceKeys.LookupText185 + TlvCodec2.EncodeLength(name.Length / 2) + name;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ena, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
        }
    }

    internal void RequestLock()
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            SendCount = 0;
            // On a serial connection, the lock request carries a value and ResumeFlag becomes 1;
            // on other connections it goes with no data and ResumeFlag 0. PendingItems is cleared
            // on both paths.
            if (GetConnectionState() == ConnectionState.Serial)
            {
                ResumeFlag = 1;
                PendingItems = null;
                string value = StringTable.fns(-1170983963);
                string data = ResourceKeys.LookupText185 + TlvCodec2.EncodeLength(value.Length / 2) + value;
                CurrentMessage = new CommandMessage(CommandCodes.emy, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            }
            else
            {
                ResumeFlag = 0;
                PendingItems = null;
                CurrentMessage = new CommandMessage(CommandCodes.emy, DefaultFlag, Channel.Default, null);
            }
            transport.WriteMessage(CurrentMessage);
        }
    }

    // Requests all known tags.
    internal void SendFullConfig()
    {
        Log(StringTable.fns(-1170952546));

        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string data = string.Empty;
            string tags = string.Empty;
            // The order of the tags here decides the order of the tag list sent to the reader.
            tags += ResourceKeys.LookupText51;
            tags += ResourceKeys.LookupText93;
            tags += ResourceKeys.LookupText59;
            tags += ResourceKeys.LookupText57;
            tags += ResourceKeys.LookupText61;
            tags += ResourceKeys.LookupText63;
            tags += ResourceKeys.LookupText174;
            tags += ResourceKeys.dns;
            tags += ResourceKeys.LookupText67;
            tags += ResourceKeys.LookupText79;
            tags += ResourceKeys.LookupText80;
            tags += ResourceKeys.LookupText81;
            tags += ResourceKeys.LookupText119;
            tags += ResourceKeys.LookupText130;
            tags += ResourceKeys.LookupText132;
            tags += ResourceKeys.LookupText53;
            tags += ResourceKeys.LookupText154;
            tags += ResourceKeys.LookupText155;
            tags += ResourceKeys.LookupText110;
            tags += ResourceKeys.LookupText90;
            tags += ResourceKeys.LookupText89;
            tags += ResourceKeys.LookupText231;
            tags += ResourceKeys.LookupText233;
            tags += ResourceKeys.LookupText241;
            tags += ResourceKeys.LookupText83;
            tags += ResourceKeys.LookupText242;
            tags += ResourceKeys.LookupText243;
            tags += ResourceKeys.LookupText259;
            tags += ResourceKeys.LookupText262;
            tags += ResourceKeys.LookupText263;
            tags += ResourceKeys.LookupText322;
            tags += ResourceKeys.LookupText323;
            tags += ResourceKeys.LookupText345;
            tags += ResourceKeys.LookupText346;
            tags += ResourceKeys.LookupText370;
            tags += ResourceKeys.LookupText372;
            tags += ResourceKeys.LookupText374;
            tags += ResourceKeys.LookupText376;
            tags += ResourceKeys.LookupText366;
            tags += ResourceKeys.LookupText368;
            tags += ResourceKeys.LookupText439;
            tags += ResourceKeys.LookupText441;
            tags += ResourceKeys.LookupText340;
            tags += ResourceKeys.LookupText398;
            tags += ResourceKeys.LookupText409;
            tags += ResourceKeys.LookupText410;
            tags += ResourceKeys.LookupText394;
            tags += ResourceKeys.LookupText395;
            data = data + ResourceKeys.dom + TlvCodec2.EncodeLength(StringUtil.GetLength(tags) / 2) + tags;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ehj, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
            // Both flags are reset only after the request has been handed to the transport.
            SkipCheck = false;
            Aborted = false;
        }
    }

    // Requests the tags that belong to the given field names; unknown or unsupported names are reported.
    internal void SendTags(List<string> fields)
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string data = string.Empty;
            string tags = string.Empty;

            // A null list is an error, but an empty list still sends a request, with only the tags
            // that are always added.
            if (fields == null)
            {
                Session.Log(LogLevel.InvalidInput, string.Empty);
                return;
            }

            bool allKnown = true;
            string unknown = string.Empty;
            int unknownCount = 0;
            // Every unknown name is collected and joined with a separator, so all of them are
            // reported in one error rather than just the first.
            for (int i = 0; i < StringUtil.GetCount(fields); i++)
            {
                if (!TlvCodec2.IsKnownField(StringUtil.ItemAt(fields, i)))
                {
                    allKnown = false;
                    if (unknownCount == 0)
                    {
                        unknown += StringUtil.ItemAt(fields, i);
                    }
                    else
                    {
                        unknown = unknown + StringTable.fns(-1170978015) + StringUtil.ItemAt(fields, i);
                    }
                    unknownCount++;
                }
            }

            if (!allKnown)
            {
                // One unknown name gets the singular prefix, and several get the plural prefix.
                if (unknownCount == 1)
                {
                    unknown = StringTable.fns(-1170952540) + unknown;
                }
                else
                {
                    unknown = StringTable.fns(-1170952501) + unknown;
                }
                Session.Log(LogLevel.InvalidInput, unknown);
                return;
            }

            if (TlvCodec2.ListContains(fields, FieldKeys.box))
            {
                tags += ResourceKeys.LookupText51;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.boy))
            {
                tags += ResourceKeys.LookupText53;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.boz))
            {
                tags += ResourceKeys.LookupText110;
            }
            // Several field names map to the same tag, so a tag is added once however many of its
            // names were asked for.
            if (TlvCodec2.ListContains(fields, FieldKeys.bpa) || TlvCodec2.ListContains(fields, FieldKeys.bpb) || TlvCodec2.ListContains(fields, FieldKeys.bpc))
            {
                tags += ResourceKeys.LookupText132;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpd))
            {
                tags += ResourceKeys.LookupText130;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpf))
            {
                tags += ResourceKeys.LookupText57;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpg))
            {
                tags += ResourceKeys.LookupText59;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bph))
            {
                tags += ResourceKeys.LookupText67;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpi))
            {
                tags += ResourceKeys.dns;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpe) || TlvCodec2.ListContains(fields, FieldKeys.bpj))
            {
                tags += ResourceKeys.LookupText63;
                tags += ResourceKeys.LookupText174;
                tags += ResourceKeys.LookupText241;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpk))
            {
                tags += ResourceKeys.LookupText93;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpl) || TlvCodec2.ListContains(fields, FieldKeys.bpm) || TlvCodec2.ListContains(fields, FieldKeys.bpn)
                || TlvCodec2.ListContains(fields, FieldKeys.bpw) || TlvCodec2.ListContains(fields, FieldKeys.bpx) || TlvCodec2.ListContains(fields, FieldKeys.bpy))
            {
                tags += ResourceKeys.LookupText79;
                tags += ResourceKeys.LookupText80;
                tags += ResourceKeys.LookupText81;
                tags += ResourceKeys.LookupText83;
                tags += ResourceKeys.LookupText242;
                tags += ResourceKeys.LookupText243;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpo))
            {
                tags += ResourceKeys.LookupText119;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpp))
            {
                tags += ResourceKeys.LookupText61;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpq) || TlvCodec2.ListContains(fields, FieldKeys.bpr))
            {
                tags += ResourceKeys.LookupText154;
                tags += ResourceKeys.LookupText155;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bps) || TlvCodec2.ListContains(fields, FieldKeys.bpt))
            {
                tags += ResourceKeys.LookupText90;
                tags += ResourceKeys.LookupText89;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpu))
            {
                tags += ResourceKeys.LookupText231;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpv))
            {
                tags += ResourceKeys.LookupText233;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bpz))
            {
                tags += ResourceKeys.LookupText259;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqa) || TlvCodec2.ListContains(fields, FieldKeys.bqb))
            {
                tags += ResourceKeys.LookupText262;
                tags += ResourceKeys.LookupText263;
            }
            // These names are known but cannot be queried; asking for one fails the whole request,
            // even after other tags were collected.
            if (TlvCodec2.ListContains(fields, FieldKeys.bqc))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952540) + FieldKeys.bqc);
                return;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqd) || TlvCodec2.ListContains(fields, FieldKeys.bqe))
            {
                tags += ResourceKeys.LookupText322;
                tags += ResourceKeys.LookupText323;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqf))
            {
                tags += ResourceKeys.LookupText325;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqg) || TlvCodec2.ListContains(fields, FieldKeys.bqh) || TlvCodec2.ListContains(fields, FieldKeys.bqi))
            {
                tags += ResourceKeys.LookupText339;
                tags += ResourceKeys.LookupText340;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqj))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952540) + FieldKeys.bqj);
                return;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqk))
            {
                Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170952540) + FieldKeys.bqk);
                return;
            }

            // These three tags go into every request, whatever fields were asked for.
            tags += ResourceKeys.LookupText345;
            tags += ResourceKeys.LookupText346;
            tags += ResourceKeys.LookupText441;

            if (TlvCodec2.ListContains(fields, FieldKeys.bqm) || TlvCodec2.ListContains(fields, FieldKeys.bqn) || TlvCodec2.ListContains(fields, FieldKeys.bqo)
                || TlvCodec2.ListContains(fields, FieldKeys.bqp) || TlvCodec2.ListContains(fields, FieldKeys.bqq) || TlvCodec2.ListContains(fields, FieldKeys.bqr))
            {
                tags += ResourceKeys.LookupText370;
                tags += ResourceKeys.LookupText372;
                tags += ResourceKeys.LookupText374;
                tags += ResourceKeys.LookupText376;
                tags += ResourceKeys.LookupText366;
                tags += ResourceKeys.LookupText368;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqt))
            {
                tags += ResourceKeys.LookupText439;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.bqv) || TlvCodec2.ListContains(fields, FieldKeys.bqw) || TlvCodec2.ListContains(fields, FieldKeys.bqx)
                || TlvCodec2.ListContains(fields, FieldKeys.bqy) || TlvCodec2.ListContains(fields, FieldKeys.bqz))
            {
                tags += ResourceKeys.LookupText398;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.brb) || TlvCodec2.ListContains(fields, FieldKeys.brc))
            {
                tags += ResourceKeys.LookupText394;
                tags += ResourceKeys.LookupText395;
            }
            if (TlvCodec2.ListContains(fields, FieldKeys.brd) || TlvCodec2.ListContains(fields, FieldKeys.bre))
            {
                tags += ResourceKeys.LookupText409;
                tags += ResourceKeys.LookupText410;
            }

            // The tag list is sent as a single field whose length is its hex length divided by
            // two.
            data = data + ResourceKeys.dom + TlvCodec2.EncodeLength(StringUtil.GetLength(tags) / 2) + tags;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ehj, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
            SkipCheck = false;
            Aborted = false;
        }
    }

    // Requests the standard tags together with the given named tag block.
    internal void SendNamedTag(string tag)
    {
        lock (syncLock)
        {
            if (!CanSend())
            {
                return;
            }

            string data = string.Empty;
            string tags = string.Empty;
            tags += ResourceKeys.LookupText51;
            tags += ResourceKeys.LookupText93;
            tags += ResourceKeys.LookupText59;
            tags += ResourceKeys.LookupText57;
            tags += ResourceKeys.LookupText61;
            tags += ResourceKeys.LookupText63;
            tags += ResourceKeys.LookupText174;
            tags += ResourceKeys.dns;
            tags += ResourceKeys.LookupText67;
            tags += ResourceKeys.LookupText79;
            tags += ResourceKeys.LookupText80;
            tags += ResourceKeys.LookupText81;
            tags += ResourceKeys.LookupText119;
            tags += ResourceKeys.LookupText130;
            tags += ResourceKeys.LookupText132;
            tags += ResourceKeys.LookupText53;
            tags += ResourceKeys.LookupText154;
            tags += ResourceKeys.LookupText155;
            tags += ResourceKeys.LookupText110;
            tags += ResourceKeys.LookupText90;
            tags += ResourceKeys.LookupText89;
            tags += ResourceKeys.LookupText231;
            tags += ResourceKeys.LookupText233;
            tags += ResourceKeys.LookupText241;
            tags += ResourceKeys.LookupText83;
            tags += ResourceKeys.LookupText242;
            tags += ResourceKeys.LookupText243;
            tags += ResourceKeys.LookupText259;
            tags += ResourceKeys.LookupText262;
            tags += ResourceKeys.LookupText263;
            tags += ResourceKeys.LookupText322;
            tags += ResourceKeys.LookupText323;
            tags += ResourceKeys.LookupText345;
            tags += ResourceKeys.LookupText346;
            data = data + ResourceKeys.dom + TlvCodec2.EncodeLength(StringUtil.GetLength(tags) / 2) + tags;
            // The named tag block follows the standard tag list as its own field. It is not
            // validated as hex here.
            data = data + ResourceKeys.LookupText347 + TlvCodec2.EncodeLength(StringUtil.GetLength(tag) / 2) + tag;

            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ehj, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(data));
            transport.WriteMessage(CurrentMessage);
            SkipCheck = false;
            Aborted = false;
        }
    }

    #endregion Callers

    #endregion Methods - send messages to reader
}

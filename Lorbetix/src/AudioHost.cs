using System.Collections.Generic;
using System.IO;

/// <summary>
/// The BBDevice engine, the facade's session manager. It owns the CardReaderController, opens its
/// transport on one channel (USB HID, a Bluetooth port or the audio jack), sends each command
/// through the controller's builders, and reports through IDeviceCallbacks; a raw command's reply
/// goes to ICommandCallbacks. Its error reports (Log, NotifyError, Notify, ReportError, getLog) all reach
/// IDeviceCallbacks.onLog, or the Logger while no callbacks are set.
/// </summary>
internal sealed class AudioHost
{
    private static SessionMode sessionMode = SessionMode.EMV_SRED;
    /// <summary>
    /// The settings of the current connection, with the reader it reaches.
    /// </summary>
    internal readonly ConnectionSettings Settings = new ConnectionSettings();
    internal IDeviceCallbacks Callbacks;
    internal ICommandCallbacks CommandCallbacks;
    private readonly CardReaderController controller;
    private readonly SessionManager manager = new SessionManager();
    private ConnectionState link = ConnectionState.Disconnected;
    private bool active;
    private bool debugMode;
    private static AudioHost instance;
    private static readonly object instanceLock = new object();

    internal AudioHost()
    {
        controller = new CardReaderController(this);
    }

    /// <summary>
    /// The process's engine, shared by the facade and DeviceController: each registers its callbacks
    /// before it starts a link. The session is used only by the first call.
    /// </summary>
    internal static AudioHost GetInstance(DeviceSession session)
    {
        lock (instanceLock)
        {
            if (instance == null)
            {
                instance = new AudioHost();
            }
            return instance;
        }
    }

    /// <summary>
    /// The facade's session manager: the same engine GetInstance gives DeviceController.
    /// </summary>
    internal static AudioHost Create(DeviceSession session)
    {
        return GetInstance(session);
    }

    /// <summary>
    /// A TLV text as its tags' values (the parser's form of each tag as the key).
    /// </summary>
    internal static Dictionary<string, string> ParseMap(string text)
    {
        return TlvParser.DecodeToTagMap(text);
    }

    /// <summary>
    /// Tags and their hex values as one TLV text.
    /// </summary>
    internal static string SerializeMap(Dictionary<string, string> map)
    {
        string tlv = string.Empty;
        foreach (KeyValuePair<string, string> entry in map)
        {
            tlv += entry.Key + TlvCodec2.EncodeLength(entry.Value.Length / 2) + entry.Value;
        }
        return tlv;
    }

    /// <summary>
    /// The public decodeTlv and encodeTlv: the same codec as ParseMap and SerializeMap.
    /// </summary>
    internal static Dictionary<string, string> DecodeTlv(string tlv)
    {
        return ParseMap(tlv);
    }

    internal static string EncodeTlv(Dictionary<string, string> data)
    {
        return SerializeMap(data);
    }

    internal static SessionMode getSessionMode()
    {
        return sessionMode;
    }

    internal static SessionMode GetCurrentSessionMode()
    {
        return sessionMode;
    }

    internal void SetDeviceCallbacks(IDeviceCallbacks callbacks)
    {
        Callbacks = callbacks;
    }

    internal void SetCommandCallbacks(ICommandCallbacks callbacks)
    {
        CommandCallbacks = callbacks;
    }

    /// <summary>
    /// Whether the facade routes its commands here; the engine answers either way.
    /// </summary>
    internal void SetActive(bool isActive)
    {
        active = isActive;
    }

    /// <summary>
    /// Whether printLog's debug output reaches the Logger.
    /// </summary>
    internal void SetDebugMode(bool enabled)
    {
        debugMode = enabled;
    }

    #region Connection

    /// <summary>
    /// The device path names the reader the facade found; the transport finds it again itself.
    /// </summary>
    internal void StartUsbDevice(string path)
    {
        Open(ConnectionState.Usb, null);
    }

    internal void DetectUsbDevice()
    {
        Open(ConnectionState.Usb, null);
    }

    internal void AttachPort(JALDAZO.BluetoothPort port)
    {
        Open(ConnectionState.Serial, port);
    }

    /// <summary>
    /// The audio jack: a transport of neither USB nor Bluetooth kind.
    /// </summary>
    internal void StartAudio()
    {
        Open(ConnectionState.Connected, null);
    }

    private void Open(ConnectionState kind, JALDAZO.BluetoothPort port)
    {
        link = kind;
        controller.CreateTransport(kind, new MemoryStream(), new MemoryStream(), new MemoryStream(), Settings.GetDevice(),
            new CommandOptions(), Settings, false, null, new Dictionary<string, string>(), port, manager);
        controller.StartTransport();
        if (controller.GetConnectionState() != ConnectionState.Connected)
        {
            controller.ReleaseTransport(ConnectionState.Disconnected);
            Log(LogLevel.NotConnected, string.Empty);
        }
    }

    internal void Stop()
    {
        controller.ReleaseTransport(controller.GetConnectionState());
    }

    internal void Disconnect()
    {
        ConnectionState was = link;
        link = ConnectionState.Disconnected;
        if (was == ConnectionState.Usb && Callbacks != null)
        {
            Callbacks.onUsbDisconnected();
        }
    }

    internal void InitHid()
    {
        Stop();
        Disconnect();
    }

    /// <summary>
    /// The Bluetooth link is lost in DirectMode: the controller closes its transport.
    /// </summary>
    internal void FinalizeSession()
    {
        controller.FinishSession();
    }

    /// <summary>
    /// Lets go of the link the host holds (DeviceController's session release).
    /// </summary>
    internal void Release()
    {
        Stop();
    }

    /// <summary>
    /// Takes the audio jack up again (DeviceController's pending audio session).
    /// </summary>
    internal void Resume()
    {
        StartAudio();
    }

    /// <summary>
    /// Whether a command still waits for the reader's answer.
    /// </summary>
    internal bool IsBusy()
    {
        return CardReaderController.CurrentMessage != null;
    }

    /// <summary>
    /// The kind of link the transport was opened on.
    /// </summary>
    internal ConnectionState GetLinkKind()
    {
        return link;
    }

    internal ConnectionState getConnectionState()
    {
        return controller.GetConnectionState();
    }

    /// <summary>
    /// Whether the reader can take a command now.
    /// </summary>
    internal bool IsConnected()
    {
        return controller.GetConnectionState() == ConnectionState.Connected;
    }

    /// <summary>
    /// What follows a command the reader could not take.
    /// </summary>
    internal void ReportNotConnected()
    {
        Log(LogLevel.NotConnected, string.Empty);
    }

    /// <summary>
    /// The USB session has started.
    /// </summary>
    internal void NotifyConnected()
    {
        if (Callbacks != null)
        {
            Callbacks.onReturnConnectResult(true);
        }
    }

    #endregion Connection

    #region Reports

    internal void Log(LogLevel level, string message)
    {
        if (Callbacks != null)
        {
            Callbacks.onLog(level, message);
        }
        else
        {
            Logger.WriteLog(string.Concat(level, " ", message));
        }
    }

    internal void Notify(LogLevel level, string message)
    {
        Log(level, message);
    }

    internal void ReportError(LogLevel level, string message)
    {
        Log(level, message);
    }

    internal void getLog(LogLevel level, string message)
    {
        Log(level, message);
    }

    internal void NotifyError(ErrorCode error)
    {
        getLog(error, string.Empty);
    }

    internal void getLog(ErrorCode error)
    {
        getLog(error, string.Empty);
    }

    internal void getLog(ErrorCode error, string message)
    {
        if (Callbacks != null)
        {
            Callbacks.onError(error, message);
        }
    }

    /// <summary>
    /// The statuses the reader gave for a run of entries, each reported with its entry number.
    /// </summary>
    internal void ReportStatuses(Dictionary<int, string> statuses)
    {
        foreach (KeyValuePair<int, string> status in statuses)
        {
            Log(LogLevel.DEBUG, string.Concat(status.Key, " ", status.Value));
        }
    }

    internal void Notify(CardInfo info)
    {
        if (Callbacks != null)
        {
            Callbacks.onReturnCardInfo(info);
        }
    }

    internal void printLog(string message)
    {
        if (debugMode)
        {
            Logger.WriteLog(message);
        }
    }

    /// <summary>
    /// The audio output has changed its sample rate.
    /// </summary>
    internal void OnSampleRateChanged(AudioStream stream)
    {
        printLog(string.Concat(stream.GetSampleRate()));
    }

    /// <summary>
    /// The audio output has played out.
    /// </summary>
    internal void OnPlaybackFinished()
    {
        printLog(string.Empty);
    }

    #endregion Reports

    #region Commands

    internal void GetDeviceInfo()
    {
        controller.StartCardRequest();
    }

    internal void GetDeviceInfoFields(List<string> keys)
    {
        controller.SendTags(keys);
    }

    internal void QueryStatus()
    {
        controller.SendQueryStatus();
    }

    internal void ResetDevice()
    {
        controller.SendResetRequest();
    }

    /// <summary>
    /// The options go out as the check-card fields, mode first; slot 0 on a secure USB session
    /// sends the authenticated form.
    /// </summary>
    internal void CheckCard(Dictionary<string, object> data)
    {
        controller.LoadSlotTable(data);
    }

    /// <summary>
    /// Cancels the check-card command in the form CheckCard sent it.
    /// </summary>
    internal void CancelCheckCard()
    {
        controller.RequestIdentity();
    }

    internal void StartEmv(Dictionary<string, object> request)
    {
        controller.ProcessRequest(request);
    }

    internal void SelectApplication(int index)
    {
        controller.SendIndexCommand(index);
    }

    internal void SendOnlineProcessResult(string tlv)
    {
        controller.SendHexPayload(tlv);
    }

    internal void SendFinalConfirmResult(bool isConfirmed)
    {
        controller.SendToggleOption(isConfirmed ? 1 : 0);
    }

    /// <summary>
    /// The time goes out as six two-digit numbers, YYMMDDhhmmss.
    /// </summary>
    internal void SendTerminalTime(string terminalTime)
    {
        controller.SendHexBlock(terminalTime);
    }

    /// <summary>
    /// The reader powers itself off.
    /// </summary>
    internal void powerDown()
    {
        controller.SendPowerOff();
    }

    internal void resetDevice()
    {
        controller.SendResetRequest();
    }

    internal void CloseSession()
    {
        controller.SendEndSession();
    }

    /// <summary>
    /// A whole reader frame as hex; its reply reaches ICommandCallbacks.
    /// </summary>
    internal void SendCommand(string command)
    {
        controller.SendRawData(command);
    }

    internal void getCAPKList()
    {
        controller.RequestLock();
    }

    internal void getCAPKDetail(string location)
    {
        controller.SendProfileName(location);
    }

    internal void findCAPKLocation(Dictionary<string, string> data)
    {
        controller.LoadSlotTable(data);
    }

    internal void updateCAPK(CapkRecord capk)
    {
        controller.SendTransactionRecord(capk);
    }

    internal void updateTerminalSetting(string tlv)
    {
        controller.SendTlvRecord(tlv);
    }

    internal void encryptDataWithSettings(Dictionary<string, object> data)
    {
        controller.SendProfile(data);
    }

    internal void encryptPin(Dictionary<string, object> data)
    {
        controller.SendLimits(data);
    }

    internal void SendPinEntryResult(string pin)
    {
        controller.SendAsciiBytes(pin);
    }

    internal void CancelPinEntry()
    {
        controller.RunSync();
    }

    internal void ControlLed(Dictionary<string, object> data)
    {
        controller.SendIndexedEntries(data);
    }

    internal void getEmvCardData()
    {
        controller.DisableSwipeMode();
    }

    internal void getEmvCardNumber()
    {
        controller.EnableSwipeMode();
    }

    internal void SendBlockTable(Dictionary<int, string[]> blocks)
    {
        controller.LoadSlotTable(blocks);
    }

    internal void StartVas(Dictionary<string, object> options)
    {
        controller.SendVasConfiguration(options);
    }

    /// <summary>
    /// NFC detection goes out as the VAS merchant configuration, with its terminal mode.
    /// </summary>
    internal void startNfcDetection(Dictionary<string, object> data)
    {
        controller.SendVasConfiguration(data);
    }

    /// <summary>
    /// The next queued entry of the terminal-setting update; after the last, its statuses.
    /// </summary>
    internal void SendNext()
    {
        controller.SendNextEntry();
    }

    internal void StartPinEntry(Dictionary<string, object> data)
    {
        controller.SendCardData(data);
    }

    internal void InjectSessionKey(Dictionary<string, string> data)
    {
        controller.SendProfile(data);
    }

    internal void StartPrint(Dictionary<string, object> request)
    {
        controller.SendTerminalInfo(request);
    }

    /// <summary>
    /// The print data goes out in chunks, from the first.
    /// </summary>
    internal void SendPrintData(byte[] data)
    {
        controller.StoreDataAndRequest(data);
    }

    internal void updateAID(Dictionary<string, string> data)
    {
        controller.SendLimits(data);
    }

    internal void updateAID(string tlv)
    {
        controller.SendHexPayload(tlv);
    }

    internal void updateTerminalSettings(string tlv)
    {
        controller.SendEncodedCommand(tlv);
    }

    internal void updateGprsSettings(Dictionary<string, string> data)
    {
        controller.SendConfigRecord(data);
    }

    internal void updateWiFiSettings(Dictionary<string, string> data)
    {
        controller.SendExtendedConfig(data);
    }

    internal void readAID(string appIndex)
    {
        controller.InjectKey(appIndex);
    }

    internal void readGprsSettings()
    {
        controller.SendDefaultTlv();
    }

    internal void readWiFiSettings()
    {
        controller.SendDefaultTlvList();
    }

    /// <summary>
    /// Only the whitelisted tags and the DF8400-DF847F range may be read.
    /// </summary>
    internal void readTerminalSetting(string tag)
    {
        controller.SendTlv(tag);
    }

    /// <summary>
    /// The four functions internalFunction3 takes by token, each with its hex-decoded parameters.
    /// </summary>
    internal void StartTransactionEmv(string amount, string cashbackAmount)
    {
        controller.RunComputerOperation(amount, cashbackAmount);
    }

    internal void SetEnablePin(string enablePin)
    {
        controller.RunLineOperation(enablePin);
    }

    internal void StartEmvWithCheckCard(string emvOption, string amount, string cashbackAmount)
    {
        controller.RunAmountOperation(emvOption, amount, cashbackAmount);
    }

    internal void SetEnableAid(string aidKey, string enableAidValue)
    {
        controller.RunSignOperation(aidKey, enableAidValue);
    }

    #endregion Commands

    #region More commands

    /// <summary>
    /// A command that no builder in the reader's command set here carries: the reader is not
    /// asked, and the caller hears CommandNotSupported.
    /// </summary>
    private void Unsupported(string command)
    {
        Log(LogLevel.CommandNotSupported, command);
    }

    internal void UpdateUniParamDevice()
    {
        controller.SendStatusRequest();
    }

    /// <summary>
    /// The PIN goes out empty.
    /// </summary>
    internal void BypassPinEntry()
    {
        controller.RequestReset();
    }

    internal void CheckDeviceHere()
    {
        controller.SendAckRequest();
    }

    internal void PowerOnIcc()
    {
        controller.SendStatusQuery();
    }

    internal void PowerOnIcc(Dictionary<string, object> data)
    {
        controller.SendStatusQuery();
    }

    internal void PowerOffIcc()
    {
        controller.SendFlushRequest();
    }

    internal void PowerOffIcc(Dictionary<string, object> data)
    {
        controller.SendFlushRequest();
    }

    /// <summary>
    /// The amount SetAmount kept is dropped before a StartEmv sends it.
    /// </summary>
    internal void CancelSetAmount()
    {
        CardReaderController.currentOperation = string.Empty;
    }

    /// <summary>
    /// The cancel request: while the reader waits for the application, the transaction ends
    /// canceled.
    /// </summary>
    internal void CancelSelectApplication()
    {
        controller.SendCancelRequest();
    }

    internal void getEmvReportList()
    {
        Unsupported("getEmvReportList");
    }

    internal void SelectAccountType(int index)
    {
        controller.SendMenuChoice(index);
    }

    /// <summary>
    /// The APDU goes out as the hex under its key; the reader answers an empty one with its error.
    /// </summary>
    internal void SendApdu(Dictionary<string, object> data)
    {
        controller.SendHexCommand(System.Convert.ToString(StringUtil.Get(data, StringTable.fns(-1170987424))));
    }

    internal void getEmvReport(string index)
    {
        Unsupported("getEmvReport");
    }

    internal void SendAmountConfirmFlag(bool isConfirmed)
    {
        SetAmountConfirmResult(isConfirmed);
    }

    /// <summary>
    /// The final confirmation's form with data: the flag picks the command, the TLV goes with it.
    /// </summary>
    internal void SendFinalConfirmResult(bool isConfirmed, string tlv)
    {
        controller.SendFlaggedValue(isConfirmed ? 1 : 0, tlv);
    }

    internal void SendTaggedBlock(string block)
    {
        Unsupported("SendTaggedBlock");
    }

    internal void QueryHostState()
    {
        powerDown();
    }

    internal void QueryHostInfo()
    {
        enterStandbyMode();
    }

    internal void QueryHostConfig()
    {
        resetDevice();
    }

    internal void QueryHostStatus()
    {
        DisableAccountSelection();
    }

    internal void SendHostRequest(Dictionary<string, object> data)
    {
        Unsupported("SendHostRequest");
    }

    internal void SendHostCommand(Dictionary<string, object> data)
    {
        Unsupported("SendHostCommand");
    }

    internal void SendHostQuery(Dictionary<string, object> data)
    {
        Unsupported("SendHostQuery");
    }

    internal void SendHostRecord(string record)
    {
        updateTerminalSettings(record);
    }

    internal void SendHostText(string text)
    {
        readAID(text);
    }

    internal void SendHostMap(Dictionary<string, string> data)
    {
        updateAID(data);
    }

    internal void SendHostValue(string value)
    {
        updateAID(value);
    }

    /// <summary>
    /// DeviceController's stopNfcDetection.
    /// </summary>
    internal void SendHostData(Dictionary<string, object> data)
    {
        stopNfcDetection(data);
    }

    /// <summary>
    /// DeviceController's nfcDataExchange.
    /// </summary>
    internal void SendHostOptions(Dictionary<string, object> options)
    {
        nfcDataExchange(options);
    }

    internal void SendHostSettings(Dictionary<string, object> settings)
    {
        EnableAccountSelection(settings);
    }

    /// <summary>
    /// DeviceController's initSession.
    /// </summary>
    internal void SendHostString(string text)
    {
        initSession(text);
    }

    /// <summary>
    /// DeviceController's raw command (internalFunction3); its reply reaches ICommandCallbacks.
    /// </summary>
    internal void SendHostName(string name)
    {
        SendCommand(name);
    }

    /// <summary>
    /// The amount, cashback, currency and transaction type become the amount block that
    /// TransactionRequest2 sends with the next StartEmv carrying no amount of its own. Without an
    /// exponent the currency's comes from TlvCodec2.TagTypes.
    /// </summary>
    internal bool SetAmount(Dictionary<string, object> data)
    {
        string block = TlvCodec2.BuildTransactionData(StringUtil.Get(data, StringTable.fns(-1170985486)), StringUtil.Get(data, StringTable.fns(-1170988543)),
            StringUtil.Get(data, StringTable.fns(-1170988524)), StringUtil.Get(data, StringTable.fns(-1170985596)), new int[1], StringUtil.Get(data, StringTable.fns(-1170987957)));
        if (block == null)
        {
            Log(LogLevel.InvalidInput, string.Empty);
            return false;
        }
        CardReaderController.currentOperation = block;
        return true;
    }

    internal void GetFirmwareAndSettings()
    {
        Unsupported("GetFirmwareAndSettings");
    }

    internal void SendCustomMode(int index)
    {
        Unsupported("SendCustomMode");
    }

    internal void SendCustomModeSync()
    {
        Unsupported("SendCustomModeSync");
    }

    internal void ResetPin(int pinAttempts)
    {
        Unsupported("ResetPin");
    }

    internal void StartDirectSession()
    {
        Unsupported("StartDirectSession");
    }

    internal void UpdateDisplayString(Dictionary<string, string> data)
    {
        controller.SendDisplayText(SerializeMap(data));
    }

    /// <summary>
    /// The display settings as a header and a body, with the checksum of the whole.
    /// </summary>
    internal void SendCommand(string header, int index, string body, string checksum)
    {
        Unsupported("SendCommand");
    }

    /// <summary>
    /// The older layer's chunk form: one chunk, its index, the number of chunks and the checksum.
    /// </summary>
    internal void SendDataChunk(string chunk, int index, int count, string checksum)
    {
        Unsupported("fqz");
    }

    internal void StartGetPhoneNumber()
    {
        Unsupported("StartGetPhoneNumber");
    }

    internal void CancelGetPhoneNumber()
    {
        Unsupported("CancelGetPhoneNumber");
    }

    internal void CancelSelectAccountType()
    {
        controller.SendCancelRequest2();
    }

    /// <summary>
    /// The two forms of the one flag command: the table's on value for confirmed, off for not.
    /// </summary>
    internal void SetAmountConfirmResult(bool isConfirmed)
    {
        if (isConfirmed)
        {
            controller.SendCurrencyCodeTwo();
        }
        else
        {
            controller.SendCurrencyCodeOne();
        }
    }

    internal void DisplayPrompt(Dictionary<string, object> data)
    {
        Unsupported("DisplayPrompt");
    }

    internal void CancelDisplayPrompt()
    {
        Unsupported("CancelDisplayPrompt");
    }

    internal void EnableAccountSelection(Dictionary<string, object> data)
    {
        controller.SendKeyValueOption(data);
    }

    internal void DisableAccountSelection()
    {
        controller.SendCancelCommand();
    }

    internal void enableInputAmount(Dictionary<string, object> data)
    {
        Unsupported("enableInputAmount");
    }

    internal void disableInputAmount()
    {
        Unsupported("disableInputAmount");
    }

    /// <summary>
    /// The engine's session, named by the vendor token; the reader is not asked.
    /// </summary>
    internal void initSession(string vendorToken)
    {
        controller.BeginSession(vendorToken);
    }

    internal bool isSessionInitialized()
    {
        return AudioConfig.IsRunning;
    }

    /// <summary>
    /// Ends the engine's session; the link stays up.
    /// </summary>
    internal void resetSession()
    {
        AudioConfig.End();
    }

    internal void stopNfcDetection(Dictionary<string, object> data)
    {
        controller.SendResetCommand();
    }

    internal void nfcDataExchange(Dictionary<string, object> data)
    {
        controller.SendTransactionDetails(data);
    }

    internal void enterStandbyMode()
    {
        controller.SendCloseCommand();
    }

    #endregion More commands
}

/*
 * Routes card-reader commands to one of two backends and relays their events back to a card-reader
 * callback object. Create builds a single process-wide controller, which wires relay objects into
 * the AudioHost and DeviceSession2 singletons. After that, the static useHost flag decides which
 * backend receives each command and which one reports the link state as None, Audio or Bluetooth.
 * Connect and Disconnect drive the Audio state through the session backend, while StartSession,
 * StartDefaultSession and StopSession move routing to and from the host. Command methods pass
 * CheckReady first, so a card reader must be set before they are used. Results and errors return
 * through the Raise, Dispatch and Notify methods, which run each callback on a new thread or task
 * so the caller does not wait for the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConnectionMode = LinkState;
using CurrencyModeCode = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;
using TextSlots = CardData;
using TransactionType2 = almelor.TransactionType2;

internal sealed partial class DeviceController
{
    /// <summary>
    /// The callback object that receives the relayed events. The raisers look it up only when their
    /// new thread runs, so they use whichever reader is set at that moment rather than the one set
    /// when the event was raised.
    /// </summary>
    private AudioRouteType cardReader;

    /// <summary>
    /// Optional second callback, set by SetDeviceListener and read only by the NotifyDeviceListener
    /// methods, which fall back or do nothing when it is null.
    /// </summary>
    private AudioChannelType deviceListener;

    /// <summary>
    /// Backend that receives commands and reports the link state while useHost is true; obtained
    /// once in the constructor from the session passed to Create.
    /// </summary>
    private AudioHost audioHost;

    /// <summary>
    /// Backend that receives commands and reports the link state while useHost is false, which is
    /// the starting value of that flag.
    /// </summary>
    private DeviceSession2 deviceSession;

    /// <summary>
    /// The session given to Create; the constructor uses it to obtain both backend singletons.
    /// </summary>
    private DeviceSession session;

    /// <summary>
    /// The single controller handed out by Create; it stays null until the first call.
    /// </summary>
    private static DeviceController instance = null;

    /// <summary>
    /// Guards the null test and assignment of instance in Create, so concurrent first calls still
    /// construct only one controller.
    /// </summary>
    private static readonly object syncLock = new Object();

    /// <summary>
    /// Static switch between the two backends, read by GetSessionState and by each command method.
    /// StartSession, StartDefaultSession and FlushPendingSession set it; Connect, Disconnect and
    /// StopSession clear it.
    /// </summary>
    private static bool useHost = false;

    // Set while the session's presence check (GetEvents) waits for the device information that
    // answers it.
    private bool checkingPresence;

    /// <summary>
    /// Relay registered on audioHost for device callbacks; it is created by the constructor with
    /// this controller as its target.
    /// </summary>
    private static DeviceCallbackRelay callbackRelay = null;

    /// <summary>
    /// Relay registered on deviceSession as its event sink, so events from the session backend come
    /// back to this controller.
    /// </summary>
    private static EventSinkRelay eventRelay = null;

    /// <summary>
    /// Relay registered on audioHost for command callbacks.
    /// </summary>
    private static CommandCallbackRelay commandRelay = null;

    /// <summary>
    /// The device name last passed to StartSession. Both session starters clear it first, so after
    /// StartDefaultSession it is empty and FlushPendingSession detects a device instead of starting
    /// a named one.
    /// </summary>
    private static String deviceName = String.Empty;

    /// <summary>
    /// Creates the three relays with this controller as their target and registers them on both
    /// backends, so that callbacks from either side are routed back here. Host debug mode is turned
    /// off during construction.
    /// </summary>
    private DeviceController(DeviceSession session)
    {
        this.session = session;
        callbackRelay = new DeviceCallbackRelay(this);
        eventRelay = new EventSinkRelay(this);
        commandRelay = new CommandCallbackRelay(this);
        audioHost = AudioHost.GetInstance(session);
        audioHost.SetDeviceCallbacks(callbackRelay);
        audioHost.SetCommandCallbacks(commandRelay);
        audioHost.SetDebugMode(false);

        deviceSession = DeviceSession2.GetInstance(session);
        deviceSession.SetEventSink(eventRelay);
    }

    /// <summary>
    /// Returns the shared controller and builds it on the first call. The session argument matters
    /// only on that first call: later calls receive the existing controller, even if they pass a
    /// different session.
    /// </summary>
    internal static DeviceController Create(DeviceSession session)
    {
        lock (syncLock)
        {
            if (instance == null)
            {
                instance = new DeviceController(session);
            }
            return instance;
        }
    }

    internal AudioRouteType GetCardReader()
    {
        return cardReader;
    }

    /// <summary>
    /// Besides storing the reader, registers the same three relay objects on both backends again,
    /// so each call to this setter also repeats the callback wiring that the constructor performed.
    /// </summary>
    internal void SetCardReader(AudioRouteType reader)
    {
        cardReader = reader;
        audioHost.SetDeviceCallbacks(callbackRelay);
        audioHost.SetCommandCallbacks(commandRelay);
        deviceSession.SetEventSink(eventRelay);
    }

    internal AudioChannelType GetDeviceListener()
    {
        return deviceListener;
    }

    internal void SetDeviceListener(AudioChannelType listener)
    {
        deviceListener = listener;
    }

    /// <summary>
    /// Moves routing over to the host while the session backend is active. If the session reports
    /// Bluetooth, the host starts the device remembered in deviceName, or detects one when no name
    /// is stored. If the session reports Audio, the host resumes. In every state the host flag is
    /// then set, so later calls do nothing until another method clears it.
    /// </summary>
    internal void FlushPendingSession()
    {
        // Serialises concurrent calls to this method on the same controller while it tests and
        // sets useHost.
        lock (this)
        {
            if (!useHost)
            {
                // The state is read from deviceSession here, because useHost is still false inside
                // this branch.
                if (GetSessionState() == ConnectionMode.Bluetooth)
                {
                    // The name is compared with the empty string ignoring case. StartSession
                    // stores the caller's name here, while StartDefaultSession leaves it empty,
                    // which selects device detection below.
                    if (!deviceName.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
                    {
                        audioHost.StartUsbDevice(deviceName);
                    }
                    else
                    {
                        audioHost.DetectUsbDevice();
                    }
                }
                else if (GetSessionState() == ConnectionMode.Audio)
                {
                    audioHost.Resume();
                }
                // Set even when the state was None, in which case command routing switches to the
                // host without any device being started or resumed.
                useHost = true;
            }
        }
    }

    /// <summary>
    /// Requires a card reader before any command runs. It returns true or throws: a missing reader
    /// ends the call with a NullReferenceException whose message comes from the string table.
    /// </summary>
    private bool EnsureListener()
    {
        if (cardReader == null)
        {
            throw new NullReferenceException(StringTable.Get(-1170984410));
        }

        return true;
    }

    /// <summary>
    /// The None state is reported asynchronously as NotConnected and the command is dropped. The
    /// listener check runs before that, so a missing listener throws before anything is reported.
    /// </summary>
    private bool CheckReady()
    {
        if (!EnsureListener())
        {
            return false;
        }
        // GetSessionState reads whichever backend useHost selects, so this None test applies to
        // the path the command is about to use.
        if (GetSessionState() == ConnectionMode.None)
        {
            this.RaiseResult(CardData2.NotConnected, String.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each raiser of this kind starts its own dedicated thread and returns at once, and the reader
    /// callback runs on that thread. Events raised one after another can therefore reach the reader
    /// in either order, and GetCardReader is evaluated only when the thread runs.
    /// </summary>
    internal void RaiseResult(emvswipeapi_pcwd.CheckCardMode mode)
    {
        new Thread(() => GetCardReader().OnCheckCardMode(mode)).Start();
    }

    internal void RaiseResult(ReaderEvent readerEvent)
    {
        // Passes a null map, so OnTransactionResult receives null rather than an empty dictionary.
        this.RaiseResult(readerEvent, (Dictionary<String, String>)null);
    }

    internal void RaiseResult(ReaderEvent readerEvent, Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnTransactionResult(readerEvent, data)).Start();
    }

    internal void RaiseResult(bool flag)
    {
        new Thread(() => GetCardReader().OnDisabled(flag)).Start();
    }

    internal void RaiseResult(bool flag, Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnOnlineProcessResult(flag, data)).Start();
    }

    internal void RaiseResult(bool flag, String first, String second, int number)
    {
        new Thread(() => GetCardReader().OnFinalCardResult(flag, first, second, number)).Start();
    }

    internal void RaiseUpdate(bool flag)
    {
        new Thread(() => GetCardReader().OnOnlinePinFlag(flag)).Start();
    }

    internal void RaiseUpdate(bool flag, Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnProcessResultDetails(flag, data)).Start();
    }

    internal void RaiseResult(ReaderSource source, String address)
    {
        new Thread(() => GetCardReader().OnUnlockStatusInfo(source, address)).Start();
    }

    /// <summary>
    /// Terminal data normally goes to OnTerminalData. The first reply after a session-path
    /// GetEvents is treated as the answer to the presence check: the flag is cleared,
    /// OnReverseSwipeCheck(true) is raised instead, and the data is discarded.
    /// </summary>
    internal void RaiseResult(Dictionary<String, String> data)
    {
        if (checkingPresence)
        {
            // Clearing the flag before raising means that only one reply is consumed for each
            // GetEvents call; the next terminal data goes to the reader as usual.
            checkingPresence = false;
            this.RaiseRequest(true);
            return;
        }
        // Any other terminal data, including every reply while no presence check is pending,
        // reaches OnTerminalData on a new thread.
        new Thread(() => GetCardReader().OnTerminalData(data)).Start();
    }

    internal void RaiseResult(ReaderData data)
    {
        new Thread(() => GetCardReader().OnCardResult(data)).Start();
    }

    internal void RaiseResult(String text)
    {
        new Thread(() => GetCardReader().OnDataString(text)).Start();
    }

    internal void RaiseUpdate(String text)
    {
        new Thread(() => GetCardReader().OnUpdateError(text)).Start();
    }

    internal void RaiseStatus(String text)
    {
        new Thread(() => GetCardReader().OnStoredDataResult(text)).Start();
    }

    internal void RaiseUpdate(bool flag, String first, String second, int number)
    {
        new Thread(() => GetCardReader().OnPrepaidResult(flag, first, second, number)).Start();
    }

    internal void RaiseStatus(bool flag)
    {
        new Thread(() => GetCardReader().OnPrepaidSupport(flag)).Start();
    }

    internal void RaiseResult(bool flag, String text, int number)
    {
        new Thread(() => GetCardReader().OnSendDataResult(flag, text, number)).Start();
    }

    internal void RaiseResult(bool flag, String text)
    {
        new Thread(() => GetCardReader().OnGetDataResult(flag, text)).Start();
    }

    internal void RaiseReport(String text)
    {
        new Thread(() => GetCardReader().OnNewKeyData(text)).Start();
    }

    internal void RaiseResult(Dictionary<int, String> data)
    {
        new Thread(() => GetCardReader().OnLogEntries(data)).Start();
    }

    internal void RaiseUpdate(bool flag, String text)
    {
        new Thread(() => GetCardReader().OnDefaultKeyInit(flag, text)).Start();
    }

    internal void RaiseStatus(bool flag, String text)
    {
        new Thread(() => GetCardReader().OnKeyInitFinished(flag, text)).Start();
    }

    /// <summary>
    /// Accepts this callback and discards it; no card-reader method is called and no thread is
    /// started.
    /// </summary>
    internal void IgnoreRequest(bool flag, String text, int number)
    {
    }

    /// <summary>
    /// Discards the flag; nothing reaches the card reader.
    /// </summary>
    internal void IgnoreFlag(bool flag)
    {
    }

    /// <summary>
    /// Discards the event arguments, text and number; nothing is forwarded.
    /// </summary>
    internal void IgnoreEvent(DeviceEventArgs args, String text, int number)
    {
    }

    internal void RaiseStatus(bool flag, Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnDisabledDetails(flag, data)).Start();
    }

    internal void RaiseResult(TransactionRecord record, Dictionary<String, Object> data)
    {
        new Thread(() => GetCardReader().OnKsnResult(record, data)).Start();
    }

    /// <summary>
    /// Discards the event; the reader is not told about it.
    /// </summary>
    internal void IgnoreEvent(DeviceEventArgs args, String text)
    {
    }

    internal void RaiseUpdate(Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnTerminalDataContinued(data)).Start();
    }

    internal void RaiseResult(ResultItem item)
    {
        new Thread(() => GetCardReader().OnSettingStatus(item)).Start();
    }

    internal void RaiseResult(Dictionary<String, ResultItem> items)
    {
        new Thread(() => GetCardReader().OnSettingStatusMap(items)).Start();
    }

    internal void RaiseResult(ResultItem item, String text)
    {
        new Thread(() => GetCardReader().OnSettingStatusWithText(item, text)).Start();
    }

    internal void RaiseResult(Dictionary<String, Object> data)
    {
        new Thread(() => GetCardReader().OnResultMap(data)).Start();
    }

    internal void RaiseUpdate(Dictionary<String, ResultItem> items)
    {
        new Thread(() => GetCardReader().OnPasswordResultMap(items)).Start();
    }

    internal void RaiseUpdate(Dictionary<String, Object> data)
    {
        new Thread(() => GetCardReader().OnPasswordResult(data)).Start();
    }

    internal void RaiseResult(List<String> list)
    {
        new Thread(() => GetCardReader().OnFileList(list)).Start();
    }

    /// <summary>
    /// The parameterless raisers hand a private Invoke method to the new thread, and each of those
    /// methods makes one argument-less call on the current card reader.
    /// </summary>
    internal void RaiseResult()
    {
        new Thread(InvokeResult).Start();
    }

    internal void RaiseUpdate()
    {
        new Thread(InvokeUpdate).Start();
    }

    internal void RaiseStatus()
    {
        new Thread(InvokeStatus).Start();
    }

    internal void RaiseNotify(String text)
    {
        new Thread(() => GetCardReader().OnToggleError(text)).Start();
    }

    internal void RaiseReport()
    {
        new Thread(InvokeReport).Start();
    }

    internal void RaiseRequest(String text)
    {
        new Thread(() => GetCardReader().OnStopError(text)).Start();
    }

    internal void RaiseNotify()
    {
        new Thread(InvokeNotify).Start();
    }

    internal void RaiseResult(TransactionArgs args, String text)
    {
        new Thread(() => GetCardReader().OnErrorWithId(args, text)).Start();
    }

    internal void RaiseRequest()
    {
        new Thread(InvokeRequest).Start();
    }

    internal void RaiseMessage(String text)
    {
        new Thread(() => GetCardReader().OnDownloadSucceeded(text)).Start();
    }

    internal void RaiseInfo(String text)
    {
        new Thread(() => GetCardReader().OnDownloadFailed(text)).Start();
    }

    internal void RaiseMessage()
    {
        new Thread(InvokeMessage).Start();
    }

    internal void RaiseStatus(Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnDeviceData(data)).Start();
    }

    internal void RaiseInfo()
    {
        new Thread(InvokeInfo).Start();
    }

    internal void RaiseData()
    {
        new Thread(InvokeData).Start();
    }

    internal void RaiseReply()
    {
        new Thread(InvokeReply).Start();
    }

    internal void RaiseResult(List<TextSlots> slots)
    {
        new Thread(() => GetCardReader().OnCapkList(slots)).Start();
    }

    internal void RaiseResult(TextSlots slots)
    {
        new Thread(() => GetCardReader().OnCapk(slots)).Start();
    }

    internal void RaiseData(String text)
    {
        new Thread(() => GetCardReader().OnMessage(text)).Start();
    }

    internal void RaiseNotify(bool flag)
    {
        new Thread(() => GetCardReader().OnAddCapkResult(flag)).Start();
    }

    internal void RaiseReport(Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnAidResult(data)).Start();
    }

    internal void RaiseReply(String text)
    {
        new Thread(() => GetCardReader().OnVendorKey(text)).Start();
    }

    internal void RaiseResult(ReaderData readerData, Dictionary<String, String> data)
    {
        new Thread(() => GetCardReader().OnCardResultDetails(readerData, data)).Start();
    }

    internal void RaiseReport(bool flag, String text)
    {
        new Thread(() => GetCardReader().OnAddAidResult(flag, text)).Start();
    }

    internal void RaiseResult(String[] values)
    {
        new Thread(() => GetCardReader().OnOperationLog(values)).Start();
    }

    internal void RaiseUpdate(String[] values)
    {
        new Thread(() => GetCardReader().OnEncryptedPinTags(values)).Start();
    }

    internal void RaiseResult(EmvRecord2 record)
    {
        new Thread(() => GetCardReader().OnUnlockMasterKeyStatus(record)).Start();
    }

    internal void RaiseRequest(bool flag)
    {
        new Thread(() => GetCardReader().OnReverseSwipeCheck(flag)).Start();
    }

    /// <summary>
    /// This is the controller's error channel. CheckReady, Connect and the command methods report
    /// NotConnected, InputInvalid, CommandNotAvailable and similar codes through this overload, and
    /// the reader receives each one as OnBuzzerResult(error, message) on a new thread.
    /// </summary>
    internal void RaiseResult(CardData2 error, String message)
    {
        new Thread(() => GetCardReader().OnBuzzerResult(error, message)).Start();
    }

    internal void RaiseReady()
    {
        new Thread(InvokeReady).Start();
    }

    internal void RaiseWaiting()
    {
        new Thread(InvokeWaiting).Start();
    }

    internal void RaiseResult(bool flag, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason)
    {
        new Thread(() => GetCardReader().OnDeviceReset(flag, reason)).Start();
    }

    internal void RaiseCancel()
    {
        new Thread(InvokeCancel).Start();
    }

    internal void RaiseTimeout()
    {
        new Thread(InvokeTimeout).Start();
    }

    internal void RaiseRemoved()
    {
        new Thread(InvokeRemoved).Start();
    }

    internal void RaiseAttached()
    {
        new Thread(InvokeAttached).Start();
    }

    internal void RaiseDetached()
    {
        new Thread(InvokeDetached).Start();
    }

    internal void RaiseResult(TlvData tlvData, String text)
    {
        new Thread(() => GetCardReader().OnStoreResult(tlvData, text)).Start();
    }

    internal void RaiseResult(ParamSet paramSet, Dictionary<String, Object> data)
    {
        new Thread(() => GetCardReader().OnPinEntryResult(paramSet, data)).Start();
    }

    internal void RaisePrompt()
    {
        new Thread(InvokePrompt).Start();
    }

    /// <summary>
    /// Wraps the arguments in a ConnectArgs holder together with this controller as owner, then
    /// runs the holder's Run method on a new thread, so the caller returns before Run executes.
    /// </summary>
    internal void Dispatch(SlotIndex slot, int value)
    {
        new Thread(new ThreadStart(new ConnectArgs() { owner = this, slot = slot, value = value }.Run)).Start();
    }

    /// <summary>
    /// Same pattern as Dispatch(SlotIndex, int): a ReadyHolder carries the flag and owner to its
    /// Run method on a new thread.
    /// </summary>
    internal void DispatchReady(bool flag)
    {
        new Thread(new ThreadStart(new ReadyHolder() { owner = this, flag = flag }.Run)).Start();
    }

    /// <summary>
    /// A ClosedHolder carries the flag and owner to its Run method on a new thread.
    /// </summary>
    internal void DispatchClosed(bool flag)
    {
        new Thread(new ThreadStart(new ClosedHolder() { owner = this, flag = flag }.Run)).Start();
    }

    /// <summary>
    /// A StatusHolder carries the flag, text and owner to its Run method on a new thread.
    /// </summary>
    internal void DispatchStatus(bool flag, String text)
    {
        new Thread(new ThreadStart(new StatusHolder() { owner = this, flag = flag, text = text }.Run)).Start();
    }

    internal void RaiseDone()
    {
        new Thread(InvokeDone).Start();
    }

    internal void RaiseIdle()
    {
        new Thread(InvokeIdle).Start();
    }

    /// <summary>
    /// An EventDataHolder carries the event data and owner to its Run method on a new thread.
    /// </summary>
    internal void Dispatch(EventData eventData)
    {
        new Thread(new ThreadStart(new EventDataHolder() { owner = this, eventData = eventData }.Run)).Start();
    }

    /// <summary>
    /// The ConfigRecord travels in an EventHolder, whose Run method runs on a new thread.
    /// </summary>
    internal void Dispatch(ConfigRecord record)
    {
        new Thread(new ThreadStart(new EventHolder() { owner = this, record = record }.Run)).Start();
    }

    /// <summary>
    /// A KeyInfoHolder carries the key information and owner to its Run method on a new thread.
    /// </summary>
    internal void Dispatch(KeyInfo keyInfo)
    {
        new Thread(new ThreadStart(new KeyInfoHolder() { owner = this, keyInfo = keyInfo }.Run)).Start();
    }

    internal void RaiseRequest(bool flag, String text)
    {
        new Thread(() => GetCardReader().OnFormatFlag(flag, text)).Start();
    }

    /// <summary>
    /// Discards the text; no callback is made.
    /// </summary>
    internal void IgnoreText(String text)
    {
    }

    internal void RaiseStatus(Dictionary<String, Object> data)
    {
        new Thread(() => GetCardReader().OnObjectDictionary(data)).Start();
    }

    /// <summary>
    /// Static pass-through to AudioHost.ParseMap; it needs no controller instance and does not
    /// depend on useHost.
    /// </summary>
    internal static Dictionary<String, String> ParseMap(String text)
    {
        return AudioHost.ParseMap(text);
    }

    /// <summary>
    /// Static pass-through to AudioHost.SerializeMap, independent of the active backend.
    /// </summary>
    internal static String SerializeMap(Dictionary<String, String> map)
    {
        return AudioHost.SerializeMap(map);
    }

    /// <summary>
    /// Returns DeviceSession2.ExtractTaggedValues applied to value; this method does no other work
    /// on the string.
    /// </summary>
    internal static String HashValue(String value)
    {
        return DeviceSession2.ExtractTaggedValues(value);
    }

    internal static String GetSdkVersion()
    {
        Version version = typeof(DeviceController).Assembly.GetName().Version;
        return version.Major.ToString() + StringTable.Get(-1170984362) + version.Minor.ToString() + StringTable.Get(-1170984362) + version.Build.ToString();
    }

    /// <summary>
    /// Reports the link state of the active backend: the host's connection state while useHost is
    /// set, otherwise the session's state, each converted to ConnectionMode by Converter.
    /// </summary>
    internal ConnectionMode GetSessionState()
    {
        if (useHost)
        {
            return Converter.Convert(audioHost.getConnectionState());
        }
        return Converter.Convert(deviceSession.GetSessionState());
    }

    /// <summary>
    /// Brings up the Audio link through the session backend. From None, it clears the host flag so
    /// that state reads and commands go to the session again, then asks deviceSession to enter its
    /// ready state. Audio reports AlreadyConnected, Bluetooth reports WrongConnectionMode, and any
    /// other state reports Unknown.
    /// </summary>
    internal void Connect()
    {
        if (!EnsureListener())
        {
            return;
        }
        // GetSessionState is called again for each comparison, so each test sees the live state
        // rather than one earlier snapshot.
        if (GetSessionState() == ConnectionMode.None)
        {
            if (useHost)
            {
                useHost = false;
            }
            deviceSession.EnterReadyState();
            return;
        }
        if (GetSessionState() == ConnectionMode.Audio)
        {
            this.RaiseResult(CardData2.AlreadyConnected, String.Empty);
            return;
        }
        if (GetSessionState() == ConnectionMode.Bluetooth)
        {
            this.RaiseResult(CardData2.WrongConnectionMode, String.Empty);
            return;
        }
        this.RaiseResult(CardData2.Unknown, String.Empty);
    }

    /// <summary>
    /// Takes the link down only in the Audio state: it clears the host flag and puts the session
    /// into its idle state. Bluetooth reports WrongConnectionMode, None reports NotConnected, and
    /// any other state reports Unknown.
    /// </summary>
    internal void Disconnect()
    {
        if (!EnsureListener())
        {
            return;
        }
        if (GetSessionState() == ConnectionMode.Audio)
        {
            if (useHost)
            {
                useHost = false;
            }
            deviceSession.EnterIdleState();
            return;
        }
        if (GetSessionState() == ConnectionMode.Bluetooth)
        {
            this.RaiseResult(CardData2.WrongConnectionMode, String.Empty);
            return;
        }
        if (GetSessionState() == ConnectionMode.None)
        {
            this.RaiseResult(CardData2.NotConnected, String.Empty);
            return;
        }
        this.RaiseResult(CardData2.Unknown, String.Empty);
    }

    /// <summary>
    /// Starts a host session without naming a device. deviceName is cleared before the listener
    /// check, so it is empty afterwards even when the call is refused or throws.
    /// </summary>
    internal void StartDefaultSession()
    {
        deviceName = String.Empty;
        if (!EnsureListener())
        {
            return;
        }
        if (GetSessionState() == ConnectionMode.None)
        {
            // With the flag set first, GetSessionState reads the host from this point on. The host
            // then detects a USB device, and deviceSession is told about the request through
            // HandleSessionRequest.
            useHost = true;
            audioHost.DetectUsbDevice();
            deviceSession.HandleSessionRequest();
            return;
        }
        // An Audio state is refused with WrongConnectionMode, and a Bluetooth state with
        // SessionAlreadyStarted; neither changes the routing.
        if (GetSessionState() == ConnectionMode.Audio)
        {
            this.RaiseResult(CardData2.WrongConnectionMode, String.Empty);
            return;
        }
        if (GetSessionState() == ConnectionMode.Bluetooth)
        {
            this.RaiseResult(CardData2.SessionAlreadyStarted, String.Empty);
            return;
        }
        this.RaiseResult(CardData2.Unknown, String.Empty);
    }

    /// <summary>
    /// Works like StartDefaultSession, but starts the named USB device and remembers the name for
    /// FlushPendingSession. The name is stored only when the start goes ahead from the None state.
    /// </summary>
    internal void StartSession(String name)
    {
        deviceName = String.Empty;
        if (!EnsureListener())
        {
            return;
        }
        if (GetSessionState() == ConnectionMode.None)
        {
            useHost = true;
            deviceName = name;
            audioHost.StartUsbDevice(name);
            deviceSession.HandleSessionRequest();
            return;
        }
        if (GetSessionState() == ConnectionMode.Audio)
        {
            this.RaiseResult(CardData2.WrongConnectionMode, String.Empty);
            return;
        }
        if (GetSessionState() == ConnectionMode.Bluetooth)
        {
            this.RaiseResult(CardData2.SessionAlreadyStarted, String.Empty);
            return;
        }
        this.RaiseResult(CardData2.Unknown, String.Empty);
    }

    /// <summary>
    /// Ends a host session and acts only in the Bluetooth state. It does not call EnsureListener,
    /// and in the Bluetooth state with the host flag already clear it returns without sending or
    /// reporting anything.
    /// </summary>
    internal void StopSession()
    {
        if (GetSessionState() == ConnectionMode.Bluetooth)
        {
            if (useHost)
            {
                // The flag is cleared first so that later state reads go to deviceSession. The
                // host then runs InitHid, and the session is told of the release through
                // HandleSessionRelease.
                useHost = false;
                audioHost.InitHid();
                deviceSession.HandleSessionRelease();
            }
            return;
        }
        if (GetSessionState() == ConnectionMode.Audio)
        {
            this.RaiseResult(CardData2.WrongConnectionMode, String.Empty);
            return;
        }
        if (GetSessionState() == ConnectionMode.None)
        {
            this.RaiseResult(CardData2.NotConnected, String.Empty);
            return;
        }
        this.RaiseResult(CardData2.Unknown, String.Empty);
    }

    /// <summary>
    /// The host path requests device information; the session path sends the get-status command. As
    /// in the other command methods, the method returns quietly after CheckReady has already
    /// reported the problem.
    /// </summary>
    internal void ReadCard()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.GetDeviceInfo();
            return;
        }
        deviceSession.SendGetStatus();
    }

    /// <summary>
    /// Only the host path can request a chosen list of device-information fields; the session path
    /// reports CommandNotAvailable.
    /// </summary>
    internal void RequestItems(List<String> items)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.GetDeviceInfoFields(items);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The host path requests the CAPK list and the session path sends the get-info command.
    /// </summary>
    internal void CancelOperation()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getCAPKList();
            return;
        }
        deviceSession.SendGetInfo();
    }

    /// <summary>
    /// The payload goes to the host as a CAPK detail request, or to the session as a hex payload.
    /// </summary>
    internal void SendPayload(String payload)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getCAPKDetail(payload);
            return;
        }
        deviceSession.SendHexPayload(payload);
    }

    /// <summary>
    /// The host path asks the host to locate a CAPK from the key parts; the session path sends the
    /// same map unchanged.
    /// </summary>
    internal void SendKeyParts(Dictionary<String, String> keyParts)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.findCAPKLocation(keyParts);
            return;
        }
        deviceSession.SendKeyParts(keyParts);
    }

    /// <summary>
    /// The host receives the slots after Converter.Convert turns them into its own type; the
    /// session receives the original object.
    /// </summary>
    internal void SendTextSlots(TextSlots slots)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.updateCAPK(Converter.Convert(slots));
            return;
        }
        deviceSession.SendKeySet(slots);
    }

    /// <summary>
    /// The host path requests the EMV report list; the session path sends the get-version command.
    /// </summary>
    internal void ReadStatus()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getEmvReportList();
            return;
        }
        deviceSession.SendGetVersion();
    }

    /// <summary>
    /// The host path requests the EMV report identified by data; the session path forwards data
    /// unchanged.
    /// </summary>
    internal void SendSessionData(String data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getEmvReport(data);
            return;
        }
        deviceSession.SendSessionData(data);
    }

    /// <summary>
    /// Returns false when CheckReady fails, and otherwise returns the backend's answer. The host
    /// path edits the caller's map in place: a transaction-type entry is replaced by its host form
    /// before the whole map goes to SetAmount, so the caller sees the converted value afterwards.
    /// </summary>
    internal bool StartFromMap(Dictionary<String, Object> options)
    {
        if (!CheckReady())
        {
            return false;
        }
        if (useHost)
        {
            if (options.ContainsKey(StringTable.Get(-1170985596)))
            {
                CurrencyModeCode mode;
                try
                {
                    // If the lookup or the cast to the transaction type throws, the method reports
                    // InputInvalid with a message from the string table and returns false, leaving
                    // the map unchanged.
                    mode = (CurrencyModeCode)DictionaryHelper3.Get(options, StringTable.Get(-1170985596));
                }
                catch (Exception)
                {
                    this.RaiseResult(CardData2.InputInvalid, StringTable.Get(-1170985558));
                    return false;
                }
                TransactionType2 transactionType = Converter.ToTransactionType(mode);
                DictionaryHelper3.Set(options, StringTable.Get(-1170985596), transactionType);
            }
            return audioHost.SetAmount(options);
        }

        // The session path reads three strings and a transaction type one at a time. Each failed
        // read falls back to an empty string or GOODS instead of rejecting the call.
        String first = String.Empty;
        try
        {
            first = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170985486));
        }
        catch (Exception)
        {
            first = String.Empty;
        }

        String second = String.Empty;
        try
        {
            second = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988543));
        }
        catch (Exception)
        {
            second = String.Empty;
        }

        String third = String.Empty;
        try
        {
            third = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988524));
        }
        catch (Exception)
        {
            third = String.Empty;
        }

        // For example, a transaction-type entry holding a string fails the cast, so GOODS is used
        // and the call still goes ahead with the other values.
        CurrencyModeCode modeCode = CurrencyModeCode.GOODS;
        try
        {
            modeCode = (CurrencyModeCode)DictionaryHelper3.Get(options, StringTable.Get(-1170985596));
        }
        catch (Exception)
        {
            modeCode = CurrencyModeCode.GOODS;
        }

        // TrySetKeyConfig runs CheckReady a second time and, because useHost is false here, sends
        // the values to the session backend.
        return this.TrySetKeyConfig(first, second, third, modeCode);
    }

    /// <summary>
    /// Takes the same values as separate arguments. The host path packs them into a new map under
    /// the keys that StartFromMap reads and converts the mode to the host transaction type; the
    /// session path converts the mode to the session's own form.
    /// </summary>
    internal bool TrySetKeyConfig(String first, String second, String third, CurrencyModeCode mode)
    {
        if (!CheckReady())
        {
            return false;
        }
        if (useHost)
        {
            Dictionary<String, Object> options = new Dictionary<String, Object>();
            options.Add(StringTable.Get(-1170985486), first);
            options.Add(StringTable.Get(-1170988543), second);
            options.Add(StringTable.Get(-1170988524), third);
            options.Add(StringTable.Get(-1170985596), Converter.ToTransactionType(mode));
            return audioHost.SetAmount(options);
        }
        return deviceSession.TrySetKeyConfig(first, second, third, Converter.Convert(mode));
    }

    /// <summary>
    /// The host path cancels a pending amount request; the session path resets the key
    /// configuration.
    /// </summary>
    internal void PowerOff()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CancelSetAmount();
            return;
        }
        deviceSession.ResetKeyConfig();
    }

    /// <summary>
    /// Validates the check-card options, then builds a new request for the active backend, leaving
    /// the caller's map unchanged. Each validation failure reports InputInvalid or InputOutOfRange
    /// and sends nothing.
    /// </summary>
    internal void StartCheckCard(Dictionary<String, Object> options)
    {
        if (!CheckReady())
        {
            return;
        }
        Object modeValue;
        // The mode defaults to swipe-or-insert whenever the options carry no mode entry.
        almelor.CheckCardMode mode = almelor.CheckCardMode.SWIPE_OR_INSERT;
        if (options.ContainsKey(StringTable.Get(-1170988333)))
        {
            modeValue = DictionaryHelper3.Get(options, StringTable.Get(-1170988333));
            // A mode entry that is present but null is rejected, and so is any value that is
            // neither the client CheckCardMode enum nor a string.
            if (modeValue == null)
            {
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
                return;
            }
            // The type comparison is exact, so only a value whose runtime type is the client
            // CheckCardMode enum is converted here; a failed conversion reports InputInvalid.
            if (modeValue.GetType() == typeof(emvswipeapi_pcwd.CheckCardMode))
            {
                try
                {
                    mode = Converter.Convert((emvswipeapi_pcwd.CheckCardMode)modeValue);
                }
                catch (Exception)
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            else if (modeValue.GetType() == typeof(String))
            {
                String modeText = (String)modeValue;
                // String modes are compared case-sensitively with nine string-table entries, one
                // for each host mode; a string that matches none of them is rejected.
                if (modeText.Equals(StringTable.Get(-1170941180)))
                {
                    mode = almelor.CheckCardMode.SWIPE;
                }
                else if (modeText.Equals(StringTable.Get(-1170941168)))
                {
                    mode = almelor.CheckCardMode.INSERT;
                }
                else if (modeText.Equals(StringTable.Get(-1170941137)))
                {
                    mode = almelor.CheckCardMode.TAP;
                }
                else if (modeText.Equals(StringTable.Get(-1170941127)))
                {
                    mode = almelor.CheckCardMode.SWIPE_OR_INSERT;
                }
                else if (modeText.Equals(StringTable.Get(-1170941110)))
                {
                    mode = almelor.CheckCardMode.SWIPE_OR_TAP;
                }
                else if (modeText.Equals(StringTable.Get(-1170941094)))
                {
                    mode = almelor.CheckCardMode.INSERT_OR_TAP;
                }
                else if (modeText.Equals(StringTable.Get(-1170941075)))
                {
                    mode = almelor.CheckCardMode.SWIPE_OR_INSERT_OR_TAP;
                }
                else if (modeText.Equals(StringTable.Get(-1170941070)))
                {
                    mode = almelor.CheckCardMode.MANUAL_PAN_ENTRY;
                }
                else if (modeText.Equals(StringTable.Get(-1170941029)))
                {
                    mode = almelor.CheckCardMode.QR_CODE;
                }
                else
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            else
            {
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
                return;
            }
        }
        else
        {
            mode = almelor.CheckCardMode.SWIPE_OR_INSERT;
        }

        String primaryValue, amountValue, typeValue;
        String secondAmountValue, codeValue, authorizedValue, listValue;
        // The seven text values are read in one block, so a single entry that is not a string
        // rejects the whole request. Entries that read as null stay null and are left out of the
        // request later.
        try
        {
            primaryValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988313));
            typeValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988276));
            amountValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988262));
            secondAmountValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988241));
            codeValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988225));
            authorizedValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170988210));
            listValue = (String)DictionaryHelper3.Get(options, StringTable.Get(-1170985486));
        }
        catch (Exception)
        {
            this.RaiseResult(CardData2.InputInvalid, String.Empty);
            return;
        }
        if (amountValue != null)
        {
            if (primaryValue == null || amountValue == null)
            {
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
                return;
            }
        }
        int number;
        try
        {
            // Convert.ToInt32 turns a null string into 0, so a missing primary value passes this
            // step. For example, "65535" is accepted, "70000" and "-1" go on to fail the range
            // test, and "abc" or a number beyond the int range throws and reports InputInvalid.
            number = Convert.ToInt32(primaryValue);
        }
        catch (Exception)
        {
            this.RaiseResult(CardData2.InputInvalid, String.Empty);
            return;
        }
        // The accepted range is 0 to 65535 inclusive, which is the span of an unsigned 16-bit
        // value; anything outside it reports InputOutOfRange.
        if (number < 0 || number > 65535)
        {
            this.RaiseResult(CardData2.InputOutOfRange, String.Empty);
            return;
        }

        if (useHost)
        {
            // The host request carries the resolved mode, then each text value that is not null,
            // and finally the extra option copied unchanged when the caller supplied it.
            Dictionary<String, Object> hostOptions = new Dictionary<String, Object>();
            DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988333), mode);
            if (primaryValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988313), primaryValue);
            }
            if (typeValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988276), typeValue);
            }
            if (amountValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988262), amountValue);
            }
            if (secondAmountValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988241), secondAmountValue);
            }
            if (codeValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988225), codeValue);
            }
            if (authorizedValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988210), authorizedValue);
            }
            if (listValue != null)
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170985486), listValue);
            }
            if (options.ContainsKey(StringTable.Get(-1170988181)))
            {
                DictionaryHelper3.Set(hostOptions, StringTable.Get(-1170988181), DictionaryHelper3.Get(options, StringTable.Get(-1170988181)));
            }
            audioHost.CheckCard(hostOptions);
            return;
        }

        // The session path sends only the first three values, and only those that are non-empty;
        // the mode and the remaining four values do not reach the session.
        Dictionary<String, String> settings = new Dictionary<String, String>();
        try
        {
            if (primaryValue != null && primaryValue != String.Empty)
            {
                settings.Add(StringTable.Get(-1170988313), primaryValue);
            }
            if (typeValue != null && typeValue != String.Empty)
            {
                settings.Add(StringTable.Get(-1170988276), typeValue);
            }
            if (amountValue != null && amountValue != String.Empty)
            {
                settings.Add(StringTable.Get(-1170988262), amountValue);
            }
        }
        catch (Exception)
        {
        }
        // The settings are sent even if an Add failed part way, with whatever entries were added
        // before the failure.
        deviceSession.SendSessionConfig(settings);
    }

    /// <summary>
    /// The host path cancels a pending card check; the session path sends the self-test command.
    /// </summary>
    internal void ReadSerial()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CancelCheckCard();
            return;
        }
        deviceSession.SendSelfTest();
    }

    /// <summary>
    /// For encryptPin, the host receives the two values in a map under two fixed keys; the session
    /// receives them as separate arguments.
    /// </summary>
    internal void SendDataPair(String first, String second)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            Dictionary<String, Object> data = new Dictionary<String, Object>();
            DictionaryHelper3.Set(data, StringTable.Get(-1170952675), first);
            DictionaryHelper3.Set(data, StringTable.Get(-1170977832), second);
            audioHost.encryptPin(data);
            return;
        }
        deviceSession.SendDataPair(first, second);
    }

    /// <summary>
    /// This overload takes a map: the host receives the caller's map unchanged, while the session
    /// path reads the same two keys from it as strings.
    /// </summary>
    internal void SendDataPair(Dictionary<String, Object> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.encryptPin(data);
            return;
        }
        String first = (String)DictionaryHelper3.Get(data, StringTable.Get(-1170952675));
        String second = (String)DictionaryHelper3.Get(data, StringTable.Get(-1170977832));
        deviceSession.SendDataPair(first, second);
    }

    /// <summary>
    /// The host path wraps data under a single key and asks the host to encrypt it with settings;
    /// the session path loads it as hex data.
    /// </summary>
    internal void LoadHexData(String data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            Dictionary<String, Object> msgData = new Dictionary<String, Object>();
            DictionaryHelper3.Set(msgData, StringTable.Get(-1170988194), data);
            audioHost.encryptDataWithSettings(msgData);
            return;
        }
        deviceSession.LoadHexData(data);
    }

    /// <summary>
    /// This overload takes a map. The host path copies only the recognised keys into a new map and
    /// converts the prompt option, style, size and tone entries from client enums into host values;
    /// the session path uses a single entry.
    /// </summary>
    internal void LoadHexData(Dictionary<String, Object> options)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            // Any exception in this block, whether from a wrong enum type under a converted key or
            // from the host call, reports InputInvalid.
            try
            {
                Dictionary<String, Object> msgData = new Dictionary<String, Object>();
                if (options.ContainsKey(StringTable.Get(-1170988194)))
                {
                    msgData.Add(StringTable.Get(-1170988194), options[StringTable.Get(-1170988194)]);
                }
                if (options.ContainsKey(StringTable.Get(-1170978677)))
                {
                    msgData.Add(StringTable.Get(-1170978677), options[StringTable.Get(-1170978677)]);
                }
                if (options.ContainsKey(StringTable.Get(-1170989181)))
                {
                    msgData.Add(StringTable.Get(-1170989181), Converter.Convert((PromptOption)options[StringTable.Get(-1170989181)]));
                }
                if (options.ContainsKey(StringTable.Get(-1170989144)))
                {
                    msgData.Add(StringTable.Get(-1170989144), Converter.Convert((PromptStyle)options[StringTable.Get(-1170989144)]));
                }
                if (options.ContainsKey(StringTable.Get(-1170989134)))
                {
                    msgData.Add(StringTable.Get(-1170989134), Converter.Convert((PromptSize)options[StringTable.Get(-1170989134)]));
                }
                if (options.ContainsKey(StringTable.Get(-1170953778)))
                {
                    msgData.Add(StringTable.Get(-1170953778), options[StringTable.Get(-1170953778)]);
                }
                if (options.ContainsKey(StringTable.Get(-1170988262)))
                {
                    msgData.Add(StringTable.Get(-1170988262), options[StringTable.Get(-1170988262)]);
                }
                if (options.ContainsKey(StringTable.Get(-1170989104)))
                {
                    msgData.Add(StringTable.Get(-1170989104), Converter.Convert((PromptTone)options[StringTable.Get(-1170989104)]));
                }
                if (options.ContainsKey(StringTable.Get(-1170953756)))
                {
                    msgData.Add(StringTable.Get(-1170953756), options[StringTable.Get(-1170953756)]);
                }
                audioHost.encryptDataWithSettings(msgData);
            }
            catch (Exception)
            {
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
            }
        }
        else
        {
            // On the session path, a missing entry or a non-string value under that key reports
            // InputInvalid instead of loading anything.
            if (options.ContainsKey(StringTable.Get(-1170988194)))
            {
                Object value = DictionaryHelper3.Get(options, StringTable.Get(-1170988194));
                if (value is String)
                {
                    deviceSession.LoadHexData((String)value);
                    return;
                }
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
                return;
            }
            this.RaiseResult(CardData2.InputInvalid, String.Empty);
        }
    }

    /// <summary>
    /// This overload takes the enum. The host path maps the two known options onto host options and
    /// requests insert as the check mode; the session path converts the option to its own code.
    /// </summary>
    internal void StartEmv(emvswipeapi_pcwd.EmvOption option)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            Dictionary<String, Object> options = new Dictionary<String, Object>();
            switch (option)
            {
                case emvswipeapi_pcwd.EmvOption.START:
                    options.Add(StringTable.Get(-1170987334), almelor.EmvOption.START);
                    break;
                case emvswipeapi_pcwd.EmvOption.START_WITH_FORCE_ONLINE:
                    options.Add(StringTable.Get(-1170987334), almelor.EmvOption.START_WITH_FORCE_ONLINE);
                    break;
                default:
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    break;
            }
            // In this overload, the host request uses insert as its check mode, whatever option
            // was chosen.
            options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.INSERT);
            audioHost.StartEmv(options);
            return;
        }
        deviceSession.SendModeCode(Converter.Convert(option));
    }

    /// <summary>
    /// This overload takes a map. The host path rebuilds the options into a new map: it resolves
    /// the EMV option and check mode, converts the tags and transaction type, and copies each other
    /// known key only when present. The session path resolves only the option and sends a string
    /// map.
    /// </summary>
    internal void StartEmv(Dictionary<String, Object> extraData)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            Dictionary<String, Object> options = new Dictionary<String, Object>();
            if (extraData.ContainsKey(StringTable.Get(-1170987334)))
            {
                Object optionValue = DictionaryHelper3.Get(extraData, StringTable.Get(-1170987334));
                if (optionValue.GetType() == typeof(String))
                {
                    // An empty string or the start text both mean a plain start; only the
                    // force-online text selects the other option, and any other string is
                    // rejected.
                    if (optionValue.Equals(String.Empty) || optionValue.Equals(StringTable.Get(-1170987318)))
                    {
                        options.Add(StringTable.Get(-1170987334), almelor.EmvOption.START);
                    }
                    else if (optionValue.Equals(StringTable.Get(-1170987322)))
                    {
                        options.Add(StringTable.Get(-1170987334), almelor.EmvOption.START_WITH_FORCE_ONLINE);
                    }
                    else
                    {
                        this.RaiseResult(CardData2.InputInvalid, String.Empty);
                        return;
                    }
                }
                else if (optionValue.GetType() == typeof(emvswipeapi_pcwd.EmvOption))
                {
                    // An enum value passes through ToHostEmvOption rather than through the string
                    // comparisons.
                    options.Add(StringTable.Get(-1170987334), Converter.ToHostEmvOption((emvswipeapi_pcwd.EmvOption)optionValue));
                }
                else
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            else
            {
                // If no option entry is present, a plain start is requested.
                options.Add(StringTable.Get(-1170987334), almelor.EmvOption.START);
            }

            // The check mode is resolved by the same rules as in StartCheckCard, but here a
            // missing entry is written explicitly as swipe-or-insert.
            if (extraData.ContainsKey(StringTable.Get(-1170988333)))
            {
                Object modeValue = DictionaryHelper3.Get(extraData, StringTable.Get(-1170988333));
                if (modeValue == null)
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
                if (modeValue.GetType() == typeof(emvswipeapi_pcwd.CheckCardMode))
                {
                    try
                    {
                        options.Add(StringTable.Get(-1170988333), Converter.Convert((emvswipeapi_pcwd.CheckCardMode)modeValue));
                    }
                    catch (Exception)
                    {
                        this.RaiseResult(CardData2.InputInvalid, String.Empty);
                        return;
                    }
                }
                else if (modeValue.GetType() == typeof(String))
                {
                    String modeText = (String)modeValue;
                    if (modeText.Equals(StringTable.Get(-1170941180)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.SWIPE);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941168)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.INSERT);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941137)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.TAP);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941127)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.SWIPE_OR_INSERT);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941110)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.SWIPE_OR_TAP);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941094)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.INSERT_OR_TAP);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941075)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.SWIPE_OR_INSERT_OR_TAP);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941070)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.MANUAL_PAN_ENTRY);
                    }
                    else if (modeText.Equals(StringTable.Get(-1170941029)))
                    {
                        options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.QR_CODE);
                    }
                    else
                    {
                        this.RaiseResult(CardData2.InputInvalid, String.Empty);
                        return;
                    }
                }
                else
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            else
            {
                options.Add(StringTable.Get(-1170988333), almelor.CheckCardMode.SWIPE_OR_INSERT);
            }

            // The remaining keys are copied with their values unchanged and unchecked, so the host
            // sees whatever objects the caller stored.
            if (extraData.ContainsKey(StringTable.Get(-1170988313)))
            {
                options.Add(StringTable.Get(-1170988313), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988313)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987254)))
            {
                options.Add(StringTable.Get(-1170987254), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987254)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987248)))
            {
                options.Add(StringTable.Get(-1170987248), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987248)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987215)))
            {
                options.Add(StringTable.Get(-1170987215), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987215)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987194)))
            {
                options.Add(StringTable.Get(-1170987194), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987194)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987165)))
            {
                options.Add(StringTable.Get(-1170987165), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987165)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988276)))
            {
                options.Add(StringTable.Get(-1170988276), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988276)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988262)))
            {
                options.Add(StringTable.Get(-1170988262), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988262)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988241)))
            {
                options.Add(StringTable.Get(-1170988241), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988241)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988225)))
            {
                options.Add(StringTable.Get(-1170988225), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988225)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988210)))
            {
                options.Add(StringTable.Get(-1170988210), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988210)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170985486)))
            {
                options.Add(StringTable.Get(-1170985486), DictionaryHelper3.Get(extraData, StringTable.Get(-1170985486)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988543)))
            {
                options.Add(StringTable.Get(-1170988543), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988543)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988524)))
            {
                options.Add(StringTable.Get(-1170988524), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988524)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170985528)))
            {
                Object tags = DictionaryHelper3.Get(extraData, StringTable.Get(-1170985528));
                // The tags must be exactly a TagEntry array; any other type, such as a list of
                // TagEntry, is rejected with InputInvalid.
                if (tags.GetType() == typeof(TagEntry[]))
                {
                    options.Add(StringTable.Get(-1170985528), Converter.ToTagArray((TagEntry[])tags));
                }
                else
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            // The transaction type is converted to its host form; a value of the wrong type
            // reports InputInvalid and nothing is sent.
            if (extraData.ContainsKey(StringTable.Get(-1170985596)))
            {
                CurrencyModeCode modeCode;
                try
                {
                    modeCode = (CurrencyModeCode)DictionaryHelper3.Get(extraData, StringTable.Get(-1170985596));
                }
                catch (Exception)
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
                TransactionType2 transactionType = Converter.ToTransactionType(modeCode);
                options.Add(StringTable.Get(-1170985596), transactionType);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987123)))
            {
                options.Add(StringTable.Get(-1170987123), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987123)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987106)))
            {
                options.Add(StringTable.Get(-1170987106), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987106)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170980307)))
            {
                options.Add(StringTable.Get(-1170980307), DictionaryHelper3.Get(extraData, StringTable.Get(-1170980307)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170980245)))
            {
                options.Add(StringTable.Get(-1170980245), DictionaryHelper3.Get(extraData, StringTable.Get(-1170980245)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170980207)))
            {
                options.Add(StringTable.Get(-1170980207), DictionaryHelper3.Get(extraData, StringTable.Get(-1170980207)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987998)))
            {
                options.Add(StringTable.Get(-1170987998), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987998)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987957)))
            {
                options.Add(StringTable.Get(-1170987957), DictionaryHelper3.Get(extraData, StringTable.Get(-1170987957)));
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988181)))
            {
                DictionaryHelper3.Set(options, StringTable.Get(-1170988181), DictionaryHelper3.Get(extraData, StringTable.Get(-1170988181)));
            }
            // This call is reached only when every check above has passed, because each failure
            // returns before the host is called.
            audioHost.StartEmv(options);
            return;
        }

        // On the session path, the option defaults to START and is resolved by the same string and
        // enum rules, but it keeps the client enum.
        emvswipeapi_pcwd.EmvOption option = emvswipeapi_pcwd.EmvOption.START;
        if (extraData.ContainsKey(StringTable.Get(-1170987334)))
        {
            Object optionValue = DictionaryHelper3.Get(extraData, StringTable.Get(-1170987334));
            if (optionValue.GetType() == typeof(String))
            {
                if (optionValue.Equals(String.Empty) || optionValue.Equals(StringTable.Get(-1170987318)))
                {
                    option = emvswipeapi_pcwd.EmvOption.START;
                }
                else if (optionValue.Equals(StringTable.Get(-1170987322)))
                {
                    option = emvswipeapi_pcwd.EmvOption.START_WITH_FORCE_ONLINE;
                }
                else
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
            }
            else if (optionValue.GetType() == typeof(emvswipeapi_pcwd.EmvOption))
            {
                option = (emvswipeapi_pcwd.EmvOption)optionValue;
            }
            else
            {
                this.RaiseResult(CardData2.InputInvalid, String.Empty);
                return;
            }
        }

        Dictionary<String, String> settings = new Dictionary<String, String>();
        // The option is stored in text form, using the same strings that are accepted from the
        // caller.
        if (option == emvswipeapi_pcwd.EmvOption.START)
        {
            settings.Add(StringTable.Get(-1170987334), StringTable.Get(-1170987318));
        }
        else if (option == emvswipeapi_pcwd.EmvOption.START_WITH_FORCE_ONLINE)
        {
            settings.Add(StringTable.Get(-1170987334), StringTable.Get(-1170987322));
        }

        // Values are cast to string as they are copied. A value that is not a string stops the
        // copying at that key, and the entries added so far are still sent.
        try
        {
            if (extraData.ContainsKey(StringTable.Get(-1170987123)))
            {
                settings.Add(StringTable.Get(-1170987123), (String)extraData[StringTable.Get(-1170987123)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988313)))
            {
                settings.Add(StringTable.Get(-1170988313), (String)extraData[StringTable.Get(-1170988313)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987215)))
            {
                settings.Add(StringTable.Get(-1170987215), (String)extraData[StringTable.Get(-1170987215)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987248)))
            {
                settings.Add(StringTable.Get(-1170987248), (String)extraData[StringTable.Get(-1170987248)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987165)))
            {
                settings.Add(StringTable.Get(-1170987165), (String)extraData[StringTable.Get(-1170987165)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170987194)))
            {
                settings.Add(StringTable.Get(-1170987194), (String)extraData[StringTable.Get(-1170987194)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988276)))
            {
                settings.Add(StringTable.Get(-1170988276), (String)extraData[StringTable.Get(-1170988276)]);
            }
            if (extraData.ContainsKey(StringTable.Get(-1170988262)))
            {
                settings.Add(StringTable.Get(-1170988262), (String)extraData[StringTable.Get(-1170988262)]);
            }
        }
        catch (Exception)
        {
        }
        deviceSession.SendReaderSettings(settings);
    }

    /// <summary>
    /// The host path cancels application selection; the session path sends the deselect command.
    /// </summary>
    internal void ReadKeys()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CancelSelectApplication();
            return;
        }
        deviceSession.SendDeselect();
    }

    /// <summary>
    /// Only the host path can reset the device; the session path reports CommandNotAvailable.
    /// </summary>
    internal void ResetDevice()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.ResetDevice();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The index goes unchanged to application selection on the host or to item selection on the
    /// session.
    /// </summary>
    internal void SelectItem(int index)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SelectApplication(index);
            return;
        }
        deviceSession.SelectItem(index);
    }

    /// <summary>
    /// This command exists only on the host path, where it selects an account type by index.
    /// </summary>
    internal void SelectHostItem(int index)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SelectAccountType(index);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The host path cancels PIN entry; the session path sends the error marker.
    /// </summary>
    internal void GetFirmware()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CancelPinEntry();
            return;
        }
        deviceSession.SendErrorMarker();
    }

    /// <summary>
    /// The host path bypasses PIN entry; the session path sends the end marker.
    /// </summary>
    internal void GetBattery()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.BypassPinEntry();
            return;
        }
        deviceSession.SendEndMarker();
    }

    /// <summary>
    /// The digits go to the host as the PIN entry result, or to the session unchanged.
    /// </summary>
    internal void SendDigits(String digits)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendPinEntryResult(digits);
            return;
        }
        deviceSession.SendDigits(digits);
    }

    /// <summary>
    /// The host path sends the amount confirmation flag; the session path sends the flag through
    /// SendFlagCode68.
    /// </summary>
    internal void SetPrimaryFlag(bool flag)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendAmountConfirmFlag(flag);
            return;
        }
        deviceSession.SendFlagCode68(flag);
    }

    /// <summary>
    /// This command exists only on the session path; the host path reports CommandNotAvailable.
    /// </summary>
    internal void SetSecondaryFlag(bool flag)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
            return;
        }
        deviceSession.SendFlagCode12(flag);
    }

    /// <summary>
    /// The host path sends data as the online process result; the session path forwards it as
    /// optional data.
    /// </summary>
    internal void SendOptionalData(String data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendOnlineProcessResult(data);
            return;
        }
        deviceSession.SendOptionalData(data);
    }

    /// <summary>
    /// The host path sends the identifier as terminal time; the session path sends it through
    /// SendTwelveByteId.
    /// </summary>
    internal void SendIdentifier(String identifier)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendTerminalTime(identifier);
            return;
        }
        deviceSession.SendTwelveByteId(identifier);
    }

    /// <summary>
    /// This command exists only on the session path, which converts the beep setting to the
    /// session's type.
    /// </summary>
    internal void SetBeepMode(BeepSetting setting)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
            return;
        }
        deviceSession.SetBeepMode(Converter.Convert(setting));
    }

    /// <summary>
    /// The host path sends the final confirmation result; the session path sends the flag through
    /// SendFlagCode36.
    /// </summary>
    internal void SetTertiaryFlag(bool flag)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendFinalConfirmResult(flag);
            return;
        }
        deviceSession.SendFlagCode36(flag);
    }

    /// <summary>
    /// The text reaches only the host. The session path sends the same command as the one-argument
    /// overload, without the text.
    /// </summary>
    internal void SetTertiaryFlag(bool flag, String text)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendFinalConfirmResult(flag, text);
            return;
        }
        deviceSession.SendFlagCode36(flag);
    }

    /// <summary>
    /// The host path powers on the ICC; the session path sends SendInitCode38.
    /// </summary>
    internal void InitializePrimary()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.PowerOnIcc();
            return;
        }
        deviceSession.SendInitCode38();
    }

    /// <summary>
    /// The host path powers off the ICC; the session path sends SendInitCode40.
    /// </summary>
    internal void InitializeSecondary()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.PowerOffIcc();
            return;
        }
        deviceSession.SendInitCode40();
    }

    /// <summary>
    /// For SendApdu, the host receives the block and address in a two-entry map; the session takes
    /// them as separate arguments.
    /// </summary>
    internal void SendAddressedBlock(String block, int address)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            Dictionary<String, Object> data = new Dictionary<String, Object>();
            data.Add(StringTable.Get(-1170987424), block);
            data.Add(StringTable.Get(-1170987395), address);
            audioHost.SendApdu(data);
            return;
        }
        deviceSession.SendAddressedBlock(block, address);
    }

    /// <summary>
    /// This command exists only on the session path; the host path reports CommandNotAvailable.
    /// </summary>
    internal void SendPlainBlock(String block)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
            return;
        }
        deviceSession.SendPlainBlock(block);
    }

    internal void SendTaggedBlock(String block)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendTaggedBlock(block);
            return;
        }
        deviceSession.SendTaggedBlock(block);
    }

    /// <summary>
    /// The host receives the whole table in one call; the session begins a page upload with it.
    /// </summary>
    internal void SendBlockTable(Dictionary<int, String[]> blocks)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendBlockTable(blocks);
            return;
        }
        deviceSession.BeginPageUpload(blocks);
    }

    /// <summary>
    /// Like the other host-only commands below, this one reports CommandNotAvailable on the session
    /// path rather than returning without a report.
    /// </summary>
    internal void SendHostRequest(Dictionary<String, Object> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostRequest(data);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostCommand(Dictionary<String, Object> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostCommand(data);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostQuery(Dictionary<String, Object> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostQuery(data);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The host path requests EMV card data; the session path disables verification.
    /// </summary>
    internal void SetLedOn()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getEmvCardData();
            return;
        }
        deviceSession.DisableVerification();
    }

    /// <summary>
    /// The host path requests the EMV card number; the session path enables verification.
    /// </summary>
    internal void SetLedOff()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.getEmvCardNumber();
            return;
        }
        deviceSession.EnableVerification();
    }

    /// <summary>
    /// The host path updates the device parameters; the session path sends SendCode42Command.
    /// </summary>
    internal void ClearDisplay()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.UpdateUniParamDevice();
            return;
        }
        deviceSession.SendCode42Command();
    }

    /// <summary>
    /// The host path updates the terminal settings with the records; the session path sends them as
    /// a record set.
    /// </summary>
    internal void SendRecordSet(String records)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.updateTerminalSetting(records);
            return;
        }
        deviceSession.SendRecordSet(records);
    }

    internal void SendHostRecord(String record)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostRecord(record);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The host path reads terminal settings using the record; the session path sends it as a
    /// validated record.
    /// </summary>
    internal void SendValidatedRecord(String record)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.readTerminalSetting(record);
            return;
        }
        deviceSession.SendValidatedRecord(record);
    }

    internal void SendHostText(String text)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostText(text);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostMap(Dictionary<String, String> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostMap(data);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostValue(String value)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostValue(value);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// The host path asks the host whether the device is there. The session path sets the presence
    /// flag before sending, so the flag is already in place whenever the reply arrives;
    /// RaiseResult(Dictionary&lt;String, String&gt;) then turns that reply into
    /// OnReverseSwipeCheck(true).
    /// </summary>
    internal void GetEvents()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CheckDeviceHere();
            return;
        }
        checkingPresence = true;
        deviceSession.SendCode8AndFlush();
    }

    /// <summary>
    /// This command exists only on the host path. A terminal-mode entry in the caller's map is
    /// replaced in place by its host form before the map goes to StartVas; a value of the wrong
    /// type reports InputInvalid and nothing is sent.
    /// </summary>
    internal void StartVas(Dictionary<String, Object> options)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            if (options.ContainsKey(StringTable.Get(-1170989969)))
            {
                NativeVasTerminalMode nativeMode;
                try
                {
                    nativeMode = (NativeVasTerminalMode)DictionaryHelper3.Get(options, StringTable.Get(-1170989969));
                }
                catch (Exception)
                {
                    this.RaiseResult(CardData2.InputInvalid, String.Empty);
                    return;
                }
                almelor.VASTerminalMode terminalMode = Converter.Convert(nativeMode);
                DictionaryHelper3.Set(options, StringTable.Get(-1170989969), terminalMode);
            }
            audioHost.StartVas(options);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostData(Dictionary<String, Object> data)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostData(data);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// This command exists only on the host path; an option-type entry is converted in place in the
    /// caller's map before the map is sent.
    /// </summary>
    internal void SendHostOptions(Dictionary<String, Object> options)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            if (options.ContainsKey(StringTable.Get(-1170989896)))
            {
                DictionaryHelper3.Set(options, StringTable.Get(-1170989896), Converter.Convert((HostOptionType)DictionaryHelper3.Get(options, StringTable.Get(-1170989896))));
            }
            audioHost.SendHostOptions(options);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void QueryHostState()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.QueryHostState();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void QueryHostInfo()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.QueryHostInfo();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void QueryHostConfig()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.QueryHostConfig();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostSettings(Dictionary<String, Object> settings)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostSettings(settings);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void QueryHostStatus()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.QueryHostStatus();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// This command exists only on the host path. Keys that begin with a prefix from the string
    /// table hold nested maps, and the state entry in each is converted in place from LedState to
    /// the host LED mode before ControlLed receives the whole map. Other keys pass through
    /// untouched.
    /// </summary>
    internal void SetLeds(Dictionary<String, Object> ledData)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            // The loop walks a sorted copy of the keys, so entries are converted in key order, and
            // writing back into ledData does not change the collection being walked.
            List<String> keys = ledData.Keys.ToList();
            keys.Sort();
            Dictionary<String, Object> entry;
            LedState state;
            almelor.LEDMode ledMode;
            foreach (String key in keys)
            {
                if (key.StartsWith(StringTable.Get(-1170989783)))
                {
                    entry = (Dictionary<String, Object>)DictionaryHelper3.Get(ledData, key);
                    if (entry.ContainsKey(StringTable.Get(-1170989786)))
                    {
                        try
                        {
                            state = (LedState)DictionaryHelper3.Get(entry, StringTable.Get(-1170989786));
                        }
                        catch (Exception)
                        {
                            // A state entry of the wrong type stops the whole call with
                            // InputInvalid; entries converted earlier in key order stay converted
                            // in the caller's map.
                            this.RaiseResult(CardData2.InputInvalid, String.Empty);
                            return;
                        }
                        ledMode = Converter.Convert(state);
                        DictionaryHelper3.Set(entry, StringTable.Get(-1170989786), ledMode);
                        // Writes the same nested map back under its key; that map object was
                        // already changed in place on the line above.
                        DictionaryHelper3.Set(ledData, key, entry);
                    }
                }
            }
            audioHost.ControlLed(ledData);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    internal void SendHostString(String text)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostString(text);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// True only while the host path is active and the host reports an initialised session; when
    /// useHost is false the host is not asked.
    /// </summary>
    internal bool IsHostBusy()
    {
        return useHost && audioHost.isSessionInitialized();
    }

    /// <summary>
    /// Only the host's session is reset; its link stays up. Nothing happens while the session link
    /// is active.
    /// </summary>
    internal void ReleaseSession()
    {
        // Unlike the command methods, this skips CheckReady, so it neither requires a card reader
        // nor reports NotConnected.
        if (useHost)
        {
            audioHost.resetSession();
        }
    }

    internal void SendHostName(String name)
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.SendHostName(name);
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// This command exists only on the host path. It closes the host's session without changing
    /// useHost, whereas StopSession clears that flag.
    /// </summary>
    internal void CloseSession()
    {
        if (!CheckReady())
        {
            return;
        }
        if (useHost)
        {
            audioHost.CloseSession();
            return;
        }
        this.RaiseResult(CardData2.CommandNotAvailable, String.Empty);
    }

    /// <summary>
    /// Runs on a task rather than a dedicated thread. When a device listener is set, the flag and
    /// text go to it; otherwise the card reader receives an Unknown error through OnBuzzerResult.
    /// </summary>
    internal void NotifyDeviceListener(bool flag, String text)
    {
        new Task(() =>
        {
            if (deviceListener != null)
            {
                deviceListener.prepareOnlineProcessReturned(flag, text);
                return;
            }
            GetCardReader().OnBuzzerResult(CardData2.Unknown, String.Empty);
        }).Start();
    }

    /// <summary>
    /// When no device listener is set, the data is dropped and nothing is reported to the card
    /// reader.
    /// </summary>
    internal void NotifyDeviceListener(Dictionary<String, String> data)
    {
        new Task(() =>
        {
            if (deviceListener != null)
            {
                deviceListener.displayOnlinePin(data);
            }
        }).Start();
    }

    /// <summary>
    /// These are the thread bodies for the parameterless raisers; each makes one call on the card
    /// reader that is current when the thread runs.
    /// </summary>
    private void InvokeResult()
    {
        this.GetCardReader().OnDataSendSucceeded();
    }

    private void InvokeUpdate()
    {
        this.GetCardReader().OnDataSendFailed();
    }

    private void InvokeStatus()
    {
        this.GetCardReader().OnAudioResend();
    }

    private void InvokeReport()
    {
        this.GetCardReader().OnUploadSucceeded();
    }

    private void InvokeNotify()
    {
        this.GetCardReader().OnStopSucceeded();
    }

    private void InvokeRequest()
    {
        this.GetCardReader().OnVoicePrintCanceled();
    }

    private void InvokeMessage()
    {
        this.GetCardReader().OnPlaybackEnded();
    }

    private void InvokeInfo()
    {
        this.GetCardReader().OnPlayingEnded();
    }

    private void InvokeData()
    {
        this.GetCardReader().OnPlayingStarted();
    }

    private void InvokeReply()
    {
        this.GetCardReader().OnInsufficientCapacity();
    }

    private void InvokeReady()
    {
        this.GetCardReader().OnDeviceEvent();
    }

    private void InvokeWaiting()
    {
        this.GetCardReader().OnDirectModeEntered();
    }

    private void InvokeCancel()
    {
        this.GetCardReader().OnUsbFallback();
    }

    private void InvokeTimeout()
    {
        this.GetCardReader().OnIdle();
    }

    private void InvokeRemoved()
    {
        this.GetCardReader().OnPowerButtonPressed();
    }

    private void InvokeAttached()
    {
        this.GetCardReader().OnAudioStatus();
    }

    private void InvokeDetached()
    {
        this.GetCardReader().OnStandbyEntered();
    }

    private void InvokePrompt()
    {
        this.GetCardReader().OnProfileStored();
    }

    private void InvokeDone()
    {
        this.GetCardReader().OnCardReadStart();
    }

    private void InvokeIdle()
    {
        this.GetCardReader().OnCardReadEnd();
    }

    private sealed partial class ConnectArgs
    {
        /// <summary>
        /// Filled by Dispatch(SlotIndex, int); its Run method reads these fields on the thread that
        /// Dispatch starts.
        /// </summary>
        public SlotIndex slot;
        public int value;
        public DeviceController owner;
    }

    private sealed partial class ReadyHolder
    {
        /// <summary>
        /// Filled by DispatchReady and read by Run on the new thread.
        /// </summary>
        public bool flag;
        public DeviceController owner;
    }

    private sealed partial class ClosedHolder
    {
        /// <summary>
        /// Filled by DispatchClosed and read by Run on the new thread.
        /// </summary>
        public bool flag;
        public DeviceController owner;
    }

    private sealed partial class StatusHolder
    {
        /// <summary>
        /// Filled by DispatchStatus with the flag and text, and read by Run on the new thread.
        /// </summary>
        public bool flag;
        public String text;
        public DeviceController owner;
    }

    private sealed partial class EventDataHolder
    {
        /// <summary>
        /// Filled by Dispatch(EventData) and read by Run on the new thread.
        /// </summary>
        public EventData eventData;
        public DeviceController owner;
    }

    private sealed partial class EventHolder
    {
        /// <summary>
        /// Filled by Dispatch(ConfigRecord) and read by Run on the new thread.
        /// </summary>
        public ConfigRecord record;
        public DeviceController owner;
    }

    private sealed partial class KeyInfoHolder
    {
        /// <summary>
        /// Filled by Dispatch(KeyInfo) and read by Run on the new thread.
        /// </summary>
        public KeyInfo keyInfo;
        public DeviceController owner;
    }
}

/*
 * Holds the mutable state of one device session. This covers status flags, the last command,
 * result and error text, counters, a one-message queue, log and trace buffers, and a set of SRD
 * and AOD strings. The constructor builds the queue and tracker, then calls ResetState, which
 * returns nearly every field to its starting value. Most members are plain get/set pairs with no
 * checks, so a null given to a string setter stays null until ResetState puts an empty string
 * back. Only the three queue methods take lockResultQueue; every other field is read and written
 * without synchronization.
 */
using System.Collections.Generic;

internal sealed partial class DeviceSession
{
    /// <summary>
    /// Fields without an initializer get their starting values from the ResetState call in the
    /// constructor, so once construction finishes each string field here is empty rather than null.
    /// </summary>
    private bool _isReady;
    private ResultType _resultType;
    private string _lastResult;
    private bool _isCancelled;
    private string _lastError;
    private bool _isBusy;
    private string _lastCommand;
    private bool _isPending;
    private string _pendingCommand;
    /// <summary>
    /// Meant to hold zero or one entry. ReplaceQueuedMessage clears it before adding, and
    /// DequeueMessage only ever reads index 0.
    /// </summary>
    private List<string> _receivedResultQueue;
    /// <summary>
    /// The user SRD information is kept in two independent forms. One is a ParameterMap built from
    /// a string dictionary, and the other is an object-valued dictionary stored as given. Setting
    /// one does not touch the other, and ResetState nulls both.
    /// </summary>
    private ParameterMap _userSRDInformation;
    private Dictionary<string, object> _userSRDInformation64;
    /// <summary>
    /// Set once by the constructor and left alone by ResetState, so the controller reference
    /// survives every reset.
    /// </summary>
    private Lorbetix.BBDevice.ClassicDesktop.BBDeviceController _deviceController;
    private bool _isEnabled;
    private byte[] _rawData;
    private OperationMode _mode;
    private bool _isActive;
    private bool _isClosed;
    /// <summary>
    /// Created in the constructor and replaced only by SetTracker. ResetState calls Reset on
    /// whichever instance is current, so passing null to SetTracker makes the next ResetState throw
    /// a NullReferenceException.
    /// </summary>
    private SessionTracker _tracker;
    private int _retryCount;
    private bool _isVerbose;
    private int _timeoutCount;
    private int _attemptCount;
    /// <summary>
    /// Readonly and private, so every queue method locks the same instance and no outside code can
    /// take this lock.
    /// </summary>
    private readonly object lockResultQueue = new object();
    /// <summary>
    /// These initializers match what ResetState assigns, and the constructor's ResetState call
    /// overwrites them anyway.
    /// </summary>
    private string _outputText = string.Empty;
    private string _inputText = string.Empty;
    private string _hostName = string.Empty;
    private string _encryptedUserSRD = string.Empty;
    private string _unencryptedUser = string.Empty;
    private string _unencryptedUserMasked = string.Empty;
    private string _encryptedUserSrdRandomNumber = string.Empty;
    private string _encryptedUserSrdRandomNumberKsn = string.Empty;
    private string _aodDescriptor = string.Empty;
    private string _aodData1 = string.Empty;
    private string _aodData2 = string.Empty;
    private string _aodData3 = string.Empty;
    private string _aodData4 = string.Empty;
    private string _logBuffer = string.Empty;
    private string _traceBuffer = string.Empty;

    /// <summary>
    /// Every session starts in the same state ResetState produces. The queue and tracker must exist
    /// before ResetState runs, because it clears the queue and resets the tracker.
    /// </summary>
    internal DeviceSession(Lorbetix.BBDevice.ClassicDesktop.BBDeviceController deviceController)
    {
        _deviceController = deviceController;
        _receivedResultQueue = new List<string>();
        _tracker = new SessionTracker();
        ResetState();
    }

    internal bool GetIsReady()
    {
        return _isReady;
    }

    internal void SetIsReady(bool isReady)
    {
        _isReady = isReady;
    }

    internal string GetOutputText()
    {
        return _outputText;
    }

    internal void SetOutputText(string outputText)
    {
        _outputText = outputText;
    }

    internal string GetInputText()
    {
        return _inputText;
    }

    internal void SetInputText(string inputText)
    {
        _inputText = inputText;
    }

    internal ResultType GetResultType()
    {
        return _resultType;
    }

    internal void SetResultType(ResultType resultType)
    {
        _resultType = resultType;
    }

    internal string GetLastResult()
    {
        return _lastResult;
    }

    internal void SetLastResult(string lastResult)
    {
        _lastResult = lastResult;
    }

    internal bool GetIsCancelled()
    {
        return _isCancelled;
    }

    internal void SetIsCancelled(bool isCancelled)
    {
        _isCancelled = isCancelled;
    }

    internal string GetLastError()
    {
        return _lastError;
    }

    internal void SetLastError(string lastError)
    {
        _lastError = lastError;
    }

    internal bool GetIsBusy()
    {
        return _isBusy;
    }

    internal void SetIsBusy(bool isBusy)
    {
        _isBusy = isBusy;
    }

    internal string GetLastCommand()
    {
        return _lastCommand;
    }

    internal void SetLastCommand(string lastCommand)
    {
        _lastCommand = lastCommand;
    }

    internal bool GetIsPending()
    {
        return _isPending;
    }

    /// <summary>
    /// The pending flag and the pending command are separate fields. Setting one leaves the other
    /// unchanged, so callers must keep them in step.
    /// </summary>
    internal void SetIsPending(bool isPending)
    {
        _isPending = isPending;
    }

    internal string GetPendingCommand()
    {
        return _pendingCommand;
    }

    internal void SetPendingCommand(string pendingCommand)
    {
        _pendingCommand = pendingCommand;
    }

    /// <summary>
    /// Holds at most one message. Whatever was queued before is dropped, so only the latest
    /// received result is kept.
    /// </summary>
    internal void ReplaceQueuedMessage(string receivedResult)
    {
        // All queue access goes through lockResultQueue so that a reader never sees the queue
        // between the remove and the add.
        lock (lockResultQueue)
        {
            DictionaryHelper2.RemoveList(_receivedResultQueue);
            DictionaryHelper2.AddList(_receivedResultQueue, receivedResult);
        }
    }

    /// <summary>
    /// Returns the queued message without removing it, so repeated calls return the same text until
    /// ReplaceQueuedMessage or ClearMessages changes it. Returns null when the queue is empty.
    /// </summary>
    internal string DequeueMessage()
    {
        lock (lockResultQueue)
        {
            // The count check keeps the read at index 0 from running on an empty queue. For
            // example, after ClearMessages the count is 0 and null comes back.
            if (DictionaryHelper2.CountList(_receivedResultQueue) > 0)
            {
                return DictionaryHelper2.GetList(_receivedResultQueue, 0);
            }
            return null;
        }
    }

    internal void ClearMessages()
    {
        lock (lockResultQueue)
        {
            // After this, DequeueMessage returns null until the next ReplaceQueuedMessage.
            DictionaryHelper2.RemoveList(_receivedResultQueue);
        }
    }

    /// <summary>
    /// Returns every field to its starting value. Text fields go back to empty rather than null.
    /// Mode and result type go back to None, and the counters go back to zero.
    /// </summary>
    internal void ResetState()
    {
        _outputText = string.Empty;
        _inputText = string.Empty;
        _isReady = false;
        _resultType = ResultType.None;
        _lastResult = string.Empty;
        _isCancelled = false;
        _lastError = string.Empty;
        _isBusy = false;
        _lastCommand = string.Empty;
        _isPending = false;
        _pendingCommand = string.Empty;
        // This clear is done without taking lockResultQueue, unlike the queue methods, so it is
        // not serialized against them.
        DictionaryHelper2.RemoveList(_receivedResultQueue);
        // Both SRD maps go to null, not to empty collections, so their getters return null after a
        // reset.
        _userSRDInformation = null;
        _userSRDInformation64 = null;
        _hostName = string.Empty;
        _encryptedUserSRD = string.Empty;
        _unencryptedUser = string.Empty;
        _unencryptedUserMasked = string.Empty;
        _encryptedUserSrdRandomNumber = string.Empty;
        _encryptedUserSrdRandomNumberKsn = string.Empty;
        _aodDescriptor = string.Empty;
        _aodData1 = string.Empty;
        _aodData2 = string.Empty;
        _aodData3 = string.Empty;
        _aodData4 = string.Empty;
        _isEnabled = false;
        if (_rawData != null)
        {
            _rawData = null;
        }
        _mode = OperationMode.None;
        _logBuffer = string.Empty;
        _isActive = false;
        _isClosed = false;
        // Resets the current tracker in place. A tracker swapped in through SetTracker is the one
        // reset here.
        _tracker.Reset();
        _retryCount = 0;
        _isVerbose = false;
        _timeoutCount = 0;
        _attemptCount = 0;
        _traceBuffer = string.Empty;
    }

    /// <summary>
    /// Returns null before the first set, after a null set and after ResetState.
    /// </summary>
    private ParameterMap GetUserSrdInformation()
    {
        return _userSRDInformation;
    }

    /// <summary>
    /// A null argument clears the stored map. Any other argument is wrapped in a new ParameterMap.
    /// </summary>
    private void SetUserSrdInformation(Dictionary<string, string> UserNSRDInformation)
    {
        if (UserNSRDInformation == null)
        {
            _userSRDInformation = null;
            return;
        }
        _userSRDInformation = new ParameterMap(UserNSRDInformation);
    }

    private Dictionary<string, object> GetUserSrdInformationAsExtendedDictionaryObjectStringKeys()
    {
        return _userSRDInformation64;
    }

    /// <summary>
    /// The dictionary is stored by reference, so later changes the caller makes to it show through
    /// the getter. A null argument has the same effect as the Clear method below.
    /// </summary>
    private void SetUserSrdInformationAsExtendedDictionaryObjectStringKeys(Dictionary<string, object> userSrdInfo64)
    {
        _userSRDInformation64 = userSrdInfo64;
    }

    /// <summary>
    /// Same effect as passing null to the setter above.
    /// </summary>
    private void ClearUserSrdInformationAsExtendedDictionaryObjectStringKeys()
    {
        _userSRDInformation64 = null;
    }

    internal string GetHostName()
    {
        return _hostName;
    }

    internal void SetHostName(string hostName)
    {
        _hostName = hostName;
    }

    /// <summary>
    /// The AOD accessors below store and return strings unchanged, with no format or length checks.
    /// ResetState sets each one back to empty.
    /// </summary>
    private string GetAod_EncryptedUserSrd()
    {
        return _encryptedUserSRD;
    }

    private void SetAod_EncryptedUserSrd(string encryptedUserSRD)
    {
        _encryptedUserSRD = encryptedUserSRD;
    }

    private string GetAod_UnencryptedUserSrd()
    {
        return _unencryptedUser;
    }

    private void SetAod_UnencryptedUserSrd(string unencryptedUserSRD)
    {
        _unencryptedUser = unencryptedUserSRD;
    }

    private string GetAod_UnencryptedUserSrdMasked()
    {
        return _unencryptedUserMasked;
    }

    private void SetAod_UnencryptedUserSrdMasked(string unencryptedUserMaskedSRD)
    {
        _unencryptedUserMasked = unencryptedUserMaskedSRD;
    }

    private string GetAod_EncryptedUserSrdRandomNumber()
    {
        return _encryptedUserSrdRandomNumber;
    }

    private void SetAod_EncryptedUserSrdRandomNumber(string encUserSrdRandomNumber)
    {
        _encryptedUserSrdRandomNumber = encUserSrdRandomNumber;
    }

    private string GetAod_EncryptedUserSrdRandomNumberKsn()
    {
        return _encryptedUserSrdRandomNumberKsn;
    }

    private void SetAod_EncryptedUserSrdRandomNumberKsn(string encUserSrdRandomNumberKsn)
    {
        _encryptedUserSrdRandomNumberKsn = encUserSrdRandomNumberKsn;
    }

    private string GetAod_AodDescriptor()
    {
        return _aodDescriptor;
    }

    private void SetAod_AodDescriptor(string aodDescriptor)
    {
        _aodDescriptor = aodDescriptor;
    }

    private string GetAod_Data1()
    {
        return _aodData1;
    }

    private void SetAod_Data1(string aodData1)
    {
        _aodData1 = aodData1;
    }

    private string GetAod_Data2()
    {
        return _aodData2;
    }

    private void SetAod_Data2(string aodData2)
    {
        _aodData2 = aodData2;
    }

    private string GetAod_Data3()
    {
        return _aodData3;
    }

    private void SetAod_Data3(string aodData3)
    {
        _aodData3 = aodData3;
    }

    internal bool GetIsEnabled()
    {
        return _isEnabled;
    }

    internal void SetIsEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }

    private string GetAod_Data4()
    {
        return _aodData4;
    }

    private void SetAod_Data4(string aodData4)
    {
        _aodData4 = aodData4;
    }

    internal OperationMode GetMode()
    {
        return _mode;
    }

    internal void SetMode(OperationMode mode)
    {
        _mode = mode;
    }

    /// <summary>
    /// Maps 0 to Succeeded and 1 to Failed. Every other code, negative ones included, gives None.
    /// For example, code 2 gives None.
    /// </summary>
    internal void SetModeFromCode(int code)
    {
        if (code == 0)
        {
            _mode = OperationMode.Succeeded;
            return;
        }
        if (code == 1)
        {
            _mode = OperationMode.Failed;
            return;
        }
        // Any code other than 0 or 1 lands here. For example, SetModeFromCode(0) followed by
        // SetModeFromCode(5) leaves the mode at None, not Succeeded.
        _mode = OperationMode.None;
    }

    internal string GetLogBuffer()
    {
        return _logBuffer;
    }

    /// <summary>
    /// Replaces the whole buffer. Null is accepted and stored as given.
    /// </summary>
    internal void SetLogBuffer(string logBuffer)
    {
        _logBuffer = logBuffer;
    }

    /// <summary>
    /// Appends with plain string concatenation, so the buffer keeps growing until SetLogBuffer or
    /// ResetState replaces it.
    /// </summary>
    internal void AppendLog(string logBuffer)
    {
        // Each += builds a new string from the old buffer plus the argument, so time and memory
        // per call grow with the buffer. A null buffer acts as empty here, because C# string
        // concatenation treats null as empty: null plus "ab" gives "ab".
        _logBuffer += logBuffer;
    }

    internal bool GetIsActive()
    {
        return _isActive;
    }

    internal void SetIsActive(bool isActive)
    {
        _isActive = isActive;
    }

    internal bool GetIsClosed()
    {
        return _isClosed;
    }

    internal void SetIsClosed(bool isClosed)
    {
        _isClosed = isClosed;
    }

    internal SessionTracker GetTracker()
    {
        return _tracker;
    }

    internal void SetTracker(SessionTracker tracker)
    {
        // The previous tracker is not reset or otherwise touched; this field simply stops
        // referring to it.
        _tracker = tracker;
    }

    internal int GetRetryCount()
    {
        return _retryCount;
    }

    internal void SetRetryCount(int retryCount)
    {
        // No range check is made, so negative values are stored as given. Only ResetState sets the
        // count back to zero.
        _retryCount = retryCount;
    }

    /// <summary>
    /// Not synchronized. Concurrent callers can lose increments.
    /// </summary>
    internal void IncrementRetryCount()
    {
        _retryCount++;
    }

    internal bool GetIsVerbose()
    {
        return _isVerbose;
    }

    internal void SetIsVerbose(bool isVerbose)
    {
        _isVerbose = isVerbose;
    }

    internal int GetTimeoutCount()
    {
        return _timeoutCount;
    }

    internal void SetTimeoutCount(int timeoutCount)
    {
        // Stored as given with no range check, like the retry and attempt counts. None of the
        // members shown here increment it.
        _timeoutCount = timeoutCount;
    }

    internal int GetAttemptCount()
    {
        return _attemptCount;
    }

    internal void SetAttemptCount(int attemptCount)
    {
        // No range check is made. Unlike the retry count, this count has no increment method, so
        // callers must read it, change it and set it themselves.
        _attemptCount = attemptCount;
    }

    internal string GetTraceBuffer()
    {
        return _traceBuffer;
    }

    internal void SetTraceBuffer(string traceBuffer)
    {
        // Replaces the whole trace buffer. Null is stored as given and then acts as empty in
        // AppendTrace.
        _traceBuffer = traceBuffer;
    }

    /// <summary>
    /// Works like AppendLog, for the trace buffer.
    /// </summary>
    internal void AppendTrace(string traceBuffer)
    {
        // Apart from SetTraceBuffer, ResetState is the only member that shrinks this buffer, so a
        // long trace makes each append costlier.
        _traceBuffer += traceBuffer;
    }
}

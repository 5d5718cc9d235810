using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// DeviceController's relay for DeviceSession2's events. Each hashed name is one group of
/// DeviceController's methods (the first name its Raise*Result, the second Raise*Update, then
/// RaiseStatus, RaiseReport, RaiseNotify, RaiseRequest, RaiseMessage, RaiseInfo, RaiseData,
/// RaiseReply), and each overload goes to the method of its group with the same parameters, the
/// session's types turned into the controller's: the error codes by name, the check-card and
/// transaction results by position (both follow the public results), the setting statuses as below.
/// </summary>
internal sealed class EventSinkRelay : EventSink
{
    private readonly DeviceController controller;

    internal EventSinkRelay(DeviceController controller)
    {
        // The controller is not checked for null, so a null controller fails with
        // NullReferenceException on the first event.
        this.controller = controller;
    }

    void EventSink.OnWaitingForCard(OperationKind kind)
    {
        // Every OperationKind is reported as SWIPE_OR_INSERT.
        controller.RaiseResult(emvswipeapi_pcwd.CheckCardMode.SWIPE_OR_INSERT);
    }

    void EventSink.OnCheckCardResult(ReadRequest request, Dictionary<string, string> data)
    {
        // This is a cast by position. ReadRequest and ReaderData must keep their members in the
        // same order, or a result arrives under the wrong name. The cast in OnTransactionResult
        // has the same rule.
        controller.RaiseResult((ReaderData)request, data);
    }

    void EventSink.OnCancelCheckCardResult(bool flag)
    {
        controller.RaiseResult(flag);
    }

    void EventSink.__n5349bc14ba191f29c679a80e(bool flag, Dictionary<string, string> data)
    {
        controller.RaiseResult(flag, data);
    }

    void EventSink.__n5349bc14ba191f29c679a80e(KeyType2 type, string text)
    {
        controller.RaiseResult((ReaderSource)type, text);
    }

    void EventSink.OnDeviceInfo(Dictionary<string, string> data)
    {
        // The compiler fixes which RaiseResult runs from the argument types. This
        // Dictionary<string, string> and the Dictionary<int, string> of OnEmvReportList bind to
        // different overloads, so changing an argument type silently reroutes the event.
        controller.RaiseResult(data);
    }

    void EventSink.OnCapkList(List<CardData> records)
    {
        controller.RaiseResult(records);
    }

    void EventSink.OnCapkDetail(CardData record)
    {
        controller.RaiseResult(record);
    }

    void EventSink.OnBatchData(string text)
    {
        controller.RaiseResult(text);
    }

    void EventSink.OnTransactionResult(SessionRequest request)
    {
        controller.RaiseResult((ReaderEvent)request);
    }

    void EventSink.OnPowerOnIccResult(bool flag, string first, string second, int number)
    {
        controller.RaiseResult(flag, first, second, number);
    }

    void EventSink.OnApduResult(bool flag, string text, int number)
    {
        controller.RaiseResult(flag, text, number);
    }

    void EventSink.OnApduResultWithoutLength(bool flag, string text)
    {
        controller.RaiseResult(flag, text);
    }

    void EventSink.OnEmvReportList(Dictionary<int, string> data)
    {
        controller.RaiseResult(data);
    }

    void EventSink.__n5349bc14ba191f29c679a80e(WriteRequest request, string text, int number)
    {
        // Both write-request events go to IgnoreEvent, not to a Raise method of their group.
        controller.IgnoreEvent((DeviceEventArgs)request, text, number);
    }

    void EventSink.__n5349bc14ba191f29c679a80e(WriteRequest request, string text)
    {
        controller.IgnoreEvent((DeviceEventArgs)request, text);
    }

    void EventSink.OnUpdateTerminalSettingResult(ResultCode code)
    {
        controller.RaiseResult(ToResultItem(code));
    }

    void EventSink.OnReadTerminalSettingResult(ResultCode code, string text)
    {
        controller.RaiseResult(ToResultItem(code), text);
    }

    void EventSink.OnUpdateTerminalSettingsResult(Dictionary<string, ResultCode> codes)
    {
        // This builds a new dictionary with the same keys, each status mapped by ToResultItem. The
        // copy uses the default comparer, not the one codes has. A null codes throws
        // ArgumentNullException from ToDictionary.
        controller.RaiseResult(codes.ToDictionary(entry => entry.Key, entry => ToResultItem(entry.Value)));
    }

    void EventSink.OnReadTerminalSettingsResult(Dictionary<string, object> data)
    {
        controller.RaiseResult(data);
    }

    void EventSink.OnRequestSelectApplication(List<string> items)
    {
        controller.RaiseResult(items);
    }

    void EventSink.OnRequestSetAmount()
    {
        controller.RaiseResult();
    }

    void EventSink.__n5349bc14ba191f29c679a80e(ControlCommand command)
    {
        // This goes to Dispatch, not to a Raise method, with the command cast to EventData.
        controller.Dispatch((EventData)command);
    }

    void EventSink.OnReaderAcknowledgement(AuthMode mode)
    {
        controller.RaiseResult((EmvRecord2)mode);
    }

    void EventSink.OnError(ErrorCode2 error, string text)
    {
        // The conversion is by member name, not by value, so every ErrorCode2 member needs a
        // CardData2 member of the same name.
        controller.RaiseResult(DataConverter.ByName<CardData2>(error), text);
    }

    void EventSink.OnEncryptResult(bool flag, Dictionary<string, string> data)
    {
        controller.RaiseUpdate(flag, data);
    }

    void EventSink.__n0d68158c2a075bc358cb5f4a(bool flag)
    {
        controller.RaiseUpdate(flag);
    }

    void EventSink.OnDeviceInfoContinued(Dictionary<string, string> data)
    {
        controller.RaiseUpdate(data);
    }

    void EventSink.__n0d68158c2a075bc358cb5f4a(string text)
    {
        controller.RaiseUpdate(text);
    }

    void EventSink.OnEmvCardDataResult(bool flag, string text)
    {
        controller.RaiseUpdate(flag, text);
    }

    void EventSink.__n0d68158c2a075bc358cb5f4a(bool flag, string text, int number)
    {
        // This overload goes to IgnoreRequest, unlike the others of its name, which use
        // RaiseUpdate.
        controller.IgnoreRequest(flag, text, number);
    }

    void EventSink.__n0d68158c2a075bc358cb5f4a()
    {
        controller.RaiseUpdate();
    }

    void EventSink.OnReversalData(string text)
    {
        controller.RaiseStatus(text);
    }

    void EventSink.OnPowerOffIccResult(bool flag)
    {
        controller.RaiseStatus(flag);
    }

    void EventSink.OnEmvCardNumber(bool flag, string text)
    {
        controller.RaiseStatus(flag, text);
    }

    void EventSink.OnRequestAmountConfirm(Dictionary<string, string> data)
    {
        controller.RaiseStatus(data);
    }

    void EventSink.__ndf5abded11444638c4155ba3(string text)
    {
        controller.RaiseReport(text);
    }

    void EventSink.__ndf5abded11444638c4155ba3(bool flag)
    {
        // Unlike the other two overloads of this name, this one goes to IgnoreFlag.
        controller.IgnoreFlag(flag);
    }

    void EventSink.__ndf5abded11444638c4155ba3()
    {
        controller.RaiseReport();
    }

    void EventSink.OnRequestOnlineProcess(string text)
    {
        controller.RaiseNotify(text);
    }

    void EventSink.OnUpdateCapkResult(bool flag)
    {
        controller.RaiseNotify(flag);
    }

    void EventSink.__n239ba9a5cecd46276110264a()
    {
        controller.RaiseNotify();
    }

    void EventSink.__na04f00975d21ec4027013cff(string text)
    {
        controller.RaiseRequest(text);
    }

    void EventSink.__na04f00975d21ec4027013cff()
    {
        controller.RaiseRequest();
    }

    void EventSink.__n97c39ebd052a5c8abf1c6b9f(string text)
    {
        controller.RaiseMessage(text);
    }

    void EventSink.OnRequestFinalConfirm()
    {
        controller.RaiseMessage();
    }

    void EventSink.__n918f815e907275d40c259577(string text)
    {
        controller.RaiseInfo(text);
    }

    void EventSink.OnCapkLocation(string text)
    {
        controller.RaiseData(text);
    }

    void EventSink.OnEmvReport(string text)
    {
        controller.RaiseReply(text);
    }

    /// <summary>
    /// A tag outside the allowed ones is one the device does not let the app write; no data is a
    /// malformed TLV.
    /// </summary>
    private static ResultItem ToResultItem(ResultCode code)
    {
        // Only InvalidTag, NoData and Success have results of their own. Every other ResultCode
        // becomes TAG_NOT_FOUND. For example, NoData becomes TLV_INCORRECT, but any unlisted code
        // becomes TAG_NOT_FOUND. Each test is an equality check, so their order does not change
        // the result.
        return code == ResultCode.InvalidTag ? ResultItem.TAG_NOT_ALLOWED_TO_ACCESS : code == ResultCode.NoData ? ResultItem.TLV_INCORRECT : code == ResultCode.Success ? ResultItem.SUCCESS : ResultItem.TAG_NOT_FOUND;
    }
}

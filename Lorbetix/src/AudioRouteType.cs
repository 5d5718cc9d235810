using System.Collections.Generic;
using TextSlots = CardData;

/// <summary>
/// The emvswipe engine's listener. DeviceController raises these through its Raise*, Dispatch* and
/// Invoke* methods; DeviceCallbackRelay2 implements them explicitly for the facade.
/// </summary>
internal interface AudioRouteType
{
    /// <summary>
    /// A listener must implement every member here. DeviceCallbackRelay2 implements them
    /// explicitly, so on that class they can only be reached through an AudioRouteType reference.
    /// </summary>
    void OnCheckCardMode(emvswipeapi_pcwd.CheckCardMode checkCardMode);

    void OnTransactionResult(ReaderEvent emvTransactionType, Dictionary<string, string> tlvList);

    void OnDisabled(bool onDisabled);

    void OnOnlineProcessResult(bool hasCredential, Dictionary<string, string> tlvList);

    /// <summary>
    /// This has the same parameter list as OnFinalCardResult, but the two are separate callbacks,
    /// so a listener that needs both must handle each one.
    /// </summary>
    void OnPrepaidResult(bool finallyfailCard, string field_5A, string field_57, int field_24);

    void OnOnlinePinFlag(bool isOnlinePin);

    /// <summary>
    /// This takes the same arguments as OnOnlineProcessResult but is a distinct event, and a
    /// listener cannot assume only one of the two will be raised.
    /// </summary>
    void OnProcessResultDetails(bool hasCredential, Dictionary<string, string> tlvList);

    void OnUnlockStatusInfo(ReaderSource unlockStatus, string errMsg);

    void OnTerminalData(Dictionary<string, string> dict);

    void OnCardResult(ReaderData sdcardStatus);

    void OnDataString(string kernelCheckSum);

    void OnUpdateError(string err);

    void OnStoredDataResult(string result);

    void OnFinalCardResult(bool failCard, string field_5A, string field_57, int field_24);

    void OnPrepaidSupport(bool supportPrepaid);

    void OnSendDataResult(bool isSendDataSuccess, string description, int index);

    void OnGetDataResult(bool isSendDataSuccess, string description);

    void OnNewKeyData(string data);

    void OnLogEntries(Dictionary<int, string> dict);

    void OnDefaultKeyInit(bool defaultDUKPT, string formatID);

    void OnKeyInitFinished(bool defaultDUKPT, string formatID);

    void OnMasterKeyChanged(bool hasError, string errMsg, int type);

    void OnMasterKeyChangedRemote(bool hasError);

    void OnPinKeyInfo(DeviceEventArgs formatid, string ksn, int length);

    /// <summary>
    /// This has the same dictionary shape as OnTerminalData, and a listener may receive both.
    /// </summary>
    void OnTerminalDataContinued(Dictionary<string, string> dict);

    void OnSettingStatus(ResultItem mKeyUpdateMsg);

    /// <summary>
    /// This is a string-keyed ResultItem map, the same type OnPasswordResultMap takes.
    /// </summary>
    void OnSettingStatusMap(Dictionary<string, ResultItem> g3xxPasswordResult);

    void OnSettingStatusWithText(ResultItem g3xxResult, string typeFlag);

    void OnResultMap(Dictionary<string, object> tlvList);

    void OnFileList(List<string> ubdSongFiles);

    void OnDataSendSucceeded();

    void OnDataSendFailed();

    void OnAudioResend();

    void OnToggleError(string error);

    void OnUploadSucceeded();

    void OnStopError(string error);

    void OnStopSucceeded();

    void OnErrorWithId(TransactionArgs error, string songID);

    void OnVoicePrintCanceled();

    void OnDownloadSucceeded(string path);

    void OnDownloadFailed(string path);

    void OnPlaybackEnded();

    void OnDeviceData(Dictionary<string, string> aidResult);

    void OnPlayingEnded();

    void OnPlayingStarted();

    void OnInsufficientCapacity();

    /// <summary>
    /// TextSlots is this file's alias for CardData, so this list and OnCapk both carry CardData
    /// values. Changing the alias changes both signatures.
    /// </summary>
    void OnCapkList(List<TextSlots> lUBDCAPK);

    void OnCapk(TextSlots capk);

    void OnMessage(string apdu);

    void OnAddCapkResult(bool err);

    void OnAidResult(Dictionary<string, string> hashMap);

    void OnVendorKey(string vendorKey);

    void OnCardResultDetails(ReaderData ubdSdcardStatus, Dictionary<string, string> dict);

    void OnAddAidResult(bool onDevice, string field9F79);

    void OnOperationLog(string[] opLogs);

    void OnEncryptedPinTags(string[] tags);

    void OnUnlockMasterKeyStatus(EmvRecord2 status);

    void OnReverseSwipeCheck(bool isExist);

    void OnBuzzerResult(CardData2 iat_, string msg);

    void OnDeviceEvent();

    void OnDirectModeEntered();

    void OnUsbFallback();

    void OnDisabledDetails(bool onDisabled, Dictionary<string, string> tlvList);

    void OnKsnResult(TransactionRecord ksnType, Dictionary<string, object> dict);

    void OnIdle();

    void OnStoreResult(TlvData storeType, string songID);

    void OnPasswordResult(Dictionary<string, object> result);

    void OnPasswordResultMap(Dictionary<string, ResultItem> result);

    void OnPowerButtonPressed();

    void OnDeviceReset(bool b, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason);

    void OnAudioStatus();

    void OnStandbyEntered();

    void OnPinEntryResult(ParamSet pinKeyStatus, Dictionary<string, object> dict);

    void OnProfileStored();

    void OnSlotResult(SlotIndex err, int typeFlag);

    void OnUploadResult(bool failCard);

    void OnPlayResult(bool failure);

    void OnSuperCapkResult(bool isExist, string field_9F79);

    void OnCardReadStart();

    void OnCardReadEnd();

    void OnEventData(EventData param1);

    void OnConfigRecord(ConfigRecord param1);

    void OnKeyInfo(KeyInfo param1);

    void OnFormatFlag(bool isOnDevice, string formatID);

    void OnObjectDictionary(Dictionary<string, object> hashMap);
}

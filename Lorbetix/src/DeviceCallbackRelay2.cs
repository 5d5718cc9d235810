/*
 * Receives reader callbacks through the AudioRouteType interface and relays each one to the
 * BBDeviceController given at construction. Most handlers log a fixed string-table message,
 * convert library values with LedMapper or DataConverter, and call one controller method; a few
 * only log, and a few forward without logging. The one piece of shared state is
 * ctlsEmvTokenRecCache, which joins terminal data that arrives in two callbacks: OnTerminalData
 * parks an incomplete dictionary and asks for device status, and OnTerminalDataContinued later
 * merges the rest into it before handing the whole set on.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;


using Lorbetix.BBDevice.ClassicDesktop;

using emvswipeapi_pcwd;
using TextSlots = CardData;

/// <summary>
/// Every handler is an explicit interface implementation, so it can only be invoked through an
/// AudioRouteType reference, not through a DeviceCallbackRelay2 variable.
/// </summary>
internal sealed class DeviceCallbackRelay2 : AudioRouteType
{
    /// <summary>
    /// Target of every forwarded callback; set in the constructor, but internal and writable, so
    /// other code in the assembly can read or replace it.
    /// </summary>
    internal BBDeviceController DeviceController;

    /// <summary>
    /// Holds the first part of split terminal data between OnTerminalData and
    /// OnTerminalDataContinued. It starts as an empty dictionary rather than null, so a
    /// continuation arriving before any cached part is still forwarded; after a merge it is set to
    /// null and later continuations are ignored until OnTerminalData caches again.
    /// </summary>
    Dictionary<string, string> ctlsEmvTokenRecCache = new Dictionary<string, string>();

    internal DeviceCallbackRelay2(BBDeviceController controller)
    {
      Log(StringTable.GetString(-1170975736));
      DeviceController = controller;
    }

    private void Log(string remark)
    {
    }

    void AudioRouteType.OnCheckCardMode(emvswipeapi_pcwd.CheckCardMode checkCardMode)
    {
        Log(StringTable.GetString(-1170971146));
        // Library enums and records go through LedMapper.Convert so the controller receives its
        // own types; most handlers below repeat this convert-then-report pattern.
        DeviceController.ReportCheckCardMode(LedMapper.Convert(checkCardMode));
    }

    void AudioRouteType.OnTransactionResult(ReaderEvent emvTransactionType, Dictionary<string, string> tlvList)
    {
        Log(StringTable.GetString(-1170974494));
        // Only the transaction type is mapped; the TLV dictionary is handed over as the same
        // reference.
        DeviceController.ReportTransactionDetails(LedMapper.Convert(emvTransactionType), tlvList);
    }

    void AudioRouteType.OnDisabled(bool onDisabled)
    {
        Log(StringTable.GetString(-1170974516));
        DeviceController.ReportOnlineFlag(onDisabled);
    }

    void AudioRouteType.OnOnlineProcessResult(bool hasCredential, Dictionary<string, string> tlvList)
    {
        Log(StringTable.GetString(-1170973095));
        DeviceController.ReportFlagDetails(hasCredential, tlvList);
    }

    void AudioRouteType.OnPrepaidResult(bool finallyfailCard, string field_5A, string field_57, int field_24)
    {
        // This handler and OnOnlinePinFlag forward their arguments without logging first.
        DeviceController.HandleRetry(finallyfailCard, field_5A, field_57, field_24);
    }
    
    void AudioRouteType.OnOnlinePinFlag(bool isOnlinePin)
    {
        DeviceController.HandlePinResult(isOnlinePin);
    }

    void AudioRouteType.OnProcessResultDetails(bool hasCredential, Dictionary<string, string> tlvList)
    {
        Log(StringTable.GetString(-1170973145));
        DeviceController.ReportBoolDetails(hasCredential, tlvList);
    }

    void AudioRouteType.OnUnlockStatusInfo(ReaderSource unlockStatus, string errMsg)
    {
      // Only logs; the unlock status and error text are dropped and the controller is not told.
      Log(StringTable.GetString(-1170975711));
    }

    void AudioRouteType.OnTerminalData(Dictionary<string, string> dict)
    {
        Log(StringTable.GetString(-1170974462));
        
        string v;
        
        // A present, non-empty value under this string-table key marks the dictionary as complete
        // and sends it straight to the controller; a missing key (GetValue returning null) or an
        // empty value both fall through to caching.
        if (((v = DictionaryHelper2.GetValue(dict, StringTable.GetString(-1170965510))) != null) && (!DictionaryHelper2.StringEquals(v, string.Empty)))
        {
            DeviceController.HandleTerminalData(dict);
        
            return;
        }
        
        // Replaces any earlier cached part rather than merging with it, so only the latest
        // incomplete dictionary is kept; the reference is stored, not copied.
        ctlsEmvTokenRecCache = dict;
        
        // The data is not handled here; HandleTerminalData waits until OnTerminalDataContinued
        // supplies the remainder and merges it with this cached part.
        DeviceController.GetDeviceStatus();
    }

    void AudioRouteType.OnCardResult(ReaderData sdcardStatus)
    {
        Log(StringTable.GetString(-1170972733));
        DeviceController.ReportCardResult(LedMapper.Convert(sdcardStatus));
    }
    
    void AudioRouteType.OnDataString(string kernelCheckSum)
    {
        Log(StringTable.GetString(-1170974558));
        DeviceController.ReportDataString(kernelCheckSum);
    }    
    
    void AudioRouteType.OnUpdateError(string err)
    {
        Log(StringTable.GetString(-1170975666));
    }

    void AudioRouteType.OnStoredDataResult(string result)
    {
        Log(StringTable.GetString(-1170972764));
        DeviceController.ReportStringAsync(result);
    }

    void AudioRouteType.OnFinalCardResult(bool failCard, string field_5A, string field_57, int field_24)
    {
        Log(StringTable.GetString(-1170972887));
        // The four card-result arguments pass through unchanged; OnPrepaidResult sends the same
        // four-argument shape to HandleRetry instead.
        DeviceController.powerOnIccResultInternal(failCard, field_5A, field_57, field_24);
    }

    void AudioRouteType.OnPrepaidSupport(bool supportPrepaid)
    {
        Log(StringTable.GetString(-1170972937));
        DeviceController.powerOffIccResultInternal(supportPrepaid);
    }

    void AudioRouteType.OnSendDataResult(bool isSendDataSuccess, string description, int index)
    {
        Log(StringTable.GetString(-1170974567));

        // Packs the description and index into a string-keyed object dictionary; OnGetDataResult
        // uses the same description key but adds no index, so both reach sendApduResultInternal in
        // one shape and the index key is absent for get-data results.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        
        DictionaryHelper2.PutValue(dict, StringTable.GetString(-1170987424), description);
        DictionaryHelper2.PutValue(dict, StringTable.GetString(-1170987395), index);
        
        DeviceController.sendApduResultInternal(isSendDataSuccess, dict);
    }

    void AudioRouteType.OnGetDataResult(bool isSendDataSuccess, string description)
    {
        Log(StringTable.GetString(-1170975633));

        Dictionary<string, object> dict = new Dictionary<string, object>();
        
        DictionaryHelper2.PutValue(dict, StringTable.GetString(-1170987424), description);
        
        DeviceController.sendApduResultInternal(isSendDataSuccess, dict);
    }

    void AudioRouteType.OnNewKeyData(string data)
    {
        Log(StringTable.GetString(-1170973573));
        // New key data and stop errors (OnStopError) both end up in LogDataString as plain
        // strings.
        DeviceController.LogDataString(data);
    }

    void AudioRouteType.OnLogEntries(Dictionary<int, string> dict)
    {
        Log(StringTable.GetString(-1170973620));
        // Integer keys become their decimal string form, e.g. key 3 becomes "3"; distinct integers
        // give distinct strings, so ToDictionary never meets a duplicate key here.
        DeviceController.setMerchantConfigurationInternal(Enumerable.ToDictionary(dict, entry => entry.Key.ToString(), entry => entry.Value));
    }

    void AudioRouteType.OnDefaultKeyInit(bool defaultDUKPT, string formatID)
    {
        Log(StringTable.GetString(-1170974336));
        DeviceController.updateCardholderNameResultInternal(defaultDUKPT, formatID);
    }

    void AudioRouteType.OnKeyInitFinished(bool defaultDUKPT, string formatID)
    {
        Log(StringTable.GetString(-1170974302));
        DeviceController.updateCardholderNamesInternal(defaultDUKPT, formatID);
    }

    void AudioRouteType.OnMasterKeyChanged(bool hasError, string errMsg, int type)
    {
        // Like the master-key, PIN-key-info, download, playback start and end, capacity, AID-add,
        // operation-log and encrypted-PIN-tag handlers, this one only logs and drops its
        // arguments.
        Log(StringTable.GetString(-1170975592));
    }

    void AudioRouteType.OnMasterKeyChangedRemote(bool hasError)
    {
        Log(StringTable.GetString(-1170975557));
    }

    void AudioRouteType.OnPinKeyInfo(DeviceEventArgs formatid, string ksn, int length)
    {
        Log(StringTable.GetString(-1170975523));
    }

    void AudioRouteType.OnTerminalDataContinued(Dictionary<string, string> dict)
    {
        Log(StringTable.GetString(-1170973064));
        
        // Null means the cached part was already consumed by an earlier continuation, so this call
        // does nothing and the incoming dictionary is discarded.
        if (ctlsEmvTokenRecCache != null)
        {
            // A fresh dictionary is built so neither the cached nor the incoming dictionary is
            // modified by the merge.
            Dictionary<string, string> allTLV = new Dictionary<string, string>();
            
            // Cached entries go in first with Add; because the cache is itself a dictionary, its
            // keys are unique and Add cannot meet a duplicate.
            System.Linq.Enumerable.ToList(ctlsEmvTokenRecCache).ForEach( v => allTLV.Add(v.Key , v.Value) );
            // Incoming entries use the indexer, so a key present in both takes the continuation's
            // value, e.g. cached {A:1, B:2} merged with {B:3} gives {A:1, B:3}.
            System.Linq.Enumerable.ToList(dict).ForEach( v => allTLV[v.Key] = v.Value );
            
            DeviceController.HandleTerminalData(allTLV);
            
            // Clearing after the hand-off makes each cached part usable once.
            ctlsEmvTokenRecCache = null;
        }
    }
    
    void AudioRouteType.OnSettingStatus(ResultItem mKeyUpdateMsg)
    {
        Log(StringTable.GetString(-1170972699));
        DeviceController.ReportSettingStatus(LedMapper.Convert(mKeyUpdateMsg));
    }

    void AudioRouteType.OnSettingStatusMap(Dictionary<string, ResultItem> g3xxPasswordResult)
    {
        Log(StringTable.GetString(-1170973679));
        // This map and OnResultMap both converge on ReportDictionary after conversion, so the
        // controller receives the same call from either callback.
        DeviceController.ReportDictionary(LedMapper.Convert(g3xxPasswordResult));
    }

    void AudioRouteType.OnSettingStatusWithText(ResultItem g3xxResult, string typeFlag)
    {
        Log(StringTable.GetString(-1170972790));
        DeviceController.ReportSettingWithText(LedMapper.Convert(g3xxResult), typeFlag);
    }

    void AudioRouteType.OnResultMap(Dictionary<string, object> tlvList)
    {
        Log(StringTable.GetString(-1170972790));
        DeviceController.ReportDictionary(LedMapper.Convert(tlvList));
    }

    void AudioRouteType.OnFileList(List<string> ubdSongFiles)
    {
        Log(StringTable.GetString(-1170973802));
        DeviceController.setSRedCardConfigurationInternal(ubdSongFiles);
    }

    void AudioRouteType.OnDataSendSucceeded()
    {
        Log(StringTable.GetString(-1170973749));
        DeviceController.requestAmountInternal();
    }

    void AudioRouteType.OnDataSendFailed()
    {
        Log(StringTable.GetString(-1170973716));
        DeviceController.OnDataSendFailed();
    }

    void AudioRouteType.OnAudioResend()
    {
        Log(StringTable.GetString(-1170973855));
        DeviceController.OnAudioResend();
    }

    void AudioRouteType.OnToggleError(string error)
    {
        Log(StringTable.GetString(-1170974670));
        DeviceController.sendClearDisplayMessageInternal(error);
    }

    void AudioRouteType.OnUploadSucceeded()
    {
        Log(StringTable.GetString(-1170975493));
    }

    void AudioRouteType.OnStopError(string error)
    {
        Log(StringTable.GetString(-1170975470));
        DeviceController.LogDataString(error);
    }

    void AudioRouteType.OnStopSucceeded()
    {
        Log(StringTable.GetString(-1170974700));
        DeviceController.OnStopSucceeded();
    }

    void AudioRouteType.OnErrorWithId(TransactionArgs error, string songID)
    {
        Log(StringTable.GetString(-1170975437));
        DeviceController.ReportErrorWithId(LedMapper.Convert(error), songID);
    }

    void AudioRouteType.OnVoicePrintCanceled()
    {
        Log(StringTable.GetString(-1170974062));
        DeviceController.OnVoicePrintCanceled();
    }

    void AudioRouteType.OnDownloadSucceeded(string path)
    {
        Log(StringTable.GetString(-1170975394));
    }

    void AudioRouteType.OnDownloadFailed(string path)
    {
        Log(StringTable.GetString(-1170975364));
    }

    void AudioRouteType.OnPlaybackEnded()
    {
        Log(StringTable.GetString(-1170973940));
        DeviceController.requestFinalConfirmInternal();
    }

    void AudioRouteType.OnDeviceData(Dictionary<string, string> aidResult)
    {
        Log(StringTable.GetString(-1170973910));
        DeviceController.sendAmountConfirmInternal(aidResult);
    }

    void AudioRouteType.OnPlayingEnded()
    {
        Log(StringTable.GetString(-1170974127));
    }

    void AudioRouteType.OnPlayingStarted()
    {
        Log(StringTable.GetString(-1170974155));
    }

    void AudioRouteType.OnInsufficientCapacity()
    {
        Log(StringTable.GetString(-1170974091));
    }

    void AudioRouteType.OnCapkList(List<TextSlots> lUBDCAPK)
    {
        Log(StringTable.GetString(-1170976154));
        
        // Each library record is converted one at a time in list order; an empty input list
        // forwards an empty list.
        List<Lorbetix.BBDevice.ClassicDesktop.CAPK> lCAPK = new List<Lorbetix.BBDevice.ClassicDesktop.CAPK>();

        for (int i = 0; i < lUBDCAPK.Count; i++)
        {
            lCAPK.Add( LedMapper.Convert(lUBDCAPK[i]) );
        }
        
        DeviceController.updateCAPKListInternal(lCAPK);
    }

    void AudioRouteType.OnCapk(TextSlots capk)
    {
        Log(StringTable.GetString(-1170976163));
        DeviceController.sendCapkDetailInternal(LedMapper.Convert(capk));
    }

    void AudioRouteType.OnMessage(string apdu)
    {
        Log(StringTable.GetString(-1170976127));
        DeviceController.setCapkLocationInternal(apdu);
    }

    void AudioRouteType.OnAddCapkResult(bool err)
    {
        Log(StringTable.GetString(-1170976084));
        DeviceController.sendUpdateCapkResultInternal(err);
    }

    void AudioRouteType.OnAidResult(Dictionary<string, string> hashMap)
    {
        Log(StringTable.GetString(-1170976023));
        // Values are only upcast to object with no conversion, to fit the Dictionary<string,
        // object> parameter of LogResponse.
        DeviceController.LogResponse(Enumerable.ToDictionary(hashMap, entry => entry.Key, entry => (object)entry.Value));
    }

    void AudioRouteType.OnVendorKey(string vendorKey)
    {
        Log(StringTable.GetString(-1170976049));
        DeviceController.sendEmvReportInternal(vendorKey);
    }

    void AudioRouteType.OnCardResultDetails(ReaderData ubdSdcardStatus, Dictionary<string, string> dict)
    {
        Log(StringTable.GetString(-1170972733));
        DeviceController.ReportCardResultDetails(LedMapper.Convert(ubdSdcardStatus), dict);
    }

    void AudioRouteType.OnAddAidResult(bool onDevice, string field9F79)
    {
        Log(StringTable.GetString(-1170974365));
    }

    void AudioRouteType.OnOperationLog(string[] opLogs)
    {
        Log(StringTable.GetString(-1170974272));
    }

    void AudioRouteType.OnEncryptedPinTags(string[] tags)
    {
        Log(StringTable.GetString(-1170974227));
    }

    void AudioRouteType.OnUnlockMasterKeyStatus(EmvRecord2 status)
    {
        Log(StringTable.GetString(-1170973444));
        DeviceController.ReportUnlockStatus(LedMapper.Convert(status));
    }

    void AudioRouteType.OnReverseSwipeCheck(bool isExist)
    {
        Log(StringTable.GetString(-1170973396));
        DeviceController.reportDeviceHereInternal(isExist);
    }

    void AudioRouteType.OnBuzzerResult(CardData2 iat_, string msg)
    {
        Log(StringTable.GetString(-1170973339));
        DeviceController.reportErrorCommInternal(LedMapper.Convert(iat_), msg);
    }

    void AudioRouteType.OnDeviceEvent()
    {
        Log(StringTable.GetString(-1170975187));
        DeviceController.OnDeviceEvent();
    }

    void AudioRouteType.OnDirectModeEntered()
    {
        Log(StringTable.GetString(-1170975331));
        // DirectMode is static, so setting it affects every BBDeviceController, and it is set
        // before CheckCardPresence runs.
        BBDeviceController.DirectMode = true;
        DeviceController.CheckCardPresence();
    }

    void AudioRouteType.OnUsbFallback()
    {
        Log(StringTable.GetString(-1170971156));
        DeviceController.StartUsbFallback();
    }

    void AudioRouteType.OnDisabledDetails(bool onDisabled, Dictionary<string, string> tlvList)
    {
        Log(StringTable.GetString(-1170976363));

        // Shares ReportFlagDetails with OnOnlineProcessResult, so both callbacks produce the same
        // controller call with a flag and a TLV dictionary.
        DeviceController.ReportFlagDetails(onDisabled, tlvList);
    }

    void AudioRouteType.OnKsnResult(TransactionRecord ksnType, Dictionary<string, object> dict)
    {
        Log(StringTable.GetString(-1170976309));
        // KSN and store results are converted with DataConverter rather than LedMapper.
        DeviceController.ReportKsnResult(DataConverter.Convert(ksnType), dict);
    }

    void AudioRouteType.OnIdle()
    {
        Log(StringTable.GetString(-1170975770));
        DeviceController.OnIdle();
    }

    void AudioRouteType.OnStoreResult(TlvData storeType, string songID)
    {
        Log(StringTable.GetString(-1170976763));
        DeviceController.ReportStoreResult(DataConverter.Convert(storeType), songID);
    }

    void AudioRouteType.OnPasswordResult(Dictionary<string, object> result)
    {
        Log(StringTable.GetString(-1170976273));
        // Password results, after conversion, take the same HandleTerminalData path as complete
        // terminal data and never touch the split-data cache.
        DeviceController.HandleTerminalData(LedMapper.Convert(result));
    }

    void AudioRouteType.OnPasswordResultMap(Dictionary<string, ResultItem> result)
    {
        Log(StringTable.GetString(-1170975219));
        DeviceController.HandleTerminalData(LedMapper.Convert(result));
    }

    void AudioRouteType.OnPowerButtonPressed()
    {
        Log(StringTable.GetString(-1170975183));
        DeviceController.NotifyPowerButtonPressed();
    }

    void AudioRouteType.OnDeviceReset(bool b, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason)
    {
        Log(StringTable.GetString(-1170975140));
        DeviceController.NotifyDeviceReset(b, reason );
    }

    void AudioRouteType.OnAudioStatus()
    {
        Log(StringTable.GetString(-1170975134));
        DeviceController.ReportAudioStatus();
    }

    void AudioRouteType.OnStandbyEntered()
    {
        Log(StringTable.GetString(-1170974873));
        DeviceController.NotifyStandbyEntered();
    }

    void AudioRouteType.OnPinEntryResult(ParamSet pinKeyStatus , Dictionary<string, object> dict)
    {
        Log(StringTable.GetString(-1170974813));
        // Convert.ToString turns each object value into a string, e.g. a boxed 1234 becomes
        // "1234", and a null value becomes an empty string.
        DeviceController.ReportPinEntry(LedMapper.Convert(pinKeyStatus), Enumerable.ToDictionary(dict, entry => entry.Key, entry => System.Convert.ToString(entry.Value)));
    }

    void AudioRouteType.OnProfileStored()
    {
        Log(StringTable.GetString(-1170974771));
        DeviceController.OnProfileStored();
    }

    void AudioRouteType.OnSlotResult(SlotIndex err , int typeFlag)
    {
        Log(StringTable.GetString(-1170975090));
        DeviceController.ReportSlotResult(LedMapper.Convert(err), typeFlag);
    }

    void AudioRouteType.OnUploadResult(bool failCard)
    {
        Log(StringTable.GetString(-1170975065));
        DeviceController.ReportUploadResult(failCard);
    }

    void AudioRouteType.OnPlayResult(bool failure)
    {
        Log(StringTable.GetString(-1170975019));
        DeviceController.ReportPlayResult(failure);
    }

    void AudioRouteType.OnSuperCapkResult(bool isExist , string field_9F79)
    {
        Log(StringTable.GetString(-1170974848));
        DeviceController.ReportSuperCapkResult(isExist, field_9F79);
    }

    /// <summary>
    /// From here to the end, the card-read, event, config, key-info, format and object-dictionary
    /// handlers forward without logging.
    /// </summary>
    void AudioRouteType.OnCardReadStart()
    {
        DeviceController.NotifyCardReadStart();
    }

    void AudioRouteType.OnCardReadEnd()
    {
        DeviceController.NotifyCardReadEnd();
    }

    void AudioRouteType.OnEventData(EventData param1)
    {
        DeviceController.ReportEventData(LedMapper.Convert(param1));
    }

    void AudioRouteType.OnConfigRecord(ConfigRecord param1)
    {
        DeviceController.ReportConfigRecord(LedMapper.Convert(param1));
    }

    void AudioRouteType.OnKeyInfo(KeyInfo param1)
    {
        DeviceController.ReportKeyInfo(LedMapper.Convert(param1));
    }

    void AudioRouteType.OnFormatFlag(bool isOnDevice , string formatID)
    {
        DeviceController.ReportFormatFlag(isOnDevice, formatID);
    }

    void AudioRouteType.OnObjectDictionary(Dictionary<string, object> hashMap)
    {
        // The dictionary is forwarded as the same reference, with no conversion.
        DeviceController.ReportObjectDictionary(hashMap);
    }
}

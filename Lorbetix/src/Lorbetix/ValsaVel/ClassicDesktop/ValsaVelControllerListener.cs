/*
 * Callback interface that a device controller reports to. It covers link events, card reads, PIN,
 * amount and print prompts, settings, key and CAPK results, and errors. Methods named onReturn
 * carry the result of an earlier operation. Methods named onRequest ask the implementer to supply
 * input or perform an action. Many callbacks pass string-keyed dictionaries whose keys are not
 * defined in this interface.
 */
using System;
using System.Collections.Generic;
using Lorbetix.BBDevice.ClassicDesktop;

namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public interface ValsaVelControllerListener
    {
        void onBTConnected();

        void onBTDisconnected();

        void onUsbConnected();

        void onUsbDisconnected();

        void onWaitingForCard(CheckCardMode checkCardMode);

        /// <summary>
        /// The decodeData contents depend on which CheckCardResult value comes with them.
        /// </summary>
        void onReturnCheckCardResult(CheckCardResult checkCardResult, Dictionary<String, String> decodeData);

        void onReturnCancelCheckCardResult(Boolean isSuccess);

        void onReturnEncryptPinResult(Boolean isSuccess, Dictionary<String, String> data);

        void onReturnEncryptDataResult(Boolean isSuccess, Dictionary<String, String> data);

        void onReturnDeviceInfo(Dictionary<String, String> deviceInfoTable);

        void onReturnTransactionResult(TransactionResult transResult);

        void onReturnBatchData(String tlv);

        void onReturnReversalData(String tlv);

        void onReturnAmountConfirmResult(Boolean isConfirmed);

        void onReturnPinEntryResult(PinEntryResult pinEntryResult, Dictionary<String, String> data);

        void onReturnPrintResult(PrintResult printResult);

        /// <summary>
        /// The selected account arrives as a plain int rather than an enum value.
        /// </summary>
        void onReturnAccountSelectionResult(AccountSelectionResult accountSelectionResult, int selectedAccountType);

        void onReturnAmount(Dictionary<String, String> data);

        /// <summary>
        /// Each settings key maps to its own TerminalSettingStatus, so one update can partly
        /// succeed.
        /// </summary>
        void onReturnUpdateAIDResult(Dictionary<String, TerminalSettingStatus> data);

        /// <summary>
        /// The overall isSuccess flag is sent alongside the per-key statuses.
        /// </summary>
        void onReturnUpdateGprsSettingsResult(Boolean isSuccess, Dictionary<String, TerminalSettingStatus> data);

        void onReturnUpdateTerminalSettingResult(TerminalSettingStatus terminalSettingStatus);

        void onReturnUpdateTerminalSettingsResult(Dictionary<String, TerminalSettingStatus> data);

        void onReturnUpdateWiFiSettingsResult(Boolean isSuccess, Dictionary<String, TerminalSettingStatus> data);

        void onReturnUpdateDisplayStringResult(Boolean isSuccess, String errorMessage);

        /// <summary>
        /// Read results hold Object values, so callers must cast each entry to its actual type.
        /// </summary>
        void onReturnReadAIDResult(Dictionary<String, Object> data);

        void onReturnReadGprsSettingsResult(Boolean isSuccess, Dictionary<String, Object> data);

        void onReturnReadTerminalSettingResult(Dictionary<String, Object> data);

        void onReturnReadWiFiSettingsResult(Boolean isSuccess, Dictionary<String, Object> data);

        void onReturnEnableAccountSelectionResult(Boolean isSuccess);

        void onReturnEnableInputAmountResult(Boolean isSuccess);

        /// <summary>
        /// Uses CAPK from Lorbetix.BBDevice.ClassicDesktop rather than a type in this namespace.
        /// </summary>
        void onReturnCAPKList(List<CAPK> capkList);

        void onReturnCAPKDetail(CAPK capk);

        void onReturnCAPKLocation(String location);

        void onReturnUpdateCAPKResult(Boolean isSuccess);

        void onReturnRemoveCAPKResult(Boolean isSuccess);

        void onReturnEmvReportList(Dictionary<String, String> data);

        void onReturnEmvReport(String tlv);

        void onReturnDisableAccountSelectionResult(Boolean isSuccess);

        void onReturnDisableInputAmountResult(Boolean isSuccess);

        void onReturnPhoneNumber(PhoneEntryResult phoneEntryResult, String phoneNumber);

        void onReturnEmvCardDataResult(Boolean isSuccess, String tlv);

        void onReturnEmvCardNumber(Boolean isSuccess, String cardNumber);

        void onReturnInjectSessionKeyResult(Boolean isSuccess, Dictionary<String, String> data);

        /// <summary>
        /// The ATR string is paired with a separate int length.
        /// </summary>
        void onReturnPowerOnIccResult(Boolean isSuccess, String ksn, String atr, int atrLength);

        void onReturnPowerOffIccResult(Boolean isSuccess);

        void onReturnApduResult(Boolean isSuccess, Dictionary<String, Object> data);

        /// <summary>
        /// The listener receives the candidate applications as a list of strings.
        /// </summary>
        void onRequestSelectApplication(List<String> appList);

        void onRequestSelectAccountType();

        void onRequestSetAmount();

        void onRequestOtherAmount(AmountInputType amountInputType);

        void onRequestPinEntry(PinEntrySource pinEntrySource);

        /// <summary>
        /// Progress is reported as a double, so it can carry fractional percentages.
        /// </summary>
        void onReturnUpdateDisplaySettingsProgress(double percentage);

        void onReturnUpdateDisplaySettingsResult(Boolean isSuccess, String message);

        void onRequestOnlineProcess(String tlv);

        void onRequestTerminalTime();

        /// <summary>
        /// The text is sent as a DisplayText value plus a language string.
        /// </summary>
        void onRequestDisplayText(DisplayText displayText, String displayTextLanguage);

        /// <summary>
        /// Takes ContactlessStatus values 0 to 5.
        /// </summary>
        void onRequestDisplayLEDIndicator(ContactlessStatus status);

        void onRequestProduceAudioTone(ContactlessStatusTone tone);

        void onRequestClearDisplay();

        void onRequestFinalConfirm();

        void onRequestAmountConfirm(Dictionary<String, String> data);

        /// <summary>
        /// The index identifies the print item, and isReprint separates a repeat print from the
        /// first one.
        /// </summary>
        void onRequestPrintData(int index, Boolean isReprint);

        void onPrintDataCancelled();

        void onPrintDataEnd();

        void onWaitingReprintOrPrintNext();

        void onBatteryLow(BatteryStatus batteryStatus);

        /// <summary>
        /// Error here resolves to this namespace's enum, not to any System type.
        /// </summary>
        void onError(Error errorState, String errorMessage);

        void onSessionInitialized();

        /// <summary>
        /// SessionError.OK is 4, so the enum value 0 is FIRMWARE_NOT_SUPPORTED.
        /// </summary>
        void onSessionError(SessionError sessionError, String errorMessage);

        void onDeviceHere(Boolean isHere);

        void onReturnNfcDataExchangeResult(Boolean isSuccess, Dictionary<String, String> data);

        void onReturnNfcDetectCardResult(NfcDetectCardResult nfcDetectCardResult, Dictionary<String, Object> data);

        void onReturnControlLEDResult(Boolean isSuccess, String errorMessage);

        void onReturnVasResult(VASResult result, Dictionary<String, Object> data);

        void onRequestStartEmv();

        void onDeviceDisplayingPrompt();

        void onRequestKeypadResponse();

        void onReturnDisplayPromptResult(DisplayPromptResult result);

        void onReturnFunctionKey(FunctionKey funcKey);

        void onPowerDown();

        void onPowerButtonPressed();

        /// <summary>
        /// The reset result comes with a DeviceResetReason.
        /// </summary>
        void onDeviceReset(Boolean isSuccess, DeviceResetReason reason);

        void onEnterStandbyMode();

        void onReturnDebugLog(Dictionary<String, Object> data);
    }
}

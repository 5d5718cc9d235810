using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace melmelor
{
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        public void sendCommand(Dictionary<Parameter, string> input, DeviceResponseHandler devResp)
        {
            int index = 0;
            var sendStringArraySize = input.Count * 2;
            System.IntPtr[] sendStringArray = new System.IntPtr[sendStringArraySize];
            foreach (KeyValuePair<Parameter, string> kvp in input)
            {
                sendStringArray[index] = Marshal.StringToHGlobalAnsi(RUAParameter.getStringFromParameter(kvp.Key));
                index++;
                sendStringArray[index] = Marshal.StringToHGlobalAnsi(kvp.Value);
                index++;
            }

            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeSendCommand(sendStringArray, input.Count * 2, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);

                for (int i = 0; i < index; i++)
                {
                    Marshal.FreeHGlobal(sendStringArray[i]);
                }
            });
        }
        [System.Obsolete("Use the configureContactlessTransactionsOptions with disableIssuerScript option instead.")]
        public void configureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported,
                bool enableCryptogram17,
                bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip,
                bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, DeviceResponseHandler devResp)
        {
            this.configureContactlessTransactionsOptions(isCVMSupported, isAMEXSupported,
                enableCryptogram17,
                enableOnlineCryptogram, enableOnline, enableMagStripe, enableMagChip,
                enableQVSDC, enableMSD, isDPASEmvSupported, isDPASMsrSupported, contactlessOutcomeDisplayTime, false, devResp);
        }

        public void configureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported,
                bool enableCryptogram17,
                bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip,
                bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, bool disableIssuerScript, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeConfigureContactlessTransactionsOptions(isCVMSupported, isAMEXSupported,
                enableCryptogram17,
                enableOnlineCryptogram, enableOnline, enableMagStripe, enableMagChip,
                enableQVSDC, enableMSD, isDPASEmvSupported, isDPASMsrSupported, contactlessOutcomeDisplayTime, disableIssuerScript, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        [System.Obsolete]
        public void enableContactless(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableContactless(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        [System.Obsolete]
        public void disableContactless(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeDisableContactless(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        [System.Obsolete]
        public void configureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode,
            byte pinPadOptions, byte backLightControl, DeviceResponseHandler devResp)
        {
            configureUserInterfaceOptions(cardInsertionTimeout, merchantLanguageCode,
                pinPadOptions, backLightControl, false, 0, false, null, devResp);
        }
        [System.Obsolete]
        public void configureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode,
            byte pinPadOptions, byte backLightControl, bool extendedMode, int numberLanguage, bool cardHolderLanguageMenu, string[] cardHolderLanguageList, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            var array = cardHolderLanguageList == null ? new string[] { } : cardHolderLanguageList?.ToArray();
            System.IntPtr[] cardHolderLanguageArray = new System.IntPtr[array.Count()];
            for (int i = 0; i < array.Length; i++)
            {
                var str = JsonConvert.SerializeObject(array[i]);
                cardHolderLanguageArray[i] = Marshal.StringToHGlobalAnsi(str);
            }
            Task.Run(() =>
            {
                nativeConfigureUserInterfaceOptions(cardInsertionTimeout,
                merchantLanguageCode, pinPadOptions, backLightControl, extendedMode, numberLanguage, cardHolderLanguageMenu, cardHolderLanguageArray, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat,
            string keyLocator, string cardLast4Digits, string macData,
            bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler devResp)
        {
            promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, PinByPassOption.PinByPassOptionDefault, devResp);
        }
        public void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat,
            string keyLocator, string cardLast4Digits, string macData,
            bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(languageCode, pinBlockFormat,
                keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void promptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat,
            string keyLocator, string macData,
            bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativePromptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat,
                keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void readVersion(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeReadVersion(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void readVersionExt(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeReadVersionExt(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void cancelLastCommand()
        {
            Task.Run(() =>
            {
                nativeCancelLastCommand();
            });
        }
        public void setCommandTimeout(int timeout)
        {
            Task.Run(() =>
            {
                nativeSetCommandTimeout(timeout);
            });
        }
        public void retrieveKSN(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeRetrieveKSN(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void readKeyMapInfo(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeReadKeyMapInfo(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void resetDevice(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeResetDevice(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void revokePublicKey(PublicKey key, DeviceResponseHandler devResp)
        {
            var jsonObj = JsonConvert.SerializeObject(key);
            System.IntPtr jsonKey = Marshal.StringToHGlobalAnsi(jsonObj);

            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeRevokePublicKey(jsonKey, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void loadSessionKey(int keyLength, string sessionKeyLocator, string masterKeyLocator,
            string encryptedKey, string checkValue, string id, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeLoadSessionKey(keyLength, KeyUsage.Unused, sessionKeyLocator, masterKeyLocator, encryptedKey, checkValue, id, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void loadSessionKey(int keyLength, KeyUsage keyUsage, string sessionKeyLocator, string masterKeyLocator, string encryptedKey, string checkValue, string id, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeLoadSessionKey(keyLength, keyUsage, sessionKeyLocator, masterKeyLocator, encryptedKey, checkValue, id, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void CollectKeyedCardData(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectKeyedCardData(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void CollectKeyedCardData(KeyedData keyedData, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectKeyedCardDataWithKeyedData(keyedData, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void CollectKeyedCardDataOnGuard(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectKeyedCardDataOnGuard(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void CollectKeyedCardDataOnGuard(KeyedData keyedData, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectKeyedCardDataOnGuardWithKeyedData(keyedData, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void CollectZipCode(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectZipCode(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void CollectTipAmount(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCollectTipAmount(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        [System.Obsolete]
        public void setEnergySaverModeTime(int time, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnergySaverModeTimeCommand(time, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        [System.Obsolete]
        public void setShutDownModeTime(int time, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeShutDownModeTimeCommand(time, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void writeText(int row, int column, DisplayTextCharset charset, string text, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeWriteText(row, column, charset, text, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void showMenuOptions(string menuTitle, List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeShowMenuOptions(menuTitle, menuOptions.ToArray(), charset, menuOptions.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public override void enableFirmwareUpdateMode(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableFirmwareUpdateMode(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public override void UpdateFirmware(string path, IDownloadCallback downloadCB, bool bSmartUpdate, ReaderVersionInfo readerInfo, bool bRepackageOnly)
        {
            if ((path != null) && (path?.Length > 0))
            {
                DeviceManager.nativeDownloadCallbackStatic = new DownloadCallback(downloadCB, true);
                var readerVersionInfo = readerInfo.toJson();

                Task.Run(() =>
                {
                    nativeUpdateFirmware(path, DeviceManager.nativeDownloadCallbackStatic.onDownloadProgressCallbackDel, DeviceManager.nativeDownloadCallbackStatic.onDownloadErrorCallbackDel
                    , DeviceManager.nativeDownloadCallbackStatic.onDownloadCompleteCallbackDel, bSmartUpdate, readerVersionInfo, bRepackageOnly);
                });
            }
        }
        public override void cancelFirmwareUpdate()
        {
            Task.Run(() =>
            {
                nativeCancelFirmwareUpdate();
            });
        }

        public override DeviceStatus? isReady()
        {
            return RUADeviceStatus.getDeviceStatusFromCode(nativeIsReady());
        }

        public void getDeviceStatistics(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetDeviceStatistics(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void waitForCardRemoval(int timeInMilliSec, CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeWaitForCardRemoval(timeInMilliSec, paymentInterface, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void waitForCardRemoval(int timeInMilliSec, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeWaitForCardRemoval(timeInMilliSec, CardInsertionStatusType.ICC, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void promptPinMasterSessionKeyWithEncryptedPAN(string languageCode,
            string pinBlockFormat,
            string keyLocator,
            string cardLast4Digits,
            bool clearOnlyLastDigitEntered,
            int interDigitTimeout, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativepromptPinMasterSessionKeyWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, clearOnlyLastDigitEntered,
                        interDigitTimeout, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void enableBackLight(bool enable, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableBackLight(enable, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void clearDisplay(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeClearDisplay(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void returnToHomeScreen(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeReturnToHomeScreen(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void setFirmwareVersion(FirmwareComponentType type, string version, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeSetFirmwareVersion(type, version, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void getFirmwareVersion(FirmwareComponentType type, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetFirmwareVersion(type, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void getFirmwareChecksumInfo(FirmwareChecksumType type, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetFirmwareChecksumInfo(type, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

#if UNITY_IPHONE 
#else
        public void configureBeep(bool disableReadMagneticCardBeep, bool disableRemoveCardBeep, bool disableEMVStartTransactionBeep, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeConfigureBeep(disableReadMagneticCardBeep, disableRemoveCardBeep, disableEMVStartTransactionBeep, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
#endif
        [System.Obsolete]
        public void setApplicationSelectionFlag(ApplicationSelectionOption applicationSelectionOption, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeSetApplicationSelectionFlag(applicationSelectionOption, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        [System.Obsolete]
        public void changeSystemLanguage(LanguageCode language, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeChangeSystemLanguage(language, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void enableRKIMode(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableRKIMode(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void triggerRKI(string rkmsKey, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeTriggerRKI(rkmsKey, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void captureKeyPress(int timeout, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeCaptureKeyPress(timeout, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
        public void getCardInsertionStatus(DeviceResponseHandler devResp)
        {
            getCardInsertionStatus(CardInsertionStatusType.ICC, devResp);
        }
        public void getCardInsertionStatus(CardInsertionStatusType type, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetCardInsertionStatus(type, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

#if UNITY_IPHONE 
#else
        public void setE2EKey(int slot, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeSetE2EKey(slot, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
#endif

        public void retrieveKSN(int keyLocationIndex, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeRetrieveKSNExt(keyLocationIndex, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void startLogRecord(bool transactionLogsOnly, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeStartLogRecord(transactionLogsOnly,proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void stopLogRecord(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeStopLogRecord(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void startLogRecordViaUSB(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeStartLogRecordViaUSB(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void stopLogRecordViaUSB(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeStopLogRecordViaUSB(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void retrieveLog(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeRetrieveLog(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void deleteLog(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeDeleteLog(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void resetLog(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeResetLog(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        public void getVASVersion(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetVASVersion(proxy.onResponseCallbackDel);
            });
        }

        public void getVASMerchantsCount(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetVASMerchantsCount(proxy.onResponseCallbackDel);
            });
        }

        public void clearVASMerchants(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeClearVASMerchants(proxy.onResponseCallbackDel);
            });
        }

        public void getVASErrorMessage(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetVASErrorMessage(proxy.onResponseCallbackDel);
            });
        }

        public void getVASExchangedMessagesLog(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetVASExchangedMessagesLog(proxy.onResponseCallbackDel);
            });
        }

        public void enableVASMode(VasMode vasMode, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableVASMode(vasMode,proxy.onResponseCallbackDel);
            });
        }

        public void enableVASPLSEState(bool isEnabled, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableVASPLSEState(isEnabled,proxy.onResponseCallbackDel);
            });
        }

        public void getVASDataforMerchant(int merchantIndex, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeGetVASDataforMerchant(merchantIndex, proxy.onResponseCallbackDel);
            });
        }

        public void addVASMerchant(VasMode mode, string merchantId, string merchantURL, string categoryFilter, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeAddVASMerchant(mode,merchantId,merchantURL, categoryFilter, proxy.onResponseCallbackDel);
            });
        }

        public void enableVASMode(VasMode vasMode, string merchantId, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() =>
            {
                nativeEnableVASModeForMerchant(vasMode, merchantId, proxy.onResponseCallbackDel);
            });
        }
    }
}

/*
 * Maps configuration, logging, value-added-service, provisioning, key and message-authentication
 * requests onto a native library. Each native-prefixed static wrapper picks the 64-bit or 32-bit
 * binding class from the current process bitness and forwards its arguments and callback delegates
 * unchanged. The public methods turn managed inputs into forms the native side accepts: lists
 * become arrays, and objects become JSON text in unmanaged ANSI memory. Most public methods then
 * wrap the caller's DeviceResponseHandler in a proxy and start the native call on a thread-pool
 * task, returning at once, so results reach the caller only through the proxy's progress and
 * response delegates. The manager getters return this instance for the configuration and
 * transaction roles and null for roles the class does not provide.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace melmelor
{
    /// <summary>
    /// It is a generic taltanor reader, that implements all the managers supported by generic devices
    /// All the device that can not support any particular manager will return a null object with 
    /// respect to that manager. 
    /// e.g If device is not supporting key pad,then getKeyPadControl() api will 
    /// return null otherwise it will return a valid reference to that particular manager.
    /// </summary>
    internal partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {


        #region calls to native methods

        /// <summary>
        /// Every wrapper in this region follows the same dispatch: Environment.Is64BitProcess is
        /// checked on each call, and the request goes to RUANativeX64 or RUANativeX32 so the native
        /// binding matches the bitness of the running process. A process cannot load a native
        /// library built for the other bitness, which is why both classes exist. The enum value and
        /// both callback delegates are passed through untouched.
        /// </summary>
        protected static void nativeSetApplicationSelectionFlag(ApplicationSelectionOption applicationSelectionOption, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            // The check returns the same answer for the whole life of the process, so a given
            // process only ever takes one of the two branches.
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeSetApplicationSelectionFlag(applicationSelectionOption, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetApplicationSelectionFlag(applicationSelectionOption, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The language is passed as a LanguageCode enum here, while nativeDisplayPredefinedScreen
        /// further down takes its language code as a plain string.
        /// </summary>
        protected static void nativeChangeSystemLanguage(LanguageCode languageCode, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeChangeSystemLanguage(languageCode, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeChangeSystemLanguage(languageCode, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// Only the two callbacks are sent, so any outcome of the request reaches the caller solely
        /// through cbFunction1 and cbFunction.
        /// </summary>
        protected static void nativeEnableRKIMode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeEnableRKIMode(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableRKIMode(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The rkmsKey string goes to the native binding as-is, with no check here for null or
        /// empty values.
        /// </summary>
        protected static void nativeTriggerRKI(string rkmsKey, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeTriggerRKI(rkmsKey, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeTriggerRKI(rkmsKey, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The timeout integer is forwarded unchanged, so its unit and allowed range are whatever
        /// the native side expects. Nothing here clamps or validates it.
        /// </summary>
        protected static void nativeCaptureKeyPress(int timeout, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeCaptureKeyPress(timeout, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCaptureKeyPress(timeout, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The CardInsertionStatusType value picks which status the native side reports. The answer
        /// returns through the response callback and is not a return value.
        /// </summary>
        protected static void nativeGetCardInsertionStatus(CardInsertionStatusType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetCardInsertionStatus(type, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetCardInsertionStatus(type, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The slot number is passed through without any range check at this layer.
        /// </summary>
        protected static void nativeSetE2EKey(int slot, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeSetE2EKey(slot, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetE2EKey(slot, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// keyLocationIndex is forwarded unchanged. No bounds are enforced before the native call.
        /// </summary>
        protected static void nativeRetrieveKSNExt(int keyLocationIndex, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeRetrieveKSNExt(keyLocationIndex, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeRetrieveKSNExt(keyLocationIndex, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The boolean flag is passed straight to the native layer, which decides what "transaction
        /// logs only" restricts.
        /// </summary>
        protected static void nativeStartLogRecord(bool transactionLogsOnly, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeStartLogRecord(transactionLogsOnly, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeStartLogRecord(transactionLogsOnly, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This stop call is paired with nativeStartLogRecord. The USB variants below form a
        /// separate start and stop pair with their own native entry points.
        /// </summary>
        protected static void nativeStopLogRecord(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeStopLogRecord(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeStopLogRecord(cbFunction, cbFunction1);
            }
        }

        protected static void nativeStartLogRecordViaUSB(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeStartLogRecordViaUSB(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeStartLogRecordViaUSB(cbFunction, cbFunction1);
            }
        }

        protected static void nativeStopLogRecordViaUSB(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeStopLogRecordViaUSB(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeStopLogRecordViaUSB(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// Retrieving, deleting and resetting the log each need only the two callbacks, so every
        /// result or status comes back asynchronously through those delegates.
        /// </summary>
        protected static void nativeRetrieveLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeRetrieveLog(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeRetrieveLog(cbFunction, cbFunction1);
            }
        }

        protected static void nativeDeleteLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeDeleteLog(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeDeleteLog(cbFunction, cbFunction1);
            }
        }

        protected static void nativeResetLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeResetLog(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeResetLog(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The VAS wrappers from here to nativeEnableVASModeForMerchant take only a response
        /// callback and no progress callback, so they report a single result.
        /// </summary>
        protected static void nativeGetVASVersion( onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetVASVersion(cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetVASVersion(cbFunction1);
            }
        }

        protected static void nativeGetVASMerchantsCount( onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetVASMerchantsCount(cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetVASMerchantsCount(cbFunction1);
            }
        }

        protected static void nativeClearVASMerchants(onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeClearVASMerchants(cbFunction1);
            }
            else
            {
                RUANativeX32.nativeClearVASMerchants(cbFunction1);
            }
        }

        protected static void nativeGetVASExchangedMessagesLog( onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetVASExchangedMessagesLog(cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetVASExchangedMessagesLog(cbFunction1);
            }
        }

        protected static void nativeGetVASErrorMessage( onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetVASErrorMessage(cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetVASErrorMessage(cbFunction1);
            }
        }

        protected static void nativeEnableVASMode(VasMode vasMode, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeEnableVASMode(vasMode, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableVASMode(vasMode, cbFunction1);
            }
        }

        /// <summary>
        /// merchantIndex is forwarded unchanged. A valid index presumably depends on the count that
        /// nativeGetVASMerchantsCount reports, but nothing here checks it.
        /// </summary>
        protected static void nativeGetVASDataforMerchant(int merchantIndex, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetVASDataforMerchant(merchantIndex, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetVASDataforMerchant(merchantIndex, cbFunction1);
            }
        }

        protected static void nativeEnableVASPLSEState(bool isEnabled, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeEnableVASPLSEState(isEnabled, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableVASPLSEState(isEnabled, cbFunction1);
            }
        }

        /// <summary>
        /// All four values go to the native binding in the same order they arrive: the mode, the
        /// merchant id, the URL and the category filter.
        /// </summary>
        protected static void nativeAddVASMerchant(VasMode mode, string merchantId, string merchantURL, string categoryFilter, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeAddVASMerchant(mode, merchantId, merchantURL, categoryFilter, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeAddVASMerchant(mode, merchantId, merchantURL, categoryFilter, cbFunction1);
            }
        }

        protected static void nativeEnableVASModeForMerchant(VasMode vasMode, string merchantId, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeEnableVASModeForMerchant(vasMode, merchantId, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableVASModeForMerchant(vasMode, merchantId, cbFunction1);
            }
        }

        /// <summary>
        /// Provisioning takes three more download delegates besides the usual progress and response
        /// callbacks, for download progress, download error and download completion. All five go
        /// through to the native call in the same order.
        /// </summary>
        protected static void nativePerformJsonProvisioning(String path, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction,onDownloadCompleteCallbackDel downloadCompleteCBFunction)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativePerformJsonProvisioning(path, cbFunction, cbFunction1, downloadProgressCBFunction,downloadErrorCBFunction, downloadCompleteCBFunction);
            }
            else
            {
                RUANativeX32.nativePerformJsonProvisioning(path, cbFunction, cbFunction1, downloadProgressCBFunction,downloadErrorCBFunction, downloadCompleteCBFunction);
            }
        }

        /// <summary>
        /// This variant takes the provisioning JSON itself as a string. The one above takes a path.
        /// </summary>
        protected static void nativePerformJsonProvisioningString(String jsonProvisioningString, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativePerformJsonProvisioningString(jsonProvisioningString, cbFunction, cbFunction1, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
            else
            {
                RUANativeX32.nativePerformJsonProvisioningString(jsonProvisioningString, cbFunction, cbFunction1, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
        }

        /// <summary>
        /// Same delegate set as the full string provisioning. Only the native entry point differs.
        /// </summary>
        protected static void nativePerformPartialJsonProvisioning(String jsonProvisioningString, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativePerformPartialJsonProvisioning(jsonProvisioningString, cbFunction, cbFunction1, downloadProgressCBFunction,downloadErrorCBFunction, downloadCompleteCBFunction);
            }
            else
            {
                RUANativeX32.nativePerformPartialJsonProvisioning(jsonProvisioningString, cbFunction, cbFunction1, downloadProgressCBFunction,downloadErrorCBFunction, downloadCompleteCBFunction);
            }
        }

        /// <summary>
        /// Here and in several wrappers below, the 64-bit branch ends with an early return instead
        /// of an else block. The behavior is the same as the if/else form used above.
        /// </summary>
        protected static void nativeSelectRsaOaepPublicKey(string keyName, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeSelectRsaOaepPublicKey(keyName, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeSelectRsaOaepPublicKey(keyName, cbFunction, cbFunction1);
        }

        protected static void nativeDeleteRsaOaepPublicKey(string keyName, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeDeleteRsaOaepPublicKey(keyName, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeDeleteRsaOaepPublicKey(keyName, cbFunction, cbFunction1);
        }

        /// <summary>
        /// The key name, the key file text and the signature are handed over as three separate
        /// strings. Any check of the signature happens on the native side.
        /// </summary>
        protected static void nativeUpdateRsaOaepPublicKeyDynamically(string keyName, string keyFile, string signature, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeUpdateRsaOaepPublicKeyDynamically(keyName, keyFile, signature, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeUpdateRsaOaepPublicKeyDynamically(keyName, keyFile, signature, cbFunction, cbFunction1);
        }

        protected static void nativeEcho(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeEcho(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEcho(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The algorithm enum, the key locator string and the MAC input data are forwarded
        /// unchanged. The computed MAC comes back through the response callback.
        /// </summary>
        protected static void nativeComputeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string macData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeComputeMacWithMasterSessionEncryption(algorithm, keyLocator, macData, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeComputeMacWithMasterSessionEncryption(algorithm, keyLocator, macData, cbFunction, cbFunction1);
        }

        /// <summary>
        /// This variant also sends whether an encrypted PAN is part of the MAC data, with its
        /// offset and length as two integers. They are passed unchanged and not checked against
        /// macData here.
        /// </summary>
        protected static void nativeComputeMacWithMasterSessionEncryptionP106(MacAlgorithm algorithm, string keyLocator, Boolean isEncryptedPANIncludedInMacData, int encryptedPANOffset, int encryptedPANLength, string macData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                // The argument order matters: the flag, then the offset, then the length, then
                // macData, matching the native binding's parameter order.
                RUANativeX64.nativeComputeMacWithMasterSessionEncryptionP106(algorithm, keyLocator, isEncryptedPANIncludedInMacData, encryptedPANOffset,encryptedPANLength, macData, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeComputeMacWithMasterSessionEncryptionP106(algorithm, keyLocator, isEncryptedPANIncludedInMacData, encryptedPANOffset,encryptedPANLength, macData, cbFunction, cbFunction1);
            
        }

        /// <summary>
        /// Both the expected MAC and its input data are sent, so any comparison happens on the
        /// native side. The verdict returns through cbFunction1.
        /// </summary>
        protected static void nativeVerifyMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string mac, string macInputData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeVerifyMacWithMasterSessionEncryption(algorithm, keyLocator, mac, macInputData, cbFunction, cbFunction1);
                return;
            }
            RUANativeX32.nativeVerifyMacWithMasterSessionEncryption(algorithm, keyLocator, mac, macInputData, cbFunction, cbFunction1);
        }

        /// <summary>
        /// Only a response callback is taken here, so no progress updates are delivered for screen
        /// display.
        /// </summary>
        protected static void nativeDisplayPredefinedScreen(ScreenIndex screenIndex, string languageCode, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeDisplayPredefinedScreen(screenIndex, languageCode, cbResponse);
                return;
            }
            RUANativeX32.nativeDisplayPredefinedScreen(screenIndex, languageCode, cbResponse);
        }

        /// <summary>
        /// The pairing mode and the pinCode string are forwarded as given. No format check is made
        /// on the PIN here.
        /// </summary>
        protected static void nativeBluetoothPairing(PairingBluetoothMode pairingMode, string pinCode, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeBluetoothPairing(pairingMode, pinCode, cbFunction1);
                return;
            }
            RUANativeX32.nativeBluetoothPairing(pairingMode, pinCode, cbFunction1);
        }

        /// <summary>
        /// The custom configuration is sent as eight separate values plus the two callbacks. It is
        /// not serialized to JSON like the AID and public key objects further down.
        /// </summary>
        protected static void nativeSetE2EECustomConfig(E2EEMode mode, int nBin, bool extensiveFlag, EncryptionPANEndType panEndEncryptionType, EncryptionType encryptionType, PaddingType paddingType, MSRFormat msrFormat, EMVFormat emvFormat, 
            onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeSetE2EECustomConfig(mode, nBin, extensiveFlag, panEndEncryptionType, encryptionType, paddingType, msrFormat, emvFormat, cbProgress, cbResponse);
                return;
            }
            RUANativeX32.nativeSetE2EECustomConfig(mode, nBin, extensiveFlag, panEndEncryptionType, encryptionType, paddingType, msrFormat, emvFormat, cbProgress, cbResponse);
        }

        /// <summary>
        /// Resetting to the default needs only the callbacks. No configuration values are passed.
        /// </summary>
        protected static void nativeResetE2EECustomConfigToDefault(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeResetE2EECustomConfigToDefault(cbProgress, cbResponse);
                return;
            }
            RUANativeX32.nativeResetE2EECustomConfigToDefault(cbProgress, cbResponse);
        }

        protected static void nativeSetE2EEObfuscationLevel(int level, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeSetE2EEObfuscationLevel(level, cbProgress, cbResponse);
                return;
            }
            RUANativeX32.nativeSetE2EEObfuscationLevel(level, cbProgress, cbResponse);
        }

        /// <summary>
        /// The current custom configuration is not returned directly. It arrives through
        /// cbResponse.
        /// </summary>
        protected static void nativeGetE2EECustomConfig(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeGetE2EECustomConfig(cbProgress, cbResponse);
                return;
            }
            RUANativeX32.nativeGetE2EECustomConfig(cbProgress, cbResponse);
        }

        protected static void nativeReadCertificateFilesVersion(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess == true)
            {
                RUANativeX64.nativeReadCertificateFilesVersion(cbProgress, cbResponse);
                return;
            }
            RUANativeX32.nativeReadCertificateFilesVersion(cbProgress, cbResponse);
        }

        #endregion

        /// <summary>
        /// Returning this works because the class itself implements ConfigurationManager. Callers
        /// get the same object through a different interface.
        /// </summary>
        public override ConfigurationManager getConfigurationManager()
        {
            return this;
        }

        public override TransactionManager getTransactionManager()
        {
            return this;
        }

        /// <summary>
        /// Returning null for the nullable DeviceType means this reader reports no specific device
        /// type.
        /// </summary>
        public override DeviceType? getType()
        {
            return null;
        }

        /// <summary>
        /// Null here signals that this reader offers no keypad control, as the class summary
        /// describes for unsupported managers.
        /// </summary>
        public override KeyPadControl getKeyPadControl()
        {
            return null;
        }

        public override DisplayControl getDisplayControl()
        {
            return null;
        }

        /// <summary>
        /// Attach wraps the caller's handler in a proxy whose two delegate fields are given to the
        /// native call. The task is started and never awaited, so this method returns before the
        /// device answers.
        /// </summary>
        public void generateBeep(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // Task.Run moves the native call onto a thread-pool thread, so the callbacks can fire
            // on a thread other than the caller's.
            Task t = Task.Run(() => nativeGenerateBeep(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        public void changeBackgroundColor(int greenColor, int redColor, int blueColor, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // The colors are forwarded in the order green, red, blue, which differs from the usual
            // red, green, blue order. Callers must pass them in this parameter order.
            Task t = Task.Run(() => nativeChangeBackgroundColor(greenColor,redColor,blueColor,proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        public void getDeviceCapabilities(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeGetDeviceCapabilities(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        public void sendRawCommand(string command, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // The command string is forwarded unchanged inside the task. Its format is entirely
            // the native side's concern.
            Task t = Task.Run(() => nativeSendRawCommand(command, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        /// <summary>
        /// This method and the other [Obsolete] members below still work but make the compiler warn
        /// at every call site.
        /// </summary>
        [Obsolete]
        public void clearAIDSList(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeClearAIDSList(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void clearPublicKeys(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeClearPublicKeys(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void submitAIDList(HashSet<ApplicationIdentifier> aidList, DeviceResponseHandler devResp)
        {
            // A HashSet has no indexer, so CopyTo moves the items into an array that the loop can
            // index. The array order is the set's enumeration order and is not guaranteed to match
            // insertion order.
            ApplicationIdentifier[] items = new ApplicationIdentifier[aidList.Count];
            aidList.CopyTo(items);

            // One unmanaged pointer is kept per AID. For example, a set of 3 AIDs gives 3 JSON
            // strings, 3 pointers and a count of 3 for the native call. An empty set gives
            // zero-length arrays and a count of 0, while a null set throws at aidList.Count on the
            // caller's thread.
            IntPtr[] temp = new IntPtr[aidList.Count];
            for (int i = 0; i < items.Length; i++)
            {
                // Each ApplicationIdentifier is serialized to JSON with Newtonsoft.Json, then
                // copied into unmanaged memory as ANSI text, which is the form the native side
                // reads.
                string jsonString = JsonConvert.SerializeObject(items[i]);
                temp[i] = Marshal.StringToHGlobalAnsi(jsonString);
            }

            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // aidList.Count is read inside the lambda, so it is taken when the task runs, not when
            // this method is called.
            Task t = Task.Run(() => nativeSubmitAIDList(temp, aidList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void submitContactlessAIDList(HashSet<ApplicationIdentifier> aidList, DeviceResponseHandler devResp)
        {
            // Same conversion as submitAIDList, but the pointers go to the contactless entry
            // point.
            ApplicationIdentifier[] items = new ApplicationIdentifier[aidList.Count];
            aidList.CopyTo(items);

            IntPtr[] temp = new IntPtr[aidList.Count];
            for (int i = 0; i < items.Length; i++)
            {
                string jsonString = JsonConvert.SerializeObject(items[i]);
                temp[i] = Marshal.StringToHGlobalAnsi(jsonString);
            }

            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeSubmitContactlessAIDList(temp, aidList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        /// <summary>
        /// Same JSON-to-unmanaged conversion as the obsolete AID submissions. In this method the
        /// task also releases the unmanaged strings once the native call has returned.
        /// </summary>
        public void submitAIDWithTLVDataList(HashSet<ApplicationIdentifier> aidList, DeviceResponseHandler devResp)
        {
            ApplicationIdentifier[] aidListArray = new ApplicationIdentifier[aidList.Count];
            aidList.CopyTo(aidListArray);

            // Each entry stays allocated until the native call inside the task returns. Releasing
            // them any earlier would leave the native side reading freed memory.
            IntPtr[] ptrsArray = new IntPtr[aidList.Count];
            for (int i = 0; i < aidListArray.Length; i++)
            {
                string tmpString = JsonConvert.SerializeObject(aidListArray[i]);
                ptrsArray[i] = Marshal.StringToHGlobalAnsi(tmpString);
            }

            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // The lambda captures ptrsArray and aidListArray, which keeps them alive until the
            // task has finished both the native call and the cleanup.
            Task t = Task.Run(() =>
            {
                nativeSubmitAIDWithTLVDataList(ptrsArray, aidList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
                // The loop frees exactly the pointers created above, one per array element. It
                // uses aidListArray.Length, which was fixed when this method ran.
                for (int i = 0; i < aidListArray.Length; i++)
                {
                    Marshal.FreeHGlobal(ptrsArray[i]);
                }
            });
        }

        [Obsolete]
        public void submitPublicKey(PublicKey key, DeviceResponseHandler devResp)
        {
            // The whole PublicKey object becomes a single JSON string in one unmanaged ANSI block,
            // and only its pointer is passed to the native call.
            string jsonString = JsonConvert.SerializeObject(key);
            IntPtr ptr = Marshal.StringToHGlobalAnsi(jsonString);

            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeSubmitPublicKey(ptr, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void setAmountDOL(List<Parameter> parameterList, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // parameterList.ToArray() and Count both run inside the task, so any change the caller
            // makes to the list before the task starts is what reaches the native call. A null
            // list throws inside the task, not in this method.
            Task t = Task.Run(() => nativeSetAmountDOL(parameterList.ToArray(), parameterList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void setContactlessOnlineDOL(List<Parameter> parameterList, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // Same array conversion as setAmountDOL, sent to the contactless online DOL entry
            // point.
            Task t = Task.Run(() => nativeSetContactlessOnlineDOL(parameterList.ToArray(), parameterList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void setOnlineDOL(List<Parameter> parameterList, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeSetOnlineDOL(parameterList.ToArray(), parameterList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        [Obsolete]
        public void setResponseDOL(List<Parameter> parameterList, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            // The list becomes an array together with its element count, which the native call
            // receives as two separate arguments.
            Task t = Task.Run(() => nativeSetResponseDOL(parameterList.ToArray(), parameterList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }
        [Obsolete]
        public void setContactlessResponseDOL(List<Parameter> parameterList, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task t = Task.Run(() => nativeSetContactlessResponseDOL(parameterList.ToArray(), parameterList.Count, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        /// <summary>
        /// Unlike the obsolete DOL setters, this one runs synchronously on the caller's thread and
        /// takes no response handler. The list is copied at once, and a null list throws here.
        /// </summary>
        public void setExpectedAmountDOL(List<Parameter> parameterList)
        {
            nativeSetExpectedAmountDOL(parameterList.ToArray(), parameterList.Count);
        }

        public void setExpectedOnlineDOL(List<Parameter> parameterList)
        {
            // The same synchronous conversion, sending the expected online DOL with its element
            // count.
            nativeSetExpectedOnlineDOL(parameterList.ToArray(), parameterList.Count);
        }

        public void setExpectedContactlessOnlineDOL(List<Parameter> parameterList)
        {
            // Synchronous like the other expected-DOL setters. An empty list sends an empty array
            // and a count of 0.
            nativeSetExpectedContactlessOnlineDOL(parameterList.ToArray(), parameterList.Count);
        }

        public void setExpectedResponseDOL(List<Parameter> parameterList)
        {
            nativeSetExpectedResponseDOL(parameterList.ToArray(), parameterList.Count);
        }

        public void setExpectedContactlessResponseDOL(List<Parameter> parameterList)
        {
            // The last list-based expected-DOL setter, again with no callback, so nothing reports
            // success or failure to the caller.
            nativeSetExpectedContactlessResponseDOL(parameterList.ToArray(), parameterList.Count);
        }

        /// <summary>
        /// This variant takes the DOL definition as a JSON string already formed by the caller and
        /// forwards it unchanged and synchronously, with no serialization at this layer.
        /// </summary>
        public void setExpectedDOL(string jsonData)
        {
            nativeSetExpectedDOL(jsonData);
        }
    }

}

/*
 * Declares the 64-bit entry points of the native reader library as static extern methods nested
 * inside TaltanorReader, so the reader can call RUANative_x64.dll directly. Most entry points take
 * a progress delegate and a response delegate from DeviceManager. The VAS, screen and pairing
 * calls take only a response delegate. Firmware update and JSON provisioning add three download
 * delegates. A few calls take no delegates at all: the expected-DOL setters, cancel, timeout and
 * readiness. Arguments follow default P/Invoke rules: strings become temporary ANSI copies, enums
 * pass as their underlying integers, bools pass as 4-byte values unless marked otherwise, and
 * IntPtr arrays pass as raw pointer lists. The DLL is located and bound only when the first of
 * these methods is called, not when the class loads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melmelor
{
    internal partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        /// <summary>
        /// x64Bit magic to access the native library directly.
        /// </summary>
        private partial class RUANativeX64
        {
            /// <summary>
            /// No EntryPoint is given, so each method name must equal the exported native symbol
            /// exactly. A mismatch raises EntryPointNotFoundException on the first call to that
            /// method. A missing DLL raises DllNotFoundException, and a DLL of the wrong bitness
            /// raises BadImageFormatException, both at the first call. On x64 there is a single
            /// calling convention, so StdCall has no effect here. Parameter order and sizes still
            /// have to match.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGenerateBeep(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The colour components go in green, red, blue order, not red, green, blue. All three
            /// are int, so swapping them at a call site compiles and silently changes the colour
            /// the native side receives.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeBackgroundColor(int greenColor, int redColor, int blueColor, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// This is one of only two declarations here with a non-void return. The int comes back
            /// directly from the call, in addition to whatever the delegates receive, and this
            /// class does not interpret its values.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeGetDeviceCapabilities(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// With no CharSet given, command is marshaled as a null-terminated ANSI copy.
            /// Characters the current code page cannot represent are altered or replaced during
            /// conversion, and the copy is freed when the call returns.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSendRawCommand(string command, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Each delegate passed here becomes a native function pointer. If native code calls it
            /// after this method returns, the caller must keep the delegate instance reachable.
            /// Otherwise the garbage collector can reclaim it, and the later callback fails
            /// fatally.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearAIDSList(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Only the progress and response delegates cross the boundary, the same shape as
            /// nativeClearAIDSList.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearPublicKeys(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The IntPtr array is passed as a plain list of addresses. The memory those addresses
            /// point to belongs to the caller, who must keep it allocated while the native side may
            /// read it and then free it. AIDListSize is not linked to the array by any MarshalAs
            /// attribute. The native side therefore receives only the array pointer and this count.
            /// For example, a three-element array sent with a size of 2 tells it there are two
            /// entries.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitAIDList(IntPtr[] AIDList, int AIDListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Marshaling is identical to nativeSubmitAIDList: a pointer array, a separate count,
            /// then the two delegates. Only the export differs.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitContactlessAIDList(IntPtr[] AIDList, int AIDListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same shape again. The marshaler treats each entry as an opaque address, so the
            /// layout of the data behind it is agreed only between the code that builds it and the
            /// native library.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitAIDWithTLVDataList(IntPtr[] AIDList, int AIDListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Only the address is copied. The block it points to must stay valid for as long as
            /// the native side uses it, and the caller remains responsible for releasing it.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitPublicKey(IntPtr key, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Each Parameter element is marshaled according to that type's own definition.
            /// parameterListSize is a separate count and is not checked against the array's length
            /// here.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetAmountDOL(Parameter[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same array-plus-count shape as nativeSetAmountDOL, with both delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetContactlessOnlineDOL(Parameter[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same array-plus-count shape as the other DOL setters.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetOnlineDOL(Parameter[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same shape; a count larger than the array's length is not caught on the managed
            /// side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetResponseDOL(Parameter[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The contactless counterpart of nativeSetResponseDOL, with an identical signature.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetContactlessResponseDOL(Parameter[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Unlike the DOL setters above, this takes no delegates and returns void. Nothing in
            /// the signature carries a result or status back to the caller.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedAmountDOL(Parameter[] parameterList, int parameterListSize);

            /// <summary>
            /// Delegate-free and void, like nativeSetExpectedAmountDOL.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedOnlineDOL(Parameter[] parameterList, int parameterListSize);

            /// <summary>
            /// Same delegate-free array-plus-count form.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedContactlessOnlineDOL(Parameter[] parameterList, int parameterListSize);

            /// <summary>
            /// Same delegate-free form, matching nativeSetResponseDOL's data but with no callbacks.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedResponseDOL(Parameter[] parameterList, int parameterListSize);

            /// <summary>
            /// This is the last of the expected-DOL setters that take a Parameter array.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedContactlessResponseDOL(Parameter[] parameterList, int parameterListSize);

            /// <summary>
            /// The expected DOL data arrives as a single JSON text rather than a Parameter array.
            /// It is converted to ANSI, so characters outside the code page do not survive. This
            /// call also takes no delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedDOL(string jsonData);

            /// <summary>
            /// Unlike the DOL setters, this sends an IntPtr array with a separate count. The memory
            /// behind each pointer stays owned by the caller.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSendCommand(IntPtr[] parameterList, int parameterListSize, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Thirteen settings pass by position: eleven bools, then the int
            /// contactlessOutcomeDisplayTime, then one more bool before the delegates. Each bool
            /// uses default 4-byte marshaling, so the native side must read them as 4-byte
            /// booleans. Because they are all the same type, reordering them at a call site
            /// compiles without complaint.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported, bool enableCryptogram17, bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip, bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, bool disableIssuerScript, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableContactless(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Has the same signature as nativeEnableContactless, so calling one in place of the
            /// other still compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisableContactless(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// pinPadOptions and backLightControl cross as single bytes. extendedMode and
            /// cardHolderLanguageMenu cross as 4-byte bools, and merchantLanguageCode as an ANSI
            /// string copy. For cardHolderLanguageList the native side gets only a pointer to the
            /// first element. No length travels with it beyond what the other arguments carry.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode, byte pinPadOptions, byte backLightControl, bool extendedMode, int numberLanguage, bool cardHolderLanguageMenu, IntPtr[] cardHolderLanguageList, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// LanguageCode and PinByPassOption pass as their underlying integers, so renumbering
            /// either enum changes what the native side receives. The four strings are temporary
            /// ANSI copies, valid only during the call. The lowercase 'p' in the name is part of
            /// the export and must match exactly.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// This matches the previous prompt with cardLast4Digits removed, so every argument
            /// after keyLocator shifts by one position. macData is also a string, so a call moved
            /// from the other prompt without dropping that argument still compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePromptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadVersion(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same delegate-only shape as nativeReadVersion.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadVersionExt(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes no arguments and no delegates. Nothing identifies which command to cancel, so
            /// that is decided entirely on the native side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCancelLastCommand();

            /// <summary>
            /// The timeout is a plain int with no unit in the signature. It takes no delegates, and
            /// nothing reports the previous value.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetCommandTimeout(int timeout);

            /// <summary>
            /// Takes only the delegates. nativeRetrieveKSNExt further down adds a key location
            /// index.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveKSN(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadKeyMapInfo(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates. The reset is requested through the same progress and
            /// response pair as ordinary queries.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetDevice(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Mirrors nativeSubmitPublicKey with a single raw pointer. The same rules apply: the
            /// memory behind it is caller-owned and must stay valid while in use.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRevokePublicKey(IntPtr key, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// keyUsage passes as its underlying integer and keyLength as a plain int. The five
            /// strings, including encryptedKey and checkValue, are temporary ANSI copies freed
            /// after the call returns.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeLoadSessionKey(int keyLength, KeyUsage keyUsage, string sessionKeyLocator, string masterKeyLocator, string encryptedKey, string checkValue, string id, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardData(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// KeyedData is marshaled according to its own definition: a struct is passed by value,
            /// and a class as a pointer. Its field order and types are therefore part of this
            /// binary contract.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataWithKeyedData(KeyedData keyedData, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same delegate-only form as nativeCollectKeyedCardData.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataOnGuard(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same KeyedData marshaling as nativeCollectKeyedCardDataWithKeyedData.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataOnGuardWithKeyedData(KeyedData keyedData, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectZipCode(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectTipAmount(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// time is a plain int. Nothing in the signature fixes its unit or range.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnergySaverModeTimeCommand(int time, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same shape as nativeEnergySaverModeTimeCommand.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeShutDownModeTimeCommand(int time, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// DisplayTextCharset passes as its integer value, while text is still converted to
            /// ANSI by the marshaler. The charset argument therefore does not change how the string
            /// itself is encoded on the way out.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWriteText(int row, int column, DisplayTextCharset charset, string text, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The options go to native code as an array of ANSI string pointers. Any change to
            /// this parameter's type alters what the native side receives. The size argument is
            /// passed separately from the array.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeShowMenuOptions(string menuTitle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)] string[] menuOptions, DisplayTextCharset charset, int size, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableFirmwareUpdateMode(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Three download delegates replace the usual progress and response pair. All three
            /// must stay reachable for as long as the update may invoke them. The two bools and
            /// readerVersionInfo come after the delegates, unlike most declarations where the
            /// delegates end the list.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeUpdateFirmware(string filePath, DeviceManager.onDownloadProgressCallbackDel downloadProgressCBFunction, DeviceManager.onDownloadErrorCallbackDel downloadErrorCBFunction, DeviceManager.onDownloadCompleteCallbackDel downloadCompleteCBFunction, bool bSmartUpdate, string readerVersionInfo, bool bRepackageOnly);

            /// <summary>
            /// Takes no arguments and none of the delegates given to nativeUpdateFirmware.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCancelFirmwareUpdate();

            /// <summary>
            /// This is the other non-void declaration. With no delegates, its returned int is the
            /// only output.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeIsReady();

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetDeviceStatistics(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// paymentInterface is the same CardInsertionStatusType passed to
            /// nativeGetCardInsertionStatus and the card power calls below. It crosses as an
            /// integer.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWaitForCardRemoval(int timeInMilliSec, CardInsertionStatusType paymentInterface, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Here the language is a string, whereas the TDES prompt above takes a LanguageCode
            /// enum. The two prompts expect different representations. The lowercase 'p' is again
            /// part of the exported name.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativepromptPinMasterSessionKeyWithEncryptedPAN(string languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The single bool crosses as a 4-byte value.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableBackLight(bool enable, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearDisplay(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReturnToHomeScreen(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// type passes as an integer and version as an ANSI string copy.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetFirmwareVersion(FirmwareComponentType type, string version, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The getter counterpart of nativeSetFirmwareVersion: the same enum, no version
            /// string.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetFirmwareVersion(FirmwareComponentType type, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// FirmwareChecksumType is a different enum from FirmwareComponentType, even though
            /// these two calls sit side by side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetFirmwareChecksumInfo(FirmwareChecksumType type, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// These three bools are each passed as one byte (U1), while bools elsewhere in this
            /// class go as 4-byte values. Removing the attributes changes the width the native
            /// function receives.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureBeep([MarshalAs(UnmanagedType.U1)] bool disableReadMagneticCardBeep, [MarshalAs(UnmanagedType.U1)] bool disableRemoveCardBeep, [MarshalAs(UnmanagedType.U1)] bool disableEMVStartTransactionBeep, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The option passes as its enum's underlying integer.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetApplicationSelectionFlag(ApplicationSelectionOption applicationSelectionOption, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Uses the LanguageCode enum, like the TDES PIN prompt, not a string.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeSystemLanguage(LanguageCode languageCode, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableRKIMode(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// rkmsKey is passed as a temporary ANSI copy that is freed after the call.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeTriggerRKI(string rkmsKey, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// timeout is a plain int with no unit in the signature.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCaptureKeyPress(int timeout, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// type passes as an integer of CardInsertionStatusType.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetCardInsertionStatus(CardInsertionStatusType type, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// slot is a plain int; no range is enforced on this side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EKey(int slot, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Adds keyLocationIndex to what nativeRetrieveKSN takes.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveKSNExt(int keyLocationIndex, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// transactionLogsOnly crosses as a 4-byte bool.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStartLogRecord(bool transactionLogsOnly, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Counterpart of nativeStartLogRecord, taking only the delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStopLogRecord(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStartLogRecordViaUSB(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Counterpart of nativeStartLogRecordViaUSB, with the same shape.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStopLogRecordViaUSB(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveLog(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDeleteLog(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetLog(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// From here the VAS entries take only a response delegate and no progress delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASVersion(DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only a response delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASMerchantsCount(DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only a response delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearVASMerchants(DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only a response delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASExchangedMessagesLog(DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only a response delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASErrorMessage(DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// vasMode passes as its underlying integer.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASMode(VasMode vasMode, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// merchantIndex is a plain int; no bounds check happens on this side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASDataforMerchant(int merchantIndex, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// isEnabled crosses as a 4-byte bool.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASPLSEState(bool isEnabled, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The three merchant strings are separate ANSI copies in a fixed order. Swapping
            /// merchantId and merchantURL compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeAddVASMerchant(VasMode mode, string merchantId, string merchantURL, string categoryFilter, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Combines a VasMode integer with one merchant id string.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASModeForMerchant(VasMode vasMode, string merchantId, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// path goes as an ANSI string, followed by the two usual delegates and three download
            /// delegates. All five must remain reachable while the native side may call them.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformJsonProvisioning(string path, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1, DeviceManager.onDownloadProgressCallbackDel downloadProgressCBFunction, DeviceManager.onDownloadErrorCallbackDel downloadErrorCBFunction, DeviceManager.onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            /// <summary>
            /// Same five delegates as nativePerformJsonProvisioning, but the provisioning content
            /// is passed as text instead of a path.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformJsonProvisioningString(string jsonProvisioningString, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1, DeviceManager.onDownloadProgressCallbackDel downloadProgressCBFunction, DeviceManager.onDownloadErrorCallbackDel downloadErrorCBFunction, DeviceManager.onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            /// <summary>
            /// Same signature as nativePerformJsonProvisioningString, so swapping the two at a call
            /// site compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformPartialJsonProvisioning(string jsonProvisioningString, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1, DeviceManager.onDownloadProgressCallbackDel downloadProgressCBFunction, DeviceManager.onDownloadErrorCallbackDel downloadErrorCBFunction, DeviceManager.onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            /// <summary>
            /// keyName is passed as an ANSI string copy.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSelectRsaOaepPublicKey(string keyName, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Same shape as nativeSelectRsaOaepPublicKey.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDeleteRsaOaepPublicKey(string keyName, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// keyName, keyFile and signature are three adjacent strings, so an ordering mistake is
            /// not caught at compile time.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeUpdateRsaOaepPublicKeyDynamically(string keyName, string keyFile, string signature, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEcho(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// algorithm passes as its underlying integer. keyLocator and macData are ANSI copies.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeComputeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string macData, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The bool and the two ints (encryptedPANOffset, encryptedPANLength) sit between
            /// keyLocator and macData. This ordering differs from
            /// nativeComputeMacWithMasterSessionEncryption.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeComputeMacWithMasterSessionEncryptionP106(MacAlgorithm algorithm, string keyLocator, bool isEncryptedPANIncludedInMacData, int encryptedPANOffset, int encryptedPANLength, string macData, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// mac and macInputData are adjacent strings, so swapping them compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeVerifyMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string mac, string macInputData, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes a response delegate only. The language is a string here, not the LanguageCode
            /// enum.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisplayPredefinedScreen(ScreenIndex screenIndex, string languageCode, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// pinCode is passed as an ANSI string copy, with only a response delegate.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeBluetoothPairing(PairingBluetoothMode pairingMode, string pinCode, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Eight configuration values precede the delegates. The enums cross as integers, nBin
            /// as an int and extensiveFlag as a 4-byte bool.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EECustomConfig(E2EEMode mode, int nBin, bool extensiveFlag, EncryptionPANEndType panEndEncryptionType, EncryptionType encryptionType, PaddingType paddingType, MSRFormat msrFormat, EMVFormat emvFormat, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetE2EECustomConfigToDefault(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// level is a plain int; no range is enforced on this side.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EEObfuscationLevel(int level, DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetE2EECustomConfig(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadCertificateFilesVersion(DeviceManager.onProgressCallbackDel cbFunction, DeviceManager.onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The delegates are named cbProgress and cbResponse here, but they are the same types
            /// as elsewhere.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetRKIErrorCode(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadModuleVersion(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// insertionTimeout is a plain int placed before the payment interface enum.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWaitForInsertion(int insertionTimeout, CardInsertionStatusType paymentInterface, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Has the same signature as nativePowerDownCard below.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePowerUpCard(CardInsertionStatusType paymentInterface, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// Counterpart of nativePowerUpCard.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePowerDownCard(CardInsertionStatusType paymentInterface, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// type and paymentInterface pass as integers, followed by page as a plain int.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeExchangeAPDU(APDUResponseType type, CardInsertionStatusType paymentInterface, int page, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse); 
            
            /// <summary>
            /// name is passed as an ANSI string copy.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeBackgroundImage(string name, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetSystemCounter(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadMifareUltralight(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// Four LEDMode values go in blue, yellow, green, red order, each as an integer.
            /// Swapping them compiles.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeLedControl(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryInfo(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// enable crosses as a 4-byte bool.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableiAP(bool enable, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetiAPStatus(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetiAPStatus(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
            
            /// <summary>
            /// Takes only the two delegates.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadDeviceInfo(DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);

            /// <summary>
            /// dolId passes as its enum's underlying integer.
            /// </summary>
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrievePINPadDOLData(DOLId dolId, DeviceManager.onProgressCallbackDel cbProgress, DeviceManager.onResponseCallbackDel cbResponse);
        }
    }
}

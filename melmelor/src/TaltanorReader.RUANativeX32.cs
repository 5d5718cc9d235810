/*
 * Declares the native entry points that TaltanorReader reaches through its private nested
 * RUANativeX32 class; each one is a static extern binding into RUANative_x32.dll that uses the
 * StdCall convention. The library is resolved only when a method is first called, so a missing DLL
 * or a missing export appears as an exception at that first call rather than when the class is
 * used. nativeGetDeviceCapabilities and nativeIsReady return an int, and every other binding
 * returns nothing and delivers its results through delegates. Most take a progress delegate and a
 * response delegate; the VAS, predefined-screen and pairing calls take only a response delegate;
 * firmware update uses three download delegates; JSON provisioning takes all five; and a few
 * setters and cancels take none. Strings cross as ANSI copies and arrays as bare pointers with a
 * separate count, so the managed arguments must match the native signatures in order, size and
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace melmelor
{
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        private partial class RUANativeX32
        {
            /// <summary>
            /// The outcome of this call arrives only through the two delegates. The marshaler gives
            /// the native side a function pointer that stays valid only while the delegate object
            /// is alive. If the native layer calls back after this method returns, the caller must
            /// keep both delegates referenced, for example in a field, until the response arrives,
            /// or the garbage collector may reclaim them first.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGenerateBeep(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The colour components are passed positionally in green, red, blue order, not red,
            /// green, blue. All three are plain ints, so swapped arguments compile without
            /// complaint and show up only as a wrong colour.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeBackgroundColor(int greenColor, int redColor, int blueColor, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// This is one of only two bindings that return a value. The int comes back
            /// synchronously, in addition to whatever arrives through the callbacks. Its meaning is
            /// defined by the native library, not by anything declared here.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeGetDeviceCapabilities(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The command string is converted to a null-terminated ANSI copy that the marshaler
            /// frees when the call returns, so native code that needs the text later has to copy
            /// it. An embedded null character ends the string early on the native side. Characters
            /// outside the system code page may be replaced during conversion.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSendRawCommand([MarshalAs(UnmanagedType.LPStr)]string command, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Takes no input beyond the delegate pair and returns nothing, so whether the list was
            /// cleared is known only from the response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearAIDSList(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearPublicKeys(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The IntPtr array is marshaled as a pointer to its first element and carries no
            /// length of its own, so AIDListSize must equal the number of valid entries; a larger
            /// value would make the native side read past the array. The [In] attribute means
            /// nothing is copied back. Only the pointers themselves are copied, so each must refer
            /// to unmanaged memory that the caller allocated and still holds when the call runs.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitAIDList([In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Uses the same array-and-count contract as nativeSubmitAIDList, so the same rules
            /// apply: the count must match, and the pointed-to memory must still be allocated.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitContactlessAIDList([In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Same pointer-array contract again. What each entry points to is defined by the
            /// native function, not by the managed signature, so the compiler cannot check it.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitAIDWithTLVDataList([In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// A single key is passed as a raw pointer, which the marshaler neither pins nor frees.
            /// The caller must allocate or pin the key, keep it valid for at least the duration of
            /// the call, and release it afterwards.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSubmitPublicKey(IntPtr key, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The Parameter elements are marshaled according to Parameter's own declaration, so
            /// that type must match the native element layout field for field. parameterListSize
            /// must equal the number of elements actually passed, because the native side receives
            /// only a pointer.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetAmountDOL([In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Shares the Parameter-array contract of nativeSetAmountDOL. The five setters here
            /// differ only in which native entry point they target, so the compiler cannot catch a
            /// list sent to the wrong one.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetContactlessOnlineDOL([In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetOnlineDOL([In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetResponseDOL([In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Contact and contactless lists go through separate entry points for both the online
            /// and the response lists, so configuring one interface leaves the other's list as it
            /// was sent.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetContactlessResponseDOL([In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The Expected setters take no delegates and return nothing, so the binding gives the
            /// managed side no way to observe whether the native side accepted the list.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedAmountDOL([In] Parameter[] parameterList, int parameterListSize);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedOnlineDOL([In] Parameter[] parameterList, int parameterListSize);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedContactlessOnlineDOL([In] Parameter[] parameterList, int parameterListSize);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedResponseDOL([In] Parameter[] parameterList, int parameterListSize);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedContactlessResponseDOL([In] Parameter[] parameterList, int parameterListSize);
            /// <summary>
            /// Takes the expected lists as one JSON text marshaled as ANSI. Unlike the
            /// Parameter-array setters above, it has no size argument, because the null terminator
            /// marks the end of the text.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetExpectedDOL([MarshalAs(UnmanagedType.LPStr)]string jsonData);

            /// <summary>
            /// Takes an array of pointers plus a count and follows the same rules as the AID
            /// submissions: the count must equal the number of valid entries, and the memory behind
            /// each pointer must stay allocated until the call returns.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSendCommand([In] IntPtr[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Thirteen settings are passed positionally: eleven booleans, then an int, then one
            /// more boolean. Because adjacent booleans share a type, a reordered argument compiles
            /// without error. These bools have no MarshalAs attribute, so each goes out as a 4-byte
            /// Win32 BOOL.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported, bool enableCryptogram17, bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip, bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, bool disableIssuerScript, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Takes no arguments beyond the delegates, like its counterpart
            /// nativeDisableContactless below, so the change of state is confirmed only through the
            /// response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableContactless(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisableContactless(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// merchantLanguageCode has no MarshalAs attribute, but the default DllImport charset
            /// marshals it as a null-terminated ANSI string, the same as the explicit LPStr
            /// parameters elsewhere. The two byte options go out as single bytes and the two
            /// booleans as 4-byte BOOLs. cardHolderLanguageList is sent as a bare pointer, and the
            /// marshaler attaches no length to it.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode, byte pinPadOptions, byte backLightControl, bool extendedMode, int numberLanguage, bool cardHolderLanguageMenu, [In] IntPtr[] cardHolderLanguageList, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// LanguageCode and PinByPassOption cross according to their own type declarations, so
            /// those declarations must match what the native function expects. Each of the four
            /// strings goes out as a temporary ANSI copy, and a null string arrives as a null
            /// pointer.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(LanguageCode languageCode,
                string pinBlockFormat,
                string keyLocator, string cardLast4Digits,
                string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Unlike the previous prompt, this one has no cardLast4Digits argument, while the
            /// remaining parameters keep their relative order. Moving a call between the two
            /// prompts therefore means dropping one string argument, not just renaming the method.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePromptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode,
                string pinBlockFormat,
                string keyLocator, string macData,
                bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The version data comes back only through the response delegate; nativeReadVersionExt
            /// below uses the same delegate pair for its extended form.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadVersion(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadVersionExt(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Takes no delegates and returns nothing, so this binding gives no direct confirmation
            /// that the cancellation took effect.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCancelLastCommand();
            /// <summary>
            /// The timeout is a plain int whose unit is set by the native library.
            /// nativeWaitForCardRemoval states milliseconds in its parameter name, but this method
            /// does not, so a value should not be assumed to carry over between them.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetCommandTimeout(int timeout);
            /// <summary>
            /// This is the form without arguments; nativeRetrieveKSNExt further down takes a key
            /// location index for the same kind of request.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveKSN(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadKeyMapInfo(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetDevice(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Uses the same raw-pointer convention as nativeSubmitPublicKey, so the key memory
            /// follows the same rule: allocate it, keep it valid through the call, then release it.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRevokePublicKey(IntPtr key, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Takes seven positional arguments before the delegates: an int length, a KeyUsage
            /// value, and five strings converted to ANSI. The five strings share one type, so, for
            /// example, swapping the session key locator and the master key locator compiles
            /// silently.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeLoadSessionKey(int keyLength, KeyUsage keyUsage,
                string sessionKeyLocator,
                string masterKeyLocator,
                string encryptedKey,
                string checkValue,
                string id, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Keyed entry has four entry points: plain and OnGuard, each with and without a
            /// KeyedData argument. All of them return the collected data only through the response
            /// callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardData(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// KeyedData is passed by value as its own declaration dictates. If it is a class
            /// rather than a struct, the marshaler sends a pointer instead of an inline copy, which
            /// changes what the native function receives.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataWithKeyedData(KeyedData keyedData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataOnGuard(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectKeyedCardDataOnGuardWithKeyedData(KeyedData keyedData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// This is a prompt with no input, so the entered value is available only through the
            /// response callback; nativeCollectTipAmount below follows the same pattern.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectZipCode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCollectTipAmount(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The time unit is defined by the native side. Like nativeShutDownModeTimeCommand
            /// below, this method takes a single int before the delegate pair.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnergySaverModeTimeCommand(int time, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeShutDownModeTimeCommand(int time, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// row and column are adjacent ints, so swapping them compiles. text is converted with
            /// the system ANSI code page before it reaches native code, so characters that code
            /// page lacks may already have been replaced before charset is applied on the device.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWriteText(int row, int column, DisplayTextCharset charset,
                string text, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// menuOptions goes out as an array of char pointers, and each element is a separate
            /// ANSI copy. SizeParamIndex = 3 names the zero-based fourth parameter, size. For an
            /// in-only array like this one, the marshaler sends menuOptions.Length entries, so size
            /// should equal that length. Inserting a parameter before size would point the index at
            /// the wrong argument.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeShowMenuOptions(
                string menuTitle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)] string[] menuOptions, DisplayTextCharset charset, int size,
                onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Uses the ordinary progress and response delegates, whereas nativeUpdateFirmware
            /// below reports through three download delegates instead.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableFirmwareUpdateMode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Reports through progress, error and completion delegates and has no response
            /// delegate, so completion or failure is known only from those three. Each one must
            /// stay referenced for as long as the native side may still call it. The two bools go
            /// out as 4-byte BOOLs.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeUpdateFirmware(
                [MarshalAs(UnmanagedType.LPStr)]string filePath, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction,
                onDownloadCompleteCallbackDel downloadCompleteCBFunction, bool bSmartUpdate, [MarshalAs(UnmanagedType.LPStr)] string readerVersionInfo, bool bRepackageOnly);
            /// <summary>
            /// Takes no delegates and returns nothing, so this binding gives no direct confirmation
            /// that the update was cancelled.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCancelFirmwareUpdate();
            /// <summary>
            /// Returns an int rather than a bool, so the caller receives the raw native value. With
            /// no delegates involved, this is one of the few calls whose answer comes back
            /// synchronously.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeIsReady();
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetDeviceStatistics(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// The parameter name gives the timeout in milliseconds, so thirty seconds would be
            /// 30000. paymentInterface crosses according to the declaration of
            /// CardInsertionStatusType.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWaitForCardRemoval(int timeInMilliSec, CardInsertionStatusType paymentInterface, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Here languageCode is an ANSI string, unlike the LanguageCode type that the TDES
            /// prompts take, so a language value cannot be shared between the two families without
            /// converting it.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativepromptPinMasterSessionKeyWithEncryptedPAN(  [MarshalAs(UnmanagedType.LPStr)]string languageCode,
                string pinBlockFormat,
                string keyLocator, string cardLast4Digits,
                bool clearOnlyLastDigitEntered, int interDigitTimeout, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The bool has no MarshalAs attribute, so it crosses as a 4-byte BOOL;
            /// nativeConfigureBeep is the only binding in this class that sends 1-byte booleans.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableBackLight(bool enable, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearDisplay(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReturnToHomeScreen(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The setter and getter address a component through FirmwareComponentType, and only
            /// the setter carries a version string, marshaled as ANSI.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetFirmwareVersion(FirmwareComponentType type, [MarshalAs(UnmanagedType.LPStr)]string version, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetFirmwareVersion(FirmwareComponentType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetFirmwareChecksumInfo(FirmwareChecksumType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// MarshalAs(U1) sends these three flags as single bytes, unlike every other bool in
            /// this class. Removing the attribute would change the argument size the native
            /// function reads, so the attribute and the native signature have to change together.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeConfigureBeep([MarshalAs(UnmanagedType.U1)] bool disableReadMagneticCardBeep, [MarshalAs(UnmanagedType.U1)] bool disableRemoveCardBeep, [MarshalAs(UnmanagedType.U1)] bool disableEMVStartTransactionBeep,
                onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// ApplicationSelectionOption crosses according to its own declaration, which must
            /// agree with the value the native function expects.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetApplicationSelectionFlag(ApplicationSelectionOption applicationSelectionOption, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes the same LanguageCode type as the TDES PIN prompts, not the string form used
            /// by nativepromptPinMasterSessionKeyWithEncryptedPAN.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeSystemLanguage(
            LanguageCode languageCode,
            onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableRKIMode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// rkmsKey is sent as an ANSI copy that is freed after the call, so native code that
            /// keeps the key must copy it.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeTriggerRKI([MarshalAs(UnmanagedType.LPStr)]string rkmsKey, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The timeout unit is defined by the native side; the key pressed is reported only
            /// through the response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeCaptureKeyPress(int timeout, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetCardInsertionStatus(CardInsertionStatusType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EKey(int slot, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Extends nativeRetrieveKSN with a key location index; the range of valid indexes is
            /// set by the native library.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveKSNExt(int keyLocationIndex, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Start and stop come in two pairs, a plain pair and a ViaUSB pair, and only the plain
            /// start takes the transactionLogsOnly flag, which crosses as a 4-byte BOOL.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStartLogRecord(bool transactionLogsOnly, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStopLogRecord(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStartLogRecordViaUSB(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeStopLogRecordViaUSB(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Retrieve, delete and reset each take only the delegate pair, so the log content or
            /// the result of the operation arrives through the response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrieveLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDeleteLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetLog(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// From here through nativeEnableVASModeForMerchant, the VAS bindings take only a
            /// response delegate and no progress delegate, so a handler written for the
            /// two-delegate commands has nothing to attach its progress half to.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASVersion(onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASMerchantsCount(onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeClearVASMerchants(onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASExchangedMessagesLog(onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASErrorMessage(onResponseCallbackDel cbFunction1);
            /// <summary>
            /// VasMode crosses according to its own declaration; nativeEnableVASModeForMerchant
            /// below adds a merchant id to the same kind of request.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASMode(VasMode vasMode, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetVASDataforMerchant(int merchantIndex, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASPLSEState(bool isEnabled, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Three ANSI strings follow the mode and share one type, so merchantId, merchantURL
            /// and categoryFilter must be given in exactly this order; swapping any two compiles.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeAddVASMerchant(VasMode mode,
                                                        [MarshalAs(UnmanagedType.LPStr)]string merchantId,
                                                        [MarshalAs(UnmanagedType.LPStr)]string merchantURL,
                                                        [MarshalAs(UnmanagedType.LPStr)]string categoryFilter,
                                                        onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableVASModeForMerchant(VasMode vasMode,
                [MarshalAs(UnmanagedType.LPStr)]string merchantId, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes all five delegate kinds, combining command progress and response with download
            /// progress, error and completion, and all five must stay referenced while the native
            /// side may call them. path has no MarshalAs attribute and goes out as ANSI under the
            /// default charset.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformJsonProvisioning(
                string path, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1,
                onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction,onDownloadCompleteCallbackDel downloadCompleteCBFunction);
            /// <summary>
            /// Uses the same delegate order as the path-based form but passes the JSON text itself.
            /// nativePerformPartialJsonProvisioning below has an identical signature, so only the
            /// entry point separates a full load from a partial one.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformJsonProvisioningString(
                string jsonProvisioningString, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1,
                onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePerformPartialJsonProvisioning(
                string jsonProvisioningString, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1,
                onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction,onDownloadCompleteCallbackDel downloadCompleteCBFunction);
            /// <summary>
            /// keyName is sent as an explicit LPStr, and nativeDeleteRsaOaepPublicKey below takes
            /// the same single-string form.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSelectRsaOaepPublicKey([MarshalAs(UnmanagedType.LPStr)]string keyName, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDeleteRsaOaepPublicKey([MarshalAs(UnmanagedType.LPStr)]string keyName, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);
            /// <summary>
            /// Takes three ANSI strings in name, file, signature order. Because they share one
            /// type, this order is the whole contract with the native side.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeUpdateRsaOaepPublicKeyDynamically([MarshalAs(UnmanagedType.LPStr)]string keyName,
                [MarshalAs(UnmanagedType.LPStr)]string keyFile, [MarshalAs(UnmanagedType.LPStr)]string signature,
                onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEcho(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// MacAlgorithm crosses according to its own declaration, and keyLocator and macData go
            /// out as ANSI strings. An embedded null character in macData ends the input early on
            /// the native side, so binary input has to be encoded as text first.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeComputeMacWithMasterSessionEncryption(MacAlgorithm algorithm, [MarshalAs(UnmanagedType.LPStr)]string keyLocator, [MarshalAs(UnmanagedType.LPStr)]string macData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Adds a flag plus an offset and a length for an encrypted PAN inside macData. These
            /// are plain ints that the marshaler does not check against the string, so keeping them
            /// within macData is up to the caller.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeComputeMacWithMasterSessionEncryptionP106(MacAlgorithm algorithm, [MarshalAs(UnmanagedType.LPStr)]string keyLocator, bool isEncryptedPANIncludedInMacData, int encryptedPANOffset, int encryptedPANLength, [MarshalAs(UnmanagedType.LPStr)]string macData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// mac and macInputData are both ANSI strings placed side by side, so passing them in
            /// swapped order compiles without error.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeVerifyMacWithMasterSessionEncryption(MacAlgorithm algorithm, [MarshalAs(UnmanagedType.LPStr)]string keyLocator, [MarshalAs(UnmanagedType.LPStr)]string mac, [MarshalAs(UnmanagedType.LPStr)]string macInputData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Takes only a response delegate. languageCode is a string here, not the LanguageCode
            /// type used by nativeChangeSystemLanguage.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisplayPredefinedScreen(ScreenIndex screenIndex, [MarshalAs(UnmanagedType.LPStr)]string languageCode, onResponseCallbackDel cbResponse);

            /// <summary>
            /// pinCode is sent as ANSI text, a null value arrives as a null pointer, and only the
            /// response delegate reports the outcome.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeBluetoothPairing(PairingBluetoothMode pairingMode,
                [MarshalAs(UnmanagedType.LPStr)]string pinCode,
                onResponseCallbackDel cbFunction1);

            /// <summary>
            /// Eight configuration values precede the delegates: an int, a bool sent as a 4-byte
            /// BOOL, and six typed values that each marshal as their own declarations dictate.
            /// nativeResetE2EECustomConfigToDefault below takes no settings and only the delegate
            /// pair.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EECustomConfig(E2EEMode mode, int nBin, bool extensiveFlag, EncryptionPANEndType panEndEncryptionType,
                EncryptionType encryptionType, PaddingType paddingType, MSRFormat msrFormat, EMVFormat emvFormat, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetE2EECustomConfigToDefault(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// level is a plain int; its valid range is decided by the native side and is not
            /// checked by this binding.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetE2EEObfuscationLevel(int level, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetE2EECustomConfig(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadCertificateFilesVersion(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            /// <summary>
            /// The delegates are named cbProgress and cbResponse from here on, but they have the
            /// same types and order as the cbFunction pair above.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetRKIErrorCode(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadModuleVersion(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// The unit of insertionTimeout is not stated, unlike timeInMilliSec in
            /// nativeWaitForCardRemoval.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeWaitForInsertion(int insertionTimeout, CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// Power up and nativePowerDownCard below both take only the interface and the delegate
            /// pair, so the card's response is delivered through the response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePowerUpCard(CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativePowerDownCard(CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// No APDU bytes are sent here: only a response type, an interface and an int page, so
            /// any exchanged data comes back through the response delegate.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeExchangeAPDU(APDUResponseType type, CardInsertionStatusType paymentInterface, int page, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeChangeBackgroundImage([MarshalAs(UnmanagedType.LPStr)]string name, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetSystemCounter(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadMifareUltralight(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// Takes four LEDMode values in blue, yellow, green, red order. All four share one
            /// type, so a misordered pair compiles.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeLedControl(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryInfo(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// enable crosses as a 4-byte BOOL; nativeResetiAPStatus and nativeGetiAPStatus below
            /// take only the delegate pair.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableiAP(bool enable, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeResetiAPStatus(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetiAPStatus(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeReadDeviceInfo(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);

            /// <summary>
            /// DOLId chooses which list is requested and crosses according to its own declaration;
            /// the list data arrives through the response callback.
            /// </summary>
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeRetrievePINPadDOLData(DOLId dolId, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse);
        }
    }
}

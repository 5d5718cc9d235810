/*
 * Routes each of the reader's native operations to one of two static binding classes, RUANativeX64
 * or RUANativeX32, picked per call by Environment.Is64BitProcess. Every method is protected and
 * static, keeps no state, and passes its arguments through unchanged and in the same order. Only
 * nativeGetDeviceCapabilities and nativeIsReady return a value, an int taken straight from the
 * binding. Most methods take a progress delegate and a response delegate, so results reach the
 * caller through those callbacks rather than through a return value. Process bitness cannot change
 * while the process runs, so every call in one run reaches the same binding class.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using static melmelor.TaltanorReader;

namespace melmelor
{
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {

        //transaction
        protected static void nativeSubmitAIDList([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            // The bitness check runs again in each method instead of being cached. Its result is
            // fixed for the life of the process, so a 64-bit process takes the X64 branch on every
            // call.
            if (Environment.Is64BitProcess)
            {
                // The pointer array and AIDListSize are passed on untouched. Nothing here checks
                // that the count matches AIDList.Length, so a count of 3 with a 2-element array
                // goes to the binding exactly as given.
                RUANativeX64.nativeSubmitAIDList(AIDList, AIDListSize, cbFunction, cbFunction1);
            }
            else
            { RUANativeX32.nativeSubmitAIDList(AIDList, AIDListSize, cbFunction, cbFunction1); }
        }

        /// <summary>
        /// This has the same shape as nativeSubmitAIDList but reaches the contactless entry point.
        /// SizeParamIndex = 1 names AIDListSize, the second parameter counted from zero.
        /// </summary>
        protected static void nativeSubmitContactlessAIDList([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSubmitContactlessAIDList(AIDList, AIDListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSubmitContactlessAIDList(AIDList, AIDListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This takes the same pointer array and count as the other AID submitters. What each
        /// IntPtr points to is set up by the caller and is not read or freed here, so that memory
        /// must stay valid for as long as the binding may use it.
        /// </summary>
        protected static void nativeSubmitAIDWithTLVDataList([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] IntPtr[] AIDList, int AIDListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSubmitAIDWithTLVDataList(AIDList, AIDListSize, cbFunction, cbFunction1);
            }
            else
            { RUANativeX32.nativeSubmitAIDWithTLVDataList(AIDList, AIDListSize, cbFunction, cbFunction1); }
        }

        /// <summary>
        /// The single key pointer is passed as received. This method neither builds nor releases
        /// the memory behind it, so allocation and freeing stay with the caller.
        /// </summary>
        protected static void nativeSubmitPublicKey(IntPtr key, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSubmitPublicKey(key, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSubmitPublicKey(key, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The DOL setters from here down take a Parameter array with its length as the second
        /// argument. The array is passed on with no validation here, and an empty array with a size
        /// of 0 is forwarded the same way.
        /// </summary>
        protected static void nativeSetAmountDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetAmountDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetAmountDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the contactless online variant of the DOL setters. Like the others, it relies on
        /// parameterListSize agreeing with the array, because the count is not computed from
        /// parameterList.Length.
        /// </summary>
        protected static void nativeSetContactlessOnlineDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetContactlessOnlineDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetContactlessOnlineDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This online DOL setter takes the same pair of arguments and the same two callbacks as
        /// nativeSetAmountDOL; only the binding method it reaches differs.
        /// </summary>
        protected static void nativeSetOnlineDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetOnlineDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetOnlineDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This response DOL setter is forwarded the same way. The progress callback and the
        /// response callback are passed in that order, matching the order the binding call lists
        /// them.
        /// </summary>
        protected static void nativeSetResponseDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetResponseDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetResponseDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the contactless counterpart of nativeSetResponseDOL, with the same contract that
        /// the array and its count must agree.
        /// </summary>
        protected static void nativeSetContactlessResponseDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetContactlessResponseDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetContactlessResponseDOL(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The Expected DOL setters take no callbacks, so nothing in them reports an outcome back.
        /// Each returns as soon as the binding call returns.
        /// </summary>
        protected static void nativeSetExpectedAmountDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedAmountDOL(parameterList, parameterListSize);
            }
            else
            {
                RUANativeX32.nativeSetExpectedAmountDOL(parameterList, parameterListSize);
            }
        }


        /// <summary>
        /// This expected online DOL setter has no callback parameters and no return value, like the
        /// other Expected methods.
        /// </summary>
        protected static void nativeSetExpectedOnlineDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedOnlineDOL(parameterList, parameterListSize);
            }
            else
            {
                RUANativeX32.nativeSetExpectedOnlineDOL(parameterList, parameterListSize);
            }
        }

        /// <summary>
        /// This is the contactless variant of nativeSetExpectedOnlineDOL, forwarded with the same
        /// array and count.
        /// </summary>
        protected static void nativeSetExpectedContactlessOnlineDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedContactlessOnlineDOL(parameterList, parameterListSize);
            }
            else
            {
                RUANativeX32.nativeSetExpectedContactlessOnlineDOL(parameterList, parameterListSize);
            }
        }

        /// <summary>
        /// This expected response DOL setter has the same callback-free form as the other Expected
        /// setters.
        /// </summary>
        protected static void nativeSetExpectedResponseDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedResponseDOL(parameterList, parameterListSize);
            }
            else
            {
                RUANativeX32.nativeSetExpectedResponseDOL(parameterList, parameterListSize);
            }
        }

        /// <summary>
        /// This is the contactless variant of nativeSetExpectedResponseDOL, with the same array and
        /// count contract.
        /// </summary>
        protected static void nativeSetExpectedContactlessResponseDOL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] Parameter[] parameterList, int parameterListSize)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedContactlessResponseDOL(parameterList, parameterListSize);
            }
            else
            {
                RUANativeX32.nativeSetExpectedContactlessResponseDOL(parameterList, parameterListSize);
            }
        }

        /// <summary>
        /// Unlike the array-based Expected setters, this one takes a single string. Nothing here
        /// builds, parses or checks jsonData, so a null or empty string is forwarded as is.
        /// </summary>
        protected static void nativeSetExpectedDOL(String jsonData)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetExpectedDOL(jsonData);
            }
            else
            {
                RUANativeX32.nativeSetExpectedDOL(jsonData);
            }
        }

        /// <summary>
        /// This takes an IntPtr array plus a count, like the AID submitters, rather than a
        /// Parameter array. The count is again the second parameter, the one SizeParamIndex = 1
        /// refers to.
        /// </summary>
        protected static void nativeSendCommand([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)][In] IntPtr[] parameterList, int parameterListSize, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSendCommand(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSendCommand(parameterList, parameterListSize, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// Twelve bool values and one int, contactlessOutcomeDisplayTime, are forwarded by
        /// position. Because most are bools, swapping two of them at a call site still compiles, so
        /// callers must match this signature's order exactly.
        /// </summary>
        protected static void nativeConfigureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported, bool enableCryptogram17, bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip, bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, bool disableIssuerScript, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeConfigureContactlessTransactionsOptions(isCVMSupported, isAMEXSupported, enableCryptogram17, enableOnlineCryptogram, enableOnline, enableMagStripe, enableMagChip, enableQVSDC, enableMSD, isDPASEmvSupported, isDPASMsrSupported, contactlessOutcomeDisplayTime, disableIssuerScript, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeConfigureContactlessTransactionsOptions(isCVMSupported, isAMEXSupported, enableCryptogram17, enableOnlineCryptogram, enableOnline, enableMagStripe, enableMagChip, enableQVSDC, enableMSD, isDPASEmvSupported, isDPASMsrSupported, contactlessOutcomeDisplayTime, disableIssuerScript, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This takes only the two callbacks and pairs with nativeDisableContactless. Neither
        /// method records here whether contactless is on.
        /// </summary>
        protected static void nativeEnableContactless(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnableContactless(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableContactless(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the counterpart of nativeEnableContactless and takes the same callback pair.
        /// </summary>
        protected static void nativeDisableContactless(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeDisableContactless(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeDisableContactless(cbFunction, cbFunction1);
            }
        }


        /// <summary>
        /// Scalar settings and a pointer array of card holder languages are passed on together as
        /// received. None of the values are range-checked here, so a negative cardInsertionTimeout
        /// reaches the binding unchanged.
        /// </summary>
        protected static void nativeConfigureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode, Byte pinPadOptions, Byte backLightControl, bool extendedMode, int numberLanguage, bool cardHolderLanguageMenu, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)][In] IntPtr[] cardHolderLanguageList, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeConfigureUserInterfaceOptions(cardInsertionTimeout, merchantLanguageCode, pinPadOptions, backLightControl, extendedMode, numberLanguage, cardHolderLanguageMenu, cardHolderLanguageList, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeConfigureUserInterfaceOptions(cardInsertionTimeout, merchantLanguageCode, pinPadOptions, backLightControl, extendedMode, numberLanguage, cardHolderLanguageMenu, cardHolderLanguageList, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// All ten arguments, including the PinByPassOption and the last-four-digits string, go to
        /// the binding in declaration order. The method reads none of them, so any format rule on
        /// pinBlockFormat or keyLocator is left to the binding.
        /// </summary>
        protected static void nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This differs from nativepromptPinTDESBlockWithEncryptedPANwithPinByPass only by having
        /// no cardLast4Digits argument. The remaining values keep the same relative order.
        /// </summary>
        protected static void nativePromptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativePromptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat, keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativePromptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat, keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, cbFunction, cbFunction1);
            }
        }


        /// <summary>
        /// The version read takes no input beyond the callbacks. Because the method returns void,
        /// any result arrives through them.
        /// </summary>
        protected static void nativeReadVersion(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadVersion(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeReadVersion(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The extended version read has the same callback-only form as nativeReadVersion.
        /// </summary>
        protected static void nativeReadVersionExt(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadVersionExt(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeReadVersionExt(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is one of the few calls with no callbacks. It returns when the binding call
        /// returns, and does no waiting of its own for an earlier command.
        /// </summary>
        protected static void nativeCancelLastCommand()
        {

            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCancelLastCommand();
            }
            else
            { RUANativeX32.nativeCancelLastCommand(); }
        }

        /// <summary>
        /// The timeout is passed on with no unit conversion or range check. A value of 0 or below
        /// reaches the binding as given.
        /// </summary>
        protected static void nativeSetCommandTimeout(int timeout)
        {

            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetCommandTimeout(timeout);
            }
            else
            {
                RUANativeX32.nativeSetCommandTimeout(timeout);
            }

        }

        /// <summary>
        /// KSN retrieval takes only the callback pair; its result is not returned from this method.
        /// </summary>
        protected static void nativeRetrieveKSN(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeRetrieveKSN(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeRetrieveKSN(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This has the same callback-only form as nativeRetrieveKSN.
        /// </summary>
        protected static void nativeReadKeyMapInfo(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadKeyMapInfo(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeReadKeyMapInfo(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The reset request is forwarded with the callback pair. This class holds no state of its
        /// own that a reset would need to clear.
        /// </summary>
        protected static void nativeResetDevice(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeResetDevice(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeResetDevice(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This takes the same kind of key pointer as nativeSubmitPublicKey, and ownership of that
        /// memory likewise stays with the caller.
        /// </summary>
        protected static void nativeRevokePublicKey(IntPtr key, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeRevokePublicKey(key, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeRevokePublicKey(key, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// Seven key values come before the two callbacks: keyLength is an int, keyUsage is an
        /// enum, and the other five are strings. Those five strings can be swapped at a call site
        /// without a compile error, so they must follow this order.
        /// </summary>
        protected static void nativeLoadSessionKey(int keyLength, KeyUsage keyUsage, string sessionKeyLocator, string masterKeyLocator, string encryptedKey, string checkValue, string id, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeLoadSessionKey(keyLength, keyUsage, sessionKeyLocator, masterKeyLocator, encryptedKey, checkValue, id, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeLoadSessionKey(keyLength, keyUsage, sessionKeyLocator, masterKeyLocator, encryptedKey, checkValue, id, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the first of four keyed-card-data entry points. It takes no KeyedData, only the
        /// callbacks.
        /// </summary>
        protected static void nativeCollectKeyedCardData(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectKeyedCardData(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectKeyedCardData(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This matches nativeCollectKeyedCardData but also passes a KeyedData value ahead of the
        /// callbacks.
        /// </summary>
        protected static void nativeCollectKeyedCardDataWithKeyedData(KeyedData keyedData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectKeyedCardDataWithKeyedData(keyedData, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectKeyedCardDataWithKeyedData(keyedData, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the OnGuard variant without KeyedData; it takes only the callback pair.
        /// </summary>
        protected static void nativeCollectKeyedCardDataOnGuard(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectKeyedCardDataOnGuard(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectKeyedCardDataOnGuard(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is the OnGuard variant that also forwards a KeyedData value before the callbacks.
        /// </summary>
        protected static void nativeCollectKeyedCardDataOnGuardWithKeyedData(KeyedData keyedData, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectKeyedCardDataOnGuardWithKeyedData(keyedData, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectKeyedCardDataOnGuardWithKeyedData(keyedData, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This callback-only prompt has the same form as nativeCollectTipAmount.
        /// </summary>
        protected static void nativeCollectZipCode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectZipCode(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectZipCode(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is callback-only, like nativeCollectZipCode, so the collected value arrives only
        /// through the callbacks.
        /// </summary>
        protected static void nativeCollectTipAmount(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCollectTipAmount(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeCollectTipAmount(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The time value is forwarded with no unit conversion here. Whatever scale the binding
        /// expects must already be applied by the caller.
        /// </summary>
        protected static void nativeEnergySaverModeTimeCommand(int time, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnergySaverModeTimeCommand(time, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnergySaverModeTimeCommand(time, cbFunction, cbFunction1);
            }
        }


        /// <summary>
        /// This has the same shape as nativeEnergySaverModeTimeCommand but reaches the shutdown
        /// entry point, again with the time value unconverted.
        /// </summary>
        protected static void nativeShutDownModeTimeCommand(int time, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeShutDownModeTimeCommand(time, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeShutDownModeTimeCommand(time, cbFunction, cbFunction1);
            }
        }


        /// <summary>
        /// This callback-only request passes nothing but the two delegates.
        /// </summary>
        protected static void nativeGenerateBeep(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGenerateBeep(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGenerateBeep(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The colour components are taken in green, red, blue order, not red, green, blue, and
        /// forwarded in that same order. No clamping is done, so a value such as 300 or -1 reaches
        /// the binding unchanged.
        /// </summary>
        protected static void nativeChangeBackgroundColor(int greenColor, int redColor, int blueColor, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {

            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeChangeBackgroundColor(greenColor, redColor, blueColor, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeChangeBackgroundColor(greenColor, redColor, blueColor, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This returns the binding's int result unchanged, alongside the callbacks. Both branches
        /// feed the same variable, with no conversion between them.
        /// </summary>
        protected static int nativeGetDeviceCapabilities(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            // The variable is declared without a value. Each branch assigns it, which satisfies
            // the compiler's definite-assignment rule before the return.
            int ptr;

            if (Environment.Is64BitProcess)
            {
                ptr = RUANativeX64.nativeGetDeviceCapabilities(cbFunction, cbFunction1);
            }
            else
            {
                ptr = RUANativeX32.nativeGetDeviceCapabilities(cbFunction, cbFunction1);
            }
            return ptr;
        }

        //direct command
        protected static void nativeSendRawCommand(String command, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            // The command string goes to the binding exactly as given. Nothing here formats it,
            // validates it or checks it for null.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSendRawCommand(command, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSendRawCommand(command, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This callback-only call clears the AID list through the binding. This class keeps no
        /// list of its own to update.
        /// </summary>
        protected static void nativeClearAIDSList(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeClearAIDSList(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeClearAIDSList(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This callback-only clear of public keys sits alongside nativeSubmitPublicKey and
        /// nativeRevokePublicKey, which take the key pointers.
        /// </summary>
        protected static void nativeClearPublicKeys(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeClearPublicKeys(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeClearPublicKeys(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// Unlike the rest, this takes three download callbacks (progress, error and complete)
        /// instead of the progress and response pair. filePath, the callbacks, the two flags and
        /// readerVersionInfo are passed in declaration order.
        /// </summary>
        protected static void nativeUpdateFirmware(String filePath, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction, bool bSmartUpdate, String readerVersionInfo, bool bRepackageOnly)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeUpdateFirmware(filePath, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction, bSmartUpdate, readerVersionInfo, bRepackageOnly);
            }
            else
            {
                RUANativeX32.nativeUpdateFirmware(filePath, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction, bSmartUpdate, readerVersionInfo, bRepackageOnly);
            }
        }



        /// <summary>
        /// This is a separate call from nativeUpdateFirmware. This class enforces no order between
        /// the two, so any required sequence is left to the caller.
        /// </summary>
        protected static void nativeEnableFirmwareUpdateMode(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnableFirmwareUpdateMode(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableFirmwareUpdateMode(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// The menu options are passed as a string array. size is forwarded separately and is not
        /// derived from the array here, so keep it consistent with the option count.
        /// </summary>
        protected static void nativeShowMenuOptions(String menuTitle, [In] string[] menuOptions, DisplayTextCharset charset, int size, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {

            // charset and size sit between the options array and the callbacks, and both branches
            // pass them in that position.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeShowMenuOptions(menuTitle, menuOptions, charset, size, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeShowMenuOptions(menuTitle, menuOptions, charset, size, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// row and column come before charset and text. None of them are checked here, so an
        /// out-of-range position reaches the binding as given.
        /// </summary>
        protected static void nativeWriteText(int row, int column, DisplayTextCharset charset, String text, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {

            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeWriteText(row, column, charset, text, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeWriteText(row, column, charset, text, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This has no callbacks and no return value, so the method itself gives no sign of whether
        /// an update was running.
        /// </summary>
        protected static void nativeCancelFirmwareUpdate()
        {

            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeCancelFirmwareUpdate();
            }
            else
            {
                RUANativeX32.nativeCancelFirmwareUpdate();
            }
        }

        /// <summary>
        /// This returns the binding's int directly, without mapping it to a bool or any other type.
        /// </summary>
        protected static int nativeIsReady()
        {
            // This follows the same definite-assignment pattern as nativeGetDeviceCapabilities:
            // each branch sets the value before it is returned.
            int ptr;


            if (Environment.Is64BitProcess)
            {
                ptr = RUANativeX64.nativeIsReady();
            }
            else
            {
                ptr = RUANativeX32.nativeIsReady();
            }
            return ptr;
        }

        /// <summary>
        /// Because the method returns void, the statistics can only arrive through the callbacks.
        /// </summary>
        protected static void nativeGetDeviceStatistics(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetDeviceStatistics(cbFunction, cbFunction1);

            }

            else
            {
                RUANativeX32.nativeGetDeviceStatistics(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// timeInMilliSec is passed without conversion, so 5000 stays 5000. paymentInterface is
        /// forwarded as the enum value received.
        /// </summary>
        protected static void nativeWaitForCardRemoval(int timeInMilliSec, CardInsertionStatusType paymentInterface, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeWaitForCardRemoval(timeInMilliSec, paymentInterface, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeWaitForCardRemoval(timeInMilliSec, paymentInterface, cbFunction, cbFunction1);
            }
        }


        /// <summary>
        /// Unlike the TDES prompt methods, languageCode here is a string rather than a LanguageCode
        /// value, and there is no macData or bypass option. The six values keep their declared
        /// order.
        /// </summary>
        protected static void nativepromptPinMasterSessionKeyWithEncryptedPAN(String languageCode, String pinBlockFormat, String keyLocator, String cardLast4Digits, bool clearOnlyLastDigitEntered, int interDigitTimeout, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativepromptPinMasterSessionKeyWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, clearOnlyLastDigitEntered, interDigitTimeout, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativepromptPinMasterSessionKeyWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, clearOnlyLastDigitEntered, interDigitTimeout, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// A single bool selects on or off, so one method covers both states.
        /// </summary>
        protected static void nativeEnableBackLight(bool enable, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnableBackLight(enable, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeEnableBackLight(enable, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This callback-only display command passes nothing but the two delegates.
        /// </summary>
        protected static void nativeClearDisplay(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeClearDisplay(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeClearDisplay(cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This is callback-only, with the same form as nativeClearDisplay.
        /// </summary>
        protected static void nativeReturnToHomeScreen(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReturnToHomeScreen(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeReturnToHomeScreen(cbFunction, cbFunction1);
            }
        }

        // version test mode API's
        protected static void nativeSetFirmwareVersion(FirmwareComponentType type, String version, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            // The component type and the version string are passed through unchanged; the string
            // is not parsed or compared here.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetFirmwareVersion(type, version, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeSetFirmwareVersion(type, version, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// This reads a version for the given component type, and the result arrives through the
        /// callbacks.
        /// </summary>
        protected static void nativeGetFirmwareVersion(FirmwareComponentType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetFirmwareVersion(type, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetFirmwareVersion(type, cbFunction, cbFunction1);
            }

        }

        /// <summary>
        /// This takes a FirmwareChecksumType, a different enum from the FirmwareComponentType used
        /// by the version methods.
        /// </summary>
        protected static void nativeGetFirmwareChecksumInfo(FirmwareChecksumType type, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetFirmwareChecksumInfo(type, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetFirmwareChecksumInfo(type, cbFunction, cbFunction1);
            }
        }

        /// <summary>
        /// All three flags are bools, so the compiler cannot catch them being swapped at a call
        /// site. Callers must follow this signature's order.
        /// </summary>
        protected static void nativeConfigureBeep(bool disableReadMagneticCardBeep, bool disableRemoveCardBeep, bool disableEMVStartTransactionBeep, onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeConfigureBeep(disableReadMagneticCardBeep, disableRemoveCardBeep, disableEMVStartTransactionBeep, cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeConfigureBeep(disableReadMagneticCardBeep, disableRemoveCardBeep, disableEMVStartTransactionBeep, cbFunction, cbFunction1);
            }
        }
    }
}

/*
 * Translates between ErrorCode values, their names and their Int64 codes through four static
 * dictionaries, so that a numeric result can be turned into a named value and back. Every public
 * lookup first calls initialize, which registers each entry through roam_addErrorCode the first
 * time any map is empty. roam_addErrorCode writes the maps in a fixed order and drops the rest of
 * an entry at the first duplicate key, so the maps can differ slightly in content. Each lookup
 * then scans one map entry by entry and returns a fixed fallback on a miss: "<unknown>",
 * ErrorCode.Unknown or -1. Nothing in the class removes entries.
 */
using System;

using System;
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Two-way lookup between ErrorCode values, their names and their numeric codes, filled lazily
    /// on first use.
    /// </summary>
    public static class RUAErrorCodes
    {
        /// <summary>
        /// Value-to-number map, read by getCodeFromErrorDesc. It is written first, so registering a
        /// value that is already present throws here and leaves all four maps unchanged.
        /// </summary>
        private static Dictionary<ErrorCode, Int64> ErrorDescToCodeMapping = new Dictionary<ErrorCode, Int64>();
        /// <summary>
        /// Number-to-value map, read by getErrorDescFromCode. It is written last, so it is the only
        /// map that lacks an entry whose number alone repeats, and it keeps whichever value
        /// registered that number first.
        /// </summary>
        private static Dictionary<Int64, ErrorCode> codeToErrorDescMapping = new Dictionary<Int64, ErrorCode>();
        /// <summary>
        /// Name-to-value map, read by getErrorDescFromString. Keys must match character for
        /// character, including any trailing whitespace in the registered name.
        /// </summary>
        private static Dictionary<string, ErrorCode> stringtoErrorDescMapping = new Dictionary<string, ErrorCode>();
        /// <summary>
        /// Value-to-name map, read by getStringFromErrorDesc. It is written third, so it lacks an
        /// entry only when that entry's value or name was already registered.
        /// </summary>
        private static Dictionary<ErrorCode, string> errorDesctoStringMapping = new Dictionary<ErrorCode, string>();
        /// <summary>
        /// Adds one entry to all four maps; a duplicate key throws ArgumentException, which is
        /// swallowed, so the maps added before the throw keep the entry and later ones do not.
        /// </summary>
        private static void roam_addErrorCode(ErrorCode errorCode, string strValue, Int64 code)
        {
            // All four Adds share one try, so the first duplicate skips every later Add. For
            // example, an entry with a new value but a reused name lands in the value-to-number
            // map and nowhere else.
            try
            {
                ErrorDescToCodeMapping.Add(errorCode, code);
                stringtoErrorDescMapping.Add(strValue, errorCode);
                errorDesctoStringMapping.Add(errorCode, strValue);
                // Reached only after both the value and the name have been accepted, so a reused
                // number fails here alone.
                codeToErrorDescMapping.Add(code, errorCode);
            }
            catch (ArgumentException)
            {
            }
        }
        /// <summary>
        /// Returns "&lt;unknown&gt;" when the value has no registered name.
        /// </summary>
        public static string getStringFromErrorDesc(ErrorCode errDesc)
        {
            // Every public lookup starts here, so callers need no setup call of their own. Once
            // the maps are filled, the check in initialize costs four Count reads.
            initialize();
            // This is a linear scan of every entry that compares keys with == rather than using
            // the dictionary indexer. Cost grows with the number of registered codes, and a miss
            // never throws.
            foreach (KeyValuePair<ErrorCode, string> entry in errorDesctoStringMapping)
            {
                if (entry.Key == errDesc)
                {
                    return entry.Value;
                }
            }
            // The fallback is not a registered name, so passing it to getErrorDescFromString gives
            // ErrorCode.Unknown.
            return "<unknown>";
        }
        /// <summary>
        /// Exact, case-sensitive match; a null argument throws inside Equals only if the map is
        /// non-empty, which it always is after initialize. Unmatched names give ErrorCode.Unknown.
        /// </summary>
        public static ErrorCode getErrorDescFromString(string s)
        {
            initialize();
            foreach (KeyValuePair<string, ErrorCode> entry in stringtoErrorDescMapping)
            {
                // string.Equals(string) is an ordinal, case-sensitive comparison.
                // "notenoughmemory" and "NotEnoughMemory " both miss, while "NotEnoughMemory"
                // matches.
                if (entry.Key.Equals(s))
                {
                    return entry.Value;
                }
            }
            return ErrorCode.Unknown;
        }
        /// <summary>
        /// Returns -1 for unregistered values, which is also the code of
        /// DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE, so -1 alone does not prove the lookup failed.
        /// </summary>
        public static Int64 getCodeFromErrorDesc(ErrorCode errDesc)
        {
            initialize();
            // PIN_ENTRY_CANCELLED is present in this map, so it yields 0x8e0B even though that
            // number maps back to a different value.
            foreach (KeyValuePair<ErrorCode, Int64> entry in ErrorDescToCodeMapping)
            {
                if (entry.Key == errDesc)
                {
                    // For example, NOT_SUPPORTED_BY_READER gives 0x9901, which is 39169 in
                    // decimal.
                    return entry.Value;
                }
            }
            // 0 is also a registered code, for DOWNLOAD_ERROR_SUCCESS, so neither -1 nor 0 can
            // serve as a sure sign of a miss.
            return -1;
        }
        /// <summary>
        /// Unregistered numbers map to ErrorCode.Unknown.
        /// </summary>
        public static ErrorCode getErrorDescFromCode(Int64 code)
        {
            initialize();
            // Keys compare by numeric value, so hex and decimal callers match alike.
            // getErrorDescFromCode(39169) and getErrorDescFromCode(0x9901) both give
            // NOT_SUPPORTED_BY_READER, and an int argument such as 4 widens to Int64 and gives
            // NotEnoughMemory.
            foreach (KeyValuePair<Int64, ErrorCode> entry in codeToErrorDescMapping)
            {
                if (entry.Key == code)
                {
                    // This map keeps the first value registered for each number, so
                    // code-to-value-to-code returns the same number for every registered code. The
                    // reverse round trip holds only for values that own their number here.
                    return entry.Value;
                }
            }
            // Numbers in the gaps fall through to this fallback. For example, 10 through 15 lie
            // between the registered 9 and 16 and give ErrorCode.Unknown.
            return ErrorCode.Unknown;
        }

        /// <summary>
        /// Refills only while some map is empty; after the first full run every add is a duplicate,
        /// so repeat calls change nothing. There is no locking, so concurrent first calls can race
        /// on the dictionaries.
        /// </summary>
        public static void initialize()
        {
            // The first roam_addErrorCode call meets no duplicates, so all four counts become
            // non-zero together and later calls skip this block.
            if ((ErrorDescToCodeMapping.Count == 0) || (codeToErrorDescMapping.Count == 0) || (stringtoErrorDescMapping.Count == 0) || (errorDesctoStringMapping.Count == 0))
            {
                // Unsuffixed literals are int and widen implicitly to Int64, so 3 and (Int64)3
                // register the same key.
                roam_addErrorCode(ErrorCode.FailedToDecodeAudioWaveform, "FailedToDecodeAudioWaveform", 3);
                roam_addErrorCode(ErrorCode.NotEnoughMemory, "NotEnoughMemory", 4);
                roam_addErrorCode(ErrorCode.ReaderTimeout, "ReaderTimeout", (Int64)5);
                roam_addErrorCode(ErrorCode.ByteFormatError, "ByteFormatError", (Int64)6);
                roam_addErrorCode(ErrorCode.FrameFormatError, "FrameFormatError", (Int64)7);
                roam_addErrorCode(ErrorCode.UnknownError, "UnknownError", (Int64)8);
                roam_addErrorCode(ErrorCode.AudioTrackWriteDataError, "AudioTrackWriteDataError", (Int64)9);
                // These numbers are decimal, so 16 is the same key as 0x10, and
                // getErrorDescFromCode(0x10) returns AudioRecordReadDataError.
                roam_addErrorCode(ErrorCode.AudioRecordReadDataError, "AudioRecordReadDataError", (Int64)16);
                roam_addErrorCode(ErrorCode.ExchangeStateError, "ExchangeStateError", (Int64)17);
                roam_addErrorCode(ErrorCode.InvalidCommandResponse, "InvalidCommandResponse", (Int64)18);


                // Hex codes are stored by value: 0x9901 is 39169, so a caller holding the decimal
                // form still gets this value.
                roam_addErrorCode(ErrorCode.NOT_SUPPORTED_BY_READER, "NOT_SUPPORTED_BY_READER", (Int64)0x9901);
                roam_addErrorCode(ErrorCode.MISSING_MANDATORY_PARAMETERS, "MISSING_MANDATORY_PARAMETERS", (Int64)0x9902);
                roam_addErrorCode(ErrorCode.ERROR_READING_KSN, "ERROR_READING_KSN", (Int64)0x9903);
                roam_addErrorCode(ErrorCode.ERROR_READING_VERSION, "ERROR_READING_VERSION", (Int64)0x9904);

                roam_addErrorCode(ErrorCode.G4X_FAILED_TO_GET_KSN, "G4X_FAILED_TO_GET_KSN", (Int64)0x9910);
                roam_addErrorCode(ErrorCode.G4X_DECODE_SWIPE_FAIL, "G4X_DECODE_SWIPE_FAIL", (Int64)0x9911);
                roam_addErrorCode(ErrorCode.G4X_DECODE_TAP_FAIL, "G4X_DECODE_TAP_FAIL", (Int64)0x9912);
                roam_addErrorCode(ErrorCode.G4X_DECODE_CRC_ERROR, "G4X_DECODE_CRC_ERROR", (Int64)0x9913);
                roam_addErrorCode(ErrorCode.G4X_DECODE_COMM_ERROR, "G4X_DECODE_COMM_ERROR", (Int64)0x9914);
                roam_addErrorCode(ErrorCode.G4X_DECODE_CARD_NOT_SUPPORTED, "G4X_DECODE_CARD_NOT_SUPPORTED", (Int64)0x9915);
                roam_addErrorCode(ErrorCode.G4x_DECODE_UNKNOWN_ERROR, "G4x_DECODE_UNKNOWN_ERROR", (Int64)0x9916);
                roam_addErrorCode(ErrorCode.ReaderInterrupted, "ReaderInterrupted", (Int64)0x9917);
                roam_addErrorCode(ErrorCode.ReaderGeneralError, "ReaderGeneralError", (Int64)0x9918);
                // This is registered before 0x9919. Registration order has no effect on lookups
                // here, because these numbers are distinct.
                roam_addErrorCode(ErrorCode.ReaderNotInitialized, "ReaderNotInitialized", (Int64)0x9921);
                roam_addErrorCode(ErrorCode.CardReaderNotConnected, "CardReaderNotConnected", (Int64)0x9919);

                roam_addErrorCode(ErrorCode.InvalidTransmittedDataLength, "InvalidTransmittedDataLength", (Int64)0x8e02);
                roam_addErrorCode(ErrorCode.InstructionNotSupportedByThisReader, "InstructionNotSupportedByThisReader", (Int64)0x8e04);
                roam_addErrorCode(ErrorCode.InvalidParameters, "InvalidParameters", (Int64)0x8e05);
                roam_addErrorCode(ErrorCode.CommandNotValidAtThisPoint, "CommandNotValidAtThisPoint", (Int64)0x8e09);
                // Hex digit case makes no difference: 0x8e0A and 0x8e0a are both 36362.
                roam_addErrorCode(ErrorCode.TimeoutExpired, "TimeoutExpired", (Int64)0x8e0A);
                // 0x8e0b is 36363. It is registered here first, so the number-to-value map ties it
                // to this value for good.
                roam_addErrorCode(ErrorCode.CommandCancelledUponReceiptOfACancelWaitCommand, "CommandCancelledUponReceiptOfACancelWaitCommand", (Int64)0x8e0b);

                roam_addErrorCode(ErrorCode.CardReaderGeneralError, "CardReaderGeneralError", (Int64)0x8e81);
                roam_addErrorCode(ErrorCode.CardNotPresentOrNotFullyInserted, "CardNotPresentOrNotFullyInserted", (Int64)0x8e84);
                roam_addErrorCode(ErrorCode.CardInterfaceGeneralError, "CardInterfaceGeneralError", (Int64)0x8e86);

                roam_addErrorCode(ErrorCode.BackgroundMagneticCardReadingIsInTheWrongStateForTheCommandThatWasIssued, "BackgroundMagneticCardReadingIsInTheWrongStateForTheCommandThatWasIssued", (Int64)0x8e0c);
                roam_addErrorCode(ErrorCode.NoBackgroundMagneticCardDataAvailable, "NoBackgroundMagneticCardDataAvailable", (Int64)0x8e0d);

                // 0xc100 is 49408. This block runs through 0xc10D, followed by a separate run from
                // 0xc184 to 0xc18e.
                roam_addErrorCode(ErrorCode.MandatoryEMVTLVDataMissing, "MandatoryEMVTLVDataMissing", (Int64)0xc100);
                roam_addErrorCode(ErrorCode.StorageFull, "StorageFull", (Int64)0xc101);
                roam_addErrorCode(ErrorCode.NonEMVCardOrCardError, "NonEMVCardOrCardError", (Int64)0xc102);
                roam_addErrorCode(ErrorCode.NoMutuallySupportedAIDs, "NoMutuallySupportedAIDs", (Int64)0xc103);
                roam_addErrorCode(ErrorCode.AIDNotInListOfMutuallySupportedAIDs, "AIDNotInListOfMutuallySupportedAIDs", (Int64)0xc104);
                roam_addErrorCode(ErrorCode.DOLNotConfigured, "DOLNotConfigured", (Int64)0xc105);
                roam_addErrorCode(ErrorCode.RSAKeyNotFound, "RSAKeyNotFound", (Int64)0xc106);
                roam_addErrorCode(ErrorCode.NoRSAKeysAvailable, "NoRSAKeysAvailable", (Int64)0xc107);
                roam_addErrorCode(ErrorCode.DuplicateRSAKey, "DuplicateRSAKey", (Int64)0xc108);
                roam_addErrorCode(ErrorCode.DuplicateAID, "DuplicateAID", (Int64)0xc109);
                roam_addErrorCode(ErrorCode.ApplicationBlocked, "ApplicationBlocked", (Int64)0xc10a);
                roam_addErrorCode(ErrorCode.CardBlocked, "CardBlocked", (Int64)0xc10b);
                // An uppercase C in 0xc10C and 0xc10D does not change the value.
                roam_addErrorCode(ErrorCode.ExceededAllowedCardInsertions, "ExceededAllowedCardInsertions", (Int64)0xc10C);
                roam_addErrorCode(ErrorCode.NonCertifiedEMVKernelConfiguration, "NonCertifiedEMVKernelConfiguration", (Int64)0xc10D);
                roam_addErrorCode(ErrorCode.RevertedContactlessTransactionHasFailedButMayBeAttemptedOverAContactInterface, "RevertedContactlessTransactionHasFailedButMayBeAttemptedOverAContactInterface", (Int64)0xc184);
                roam_addErrorCode(ErrorCode.ICCHasBeenInsertedButInsertionWasDisabled, "ICCHasBeenInsertedButInsertionWasDisabled", (Int64)0xc185);
                roam_addErrorCode(ErrorCode.ContactlessNotPermitted, "ContactlessNotPermitted", (Int64)0xc186);
                roam_addErrorCode(ErrorCode.ContactlessApplicationError, "ContactlessApplicationError", (Int64)0xc187);
                roam_addErrorCode(ErrorCode.ExternalDeviceShouldUpdateTheDisplayAndRestartContactlessProcessing, "ExternalDeviceShouldUpdateTheDisplayAndRestartContactlessProcessing", (Int64)0xc188);
                roam_addErrorCode(ErrorCode.ErrorsExistInTheRiskParameterRecordsSubmittedUsingTagDF6B, "ErrorsExistInTheRiskParameterRecordsSubmittedUsingTagDF6B", (Int64)0xc189);
                roam_addErrorCode(ErrorCode.RevertedContactlessTransactionHasFailedAndMayBeAttemptedUsingContactICCOnlyButPINPadICCProcessingIsNotEnabled, "RevertedContactlessTransactionHasFailedAndMayBeAttemptedUsingContactICCOnlyButPINPadICCProcessingIsNotEnabled", (Int64)0xc18a);
                roam_addErrorCode(ErrorCode.ContactlessTransactionRequiresFallbackToPresentAnotherCardMessage, "ContactlessTransactionRequiresFallbackToPresentAnotherCardMessage", (Int64)0xc18b);
                roam_addErrorCode(ErrorCode.MismatchedOverallFirmwareCustomVersion, "MismatchedOverallFirmwareCustomVersion", (Int64)0xc18c);
                // The name string here ends with a space, so the name lookup needs that trailing
                // space and getStringFromErrorDesc returns it.
                roam_addErrorCode(ErrorCode.MismatchedDynamicConfigCustomVersion, "MismatchedDynamicConfigCustomVersion ", (Int64)0xc18d);
                roam_addErrorCode(ErrorCode.MismatchedStaticSoftwareCustomVersion, "MismatchedStaticSoftwareCustomVersion", (Int64)0xc18e);

                // 0x8f12 is listed apart from the 0x8f01 to 0x8f11 block below. Only distinct
                // numbers matter, not where an entry sits in this list.
                roam_addErrorCode(ErrorCode.AesDukptPinEncryptionOrMacCalculationFailed, "AesDukptPinEncryptionOrMacCalculationFailed", (Int64)0x8f12);

                roam_addErrorCode(ErrorCode.BatteryTooLowError, "BatteryTooLowError", (Int64)0xc1a0);

                roam_addErrorCode(ErrorCode.CardExpired, "CardExpired", (Int64)0x8e90);
                roam_addErrorCode(ErrorCode.CardNotYetValid, "CardNotYetValid", (Int64)0x8e91);
                roam_addErrorCode(ErrorCode.InvalidTrackData, "InvalidTrackData", (Int64)0x8e92);
                roam_addErrorCode(ErrorCode.CommandNotValidAtThisPointE2E, "CommandNotValidAtThisPointE2E", (Int64)0x8e93);

                roam_addErrorCode(ErrorCode.FleetCardPINVerificationFailed, "FleetCardPINVerificationFailed", (Int64)0x8f01);
                roam_addErrorCode(ErrorCode.FleetCardEncryptionKeyNotAvailable, "FleetCardEncryptionKeyNotAvailable", (Int64)0x8f02);
                roam_addErrorCode(ErrorCode.TDESDUKPTKeyNotFound, "TDESDUKPTKeyNotFound", (Int64)0x8f03);
                roam_addErrorCode(ErrorCode.TDESDUKPTPINEncryptionORMACCalculationFailed, "TDESDUKPTPINEncryptionORMACCalculationFailed", (Int64)0x8f04);
                roam_addErrorCode(ErrorCode.TDESDUKPTKeyInjectionFailed, "TDESDUKPTKeyInjectionFailed", (Int64)0x8f05);
                roam_addErrorCode(ErrorCode.TDESDUKPTPINChangeFailedToCompleteSuccessfully, "TDESDUKPTPINChangeFailedToCompleteSuccessfully", (Int64)0x8f06);
                roam_addErrorCode(ErrorCode.SecureAreaAlreadyExists, "SecureAreaAlreadyExists", (Int64)0x8f07);
                roam_addErrorCode(ErrorCode.MasterOrSessionKeyNotFound, "MasterOrSessionKeyNotFound", (Int64)0x8f0a);
                roam_addErrorCode(ErrorCode.MasterOrSessionPINEncryptionFailed, "MasterOrSessionPINEncryptionFailed", (Int64)0x8f0b);
                roam_addErrorCode(ErrorCode.MasterOrSessionKCVDoesnotMatch, "MasterOrSessionKCVDoesnotMatch", (Int64)0x8f0c);
                roam_addErrorCode(ErrorCode.SHA1ChecksumDoesnotMatch, "SHA1ChecksumDoesnotMatch", (Int64)0x8f0d);
                roam_addErrorCode(ErrorCode.SHA1CalculationFailed, "SHA1CalculationFailed", (Int64)0x8f0e);
                roam_addErrorCode(ErrorCode.PANDecryptionFailed, "PANDecryptionFailed", (Int64)0x8f10);
                roam_addErrorCode(ErrorCode.AESDUKPTKeyNotFound, "AESDUKPTKeyNotFound", (Int64)0x8f11);


                // 0x9920 fills the gap between 0x9919 and 0x9921 registered above. A later reuse
                // of any of these numbers would fail only at the number-to-value map.
                roam_addErrorCode(ErrorCode.TRACK_READ_ERROR, "TRACK_READ_ERROR", (Int64)0x9920);
                roam_addErrorCode(ErrorCode.TransmittedLengthNotMatchLC, "TransmittedLengthNotMatchLC", (Int64)0x8e06);
                roam_addErrorCode(ErrorCode.PIN_PAD_FAILURE, "PIN_PAD_FAILURE", (Int64)0x8e00);
                // 0xFFFF is the int 65535, which stays positive when widened, so it is distinct
                // from the -1 used by the download errors.
                roam_addErrorCode(ErrorCode.PIN_ENTRY_ABORTED, "PIN_ENTRY_ABORTED", (Int64)0xFFFF);
                roam_addErrorCode(ErrorCode.NO_SSAHANDLE, "NO_SSAHANDLE", (Int64)0xC181);
                roam_addErrorCode(ErrorCode.TIMEOUT_SSAHANDLE, "TIMEOUT_SSAHANDLE", (Int64)0xC180);
                // 0x63CF is 25551, which lies well below the 0x8e00 and 0x9900 ranges, so it
                // cannot collide with them.
                roam_addErrorCode(ErrorCode.PIN_VERIFICATION_FAILED, "PIN_VERIFICATION_FAILED", (Int64)0x63CF);
                roam_addErrorCode(ErrorCode.PIN_TRY_LIMIT_EXCEEDED1, "PIN_TRY_LIMIT_EXCEEDED1", (Int64)0x6983);
                roam_addErrorCode(ErrorCode.PIN_TRY_LIMIT_EXCEEDED2, "PIN_TRY_LIMIT_EXCEEDED2", (Int64)0x6984);
                // 0x8e0B equals the 0x8e0b used for
                // CommandCancelledUponReceiptOfACancelWaitCommand, so this add fails at the
                // code-to-value map, which it reaches last: PIN_ENTRY_CANCELLED gets its number and
                // name entries, and the number still maps back to the earlier value.
                roam_addErrorCode(ErrorCode.PIN_ENTRY_CANCELLED, "PIN_ENTRY_CANCELLED", (Int64)0x8e0B);
                roam_addErrorCode(ErrorCode.StopContactlessInterface, "StopContactlessInterface", (Int64)0x6986);

                roam_addErrorCode(ErrorCode.P2PEncryptionError, "P2PEncryptionError", (Int64)0x8ea2);

                // Negative numbers from -1 to -15 and -100 form one family of download errors; 0
                // and 101 to 199 form another, so both ranges must stay free of other codes.
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE, "DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE", -1);
                // Negative int literals widen to negative Int64 keys, so -2 matches only a caller
                // passing -2, never 0xFFFE.
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE_IN_UNS, "DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE_IN_UNS", -2);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_HANDSHAKE_FAILED, "DOWNLOAD_ERROR_HANDSHAKE_FAILED", -3);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILEPATH_WRONG, "DOWNLOAD_ERROR_FILEPATH_WRONG", -4);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILE_OPERATE_FAILED, "DOWNLOAD_ERROR_FILE_OPERATE_FAILED", -5);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_DEVICE_NOT_OPEN, "DOWNLOAD_ERROR_DEVICE_NOT_OPEN", -6);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_IS_DOWNLOADING_STATE, "DOWNLOAD_ERROR_IS_DOWNLOADING_STATE", -7);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_NO_RESPOND_ACK, "DOWNLOAD_ERROR_NO_RESPOND_ACK", -8);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_WRONG_FRAM, "DOWNLOAD_ERROR_WRONG_FRAM", -9);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_EXCHANGE_ERROR_STATE, "DOWNLOAD_ERROR_EXCHANGE_ERROR_STATE", -10);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_BLUETOOTH_DISCONNECTED, "DOWNLOAD_ERROR_BLUETOOTH_DISCONNECTED", -11);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_HANDSHAKE_TIMEOUT, "DOWNLOAD_ERROR_HANDSHAKE_TIMEOUT", -12);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_UNS_FILE_CRC_ERROR, "DOWNLOAD_ERROR_UNS_FILE_CRC_ERROR", -13);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_SUSPEND_OK, "DOWNLOAD_ERROR_SUSPEND_OK", -14);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_SUSPEND_FAILED, "DOWNLOAD_ERROR_SUSPEND_FAILED", -15);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_UNKNOWN_ERROR, "DOWNLOAD_ERROR_UNKNOWN_ERROR", -100);

                // Because 0 is registered, getErrorDescFromCode(0) returns DOWNLOAD_ERROR_SUCCESS
                // rather than ErrorCode.Unknown.
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_SUCCESS, "DOWNLOAD_ERROR_SUCCESS", 0);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILE_TYPE_UNSUPPORT, "DOWNLOAD_ERROR_FILE_TYPE_UNSUPPORT", 101);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILE_CONTENT_ERROR, "DOWNLOAD_ERROR_FILE_CONTENT_ERROR", 102);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_HANDSHAKE_FAILED2, "DOWNLOAD_ERROR_HANDSHAKE_FAILED2", 103);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILE_LOAD_FAILED, "DOWNLOAD_ERROR_FILE_LOAD_FAILED", 104);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_DEVICE_OPEN_FAILED, "DOWNLOAD_ERROR_DEVICE_OPEN_FAILED", 105);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_DEVICE_DISCONNECTED, "DOWNLOAD_ERROR_DEVICE_DISCONNECTED", 106);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_LAUNCHUPDATE_FAILED, "DOWNLOAD_ERROR_LAUNCHUPDATE_FAILED", 107);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_DOWNLOAD_COMM_FAILED, "DOWNLOAD_ERROR_DOWNLOAD_COMM_FAILED", 108);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_DOWNLOAD_PARAM_ERROR, "DOWNLOAD_ERROR_DOWNLOAD_PARAM_ERROR", 109);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_ROUTINE_START_FAILED, "DOWNLOAD_ERROR_ROUTINE_START_FAILED", 110);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_USER_CANCEL, "DOWNLOAD_ERROR_USER_CANCEL", 111);
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_FILE_FILTER_ERROR, "DOWNLOAD_ERROR_FILE_FILTER_ERROR", 112);

                // 199 stands apart from 101 to 112, and 113 through 198 are unregistered, so they
                // map to ErrorCode.Unknown.
                roam_addErrorCode(ErrorCode.DOWNLOAD_ERROR_UNKNOWN, "DOWNLOAD_ERROR_UNKNOWN", 199);

                // Codes from -200 down are kept apart from the download families above; a new code
                // reusing any number would be silently dropped from the later maps.
                roam_addErrorCode(ErrorCode.RkiModeNotEnabled, "RkiModeNotEnabled", -200);
                roam_addErrorCode(ErrorCode.TriggerRkiFailed, "TriggerRkiFailed", -201);

                roam_addErrorCode(ErrorCode.CertificateFilesVersionInfoNotAvailable, "CertificateFilesVersionInfoNotAvailable", -202);

                // 0x00002008 is 8200. The leading zeros change nothing, and the value is positive,
                // unlike its negative neighbours in this list.
                roam_addErrorCode(ErrorCode.PowerNotAppliedToCard, "PowerNotAppliedToCard", 0x00002008);
                // (Int64)(-208) is the same key as plain -208. Numbers -203 to -207 are not
                // registered and map to ErrorCode.Unknown.
                roam_addErrorCode(ErrorCode.CardReaderBusy, "CardReaderBusy", (Int64)(-208));
                roam_addErrorCode(ErrorCode.CustomMenuSelectionAborted, "CustomMenuSelectionAborted", (Int64)(-209));

                // These are the last entries. The first lookup in a process pays for registering
                // everything above, including these.
                roam_addErrorCode(ErrorCode.VASBadValue, "VASBadValue", -210);
                roam_addErrorCode(ErrorCode.VASBadLength, "VASBadLength", -211);
                roam_addErrorCode(ErrorCode.VASParameterNotSet, "VASParameterNotSet", -212);
                roam_addErrorCode(ErrorCode.VASMaxMerchantLimitReached, "VASMaxMerchantLimitReached", -213);
            }
        }

    }
}

namespace melmelor
{
    /// <summary>
    /// This is an enum with possible response codes for VAS
    /// </summary>
    public enum VasResponseCode
    {
        /// <summary>
        /// Indicates success
        /// </summary>
        Success = 0,
        /// <summary>
        /// Indicates NFC error
        /// </summary>
        NFCError,
        /// <summary>
        /// Indicates bad value
        /// </summary>
        BadValue,
        /// <summary>
        /// Indicates bad length
        /// </summary>
        BadLength,
        /// <summary>
        /// Indicates SEC error
        /// </summary>
        SECError,
        /// <summary>
        /// Indicates that a timeout occurred
        /// </summary>
        NFCTimeout,
        /// <summary>
        /// Indicates that there are too many NFC cards
        /// </summary>
        NFCTooManyCards,
        /// <summary>
        /// Indicates an NFC selection error
        /// </summary>
        NFCSelectErr,
        /// <summary>
        /// Indicates that the response is canceled
        /// </summary>
        Canceled,
        /// <summary>
        /// Indicates that the maximum merchant number has been reached
        /// </summary>
        MaxMerchantsNumberReachedErr,
        /// <summary>
        /// Indicates a the end of VAS
        /// </summary>
        SuccessEndOfVAS = 10,
        /// <summary>
        /// Indicates that the payment must be performed
        /// </summary>
        SuccessPayMustBePerformed,
        /// <summary>
        /// Indicates that the user intervention is required
        /// </summary>
        SuccessUserInterventionRequired ,
        /// <summary>
        /// Indicates that signup has completed
        /// </summary>
        SuccessSignUpComplete ,
        /// <summary>
        /// Indicates bad mobile capability
        /// </summary>
        ErrorBadMobileCapability = 14,
        /// <summary>
        /// Indicates that the VAS data was not activitated
        /// </summary>
        SuccessVASDataNotActivated = 15,
        /// <summary>
        /// Indicates that the parameters were not set
        /// </summary>
        ErrorParametersNotSet = 20,
        /// <summary>
        /// Indicates a PLSE fail
        /// </summary>
        ErrorPLSEFail,
        /// <summary>
        /// Indicates a failure to find the relevant OSE
        /// </summary>
        ErrorSelectOSEFail,
        /// <summary>
        /// Indicates that a wrong P1 and P2 were set
        /// </summary>
        ErrorSelectWSWrongP1P2,
        /// <summary>
        /// Indicates that select mandatory data is missing
        /// </summary>
        ErrorSelectMandatoryDataMissed,
        /// <summary>
        /// Indicates that an unidentified SW error occurred
        /// </summary>
        ErrorSWOther,
        /// <summary>
        /// Indicates a tag 6F error
        /// </summary>
        ErrorTag6F,
        /// <summary>
        /// Indicates that the app label is missing
        /// </summary>
        ErrorMissingAppLabel,
        /// <summary>
        /// Indicates that the app version number is missing
        /// </summary>
        ErrorMissingAppVersionNumber,
        /// <summary>
        /// Indicates that the UN mobile is missing
        /// </summary>
        ErrorMissingUNMobile,
        /// <summary>
        /// Indicates mobile capabilites are missing
        /// </summary>
        ErrorMissingMobileCapabilities,
        /// <summary>
        /// Indicates that the mobile capabilities format is missing
        /// </summary>
        ErrorMobileCapabilitiesFormat,
        /// <summary>
        /// Indicates an incorrect mobile app version
        /// </summary>
        ErrorMobileAppVersion,
        /// <summary>
        /// Indicates that the VAS data was not found
        /// </summary>
        ErrorVASDataNotFound = 40,
        /// <summary>
        /// Indicates that the VAS data had the wrong P2
        /// </summary>
        ErrorVASDataWrongP2,
        /// <summary>
        /// Indicates that the SW was wrong
        /// </summary>
        ErrorVASDataSignUpWrongSW,
        /// <summary>
        /// Indicates that the VAS data sign template wasn't empty
        /// </summary>
        ErrorVASDataSignUpTemplateNotEmpty,
        /// <summary>
        /// Indicates a wrong P1 or P2 were set in the VAS data
        /// </summary>
        ErrorVASDataWrongP1P2,
        /// <summary>
        /// Indicates a wrong length within VAS data
        /// </summary>
        ErrorVASDataWrongLength,
        /// <summary>
        /// Inidctaes a VAS 70 tag error
        /// </summary>
        ErrorVASDataTag70,
        /// <summary>
        /// Indicates incorrect VAS data
        /// </summary>
        ErrorVASDataIncorrectData,
        /// <summary>
        /// Indicates that 9F2A was missing from VAS data
        /// </summary>
        ErrorVASData9F2AMissing,
        /// <summary>
        /// Indicates that 9F27 was missing from VAS data
        /// </summary>
        ErrorVASData9F27Missing ,
        /// <summary>
        /// Indicates that a swipe was detected
        /// </summary>
        SwipeDetected = 101,
        /// <summary>
        /// Indicates that a chip was detected
        /// </summary>
        ChipDetected,
        /// <summary>
        /// Indicates that the keyboard was detected
        /// </summary>
        KeyboardDetected
    }
}

/*
 * Maps each value of the Parameter enum to a text name and each name back to its Parameter, using
 * two static dictionaries that start empty and are filled by initialize. initialize makes one
 * registration call per Parameter. Almost all of these go through roam_addParameter, which takes
 * the name from the enum member's own text, and one goes through roam_addParameterAndName with a
 * fixed string. Both helpers add to the forward map first and the reverse map second, and they
 * swallow ArgumentException, so a repeated key is skipped rather than overwritten.
 * getStringFromParameter and getParameterFromString then scan those maps and fall back to
 * "<unknown>" and Parameter.Unknown, which are the only results any caller sees until initialize
 * has run.
 */
using System;
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// Static registry that maps each Parameter to a display name and each name back to its
    /// Parameter. Both dictionaries are filled only by initialize(); until it runs, every lookup
    /// falls through to its default result.
    /// </summary>
    public static class RUAParameter
    {
        /// <summary>
        /// Keyed by Parameter. A Parameter added a second time keeps its first name, because the
        /// duplicate Add throws and the exception is swallowed.
        /// </summary>
        private static Dictionary<Parameter, string> paramToNameMapping = new Dictionary<Parameter, string>();
        /// <summary>
        /// Keyed by name with ordinal, case-sensitive string comparison. This map has to mirror
        /// paramToNameMapping, so each name must belong to exactly one Parameter.
        /// </summary>
        private static Dictionary<string, Parameter> nameToParamMapping = new Dictionary<string, Parameter>();

        /// <summary>
        /// Fills both maps once. The guard means a second call does nothing while either map
        /// already has entries. The maps are plain Dictionary instances with no locking, so two
        /// threads running this first call at the same time can corrupt them.
        /// </summary>
        [Obsolete]
        public static void initialize()
        {
            // The refill runs if either map is empty. Entries are never removed here, so in
            // practice this triggers only on the first call. If one map were somehow empty and the
            // other full, the refill would hit duplicates in the full map, and those Adds would be
            // silently skipped.
            if (RUAParameter.paramToNameMapping.Count == 0 || RUAParameter.nameToParamMapping.Count == 0)
            {
                // The long passed with each entry is ignored by roam_addParameter, so only the
                // Parameter and its name reach the maps. Reusing a number, or passing 0, has no
                // effect on lookups.
                RUAParameter.roam_addParameter(Parameter.AcquirerExclusionList, (long)65407);
                // Adding a new Parameter takes one more call in this block. A Parameter that is
                // left out still works as an enum value, but getStringFromParameter returns
                // "<unknown>" for it and getParameterFromString cannot produce it from any string.
                // Where a call sits in the block matters only for repeats, because the first
                // registration of a Parameter or a name is the one that stays.
                RUAParameter.roam_addParameter(Parameter.AcquirerIdentifier, (long)40705);
                RUAParameter.roam_addParameter(Parameter.AdditionalTerminalCapabilities, (long)40768);
                RUAParameter.roam_addParameter(Parameter.AlternateMessageForRemoveCardPrompt, (long)57203);
                RUAParameter.roam_addParameter(Parameter.AmexExpresspayPseudoTrack1Data, (long)57157);
                RUAParameter.roam_addParameter(Parameter.AmexExpresspayPseudoTrack2Data, (long)57158);
                RUAParameter.roam_addParameter(Parameter.AmexExpresspayUnpredictableNumberRange, (long)57156);
                // Small and large numbers are mixed freely through this list. Since
                // roam_addParameter never reads the number, its size or range makes no difference
                // to either map, and a long is wide enough for every value passed.
                RUAParameter.roam_addParameter(Parameter.AmountAuthorizedBinary, (long)129);
                RUAParameter.roam_addParameter(Parameter.AmountAuthorizedNumeric, (long)40706);
                RUAParameter.roam_addParameter(Parameter.AmountOfLasttransactionWithSameCard, (long)57125);
                RUAParameter.roam_addParameter(Parameter.AmountOtherBinary, (long)40708);
                RUAParameter.roam_addParameter(Parameter.AmountOtherNumeric, (long)40707);
                RUAParameter.roam_addParameter(Parameter.AmountReferenceCurrency, (long)40762);
                RUAParameter.roam_addParameter(Parameter.ApplicationCurrencyExponent, (long)40772);
                // The calls do not have to be in any sorted order; here Exponent comes before
                // Code. Each Parameter is its own dictionary key, so a lookup finds the same entry
                // wherever its call appears.
                RUAParameter.roam_addParameter(Parameter.ApplicationCurrencyCode, (long)40770);
                RUAParameter.roam_addParameter(Parameter.ApplicationCryptogram, (long)40742);
                RUAParameter.roam_addParameter(Parameter.ApplicationDiscretionaryData, (long)40709);
                RUAParameter.roam_addParameter(Parameter.ApplicationEffectiveDate, (long)24357);
                RUAParameter.roam_addParameter(Parameter.ApplicationExpirationDate, (long)24356);
                RUAParameter.roam_addParameter(Parameter.ServiceCode, (long)24368);
                RUAParameter.roam_addParameter(Parameter.ApplicationFileLocator, (long)148);
                // The stored name is exactly the enum member's text, so after initialize
                // getStringFromParameter(Parameter.ApplicationIdentifier) returns
                // "ApplicationIdentifier". Renaming the enum member changes this string, and any
                // caller that still passes the old text to getParameterFromString then gets
                // Parameter.Unknown.
                RUAParameter.roam_addParameter(Parameter.ApplicationIdentifier, (long)79);
                RUAParameter.roam_addParameter(Parameter.ApplicationInterchangeProfile, (long)130);
                RUAParameter.roam_addParameter(Parameter.ApplicationLabel, (long)80);
                RUAParameter.roam_addParameter(Parameter.ApplicationPreferredName, (long)40722);
                RUAParameter.roam_addParameter(Parameter.ApplicationPriorityIndicator, (long)135);
                RUAParameter.roam_addParameter(Parameter.ApplicationTemplate, (long)97);
                RUAParameter.roam_addParameter(Parameter.ApplicationTransactionCounter, (long)40758);
                RUAParameter.roam_addParameter(Parameter.ApplicationUsageControl, (long)40711);
                RUAParameter.roam_addParameter(Parameter.ApplicationVersionNumber, (long)40712);
                RUAParameter.roam_addParameter(Parameter.TerminalApplicationVersionNumber, (long)40713);
                RUAParameter.roam_addParameter(Parameter.AuthorizationCode, (long)137);
                RUAParameter.roam_addParameter(Parameter.AuthorizationResponseCode, (long)138);
                RUAParameter.roam_addParameter(Parameter.AuthorizationResponseCodeList, (long)57110);
                // The registered string copies the member text as spelled, so
                // getParameterFromString needs "BankIndentifierCode" letter for letter to return
                // this Parameter.
                RUAParameter.roam_addParameter(Parameter.BankIndentifierCode, (long)24404);
                RUAParameter.roam_addParameter(Parameter.CanadianFlag, (long)14647842);
                RUAParameter.roam_addParameter(Parameter.CardAdditionalProcesses, (long)40808);
                RUAParameter.roam_addParameter(Parameter.CardholderLanguage, (long)57106);
                RUAParameter.roam_addParameter(Parameter.CardHolderName, (long)24352);
                RUAParameter.roam_addParameter(Parameter.CardholderVerificationMethodList, (long)142);
                RUAParameter.roam_addParameter(Parameter.CardholderVerificationMethodResult, (long)40756);
                RUAParameter.roam_addParameter(Parameter.CardIsInTheHotlist, (long)57126);
                RUAParameter.roam_addParameter(Parameter.CardRiskManagementDataObjectList1, (long)140);
                RUAParameter.roam_addParameter(Parameter.CardRiskManagementDataObjectList2, (long)141);
                RUAParameter.roam_addParameter(Parameter.CertificationAuthorityPublicKeyIndex, (long)143);
                RUAParameter.roam_addParameter(Parameter.CertificationVerificationValue, (long)57168);
                RUAParameter.roam_addParameter(Parameter.ContactlessInformationOut, (long)57199);
                RUAParameter.roam_addParameter(Parameter.ContactlessKernelIdentifier, (long)57196);
                RUAParameter.roam_addParameter(Parameter.ContactlessSignatureCheckResult, (long)57198);
                RUAParameter.roam_addParameter(Parameter.CryptogramInformationData, (long)40743);
                RUAParameter.roam_addParameter(Parameter.CustomerExclusiveData, (long)40828);
                // The mixed casing of the member is kept in the key. "CVMOUTresult" resolves to
                // this Parameter, while "CVMOutResult" or "CVMOUTRESULT" return Parameter.Unknown,
                // because the reverse lookup compares by ordinal.
                RUAParameter.roam_addParameter(Parameter.CVMOUTresult, (long)57144);
                RUAParameter.roam_addParameter(Parameter.DedicatedFileName, (long)132);
                RUAParameter.roam_addParameter(Parameter.DefaultValueForDDOL, (long)57109);
                RUAParameter.roam_addParameter(Parameter.DefaultValueForTDOL, (long)57112);
                RUAParameter.roam_addParameter(Parameter.DirectoryDefinitionFile, (long)157);
                RUAParameter.roam_addParameter(Parameter.DirectoryDiscretionaryTemplate, (long)115);
                RUAParameter.roam_addParameter(Parameter.DynamicDataAuthenticationDataObjectList, (long)40777);
                RUAParameter.roam_addParameter(Parameter.ExtraProgressMessageFlag, (long)57192);
                RUAParameter.roam_addParameter(Parameter.FileControlInformationIssuerDiscretionaryData, (long)48908);
                // This entry and FCITemplate further down are separate enum members, so each has
                // its own pair of entries. Looking up one name never returns the other Parameter.
                RUAParameter.roam_addParameter(Parameter.FileControlInformationTemplate, (long)165);
                RUAParameter.roam_addParameter(Parameter.FDDAVersion, (long)40809);
                RUAParameter.roam_addParameter(Parameter.FormFactorIndicator, (long)40814);
                // This line reuses the number from the line above. That is harmless here because
                // the number is never stored, and both Parameters still get their own names.
                RUAParameter.roam_addParameter(Parameter.PayPassThirdPartyData, (long)40814);
                RUAParameter.roam_addParameter(Parameter.GenerateACControl, (long)57202);
                RUAParameter.roam_addParameter(Parameter.HandOverCardFlag, (long)57201);
                RUAParameter.roam_addParameter(Parameter.ICCDynamicNumber, (long)40780);
                RUAParameter.roam_addParameter(Parameter.ICCPINEnciphermentPublicKeyCertificate, (long)40749);
                RUAParameter.roam_addParameter(Parameter.ICCPINEnciphermentPublicKeyExponent, (long)40750);
                RUAParameter.roam_addParameter(Parameter.ICCPINEnciphermentPublicKeyRemainder, (long)40751);
                RUAParameter.roam_addParameter(Parameter.ICCPublicKeyCertificate, (long)40774);
                RUAParameter.roam_addParameter(Parameter.ICCPublicKeyExponent, (long)40775);
                RUAParameter.roam_addParameter(Parameter.ICCPublicKeyRemainder, (long)40776);
                RUAParameter.roam_addParameter(Parameter.InterfaceDeviceSerialNumber, (long)40734);
                RUAParameter.roam_addParameter(Parameter.InternationalBankAccountNumber, (long)24403);
                RUAParameter.roam_addParameter(Parameter.IssuerApplicationData, (long)40720);
                RUAParameter.roam_addParameter(Parameter.IssuerAuthenticationData, (long)145);
                RUAParameter.roam_addParameter(Parameter.IssuerCountryCode, (long)24360);
                RUAParameter.roam_addParameter(Parameter.IssuerCountryCodeAlpha2, (long)24405);
                RUAParameter.roam_addParameter(Parameter.IssuerCountryCodeAlpha3, (long)24406);
                RUAParameter.roam_addParameter(Parameter.IssuerIdentificationNumber, (long)66);
                RUAParameter.roam_addParameter(Parameter.IssuerPublicKeyExponent, (long)40754);
                RUAParameter.roam_addParameter(Parameter.IssuerPublicKeyRemainder, (long)146);
                RUAParameter.roam_addParameter(Parameter.IssuerScript1, (long)113);
                RUAParameter.roam_addParameter(Parameter.IssuerScript2, (long)114);
                RUAParameter.roam_addParameter(Parameter.IssuerScriptCommand, (long)134);
                RUAParameter.roam_addParameter(Parameter.IssuerScriptResults, (long)57105);
                RUAParameter.roam_addParameter(Parameter.IssuerScriptResultsForProcessor, (long)40795);
                RUAParameter.roam_addParameter(Parameter.ListOfTransactionTypesUsedByTheApplication, (long)57146);
                RUAParameter.roam_addParameter(Parameter.LanguagePreference, (long)24365);
                RUAParameter.roam_addParameter(Parameter.LogFormat, (long)40783);
                RUAParameter.roam_addParameter(Parameter.MACData, (long)14647813);
                RUAParameter.roam_addParameter(Parameter.MACDOL, (long)14647812);
                RUAParameter.roam_addParameter(Parameter.MACInitialisationVector, (long)14647814);
                RUAParameter.roam_addParameter(Parameter.MasterSessionKeyLocator, (long)14647840);
                // Names are not normalised in any way. The lowercase "target" and "percentage"
                // inside "Maximumtargetpercentage" must appear the same way in any string passed
                // to getParameterFromString.
                RUAParameter.roam_addParameter(Parameter.Maximumtargetpercentage, (long)57097);
                RUAParameter.roam_addParameter(Parameter.MerchantCategoryCode, (long)40725);
                RUAParameter.roam_addParameter(Parameter.MerchantIdentifier, (long)40726);
                RUAParameter.roam_addParameter(Parameter.OnlinePINBlock, (long)57167);
                // The reverse lookup matches whole keys only, with no prefix matching.
                // "OnlinePINBlock" returns this Parameter, and "OnlinePINBlockFormat" returns the
                // one registered on the next line; neither is reached from a shorter or longer
                // string.
                RUAParameter.roam_addParameter(Parameter.OnlinePINBlockFormat, (long)14647810);
                RUAParameter.roam_addParameter(Parameter.OnlinePINKeyLocator, (long)14647863);
                RUAParameter.roam_addParameter(Parameter.PINBypassCFG, (long)14647864);
                RUAParameter.roam_addParameter(Parameter.OnlinePINBlockKeyLocator, (long)14647808);
                RUAParameter.roam_addParameter(Parameter.OnlinePINSMID, (long)57166);
                RUAParameter.roam_addParameter(Parameter.OverallContactlessTransactionLimit, (long)57189);
                RUAParameter.roam_addParameter(Parameter.PAN, (long)90);
                RUAParameter.roam_addParameter(Parameter.PANSequenceNumber, (long)24372);
                RUAParameter.roam_addParameter(Parameter.PayPassTransactionOutcome, (long)57197);
                RUAParameter.roam_addParameter(Parameter.PINEntryDisplayPromptString, (long)57193);
                RUAParameter.roam_addParameter(Parameter.POSEntryMode, (long)40761);
                RUAParameter.roam_addParameter(Parameter.ProcessingOptionsDataObjectList, (long)40760);
                RUAParameter.roam_addParameter(Parameter.ReaderRiskParameterRecord, (long)57195);
                RUAParameter.roam_addParameter(Parameter.ResponseMessageTemplateFormat1, (long)128);
                RUAParameter.roam_addParameter(Parameter.ResponseMessageTemplateFormat2, (long)119);
                RUAParameter.roam_addParameter(Parameter.ResultofOnlineProcess, (long)57145);
                RUAParameter.roam_addParameter(Parameter.RetryConfigurationFlag, (long)57204);
                RUAParameter.roam_addParameter(Parameter.RoamEncryptedEMVdata, (long)14647843);
                RUAParameter.roam_addParameter(Parameter.SignedDynamicApplicationData, (long)40779);
                RUAParameter.roam_addParameter(Parameter.SignedStaticApplicationData, (long)147);
                RUAParameter.roam_addParameter(Parameter.StaticDataAuthenticationTagList, (long)40778);
                RUAParameter.roam_addParameter(Parameter.Targetpercentage, (long)57096);
                RUAParameter.roam_addParameter(Parameter.TerminalActionCodeDefault, (long)57091);
                RUAParameter.roam_addParameter(Parameter.TerminalActionCodeDenial, (long)57092);
                RUAParameter.roam_addParameter(Parameter.TerminalActionCodeOnline, (long)57093);
                RUAParameter.roam_addParameter(Parameter.TerminalApplicationIdentifier, (long)40710);
                RUAParameter.roam_addParameter(Parameter.TerminalCapabilities, (long)40755);
                RUAParameter.roam_addParameter(Parameter.TerminalConfiguration, (long)57149);
                RUAParameter.roam_addParameter(Parameter.TerminalCountryCode, (long)40730);
                RUAParameter.roam_addParameter(Parameter.TerminalDecisionafterGenerateAC, (long)57137);
                RUAParameter.roam_addParameter(Parameter.TerminalFloorLimit, (long)40731);
                RUAParameter.roam_addParameter(Parameter.TerminalIdentification, (long)40732);
                RUAParameter.roam_addParameter(Parameter.TerminalOptions, (long)57099);
                RUAParameter.roam_addParameter(Parameter.TerminalRiskManagementData, (long)40733);
                RUAParameter.roam_addParameter(Parameter.TerminalType, (long)40757);
                RUAParameter.roam_addParameter(Parameter.ThresholdValue, (long)57095);
                RUAParameter.roam_addParameter(Parameter.Track1Data, (long)86);
                RUAParameter.roam_addParameter(Parameter.Track2DataMasterCard, (long)40811);
                // This is the same case as line 83: two Parameters with one number, each still
                // mapped under its own name.
                RUAParameter.roam_addParameter(Parameter.Track2DataContactless, (long)40811);
                RUAParameter.roam_addParameter(Parameter.Track2EquivalentData, (long)87);
                RUAParameter.roam_addParameter(Parameter.TransactionCertificateDataObjectList, (long)151);
                RUAParameter.roam_addParameter(Parameter.TransactionCertificateHashValue, (long)152);
                RUAParameter.roam_addParameter(Parameter.TransactionClass, (long)57165);
                RUAParameter.roam_addParameter(Parameter.TransactionCurrencyCode, (long)24362);
                RUAParameter.roam_addParameter(Parameter.TransactionCurrencyExponent, (long)24374);
                RUAParameter.roam_addParameter(Parameter.TransactionDate, (long)154);
                RUAParameter.roam_addParameter(Parameter.TransactionForcedOnline, (long)57116);
                RUAParameter.roam_addParameter(Parameter.TransactionPersonalIdentificationNumberData, (long)153);
                RUAParameter.roam_addParameter(Parameter.TransactionReferenceCurrency, (long)40764);
                RUAParameter.roam_addParameter(Parameter.TransactionReferenceCurrencyExponent, (long)40765);
                RUAParameter.roam_addParameter(Parameter.TransactionSequenceCounter, (long)40769);
                RUAParameter.roam_addParameter(Parameter.TransactionStatusInformation, (long)155);
                RUAParameter.roam_addParameter(Parameter.TransactionTime, (long)40737);
                RUAParameter.roam_addParameter(Parameter.TransactionType, (long)156);
                RUAParameter.roam_addParameter(Parameter.TransactionTypeDescription, (long)57200);
                RUAParameter.roam_addParameter(Parameter.TerminalVerificationResults, (long)149);
                RUAParameter.roam_addParameter(Parameter.UnpredictableNumber, (long)40759);
                RUAParameter.roam_addParameter(Parameter.VerificationonlyTransactionFlag, (long)57205);
                RUAParameter.roam_addParameter(Parameter.TransactionCategoryCode, (long)40787);
                RUAParameter.roam_addParameter(Parameter.VisaContactlessOfflineAvailableSpendingAmount, (long)40797);
                RUAParameter.roam_addParameter(Parameter.VisaDebitOptOut, (long)14647841);
                RUAParameter.roam_addParameter(Parameter.VisaTerminalEntryCapability, (long)57194);
                RUAParameter.roam_addParameter(Parameter.WrapperforIssuerScriptTagWithIncorrectLength, (long)57100);
                RUAParameter.roam_addParameter(Parameter.ApplicationReferenceCurrency, (long)40763);
                RUAParameter.roam_addParameter(Parameter.ApplicationReferenceCurrencyExponent, (long)40771);
                RUAParameter.roam_addParameter(Parameter.CardholderNameExtended, (long)40715);
                RUAParameter.roam_addParameter(Parameter.DataAuthenticationCode, (long)40773);
                // FCITemplate gets its own key under its own text, separate from
                // FileControlInformationTemplate registered above.
                RUAParameter.roam_addParameter(Parameter.FCITemplate, (long)111);
                RUAParameter.roam_addParameter(Parameter.IssuerActionCodeDefault, (long)40717);
                RUAParameter.roam_addParameter(Parameter.IssuerActionCodeDenial, (long)40718);
                RUAParameter.roam_addParameter(Parameter.IssuerActionCodeOnline, (long)40719);
                RUAParameter.roam_addParameter(Parameter.IssuerCodeTableIndex, (long)40721);
                RUAParameter.roam_addParameter(Parameter.IssuerPublicKeyCertificate, (long)144);
                RUAParameter.roam_addParameter(Parameter.LowerConsecutiveOfflineLimit, (long)40724);
                RUAParameter.roam_addParameter(Parameter.PersonalIdentificationNumberTryCounter, (long)40727);
                RUAParameter.roam_addParameter(Parameter.ShortFileIndicator, (long)136);
                RUAParameter.roam_addParameter(Parameter.Track1DiscretionaryData, (long)40735);
                RUAParameter.roam_addParameter(Parameter.Track2DiscretionaryData, (long)40736);
                RUAParameter.roam_addParameter(Parameter.UpperConsecutiveOfflineLimit, (long)40739);
                RUAParameter.roam_addParameter(Parameter.CVC3, (long)40801);
                RUAParameter.roam_addParameter(Parameter.PCVC3, (long)40802);
                RUAParameter.roam_addParameter(Parameter.LogEntry, (long)40781);
                RUAParameter.roam_addParameter(Parameter.IssuerURL, (long)24400);
                RUAParameter.roam_addParameter(Parameter.VLPAvailableFunds, (long)40825);
                RUAParameter.roam_addParameter(Parameter.VLPFundsLimit, (long)40823);
                RUAParameter.roam_addParameter(Parameter.VLPIssuerAuthorisationCode, (long)40820);
                RUAParameter.roam_addParameter(Parameter.VLPSingleTransactionLimit, (long)40824);
                RUAParameter.roam_addParameter(Parameter.TerminalCompatibilityIndicator, (long)40786);
                RUAParameter.roam_addParameter(Parameter.VLPResetThreshold, (long)40813);
                RUAParameter.roam_addParameter(Parameter.VLPTerminalTransactionLimit, (long)40827);
                RUAParameter.roam_addParameter(Parameter.LastOnlineApplicationTransactionCounterRegister, (long)40723);
                RUAParameter.roam_addParameter(Parameter.PUNATCTrack1, (long)40803);
                RUAParameter.roam_addParameter(Parameter.NATCTrack2, (long)40807);
                RUAParameter.roam_addParameter(Parameter.CVC3Track1, (long)40800);
                RUAParameter.roam_addParameter(Parameter.NATCTrack1, (long)40804);
                RUAParameter.roam_addParameter(Parameter.PCVC3Track2, (long)40805);
                RUAParameter.roam_addParameter(Parameter.CertificationAuthorityPKI, (long)40738);
                RUAParameter.roam_addParameter(Parameter.IssuerScriptIdentifier, (long)40728);
                RUAParameter.roam_addParameter(Parameter.MerchantNameLocation, (long)40782);
                RUAParameter.roam_addParameter(Parameter.VLPTerminalSupportIndicator, (long)40826);
                RUAParameter.roam_addParameter(Parameter.AccountType, (long)24407);
                RUAParameter.roam_addParameter(Parameter.TerminalTransactionQualifiers, (long)40806);
                RUAParameter.roam_addParameter(Parameter.CardTransactionQualifiers, (long)40812);
                // Many entries from here on pass 0. They are still registered by name, since the
                // number plays no part in either map.
                RUAParameter.roam_addParameter(Parameter.BatteryLevel, (long)0);
                RUAParameter.roam_addParameter(Parameter.IsDeviceCharging, (long)0);
                RUAParameter.roam_addParameter(Parameter.CardExpDate, (long)0);
                RUAParameter.roam_addParameter(Parameter.CardType, (long)0);
                RUAParameter.roam_addParameter(Parameter.Command, (long)0);
                // This shares its number with RoamEncryptedEMVdata. That does not matter, because
                // each Parameter keeps a separate name entry.
                RUAParameter.roam_addParameter(Parameter.EncryptedTrack, (long)14647843);
                RUAParameter.roam_addParameter(Parameter.PackedEncryptedTrack, (long)0);
                RUAParameter.roam_addParameter(Parameter.EncryptedTrackDataMode, (long)0);
                RUAParameter.roam_addParameter(Parameter.ErrorCode, (long)0);
                RUAParameter.roam_addParameter(Parameter.ErrorDetails, (long)0);
                RUAParameter.roam_addParameter(Parameter.FormatID, (long)0);
                RUAParameter.roam_addParameter(Parameter.KSN, (long)14647845);
                RUAParameter.roam_addParameter(Parameter.EncryptedIsoPinBlock, (long)0);
                RUAParameter.roam_addParameter(Parameter.Last4PANDigits, (long)0);
                RUAParameter.roam_addParameter(Parameter.ListOfApplicationIdentifiers, (long)0);
                RUAParameter.roam_addParameter(Parameter.OnGuardModeStatus, (long)0);
                RUAParameter.roam_addParameter(Parameter.PartialTrackData, (long)0);
                RUAParameter.roam_addParameter(Parameter.ReaderVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.ResponseCode, (long)0);
                RUAParameter.roam_addParameter(Parameter.ResponseType, (long)0);
                RUAParameter.roam_addParameter(Parameter.RawResponse, (long)0);
                RUAParameter.roam_addParameter(Parameter.Track2Data, (long)0);
                RUAParameter.roam_addParameter(Parameter.Track3Data, (long)0);
                RUAParameter.roam_addParameter(Parameter.Track1Status, (long)0);
                RUAParameter.roam_addParameter(Parameter.Track2Status, (long)0);
                RUAParameter.roam_addParameter(Parameter.Track3Status, (long)0);
                RUAParameter.roam_addParameter(Parameter.VirtualTrackData, (long)0);
                // The SystemCount members and the counters registered later under other names,
                // such as PowerCycles and KeyHit, are separate Parameters. Each resolves only from
                // its own exact text.
                RUAParameter.roam_addParameter(Parameter.SystemCountPowerON, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountKeyHit, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountTotalSwipes, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountAudioJackInsertions, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountUSBEvent, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountBadSwipes, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountFallbackSwipes, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountChipInsertions, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountPowerOnFailForChipCards, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountAPDUFailForChipCards, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountRFWupa, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountClessActivateFail, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountClessAPDUFail, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountCharges, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountBluetoothConnectionsLost, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountOutOfBattery, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountCompleteCharge, (long)0);
                RUAParameter.roam_addParameter(Parameter.SystemCountCommands, (long)0);
                RUAParameter.roam_addParameter(Parameter.ReaderVersionInfo, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVTLVData, (long)0);
                // This is the only entry with an explicit name. getStringFromParameter returns
                // this string rather than the enum member name, and getParameterFromString only
                // recognises this string for this Parameter.
                RUAParameter.roam_addParameterAndName(Parameter.MobileSDKContactlessMSR, "MobileSDK_MSRContactless", (long)0);
                RUAParameter.roam_addParameter(Parameter.P2Field, (long)0);
                RUAParameter.roam_addParameter(Parameter.DiscoverDPASPseudoTrack1Data, (long)0);
                RUAParameter.roam_addParameter(Parameter.DiscoverDPASPseudoTrack2Data, (long)0);
                RUAParameter.roam_addParameter(Parameter.KeyMappingInfo, (long)0);
                RUAParameter.roam_addParameter(Parameter.ForceOnlinePIN, (long)14647856);
                RUAParameter.roam_addParameter(Parameter.EnableContactlessPINBypass, (long)14647857);
                RUAParameter.roam_addParameter(Parameter.FirmwareVersionString, (long)0);
                RUAParameter.roam_addParameter(Parameter.EncryptedEMVData, (long)0);
                // Parameter.Unknown is registered under "Unknown". After initialize,
                // getStringFromParameter(Parameter.Unknown) returns "Unknown", while before
                // initialize it returns "<unknown>". getParameterFromString("Unknown") returns
                // Parameter.Unknown, which is the same value a failed lookup returns, so a caller
                // cannot tell the two cases apart.
                RUAParameter.roam_addParameter(Parameter.Unknown, (long)0);
                RUAParameter.roam_addParameter(Parameter.OutcomeParameterSet, (long)0);
                RUAParameter.roam_addParameter(Parameter.FirmwareChecksum, (long)0);
                RUAParameter.roam_addParameter(Parameter.TipAmount, (long)0);
                RUAParameter.roam_addParameter(Parameter.ZipCode, (long)0);
                RUAParameter.roam_addParameter(Parameter.EnableUSQuickChipMode, (long)14647858);
                RUAParameter.roam_addParameter(Parameter.EnableUSDebitCreditMenu, (long)14647859);
                RUAParameter.roam_addParameter(Parameter.USDebitCreditMenuFilter, (long)14647860);
                RUAParameter.roam_addParameter(Parameter.ApplicationSelectionRegisteredProprietaryData, (long)40714);
                RUAParameter.roam_addParameter(Parameter.RSAEncryptedDataWM, (long)14647879);
                RUAParameter.roam_addParameter(Parameter.RSAEncryptedDataOAEP, (long)14647877);
                RUAParameter.roam_addParameter(Parameter.CardSecurityCode, (long)14647844);
                RUAParameter.roam_addParameter(Parameter.RSAKeyIDOAEP, (long)14647878);
                RUAParameter.roam_addParameter(Parameter.RSAKeyIDWM, (long)14647880);
                RUAParameter.roam_addParameter(Parameter.CaptureKeyPress, (long)0);
                RUAParameter.roam_addParameter(Parameter.ReaderVersionInfoExt, (long)0);
                RUAParameter.roam_addParameter(Parameter.OnGuardKSN, (long)14647881);
                RUAParameter.roam_addParameter(Parameter.MinBatteryLevel, (long)14647865);
                RUAParameter.roam_addParameter(Parameter.CardInsertionStatus, (long)0);
                // The 1 here is passed and dropped like every other number, so it has no effect on
                // the maps.
                RUAParameter.roam_addParameter(Parameter.SetE2EKey, (long)1);
                RUAParameter.roam_addParameter(Parameter.EnablePinOnGlass, (long)14647862);
                RUAParameter.roam_addParameter(Parameter.VirtualTrack6Data, (long)14647905);
                RUAParameter.roam_addParameter(Parameter.CustomMenuSelectionResponse, (long)0);
                RUAParameter.roam_addParameter(Parameter.DeviceLogs, (long)0);
                RUAParameter.roam_addParameter(Parameter.ManuallyEnteredPAN, (long)14647846);
                RUAParameter.roam_addParameter(Parameter.ManuallyEnteredExpiryDate, (long)14647847);
                RUAParameter.roam_addParameter(Parameter.RedactedCardNumber, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASMerchantsCount, (long)0);
                RUAParameter.roam_addParameter(Parameter.LastVASErrorMessage, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASExchangedMessageLog, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASData, (long)0);
                RUAParameter.roam_addParameter(Parameter.ShouldProceedWithPayment, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASResponseCodeInfo, (long)0);
                RUAParameter.roam_addParameter(Parameter.VASTransactionTimeout, (long)14647376);
                RUAParameter.roam_addParameter(Parameter.VASCancelMethod, (long)14647377);
                RUAParameter.roam_addParameter(Parameter.VASTransactionResult, (long)14647378);
                RUAParameter.roam_addParameter(Parameter.SwipedDataWKPAN, (long)14647897);
                RUAParameter.roam_addParameter(Parameter.RoamAESEncryptedEMVdata, (long)14647884);
                RUAParameter.roam_addParameter(Parameter.AESKSN, (long)14647882);
                RUAParameter.roam_addParameter(Parameter.SelectRsaOaepPublicKey, (long)0);
                RUAParameter.roam_addParameter(Parameter.DeleteRsaOaepPublicKey, (long)0);
                RUAParameter.roam_addParameter(Parameter.UpdateRsaOaepPublicKeyDynamically, (long)0);
                RUAParameter.roam_addParameter(Parameter.Echo, (long)0);
                RUAParameter.roam_addParameter(Parameter.ComputeMacMasterSession, (long)0);
                RUAParameter.roam_addParameter(Parameter.VerifyMacMasterSession, (long)0);
                RUAParameter.roam_addParameter(Parameter.ComputedMac, (long)0);
                RUAParameter.roam_addParameter(Parameter.VerifyMacResult, (long)0);
                // Underscores and capitals in these member names are kept as written.
                // "INTERAC_TAG_IC_FFI" is the key for this entry, and no lookup ignores case or
                // separators.
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_IC_FFI, (long)40816);
                // This reuses PUNATCTrack1's number. The mapping is still one to one, because only
                // names are stored.
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_IC_CTI, (long)40803);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_TERM_TTI, (long)40793);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_TERM_TTT, (long)40794);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_TERM_FLOORLMT, (long)40799);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_TERM_TOS, (long)40798);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_TERM_MTI, (long)40792);
                // This reuses VisaContactlessOfflineAvailableSpendingAmount's number; that is
                // harmless for the same reason.
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_RECEIPT_LMT, (long)40797);
                RUAParameter.roam_addParameter(Parameter.INTERAC_TAG_RECEIPT_FLG, (long)14648581);
                // "QpsFlag" is the exact key. A string such as "QPSFlag" would return
                // Parameter.Unknown.
                RUAParameter.roam_addParameter(Parameter.QpsFlag, (long)14647380);
                RUAParameter.roam_addParameter(Parameter.QpsLimit, (long)14647384);
                RUAParameter.roam_addParameter(Parameter.CTQFlag, (long)14647385);
                RUAParameter.roam_addParameter(Parameter.MerchantRoutingLimit, (long)14647392);
                RUAParameter.roam_addParameter(Parameter.MerchantRoutingFlag, (long)14647393);
                RUAParameter.roam_addParameter(Parameter.PrintablePAN, (long)14647923);
                // This reuses TerminalCompatibilityIndicator's number, and the next line reuses
                // TransactionCategoryCode's. Both are harmless here.
                RUAParameter.roam_addParameter(Parameter.JspeedyTerminalCompatibilityIndicator, (long)40786);
                RUAParameter.roam_addParameter(Parameter.JspeedyDynamicTerminalInterchangeProfile, (long)40787);
                RUAParameter.roam_addParameter(Parameter.JspeedyCombinationOptions, (long)14648642);
                RUAParameter.roam_addParameter(Parameter.JspeedyStaticTerminalInterchangeProfile, (long)14648648);
                RUAParameter.roam_addParameter(Parameter.ExpectedOverallFirmwareVersion, (long)14647408);
                RUAParameter.roam_addParameter(Parameter.ExpectedDynamicConfigurationVersion, (long)14647409);
                RUAParameter.roam_addParameter(Parameter.ExpectedStaticSoftwareVersion, (long)14647410);
                RUAParameter.roam_addParameter(Parameter.TransactionMode, (long)14648331);
                RUAParameter.roam_addParameter(Parameter.PaymentAccountReference, (long)40740);
                RUAParameter.roam_addParameter(Parameter.E2EEMode, (long)0);
                RUAParameter.roam_addParameter(Parameter.EncryptionPANEndType, (long)0);
                RUAParameter.roam_addParameter(Parameter.EncryptionType, (long)0);
                RUAParameter.roam_addParameter(Parameter.PaddingType, (long)0);
                RUAParameter.roam_addParameter(Parameter.MSRFormat, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVFormat, (long)0);
                RUAParameter.roam_addParameter(Parameter.NBin, (long)0);
                RUAParameter.roam_addParameter(Parameter.ExtensiveFlag, (long)0);
                RUAParameter.roam_addParameter(Parameter.CertificateFilesVersionInfo, (long)0);
                RUAParameter.roam_addParameter(Parameter.CustomerScriptsVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.Level1ModuleVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.Level2ModuleVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.KernelModuleVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.E2EEModuleVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.AppleVASModuleVersion, (long)0);
                RUAParameter.roam_addParameter(Parameter.CustomerScriptsHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.Level1ModuleHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.Level2ModuleHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.KernelModuleHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.E2EEModuleHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.AppleVASModuleHash, (long)0);
                RUAParameter.roam_addParameter(Parameter.USRBuildId, (long)0);
                RUAParameter.roam_addParameter(Parameter.APDUAnswer, (long)14647848);
                RUAParameter.roam_addParameter(Parameter.DateTimeCapabilitiesLockState, (long)0);
                RUAParameter.roam_addParameter(Parameter.DateTimeCapabilitiesExclusiveUseState, (long)0);
                RUAParameter.roam_addParameter(Parameter.First6PANDigits, (long)0);
                RUAParameter.roam_addParameter(Parameter.VirtualTrack5, (long)0);
                RUAParameter.roam_addParameter(Parameter.PowerCycles, (long)0);
                RUAParameter.roam_addParameter(Parameter.KeyHit, (long)0);
                RUAParameter.roam_addParameter(Parameter.MAGStripeSwypes, (long)0);
                RUAParameter.roam_addParameter(Parameter.AudioConnectorIn, (long)0);
                RUAParameter.roam_addParameter(Parameter.USBConnections, (long)0);
                RUAParameter.roam_addParameter(Parameter.MAGSwypeFailures, (long)0);
                RUAParameter.roam_addParameter(Parameter.FallbackToDip, (long)0);
                RUAParameter.roam_addParameter(Parameter.TotalDipTimes, (long)0);
                RUAParameter.roam_addParameter(Parameter.ICPowerOnFailures, (long)0);
                RUAParameter.roam_addParameter(Parameter.ICAPDUFailures, (long)0);
                RUAParameter.roam_addParameter(Parameter.RFWUPACalls, (long)0);
                RUAParameter.roam_addParameter(Parameter.RFActivationFailures, (long)0);
                RUAParameter.roam_addParameter(Parameter.RFAPDUFailures, (long)0);
                RUAParameter.roam_addParameter(Parameter.TimesCharge, (long)0);
                RUAParameter.roam_addParameter(Parameter.BTDisconnections, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryOut, (long)0);
                RUAParameter.roam_addParameter(Parameter.CompleteCharge, (long)0);
                RUAParameter.roam_addParameter(Parameter.CommandsProcessed, (long)0);
                RUAParameter.roam_addParameter(Parameter.ProductName, (long)14647412);
                RUAParameter.roam_addParameter(Parameter.ExtendedPOSEntryMode, (long)14647652);
                RUAParameter.roam_addParameter(Parameter.DOLFormat, (long)14647849);
                RUAParameter.roam_addParameter(Parameter.SwipedDataTrack1, (long)14647894);
                RUAParameter.roam_addParameter(Parameter.SwipedDataTrack2, (long)14647895);
                RUAParameter.roam_addParameter(Parameter.SwipedDataTrack3, (long)14647896);
                RUAParameter.roam_addParameter(Parameter.VasSetMode, (long)14647379);
                RUAParameter.roam_addParameter(Parameter.MinimumRelayResistanceGracePeriod, (long)14647602);
                RUAParameter.roam_addParameter(Parameter.MaximumRelayResistanceGracePeriod, (long)14647603);
                RUAParameter.roam_addParameter(Parameter.MifareUltralightUUID, (long)0);
                RUAParameter.roam_addParameter(Parameter.MifareUltralightLanguageCode, (long)0);
                RUAParameter.roam_addParameter(Parameter.MifareUltralightText, (long)0);
                RUAParameter.roam_addParameter(Parameter.MagStripeFallbackRules, (long)14647876);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoStatus, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoPowerType, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoCapacity, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoCapacityLevel, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoCycles, (long)0);
                RUAParameter.roam_addParameter(Parameter.BatteryInfoTemperature, (long)0);
                // ErrorCode was already added earlier in this list. The duplicate Add throws, the
                // exception is caught, and the first entry stays unchanged.
                RUAParameter.roam_addParameter(Parameter.ErrorCode, (long)0);
                RUAParameter.roam_addParameter(Parameter.BalanceReadBeforeGenAC, (long)14647556);
                RUAParameter.roam_addParameter(Parameter.BalanceReadAfterGenAC, (long)14647557);
                RUAParameter.roam_addParameter(Parameter.OfflineAccumulatorBalance, (long)40784);
                RUAParameter.roam_addParameter(Parameter.RawTags, (long)0);
                RUAParameter.roam_addParameter(Parameter.UnknownTags, (long)0);
                RUAParameter.roam_addParameter(Parameter.DeviceInfo, (long)0);
                RUAParameter.roam_addParameter(Parameter.DeviceInfoRaw, (long)0);
                RUAParameter.roam_addParameter(Parameter.IAPStatus, (long)0);
                RUAParameter.roam_addParameter(Parameter.DOLData, (long)0);
                RUAParameter.roam_addParameter(Parameter.ResponseData, (long)0);
                // Members written in capitals with underscores are registered under that exact
                // text. For example, "EMV_REQUEST_TRANSACTION_AMOUNT" is the key that
                // getParameterFromString needs for this entry.
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_TRANSACTION_AMOUNT, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_CASH_BACK_AMOUNT, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_GOODS_AND_SERVICES_AMOUNT, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVDATA_REQUEST_APPSELECTION, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_GET_DATA, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_EMV_CDA_DATA, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVDATA_REQUEST_ALLOW_PARTIAL_AID, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_MK_PAN_PIN_KSN, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_ACQUIRER_REFERENCE, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_DATE_IN_EMV_FORMAT, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVDATA_REQUEST_MAX_TAC_IAC_DENIAL, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_INPUT_DATA_OFFSET, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMVDATA_REQUEST_MAX_TRANS_AMOUNT, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_ALLOW_CASH_AFTER_PIN, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_PARTIAL_ONLINE_DOL, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_CONTACTLESS_TAGS_TO_POST_TO_TRANS_DATA, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_ONLINE_RESPONSE_DATA, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_ISSUER_RESPONSE, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_OPTIONAL_ISSUER_DATA, (long)0);
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_REVOCATION_LIST_SOURCE, (long)0);
                // When this block ends, the only duplicate seen is the second ErrorCode call. Its
                // forward Add threw before the reverse Add ran, so neither map changed, and both
                // maps hold the same count as long as no other Add threw. Nothing in the class
                // ever removes entries, so these registrations last as long as the static fields
                // do.
                RUAParameter.roam_addParameter(Parameter.EMV_REQUEST_REVOCATION_LIST_LOCATION, (long)0);
            }
        }

        /// <summary>
        /// Registers p under p.ToString() in both directions. The val argument is accepted but
        /// never read.
        /// </summary>
        private static void roam_addParameter(Parameter p, long val)
        {
            // Two enum members with the same underlying value produce the same ToString result. In
            // that case the second one's name Add fails, leaving a forward entry with no matching
            // reverse entry.
            string item = p.ToString();
            // If the first Add throws, the second Add is skipped, so a repeated Parameter never
            // reaches the name map. If the first succeeds and the second throws, the two maps fall
            // out of step.
            try
            {
                // A repeated Parameter fails here, and control jumps straight to the catch. The
                // method then returns normally, so the caller in initialize carries on with the
                // next registration.
                paramToNameMapping.Add(p, item);
                nameToParamMapping.Add(item, p);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Same as roam_addParameter, but with a caller-supplied name s. A null s throws
        /// ArgumentNullException from the name map. That is not an ArgumentException caught here,
        /// so it escapes after the forward entry has already been added.
        /// </summary>
        private static void roam_addParameterAndName(Parameter p, string s, long val)
        {
            // The val argument is not read here either, so s is the only input besides p that
            // affects the maps.
            try
            {
                // If s already names a different Parameter, this forward Add succeeds but the
                // reverse Add throws. The result is that getStringFromParameter(p) returns s,
                // while getParameterFromString(s) still returns the Parameter that claimed s
                // first.
                paramToNameMapping.Add(p, s);
                nameToParamMapping.Add(s, p);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Returns the registered name for p. It returns the literal "&lt;unknown&gt;" when p is
        /// unregistered or initialize() has not run. The lookup is a linear scan, so its cost grows
        /// with the size of the table.
        /// </summary>
        public static string getStringFromParameter(Parameter p)
        {
            // Keys in the forward map are unique, so at most one pair can match. The order of
            // enumeration therefore never changes the result; it only changes how many pairs are
            // checked before the match. Run initialize to completion before calling this, because
            // Dictionary does not support being read while another thread is still adding to it.
            foreach (KeyValuePair<Parameter, string> param_to_name in paramToNameMapping)
            {
                // Enum == compares underlying values. A Parameter value with no forward entry,
                // including any value cast from a number that was never registered, matches
                // nothing and falls through to the default.
                if (param_to_name.Key == p)
                {
                    return param_to_name.Value;
                }
            }
            // "<unknown>" is never registered as a name. Passing this result back into
            // getParameterFromString returns Parameter.Unknown, so an unregistered Parameter
            // always round-trips to Parameter.Unknown.
            return "<unknown>";
        }

        /// <summary>
        /// Returns the Parameter registered under exactly s. Matching is ordinal and
        /// case-sensitive, so "pan" does not find PAN. A null s or an unregistered name returns
        /// Parameter.Unknown.
        /// </summary>
        public static Parameter getParameterFromString(string s)
        {
            // Before initialize has run this map is empty, the loop body never executes, and every
            // input, including valid names, returns Parameter.Unknown.
            foreach (KeyValuePair<string, Parameter> name_to_param in nameToParamMapping)
            {
                // String == compares by value, so a null s matches no key and the loop runs to the
                // end.
                if (name_to_param.Key == s)
                {
                    // The value returned is whichever Parameter first claimed this name, because
                    // later Adds for the same name were dropped in the registration helpers.
                    return name_to_param.Value;
                }
            }
            // This is also the value stored for the registered name "Unknown". A caller that needs
            // to know whether a string was really recognised cannot rely on this result alone.
            return Parameter.Unknown;
        }

    }
}

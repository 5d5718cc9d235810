namespace melmelor {
    /// <summary>The ConfigurationManager is used to print your preferences and values to the devise display, read versions, beeping during specific device actions, set features in the device, perform RKI (remote key injection), perform bluetoth paring, etc</summary>
    public interface ConfigurationManager {
        /// <summary>Used to print your preferences to device display with low level access.</summary>
        /// <param name="command">Print the command to read to the device display.</param>
        void sendRawCommand(string command, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to generate beeping for all device type.</summary>
        /// <param name="deviceResponseHandler">
        ///              The DeviceResponseHandler interface to give feedback to user.
        /// </param>
        void generateBeep(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to clear the title line in the device display.</summary>
        void clearDisplay(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to get the capabilities of the device.</summary>
        void getDeviceCapabilities(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to initiate AID commands to manage AIDS list in the device.</summary>
        [System.Obsolete()]
        void clearAIDSList(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to initiate public key commands to manage PKs list in the device.</summary>
        [System.Obsolete()]
        void clearPublicKeys(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to submit a list of Application Identifsar (AID)s
        /// The application allows you to chose contact or contactless submitting AID list.</summary>
        [System.Obsolete()]
        void submitAIDList(System.Collections.Generic.HashSet<ApplicationIdentifier> applicationIdentifiers, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to submit a contactless list Application Identifsar (AID)s
        /// The application allows you to chose contact or contactless submitting AID list.</summary>
        [System.Obsolete()]
        void submitContactlessAIDList(System.Collections.Generic.HashSet<ApplicationIdentifier> applicationIdentifiers, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to initiate AID commands to configure AIDS list in the device.</summary>
        void submitAIDWithTLVDataList(System.Collections.Generic.HashSet<ApplicationIdentifier> applicationIdentifiers, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to submit a public key for chip card transaction.
        /// The Custom Command (Command Code 12-1000) is used to submit public keys to the device for chip card transactions.
        /// Only ![verified](Command_Validity_Status.html "defines the raw command that are validated to work with this function")
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void submitPublicKey(PublicKey publicKey, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to configure the amount  Data Object List (DOL).
        /// Only ![verified](Command_Validity_Status.html "defines the raw command that are validated to work with this function")
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void setAmountDOL(System.Collections.Generic.List<Parameter> parameterList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to configure the merchant DOL for the contactless online transaction data.
        /// Only ![verified](Command_Validity_Status.html "defines the raw command that are validated to work with this function")
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void setContactlessOnlineDOL(System.Collections.Generic.List<Parameter> parameterList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to configure the merchant DOL for the contact online transaction data.
        /// Only ![verified](Command_Validity_Status.html "defines the raw command that are validated to work with this function")
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void setOnlineDOL(System.Collections.Generic.List<Parameter> parameterList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to configure merchant parameter to read the Contact Transaction response DOL data.
        /// Will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void setResponseDOL(System.Collections.Generic.List<Parameter> parameterList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Used to configure the merchant DOL for the CONTACTLESS TRANSACTION RESPONSE data.
        /// Only ![verified](Command_Validity_Status.html "defines the raw command that are validated to work with this function")
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void setContactlessResponseDOL(System.Collections.Generic.List<Parameter> parameterList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Expected  AMOUNT DATA OBJECT LIST (DOL) that EMV kernel is expet to receive
        /// 1) Application will call setAmountDOL(List< Parameter > parameterList) before any EMV transaction.
        /// 2) For inquiry operation application will ignore this command and return positive respose.</summary>
        void setExpectedAmountDOL(System.Collections.Generic.List<Parameter> parameterList);

        /// <summary>Expected  ONLINE DATA OBJECT LIST (DOL) that EMV kernel expect to receive
        /// 1) Application will call setOnlineDOL(List< Parameter > parameterList) before any EMV transaction.
        /// 2) For inquiry operation application will ignore this command and return positive response.</summary>
        void setExpectedOnlineDOL(System.Collections.Generic.List<Parameter> parameterList);

        /// <summary>Expected  ONLINE CONTACTLESS DATA OBJECT LIST (DOL) that EMV kernel expect to receive
        /// 1) Application will call setContactlessOnlineDOL(List< Parameter > parameterList) before any EMV transaction.
        /// 2) For inquiry operation application should call setContactlessOnlineDOL(List< Parameter > parameterList) before inquiry.</summary>
        void setExpectedContactlessOnlineDOL(System.Collections.Generic.List<Parameter> parameterList);

        /// <summary>Expected RESPONSE DATA OBJECT LIST (DOL) that EMV kernel expect to receive
        /// 1) Application will call setResponseDOL(List< Parameter > parameterList) before any EMV transaction.
        /// 2) For inquiry operation application will call setResponseDOL(List< Parameter > parameterList) before inquiry.</summary>
        void setExpectedResponseDOL(System.Collections.Generic.List<Parameter> parameterList);

        /// <summary>Expected CONTACTLESS RESPONSE DATA OBJECT LIST (DOL) that EMV kernel expect to receive
        /// 1) Application will call setContactlessResponseDOL(List< Parameter > parameterList) before any EMV transaction.
        /// 2) For inquiry operation application should call setContactlessResponseDOL(List< Parameter > parameterList) before inquiry.</summary>
        void setExpectedContactlessResponseDOL(System.Collections.Generic.List<Parameter> parameterList);

        /// <summary>Use to configure your preferences for contactless transactions
        /// Only verified
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        [System.Obsolete()]
        void configureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported, bool enableCryptogram17, bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip, bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Use to configure your preferences for contactless transactions
        /// Only verified
        /// commands will be sent to the device.  It will not provide feedback if the command was accepted or not.</summary>
        void configureContactlessTransactionsOptions(bool isCVMSupported, bool isAMEXSupported, bool enableCryptogram17, bool enableOnlineCryptogram, bool enableOnline, bool enableMagStripe, bool enableMagChip, bool enableQVSDC, bool enableMSD, bool isDPASEmvSupported, bool isDPASMsrSupported, int contactlessOutcomeDisplayTime, bool disableIssuerScript, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Enables the support for contactless cards and/or contactless devices on the RP45BT.</summary>
        [System.Obsolete()]
        void enableContactless(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Disables the support for contactless cards and/or contactless devices on the RP45BT.
        /// By default, the support for contactless cards and devices are disabled.</summary>
        [System.Obsolete()]
        void disableContactless(DeviceResponseHandler deviceResponseHandler);

        /// <summary>Configures the user preferences.
        /// The following settings can be configured.
        /// <ul>
        /// <li>Display compatible card insertion clock value in seconds. Valid value: 01-30.</li>
        ///         <li>Display user menu is supported or not. Applicable to uniPAY III, uniMag III</li>
        ///         <li>Merchant language setting.</li>
        ///         <li>The display backlight always on/time off setting.</li>
        /// </ul></summary>
        [System.Obsolete()]
        void configureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode, byte pinPadOptions, byte backlightControl, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Configures the user preferences.</summary>
        [System.Obsolete()]
        void configureUserInterfaceOptions(int cardInsertionTimeout, string merchantLanguageCode, byte pinPadOptions, byte backlightControl, bool extendedMode, int numberLanguage, bool cardHolderLanguageMenu, string[] cardHolderLanguageList, DeviceResponseHandler deviceResponseHandler);

        /// <summary>Reads the application version, serial number, KSN, and model number information of the device.</summary>
        void readVersion(DeviceResponseHandler devResponseHandler);

        /// <summary>
        /// Extended form of readVersion; results come back through the handler's onResponse, keyed
        /// by Parameter.
        /// </summary>
        void readVersionExt(DeviceResponseHandler devResponseHandler);

        /// <summary>Set the timeout value for all the commands sent to the roam reader.</summary>
        /// <param name="timeout">In milliseconds, can not be less then 500 millisecond</param>
        void setCommandTimeout(int timeout);

        /// <summary>RKI - Reads the Key Serial Number - COMMAND_CODE_DEVICE_READ_KSN</summary>
        void retrieveKSN(DeviceResponseHandler devResp);

        /// <summary>Reset the device - COMMAND_CODE_DEVICE_RESET</summary>
        void resetDevice(DeviceResponseHandler devResp);

        /// <summary>Revoke the old public key - COMMAND_CODE_DEVICE_REVOKE_PUBLIC_KEY</summary>
        void revokePublicKey(PublicKey key, DeviceResponseHandler devResp);

        /// <summary>RKI - Load the session key with old master key - COMMAND_CODE_LOAD_SESSION_KEY</summary>
        void loadSessionKey(int keyLength, string sessionKeyLocator, string masterKeyLocator, string encryptedKey, string checkValue, string id, DeviceResponseHandler devResp);

        /// <summary>RKI - Load the session key with old master key - COMMAND_CODE_LOAD_SESSION_KEY</summary>
        void loadSessionKey(int keyLength, KeyUsage keyUsage, string sessionKeyLocator, string masterKeyLocator, string encryptedKey, string checkValue, string id, DeviceResponseHandler devResp);

        /// <summary>RKI - Reads the Key Match Pattern register - COMMAND_CODE_DEVICE_READ_KEY_MAP_INFO</summary>
        void readKeyMapInfo(DeviceResponseHandler devResponseHandler);

        /// <summary>Set Energy Saver Mode time - COMMAND_CODE_ENERGY_SAVER_MODE_TIME</summary>
        [System.Obsolete()]
        void setEnergySaverModeTime(int time, DeviceResponseHandler devResp);

        /// <summary>Set Shut Down Mode time - COMMAND_CODE_SHUT_DOWN_MODE_TIME</summary>
        [System.Obsolete()]
        void setShutDownModeTime(int time, DeviceResponseHandler devResp);

        /// <summary>Get the device statistic information of a specific merchants product history, along with other identification information.
        /// Response Example:
        /// Domestic magstripe read count = 00051146(0x0000C7CA, 51146)
        /// International magstripe read count = 00000566(0x0000023C, 566)
        /// Total magstripe read count = 00051712(0x0000CA3C, 51712
        /// Domestic EMV contact transactions = 00004415(0x0000113F, 4415)
        /// International EMV contact transactions = 00000046(0x0000002E, 46)
        /// Total EMV contact transactions = 00004461(0x0000116D, 4461)
        /// Domestic EMV contactless transactions = 00001230(0x000004CE, 1230)
        /// International EMV contactless transactions = 00000001(0x00000001, 1)
        /// Total EMV contactless transactions = 00001231(0x000004CF, 1231)
        /// Battery capacitance = 00006(0x00000006, 6)
        /// Reader Serial Number = 0219600261
        /// Firmware version = 4.220.70.0
        /// Part Number = 88800043-3
        /// Test Results = Pass 01/19/14 23:30:19
        /// Radio Test Results = Pass 01/19/14 23:30:19
        /// Custom Information = 69645336415335325f39303933453032323136353030303236312020202008DAD5533E575409031110242610
        /// Custom Information 2 = 0201360010320298</summary>
        void getDeviceStatistics(DeviceResponseHandler devResp);

        /// <summary>Set firmware version - COMMAND_CODE_SET_FIRMWARE_VERSION</summary>
        void setFirmwareVersion(FirmwareComponentType type, string version, DeviceResponseHandler devResp);

        /// <summary>
        /// The component argument picks which version is returned, and shares its members with
        /// setFirmwareVersion so the two calls can be paired.
        /// </summary>
        void getFirmwareVersion(FirmwareComponentType type, DeviceResponseHandler handler);

        /// <summary>
        /// FirmwareChecksumType has no Overall member, so a checksum can only be asked for one
        /// component at a time.
        /// </summary>
        void getFirmwareChecksumInfo(FirmwareChecksumType type, DeviceResponseHandler handler);

        /// <summary>
        /// Each flag disables one beep, so passing true silences it and false leaves it on.
        /// </summary>
        void configureBeep(bool disableReadMagneticCardBeep, bool disableRemoveCardBeep, bool disableEMVStartTransactionBeep, DeviceResponseHandler handler);

        /// <summary>
        /// Obsolete: the compiler warns on use, but the call still compiles and is still part of
        /// the contract.
        /// </summary>
        [System.Obsolete()]
        void setApplicationSelectionFlag(ApplicationSelectionOption option, DeviceResponseHandler handler);

        /// <summary>
        /// Obsolete like the call above; LanguageCode.Unknown sits at the end of that enum, so it
        /// is not a real language to send.
        /// </summary>
        [System.Obsolete()]
        void changeSystemLanguage(LanguageCode language, DeviceResponseHandler handler);

        /// <summary>Use to enable the DRK (default) RKI mode.</summary>
        void enableRKIMode(DeviceResponseHandler devResp);

        /// <summary>Use to perform an RKI.</summary>
        /// <param name="devResp">
        ///              The DeviceResponse
        /// </param>
        void triggerRKI(string rkmsKey, DeviceResponseHandler devResp);

        /// <summary>Retrieves the card insertion status.
        /// ![card insertion status](CardInsertionStatus.html)</summary>
        void getCardInsertionStatus(DeviceResponseHandler devResp);

        /// <summary>Retrieves the card insertion status.
        /// ![card insertion status](CardInsertionStatus.html)</summary>
        void getCardInsertionStatus(CardInsertionStatusType type, DeviceResponseHandler devResp);

        /// <summary>Set the key location index for KSN to be read.</summary>
        void retrieveKSN(int keyLocationIndex, DeviceResponseHandler devResp);

        /// <summary>Load the E2E key into selected key slot</summary>
        void setE2EKey(int slot, DeviceResponseHandler devResp);

        /// <summary>Command start log record.</summary>
        void startLogRecord(bool transactionLogsOnly, DeviceResponseHandler devResp);

        /// <summary>Command stop log record.</summary>
        void stopLogRecord(DeviceResponseHandler devResp);

        /// <summary>Command start log record via usb port.</summary>
        void startLogRecordViaUSB(DeviceResponseHandler devResp);

        /// <summary>Command stop log record via usb port.</summary>
        void stopLogRecordViaUSB(DeviceResponseHandler devResp);

        /// <summary>Command to retrieve log.</summary>
        void retrieveLog(DeviceResponseHandler devResp);

        /// <summary>Command to delete log.</summary>
        void deleteLog(DeviceResponseHandler devResp);

        /// <summary>Command to reset log.</summary>
        void resetLog(DeviceResponseHandler devResp);

        /// <summary>
        /// Provisioning from a file path. Transfer progress goes to downloadCB, while command
        /// progress and the final result go to devResp, so callers need both.
        /// </summary>
        void performJsonProvisioning(string path, DeviceResponseHandler devResp, IDownloadCallback downloadCB);

        /// <summary>
        /// Same as performJsonProvisioning, but the JSON is given as content instead of a path.
        /// </summary>
        void performJsonProvisioningString(string content, DeviceResponseHandler devResp, IDownloadCallback downloadCB);

        /// <summary>
        /// Partial provisioning takes JSON content like performJsonProvisioningString and reports
        /// through the same two callbacks.
        /// </summary>
        void performPartialJsonProvisioning(string content, DeviceResponseHandler devResp, IDownloadCallback downloadCB);

        /// <summary>
        /// The parameter order is green, red, blue, not the usual red, green, blue, so positional
        /// arguments are easy to swap.
        /// </summary>
        void changeBackgroundColor(int greenColor, int redColor, int blueColor, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Keys are addressed by name; select, delete and dynamic update must all use the same
        /// keyName string.
        /// </summary>
        void selectRsaOaepPublicKey(string keyName, DeviceResponseHandler devResp);

        void deleteRsaOaepPublicKey(string keyName, DeviceResponseHandler devResp);

        /// <summary>
        /// keyFile and signature are passed as strings alongside the name.
        /// </summary>
        void updateRsaOaepPublicKeyDynamically(string keyName, string keyFile, string signature, DeviceResponseHandler devResp);

        /// <summary>ECHO.</summary>
        void echo(DeviceResponseHandler devResp);

        /// <summary>Computes a MAC of Mac data with Master Session key on P7.</summary>
        void computeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string macData, DeviceResponseHandler devResp);

        /// <summary>Computes a MAC of Mac data with Master Session key on P106.</summary>
        void computeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, bool isEncryptedPANIncludedInMacData, int encryptedPANOffset, int encryptedPANLength, string macData, DeviceResponseHandler devResp);

        /// <summary>Verifies a MAC with Master Session key on P106.</summary>
        void verifyMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string mac, string macInputData, DeviceResponseHandler devResp);

        /// <summary>
        /// pinCode travels with every mode. PairingBluetoothMode has gaps in its values, so modes
        /// must be passed by name, not by casting arbitrary integers.
        /// </summary>
        void bluetoothPairing(PairingBluetoothMode pairingMode, string pinCode, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Many of the enums taken here end with Unknown = -1, which is a sentinel, not a
        /// configurable choice.
        /// </summary>
        void setE2EECustomConfig(E2EEMode mode, int nBin, bool extensiveFlag, EncryptionPANEndType panEndEncryptionType, EncryptionType encryptionType, PaddingType paddingType, MSRFormat msrFormat, EMVFormat emvFormat, DeviceResponseHandler deviceResponseHandler);

        void resetE2EECustomConfigToDefault(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Only the level is passed; the range it accepts is not stated by this signature.
        /// </summary>
        void setE2EEObfuscationLevel(int level, DeviceResponseHandler deviceResponseHandler);

        void getE2EECustomConfig(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Unlike the device commands, log capture reports through a plain Action&lt;bool&gt;
        /// instead of a DeviceResponseHandler.
        /// </summary>
        void startLogCapture(string path, System.Action<bool> callback);

        /// <summary>
        /// The bool passed to the callback tells whether stopping succeeded.
        /// </summary>
        void stopLogCapture(System.Action<bool> callback);

        void readCertificateFilesVersion(DeviceResponseHandler deviceResponseHandler);

        void getRKIErrorCode(DeviceResponseHandler devResp);

        /// <summary>GET READER MODULE VERSION</summary>
        void readModuleVersion(DeviceResponseHandler devResp);

        void changeBackgroundImage(string name, DeviceResponseHandler devResp);

        void getSystemCounter(DeviceResponseHandler devResp);

        void readMifareUltralight(DeviceResponseHandler devResp);

        void ledControl(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red, DeviceResponseHandler devResp);

        void getBatteryInfo(DeviceResponseHandler devResp);

        void enableiAP(bool enable, DeviceResponseHandler devResp);

        void resetiAPStatus(DeviceResponseHandler devResp);

        void getiAPStatus(DeviceResponseHandler devResp);

        void readDeviceInfo(DeviceResponseHandler devResp);
    }

    /// <summary>DOL ID</summary>
    public enum DOLId { Amount, Online, Response, ContactlessResponse, ContactlessOnline, Magstripe }

    /// <summary>The DeviceResponseHandler is used to provide information about your transactions back. This interface library integration.</summary>
    public interface DeviceResponseHandler {
        /// <summary>The method invoked by the UnfiedApi when it begins processing each command. Provides progressMessage and additional message information that was transmitted to the device.</summary>
        /// <param name="progressMessage">Progress message on the status of the current command being executed.</param>
        /// <param name="additionalMsg">The resulting text from the device depends on the command sent to the device.</param>
        void onProgress(ProgressMessage progressMessage, string additionalMsg);

        /// <summary>The method is invoked after the device recognize the command. Callback method that receives responses from the device.
        /// The responses passed in the parameter can be traced using the DeviceResponse.Parameter keys.</summary>
        /// <param name="response"> Holds the reponses received from the device.</param>
        void onResponse(System.Collections.Generic.Dictionary<Parameter, object> response);
    }

    /// <summary>
    /// Connection life-cycle callbacks. onError carries only a string, not an ErrorCode.
    /// </summary>
    public interface DeviceStatusHandler {
        void onConnected();
        void onDisconnected();
        void onError(string errorMessage);
    }

    /// <summary>
    /// Display commands, separate from ConfigurationManager; every call reports through its own
    /// handler.
    /// </summary>
    public interface DisplayControl {
        void enableBackLight(bool enable, DeviceResponseHandler handler);

        void clearDisplay(DeviceResponseHandler handler);

        /// <summary>
        /// Row and column are plain ints, and their valid range is not stated by this signature.
        /// </summary>
        void writeText(int row, int column, DisplayTextCharset charset, string text, DeviceResponseHandler handler);

        void returnToHomeScreen(DeviceResponseHandler handler);

        /// <summary>
        /// The charset applies to the title and to every option in the list.
        /// </summary>
        void showMenuOptions(string menuTitle, System.Collections.Generic.List<string> menuOptions, DisplayTextCharset charset, DeviceResponseHandler handler);
    }

    /// <summary>
    /// Values run from 0 in declaration order. Unknown is pinned to -1, so adding members before it
    /// does not move Unknown, but it does shift the members that follow the insertion point.
    /// </summary>
    public enum E2EEMode {
        Teltevo3DesDukptCbc,
        Onguard,
        RsaOeap,
        RsaTalravex,
        Rfu,
        WkPan,
        DukptPanOnly,
        RoamAes,
        Track2Only,
        /// <summary>
        /// -1 lies outside the 0-based run above, so it can never collide with a real mode.
        /// </summary>
        Unknown = -1
    }

    /// <summary>DeviceStatus</summary>
    public enum DeviceStatus { OPEN_DEVICE_SUCCESS, OPEN_DEVICE_FAILED, Unknown }

    /// <summary>
    /// Handed to the app through PairingListener.onLEDPairSequenceConfirmation; the app answers by
    /// calling exactly one of these members.
    /// </summary>
    public interface LEDPairingConfirmationCallback {
        void restartLEDPairingSequence();

        void confirm();

        void cancel();
    }

    /// <summary>
    /// The method names d, e and i are kept as they stand; each one takes a tag and a message.
    /// </summary>
    public interface LoggerInterface {
        void d(string tag, string msg);

        void e(string tag, string msg);

        void i(string tag, string msg);
    }

    /// <summary>
    /// Pairing outcome callbacks. Success, failure and cancel are reported as separate methods.
    /// </summary>
    public interface PairingListener {
        void onPairSucceeded();

        void onPairFailed();

        /// <summary>
        /// The listener receives the LED sequences together with the callback it uses to confirm,
        /// cancel or restart them.
        /// </summary>
        void onLEDPairSequenceConfirmation(System.Collections.Generic.List<LEDSequence> sequences, LEDPairingConfirmationCallback confirmationCallback);

        void onPairCancelled();
    }

    /// <summary>
    /// Progress callbacks for provisioning and download operations.
    /// </summary>
    public interface IDownloadCallback {
        /// <summary>
        /// current counts up toward total, so a percentage is current * 100 / total; for example,
        /// 30 of 120 gives 25.
        /// </summary>
        void onDownloadProgress(int current, int total);

        /// <summary>
        /// The error arrives as a raw int, not as an ErrorCode value.
        /// </summary>
        void onDownloadError(int err);

        void onDownloadComplete();
    }

    /// <summary>
    /// Single completion callback; isSuccess carries the outcome.
    /// </summary>
    public interface LogCaptureCallback {
        void done(bool isSuccess);
    }

    /// <summary>
    /// Values run from 0 in declaration order, so the generic states come first and Unknown is 2,
    /// sitting between them and the ICC and RF states.
    /// </summary>
    public enum CardInsertionStatus {
        CardFullyInserted,
        CardFullyRemoved,
        Unknown,
        ICCFullyRemoved,
        ICCFullyInserted,
        RFFullyRemoved,
        RFFullyInserted
    }

    /// <summary>
    /// ICC=0, SAM=1, RF=2, MIFARE=5 and ICC_OR_RF=16. Values 3, 4 and 6 to 15 have no member.
    /// </summary>
    public enum CardInsertionStatusType {
        ICC,
        SAM,
        RF,
        /// <summary>
        /// Pinned to 5; members added before it do not change its value.
        /// </summary>
        MIFARE = 5,
        /// <summary>
        /// 16 is a standalone value, not a bit flag combining ICC (0) and RF (2).
        /// </summary>
        ICC_OR_RF = 16
    }

    /// <summary>Commands the application may use to communicate with the device.
    /// ![function validity status](Command_Validity_Status.html)</summary>
    public enum Command {
        /// <summary>Generate a beep command.</summary>
        GenerateBeep,
        /// <summary>Get Device capabilities.
        /// Get the functionality the device supports.</summary>
        GetDeviceCapabilities,
        /// <summary>
        /// Obsolete members keep their slot in this enum. Removing or reordering any member shifts
        /// the numeric value of every later command.
        /// </summary>
        [System.Obsolete()]
        ClearAIDSList,
        [System.Obsolete()]
        ClearPublicKeys,
        /// <summary>
        /// The true argument turns any use of this member into a compile error rather than a
        /// warning, yet the member still holds its ordinal.
        /// </summary>
        [System.Obsolete("Not supported by Moby readers", true)]
        WaitForMagneticCardSwipe,
        [System.Obsolete()]
        StopWaitingForMagneticCardSwipe,
        [System.Obsolete()]
        SubmitAIDList,
        [System.Obsolete()]
        SubmitContactlessAIDList,
        [System.Obsolete()]
        SubmitPublicKey,
        [System.Obsolete()]
        SetAmountDOL,
        ConfigureAmountDOLData,
        [System.Obsolete()]
        SetContactlessOnlineDOL,
        ConfigureContactlessOnlineDOLData,
        [System.Obsolete()]
        SetOnlineDOL,
        ConfigureOnlineDOLData,
        [System.Obsolete()]
        SetResponseDOL,
        ConfigureResponseDOLData,
        [System.Obsolete()]
        SetContactlessResponseDOL,
        ConfigureContactlessResponseDOLData,
        /// <summary>
        /// This message ties the SetExpected DOL commands to JSON provisioning; the same members
        /// stay in the enum, so later values do not move.
        /// </summary>
        [System.Obsolete("Not required when performing JSON provisioning")]
        SetExpectedAmountDOL,
        [System.Obsolete("Not required when performing JSON provisioning")]
        SetExpectedOnlineDOL,
        [System.Obsolete("Not required when performing JSON provisioning")]
        SetExpectedResponseDOL,
        [System.Obsolete("Not required when performing JSON provisioning")]
        SetExpectedContactlessOnlineDOL,
        [System.Obsolete("Not required when performing JSON provisioning")]
        SetExpectedContactlessResponseDOL,
        EMVStartTransaction,
        EMVTransactionData,
        EMVCompleteTransaction,
        EMVTransactionStop,
        EMVFinalApplicationSelection,
        DisonnectDevice,
        SendRawCommand,
        [System.Obsolete()]
        ConfigureContactlessTransaction,
        [System.Obsolete()]
        EnableContactless,
        [System.Obsolete()]
        DisableContactless,
        [System.Obsolete()]
        ConfigureUserInterfaceOptions,
        ReadVersion,
        CancelLastCommand,
        BatteryInfo,
        RetrieveKSN,
        ResetDevice,
        RevokePublicKey,
        LoadSessionKey,
        DeviceStatistics,
        ReadKeyMappingInfo,
        [System.Obsolete()]
        EnergySaverModeTime,
        [System.Obsolete()]
        ShutDownModeTime,
        EnableFirmwareUpdateMode,
        getBatteryStatus,
        BatteryInfoWithChargingStatus,
        KeyPadControl,
        UpdateFirmware,
        IsUpdateRequired,
        WaitForCardRemoval,
        DisplayControl,
        [System.Obsolete()]
        SetFirmwareUpdate,
        GetFirmwareUpdate,
        CancelFirmwareUpdate,
        CollectTipAmount,
        [System.Obsolete()]
        SetApplicationSelectionFlag,
        [System.Obsolete()]
        ChangeSystemLanguage,
        EnableRKIMode,
        TriggerRKI,
        ReadVersionExt,
        ClearDisplay,
        CardInsertionStatus,
        SetE2EKey,
        StartLogRecord,
        StopLogRecord,
        StartLogRecordViaUSB,
        StopLogRecordViaUSB,
        RetrieveLog,
        DeleteLog,
        ResetLog,
        GetVASVersion,
        GetVASMerchantCount,
        ClearVASMerchants,
        GetVASErrorMessage,
        ActivateVASExchangedMessageLog,
        DeactivateVASExchangedMessageLog,
        GetVASExchangedMessageLog,
        EnableVASMode,
        GetVASData,
        EnableVASPLSEState,
        SetVASUnpredictableNumber,
        SetVASApplicationVersion,
        AddVASMerchant,
        EnableVASModeForMerchant,
        PerformJsonProvisioning,
        PartialJsonProvisioning,
        DisplayBackgroundColor,
        SelectRsaOaepPublicKey,
        DeleteRsaOaepPublicKey,
        UpdateRsaOaepPublicKeyDynamically,
        Echo,
        ComputeMacMasterSession,
        ComputeMacMasterSessionP106,
        VerifyMacMasterSession,
        DisplayPredefinedScreen,
        BluetoothPairing,
        SetE2EECustomConfig,
        ResetE2EECustomConfigToDefault,
        SetE2EEObfuscationLevel,
        GetE2EECustomConfig,
        ReadCertificateFilesVersion,
        EnableBackLight,
        SetBackLightControl,
        GetRKIErrorCode,
        ReadModuleVersion,
        WaitForInsertion,
        PowerUpCard,
        PowerDownCard,
        ExchangeAPDU,
        ChangeBackgroundImage,
        GetSystemCounter,
        ReadMifareUltralight,
        LedControl,
        GetBatteryInfo,
        EnableiAP,
        ResetiAPStatus,
        GetiAPStatus,
        ReadDeviceInfo,
        RetrievePINPadDOLData
    }

    /// <summary>
    /// Bluetooth=0 and Usb=2; there is no member for 1.
    /// </summary>
    public enum CommunicationType {
        Bluetooth,
        /// <summary>
        /// Pinned to 2, so a cast from 1 yields an unnamed value.
        /// </summary>
        Usb = 2
    }

    /// <summary>
    /// Unknown is 0, which makes it the default value of an unassigned field of this type.
    /// </summary>
    public enum ConfigurationType { Unknown, TDES_DUKPT, RSA_OAEP, OnGuard, AES }

    /// <summary>
    /// Numbering starts at 2, so RP450c=3, MOBY3000=4 and so on up to MOBY6500=9. A default (0)
    /// DeviceType matches no member.
    /// </summary>
    public enum DeviceType {
        /// <summary>
        /// Changing this base value renumbers every device type after it.
        /// </summary>
        RP750x = 2,
        RP450c,
        MOBY3000,
        RP45BT,
        MOBY8500,
        RP45USB,
        MOBY5500,
        MOBY6500,
        DEVICE_TYPE_MOBY45_BLE_USB_4_2,
        DEVICE_TYPE_MOBY45_USB,
        DEVICE_TYPE_MOBY_WIFI
    }

    /// <summary>
    /// Only two charsets exist: EMVL1=0 and EMVL2=1.
    /// </summary>
    public enum DisplayTextCharset { EMVL1, EMVL2 }

    /// <summary>
    /// Same member names and values as MSRFormat, 0 to 9 with Unknown = -1, but a separate type, so
    /// converting between them needs a cast.
    /// </summary>
    public enum EMVFormat {
        Hex,
        BCDNoSentinels,
        BCDWithSentinels,
        HexNoSentinelsPaddedWithSpaces,
        HexNoSentinels,
        AsciiPaddedWithSpaces,
        AsciiPaddedWithSpacesForceEqualsSeparator,
        AsciiForceEnding_F,
        HexForceEnding_F,
        RawTrack,
        Unknown = -1
    }

    /// <summary>
    /// All values are explicit: LastFourDigits_0=0, NoDigit=1, LastTwoDigits=2, LastFourDigits_4=4.
    /// Two members both mean the last four digits, with different numeric values.
    /// </summary>
    public enum EncryptionPANEndType {
        /// <summary>
        /// Declared first but valued 1, so the declaration order here does not match numeric order.
        /// </summary>
        NoDigit = 1,
        /// <summary>
        /// 0 is the default value of this type, so an unset field reads as LastFourDigits_0.
        /// </summary>
        LastFourDigits_0 = 0,
        LastTwoDigits = 2,
        LastFourDigits_4 = 4,
        Unknown = -1
    }

    /// <summary>
    /// Des3=0, Aes=1, RsaOeap=2, RsaTalravex=3, Unknown=-1.
    /// </summary>
    public enum EncryptionType {
        Des3,
        Aes,
        RsaOeap,
        RsaTalravex,
        Unknown = -1
    }

    /// <summary>
    /// Implicit values from 0 in declaration order. Inserting a member anywhere renumbers
    /// everything after it, which breaks any code that persists or compares these as ints.
    /// </summary>
    public enum ErrorCode {
        FailedToDecodeAudioWaveform,
        NotEnoughMemory,
        ReaderTimeout,
        ByteFormatError,
        FrameFormatError,
        UnknownError,
        AudioTrackWriteDataError,
        AudioRecordReadDataError,
        ExchangeStateError,
        InvalidCommandResponse,
        NOT_SUPPORTED_BY_READER,
        MISSING_MANDATORY_PARAMETERS,
        ERROR_READING_KSN,
        ERROR_READING_VERSION,
        G4X_FAILED_TO_GET_KSN,
        G4X_DECODE_SWIPE_FAIL,
        G4X_DECODE_TAP_FAIL,
        G4X_DECODE_CRC_ERROR,
        G4X_DECODE_COMM_ERROR,
        G4X_DECODE_CARD_NOT_SUPPORTED,
        G4x_DECODE_UNKNOWN_ERROR,
        ReaderInterrupted,
        ReaderGeneralError,
        ReaderNotInitialized,
        CardReaderNotConnected,
        InvalidTransmittedDataLength,
        InstructionNotSupportedByThisReader,
        InvalidParameters,
        CommandNotValidAtThisPoint,
        TimeoutExpired,
        CommandCancelledUponReceiptOfACancelWaitCommand,
        CardReaderGeneralError,
        CardNotPresentOrNotFullyInserted,
        CardInterfaceGeneralError,
        BackgroundMagneticCardReadingIsInTheWrongStateForTheCommandThatWasIssued,
        NoBackgroundMagneticCardDataAvailable,
        MandatoryEMVTLVDataMissing,
        StorageFull,
        NonEMVCardOrCardError,
        NoMutuallySupportedAIDs,
        AIDNotInListOfMutuallySupportedAIDs,
        DOLNotConfigured,
        RSAKeyNotFound,
        NoRSAKeysAvailable,
        DuplicateRSAKey,
        DuplicateAID,
        ApplicationBlocked,
        CardBlocked,
        ExceededAllowedCardInsertions,
        NonCertifiedEMVKernelConfiguration,
        RevertedContactlessTransactionHasFailedButMayBeAttemptedOverAContactInterface,
        ICCHasBeenInsertedButInsertionWasDisabled,
        ContactlessNotPermitted,
        ContactlessApplicationError,
        ExternalDeviceShouldUpdateTheDisplayAndRestartContactlessProcessing,
        ErrorsExistInTheRiskParameterRecordsSubmittedUsingTagDF6B,
        RevertedContactlessTransactionHasFailedAndMayBeAttemptedUsingContactICCOnlyButPINPadICCProcessingIsNotEnabled,
        BatteryTooLowError,
        TransmittedLengthNotMatchLC,
        CardExpired,
        CardNotYetValid,
        InvalidTrackData,
        CommandNotValidAtThisPointE2E,
        FleetCardPINVerificationFailed,
        FleetCardEncryptionKeyNotAvailable,
        TDESDUKPTKeyNotFound,
        TDESDUKPTPINEncryptionORMACCalculationFailed,
        TDESDUKPTKeyInjectionFailed,
        TDESDUKPTPINChangeFailedToCompleteSuccessfully,
        SecureAreaAlreadyExists,
        MasterOrSessionKeyNotFound,
        MasterOrSessionPINEncryptionFailed,
        MasterOrSessionKCVDoesnotMatch,
        SHA1ChecksumDoesnotMatch,
        SHA1CalculationFailed,
        PANDecryptionFailed,
        AESDUKPTKeyNotFound,
        ContactlessTransactionRequiresFallbackToPresentAnotherCardMessage,
        MismatchedOverallFirmwareCustomVersion,
        MismatchedDynamicConfigCustomVersion,
        MismatchedStaticSoftwareCustomVersion,
        AesDukptPinEncryptionOrMacCalculationFailed,
        TRACK_READ_ERROR,
        PIN_PAD_FAILURE,
        PIN_ENTRY_ABORTED,
        NO_SSAHANDLE,
        TIMEOUT_SSAHANDLE,
        PIN_VERIFICATION_FAILED,
        PIN_TRY_LIMIT_EXCEEDED1,
        PIN_TRY_LIMIT_EXCEEDED2,
        PIN_ENTRY_CANCELLED,
        StopContactlessInterface,
        P2PEncryptionError,
        DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE,
        DOWNLOAD_ERROR_NOT_SURPPORT_FILE_TYPE_IN_UNS,
        DOWNLOAD_ERROR_HANDSHAKE_FAILED,
        DOWNLOAD_ERROR_FILEPATH_WRONG,
        DOWNLOAD_ERROR_FILE_OPERATE_FAILED,
        DOWNLOAD_ERROR_DEVICE_NOT_OPEN,
        DOWNLOAD_ERROR_IS_DOWNLOADING_STATE,
        DOWNLOAD_ERROR_NO_RESPOND_ACK,
        DOWNLOAD_ERROR_WRONG_FRAM,
        DOWNLOAD_ERROR_EXCHANGE_ERROR_STATE,
        DOWNLOAD_ERROR_BLUETOOTH_DISCONNECTED,
        DOWNLOAD_ERROR_HANDSHAKE_TIMEOUT,
        DOWNLOAD_ERROR_UNS_FILE_CRC_ERROR,
        DOWNLOAD_ERROR_SUSPEND_OK,
        DOWNLOAD_ERROR_SUSPEND_FAILED,
        DOWNLOAD_ERROR_UNKNOWN_ERROR,
        /// <summary>
        /// This member is listed among the error codes, so code handling ErrorCode must not treat
        /// every value as a failure.
        /// </summary>
        DOWNLOAD_ERROR_SUCCESS,
        DOWNLOAD_ERROR_FILE_TYPE_UNSUPPORT,
        DOWNLOAD_ERROR_FILE_CONTENT_ERROR,
        DOWNLOAD_ERROR_HANDSHAKE_FAILED2,
        DOWNLOAD_ERROR_FILE_LOAD_FAILED,
        DOWNLOAD_ERROR_DEVICE_OPEN_FAILED,
        DOWNLOAD_ERROR_DEVICE_DISCONNECTED,
        DOWNLOAD_ERROR_LAUNCHUPDATE_FAILED,
        DOWNLOAD_ERROR_DOWNLOAD_COMM_FAILED,
        DOWNLOAD_ERROR_DOWNLOAD_PARAM_ERROR,
        DOWNLOAD_ERROR_ROUTINE_START_FAILED,
        DOWNLOAD_ERROR_USER_CANCEL,
        DOWNLOAD_ERROR_FILE_FILTER_ERROR,
        DOWNLOAD_ERROR_UNKNOWN,
        RkiModeNotEnabled,
        TriggerRkiFailed,
        CertificateFilesVersionInfoNotAvailable,
        PowerNotAppliedToCard,
        CardReaderBusy,
        CustomMenuSelectionAborted,
        VASBadValue,
        VASBadLength,
        VASParameterNotSet,
        VASMaxMerchantLimitReached,
        RsaOaepInvalidRequest,
        RsaOaepKeyWithSameNameExists,
        RsaOaepSignatureCheckFailed,
        RsaOaepFileSystemFailure,
        RsaOaepKeyCurrentlyInUse,
        RsaOaepKeyNotFound,
        RsaOaepInvalidPublicKey,
        RsaOaepParentCertificateNotFound,
        RsaOaepValidationFailed,
        RsaOaepPrimaryKeyNotFound,
        RsaOaepEncyryptionKeyIdNotFound,
        CommandCancelled,
        /// <summary>
        /// Unknown is the last member, so its numeric value grows whenever members are added before
        /// it.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// StaticSoftware=0 and DynamicConfiguration=1.
    /// </summary>
    public enum FirmwareChecksumType { StaticSoftware, DynamicConfiguration }

    /// <summary>
    /// Overall=0 here, which shifts StaticSoftware and DynamicConfiguration to 1 and 2, one higher
    /// than in FirmwareChecksumType, so the two enums cannot be cast into each other.
    /// </summary>
    public enum FirmwareComponentType { Overall, StaticSoftware, DynamicConfiguration }

    /// <summary>
    /// Unknown=3 and Unused=4 come after the real usages; only the first three name an actual key
    /// purpose.
    /// </summary>
    public enum KeyUsage {
        PinEncryption,
        MacEncryption,
        DataEncryption,
        Unknown,
        Unused
    }

    public enum KeyedData {
        AllDataSwipeOrKeyed,
        ExceptCVVSwipeOrKeyed,
        ExceptCVVChipOrSwipeOrKeyed,
        OnlyCVV,
        OnlyCVVFourDigitsAllowed,
        AllDataKeyedOnly,
        ExceptCVVKeyedOnly,
        AllDataExceptCVVSwipeOnly,
        AllDataExceptCVVInsertOnly,
        AllDataExceptCVVSwipeOrInsertOnly,
        AllDataExceptCVVInsertOrKeyedOnly,
        Unknown
    }

    /// <summary>
    /// On=0, Off=1, Blinking=2; each LED in ledControl takes one of these independently.
    /// </summary>
    public enum LEDMode { On, Off, Blinking }

    public enum LanguageCode {
        English,
        French,
        CHINESE,
        SPANISH,
        PORTUGUESE,
        GERMAN,
        DUTCH,
        ITALIAN,
        RUSSIAN,
        POLISH,
        SWEDISH,
        HONGKONG,
        JAPANESE,
        ENGLISH_US,
        TAIWANESE,
        GREEK,
        KOREAN,
        THAI,
        PORTUGUESE_BRAZIL,
        Unknown
    }

    public enum MSRFormat {
        Hex,
        BCDNoSentinels,
        BCDWithSentinels,
        HexNoSentinelsPaddedWithSpaces,
        HexNoSentinels,
        AsciiPaddedWithSpaces,
        AsciiPaddedWithSpacesForceEqualsSeparator,
        AsciiForceEnding_F,
        HexForceEnding_F,
        RawTrack,
        Unknown = -1
    }

    /// <summary>
    /// Algorithm1=0 and Algorithm3=1, so the numeric value does not match the number in the name.
    /// </summary>
    public enum MacAlgorithm { Algorithm1, Algorithm3 }

    /// <summary>
    /// NoPadding=0 through PKCS7=6, with Unknown pinned to -1.
    /// </summary>
    public enum PaddingType {
        NoPadding,
        Sha1,
        Sha256,
        ISOEIC7816,
        DefaultZeroPadding,
        PKCS5,
        PKCS7,
        Unknown = -1
    }

    /// <summary>
    /// All values are explicit, with no 0 and no 4. A default (0) value of this type matches no
    /// mode.
    /// </summary>
    public enum PairingBluetoothMode {
        EmptyPairingList = 1,
        StartPairing = 2,
        /// <summary>
        /// 3 equals 1 | 2, that is EmptyPairingList combined with StartPairing.
        /// </summary>
        EmptyPairingListAndStartPairing = 3,
        /// <summary>
        /// 5 equals 1 | 4, but no member holds 4 on its own.
        /// </summary>
        EmptyPairingListAndReboot = 5,
        BluetoothMenuPassword = 6,
        MaintenanceMenuPassword = 7
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using melmelor;
using Xunit;

namespace Tests
{
    // melmelor and the driver keep one reader per process, so these tests run alone, one at a time.
    [CollectionDefinition("native", DisableParallelization = true)]
    public class NativeCollection { }

    // melmelor's jobs through its public API against the RUANative stand-in (stubs/RUANative).
    [Collection("native")]
    public class NativeReaderTests
    {
        /// <summary>
        /// Milliseconds allowed for any callback; WaitFor and Has poll in 10 ms steps up to the
        /// same total.
        /// </summary>
        private const int Wait = 10000;
        /// <summary>
        /// Set by Connect so a test can later disconnect the reader it connected.
        /// </summary>
        private static Device usbReader;

        private class Handler : DeviceResponseHandler
        {
            public readonly TaskCompletionSource<Dictionary<Parameter, object>> Done = new TaskCompletionSource<Dictionary<Parameter, object>>();
            public readonly List<ProgressMessage> Progress = new List<ProgressMessage>();
            public void onProgress(ProgressMessage progressMessage, string additionalMsg) { lock (Progress) Progress.Add(progressMessage); }
            /// <summary>
            /// Only the first response counts; a later one is ignored by TrySetResult.
            /// </summary>
            public void onResponse(Dictionary<Parameter, object> response) { Done.TrySetResult(new Dictionary<Parameter, object>(response)); }
            public Dictionary<Parameter, object> Result
            {
                get { Assert.True(Done.Task.Wait(Wait), "no response"); return Done.Task.Result; }
            }
            public void WaitFor(ProgressMessage message)
            {
                // Gives up silently after the wait; the caller's next assertion then fails
                // instead.
                for (int i = 0; i < Wait / 10 && !Progress.ToArray().Contains(message); i++) System.Threading.Thread.Sleep(10);
            }
        }

        private class Download : IDownloadCallback
        {
            public int Chunks;
            public readonly TaskCompletionSource<int> Done = new TaskCompletionSource<int>();
            /// <summary>
            /// Keeps the last total reported, which the provisioning test reads as the chunk count.
            /// </summary>
            public void onDownloadProgress(int current, int total) { Chunks = total; }
            /// <summary>
            /// The first end wins: an error code, or 0 on completion.
            /// </summary>
            public void onDownloadError(int err) { Done.TrySetResult(err); }
            public void onDownloadComplete() { Done.TrySetResult(0); }
            public int Result { get { Assert.True(Done.Task.Wait(Wait), "no download end"); return Done.Task.Result; } }
        }

        private class Listener : SearchListener, DeviceStatusHandler
        {
            public readonly List<Device> Devices = new List<Device>();
            public readonly TaskCompletionSource<bool> Complete = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<bool> Disconnected = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<string> Error = new TaskCompletionSource<string>();
            public void onDeviceDiscovered(Device devObj) { lock (Devices) Devices.Add(devObj); }
            public void onDiscoveryComplete() { Complete.TrySetResult(true); }
            public void onConnected() { Connected.TrySetResult(true); }
            public void onDisconnected() { Disconnected.TrySetResult(true); }
            public void onError(string errorMessage) { Error.TrySetResult(errorMessage); }
        }

        private static Dictionary<Parameter, object> Run(Action<DeviceResponseHandler> job)
        {
            var handler = new Handler();
            job(handler);
            return handler.Result;
        }

        private static void AssertError(Dictionary<Parameter, object> response, string errorCode)
        {
            Assert.Equal("Error", response[Parameter.ResponseCode]);
            Assert.Equal(errorCode, response[Parameter.ErrorCode]);
        }

        private static void AssertSuccess(Dictionary<Parameter, object> response, string command)
        {
            Assert.Equal(command, response[Parameter.Command]);
            Assert.Equal("Success", response[Parameter.ResponseCode]);
        }

        private static List<Device> Search(DeviceManager manager, List<CommunicationType> types)
        {
            var listener = new Listener();
            // A null list searches every communication type.
            if (types == null) manager.searchDevices(listener);
            else manager.searchDevices(types, listener);
            Assert.True(listener.Complete.Task.Wait(Wait), "no discovery end");
            return listener.Devices;
        }

        // Connects the USB reader the way a program does: search, initialize, wait for onConnected.
        private static DeviceManager Connect()
        {
            var manager = MelmeLor.getDeviceManager(DeviceType.MOBY3000);
            // Exactly one USB reader must be found.
            usbReader = Search(manager, new List<CommunicationType> { CommunicationType.Usb }).Single();
            var listener = new Listener();
            // Registered before InitializeDevice so an onConnected raised during the call is not
            // missed, and removed after so later handlers see events alone.
            manager.registerDeviceStatusHandler(listener);
            manager.InitializeDevice(usbReader, null, false);
            Assert.True(listener.Connected.Task.Wait(Wait), "not connected");
            manager.unRegisterDeviceStatusHandler(listener);
            return manager;
        }

        [Fact]
        public void DiscoveryFindsReadersAndConnectDisconnectFollowTheReader()
        {
            var manager = MelmeLor.getDeviceManager(DeviceType.MOBY3000);
            var all = Search(manager, null);
            // Discovery lists the USB reader before the Bluetooth one.
            Assert.Equal(new[] { CommunicationType.Usb, CommunicationType.Bluetooth }, all.Select(d => d.getCommunicationType()).ToArray());
            Assert.All(all, d => Assert.StartsWith("MOB", d.getDeviceName()));

            Connect();
            Assert.Equal(DeviceStatus.OPEN_DEVICE_SUCCESS, manager.isReady());
            var listener = new Listener();
            manager.registerDeviceStatusHandler(listener);
            bool told = false;
            manager.disconnectDevice(usbReader, () => told = true);
            manager.unRegisterDeviceStatusHandler(listener);
            // Both the callback and onDisconnected are checked without waiting, so they must
            // arrive before disconnectDevice returns.
            Assert.True(told && listener.Disconnected.Task.IsCompleted);
            Assert.Equal(DeviceStatus.OPEN_DEVICE_FAILED, manager.isReady());
        }

        [Fact]
        public void CommandsWithoutAReaderAnswerCardReaderNotConnected()
        {
            var manager = Connect();
            manager.disconnectDevice(usbReader);
            // A command without a reader still answers through the handler, naming the command and
            // the error.
            var response = Run(h => manager.getBatteryStatus(h));
            Assert.Equal("getBatteryStatus", response[Parameter.Command]);
            AssertError(response, "CardReaderNotConnected");
            AssertError(Run(h => manager.getTransactionManager().sendCommand(new Dictionary<Parameter, string> { [Parameter.Command] = "EMVStartTransaction" }, h)), "CardReaderNotConnected");
        }

        [Fact]
        public void ProvisioningAndEmvConfigurationReachTheReader()
        {
            var manager = Connect();
            var configuration = manager.getConfigurationManager();
            var download = new Download();
            AssertSuccess(Run(h => configuration.performJsonProvisioningString("{\"aids\":[\"A0000000031010\"],\"beep\":true}", h, download)), "PerformJsonProvisioning");
            Assert.Equal(0, download.Result);
            // This provisioning string downloads in one chunk.
            Assert.Equal(1, download.Chunks);

            var dol = new List<Parameter> { Parameter.AmountAuthorizedNumeric, Parameter.TransactionDate };
            // DOL data comes back as enum ordinals in list order, joined by commas, and retrieval
            // returns what was set.
            string ordinals = (int)Parameter.AmountAuthorizedNumeric + "," + (int)Parameter.TransactionDate;
            Assert.Equal(ordinals, Run(h => configuration.setAmountDOL(dol, h))[Parameter.DOLData]);
            Assert.Equal(ordinals, Run(h => manager.getTransactionManager().retrievePINPadDOLData(DOLId.Amount, h))[Parameter.DOLData]);

            var aid = new ApplicationIdentifier("A000000003", "1010", "VISA");
            var aids = (List<ApplicationIdentifier>)Run(h => configuration.submitAIDList(new HashSet<ApplicationIdentifier> { aid }, h))[Parameter.ListOfApplicationIdentifiers];
            Assert.Contains(aid, aids);
            var key = new PublicKey("A000000003", "99", "AB12", "03", "00");
            AssertSuccess(Run(h => configuration.submitPublicKey(key, h)), "SubmitPublicKey");
            AssertSuccess(Run(h => configuration.revokePublicKey(key, h)), "RevokePublicKey");
            // A key revoked once is gone; a second revoke fails.
            AssertError(Run(h => configuration.revokePublicKey(key, h)), "RSAKeyNotFound");

            // A set flag turns its beep off: (true, false, false) gives Off, On, On.
            Assert.Equal("ReadMagneticCardBeep=Off,RemoveCardBeep=On,EMVStartTransactionBeep=On", Run(h => configuration.configureBeep(true, false, false, h))[Parameter.RawResponse]);
            Assert.Equal("timeout=30,merchant=en,pinPad=1,backLight=0,extended=1,menu=1,languages=\"en\",\"fr\"",
                Run(h => configuration.configureUserInterfaceOptions(30, "en", 1, 0, true, 2, true, new[] { "en", "fr" }, h))[Parameter.RawResponse]);
            // The 30 appears as 1E in the third byte.
            Assert.Equal("0A031E00", Run(h => configuration.configureContactlessTransactionsOptions(true, true, true, false, true, false, false, false, false, false, false, 30, false, h))[Parameter.TerminalTransactionQualifiers]);
        }

        [Fact]
        public void BadProvisioningInputIsReportedAsADownloadError()
        {
            var configuration = Connect().getConfigurationManager();
            var download = new Download();
            AssertError(Run(h => configuration.performJsonProvisioningString("{\"aids\":", h, download)), "DOWNLOAD_ERROR_FILE_CONTENT_ERROR");
            // Bad content is reported twice: as the error code in the response and as 102 to the
            // download callback.
            Assert.Equal(102, download.Result);
            download = new Download();
            AssertError(Run(h => configuration.performJsonProvisioning("/nonexistent/provisioning.json", h, download)), "DOWNLOAD_ERROR_FILEPATH_WRONG");
            // A wrong path gives -4 to the download callback.
            Assert.Equal(-4, download.Result);
        }

        private static Dictionary<Parameter, object> Send(TransactionManager transactions, Dictionary<Parameter, string> input)
        {
            return Run(h => transactions.sendCommand(input, h));
        }

        [Fact]
        public void ContactTransactionRunsTheSendCommandChain()
        {
            var transactions = Connect().getTransactionManager();
            var start = Send(transactions, new Dictionary<Parameter, string> { [Parameter.Command] = "EMVStartTransaction", [Parameter.AmountAuthorizedNumeric] = "000000001000", [Parameter.TransactionCurrencyCode] = "0978" });
            AssertSuccess(start, "EMVStartTransaction");
            Assert.Equal("CONTACT_AMOUNT_DOL", start[Parameter.ResponseType]);
            var keys = start.Keys.ToList();
            // Relies on the response map's key order: ResponseData comes right after RawTags.
            Assert.Equal(keys.IndexOf(Parameter.RawTags) + 1, keys.IndexOf(Parameter.ResponseData));
            Assert.Contains("\"9F02\":\"000000001000\"", (string)start[Parameter.RawTags]);
            // The currency code appears in the raw data as tag 5F2A with length 02.
            Assert.Contains("5F2A020978", (string)start[Parameter.ResponseData]);

            Assert.Equal("CONTACT_ONLINE_DOL", Send(transactions, new Dictionary<Parameter, string> { [Parameter.Command] = "EMVTransactionData" })[Parameter.ResponseType]);
            var complete = Send(transactions, new Dictionary<Parameter, string> { [Parameter.Command] = "EMVCompleteTransaction", [Parameter.AuthorizationResponseCode] = "00" });
            Assert.Equal("00", complete[Parameter.AuthorizationResponseCode]);
            AssertSuccess(Send(transactions, new Dictionary<Parameter, string> { [Parameter.Command] = "EMVTransactionStop" }), "EMVTransactionStop");
            // After the stop the chain starts over, so TransactionData is refused.
            AssertError(Send(transactions, new Dictionary<Parameter, string> { [Parameter.Command] = "EMVTransactionData" }), "CommandNotValidAtThisPoint");
        }

        [Fact]
        public void CancelLastCommandEndsAStartWaitingForTheCard()
        {
            var transactions = Connect().getTransactionManager();
            var handler = new Handler();
            transactions.sendCommand(new Dictionary<Parameter, string> { [Parameter.Command] = "EMVStartTransaction", [Parameter.AmountAuthorizedNumeric] = "000000001001" }, handler);
            // This amount leaves the start waiting for a card; the cancel is sent once the card
            // prompt has come.
            handler.WaitFor(ProgressMessage.PleaseInsertCard);
            transactions.cancelLastCommand();
            Assert.Equal("EMVStartTransaction", handler.Result[Parameter.Command]);
            // The cancelled start still answers, naming its own command.
            AssertError(handler.Result, "CommandCancelled");
        }

        [Fact]
        public void CardInsertionPowerAndApduFollowTheCard()
        {
            var transactions = Connect().getTransactionManager();
            // The same object serves as both transaction and configuration manager.
            var configuration = (ConfigurationManager)transactions;
            Assert.Equal(CardInsertionStatus.CardFullyInserted, Run(h => transactions.waitForInsertion(5000, CardInsertionStatusType.ICC, h))[Parameter.CardInsertionStatus]);
            Assert.Equal(CardInsertionStatus.CardFullyInserted, Run(h => configuration.getCardInsertionStatus(CardInsertionStatusType.ICC, h))[Parameter.CardInsertionStatus]);
            Assert.StartsWith("3B", (string)Run(h => transactions.powerUpCard(CardInsertionStatusType.ICC, h))[Parameter.APDUAnswer]);
            Assert.EndsWith("9000", (string)Run(h => transactions.exchangeAPDU(APDUResponseType.Clear, CardInsertionStatusType.ICC, 1, h))[Parameter.APDUAnswer]);
            AssertSuccess(Run(h => transactions.powerDownCard(CardInsertionStatusType.ICC, h)), "PowerDownCard");
            Assert.Equal(CardInsertionStatus.CardFullyRemoved, Run(h => transactions.waitForCardRemoval(1000, CardInsertionStatusType.ICC, h))[Parameter.CardInsertionStatus]);
            // The order matters: after power down and removal, powering up fails.
            AssertError(Run(h => transactions.powerUpCard(CardInsertionStatusType.ICC, h)), "CardNotPresentOrNotFullyInserted");
        }

        [Fact]
        public void DeviceInformationAndVersionsComeParsed()
        {
            var configuration = Connect().getConfigurationManager();
            var capabilities = Run(h => configuration.getDeviceCapabilities(h));
            string serial = (string)capabilities[Parameter.InterfaceDeviceSerialNumber];
            Assert.Equal(8, serial.Length);
            Assert.DoesNotContain(null, capabilities.Values);
            // The serial is the same in capabilities, version info and device info.
            Assert.Equal(serial, ((ReaderVersionInfo)Run(h => configuration.readVersion(h))[Parameter.ReaderVersionInfo]).getProductSerialNumber());
            Assert.Equal("MOBY3000", ((ReaderVersionInfoExt)Run(h => configuration.readVersionExt(h))[Parameter.ReaderVersionInfoExt]).getDeviceType());
            Assert.Single(((Key)Run(h => configuration.readKeyMapInfo(h))[Parameter.KeyMappingInfo]).getDukptKeys());
            Assert.Equal(serial, ((melmelor.dtos.DeviceInfoResponse)Run(h => configuration.readDeviceInfo(h))[Parameter.DeviceInfo]).getValue("serialNumber"));
            Assert.True(int.Parse((string)Run(h => configuration.getDeviceStatistics(h))[Parameter.SystemCountCommands]) > 0);
            Assert.True(int.Parse((string)Run(h => configuration.getSystemCounter(h))[Parameter.PowerCycles]) > 0);
            // The version set is the one read back.
            AssertSuccess(Run(h => configuration.setFirmwareVersion(FirmwareComponentType.DynamicConfiguration, "2.5.0", h)), "SetFirmwareUpdate");
            Assert.Equal("2.5.0", Run(h => configuration.getFirmwareVersion(FirmwareComponentType.DynamicConfiguration, h))[Parameter.FirmwareVersionString]);
            Assert.Equal(8, ((string)Run(h => configuration.getFirmwareChecksumInfo(FirmwareChecksumType.DynamicConfiguration, h))[Parameter.FirmwareChecksum]).Length);
        }

        [Fact]
        public void BatteryReportsLevelAndCharging()
        {
            var manager = Connect();
            var level = Run(h => manager.getBatteryLevelWithChargingStatus(h));
            Assert.True(int.Parse((string)level[Parameter.BatteryLevel]) > 0);
            // The USB reader reports charging, the Bluetooth one not.
            Assert.Equal(true, level[Parameter.IsDeviceCharging]);
            var info = Run(h => manager.getConfigurationManager().getBatteryInfo(h));
            Assert.Equal("USB", info[Parameter.BatteryInfoPowerType]);
            Assert.Equal(level[Parameter.BatteryLevel], info[Parameter.BatteryInfoCapacityLevel]);
        }

        [Fact]
        public void DisplayWritesTextAndShowsAMenu()
        {
            var display = Connect().getDisplayControl();
            AssertSuccess(Run(h => display.clearDisplay(h)), "ClearDisplay");
            // The 2 shows as two leading spaces before the text.
            Assert.Equal("  Hello", Run(h => display.writeText(1, 2, DisplayTextCharset.EMVL1, "Hello", h))[Parameter.RawResponse]);
            // The answer is the text of the chosen option, not its index.
            Assert.Equal("Credit", Run(h => display.showMenuOptions("Pay with", new List<string> { "Credit", "Debit" }, DisplayTextCharset.EMVL1, h))[Parameter.CustomMenuSelectionResponse]);
        }

        [Fact]
        public void KeypadTakesPinAndKeyedEntry()
        {
            var keypad = Connect().getKeyPadControl();
            var pin = Run(h => keypad.promptPinTDESBlockWithEncryptedPAN(LanguageCode.English, "ISO0", "PINKEY", "0010", "", false, 10, h));
            // The PIN block is 16 hex characters; each prompt gets a fresh KSN.
            Assert.Equal(16, ((string)pin[Parameter.OnlinePINBlock]).Length);
            Assert.NotEqual(pin[Parameter.KSN], Run(h => keypad.promptPinMasterSessionKeyWithEncryptedPAN(LanguageCode.French, "ISO0", "MSK", "0010", false, 10, h))[Parameter.KSN]);
            var keyed = Run(h => keypad.collectKeyedCardData(KeyedData.AllDataKeyedOnly, h));
            Assert.Equal("0010", keyed[Parameter.Last4PANDigits]);
            Assert.Equal("123", keyed[Parameter.CardSecurityCode]);
            Assert.Equal("1234", Run(h => keypad.collectZipCode(h))[Parameter.ZipCode]);
        }

        [Fact]
        public void LedControlSetsEachLed()
        {
            var configuration = Connect().getConfigurationManager();
            // The response lists the LEDs as blue, yellow, green, red, in argument order.
            Assert.Equal("blue=On,yellow=Off,green=Blinking,red=Off", Run(h => configuration.ledControl(LEDMode.On, LEDMode.Off, LEDMode.Blinking, LEDMode.Off, h))[Parameter.RawResponse]);
        }

        [Fact]
        public void FirmwareUpdateInstallsTheUnsFiles()
        {
            var manager = Connect();
            string uns = System.IO.Path.GetTempFileName();
            // A valid UNS file has one comma-separated entry per line; the semicolon form below is
            // invalid.
            System.IO.File.WriteAllText(uns, "ctrl.bin,2.00,20250601\nuser.bin,1.10,20250601\n");
            Assert.True(MelmeLor.isUNSFileValid(uns));
            var files = MelmeLor.getUnsFileVersionInfo(uns);
            Assert.Equal(new[] { "ctrl.bin", "user.bin" }, files.Select(f => f.getFileName()).ToArray());
            var before = (ReaderVersionInfo)Run(h => manager.getConfigurationManager().readVersion(h))[Parameter.ReaderVersionInfo];
            Assert.True(MelmeLor.isUpdateRequired(files, before));

            var listener = new Listener();
            manager.registerDeviceStatusHandler(listener);
            var download = new Download();
            // The update ends with the reader disconnecting, so it must be connected again before
            // versions are read.
            manager.UpdateFirmware(uns, download, false, before, false);
            Assert.Equal(0, download.Result);
            Assert.True(listener.Disconnected.Task.Wait(Wait));
            manager.unRegisterDeviceStatusHandler(listener);
            // Connect also replaces usbReader with the reconnected reader.
            var after = (ReaderVersionInfo)Run(h => Connect().getConfigurationManager().readVersion(h))[Parameter.ReaderVersionInfo];
            Assert.False(MelmeLor.isUpdateRequired(files, after));

            System.IO.File.WriteAllText(uns, "ctrl.bin;2.00\n");
            Assert.False(MelmeLor.isUNSFileValid(uns));
            System.IO.File.Delete(uns);
        }

        [Fact]
        public void VasMerchantsAreKeptByTheReader()
        {
            var transactions = Connect().getTransactionManager();
            AssertSuccess(Run(h => transactions.clearVASMerchants(h)), "ClearVASMerchants");
            Assert.Equal("1", Run(h => transactions.addVASMerchant(VasMode.VASOnly, "pass.example.shop", "https://shop.invalid", "", h))[Parameter.VASMerchantsCount]);
            Assert.Equal("pass.example.shop", ((VasData)Run(h => transactions.getVASDataforMerchant(0, h))[Parameter.VASData]).getMerchantId());
            AssertError(Run(h => transactions.getVASDataforMerchant(3, h)), "VASBadValue");
            Assert.Equal("merchant index", Run(h => transactions.getVASErrorMessage(h))[Parameter.LastVASErrorMessage]);
        }

        [Fact]
        public void KeysMacRkiAndE2eeFollowWhatWasLoaded()
        {
            var configuration = Connect().getConfigurationManager();
            AssertSuccess(Run(h => configuration.loadSessionKey(16, KeyUsage.MacEncryption, "MAC1", "MK0", "00112233445566778899AABBCCDDEEFF", "", "id", h)), "LoadSessionKey");
            string mac = (string)Run(h => configuration.computeMacWithMasterSessionEncryption(MacAlgorithm.Algorithm1, "MAC1", "0102A0", h))[Parameter.ComputedMac];
            Assert.Equal("True", Run(h => configuration.verifyMacWithMasterSessionEncryption(MacAlgorithm.Algorithm1, "MAC1", mac, "0102A0", h))[Parameter.VerifyMacResult]);
            // One changed byte in the data fails the check.
            Assert.Equal("False", Run(h => configuration.verifyMacWithMasterSessionEncryption(MacAlgorithm.Algorithm1, "MAC1", mac, "0102A1", h))[Parameter.VerifyMacResult]);
            // An unloaded key name gives an error, not a MAC.
            AssertError(Run(h => configuration.computeMacWithMasterSessionEncryption(MacAlgorithm.Algorithm1, "NOKEY", "01", h)), "MasterOrSessionKeyNotFound");

            AssertSuccess(Run(h => configuration.enableRKIMode(h)), "EnableRKIMode");
            AssertSuccess(Run(h => configuration.triggerRKI("rkms.invalid", h)), "TriggerRKI");
            Assert.Equal("EM_SUCCESS", Run(h => configuration.getRKIErrorCode(h))[Parameter.ErrorDetails]);

            AssertSuccess(Run(h => configuration.setE2EECustomConfig(E2EEMode.Track2Only, 6, true, EncryptionPANEndType.LastFourDigits_4, EncryptionType.Aes, PaddingType.PKCS7, MSRFormat.Hex, EMVFormat.Hex, h)), "SetE2EECustomConfig");
            var config = Run(h => configuration.getE2EECustomConfig(h));
            // The configuration comes back as enum ordinals in text.
            Assert.Equal(((int)E2EEMode.Track2Only).ToString(), config[Parameter.E2EEMode]);
            Assert.Equal("6", config[Parameter.NBin]);
            Assert.Equal(((int)PaddingType.PKCS7).ToString(), config[Parameter.PaddingType]);
        }

        private class Logger : LoggerInterface
        {
            public readonly List<string> Lines = new List<string>();
            public void d(string tag, string msg) { lock (Lines) Lines.Add("d " + msg); }
            public void e(string tag, string msg) { lock (Lines) Lines.Add("e " + msg); }
            public void i(string tag, string msg) { lock (Lines) Lines.Add("i " + msg); }
            public bool Has(string line)
            {
                for (int i = 0; i < Wait / 10; i++, System.Threading.Thread.Sleep(10)) lock (Lines) if (Lines.Contains(line)) return true;
                return false;
            }
        }

        [Fact]
        public void LoggingReachesTheCustomLoggerAndLogRecordsAreCaptured()
        {
            var configuration = Connect().getConfigurationManager();
            var logger = new Logger();
            // Logging is turned off in finally so later tests run without it even after a failure.
            MelmeLor.enableLogging(true);
            try
            {
                MelmeLor.setCustomLogger(logger);
                Assert.True(logger.Has("i custom logger set"));
                Run(h => configuration.echo(h));
                Assert.True(logger.Has("d command Echo"));

                // A fresh folder each run, so exactly one reader log can be found below.
                string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melmelor-log-" + Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(folder);
                var started = new TaskCompletionSource<bool>();
                configuration.startLogCapture(folder, ok => started.TrySetResult(ok));
                Assert.True(started.Task.Wait(Wait) && started.Task.Result);
                Run(h => configuration.generateBeep(h));
                var stopped = new TaskCompletionSource<bool>();
                configuration.stopLogCapture(ok => stopped.TrySetResult(ok));
                Assert.True(stopped.Task.Wait(Wait) && stopped.Task.Result);
                string readerLog = System.IO.Directory.GetFiles(folder, "*_reader.txt").Single();
                Assert.Contains("GenerateBeep", System.IO.File.ReadAllText(readerLog));
                System.IO.Directory.Delete(folder, true);
            }
            finally
            {
                MelmeLor.enableLogging(false);
            }
        }

        private class Pairing : PairingListener
        {
            public readonly TaskCompletionSource<List<LEDSequence>> Sequences = new TaskCompletionSource<List<LEDSequence>>();
            public readonly TaskCompletionSource<bool> Succeeded = new TaskCompletionSource<bool>();
            public void onPairSucceeded() { Succeeded.TrySetResult(true); }
            public void onPairFailed() { Succeeded.TrySetResult(false); }
            public void onPairCancelled() { Succeeded.TrySetResult(false); }
            public void onLEDPairSequenceConfirmation(List<LEDSequence> sequences, LEDPairingConfirmationCallback confirmationCallback)
            {
                Sequences.TrySetResult(sequences);
                // Confirming from inside the callback lets the pairing go on to success.
                confirmationCallback.confirm();
            }
        }

        [Fact]
        public void BluetoothPairingConfirmsTheLedSequenceAndConnects()
        {
            var manager = MelmeLor.getDeviceManager(DeviceType.MOBY3000);
            var reader = Search(manager, new List<CommunicationType> { CommunicationType.Bluetooth }).Single();
            var listener = new Listener();
            var pairing = new Pairing();
            // Registered before initialization so onConnected is not missed.
            manager.registerDeviceStatusHandler(listener);
            manager.InitializeDeviceWithPairingListener(reader, pairing, null, false);
            Assert.True(pairing.Sequences.Task.Wait(Wait));
            // The reader offers ten LED sequences to confirm.
            Assert.Equal(10, pairing.Sequences.Task.Result.Count);
            Assert.True(pairing.Succeeded.Task.Wait(Wait) && pairing.Succeeded.Task.Result);
            Assert.True(listener.Connected.Task.Wait(Wait));
            manager.unRegisterDeviceStatusHandler(listener);
            Assert.Equal(CommunicationType.Bluetooth, reader.getCommunicationType());
            Assert.Equal("False", Run(h => manager.getBatteryLevelWithChargingStatus(h))[Parameter.IsDeviceCharging].ToString());
            manager.disconnectDevice(reader);
        }
    }
}

/*
 * Turns host requests into device commands and device callbacks into notifications for the host.
 * Each request passes guard checks and then goes to IccChannel when IsAudioOrDirectUsb holds, to
 * sessionManager when DirectMode is set, and otherwise to an error report or PlainChannel. The
 * command starters first check deviceState.IsBusy and record the command they start. Most callback
 * handlers read that recorded command where they need it, clear it with deviceState.Reset, and
 * then hand the result to a new thread. That thread calls listener or ControllerListener directly
 * or runs a context object carrying the result. DeviceInfoProvider holds the connection-session
 * flags and texts that several handlers set, read and reset.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {
        /// <summary>
        /// Requests go through three guards in order, and each can end the call. A NO_INTERFACE
        /// phase is reported as COMM_LINK_UNINITIALIZED. On either transport, every LED entry's
        /// mode is converted from LEDMode to that transport's own type and written back through
        /// SetValue. The whole dictionary is then sent in one call. If neither transport is active,
        /// CMD_NOT_AVAILABLE is reported.
        /// </summary>
        public void controlLED(Dictionary<string, object> data)
        {
            // Each handler here first logs its own name, and its arguments when there are any.
            // Requests from the host are logged under FUNCTION and device callbacks under
            // CALLBACK.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989822), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, object>(data), LogCategory.FUNCTION);

            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.NO_INTERFACE)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }

            if (IsAudioOrDirectUsb())
            {
                // The keys are copied into a list first, so the loop does not enumerate the
                // dictionary it writes back into. Sorting fixes the order in which entries are
                // converted. It therefore also decides how many entries are already converted when
                // a bad mode stops the loop.
                List<string> ledKeys = data.Keys.ToList();
                ledKeys.Sort();
                foreach (string ledKey in ledKeys)
                {
                    // Keys without the LED prefix are not converted, but they stay in data and are
                    // still sent with it.
                    if (!ledKey.StartsWith(StringTable.Get(-1170989783)))
                    {
                        continue;
                    }

                    // The value under an LED key is cast straight to Dictionary<string, object>,
                    // outside the try block.
                    Dictionary<string, object> ledSetting = (Dictionary<string, object>)DictionaryHelper2.GetValue(data, ledKey);
                    // An LED entry that has no mode key is passed on unchanged.
                    if (!ledSetting.ContainsKey(StringTable.Get(-1170989786)))
                    {
                        continue;
                    }

                    LEDMode ledMode;
                    // A mode value that does not cast to LEDMode is reported as INPUT_INVALID, and
                    // the call ends without sending anything. Entries earlier in sorted order keep
                    // their converted values. For example, with keys in the order A then B, if B's
                    // mode is bad, A already holds a LedState when the call returns.
                    try
                    {
                        ledMode = (LEDMode)DictionaryHelper2.GetValue(ledSetting, StringTable.Get(-1170989786));
                    }
                    catch (Exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
                        return;
                    }

                    // On this transport the mode becomes a LedState through LedMapper.
                    LedState ledState = LedMapper.ToLedState(ledMode);
                    DictionaryHelper2.SetValue(ledSetting, StringTable.Get(-1170989786), ledState);
                    DictionaryHelper2.SetValue(data, ledKey, ledSetting);
                }

                // The whole dictionary goes to IccChannel, including any keys the loop skipped.
                IccChannel.SetLeds(data);
                return;
            }

            if (DirectMode)
            {
                // This loop matches the one above step for step and differs only in the converter
                // used. The direct session takes almelor.LEDMode values.
                List<string> ledKeys = data.Keys.ToList();
                ledKeys.Sort();
                foreach (string ledKey in ledKeys)
                {
                    if (!ledKey.StartsWith(StringTable.Get(-1170989783)))
                    {
                        continue;
                    }

                    Dictionary<string, object> ledSetting = (Dictionary<string, object>)DictionaryHelper2.GetValue(data, ledKey);
                    if (!ledSetting.ContainsKey(StringTable.Get(-1170989786)))
                    {
                        continue;
                    }

                    LEDMode ledMode;
                    try
                    {
                        ledMode = (LEDMode)DictionaryHelper2.GetValue(ledSetting, StringTable.Get(-1170989786));
                    }
                    catch (Exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
                        return;
                    }

                    almelor.LEDMode universalMode = DataConverter.ToUniversalLedMode(ledMode);
                    DictionaryHelper2.SetValue(ledSetting, StringTable.Get(-1170989786), universalMode);
                    DictionaryHelper2.SetValue(data, ledKey, ledSetting);
                }

                // The converted dictionary goes to the direct session.
                sessionManager.ControlLed(data);
                return;
            }

            reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.UnavailablePrefix + StringTable.Get(-1170982166));
        }

        /// <summary>
        /// This method uses the same three guards as controlLED. The presence check goes to
        /// IccChannel as GetEvents, or to the direct session as CheckDeviceHere. Its outcome
        /// reaches the host through later callbacks, not through a return value.
        /// </summary>
        public void isDeviceHere()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989773), string.Empty, LogCategory.FUNCTION);

            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.NO_INTERFACE)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }

            if (IsAudioOrDirectUsb())
            {
                IccChannel.GetEvents();
                return;
            }

            if (DirectMode)
            {
                sessionManager.CheckDeviceHere();
                return;
            }

            reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.UnavailablePrefix + StringTable.Get(-1170982329));
        }

        /// <summary>
        /// Unlike controlLED and isDeviceHere, only the listener guard is applied here; neither the
        /// link state nor the connection phase is checked. On the IccChannel transport the string
        /// is handed to SendHostName. Without either transport it is sent as a hex payload over
        /// PlainChannel.
        /// </summary>
        public void internalFunction3(string command)
        {
            if (!EnsureListenerSet())
            {
                return;
            }

            if (IsAudioOrDirectUsb())
            {
                IccChannel.SendHostName(command);
                return;
            }

            if (DirectMode)
            {
                // In direct mode the command is decoded as TLV, and the value under tag
                // LookupText118 picks a token. Recognised tokens are handled here through the
                // starter methods below. An empty value, or a token not recognised here, sends the
                // raw command to sessionManager unchanged.
                List<TlvNode> nodes = TlvParser.TryDecodeTlv(command);
                string commandValue = TlvParser.FindTagNode(nodes, ResourceKeys.LookupText118).Value;
                if (DataConverter.HasContent(commandValue))
                {
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.SetBusy))
                    {
                        SetBusyState(true);
                        return;
                    }
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.SetCardReader))
                    {
                        SetCardReaderState(true);
                        return;
                    }
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.TransactionEmv))
                    {
                        // The parameter values come as hex-encoded text and are turned into text
                        // with HexToText. Each token reads its own set of tags. TransactionEmv
                        // reads 431 and 432, while StartEmv reads 431, 430 and 434. Any sender
                        // must place values under exactly the tags its token reads here.
                        string amountStr = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText431).Value);
                        string cashbackAmountStr = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText432).Value);
                        StartTwoArgOperation(amountStr, cashbackAmountStr);
                        return;
                    }
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.EnablePin))
                    {
                        string enablePin = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText431).Value);
                        StartOperation(enablePin);
                        return;
                    }
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.StartEmv))
                    {
                        string emvOption = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText431).Value);
                        // Here tag 430 holds the amount and 434 the cashback, unlike
                        // TransactionEmv, which uses 431 and 432.
                        string amount = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText430).Value);
                        string cashbackAmount = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText434).Value);
                        ReportFailure(emvOption, amount, cashbackAmount);
                        return;
                    }
                    if (DictionaryHelper2.AreEqual(commandValue, CommandTokens.EnableAid))
                    {
                        // The AID key comes from tag 431 and its enable value from tag 435. Both
                        // are passed on as text.
                        string aidKey = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText431).Value);
                        string enableAidValue = DataConverter.HexToText(TlvParser.FindTagNode(nodes, ResourceKeys.LookupText435).Value);
                        StartTransaction(aidKey, enableAidValue);
                        return;
                    }
                }

                sessionManager.SendCommand(command);
                return;
            }

            PlainChannel.SendHexPayload(command);
        }

        /// <summary>
        /// The session is closed on whichever transport is active. When neither is active,
        /// PlainChannel is switched to silent mode instead of being closed.
        /// </summary>
        public void internalFunction4()
        {
            if (!EnsureListenerSet())
            {
                return;
            }

            if (IsAudioOrDirectUsb())
            {
                IccChannel.CloseSession();
                return;
            }

            if (DirectMode)
            {
                sessionManager.CloseSession();
                return;
            }

            PlainChannel.EnableSilentMode();
        }

        /// <summary>
        /// Starts a direct-session EMV transaction with the given amount and cashback. While
        /// another command is recorded as busy, DEVICE_BUSY is reported with that command's name,
        /// and nothing is recorded or sent. Otherwise the command is recorded before sessionManager
        /// is called, so it is already in place when results for it arrive.
        /// </summary>
        private void StartTwoArgOperation(string amountStr, string cashbackAmountStr)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BusyMessagePrefix + deviceState.GetCommandName() + StringTable.Get(-1170985639), true);
                return;   
            }
            deviceState.SetCommand(DeviceState.DeviceCommand.FUNCTION_CALL_TRANSACTION_EMV);

            sessionManager.StartTransactionEmv(amountStr, cashbackAmountStr);
        }

        /// <summary>
        /// Follows the same busy-check, record, then send order as the transaction starter, for the
        /// enable-PIN setting.
        /// </summary>
        private void StartOperation(string enablePin)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BusyMessagePrefix + deviceState.GetCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            deviceState.SetCommand(DeviceState.DeviceCommand.FUNCTION_SET_ENABLE_PIN);

            sessionManager.SetEnablePin(enablePin);
        }

        /// <summary>
        /// Despite its name, this starts an EMV transaction with card check after the usual busy
        /// check. It records FUNCTION_START_EMV_WITH_CHECK_CARD before calling sessionManager.
        /// </summary>
        private void ReportFailure(string emvOption, string amount, string cashbackAmount)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BusyMessagePrefix + deviceState.GetCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            deviceState.SetCommand(DeviceState.DeviceCommand.FUNCTION_START_EMV_WITH_CHECK_CARD);

            sessionManager.StartEmvWithCheckCard(emvOption, amount, cashbackAmount);
        }

        /// <summary>
        /// Follows the same busy-check, record, then send order, for the enable-AID setting of the
        /// given key.
        /// </summary>
        private void StartTransaction(string aidKey, string enableAidValue)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BusyMessagePrefix + deviceState.GetCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            deviceState.SetCommand(DeviceState.DeviceCommand.FUNCTION_SET_ENABLE_AID_SETTING);

            sessionManager.SetEnableAid(aidKey, enableAidValue);
        }

        /// <summary>
        /// A pending RECONNECT result sends the connection to ForwardBatchRequest on its own
        /// thread. Any other result type starts the normal initialisation at once.
        /// </summary>
        internal void StartWorker()
        {
            if (DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.RECONNECT)
            {
                new Thread(new ThreadStart(ForwardBatchRequest)).Start();
                return;
            }

            BeginInitialization();
        }

        /// <summary>
        /// The listener is told the status on a separate thread, while the link is set to CONNECTED
        /// and deviceState is reset on the calling thread. The listener can therefore run before or
        /// after those updates. When there is no listener, the state still changes.
        /// </summary>
        private void RunWorkerThread(string status)
        {

            if (listener != null)
            {
                new Thread(delegate()
                {
                    listener.onInternalFunction12(status);
                }).Start();
            }

            SetLinkState(ConnectionState2.CONNECTED);
            deviceState.Reset();
        }

        /// <summary>
        /// The Bluetooth status is reported first, through RunWorkerThread. RaiseBtConnected is
        /// then started on its own thread, so the two notifications have no fixed order.
        /// </summary>
        internal void BeginInitialization()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989736), string.Empty, LogCategory.CALLBACK);
            RunWorkerThread(CommandNames.BluetoothStatus);
            new Thread(RaiseBtConnected).Start();
        }

        /// <summary>
        /// This does nothing unless DirectMode is set. When it is set, DirectMode is cleared before
        /// RunBatteryCheck starts on a new thread.
        /// </summary>
        internal void ResumeQueuedTask()
        {
            if (DirectMode)
            {
                DirectMode = false;
                new Thread(RunBatteryCheck).Start();
            }
        }

        /// <summary>
        /// Drops every part of the connection state: direct mode off, phase NO_INTERFACE, link
        /// INVALID_BT and deviceState cleared. Only when sendCallback is true is the listener given
        /// the message and DeviceInfoProvider reset. Callers that pass false call ResetState
        /// themselves.
        /// </summary>
        private void ShutdownWithError(string message, bool sendCallback)
        {
            DirectMode = false;
            SetConnectionPhase(LinkState.NO_INTERFACE);
            SetLinkState(ConnectionState2.INVALID_BT);
            deviceState.Reset();

            if (sendCallback)
            {
                if (listener != null)
                {
                    new Thread(delegate()
                    {
                        listener.onInternalFunction12(message);
                    }).Start();
                }
                DeviceInfoProvider.ResetState();
            }

        }

        /// <summary>
        /// A cancelled session skips the disconnect log and reports FAIL_TO_START_BT with the last
        /// error message instead. DirectMode is read before ShutdownWithError clears it. Without
        /// that saved value, the session-finalize step could never run.
        /// </summary>
        internal void OnDeviceDisconnected()
        {
            if (!DeviceInfoProvider.GetIsCancelled())
            {
                Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989728), string.Empty, LogCategory.CALLBACK);
            }

            bool wasDirectMode = DirectMode;
            ShutdownWithError(string.Empty, false);

            // The cancel flag is set by HandleTerminalData when a reconnect does not match. The
            // error message is read before ResetState is called.
            if (DeviceInfoProvider.GetIsCancelled())
            {
                SetConnectionPhase(LinkState.NO_INTERFACE);
                string message = DeviceInfoProvider.GetLastError();
                DeviceInfoProvider.ResetState();
                reportErrorCommInternal(Error.FAIL_TO_START_BT, message, false);
                return;
            }

            // On a normal disconnect, the ready notice, the optional session finalize and the
            // Bluetooth-disconnected notice each run on their own thread. These threads have no
            // ordering between them.
            if (listener != null)
            {
                new Thread(RaiseInternalReady).Start();
            }

            DeviceInfoProvider.ResetState();
            if (wasDirectMode)
            {
                DirectMode = false;
                new Thread(RunSessionFinalize).Start();
            }

            new Thread(RaiseBtDisconnected).Start();
        }

        internal void OnDeviceReady()
        {
        }

        internal void OnDeviceClosed()
        {
        }

        internal void OnStatusText(string message)
        {

        }
        /// <summary>
        /// Only logged; no state changes and no listener is called.
        /// </summary>
        internal void NotifyBluetoothLost()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989683), string.Empty, LogCategory.CALLBACK);
        }

        /// <summary>
        /// Only logged, in the same way as the Bluetooth case.
        /// </summary>
        internal void NotifyUsbLost()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989674), string.Empty, LogCategory.CALLBACK);
        }

        /// <summary>
        /// Runs when USB connects. In direct mode over USB, if the tracker bytes as hex match
        /// MessageText26 or the attempt and timeout counts equal both fixed values, a direct
        /// session is started instead of raising the USB-connected event. The status callback runs
        /// on both paths.
        /// </summary>
        internal void CheckCardPresence()
        {
            if (DirectMode
                && (DeviceInfoProvider.GetMode() == DeviceSession.OperationMode.USB))
            {
                if (StringUtil.Matches(DataConverter.ToHex(DeviceInfoProvider.GetTracker().GetBytes()), ReaderMessages.MessageText26)
                    || ((DeviceInfoProvider.GetAttemptCount() == 22353) && (DeviceInfoProvider.GetTimeoutCount() == 11369)))
                {
                    RunWorkerThread(CommandNames.UsbStatus);
                    // The pending flag and pending command set here are what StartUsbFallback
                    // checks. If USB stops while this is pending, that stop is reported as
                    // FAIL_TO_START_USB with the stored command as its message.
                    DeviceInfoProvider.SetIsPending(true);
                    DeviceInfoProvider.SetPendingCommand(FieldKeys.PendingUsbCommand);

                    sessionManager.StartDirectSession();
                    return;
                }
            }

            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989644), string.Empty, LogCategory.CALLBACK);
            RunWorkerThread(CommandNames.UsbStatus);
            new Thread(RaiseUsbConnected).Start();
        }

        /// <summary>
        /// With a pending direct-session start, the USB stop becomes a failure report. The pending
        /// command is read before ResetState. Otherwise the connection is shut down with the
        /// USB-stop status sent to the listener, and the USB-disconnected event follows on its own
        /// thread.
        /// </summary>
        internal void StartUsbFallback()
        {
            if (DeviceInfoProvider.GetIsPending())
            {
                ShutdownWithError(string.Empty, false);
                string message = DeviceInfoProvider.GetPendingCommand();
                DeviceInfoProvider.ResetState();
                reportErrorCommInternal(Error.FAIL_TO_START_USB, message, false);
                return;
            }

            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989601), string.Empty, LogCategory.CALLBACK);
            ShutdownWithError(CommandNames.UsbStopStatus, true);

            new Thread(RaiseUsbDisconnected).Start();
        }

        #region check card

        /// <summary>
        /// Each check-card handler clears deviceState before notifying. ControllerListener is
        /// checked inside the new thread, so its value at run time decides whether anyone is told.
        /// </summary>
        internal void ReportCheckCardMode(CheckCardMode mode)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170989573), StringTable.Get(-1170992636) + mode, LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onWaitingForCard(mode);
                }

            }).Start();
        }

        /// <summary>
        /// Only logs and clears deviceState; no listener is notified.
        /// </summary>
        internal void EndCardCheck()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992596), string.Empty, LogCategory.CALLBACK);

            deviceState.Reset();

        }

        /// <summary>
        /// The short form sends an empty dictionary as the details, so ControllerListener gets a
        /// non-null dictionary either way.
        /// </summary>
        internal void ReportCardResult(CheckCardResult result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992566), StringTable.Get(-1170992532) + result, LogCategory.CALLBACK);

            deviceState.Reset();

            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onReturnCheckCardResult(result, new Dictionary<string, string>());
                }

            }).Start();
        }

        /// <summary>
        /// The same notification as the short form, with the given details passed through as they
        /// are.
        /// </summary>
        internal void ReportCardResultDetails(CheckCardResult result, Dictionary<string, string> formatID)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992566), StringTable.Get(-1170992532) + result + StringTable.Get(-1170992525) + DictionaryHelper2.Format<string, string>(formatID), LogCategory.CALLBACK);

            deviceState.Reset();

            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onReturnCheckCardResult(result, formatID);
                }

            }).Start();
        }

        #endregion

        /// <summary>
        /// Both forms call onReturnCancelCheckCardResult with the flag alone.
        /// </summary>
        internal void ReportOnlineFlag(bool ksnOut)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992487), StringTable.Get(-1170987579) + ksnOut.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onReturnCancelCheckCardResult(ksnOut);
                }

            }).Start();
        }

        /// <summary>
        /// Here info appears only in the log; the listener receives just ksnOut.
        /// </summary>
        internal void ReportFlagDetails(bool ksnOut, Dictionary<string, string> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992463), StringTable.Get(-1170987579) + ksnOut.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, string>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onReturnCancelCheckCardResult(ksnOut);
                }

            }).Start();
        }

        /// <summary>
        /// Acts only while FUNCTION_RESET_PIN is recorded; any other command is simply cleared.
        /// Each call adds pinKey to the log buffer. A call with reverseCallback true, a non-empty
        /// pinKey and an empty workingKey asks for the next part with ResetPin(lastPinAttempts + 1)
        /// and leaves the command recorded. For example, after attempt 2 it requests 3. The final
        /// workingKey is then checked against the checksum of everything collected.
        /// </summary>
        internal void HandleRetry(bool reverseCallback, string pinKey, string workingKey, int lastPinAttempts)
        {
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.FUNCTION_RESET_PIN)
            {
                DeviceInfoProvider.AppendLog(pinKey);
                if (reverseCallback && !DictionaryHelper2.AreEqual(pinKey, string.Empty) && DictionaryHelper2.AreEqual(workingKey, string.Empty))
                {
                    sessionManager.ResetPin(lastPinAttempts + 1);
                    return;
                }

                // The command is cleared only once the retry loop is over. The IsActive flag then
                // chooses the answer format: a hex string through listener.onInternalFunction1, or
                // a dictionary through ReportDictionary. The flag is cleared once it has been
                // used.
                deviceState.Reset();
                if (DeviceInfoProvider.GetIsActive())
                {
                    DeviceInfoProvider.SetIsActive(false);
                    if (listener != null)
                    {
                        if (reverseCallback)
                        {
                            if (DictionaryHelper2.AreEqual(workingKey, string.Empty))
                            {
                                // The reply is a tag, length, value string with a fixed response
                                // tag, a zero-length LookupText416 entry and a one-byte
                                // LookupText69 status.
                                listener.onInternalFunction1(false, ResourceKeys.LookupText118 + DataConverter.ToHex(2) + CommandTokens.ResponseTag
                                                             + ResourceKeys.LookupText416 + DataConverter.ToHex(0)
                                                             + ResourceKeys.LookupText69 + DataConverter.ToHex(1) + StringTable.Get(-1170983963));
                            }
                            else if (DictionaryHelper2.AreEqual(workingKey, Checksum.Compute(DeviceInfoProvider.GetLogBuffer())))
                            {
                                // When the checksum matches, the collected buffer is sent as the
                                // LookupText416 value. Its length is half the buffer's character
                                // count, because two hex characters make one byte. For example,
                                // buffer "A1B2C3" gives a length of 3.
                                listener.onInternalFunction1(false, ResourceKeys.LookupText118 + DataConverter.ToHex(2) + CommandTokens.ResponseTag
                                                             + ResourceKeys.LookupText416 + DataConverter.ToHex(DictionaryHelper2.GetLength(DeviceInfoProvider.GetLogBuffer()) / 2)
                                                             + DeviceInfoProvider.GetLogBuffer()
                                                             + ResourceKeys.LookupText69 + DataConverter.ToHex(1) + StringTable.Get(-1170983963));
                            }
                            else
                            {
                                // A checksum mismatch is reported with the first argument true and
                                // an error string instead of TLV data.
                                listener.onInternalFunction1(true, StringTable.Get(-1170992414));
                            }
                        }
                        else
                        {
                            // When reverseCallback is false, only the response tag and a status
                            // byte are sent; the status string differs from the success one.
                            listener.onInternalFunction1(false, ResourceKeys.LookupText118 + DataConverter.ToHex(2) + CommandTokens.ResponseTag
                                                         + ResourceKeys.LookupText69 + DataConverter.ToHex(1) + StringTable.Get(-1170988750));
                        }
                    }
                }
                else
                {
                    if (reverseCallback)
                    {
                        if (DictionaryHelper2.AreEqual(workingKey, string.Empty))
                        {
                            // This dictionary is Dictionary<string, object>, so ReportDictionary
                            // here resolves to the overload that runs ReadTerminalSettingContext.
                            // The TerminalSettingStatus or string-keyed overloads are not used.
                            Dictionary<string, object> data = new Dictionary<string, object>();
                            DictionaryHelper2.SetValue(data, ResourceKeys.LookupText416, string.Empty);
                            ReportDictionary(data);
                        }
                        else if (DictionaryHelper2.AreEqual(workingKey, Checksum.Compute(DeviceInfoProvider.GetLogBuffer())))
                        {
                            Dictionary<string, object> data = new Dictionary<string, object>();
                            DictionaryHelper2.SetValue(data, ResourceKeys.LookupText416, DeviceInfoProvider.GetLogBuffer());
                            ReportDictionary(data);
                        }
                        else
                        {
                            // A checksum mismatch on this path is reported as UNKNOWN with the
                            // unknown-key message.
                            reportErrorCommInternal(Error.UNKNOWN, Messages.UnknownKeyMessage);
                        }

                    }
                    else
                    {
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        DictionaryHelper2.SetValue(data, ResourceKeys.LookupText416, TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS);
                        ReportDictionary(data);
                    }
                }
            }
            else
            {
                deviceState.Reset();
            }
        }

        /// <summary>
        /// Acts only while FUNCTION_RESET_KSN is recorded; otherwise the command is just cleared.
        /// The IsClosed flag, cleared once used, chooses between a TLV reply to the listener and a
        /// TerminalSettingStatus report. In both forms reverseCallback picks the success answer or
        /// the not-allowed answer.
        /// </summary>
        internal void HandlePinResult(bool reverseCallback)
        {
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.FUNCTION_RESET_KSN)
            {
                deviceState.Reset();
                if (DeviceInfoProvider.GetIsClosed())
                {
                    DeviceInfoProvider.SetIsClosed(false);
                    if (listener != null)
                    {
                        if (reverseCallback)
                        {
                            listener.onInternalFunction1(false, ResourceKeys.LookupText118 + DataConverter.ToHex(2) + CommandTokens.ResponseTag
                                                         + ResourceKeys.LookupText69 + DataConverter.ToHex(1) + StringTable.Get(-1170983963));
                        }
                        else
                        {
                            listener.onInternalFunction1(false, ResourceKeys.LookupText118 + DataConverter.ToHex(2) + CommandTokens.ResponseTag
                                                         + ResourceKeys.LookupText69 + DataConverter.ToHex(1) + StringTable.Get(-1170988750));
                        }
                    }
                }
                else
                {
                    if (reverseCallback)
                    {
                        ReportSettingStatus(TerminalSettingStatus.SUCCESS);
                    }
                    else
                    {
                        ReportSettingStatus(TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS);
                    }
                }
            }
            else
            {
                deviceState.Reset();
            }
        }

        /// <summary>
        /// Whether the encryption under way is a PIN's (encryptPin) or data's (encryptDataWithSettings):
        /// both engines answer them with the same result.
        /// </summary>
        private bool encryptsPin;

        /// <summary>
        /// deviceState is cleared before the branch, so both paths hand off with no command
        /// recorded. With encryptsPin false the result goes through EncryptDataContext. Otherwise
        /// ControllerListener gets onReturnEncryptPinResult with the same values.
        /// </summary>
        internal void ReportBoolDetails(bool reverseCallback, Dictionary<string, string> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992371), StringTable.Get(-1170987579) + reverseCallback.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, string>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            if (!encryptsPin)
            {
                EncryptDataContext context = new EncryptDataContext();
                context.Controller = this;
                context.Success = reverseCallback;
                context.Data = info;
                new Thread(new ThreadStart(context.Run)).Start();
                return;
            }
            new Thread(delegate()
            {
                if (ControllerListener != null)
                {
                    ControllerListener.onReturnEncryptPinResult(reverseCallback, info);
                }

            }).Start();
        }

        /// <summary>
        /// The version string is written into info through SetValue before anything else. The keys
        /// the host asked for are copied while FUNCTION_GET_DEVICE_INFO is still recorded, because
        /// Reset follows. A null key list means no selection was kept.
        /// </summary>
        internal void HandleTerminalData(Dictionary<string, string> info)
        {
            string version = BuildVersionString();
            DictionaryHelper2.SetValue(info, FieldKeys.VersionKey, version);

            List<string> wantedKeys;
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.FUNCTION_GET_DEVICE_INFO && deviceState.GetRequestedKeys() != null)
            {
                wantedKeys = new List<string>(deviceState.GetRequestedKeys());
            }
            else
            {
                wantedKeys = null;
            }

            deviceState.Reset();

            // The output and input texts are stored only when present. Without them, the stored
            // values are left as they were for the reconnect comparison below.
            if (info.ContainsKey(FieldKeys.OutputKey))
            {
                DeviceInfoProvider.SetOutputText(DictionaryHelper2.GetValue(info, FieldKeys.OutputKey));
            }
            if (info.ContainsKey(FieldKeys.InputKey))
            {
                DeviceInfoProvider.SetInputText(DictionaryHelper2.GetValue(info, FieldKeys.InputKey));
            }

            // A reconnect clears the result type to NONE first, so it is handled once. The
            // connection continues when no last result was stored, or when it equals a non-empty
            // output or input text. For example, lastResult "X" with output text "X" continues;
            // lastResult "X" with output "Y" and empty input does not.
            if (DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.RECONNECT)
            {
                DeviceInfoProvider.SetResultType(DeviceSession.ResultType.NONE);
                string lastResult = DeviceInfoProvider.GetLastResult();
                string outputText = DeviceInfoProvider.GetOutputText();
                string inputText = DeviceInfoProvider.GetInputText();
                if (DictionaryHelper2.AreEqual(lastResult, string.Empty)
                    || (!DictionaryHelper2.AreEqual(outputText, string.Empty) && DictionaryHelper2.AreEqual(lastResult, outputText))
                    || (!DictionaryHelper2.AreEqual(inputText, string.Empty) && DictionaryHelper2.AreEqual(lastResult, inputText)))
                {
                    BeginInitialization();
                    return;
                }

                // On a mismatch the cancel flag and last error are set, so that a later
                // OnDeviceDisconnected reports FAIL_TO_START_BT with this message instead of a normal
                // disconnect.
                DeviceInfoProvider.SetIsCancelled(true);
                DeviceInfoProvider.SetLastError(StringTable.Get(-1170992351));
                SetLinkState(ConnectionState2.CONNECTED);
                new Thread(RaiseUnsupportedState).Start();
                return;
            }

            // In the normal case the info and the wanted keys go to DeviceInfoContext on a new
            // thread.
            DeviceInfoContext context = new DeviceInfoContext();
            context.Controller = this;
            context.Info = info;
            context.Keys = wantedKeys;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        #region set/get functions

        /// <summary>
        /// A null or empty wish list copies every entry. Otherwise the result holds exactly the
        /// wanted keys, with a missing one mapped to an empty string. For example, raw {a:1, b:2}
        /// with wanted [b, c] gives {b:2, c:""}. A key listed twice makes Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, string> FilterDictionary(Dictionary<string, string> fromRawInfo, List<string> infoListWanted)
        {
            Dictionary<string, string> toInfo;

            if (infoListWanted == null)
            {
                toInfo = new Dictionary<string, string>(fromRawInfo);
            }
            else if (infoListWanted.Count == 0)
            {
                toInfo = new Dictionary<string, string>(fromRawInfo);
            }
            else
            {
                toInfo = new Dictionary<string, string>();

                foreach (string infoWanted in infoListWanted)
                {
                    if (fromRawInfo.ContainsKey(infoWanted))
                    {
                        toInfo.Add(infoWanted, fromRawInfo[infoWanted]);
                    }
                    else
                    {
                        toInfo.Add(infoWanted, string.Empty);
                    }
                }

            }

            return toInfo;
        }

        /// <summary>
        /// The verbose flag is cleared at the end of every transaction result. Only the result
        /// itself is handed to TransactionResultContext.
        /// </summary>
        internal void ReportTransactionResult(TransactionResult result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992316), StringTable.Get(-1170992264) + result, LogCategory.CALLBACK);

            deviceState.Reset();
            if (DeviceInfoProvider.GetIsVerbose())
            {
                DeviceInfoProvider.SetIsVerbose(false);
            }

            TransactionResultContext context = new TransactionResultContext();
            context.Controller = this;
            context.Result = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The data dictionary is logged, but TransactionContext receives only the result.
        /// </summary>
        internal void ReportTransactionDetails(TransactionResult result, Dictionary<string, string> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992316), StringTable.Get(-1170992264) + result + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, string>(data), LogCategory.CALLBACK);

            deviceState.Reset();
            if (DeviceInfoProvider.GetIsVerbose())
            {
                DeviceInfoProvider.SetIsVerbose(false);
            }

            TransactionContext context = new TransactionContext();
            context.Controller = this;
            context.Result = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The message text goes to BatchDataContext unchanged, just as the TLV text from the
        /// string-dictionary ReportDictionary does.
        /// </summary>
        internal void ReportDataString(string popMessage)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992242), StringTable.Get(-1170992214) + popMessage, LogCategory.CALLBACK);

            deviceState.Reset();
            BatchDataContext context = new BatchDataContext();
            context.Controller = this;
            context.Data = popMessage;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// Only logs and clears deviceState; nothing is sent to the host.
        /// </summary>
        internal void LogDataString(string response)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), StringTable.Get(-1170992214) + response, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        /// <summary>
        /// The text is handed to ReversalDataContext on a new thread after deviceState is cleared.
        /// </summary>
        internal void ReportStringAsync(string msg)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992162), StringTable.Get(-1170992214) + msg, LogCategory.CALLBACK);

            deviceState.Reset();
            ReversalDataContext context = new ReversalDataContext();
            context.Controller = this;
            context.Data = msg;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The listener, not ControllerListener, receives this flag, through onInternalFunction2.
        /// </summary>
        internal void ReportBoolAsync(bool status)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992129), StringTable.Get(-1170987680) + status.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(delegate()
            {
                if (listener != null)
                {
                    listener.onInternalFunction2(status);
                }

            }).Start();
        }

        /// <summary>
        /// The PIN-entry result and its data are both passed to PinEntryResultContext.
        /// </summary>
        internal void ReportPinEntry(PinEntryResult result, Dictionary<string, string> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993131), StringTable.Get(-1170993100) + result + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, string>(data), LogCategory.CALLBACK);

            deviceState.Reset();
            PinEntryResultContext context = new PinEntryResultContext();
            context.Controller = this;
            context.Result = result;
            context.Data = data;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        internal void ReportPrintResult(PrintResult result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993057), StringTable.Get(-1170993027) + result, LogCategory.CALLBACK);

            deviceState.Reset();
            PrintResultContext context = new PrintResultContext();
            context.Controller = this;
            context.Result = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The string-to-string dictionary is encoded as one TLV string through
        /// AudioHost.EncodeTlv. It then follows the same BatchDataContext path as a plain data
        /// string.
        /// </summary>
        internal void ReportDictionary(Dictionary<string, string> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993019), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, string>(data), LogCategory.CALLBACK);

            deviceState.Reset();
            BatchDataContext context = new BatchDataContext();
            context.Controller = this;
            context.Data = AudioHost.EncodeTlv(data);
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The overloads of this name differ only in the dictionary's value type, which decides the
        /// handler. A TerminalSettingStatus map goes to AidResultContext.
        /// </summary>
        internal void HandleTerminalData(Dictionary<string, TerminalSettingStatus> result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992980), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, TerminalSettingStatus>(result), LogCategory.CALLBACK);

            deviceState.Reset();
            AidResultContext context = new AidResultContext();
            context.Controller = this;
            context.Statuses = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The success flag and per-key statuses go together to GprsSettingsResultContext.
        /// </summary>
        internal void ReportFlagDetails(bool status, Dictionary<string, TerminalSettingStatus> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992946), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, TerminalSettingStatus>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            GprsSettingsResultContext context = new GprsSettingsResultContext();
            context.Controller = this;
            context.Success = status;
            context.Statuses = info;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// Both HandlePinResult and ReportSettingAcknowledged report through here, so every path
        /// clears deviceState before TerminalSettingResultContext runs.
        /// </summary>
        internal void ReportSettingStatus(TerminalSettingStatus result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992901), StringTable.Get(-1170992855) + result, LogCategory.CALLBACK);

            deviceState.Reset();
            TerminalSettingResultContext context = new TerminalSettingResultContext();
            context.Controller = this;
            context.Status = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The reader's acknowledgement (status 245 accepted, 246 rejected) of a terminal-setting
        /// write under way is that write's result. True when it was reported as one.
        /// </summary>
        internal bool ReportSettingAcknowledged(ReaderState state)
        {
            // When any other command is recorded, deviceState is left untouched and false is
            // returned, so the caller can treat the acknowledgement some other way.
            if (deviceState.GetCommand() != DeviceState.DeviceCommand.U_UPDATE_TERMINAL_SETTING)
            {
                return false;
            }
            ReportSettingStatus(state == ReaderState.ACCEPTED ? TerminalSettingStatus.SUCCESS : TerminalSettingStatus.TAG_NOT_WRITTEN_CORRECTLY);
            return true;
        }

        /// <summary>
        /// Per-tag statuses without a flag go to TerminalSettingsResultContext.
        /// </summary>
        internal void ReportDictionary(Dictionary<string, TerminalSettingStatus> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992823), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, TerminalSettingStatus>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            TerminalSettingsResultContext context = new TerminalSettingsResultContext();
            context.Controller = this;
            context.Statuses = info;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// This has the same shape as the GPRS overload but sends the result to
        /// WiFiSettingsResultContext.
        /// </summary>
        internal void ReportBoolDetails(bool status, Dictionary<string, TerminalSettingStatus> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992794), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, TerminalSettingStatus>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            WiFiSettingsResultContext context = new WiFiSettingsResultContext();
            context.Controller = this;
            context.Success = status;
            context.Statuses = info;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The success flag and message go to DisplayStringContext.
        /// </summary>
        internal void ReportFlagText(bool status, string message)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170988668) + FieldKeys.Separator + StringTable.Get(-1170981385), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
            DisplayStringContext context = new DisplayStringContext();
            context.Controller = this;
            context.Success = status;
            context.Message = message;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The value recorded in deviceState is added to data under MessageText30 before Reset.
        /// Reversing these two steps would lose the value.
        /// </summary>
        internal void HandleTerminalData(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992709), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, object>(data), LogCategory.CALLBACK);

            DictionaryHelper2.SetValue(data, ReaderMessages.MessageText30, deviceState.CurrentValue);
            deviceState.Reset();
            ReadAidContext context = new ReadAidContext();
            context.Controller = this;
            context.Data = data;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The flag and data go to ReadGprsContext.
        /// </summary>
        internal void ReportFlagDetails(bool status, Dictionary<string, object> info)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992677), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, object>(info), LogCategory.CALLBACK);

            deviceState.Reset();
            ReadGprsContext context = new ReadGprsContext();
            context.Controller = this;
            context.Success = status;
            context.Data = info;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The requested tags are taken, in upper case, only while FUNCTION_GET_TERMINAL_SETTING is
        /// recorded. They are read before Reset. For any other command the context gets an empty
        /// tag string.
        /// </summary>
        internal void ReportSettingWithText(TerminalSettingStatus result, string message)
        {
            string hex = string.Empty;

            if (deviceState.GetCommand() == DeviceState.DeviceCommand.FUNCTION_GET_TERMINAL_SETTING)
            {
                hex = deviceState.GetTagHex().ToUpper();
            }

            deviceState.Reset();

            ParseSettingsContext context = new ParseSettingsContext();
            context.Controller = this;
            context.Tags = hex;
            context.Status = result;
            context.Value = message;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// An object-valued dictionary goes to ReadTerminalSettingContext. This includes the
        /// dictionaries HandleRetry builds.
        /// </summary>
        internal void ReportDictionary(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992654), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, object>(data), LogCategory.CALLBACK);

            deviceState.Reset();
            ReadTerminalSettingContext context = new ReadTerminalSettingContext();
            context.Controller = this;
            context.Data = data;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// This has the same shape as the GPRS read overload but runs ReadWiFiContext.
        /// </summary>
        internal void ReportBoolDetails(bool status, Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991570), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, object>(data), LogCategory.CALLBACK);

            deviceState.Reset();
            ReadWiFiContext context = new ReadWiFiContext();
            context.Controller = this;
            context.Success = status;
            context.Data = data;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// Card-read start and end each clear deviceState and raise their own event on a new
        /// thread: the displaying prompt here, and the keypad request at the end.
        /// </summary>
        internal void NotifyCardReadStart()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991527), string.Empty, LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(RaiseDisplayingPrompt).Start();
        }

        internal void NotifyCardReadEnd()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991494), string.Empty, LogCategory.CALLBACK);

            deviceState.Reset();
            new Thread(RaiseRequestKeypad).Start();

        }

        /// <summary>
        /// The prompt result is passed to DisplayPromptContext after deviceState is cleared.
        /// </summary>
        internal void ReportDisplayPrompt(DisplayPromptResult result)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991460), StringTable.Get(-1170991438) + result, LogCategory.CALLBACK);

            deviceState.Reset();
            DisplayPromptContext context = new DisplayPromptContext();
            context.Controller = this;
            context.Result = result;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        /// <summary>
        /// The pressed function key is passed to FunctionKeyContext on a new thread.
        /// </summary>
        internal void ReportFunctionKey(FunctionKey key)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991419), StringTable.Get(-1170991389) + key, LogCategory.CALLBACK);

            deviceState.Reset();
            FunctionKeyContext context = new FunctionKeyContext();
            context.Controller = this;
            context.Key = key;
            new Thread(new ThreadStart(context.Run)).Start();
        }

        #endregion
    }
}

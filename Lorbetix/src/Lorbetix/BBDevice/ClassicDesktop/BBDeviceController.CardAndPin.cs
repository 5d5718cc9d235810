/*
 * Routes reader commands to one of three back ends, picked from the current connection. The
 * commands cover opening the HID link, starting and stopping audio, device info and status
 * queries, setting the amount, checking cards and PIN entry. IccChannel serves the route
 * IsAudioOrDirectUsb reports, sessionManager serves DirectMode, and PlainChannel takes the rest.
 * Most public methods log first and then run guards in a fixed order: EnsureListenerSet,
 * ValidateLinkState, a LinkState.None check, and for some a deviceState busy check; a failed guard
 * reports through reportErrorCommInternal and stops. Caller values such as TransactionType and
 * CheckCardMode are converted to each back end's own enum before dispatch.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using LORBETIX_USB_HID;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Text;
using NAudio.Wave;
using Lorbetix.BBDevice.ClassicDesktop;
using CurrencyModeCode = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;
using TransactionType2 = almelor.TransactionType2;
using CurrencyCharacterInfo = Lorbetix.ValsaVel.ClassicDesktop.CurrencyCharacter;
namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {

        /// <summary>
        /// Does device work only in the UsbHid phase, and only while that link is not already
        /// Connected; every other phase just reports an error. The VID and PID come from
        /// usbDescriptor when it is non-empty, otherwise from probing with usb_hid.USB_HID_Detect.
        /// The first group of ID pairs opens the HID session in DirectMode or goes to PlainChannel
        /// otherwise, the second group goes to IccChannel, and no match reports FAIL_TO_START_USB.
        /// </summary>
        internal void OpenDevice()
        {
            if (GetConnectionPhase() == LinkState.UsbHid)
            {
                // A HID link that is already connected is refused with INVALID_FUNCTION instead of
                // being opened a second time.
                if (GetLinkState() == ConnectionState2.Connected)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986944));
                }
                else
                {
                    // A descriptor set by the caller takes priority over probing attached devices,
                    // so probing runs only when the descriptor is empty.
                    if (!usbDescriptor.Equals(string.Empty))
                    {
                        // Each ID is taken as the four characters that start four positions past
                        // where its marker begins; for example, a marker found at index 10 yields
                        // characters 14 through 17.
                        string vid = usbDescriptor.Substring(usbDescriptor.IndexOf(StringTable.Get(-1170982364)) + 4, 4);
                        string pid = usbDescriptor.Substring(usbDescriptor.IndexOf(StringTable.Get(-1170982351)) + 4, 4);
                        // The first group is two VID values that share one PID; either pair counts
                        // as a match.
                        if ((DictionaryHelper2.StringEquals(vid, StringTable.Get(-1170986392)) && DictionaryHelper2.StringEquals(pid, StringTable.Get(-1170986395)))
                            || (DictionaryHelper2.StringEquals(vid, StringTable.Get(-1170986370)) && DictionaryHelper2.StringEquals(pid, StringTable.Get(-1170986395))))
                        {
                            // The same pair group leads to different back ends depending on
                            // DirectMode, and the two branches below mirror this choice exactly.
                            if (DirectMode)
                                sessionManager.InitHid();
                            else
                                PlainChannel.StopUsb();
                        }
                        else if ((DictionaryHelper2.StringEquals(vid, StringTable.Get(-1170986392)) && DictionaryHelper2.StringEquals(pid, StringTable.Get(-1170986357)))
                            || (DictionaryHelper2.StringEquals(vid, StringTable.Get(-1170986364)) && DictionaryHelper2.StringEquals(pid, StringTable.Get(-1170986357)))
                            || (DictionaryHelper2.StringEquals(vid, StringTable.Get(-1170986392)) && DictionaryHelper2.StringEquals(pid, StringTable.Get(-1170986351))))
                        {
                            IccChannel.StopSession();
                        }
                        else
                        {
                            // A descriptor that matches neither group is reported as a USB start
                            // failure, and no channel is touched.
                            reportErrorCommInternal(Error.FAIL_TO_START_USB, StringTable.Get(-1170986305));
                        }
                    }
                    else
                    {
                        // Probing checks the same pairs in the same order as the descriptor
                        // branch, so the first group wins when devices from both groups are
                        // attached.
                        if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986395))
                            || usb_hid.USB_HID_Detect(StringTable.Get(-1170986370), StringTable.Get(-1170986395)))
                        {
                            if (DirectMode)
                                sessionManager.InitHid();
                            else
                                PlainChannel.StopUsb();
                        }
                        else if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986357))
                            || usb_hid.USB_HID_Detect(StringTable.Get(-1170986364), StringTable.Get(-1170986357))
                            || usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986351)))
                        {
                            IccChannel.StopSession();
                        }
                        else
                        {
                            reportErrorCommInternal(Error.FAIL_TO_START_USB, StringTable.Get(-1170986305));
                        }
                    }
                }
            }
            else if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986893));
            }
            else if (GetConnectionPhase() == LinkState.UsbOtg)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986810));
            }
            else if (GetConnectionPhase() == LinkState.Bluetooth)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986715));
            }
            else if (GetConnectionPhase() == LinkState.Usb)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986599));
            }
            else if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170986513));
            }
        }

        /// <summary>
        /// To setup the audio for audio reader connection preparation
        /// </summary>
		public void startAudio()
		{
			Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985453), string.Empty, LogCategory.FUNCTION);
			// Audio can start only from LinkState.None. The reader route and listener are attached
			// to IccChannel first. Then the phase becomes Audio and DeviceInfoProvider is reset,
			// so Connect runs against a cleared state in the Audio phase.
			if (GetConnectionPhase() == LinkState.None) 
			{
				IccChannel.SetCardReader(audioRoute);
				IccChannel.SetDeviceListener(audioChannel);
				SetConnectionPhase(LinkState.Audio);
				DeviceInfoProvider.ResetState();
				IccChannel.Connect();
				return;
			} 
			
			// Calling this again while already in Audio is reported as an invalid call, not
			// ignored. Any other active phase is refused the same way with its own message.
			if (GetConnectionPhase() == LinkState.Audio) 
			{
				reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985434));
				return;
			}
			
			if (GetConnectionPhase() == LinkState.UsbOtg) 
			{
				reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985364));
				return;
			}
			
			if (GetConnectionPhase() == LinkState.Bluetooth) 
			{
				reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985322));
				return;
			}
			
			if (GetConnectionPhase() == LinkState.Usb) 
			{
				reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985239));
				return;
			}
			
			if (GetConnectionPhase() == LinkState.UsbHid) 
			{
				reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985190));
			}
        }

        /// <summary>
        /// Reads the connectionMode field directly instead of calling GetConnectionPhase. Teardown
        /// happens only in Audio: the session is released before the disconnect, then state is
        /// reset and the phase goes back to None, which lets startAudio run again. The other phases
        /// only report errors.
        /// </summary>
        public void stopAudio()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985142), string.Empty, LogCategory.FUNCTION);
            if (connectionMode == LinkState.Audio)
            {
                IccChannel.ReleaseSession();
                IccChannel.Disconnect();
                DeviceInfoProvider.ResetState();
                SetConnectionPhase(LinkState.None);
            }
            else if (connectionMode == LinkState.UsbOtg)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985122));
            }
            else if (connectionMode == LinkState.Bluetooth)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985025));
            }
            else if (connectionMode == LinkState.Usb)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985963));
            }
            else if (connectionMode == LinkState.UsbHid)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170985859));
            }
            else if (connectionMode == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170985792));
            }
        }

        /// <summary>
        /// Covers the case with no key filter. After the log and the link check, QueryDeviceInfo
        /// does the listener and phase checks and the dispatch, and it does not mark the device
        /// busy.
        /// </summary>
        public void getDeviceInfo()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985738), string.Empty, LogCategory.FUNCTION);
            if (!ValidateLinkState())
            {
                return;
            }
            QueryDeviceInfo();
        }

        /// <summary>
        /// Shared by getDeviceInfo() and by the keyed overload when its list is empty. Each route
        /// uses its own IccChannel, sessionManager or PlainChannel call, and no busy command is
        /// recorded.
        /// </summary>
        internal void QueryDeviceInfo()
        {
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
            }
            else if (IsAudioOrDirectUsb())
            {
                IccChannel.ReadCard();
            }
            else if (DirectMode)
            {
                sessionManager.GetDeviceInfo();
            }
            else
            {
                PlainChannel.DisableSilentMode();
            }
        }

        /// <summary>
        /// Has the same guards and routing as QueryDeviceInfo; the two differ only in the
        /// DirectMode call, which here is sessionManager.QueryStatus.
        /// </summary>
        internal void QueryDeviceStatus()
        {
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
            }
            else if (IsAudioOrDirectUsb())
            {
                IccChannel.ReadCard();
            }
            else if (DirectMode)
            {
                sessionManager.QueryStatus();
            }
            else
            {
                PlainChannel.DisableSilentMode();
            }
        }

        /// <summary>
        /// Requests only the named info keys. A null or empty list falls back to the full query. A
        /// non-empty list claims the busy slot with the keys attached and is then sent to
        /// IccChannel or sessionManager.
        /// </summary>
        public void getDeviceInfo(List<string> keys)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985738),
                          string.Concat(StringTable.Get(-1170985698), keys), LogCategory.FUNCTION);
            if (!ValidateLinkState())
            {
                return;
            }
            // The busy check comes before the empty-list test, so a caller gets DEVICE_BUSY while
            // a command is pending even when it passes no keys.
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, StringTable.Get(-1170985681) + deviceState.GetBusyCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            if (keys == null || DictionaryHelper2.Count(keys) == 0)
            {
                QueryDeviceInfo();
                return;
            }
            // The key list is stored with the GET_DEVICE_INFO busy command, so the pending request
            // carries the keys it asked for.
            deviceState.SetBusyCommand(DeviceState.DeviceCommand.GET_DEVICE_INFO, 0, keys);
            if (IsAudioOrDirectUsb())
            {
                IccChannel.RequestItems(keys);
            }
            else if (DirectMode)
            {
                sessionManager.GetDeviceInfoFields(keys);
            }
            else
            {
                // The PlainChannel route offers no keyed query, so the request is refused with
                // CMD_NOT_AVAILABLE.
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailableForAudioDevice);
            }
        }

        /// <summary>
        /// Once the link is up, this always goes to sessionManager.ResetDevice, whichever route is
        /// active, after claiming the busy slot as RESET_DEVICE.
        /// </summary>
        internal void StartOperation()
        {
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
            }
            else 
            {
				if (deviceState.IsBusy())
				{
					reportErrorCommInternal(Error.DEVICE_BUSY, StringTable.Get(-1170985681) + deviceState.GetBusyCommandName() + StringTable.Get(-1170985639), true);
					return;
				}
				deviceState.SetBusyCommand(DeviceState.DeviceCommand.RESET_DEVICE, 0);
				sessionManager.ResetDevice();
			}
        }

        /// <summary>
        /// Runs no guards: it switches DeviceInfoProvider off first and then asks sessionManager
        /// for firmware and settings.
        /// </summary>
        internal void StopOperation()
        {
            DeviceInfoProvider.SetIsEnabled(false);
            sessionManager.GetFirmwareAndSettings();
        }

        /// <summary>
        /// Refuses while another command is pending. Otherwise it stores the flag through
        /// DeviceInfoProvider.SetIsActive, empties the log buffer so it starts fresh for this
        /// command, claims SEND_CUSTOM_MODE and sends custom mode 0.
        /// </summary>
        internal void SetBusyState(bool isSendNoneTransEvent)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.DeviceBusyPrefix + deviceState.GetBusyCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            DeviceInfoProvider.SetIsActive(isSendNoneTransEvent);
            DeviceInfoProvider.SetLogBuffer(string.Empty);
            deviceState.SetBusyCommand(DeviceState.DeviceCommand.SEND_CUSTOM_MODE, 0);
            sessionManager.SendCustomMode(0);
        }

        /// <summary>
        /// Works like SetBusyState but uses the sync variant: the flag goes through SetIsClosed,
        /// and the busy command SEND_CUSTOM_MODE_SYNC is claimed with no second argument before the
        /// sync send.
        /// </summary>
        internal void SetCardReaderState(bool isSendNoneTransEvent)
        {
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.DeviceBusyPrefix + deviceState.GetBusyCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            DeviceInfoProvider.SetIsClosed(isSendNoneTransEvent);
            DeviceInfoProvider.SetLogBuffer(string.Empty);
            deviceState.SetBusyCommand(DeviceState.DeviceCommand.SEND_CUSTOM_MODE_SYNC);
            sessionManager.SendCustomModeSync();
        }

        /// <summary>
        /// Checks the listener and the None phase but skips ValidateLinkState. It calls
        /// IccChannel.ClearDisplay or sessionManager.UpdateUniParamDevice, and the PlainChannel
        /// route is refused.
        /// </summary>
        internal void GetDeviceStatus()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985646), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
            }
            else if (IsAudioOrDirectUsb())
            {
                IccChannel.ClearDisplay();
            }
            else if (DirectMode)
            {
                sessionManager.UpdateUniParamDevice();
            }
            else
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailableForAudioDevice + StringTable.Get(-1170985627));
            }
        }

        /// <summary>
        /// Returns false on any failed guard or bad input, and otherwise returns the back end's
        /// result. On the IccChannel and DirectMode routes the caller's dictionary is edited in
        /// place: the transaction type under its key is swapped for that back end's enum. On the
        /// PlainChannel route the fields are read out one by one and passed to SendTransaction.
        /// </summary>
        public bool setAmount(Dictionary<String, Object> data)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985616), 
                      StringTable.Get(-1170983980) + DataConverter.DictionaryToString(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return false;
            }
            if (!ValidateLinkState())
            {
                return false;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return false;
            }
            if (IsAudioOrDirectUsb())
            {
                // The caller's map is changed in place, so after this call it holds the EMV
                // transaction type under the same key, not the original value.
                if (data.ContainsKey(StringTable.Get(-1170985596)))
                {
                    TransactionType transactionType;
                    try
                    {
                        // A missing key was ruled out above, so a failure here is a wrong value
                        // type; it becomes INPUT_INVALID and false before anything is sent.
                        transactionType = (TransactionType)DictionaryHelper2.GetValue(data, StringTable.Get(-1170985596));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170985558));
                        return false;
                    }
                    CurrencyModeCode transactionTypeEmv = LedMapper.ToEmvTransactionType(transactionType);
                    DictionaryHelper2.SetValue(data, StringTable.Get(-1170985596), transactionTypeEmv);
                }
                // The currency characters entry is dropped on this route, so StartFromMap never
                // receives it.
                if (data.ContainsKey(StringTable.Get(-1170985528)))
                {
                    data.Remove(StringTable.Get(-1170985528));
                }
                return IccChannel.StartFromMap(data);
            }
            // The DirectMode route converts the type to TransactionType2 and the currency
            // characters to CurrencyCharacterInfo, again in the caller's map, and then hands the
            // whole map to sessionManager.SetAmount.
            if (DirectMode)
            {
                if (data.ContainsKey(StringTable.Get(-1170985596)))
                {
                    TransactionType transactionType;
                    try
                    {
                        transactionType = (TransactionType)DictionaryHelper2.GetValue(data, StringTable.Get(-1170985596));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170985558));
                        return false;
                    }
                    TransactionType2 transactionTypeEmv = DataConverter.ToUniversalTransactionType(transactionType);
                    DictionaryHelper2.SetValue(data, StringTable.Get(-1170985596), transactionTypeEmv);
                }
                if (data.ContainsKey(StringTable.Get(-1170985528)))
                {
                    CurrencyCharacter[] currencyCharacters;
                    try
                    {
                        currencyCharacters = 
                            (CurrencyCharacter[])DictionaryHelper2.GetValue(data, StringTable.Get(-1170985528));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170985517));
                        return false;
                    }
                    CurrencyCharacterInfo[] currencyCharArrayUniparam =
                        DataConverter.ToCurrencyCharacterInfo(currencyCharacters);
                    // A null result from the conversion is treated as bad input, with the same
                    // message as a failed cast, so a null array is never stored.
                    if (currencyCharArrayUniparam == null)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170985517));
                        return false;
                    }
                    DictionaryHelper2.SetValue(data, StringTable.Get(-1170985528), currencyCharArrayUniparam);
                }
                return sessionManager.SetAmount(data);
            }
            // The PlainChannel route reads amount, cashback and currency code leniently: a failed
            // read or cast of any of them becomes an empty string, not an error.
            string amount = string.Empty;
            try
            {
                amount = (string)DictionaryHelper2.GetValue(data, StringTable.Get(-1170985486));
            }
            catch (Exception exception)
            {
                amount = string.Empty;
            }
            string cashbackAmount = string.Empty;
            try
            {
                cashbackAmount = (string)DictionaryHelper2.GetValue(data, StringTable.Get(-1170988543));
            }
            catch (Exception exception)
            {
                cashbackAmount = string.Empty;
            }
            string currencyCode = string.Empty;
            try
            {
                currencyCode = (string)DictionaryHelper2.GetValue(data, StringTable.Get(-1170988524));
            }
            catch (Exception exception)
            {
                currencyCode = string.Empty;
            }
            // GOODS only gives the variable a value before the try; a failed read of the type
            // returns false and does not fall back to GOODS.
            TransactionType transType = TransactionType.GOODS;
            try
            {
                transType = (TransactionType)DictionaryHelper2.GetValue(data, StringTable.Get(-1170985596));
            }
            catch (Exception exception)
            {
                reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170985558));
                return false;
            }
            // The currency characters are optional on this route; a failed read leaves null, and
            // SendTransaction handles null.
            CurrencyCharacter[] currencyCharacters1 = null;
            try
            {
                currencyCharacters1 =
                    (CurrencyCharacter[])DictionaryHelper2.GetValue(data, StringTable.Get(-1170985528));
            }
            catch (Exception exception)
            {
                currencyCharacters1 =null;
            }
			// SendTransaction repeats the listener, link and phase guards, so on this path they
			// run a second time before dispatch.
			return SendTransaction(amount, cashbackAmount, currencyCode, transType, currencyCharacters1);
        }

		/// <summary>
		/// Builds the amount request from separate values for the active route and returns that
		/// back end's result. On the IccChannel route the currency characters are not passed.
		/// </summary>
		private bool SendTransaction(string amount, string cashBackAmount, string currencyCode, 
                                     TransactionType transactionType, CurrencyCharacter[] currencyCharacters)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170985616), 
                      StringTable.Get(-1170988487) + amount + StringTable.Get(-1170988472) + cashBackAmount + StringTable.Get(-1170988462) 
                      + currencyCode + StringTable.Get(-1170988422) + transactionType + StringTable.Get(-1170988409)
                      + DataConverter.CurrencyCharactersToString(currencyCharacters), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return false;
            }
            if (!ValidateLinkState())
            {
                return false;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return false;
            }
            if (IsAudioOrDirectUsb())
            {
                // Only the transaction type is converted here, through
                // LedMapper.ToEmvTransactionType; amount, cashback and currency code pass through
                // as the strings they are.
                return IccChannel.TrySetKeyConfig(amount, cashBackAmount, currencyCode, 
                                                         LedMapper.ToEmvTransactionType(transactionType));
            }
            if (DirectMode)
            {
                // Rebuilds a map with the same keys setAmount reads, so sessionManager.SetAmount
                // gets the same shape of input on both paths.
                Dictionary<string, object> setAmountParams = new Dictionary<string, object>();
                setAmountParams.Add(StringTable.Get(-1170985486), amount);
                setAmountParams.Add(StringTable.Get(-1170988543), cashBackAmount);
                setAmountParams.Add(StringTable.Get(-1170988524), currencyCode);
                setAmountParams.Add(StringTable.Get(-1170985596),
                                              DataConverter.ToUniversalTransactionType(transactionType));
                // The currency characters key is added only when an array was supplied, so a null
                // array leaves it out entirely.
                if (currencyCharacters != null)
                {
                    CurrencyCharacterInfo[] uniparamCurrencyChar = 
                        DataConverter.ToCurrencyCharacterInfo(currencyCharacters);
                    setAmountParams.Add(StringTable.Get(-1170985528), uniparamCurrencyChar);
                }
                return sessionManager.SetAmount(setAmountParams);
			}
			// The PlainChannel route converts both the type and the characters with the Wisepad
			// converters before sending.
			return PlainChannel.StartTransactionRequest(amount, cashBackAmount, currencyCode,
                                            DataConverter.ToWisepadTransactionType(transactionType), DataConverter.ToWisepadCurrencyCharacters(currencyCharacters));
        }

        /// <summary>
        /// Has no busy check. Each route gets its own cancel call after the usual listener, link
        /// and phase guards.
        /// </summary>
        public void cancelSetAmount()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988379), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.PowerOff();
            }
            else if (DirectMode)
            {
                sessionManager.CancelSetAmount();
            }
            else
            {
				PlainChannel.ClearTransaction();
			}
        }

        /// <summary>
        /// Claims the CHECK_CARD busy slot after the guards, then builds the mode for the active
        /// route. A missing mode defaults to SWIPE_OR_INSERT on every route. The IccChannel route
        /// passes the caller's map through, DirectMode copies a fixed set of keys into a new map,
        /// and PlainChannel sends the mode alone.
        /// </summary>
        public void checkCard(Dictionary<string, object> data)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988337), 
                      StringTable.Get(-1170983980) + DictionaryHelper2.ToText<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, StringTable.Get(-1170985681) + deviceState.GetBusyCommandName() + StringTable.Get(-1170985639), true);
                return;
            }
            deviceState.SetBusyCommand(DeviceState.DeviceCommand.CHECK_CARD, 0);
            // Null data is read as an empty map on every path, so the default mode applies.
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }
            // The mode is converted in the caller's map and the whole map goes to StartCheckCard,
            // so any other keys reach IccChannel unchanged.
            if (IsAudioOrDirectUsb())
            {
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    CheckCardMode checkCardMode;
                    try
                    {
                        checkCardMode = (CheckCardMode)DictionaryHelper2.GetValue(data, StringTable.Get(-1170988333));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
                        return;
                    }
                    emvswipeapi_pcwd.CheckCardMode emvCheckCardMode = LedMapper.ToEmvCheckCardMode(checkCardMode);
                    DictionaryHelper2.SetValue(data, StringTable.Get(-1170988333), emvCheckCardMode);
                }
                else
                {
                    DictionaryHelper2.SetValue(data, StringTable.Get(-1170988333), emvswipeapi_pcwd.CheckCardMode.SWIPE_OR_INSERT);
                }
                IccChannel.StartCheckCard(data);
            }
            else if (DirectMode)
            {
                // A new map is filled here, so the caller's map is not changed, and only the mode
                // plus the keys checked below reach sessionManager.CheckCard.
                Dictionary<string, object> checkCardParams = new Dictionary<string, object>();
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    CheckCardMode cardMode;
                    try
                    {
                        cardMode = (CheckCardMode)DictionaryHelper2.GetValue(data, StringTable.Get(-1170988333));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
                        return;
                    }
                    almelor.CheckCardMode emvCheckCardMode = DataConverter.ToUniversalCheckCardMode(cardMode);
                    DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988333), emvCheckCardMode);
                }
                else
                {
                    DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988333), 
                                                       almelor.CheckCardMode.SWIPE_OR_INSERT);
                }
                // Each optional setting is copied only when its key is present, so absent keys
                // stay absent and are not sent as nulls.
                if (data.ContainsKey(StringTable.Get(-1170988313)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988313), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988313)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988276)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988276), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988276)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988262)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988262), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988262)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988241)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988241), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988241)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988225)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988225), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988225)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988210)))
                {
                    checkCardParams.Add(StringTable.Get(-1170988210), DictionaryHelper2.GetValue(data, StringTable.Get(-1170988210)));
                }
                if (data.ContainsKey(StringTable.Get(-1170985486)))
                {
                    checkCardParams.Add(StringTable.Get(-1170985486), DictionaryHelper2.GetValue(data, StringTable.Get(-1170985486)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988194)))
                {
                    DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988194),
                                                      DictionaryHelper2.GetValue(data, StringTable.Get(-1170988194)));
                }
                if (data.ContainsKey(StringTable.Get(-1170988181)))
                {
                    DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988181), 
                                                      DictionaryHelper2.GetValue(data, StringTable.Get(-1170988181)));
                }
                // This key is tested with DictionaryHelper2.HasValue, where the keys above are
                // tested with ContainsKey.
                if (DictionaryHelper2.HasValue(data, StringTable.Get(-1170988166)))
                {
                    DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988166), 
                                                      DictionaryHelper2.GetValue(data, StringTable.Get(-1170988166)));
                }
                sessionManager.CheckCard(checkCardParams);
            }
            else
            {
                // The map is typed to the Wisepad mode enum and holds only the mode, so no other
                // caller key reaches PlainChannel.
                Dictionary<String, wisepad_pcwd_ver1.CheckCardMode> param =
                    new Dictionary<string, wisepad_pcwd_ver1.CheckCardMode>();
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    // On this route a mode key that is present but has no value is rejected with
                    // its own message before any cast is tried.
                    if (!DictionaryHelper2.HasValue(data, StringTable.Get(-1170988333)))
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170988149));
                        return;
                    }
                    CheckCardMode checkCardMode;
                    try
                    {
                        checkCardMode = (CheckCardMode)DictionaryHelper2.GetValue(data, StringTable.Get(-1170988333));
                    }
                    catch (Exception exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
                        return;
                    }
                    wisepad_pcwd_ver1.CheckCardMode deviceCheckCardMode = DataConverter.ToWisepadCheckCardMode(checkCardMode);
                    param.Add(StringTable.Get(-1170988333), deviceCheckCardMode);
                }
                else
                {
                    param.Add(StringTable.Get(-1170988333), wisepad_pcwd_ver1.CheckCardMode.SWIPE_OR_INSERT);
                }
                PlainChannel.SendMapRequest(param);
            }
        }

        /// <summary>
        /// Forces a swipe-only check on the IccChannel and DirectMode routes, and does not claim
        /// the busy slot as checkCard does. The PlainChannel route calls RequestStatusDump instead.
        /// </summary>
        private void StartSwipeCheck()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988137), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                Dictionary<string, object> checkCardParams = new Dictionary<string, object>();
                DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988333), emvswipeapi_pcwd.CheckCardMode.SWIPE);
                IccChannel.StartCheckCard(checkCardParams);
            }
            else if (DirectMode)
            {
                Dictionary<string, object> checkCardParams = new Dictionary<string, object>();
                DictionaryHelper2.SetValue(checkCardParams, StringTable.Get(-1170988333),
                              almelor.CheckCardMode.SWIPE);
                sessionManager.CheckCard(checkCardParams);
            }
            else
            {
                PlainChannel.RequestStatusDump();
            }
        }
        
        /// <summary>
        /// Runs the same guard sequence as the other cancel methods, then makes one call to the
        /// active route's back end. The busy slot is not touched here.
        /// </summary>
        public void cancelCheckCard()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988102), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.ReadSerial();
            }
            else if (DirectMode)
            {
                sessionManager.CancelCheckCard();
            }
            else
            {
                PlainChannel.ResetDeviceState();
            }
        }

        /// <summary>
        /// The Audio phase is refused with its own message before the None check, and the
        /// IccChannel route is refused after it. Only DirectMode and PlainChannel take the request,
        /// and both get the caller's map unchanged.
        /// </summary>
        public void startPinEntry(Dictionary<string, object> data)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988092), 
                      StringTable.Get(-1170983980) + DictionaryHelper2.ToText<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailableForAudioDevice + StringTable.Get(-1170982854));
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.Get(-1170988052));
            }
            else if (DirectMode)
            {
                sessionManager.StartPinEntry(data);
            }
            else
            {
                PlainChannel.SendMapRequest(data);
            }
        }

        /// <summary>
        /// Same layout as startPinEntry: Audio and the IccChannel route are refused, and the other
        /// two routes get their own cancel call.
        /// </summary>
        public void cancelPinEntry()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170989053), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailableForAudioDevice + StringTable.Get(-1170982834));
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.Get(-1170989014));
            }
            else if(DirectMode)
            {
                sessionManager.CancelPinEntry();
            }
            else
            {
                PlainChannel.SendLedOn();
            }
        }
        
        /// <summary>
        /// Unlike the other PIN methods, this has no separate Audio check, so the IccChannel route
        /// is dispatched (to GetBattery) instead of being refused.
        /// </summary>
        public void bypassPinEntry()
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988992), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.GetBattery();
            }
            else if (DirectMode)
            {
                sessionManager.BypassPinEntry();
            }
            else
            {
                PlainChannel.SendLedOff();
            }

        }

        /// <summary>
        /// The log call passes an empty detail string, so the pin itself is not written to the log.
        /// The PlainChannel route refuses the call, and the other two routes forward the pin as
        /// given.
        /// </summary>
        public void sendPinEntryResult(string pin)
        {
            Logger3.Write(StringTable.Get(-1170981860) + CommandNames.SdkVersion + StringTable.Get(-1170988949), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.SendDigits(pin);
            }
            else if(DirectMode)
            {
                sessionManager.SendPinEntryResult(pin);
            }
            else
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailableForAudioDevice + StringTable.Get(-1170988938));
            }
        }
    }
    
}

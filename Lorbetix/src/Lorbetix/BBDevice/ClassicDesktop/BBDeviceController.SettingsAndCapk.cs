/*
 * Exposes the controller's commands for amount entry, AID, GPRS, WiFi and terminal settings, CAPK
 * keys, EMV reports, encryption, sessions, NFC and power. Each public method logs its call and
 * runs a chain of guard checks. The guards are a listener check, the link state, the connection
 * phase and, for some commands, the busy state in the shared deviceState. A failed check reports
 * through reportErrorCommInternal and returns. A call that passes is routed to one of three back
 * ends: IccChannel when IsAudioOrDirectUsb is true, sessionManager when DirectMode is set,
 * otherwise PlainChannel or a CMD_NOT_AVAILABLE report. IsAudioOrDirectUsb is always tested first,
 * so it wins when both conditions hold. Enum values inside request dictionaries are converted to
 * each back end's own type before sending: LedMapper for IccChannel and DataConverter for
 * sessionManager.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {
			/// <summary>
			/// The log tag, texts and dictionary keys of the functions below, under the names this part
			/// uses. Each takes the value the other parts use for the same thing.
			/// </summary>
			private static readonly string TAG = StringTable.Get(-1170981860);
			/// <summary>
			/// Prefix placed before the request payload in each debug log entry below.
			/// </summary>
			private static readonly string TAG_DATA = StringTable.Get(-1170983980);
			/// <summary>
			/// Start of the INPUT_INVALID message in readTerminalSetting; the rejected dol value
			/// follows it, then TAG_INPUT_TO_BE_NULL.
			/// </summary>
			private static readonly string TAG_PARAMETER = FieldKeys.InvalidInputPrefix;
			/// <summary>
			/// Followed by the key name in enableInputAmount's INPUT_INVALID reports, so the
			/// message names the field that failed to read.
			/// </summary>
			private static readonly string TAG_PARAMETER_DATA_ERROR = FieldKeys.InvalidInputPrefix + StringTable.Get(-1170988880);
			private static readonly string TAG_INPUT_TO_BE_NULL = StringTable.Get(-1170988880) + FieldKeys.InvalidValueMessage;
			/// <summary>
			/// Joined with TAG_HEADSET_SPECIAL_MODE_RUNNING in the CMD_NOT_AVAILABLE report that
			/// several commands give on an audio or direct USB link.
			/// </summary>
			private static readonly string TAG_COMMAND_NOT_AVAILABLE = CommandNames.NotAvailablePrefix;
			private static readonly string TAG_HEADSET_SPECIAL_MODE_RUNNING = CommandNames.NotAvailableForAudioDevice;
			/// <summary>
			/// Placed between TAG_DATA and the CAPK text in updateCAPK's log entry.
			/// </summary>
			private static readonly string TAG_CALLBACK_OUTPUT = StringTable.Get(-1170989314);
			// enableInputAmount hands this entry to the plain channel, which reads it under the
			// currency code's key.
			private static readonly string KEY_AMOUNT = StringTable.Get(-1170988524);
			/// <summary>
			/// Optional key. enableInputAmount reads it only when the key is present, so a missing
			/// key adds nothing to the request sent on.
			/// </summary>
			private static readonly string KEY_AMOUNT_INPUT_TYPE = FieldKeys.bou;
			/// <summary>
			/// Required key holding a CurrencyCharacter array. Before sending, enableInputAmount
			/// converts it to a string in direct mode and to DataElement[] otherwise.
			/// </summary>
			private static readonly string KEY_CURRENCY_CHARACTERS = StringTable.Get(-1170985528);
			/// <summary>
			/// Read only on encryptDataWithSettings' plain-channel path, where its string length
			/// must be a multiple of 16.
			/// </summary>
			private static readonly string KEY_DATA = StringTable.Get(-1170988194);
			/// <summary>
			/// This and the next three keys are optional in encryptDataWithSettings. Each one
			/// present is converted in place to the target back end's enum type.
			/// </summary>
			private static readonly string KEY_ENCRYPTION_METHOD = StringTable.Get(-1170989181);
			private static readonly string KEY_ENCRYPTION_KEY_SOURCE = StringTable.Get(-1170989144);
			private static readonly string KEY_ENCRYPTION_PADDING_METHOD = StringTable.Get(-1170989134);
			private static readonly string KEY_ENCRYPTION_KEY_USAGE = StringTable.Get(-1170989104);
			/// <summary>
			/// Optional key in nfcDataExchange, converted in place for the IccChannel or
			/// sessionManager path.
			/// </summary>
			private static readonly string KEY_READ_NDEF_RECORD = StringTable.Get(-1170989896);
			private static readonly string KEY_TIMEOUT_SECONDS = StringTable.Get(-1170988313);
			/// <summary>
			/// Optional key in startNfcDetection, converted in place to the native or library VAS
			/// mode type.
			/// </summary>
			private static readonly string KEY_VAS_TERMINAL_MODE = StringTable.Get(-1170989969);

			/// <summary>
			/// The log names of the public functions below: hidden strings whose own keys are not in the
			/// tree. Each value comes through StringTable, with keys from 12001 on; the one the other
			/// parts also name comes from FieldKeys.
			/// </summary>
			private static readonly string FUNCTION_ENABLE_INPUT_AMOUNT = StringTable.GetString(12001);
			/// <summary>
			/// Besides the log suffix, most of these names are appended to TAG_UNSUPPORTED_FUNCTION
			/// in CMD_NOT_AVAILABLE reports, so the caller sees which command was refused.
			/// </summary>
			private static readonly string FUNCTION_DISABLE_INPUT_AMOUNT = StringTable.GetString(12002);
			private static readonly string FUNCTION_UPDATE_AID = StringTable.GetString(12003);
			private static readonly string FUNCTION_UPDATE_GPRS_SETTINGS = StringTable.GetString(12004);
			private static readonly string FUNCTION_UPDATE_TERMINAL_SETTING = StringTable.GetString(12005);
			/// <summary>
			/// updateTerminalSettings also uses FieldKeys.FUNCTION_UPDATE_TERMINAL_SETTINGS
			/// directly in its error report; that is the same value as this field.
			/// </summary>
			private static readonly string FUNCTION_UPDATE_TERMINAL_SETTINGS = FieldKeys.FUNCTION_UPDATE_TERMINAL_SETTINGS;
			private static readonly string FUNCTION_UPDATE_WIFI_SETTINGS = StringTable.GetString(12006);
			private static readonly string FUNCTION_READ_AID = StringTable.GetString(12007);
			private static readonly string FUNCTION_READ_GPRS_SETTINGS = StringTable.GetString(12008);
			private static readonly string FUNCTION_GET_TERMINAL_SETTING = StringTable.GetString(12009);
			private static readonly string FUNCTION_READ_WIFI_SETTINGS = StringTable.GetString(12010);
			private static readonly string FUNCTION_GET_EMV_CARD_DATA = StringTable.GetString(12011);
			private static readonly string FUNCTION_GET_EMV_CARD_NUMBER = StringTable.GetString(12012);
			private static readonly string FUNCTION_GET_CAPK_LIST = StringTable.GetString(12013);
			private static readonly string FUNCTION_GET_CAPK_DETAIL = StringTable.GetString(12014);
			private static readonly string FUNCTION_FIND_CAPK_LOCATION = StringTable.GetString(12015);
			private static readonly string FUNCTION_REMOVE_CAPK = StringTable.GetString(12016);
			private static readonly string FUNCTION_UPDATE_CAPK = StringTable.GetString(12017);
			private static readonly string FUNCTION_GET_EMV_REPORT_LIST = StringTable.GetString(12018);
			private static readonly string FUNCTION_GET_EMV_REPORT = StringTable.GetString(12019);
			private static readonly string FUNCTION_ENCRYPT_PIN = StringTable.GetString(12020);
			private static readonly string FUNCTION_ENCRYPT_DATA_WITH_SETTINGS = StringTable.GetString(12021);
			private static readonly string FUNCTION_INIT_SESSION = StringTable.GetString(12022);
			private static readonly string FUNCTION_IS_SESSION_INITIALIZED = StringTable.GetString(12023);
			private static readonly string FUNCTION_RESET_SESSION = StringTable.GetString(12024);
			private static readonly string FUNCTION_START_NFC_DETECTION = StringTable.GetString(12025);
			private static readonly string FUNCTION_STOP_NFC_DETECTION = StringTable.GetString(12026);
			private static readonly string FUNCTION_NFC_DATA_EXCHANGE = StringTable.GetString(12027);
			private static readonly string FUNCTION_POWER_DOWN = StringTable.GetString(12028);
			private static readonly string FUNCTION_ENTER_STANDBY_MODE = StringTable.GetString(12029);
			private static readonly string FUNCTION_RESET_DEVICE = StringTable.GetString(12030);

			/// <summary>
			/// Start input amount on terminal.
			/// </summary>
			/// <param name="data">
			/// Required: Key:amount, Type: string.
			///
			/// Required: Key:currencyCharacters, Type: CurrencyCharacter[].
			///
			/// Optional: Key:amountInputType, Type: AmountInputType.
			/// </param>
			public void enableInputAmount(Dictionary<string, object> data)
			{
				// The whole request dictionary is logged before any check, so calls that are
				// rejected later still leave a log entry with their data.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_ENABLE_INPUT_AMOUNT, TAG_DATA + DataConverter.dataToString (data), LogCategory.FUNCTION);
				
				// The guards run in a fixed order: listener, link state, then connection phase.
				// Each early return leaves the call without effect.
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
					
				// The UNIMAG phase cannot take this command, and the error names this function.
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_ENABLE_INPUT_AMOUNT);
					return;
				}

				// The UNKNOWN phase means the link has not been initialised; the report carries an
				// empty message.
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Amount entry is refused on an audio or direct USB link with the audio-device
				// text rather than the function name.
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, TAG_COMMAND_NOT_AVAILABLE + TAG_HEADSET_SPECIAL_MODE_RUNNING);
					return;
				}

				// These locals are assigned inside try blocks that return on failure, so they hold
				// read values after the blocks.
				string strAmount;
				CurrencyCharacter[] _currencyCharacters;
				Dictionary<string, object> dataCopy;
				AmountInputType? _amountInputType = null;

				try
                {
                    // An exception from getValue or from the string cast becomes INPUT_INVALID
                    // naming this key. A null value casts to string without error and passes this
                    // step.
                    strAmount = (string)DictionaryHelper2.getValue(data, KEY_AMOUNT);
				}catch(Exception e)
				{
					this.reportErrorCommInternal (Error.INPUT_INVALID, TAG_PARAMETER_DATA_ERROR + KEY_AMOUNT);
					return;
				}

				try
				{
                    // A value of another type throws here and is reported. A null value passes,
                    // which is why the direct-mode branch checks for null before converting.
                    _currencyCharacters = (CurrencyCharacter[])DictionaryHelper2.getValue(data, KEY_CURRENCY_CHARACTERS);
				}catch(Exception e)
				{
					this.reportErrorCommInternal (Error.INPUT_INVALID, TAG_PARAMETER_DATA_ERROR + KEY_CURRENCY_CHARACTERS);
					return;
				}

				// The cast is tried only for a present key, so an absent amount input type is not
				// an error and leaves _amountInputType null.
				if (data.ContainsKey(KEY_AMOUNT_INPUT_TYPE))
				{
					try
					{
                        // The cast accepts a boxed AmountInputType or null; any other value type
                        // throws and is reported as INPUT_INVALID.
                        _amountInputType = (AmountInputType?)DictionaryHelper2.getValue(data, KEY_AMOUNT_INPUT_TYPE);
					}catch(Exception e)
					{
						this.reportErrorCommInternal (Error.INPUT_INVALID, TAG_PARAMETER_DATA_ERROR + KEY_AMOUNT_INPUT_TYPE);
						return;
					}
				}

				object timeoutSeconds = DictionaryHelper2.getValue(data, KEY_TIMEOUT_SECONDS);

				// In direct mode the typed values are rewritten as strings in a copy. The caller's
				// dictionary keeps its original objects.
				if(DirectMode)
				{
                    // The Dictionary copy constructor copies the entries only. All keys, including
                    // amount and any timeout, go on to sessionManager unchanged unless replaced
                    // below.
                    dataCopy = new Dictionary<string, object>(data);
					if(_currencyCharacters != null)
					{
						// A null currency array is left as the copied null entry rather than
						// converted.
						DictionaryHelper2.setValue(dataCopy, KEY_CURRENCY_CHARACTERS, DataConverter.currencyCharactersToString(_currencyCharacters));
					}
					if(_amountInputType != null)
					{
						DictionaryHelper2.setValue(dataCopy, KEY_AMOUNT_INPUT_TYPE, DataConverter.amountInputTypeToString(_amountInputType));
					}
					sessionManager.enableInputAmount(dataCopy);						
				}else
				{
					// The plain channel gets a new dictionary holding only the amount, the
					// converted currency characters and, if given, the input type. No other key
					// from data is forwarded.
					Dictionary<string, object> param = new Dictionary<string, object>();
					DictionaryHelper2.setValue(param, KEY_AMOUNT, strAmount);
					DataElement[] currencyCharacters = DataConverter.toLibraryType(_currencyCharacters);
					DictionaryHelper2.setValue(param, KEY_CURRENCY_CHARACTERS, currencyCharacters);
					// This reads the input type again from data; it is the same value already held
					// in _amountInputType.
					if(_amountInputType != null)
						DictionaryHelper2.setValue(param, KEY_AMOUNT_INPUT_TYPE, DataConverter.toLibraryType((AmountInputType?)DictionaryHelper2.getValue(data, KEY_AMOUNT_INPUT_TYPE))); 

					PlainChannel.SendOnlineRequest(param);
				}
			}

			/// <summary>
			/// Disable inputting amount.
			/// </summary>
			public void disableInputAmount()
			{
				// No payload is logged, since this command takes no arguments.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_DISABLE_INPUT_AMOUNT, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// The guards match enableInputAmount, so a link that could not start amount entry
				// refuses to stop it as well.
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_DISABLE_INPUT_AMOUNT);
					return;
				}

				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, TAG_COMMAND_NOT_AVAILABLE + TAG_HEADSET_SPECIAL_MODE_RUNNING);
					return;
				}

				// Direct mode stops entry through sessionManager. Otherwise the plain channel's
				// online mode, started by SendOnlineRequest in enableInputAmount, is cancelled.
				if (DirectMode)
				{
					sessionManager.disableInputAmount ();
				} else
				{
					PlainChannel.CancelOnlineMode ();
				}
			}

			/// <summary>
			/// Update AID on terminal.
			/// </summary>
			public void updateAID(Dictionary<string, string> data)
			{
				// The dictionary is logged as text through DictionaryHelper2.dictionaryToString.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_AID, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// This command has no UNIMAG check and no busy check, and it records no status in
				// deviceState.
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}

				// Here, unlike the GPRS and WiFi commands, an audio or direct USB link is
				// supported and gets the whole dictionary. Only the plain channel is refused.
				if (IsAudioOrDirectUsb())
				{
					IccChannel.SendHostMap (data);
				} else if (DirectMode)
				{
					sessionManager.updateAID (data);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_AID);
				}
			}

			/// <summary>
			/// Update AID on terminal by sending a tlv string.
			/// </summary>
			public void updateAID(string tlv)
			{
				// The raw TLV string is logged as given.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_AID, TAG_DATA + tlv, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Same routing as the dictionary overload, with the TLV string passed unparsed to
				// either back end.
				if (IsAudioOrDirectUsb())
				{
					IccChannel.SendHostValue (tlv);
				} else if (DirectMode)
				{
					sessionManager.updateAID (tlv);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_AID);
				}
			}

			/// <summary>
			/// Update GPRS settings on the terminal.
			/// </summary>
			public void updateGprsSettings(Dictionary<string, string> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_GPRS_SETTINGS, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// UNIMAG is refused before the UNKNOWN phase check, with the function name in the
				// message.
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_GPRS_SETTINGS);
					return;
				}

				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// An audio or direct USB link is refused with the unsupported-function text, where
				// the WiFi commands use the audio-device text instead.
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_GPRS_SETTINGS);
					return;
				}

				// GPRS settings can be updated only in direct mode; every other remaining case
				// reports CMD_NOT_AVAILABLE.
				if (DirectMode)
					sessionManager.updateGprsSettings (data);
				else
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_GPRS_SETTINGS);
			}

			/// <summary>
			/// Update terminal setting.
			/// </summary>
			/// <param name="tlv">
			/// TLV structure of settings data to set on terminal.
			/// </param>
			public void updateTerminalSetting(string tlv)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_TERMINAL_SETTING, TAG_DATA + tlv, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}

				// The direct-mode shortcuts run before the busy check and before setStatus. They
				// work even while busy and never record a status.
				if (DirectMode)
				{
					// A TLV equal to the wizard command constant starts an operation instead of
					// sending settings.
					if (DictionaryHelper2.isEqual (tlv, VP3300Command.UPDATE_TERMINAL_SETTINGS_WITH_WIZARD))
					{
						StartOperation ();
						return;
					}

					// The TLV is decoded to a tag map only to inspect it. The original string is
					// what gets sent further down.
					Dictionary<string, string> vp3300TLV = TlvParser.DecodeToTagMap (tlv);
					// A map with exactly one entry whose key is the tag form of LookupText416
					// turns the card reader state off and sends nothing. A TLV holding that tag
					// plus one more tag has size 2 and takes the normal path.
					if (DictionaryHelper2.getSize (vp3300TLV) == 1 && DictionaryHelper2.containsKey(vp3300TLV, DictionaryHelper2.toTagKey(ResourceKeys.LookupText416)))
					{
						SetCardReaderState (false);
						return;
					}
				}

				// A busy device refuses the call. The message wraps the function name that
				// deviceState currently holds.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				// Status is recorded only after every check has passed, so a rejected call leaves
				// deviceState unchanged.
				deviceState.setStatus(DeviceState.DeviceCommand.U_UPDATE_TERMINAL_SETTING);
				
				// All three back ends are supported here, the plain channel taking the TLV through
				// SendTagList.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendRecordSet (tlv);
				} else if (DirectMode)
				{
					sessionManager.updateTerminalSetting (tlv);
				} else
				{
					PlainChannel.SendTagList (tlv);
				}
			}

			/// <summary>
			/// Invoke this method to start updating terminal settings.
			/// </summary>
			public void updateTerminalSettings(string tlv)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_TERMINAL_SETTINGS, TAG_DATA + tlv, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}

				// This command has no direct-mode shortcuts, unlike updateTerminalSetting; every
				// call meets the busy check.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				// The status is set before routing, so it is already recorded when the
				// plain-channel branch reports CMD_NOT_AVAILABLE.
				deviceState.setStatus (DeviceState.DeviceCommand.U_UPDATE_TERMINAL_SETTINGS);
				
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendHostRecord (tlv);
				} else if (DirectMode)
				{
					sessionManager.updateTerminalSettings (tlv);
				} else
				{
					reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FieldKeys.FUNCTION_UPDATE_TERMINAL_SETTINGS);
				}
			}

			/// <summary>
			/// Update WiFi settings.
			/// </summary>
			public void updateWiFiSettings(Dictionary<string, string> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_WIFI_SETTINGS, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_WIFI_SETTINGS);
					return;
				}

				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// WiFi settings are refused on an audio or direct USB link with the audio-device
				// text.
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, TAG_COMMAND_NOT_AVAILABLE + TAG_HEADSET_SPECIAL_MODE_RUNNING);
					return;
				}

				// Only direct mode can update WiFi settings.
				if (DirectMode)
					sessionManager.updateWiFiSettings (data);
				else
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_UPDATE_WIFI_SETTINGS);
			}

			/// <summary>
			/// Read AID by index on terminal.
			/// </summary>
			/// <param name="appIndex">
			/// Index of AID to be read.
			/// </param>
			public void readAID(string appIndex)
			{
				// The literal label lets the logged index be told apart from other payloads.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_READ_AID, TAG_DATA + "appIndex = " + appIndex, LogCategory.FUNCTION);

				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The busy check comes before index validation, so a busy device reports
				// DEVICE_BUSY even for an invalid index.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}
				
				// An index rejected by isValidAppIndex becomes INPUT_INVALID, with a message
				// naming this function, before any status is recorded.
				if (!DataConverter.isValidAppIndex(appIndex))
				{
					reportErrorCommInternal (Error.INPUT_INVALID, ReaderMessages.MessageText30 + FUNCTION_READ_AID + FieldKeys.INPUT_ERROR_STRING_POSTFIX);
					return;
				}

				// The index is passed to deviceState together with the command and 0.
				deviceState.setStatus (DeviceState.DeviceCommand.U_READ_AID, 0, appIndex);

				// The plain channel cannot read AIDs; the other two back ends receive the index
				// string unchanged.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendHostText (appIndex);
				} else if (DirectMode)
				{
					sessionManager.readAID (appIndex);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_AID);
				}
			}

			/// <summary>
			/// Read GPRS Settings on the terminal.
			/// </summary>
			public void readGprsSettings()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_READ_GPRS_SETTINGS, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// Reading GPRS settings has the same guards and routing as updating them: direct
				// mode only.
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_GPRS_SETTINGS);
					return;
				}

				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_GPRS_SETTINGS);
					return;
				}

				if (DirectMode)
					sessionManager.readGprsSettings ();
				else
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_GPRS_SETTINGS);
			}

			/// <summary>
			/// Read terminal settings.
			/// </summary>
			/// <param name="dol">
			/// The request tags and lengths.
			/// </param>
			public void readTerminalSetting(string dol)
			{
				// The literal label marks the logged value as the DOL.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_TERMINAL_SETTING, TAG_DATA + "DOL = " + dol, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, FieldKeys.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}
				
				// A DOL equal to LookupText416, the tag updateTerminalSetting treats specially, is
				// never sent as a request.
				if (DictionaryHelper2.isEqual(dol, ResourceKeys.LookupText416))
				{
					// This test uses getConnectionMode rather than IsAudioOrDirectUsb, so AUDIO
					// mode is refused before DirectMode is looked at.
					if (getConnectionMode() == ConnectionMode.AUDIO)
					{
						this.reportErrorCommInternal(Error.INPUT_INVALID, TAG_PARAMETER + dol + TAG_INPUT_TO_BE_NULL);
						return;
					}
					else if (DirectMode)
					{
						// In direct mode this DOL only clears the busy state and returns, without
						// recording a status or sending anything.
						SetBusyState(false);
						return;
					}else
					{
						// Every other connection refuses this DOL with a message that contains the
						// DOL itself.
						this.reportErrorCommInternal(Error.INPUT_INVALID, TAG_PARAMETER + dol + TAG_INPUT_TO_BE_NULL);
						return;
					}
				}

				// The status is set after the special case, so that case never records one; the
				// DOL goes with it.
				deviceState.setStatus (DeviceState.DeviceCommand.FUNCTION_GET_TERMINAL_SETTING, 0, dol);

				// Unlike the settings updates that need direct mode, reading is supported on all
				// three back ends.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendValidatedRecord (dol);
				} else if (DirectMode)
				{
					sessionManager.readTerminalSetting (dol);
				} else
				{
					PlainChannel.SendTagSingle (dol);
				}
			}

			/// <summary>
			/// Read WiFi Settings.
			/// </summary>
			public void readWiFiSettings()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_READ_WIFI_SETTINGS, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// Reading WiFi settings has the same guards and routing as updating them.
				if (GetConnectionPhase () == LinkState.UNIMAG)
				{
					reportErrorCommInternal (Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_WIFI_SETTINGS);
					return;
				}

				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if(this.IsAudioOrDirectUsb())
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, TAG_COMMAND_NOT_AVAILABLE + TAG_HEADSET_SPECIAL_MODE_RUNNING);
					return;
				}

				if (DirectMode)
					sessionManager.readWiFiSettings ();
				else
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_READ_WIFI_SETTINGS);
			}

			/// <summary>
			/// Get EMV card data from the terminal.
			/// </summary>
			public void getEmvCardData()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_EMV_CARD_DATA, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				// This command has no busy check and records no status; after the phase check the
				// call goes straight to a back end.
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The audio or direct USB path calls IccChannel.SetLedOn, while the plain path
				// calls PlainChannel.DisableFilter.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SetLedOn ();
				} else if (DirectMode)
				{
					sessionManager.getEmvCardData ();
				} else
				{
					PlainChannel.DisableFilter ();
				}
			}

			/// <summary>
			/// Get card number from the terminal.
			/// </summary>
			public void getEmvCardNumber()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_EMV_CARD_NUMBER, string.Empty, LogCategory.FUNCTION);
			
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// getEmvCardData uses the same guards. Here the audio or direct USB path calls
				// SetLedOff and the plain path calls EnableFilter.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SetLedOff ();
				} else if (DirectMode)
				{
					sessionManager.getEmvCardNumber ();
				} else
				{
					PlainChannel.EnableFilter ();
				}
			}

			/// <summary>
			/// Dump all the current CAPK files from the terminal.
			/// </summary>
			public void getCAPKList()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_CAPK_LIST, string.Empty, LogCategory.FUNCTION);
			
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The CAPK commands all share this busy check and set their own DeviceCommand
				// before routing.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				deviceState.setStatus (DeviceState.DeviceCommand.U_GET_CAPK_LIST);

				// Each back end takes the list request through its own call; none of them gets an
				// argument.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.CancelOperation ();
				} else if (DirectMode)
				{
					sessionManager.getCAPKList ();
				} else
				{
					PlainChannel.RequestRefresh ();
				}
			}

			/// <summary>
			/// Get the detail of one CAPK which is specified by its location.
			/// </summary>
			/// <param name="location">
			/// Location of the CAPK.
			/// </param>
			public void getCAPKDetail(string location)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_CAPK_DETAIL, TAG_DATA + "CAPK Location = " + location, LogCategory.FUNCTION);
			
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The location string is not checked here and is passed unchanged to the back end
				// chosen below.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				deviceState.setStatus (DeviceState.DeviceCommand.U_GET_CAPK_DETAIL);

				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendPayload (location);
				} else if (DirectMode)
				{
					sessionManager.getCAPKDetail (location);
				} else
				{
					PlainChannel.SendFormattedField (location);
				}
			}

			/// <summary>
			/// Get the specified CAPK's location on terminal.
			/// </summary>
			/// <param name="data">
			/// Key:rid, Key:index.
			/// </param>
			public void findCAPKLocation(Dictionary<string, string> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_FIND_CAPK_LOCATION, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
			
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Every guard runs before the status is set, so findCAPKLocationInternal is
				// reached only with U_FIND_CAPK_LOCATION_FOR_SUPPORTED_CAPK recorded.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				deviceState.setStatus (DeviceState.DeviceCommand.U_FIND_CAPK_LOCATION_FOR_SUPPORTED_CAPK);
				
				findCAPKLocationInternal (data);
			}

			/// <summary>
			/// Routing only, with no checks and no status of its own. Its callers, findCAPKLocation
			/// and removeCAPK, must run their guards and setStatus first. The rid and index
			/// dictionary is passed unchanged to every back end.
			/// </summary>
			public void findCAPKLocationInternal(Dictionary<string, string> data)
			{
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendKeyParts (data);
				} else if (DirectMode)
				{
					sessionManager.findCAPKLocation (data);
				} else
				{
					PlainChannel.SendPairedFields (data);
				}
			}

			/// <summary>
			/// Remove the specified CAPK on terminal.
			/// </summary>
			/// <param name="data">
			/// Key:rid, Key:index.
			/// </param>
			public void removeCAPK(Dictionary<string, string> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_REMOVE_CAPK, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
			
				// The checks here are the link state and the busy state, both before the status is
				// recorded.
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}
                // Removal uses the same routing as findCAPKLocation. Only the recorded status
                // UPDATE_CAPK differs, so the status must be set before the shared call.
                deviceState.setStatus(DeviceState.DeviceCommand.UPDATE_CAPK);

                findCAPKLocationInternal (data);
			}

			/// <summary>
			/// Update/add a CAPK on terminal.
			/// </summary>
			/// <param name="capk">
			/// This method takes a CAPK object as parameter.
			/// </param>
			public void updateCAPK(CAPK capk)
			{
				// The CAPK is logged through DataConverter.capkToString. The log call itself comes
				// before any null or link check.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_UPDATE_CAPK, TAG_DATA + TAG_CALLBACK_OUTPUT + DataConverter.capkToString(capk), LogCategory.FUNCTION);
			
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				// The status is recorded before the shared routing call, so the response path sees
				// U_UPDATE_CAPK.
				deviceState.setStatus(DeviceState.DeviceCommand.U_UPDATE_CAPK);
				
				updateCAPKInternal (capk);
			}

			/// <summary>
			/// Routing only. Each back end takes the CAPK in its own form: a LedMapper native type
			/// for IccChannel, a dictionary for sessionManager and a library type for PlainChannel.
			/// Callers must run the guards and set the status first.
			/// </summary>
			public void updateCAPKInternal(CAPK capk)
			{
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendTextSlots (LedMapper.toNativeType (capk));
				} else if (DirectMode)
				{
					sessionManager.updateCAPK (DataConverter.capkToDictionary (capk));
				} else
				{
					PlainChannel.SendStructuredRequest (DataConverter.toLibraryType (capk));
				}
			}

			/// <summary>
			/// Gets available EMV report list.
			/// </summary>
			public void getEmvReportList()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_EMV_REPORT_LIST, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The report list needs no argument and records no status; all three back ends can
				// serve it.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.ReadStatus ();
				} else if (DirectMode)
				{
					sessionManager.getEmvReportList ();
				} else
				{
					PlainChannel.RequestCardCapture ();
				}
			}

			/// <summary>
			/// Gets reports for the specified application.
			/// </summary>
			/// <param name="applicationIndex">
			/// The application index received from getEmvReportList().
			/// </param>
			public void getEmvReport(string applicationIndex)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_GET_EMV_REPORT, TAG_DATA + "applicationIndex = " + applicationIndex, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Unlike readAID, the index is not validated here; the string goes unchanged to
				// every back end.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendSessionData (applicationIndex);
				}else if (DirectMode)
				{
					sessionManager.getEmvReport (applicationIndex);
				}else
				{
					PlainChannel.SendDataBlock (applicationIndex);
				}
			}

			/// <summary>
			/// Encrypt PIN on terminal.
			/// </summary>
			public void encryptPin(Dictionary<string, object> data)
			{
				// Only the dictionary keys are logged, never the values, so PIN material stays out
				// of the log. A null dictionary logs an empty string.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_ENCRYPT_PIN, TAG_DATA + ((data == null) ? string.Empty : string.Join(", ", data.Keys)), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// The encryptsPin field is shared with encryptDataWithSettings, which sets it
				// false. It is set before routing, so it holds the latest of the two calls even
				// when this one ends in CMD_NOT_AVAILABLE.
				encryptsPin = true;
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendDataPair (data);
				} else if (DirectMode)
				{
					sessionManager.encryptPin (data);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, string.Empty);
				}
			}

			/// <summary>
			/// Encrypt data with the given encryption settings.
			/// </summary>
			public void encryptDataWithSettings(Dictionary<string, object> data)
			{
				// As in encryptPin, only the key names are logged.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_ENCRYPT_DATA_WITH_SETTINGS, TAG_DATA + ((data == null) ? string.Empty : string.Join(", ", data.Keys)), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				// This command does not call ValidateLinkState. After the listener, only the
				// UNKNOWN phase is tested.
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Set before routing, so encryptsPin is false after this call on every back end.
				encryptsPin = false;
				// On an audio or direct USB link each present setting is replaced in the caller's
				// own dictionary with its LedMapper native type. If a later conversion throws, the
				// earlier keys are already rewritten.
				if (IsAudioOrDirectUsb ())
				{
					try
					{
						// Any cast, conversion or LoadHexData exception in this block ends up as
						// one INPUT_INVALID report with an empty message.
						if (data.ContainsKey(KEY_ENCRYPTION_METHOD))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_METHOD, LedMapper.toNativeType((EncryptionMethod)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_METHOD)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_KEY_SOURCE))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_KEY_SOURCE, LedMapper.toNativeType((EncryptionKeySource)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_KEY_SOURCE)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_PADDING_METHOD))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_PADDING_METHOD, LedMapper.toNativeType((EncryptionPaddingMethod)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_PADDING_METHOD)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_KEY_USAGE))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_KEY_USAGE, LedMapper.toNativeType((EncryptionKeyUsage)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_KEY_USAGE)));
						}
						IccChannel.LoadHexData (data);
					}catch(Exception e)
					{
						this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
					}
					// This path returns after success or the error report and never falls through
					// to the plain-channel checks.
					return;
				}
				
				// Direct mode follows the same in-place rewrite, using DataConverter library
				// types, and also returns in both outcomes.
				if (DirectMode)
				{
					try
					{
						if (data.ContainsKey(KEY_ENCRYPTION_METHOD))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_METHOD, DataConverter.toLibraryType((EncryptionMethod)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_METHOD)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_KEY_SOURCE))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_KEY_SOURCE, DataConverter.toLibraryType((EncryptionKeySource)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_KEY_SOURCE)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_PADDING_METHOD))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_PADDING_METHOD, DataConverter.toLibraryType((EncryptionPaddingMethod)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_PADDING_METHOD)));
						}
						if (data.ContainsKey(KEY_ENCRYPTION_KEY_USAGE))
						{
							DictionaryHelper2.setValue(data, KEY_ENCRYPTION_KEY_USAGE, DataConverter.toLibraryType((EncryptionKeyUsage)DictionaryHelper2.getValue(data, KEY_ENCRYPTION_KEY_USAGE)));
						}
						sessionManager.encryptDataWithSettings (data);
					}catch(Exception e)
					{
						this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
					}
					return;
				}
				
				// On the plain channel only the data string is used; the four encryption setting
				// keys are not read.
				if (!data.ContainsKey(KEY_DATA))
				{
					this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
					return;
				}
				
				string dataString;
				try
				{
					// A value that is not a string throws and is reported as INPUT_INVALID.
					dataString = (string)DictionaryHelper2.getValue(data, KEY_DATA);
				}catch(Exception e)
				{
					this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
					return;
				}
				
				// The length must be a whole multiple of 16: a 32-character string passes, while a
				// 20-character one fails because 20 % 16 is 4.
				if (dataString == null || dataString.Length % 16 != 0)
				{
					this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
					return;
				}
				
				// The whole string is passed in a single call.
				PlainChannel.SendPagedData (dataString);
			}

			/// <summary>
			/// Initialize a session with the given vendor token.
			/// </summary>
			public void initSession(string vendorToken)
			{
				// A non-null token is logged as a fixed mask and a null one as empty, so the token
				// itself never reaches the log.
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_INIT_SESSION, TAG_DATA + ((vendorToken == null) ? string.Empty : "****"), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// All three back ends accept a session token, passed unchanged.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendHostString (vendorToken);
				} else if (DirectMode)
				{
					sessionManager.initSession (vendorToken);
				} else
				{
					PlainChannel.SendMessageText (vendorToken);
				}
			}

			/// <summary>
			/// Returns whether a session has been initialized.
			/// </summary>
			public bool isSessionInitialized()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_IS_SESSION_INITIALIZED, string.Empty, LogCategory.FUNCTION);
				
				// Without a listener this returns false without asking any back end. No link or
				// phase check runs, so the answer comes from whichever back end the routing
				// selects.
				if (!EnsureListenerSet())
				{
					return false;
				}
				
				if (IsAudioOrDirectUsb ())
				{
					return IccChannel.IsHostBusy ();
				} else if (DirectMode)
				{
					return sessionManager.isSessionInitialized ();
				} else
				{
					return PlainChannel.HasDeviceName ();
				}
			}

			/// <summary>
			/// Reset the current session.
			/// </summary>
			public void resetSession()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_RESET_SESSION, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				// Only the listener is checked; the reset goes to the back end chosen by the usual
				// routing.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.ReleaseSession ();
				} else if (DirectMode)
				{
					sessionManager.resetSession ();
				} else
				{
					PlainChannel.ResetDevice ();
				}
			}

			/// <summary>
			/// Start NFC detection.
			/// </summary>
			public void startNfcDetection(Dictionary<string, object> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_START_NFC_DETECTION, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// On an audio or direct USB link an optional VAS mode is converted in place in the
				// caller's dictionary to NativeVasTerminalMode. A value that is not a
				// VASTerminalMode is reported as INPUT_INVALID.
				if (IsAudioOrDirectUsb ())
				{
					if (data.ContainsKey(KEY_VAS_TERMINAL_MODE))
					{
						VASTerminalMode vasTerminalMode;
						try
						{
							vasTerminalMode = (VASTerminalMode)DictionaryHelper2.getValue(data, KEY_VAS_TERMINAL_MODE);
						}catch(Exception e)
						{
							this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
							return;
						}
						NativeVasTerminalMode nativeMode = LedMapper.toNativeType(vasTerminalMode);
						DictionaryHelper2.setValue(data, KEY_VAS_TERMINAL_MODE, nativeMode);
					}
					IccChannel.StartVas (data);
				} else if (DirectMode)
				{
					// Direct mode repeats the same step with the library's VASTerminalMode type
					// before handing the dictionary to sessionManager.
					if (data.ContainsKey(KEY_VAS_TERMINAL_MODE))
					{
						VASTerminalMode vasTerminalMode;
						try
						{
							vasTerminalMode = (VASTerminalMode)DictionaryHelper2.getValue(data, KEY_VAS_TERMINAL_MODE);
						}catch(Exception e)
						{
							this.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
							return;
						}
						almelor.VASTerminalMode universalMode = DataConverter.toLibraryType(vasTerminalMode);
						DictionaryHelper2.setValue(data, KEY_VAS_TERMINAL_MODE, universalMode);
					}
					sessionManager.startNfcDetection (data);
				} else
				{
					// The plain channel has no NFC support; the report carries an empty message.
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, string.Empty);
				}
			}

			/// <summary>
			/// Stop NFC detection.
			/// </summary>
			public void stopNfcDetection(Dictionary<string, object> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_STOP_NFC_DETECTION, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Stopping needs no conversion; the dictionary goes unchanged to IccChannel or
				// sessionManager.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.SendHostData (data);
				} else if (DirectMode)
				{
					sessionManager.stopNfcDetection (data);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, string.Empty);
				}
			}

			/// <summary>
			/// Exchange data with an NFC card.
			/// </summary>
			public void nfcDataExchange(Dictionary<string, object> data)
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_NFC_DATA_EXCHANGE, TAG_DATA + DictionaryHelper2.dictionaryToString(data), LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				if (IsAudioOrDirectUsb ())
				{
					// This cast is outside any try. A value that is not a ReadNdefRecord makes an
					// exception leave this method, and no INPUT_INVALID report is made.
					if (data.ContainsKey(KEY_READ_NDEF_RECORD))
					{
						DictionaryHelper2.setValue(data, KEY_READ_NDEF_RECORD, LedMapper.toNativeType((ReadNdefRecord)DictionaryHelper2.getValue(data, KEY_READ_NDEF_RECORD)));
					}
					IccChannel.SendHostOptions (data);
				} else if (DirectMode)
				{
					// Direct mode converts the same key in place to the library type before the
					// exchange.
					if (data.ContainsKey(KEY_READ_NDEF_RECORD))
					{
						DictionaryHelper2.setValue(data, KEY_READ_NDEF_RECORD, DataConverter.toLibraryType((ReadNdefRecord)DictionaryHelper2.getValue(data, KEY_READ_NDEF_RECORD)));
					}
					sessionManager.nfcDataExchange (data);
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, string.Empty);
				}
			}

			/// <summary>
			/// Power down the terminal.
			/// </summary>
			public void powerDown()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_POWER_DOWN, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// This command has no busy check and records no status, and the plain channel is
				// refused by name.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.QueryHostState ();
				} else if (DirectMode)
				{
					sessionManager.powerDown ();
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_POWER_DOWN);
				}
			}

			/// <summary>
			/// Put the terminal into standby mode.
			/// </summary>
			public void enterStandbyMode()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_ENTER_STANDBY_MODE, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Same guards and routing shape as powerDown.
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.QueryHostInfo ();
				} else if (DirectMode)
				{
					sessionManager.enterStandbyMode ();
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_ENTER_STANDBY_MODE);
				}
			}

			/// <summary>
			/// Reset the terminal.
			/// </summary>
			public void resetDevice()
			{
				Logger3.debug (TAG + CommandNames.SEPARATOR + FUNCTION_RESET_DEVICE, string.Empty, LogCategory.FUNCTION);
				
				if (!EnsureListenerSet())
				{
					return;
				}
				
				if (!ValidateLinkState())
				{
					return;
				}
				
				if (GetConnectionPhase() == LinkState.UNKNOWN)
				{
					reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty);
					return;
				}
				
				// Unlike powerDown and enterStandbyMode, a reset is refused while busy and records
				// U_RESET_DEVICE.
				if (deviceState.checkIsBusy())
				{
					this.reportErrorCommInternal(Error.DEVICE_BUSY, Constants.BUSY_PREFIX + deviceState.getFunctionName() + Constants.BUSY_POSTFIX, true);
					return;
				}

				// The status is recorded before routing, so it is already set when the
				// plain-channel branch reports CMD_NOT_AVAILABLE.
				deviceState.setStatus (DeviceState.DeviceCommand.U_RESET_DEVICE);
				
				if (IsAudioOrDirectUsb ())
				{
					IccChannel.QueryHostConfig ();
				} else if (DirectMode)
				{
					sessionManager.resetDevice ();
				} else
				{
					this.reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.TAG_UNSUPPORTED_FUNCTION + FUNCTION_RESET_DEVICE);
				}
			}
    }
}

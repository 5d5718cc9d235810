/*
 * Turns callbacks from the device layer into controller state changes and listener notifications.
 * The common path logs the callback under the CALLBACK category, clears the pending command held
 * in deviceState, and then runs a per-call context object or one of the controller's Raise methods
 * on a fresh thread. Some handlers check the pending command first. During UPDATE_CAPK a location
 * or update reply is rerouted into the CAPK removal flow, and during SEND_DATA a prompt response
 * acknowledges one chunk and sends the next. Error reporting also changes the link state and
 * reacts per connection mode. The result-text builders encode fields and pass them to the listener
 * directly on the calling thread.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lorbetix.BBDevice.ClassicDesktop
{
	public partial class BBDeviceController
	{
		/// <summary>
		/// Most handlers below follow one pattern. They log the callback, clear the pending command
		/// through deviceState.ChangeState(), then raise the result on a new thread so the device I/O
		/// thread never blocks on listener code.
		/// </summary>
		internal void setIdleFinishInternal(bool isSuccess)
		{
			// Each call builds its own context holding the controller and the callback values, so
			// the thread started below reads data that a later callback cannot overwrite.
			EnableAccountSelectionContext context = new EnableAccountSelectionContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991371), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			// The pending command is cleared before the thread starts, so it is no longer pending
			// by the time listener code runs on the new thread.
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setIdleWaitingForCardInternal(bool isSuccess)
		{
			DisableAccountSelectionContext context = new DisableAccountSelectionContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991326), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendAccountSelectionResultInternal(AccountSelectionResult result, int sizeOfAccountList)
		{
			AccountSelectionContext context = new AccountSelectionContext();
			context.Controller = this;
			context.Result = result;
			// The list size from the callback travels in the context's Account field next to the
			// selection result.
			context.Account = sizeOfAccountList;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991278), string.Concat(new object[]
			{
				StringTable.fns(-1170991219),
				context.Result,
				StringTable.fns(-1170991188),
				context.Account
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void endBtAudioSessionInternal(bool isSuccess)
		{
			// Only the success flag is carried forward, and it reaches listeners through
			// InputAmountEnableContext.
			InputAmountEnableContext context = new InputAmountEnableContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991155), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void disableInputAmountResultInternal(bool isSuccess)
		{
			DisableInputAmountContext context = new DisableInputAmountContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991129), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendPhoneEntryResultInternal(PhoneEntryResult result, string phone)
		{
			PhoneNumberContext context = new PhoneNumberContext();
			context.Controller = this;
			context.Result = result;
			context.PhoneNumber = phone;
			// The object-array form of string.Concat turns a null item into an empty piece, so a
			// null phone number still produces a log line.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170992112), string.Concat(new object[]
			{
				StringTable.fns(-1170992066),
				context.Result,
				StringTable.fns(-1170992037),
				context.PhoneNumber
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCardholderNameResultInternal(bool isSuccess, string name)
		{
			EmvCardDataContext context = new EmvCardDataContext();
			context.Controller = this;
			context.Success = isSuccess;
			// The name string is stored as the context's Data and is also appended to the log line
			// after a separator text.
			context.Data = name;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170992032), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170987607) + context.Data, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCardholderNamesInternal(bool isTxnSuccess, string encryptedEmv)
		{
			EmvCardNumberContext context = new EmvCardNumberContext();
			context.Controller = this;
			context.Success = isTxnSuccess;
			// The encryptedEmv string is stored as the context's CardNumber and appended to the
			// log line unchanged.
			context.CardNumber = encryptedEmv;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991996), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170991964) + context.CardNumber, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCAPKListInternal(List<CAPK> capkList)
		{
			CapkListContext context = new CapkListContext();
			context.Controller = this;
			context.Capks = capkList;
			// The whole CAPK list is formatted for the log before the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991926), StringTable.fns(-1170991913) + DataConverter.CapkListToString(context.Capks), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendCapkDetailInternal(CAPK capk)
		{
			CapkDetailContext context = new CapkDetailContext();
			context.Controller = this;
			context.Capk = capk;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991880), StringTable.fns(-1170989314) + DataConverter.CapkToString(context.Capk), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setCapkLocationInternal(string location)
		{
			CapkLocationContext context = new CapkLocationContext();
			context.Controller = this;
			context.Location = location;
			// While UPDATE_CAPK is pending, a location reply is an intermediate step rather than a
			// result. This path writes no log line and starts no listener thread of its own.
			if (deviceState.GetCommand() == DeviceState.DeviceCommand.UPDATE_CAPK)
			{
				// A reported location equal to the empty string ends the update sequence as a
				// failed removal.
				if (DictionaryHelper2.TextEquals(context.Location, string.Empty))
				{
					// sendRemoveCapkResultInternal does the logging, the state clearing and the
					// RemoveCapkContext thread, so the caller sees a remove result instead of a
					// location.
					this.sendRemoveCapkResultInternal(false);
					return;
				}
				// Only the location comes from the device reply. The other CAPK fields are fixed
				// table strings.
				CAPK capk = new CAPK();
				capk.location = context.Location;
				capk.rid = StringTable.fns(-1170991865);
				capk.index = StringTable.fns(-1170988750);
				capk.exponent = StringTable.fns(-1170991850);
				capk.size = StringTable.fns(-1170991839);
				capk.modulus = StringTable.fns(-1170983963);
				capk.checksum = StringTable.fns(-1170991814);
				// UPDATE_CAPK stays pending at step 1 instead of being cleared. A later
				// sendUpdateCapkResultInternal therefore still sees UPDATE_CAPK and reports its
				// outcome as a remove result.
				deviceState.ChangeState(DeviceState.DeviceCommand.UPDATE_CAPK, 1);
				// updateCAPKInternal runs directly on the calling thread, inside this callback.
				this.updateCAPKInternal(capk);
				return;
			}
			// Outside UPDATE_CAPK the location is a plain result: it is logged, the state is
			// cleared and CapkLocationContext runs on a new thread.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991765), StringTable.fns(-1170989418) + context.Location, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendUpdateCapkResultInternal(bool isSuccess)
		{
			UpdateCapkContext context = new UpdateCapkContext();
			context.Controller = this;
			context.Success = isSuccess;
			// While UPDATE_CAPK is pending, only the success flag of the context built above is
			// used. It is forwarded as a remove result, and the UpdateCapkContext itself never
			// runs.
			if (deviceState.GetCommand() == DeviceState.DeviceCommand.UPDATE_CAPK)
			{
				this.sendRemoveCapkResultInternal(context.Success);
				return;
			}
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991736), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendRemoveCapkResultInternal(bool isSuccess)
		{
			RemoveCapkContext context = new RemoveCapkContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991699), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setMerchantConfigurationInternal(Dictionary<string, string> merchantConfigurationDictionary)
		{
			EmvReportListContext context = new EmvReportListContext();
			context.Controller = this;
			context.Reports = merchantConfigurationDictionary;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991666), StringTable.fns(-1170983980) + DictionaryHelper2.FormatMap<string, string>(context.Reports), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendEmvReportInternal(string report)
		{
			EmvReportContext context = new EmvReportContext();
			context.Controller = this;
			context.Report = report;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991634), StringTable.fns(-1170987775) + context.Report, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendCheckCardResultInternal(CheckCardResult checkCardResult, string cardType)
		{
			// The check-card result is only logged and the pending command cleared. No context or
			// event is raised for it.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994678), string.Concat(new object[]
			{
				StringTable.fns(-1170994656),
				checkCardResult,
				StringTable.fns(-1170991964),
				cardType
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void sendRKICompletionResultInternal(bool isSuccess, Dictionary<string, string> resultDictionary)
		{
			InjectSessionKeyContext context = new InjectSessionKeyContext();
			context.Controller = this;
			context.Success = isSuccess;
			context.Data = resultDictionary;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994614), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.FormatMap<string, string>(context.Data), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void bypassAmountEntryInternal(Dictionary<int, string> bundle)
		{
			// The bundle is logged and the pending command cleared. Nothing is passed to a
			// listener.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994587), StringTable.fns(-1170983980) + DictionaryHelper2.FormatMap<int, string>(bundle), LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void sendBarcodeInternal(string barcode)
		{
			// The barcode only reaches the log, and the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994542), StringTable.fns(-1170994484) + barcode, LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void setSRedCardConfigurationInternal(List<string> sredCardConfigurationList)
		{
			SelectApplicationContext context = new SelectApplicationContext();
			context.Controller = this;
			context.Applications = sredCardConfigurationList;
			// The list is turned into an array and joined for the log, so a null list throws here,
			// before the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994467), StringTable.fns(-1170994448) + string.Join(StringTable.fns(-1170994430), context.Applications.ToArray()), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestAccountTypeInternal()
		{
			// With no data to carry, the controller's own RaiseRequestAccountType runs on the
			// thread instead of a context. The log tag is built from FieldKeys.bmk placed between
			// two table strings.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170988668) + FieldKeys.bmk + StringTable.fns(-1170981385), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestAccountType)).Start();
		}
		internal void powerOnIccResultInternal(bool isSuccess, string ksn, string atr, int atrLength)
		{
			PowerOnIccContext context = new PowerOnIccContext();
			context.Controller = this;
			context.Success = isSuccess;
			// The ksn goes into FirstValue and the atr into SecondValue, with atrLength kept as
			// Length. All of them appear in the log line.
			context.FirstValue = ksn;
			context.SecondValue = atr;
			context.Length = atrLength;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994406), string.Concat(new object[]
			{
				StringTable.fns(-1170987579),
				context.Success.ToString(),
				StringTable.fns(-1170994369),
				context.FirstValue,
				StringTable.fns(-1170994356),
				context.SecondValue,
				StringTable.fns(-1170994339),
				context.Length
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void powerOffIccResultInternal(bool isSuccess)
		{
			PowerOffIccContext context = new PowerOffIccContext();
			context.Controller = this;
			context.Success = isSuccess;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994336), StringTable.fns(-1170987579) + context.Success.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendApduResultInternal(bool isSuccess, Dictionary<string, object> data)
		{
			ApduResultContext context = new ApduResultContext();
			context.Controller = this;
			context.Success = isSuccess;
			context.Data = data;
			// Success and the APDU data map are logged together, with the map formatted by
			// DictionaryHelper2.FormatMap.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994300), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.FormatMap<string, object>(context.Data), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestAmountInternal()
		{
			// No data comes with this request, so the controller's RaiseRequestAmount runs
			// directly on the new thread.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994269), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestAmount)).Start();
		}
		internal void setAmountInternal(AmountInputType inputType)
		{
			OtherAmountContext context = new OtherAmountContext();
			context.Controller = this;
			context.InputType = inputType;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994226), StringTable.fns(-1170994193) + context.InputType, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setPinEntrySourceInternal(PinEntrySource source)
		{
			PinEntryRequestContext context = new PinEntryRequestContext();
			context.Controller = this;
			context.Source = source;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995191), StringTable.fns(-1170995179) + context.Source, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestPinFromPhoneInternal()
		{
			// Logs under the same tag text as setPinEntrySourceInternal, with an empty message,
			// then raises RaiseRequestPinFromPhone.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995191), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestPinFromPhone)).Start();
		}
		internal void sendPromptResponseInternal(bool isOkay, string input)
		{
			DisplaySettingsContext context = new DisplaySettingsContext();
			context.Controller = this;
			context.Success = isOkay;
			context.Message = input;
			// Only while SEND_DATA is pending does a prompt response act as a chunk
			// acknowledgement. For any other pending command the method only clears the state,
			// without logging or raising anything.
			if (deviceState.GetCommand() == DeviceState.DeviceCommand.SEND_DATA)
			{
				// Another chunk is sent only if the current step is below both the last chunk
				// index and the parsed FieldKeys.bnb value minus one. For example, with 5 chunks,
				// acknowledgements at steps 0 to 3 send more, and the acknowledgement at step 4
				// ends the transfer.
				if (deviceState.GetStep() < DeviceState.GetChunkCount(deviceState.GetCommandData(), FieldKeys.bnc) - 1 && deviceState.GetStep() < IntegerParser.ParseInt(FieldKeys.bnb) - 1)
				{
					// The progress context keeps the prompt context as its Parent. It is built
					// only on this path.
					DisplayProgressContext progressContext = new DisplayProgressContext();
					progressContext.Parent = context;
					// The step is advanced first, so the new value drives both the progress figure
					// and the chunk that is sent next.
					deviceState.SetStep(deviceState.GetStep() + 1);
					// Progress is the share of chunks reached, scaled to 80 and rounded down. With
					// 5 chunks and a step that becomes 2, floor(2 / 5 * 80) = 32. The highest
					// value on this path is floor(4 / 5 * 80) = 64, so it stays below 80.
					progressContext.Progress = Math.Floor((double)deviceState.GetStep() / (double)DeviceState.GetChunkCount(deviceState.GetCommandData(), FieldKeys.bnc) * 80.0);
					Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995140), StringTable.fns(-1170995092) + progressContext.Progress, LogCategory.CALLBACK);
					// The progress event is started on its own thread before the chunk is sent.
					// Its handler may run before or after SendDataChunk returns.
					new Thread(new ThreadStart(progressContext.Run)).Start();
					// SendDataChunk receives the chunk at the new step, that step, the total chunk
					// count and the stored command parameter. Returning without ChangeState keeps
					// SEND_DATA pending for the next acknowledgement.
					this.sessionManager.SendDataChunk(DeviceState.GetChunk(deviceState.GetCommandData(), deviceState.GetStep(), FieldKeys.bnc), deviceState.GetStep(), DeviceState.GetChunkCount(deviceState.GetCommandData(), FieldKeys.bnc), deviceState.GetCommandParameter());
					return;
				}
				// Once the last allowed chunk is acknowledged, the pending command is cleared. A
				// closing progress line and the result line with the response's flag and text are
				// then logged.
				deviceState.ChangeState();
				Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995140), StringTable.fns(-1170995085), LogCategory.CALLBACK);
				Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995045), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170994999) + context.Message, LogCategory.CALLBACK);
				// The final result carries the last prompt response's isOkay flag and input text
				// through DisplaySettingsContext.
				new Thread(new ThreadStart(context.Run)).Start();
				return;
			}
			// Outside SEND_DATA the prompt response is dropped after the pending command is
			// cleared.
			deviceState.ChangeState();
		}
		internal void sendClearDisplayMessageInternal(string result)
		{
			OnlineProcessContext context = new OnlineProcessContext();
			context.Controller = this;
			context.Tlv = result;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994982), StringTable.fns(-1170987775) + context.Tlv, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestTerminalTimeInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994947), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestTerminalTime)).Start();
		}
		internal void setDisplayTextInternal(DisplayText text)
		{
			// The one-argument overload supplies a fixed table string as the language.
			this.setDisplayTextInternal(text, StringTable.fns(-1170994915));
		}
		internal void setDisplayTextInternal(DisplayText text, string language)
		{
			DisplayTextContext context = new DisplayTextContext();
			context.Controller = this;
			context.Text = text;
			context.Message = language;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994924), string.Concat(new object[]
			{
				StringTable.fns(-1170994891),
				context.Text,
				StringTable.fns(-1170994853),
				context.Message
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			// The verbose flag is switched off on every display-text callback that finds it on.
			// This happens after the state is cleared and before the listener thread starts.
			if (this.DeviceInfoProvider.GetIsVerbose())
			{
				this.DeviceInfoProvider.SetIsVerbose(false);
			}
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendRemoveCardInternal(int timeoutInSeconds)
		{
			// The timeout is only logged, and the pending command is cleared. No event is raised.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994824), StringTable.fns(-1170994787) + timeoutInSeconds, LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void setContactlessStatusInternal(ContactlessStatus status)
		{
			LedIndicatorContext context = new LedIndicatorContext();
			context.Controller = this;
			context.Status = status;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994779), StringTable.fns(-1170994726) + context.Status, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setContactlessStatusToneInternal(ContactlessStatusTone toneType)
		{
			AudioToneContext context = new AudioToneContext();
			context.Controller = this;
			context.Tone = toneType;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994707), StringTable.fns(-1170993663) + context.Tone, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestClearDisplayInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993634), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestClearDisplay)).Start();
		}
		internal void sendDisplayPinpadTextResultInternal(string result)
		{
			// The pinpad text result is only logged, and the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993602), StringTable.fns(-1170993570) + result, LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void sendEmvAppSelectionResultInternal(string result)
		{
			// The application selection result is only logged, and the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993556), StringTable.fns(-1170987775) + result, LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void requestFinalConfirmInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993521), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestFinalConfirm)).Start();
		}
		internal void sendAmountConfirmInternal(Dictionary<string, string> data)
		{
			AmountConfirmContext context = new AmountConfirmContext();
			context.Controller = this;
			context.Data = data;
			// Data is checked for null before formatting. A null map logs just the prefix text,
			// because concatenating a null string adds nothing.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170988668) + FieldKeys.bmn + StringTable.fns(-1170981385), StringTable.fns(-1170983980) + (context.Data != null ? DictionaryHelper2.FormatMap<string, string>(context.Data) : null), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendDisplayPinpadTextResultPlainInternal(string result)
		{
			// The plain pinpad text result is only logged, and the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993489), StringTable.fns(-1170987775) + result, LogCategory.CALLBACK);
			deviceState.ChangeState();
		}
		internal void sendPrintDataRequestInternal(int index, bool isReprint)
		{
			PrintDataRequestContext context = new PrintDataRequestContext();
			context.Controller = this;
			context.PrintIndex = index;
			context.IsReprint = isReprint;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993461), string.Concat(new object[]
			{
				StringTable.fns(-1170987843),
				context.PrintIndex,
				StringTable.fns(-1170993450),
				context.IsReprint.ToString()
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendBatteryStatusInternal(BatteryStatus status)
		{
			BatteryContext context = new BatteryContext();
			context.Controller = this;
			context.Status = status;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993411), StringTable.fns(-1170993406) + context.Status, LogCategory.CALLBACK);
			// A critically low battery changes the link only while connected with an IDLE result
			// type. Nothing in this method clears the pending command.
			if (this.GetLinkState() == ConnectionState2.CONNECTED && this.DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.IDLE && context.Status == BatteryStatus.CRITICALLY_LOW)
			{
				// STANDBY is set before the mode checks, so it applies whatever the connection
				// mode is.
				this.SetLinkState(ConnectionState2.STANDBY);
				if (this.getConnectionMode() == ConnectionMode.BLUETOOTH)
				{
					// The cancelled flag and the last error are set before RaiseInvalidCommand
					// starts, so they are already in place when that event runs.
					this.DeviceInfoProvider.SetIsCancelled(true);
					this.DeviceInfoProvider.SetLastError(StringTable.fns(-1170993366));
					new Thread(new ThreadStart(this.RaiseInvalidCommand)).Start();
				}
				else if (this.getConnectionMode() == ConnectionMode.AUDIO)
				{
					this.stopAudio();
				}
				else if (this.getConnectionMode() == ConnectionMode.USB)
				{
					this.OpenDevice();
				}
			}
			// The battery status reaches listeners in every case, whether or not the link was
			// changed above.
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void reportErrorCommInternal(Error error, string displayMessage)
		{
			this.reportErrorCommInternal(error, displayMessage, false);
		}
		internal void reportErrorCommInternal(Error error, string displayMessage, bool dontPrint)
		{
			ErrorHandlerContext context = new ErrorHandlerContext();
			context.Controller = this;
			context.ErrorCode = error;
			context.Message = displayMessage;
			// The pending command is read before ChangeState can clear it, so the context reports
			// the command that was running when the error came in.
			context.Command = deviceState.GetCommand();
			// dontPrint only decides whether the pending command is cleared. When it is true the
			// command stays pending, and logging below does not depend on it.
			if (!dontPrint)
			{
				deviceState.ChangeState();
			}
			// Errors are handled in two ways: a link that is connected with an IDLE result type is
			// torn down or reset here, and in any other state the error is passed on through
			// NotifyInternal and ReportErrorOrReset.
			if (this.GetLinkState() == ConnectionState2.CONNECTED && this.DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.IDLE)
			{
				if (this.listener != null)
				{
					// These listener calls run synchronously on the calling thread, each with true
					// and a mode-specific table string, before any state is reset.
					if (context.ErrorCode == Error.FAIL_TO_START_AUDIO)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981558));
					}
					if (context.ErrorCode == Error.FAIL_TO_START_BT)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981548));
					}
					if (context.ErrorCode == Error.FAIL_TO_START_USB)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981518));
					}
				}
				// A failure to start any transport returns the link to IDLE with no connection
				// phase, resets the provider, and then falls through to the log and ReportError.
				if (context.ErrorCode == Error.FAIL_TO_START_AUDIO || context.ErrorCode == Error.FAIL_TO_START_BT || context.ErrorCode == Error.FAIL_TO_START_USB)
				{
					this.SetLinkState(ConnectionState2.IDLE);
					this.SetConnectionPhase(LinkState.NONE);
					this.DeviceInfoProvider.ResetState();
				}
				else
				{
					// The mode is read before the link state and provider are reset, and the
					// branches below act on that saved value.
					ConnectionMode connectionMode = this.getConnectionMode();
					this.SetLinkState(ConnectionState2.IDLE);
					this.DeviceInfoProvider.ResetState();
					if (connectionMode == ConnectionMode.BLUETOOTH)
					{
						this.DeviceInfoProvider.SetIsCancelled(true);
						this.DeviceInfoProvider.SetLastError(StringTable.fns(-1170993323));
						// For Bluetooth the link ends in STANDBY, since it is moved there after
						// being set to IDLE above. RaiseInvalidMode then runs with the cancelled
						// flag and the last error already set.
						this.SetLinkState(ConnectionState2.STANDBY);
						new Thread(new ThreadStart(this.RaiseInvalidMode)).Start();
					}
					else if (connectionMode == ConnectionMode.AUDIO)
					{
						this.stopAudio();
					}
					else if (connectionMode == ConnectionMode.USB)
					{
						this.OpenDevice();
					}
					// Of the errors that are not start failures, only TAMPER goes on to the log
					// line and ReportError. Every other error returns here without being logged or
					// reported.
					if (context.ErrorCode != Error.TAMPER)
					{
						return;
					}
				}
				Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
				{
					StringTable.fns(-1170993235),
					context.ErrorCode,
					StringTable.fns(-1170992749),
					context.Message
				}), LogCategory.CALLBACK);
				// On the connected path the error is delivered through ReportError.
				new Thread(new ThreadStart(context.ReportError)).Start();
				return;
			}
			// When the link is not connected with an IDLE result type, the error is always logged
			// before any listener work.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.ErrorCode,
				StringTable.fns(-1170992749),
				context.Message
			}), LogCategory.CALLBACK);
			// NotifyInternal runs only when a listener is set. ReportErrorOrReset below runs in
			// every case, and there is no ordering between the two threads.
			if (this.listener != null)
			{
				new Thread(new ThreadStart(context.NotifyInternal)).Start();
			}
			if (context.ErrorCode == Error.FAIL_TO_START_AUDIO || context.ErrorCode == Error.FAIL_TO_START_BT || context.ErrorCode == Error.FAIL_TO_START_USB)
			{
				// DirectMode is static, so a start failure here resets it for the whole class, not
				// just this controller.
				BBDeviceController.DirectMode = false;
				this.SetLinkState(ConnectionState2.IDLE);
				this.SetConnectionPhase(LinkState.NONE);
				this.DeviceInfoProvider.ResetState();
			}
			new Thread(new ThreadStart(context.ReportErrorOrReset)).Start();
		}
		private void reportErrorComm(Error errorCode, string displayMessage)
		{
			// This path neither reads nor clears deviceState. It only logs and runs
			// ErrorNotifyContext.
			ErrorNotifyContext context = new ErrorNotifyContext();
			context.Controller = this;
			context.ErrorCode = errorCode;
			context.Message = displayMessage;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.ErrorCode,
				StringTable.fns(-1170992749),
				context.Message
			}), LogCategory.CALLBACK);
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void reportErrorCommWithPercentage(Error error, string displayMessage)
		{
			// Like reportErrorComm, this leaves the pending command untouched and reports through
			// ErrorContext on a new thread.
			ErrorContext context = new ErrorContext();
			context.Controller = this;
			context.ErrorCode = error;
			context.Message = displayMessage;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.ErrorCode,
				StringTable.fns(-1170992749),
				context.Message
			}), LogCategory.CALLBACK);
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void reportUniqueId(bool isSuccess, string message)
		{
			// The pending command is cleared first, even when no listener is set to receive the
			// text.
			deviceState.ChangeState();
			// The result text is built by appending encoded fields in a fixed order: the command
			// token under LookupText382, the flag under LookupText69, then the optional status.
			string text = DataConverter.EncodeField((object)CommandTokens.alf, ResourceKeys.LookupText382);
			text += DataConverter.EncodeField((object)isSuccess, ResourceKeys.LookupText69);
			// The status piece is appended only when DataConverter.HasValue accepts the message, and
			// only when the formatted piece is not null.
			if (DataConverter.HasValue(message))
			{
				string text2 = DataConverter.EncodeField((object)message, ResourceKeys.LookupText436);
				if (text2 != null)
				{
					text += text2;
				}
			}
			if (this.listener != null)
			{
				// The listener is called synchronously with false and the built text. If no
				// listener is set, the text is discarded.
				this.listener.onInternalFunction1(false, text);
			}
		}
		internal void setTransactionResult(bool success, string message, string status)
		{
			deviceState.ChangeState();
			// Fields are appended in the order token, success flag, message under LookupText432,
			// then status under LookupText436.
			string text = DataConverter.EncodeField((object)CommandTokens.alh, ResourceKeys.LookupText382);
			text += DataConverter.EncodeField((object)success, ResourceKeys.LookupText69);
			// The message piece is not checked with HasValue first. It is dropped only when formatting
			// returns null.
			string text2 = DataConverter.EncodeField((object)message, ResourceKeys.LookupText432);
			if (text2 != null)
			{
				text += text2;
			}
			if (DataConverter.HasValue(status))
			{
				text2 = DataConverter.EncodeField((object)status, ResourceKeys.LookupText436);
				if (text2 != null)
				{
					text += text2;
				}
			}
			if (this.listener != null)
			{
				this.listener.onInternalFunction1(false, text);
			}
		}
		internal void setIdleResult(bool isSuccess, string status)
		{
			deviceState.ChangeState();
			// Same builder as reportUniqueId, but the leading token is CommandTokens.alj.
			string text = DataConverter.EncodeField((object)CommandTokens.alj, ResourceKeys.LookupText382);
			text += DataConverter.EncodeField((object)isSuccess, ResourceKeys.LookupText69);
			if (DataConverter.HasValue(status))
			{
				string text2 = DataConverter.EncodeField((object)status, ResourceKeys.LookupText436);
				if (text2 != null)
				{
					text += text2;
				}
			}
			if (this.listener != null)
			{
				this.listener.onInternalFunction1(false, text);
			}
		}
		internal void setWaitingForCardResult(bool isSuccess, string status)
		{
			deviceState.ChangeState();
			// Same builder again, with CommandTokens.all as the leading token.
			string text = DataConverter.EncodeField((object)CommandTokens.all, ResourceKeys.LookupText382);
			text += DataConverter.EncodeField((object)isSuccess, ResourceKeys.LookupText69);
			if (DataConverter.HasValue(status))
			{
				string text2 = DataConverter.EncodeField((object)status, ResourceKeys.LookupText436);
				if (text2 != null)
				{
					text += text2;
				}
			}
			if (this.listener != null)
			{
				this.listener.onInternalFunction1(false, text);
			}
		}
		internal void reportPrintCancelledInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993232), string.Empty, LogCategory.CALLBACK);
			// The pending command is cleared before RaisePrintCancelled runs on its own thread.
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaisePrintCancelled)).Start();
		}
		internal void reportPrintEndInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993199), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaisePrintEnd)).Start();
		}
		internal void reportWaitingReprintInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993160), string.Empty, LogCategory.CALLBACK);
			// No ChangeState here, so the pending command remains in place while the reprint is
			// awaited.
			new Thread(new ThreadStart(this.RaiseWaitingReprint)).Start();
		}
		internal void reportSessionInitializedInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994146), string.Empty, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseSessionInitialized)).Start();
		}
		internal void reportSessionErrorInternal(SessionError error, string message)
		{
			SessionErrorContext context = new SessionErrorContext();
			context.Controller = this;
			context.ErrorCode = error;
			context.Message = message;
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994113), string.Concat(new object[]
			{
				StringTable.fns(-1170994106),
				context.ErrorCode,
				StringTable.fns(-1170994065),
				context.Message
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			// ReportInternal runs only when a listener is set, while ReportError always runs. The
			// two threads start independently and have no ordering between them.
			if (this.listener != null)
			{
				new Thread(new ThreadStart(context.ReportInternal)).Start();
			}
			new Thread(new ThreadStart(context.ReportError)).Start();
		}
		internal void reportDeviceHereInternal(bool isHere)
		{
			DeviceHereContext context = new DeviceHereContext();
			context.Controller = this;
			context.IsHere = isHere;
			// The presence flag is logged as text before the pending command is cleared.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994058), StringTable.fns(-1170994017) + context.IsHere.ToString(), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendNfcExchangeResultInternal(bool isSuccess, Dictionary<string, string> data)
		{
			NfcExchangeContext context = new NfcExchangeContext();
			context.Controller = this;
			context.Success = isSuccess;
			context.Data = data;
			// The exchange data map is formatted for the log together with the success flag.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994002), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.FormatMap<string, string>(context.Data), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendNfcDetectedAtrInternal(NfcDetectCardResult status, Dictionary<string, object> returnObject)
		{
			NfcDetectCardContext context = new NfcDetectCardContext();
			context.Controller = this;
			context.Result = status;
			context.Data = returnObject;
			// Both the detection result and the returned object map are written into the log line.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993978), string.Concat(new object[]
			{
				StringTable.fns(-1170993924),
				context.Result,
				StringTable.fns(-1170992430),
				DictionaryHelper2.FormatMap<string, object>(context.Data)
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendExtendedApduResultInternal(bool isSuccess, string response)
		{
			ControlLedContext context = new ControlLedContext();
			context.Controller = this;
			context.Success = isSuccess;
			context.Message = response;
			// The response string is carried forward as the context's Message, together with the
			// success flag.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993894), StringTable.fns(-1170987579) + context.Success.ToString() + StringTable.fns(-1170992749) + context.Message, LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendVasInfoRequestInternal(VASResult status, Dictionary<string, object> returnObject)
		{
			VasResultContext context = new VasResultContext();
			context.Controller = this;
			context.Result = status;
			context.Data = returnObject;
			// The VAS result and the returned map are logged, and then VasResultContext runs on a
			// new thread.
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993857), string.Concat(new object[]
			{
				StringTable.fns(-1170991438),
				context.Result,
				StringTable.fns(-1170992430),
				DictionaryHelper2.FormatMap<string, object>(context.Data)
			}), LogCategory.CALLBACK);
			deviceState.ChangeState();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestStartEmvInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993829), string.Empty, LogCategory.CALLBACK);
			// The pending command is cleared before the start-EMV request is raised, so a listener
			// responding to it finds no command still pending.
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaiseRequestStartEmv)).Start();
		}
		internal void reportPowerDownInternal()
		{
			Logger3.LogTagged(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993817), string.Empty, LogCategory.CALLBACK);
			// The power-down notice clears the pending command and then raises RaisePowerDown on
			// its own thread.
			deviceState.ChangeState();
			new Thread(new ThreadStart(this.RaisePowerDown)).Start();
		}
	}
}

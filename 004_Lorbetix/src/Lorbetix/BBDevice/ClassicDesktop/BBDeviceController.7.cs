using System;
using System.Collections.Generic;
using System.Threading;

namespace Lorbetix.BBDevice.ClassicDesktop
{
	public partial class BBDeviceController
	{
		/// <summary>
		/// Most handlers below follow one pattern. They log the callback, clear the pending command
		/// through deviceState.cyx(), then raise the result on a new thread so the device I/O
		/// thread never blocks on listener code.
		/// </summary>
		internal void setIdleFinishInternal(bool isSuccess)
		{
			EnableAccountSelectionContext context = new EnableAccountSelectionContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991371), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			// The thread is started last, so the listener sees a state where the command has
			// already been cleared.
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setIdleWaitingForCardInternal(bool isSuccess)
		{
			DisableAccountSelectionContext context = new DisableAccountSelectionContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991326), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendAccountSelectionResultInternal(AccountSelectionResult result, int sizeOfAccountList)
		{
			AccountSelectionContext context = new AccountSelectionContext();
			context.owner = this;
			context.result = result;
			context.sizeOfAccountList = sizeOfAccountList;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991278), string.Concat(new object[]
			{
				StringTable.fns(-1170991219),
				context.result,
				StringTable.fns(-1170991188),
				context.sizeOfAccountList
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void endBtAudioSessionInternal(bool isSuccess)
		{
			InputAmountEnableContext context = new InputAmountEnableContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991155), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void disableInputAmountResultInternal(bool isSuccess)
		{
			DisableInputAmountContext context = new DisableInputAmountContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991129), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendPhoneEntryResultInternal(PhoneEntryResult result, string phone)
		{
			PhoneNumberContext context = new PhoneNumberContext();
			context.owner = this;
			context.result = result;
			context.phone = phone;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170992112), string.Concat(new object[]
			{
				StringTable.fns(-1170992066),
				context.result,
				StringTable.fns(-1170992037),
				context.phone
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCardholderNameResultInternal(bool isSuccess, string name)
		{
			EmvCardDataContext context = new EmvCardDataContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.name = name;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170992032), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170987607) + context.name, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCardholderNamesInternal(bool isTxnSuccess, string encryptedEmv)
		{
			EmvCardNumberContext context = new EmvCardNumberContext();
			context.owner = this;
			context.isSuccess = isTxnSuccess;
			context.encryptedEmv = encryptedEmv;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991996), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170991964) + context.encryptedEmv, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void updateCAPKListInternal(List<CAPK> capkList)
		{
			CapkListContext context = new CapkListContext();
			context.owner = this;
			context.capkList = capkList;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991926), StringTable.fns(-1170991913) + DataConverter.ezf(context.capkList), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendCapkDetailInternal(CAPK capk)
		{
			CapkDetailContext context = new CapkDetailContext();
			context.owner = this;
			context.capk = capk;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991880), StringTable.fns(-1170989314) + DataConverter.hix(context.capk), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setCapkLocationInternal(string location)
		{
			CapkLocationContext context = new CapkLocationContext();
			context.owner = this;
			context.location = location;
			// While an UPDATE_CAPK command is pending, a location reply is not a user-facing
			// callback. It drives the internal CAPK update instead.
			if (deviceState.hgu() == DeviceState.DeviceCommand.UPDATE_CAPK)
			{
				// An empty location fails the pending update through the remove-CAPK result with
				// false. The location callback is never raised in that case.
				if (DictionaryHelper2.exh(context.location, string.Empty))
				{
					this.sendRemoveCapkResultInternal(false);
					return;
				}
				CAPK capk = new CAPK();
				capk.location = context.location;
				capk.rid = StringTable.fns(-1170991865);
				capk.index = StringTable.fns(-1170988750);
				capk.exponent = StringTable.fns(-1170991850);
				capk.size = StringTable.fns(-1170991839);
				capk.modulus = StringTable.fns(-1170983963);
				capk.checksum = StringTable.fns(-1170991814);
				// The command stays UPDATE_CAPK, with step 1, before updateCAPKInternal runs. That
				// way the later update result is routed by sendUpdateCapkResultInternal.
				deviceState.cyx(DeviceState.DeviceCommand.UPDATE_CAPK, 1);
				this.updateCAPKInternal(capk);
				return;
			}
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991765), StringTable.fns(-1170989418) + context.location, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendUpdateCapkResultInternal(bool isSuccess)
		{
			UpdateCapkContext context = new UpdateCapkContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			// During an UPDATE_CAPK sequence, the update result is reported as a remove-CAPK
			// result and the update callback is never raised. sendRemoveCapkResultInternal is what
			// clears the command state.
			if (deviceState.hgu() == DeviceState.DeviceCommand.UPDATE_CAPK)
			{
				this.sendRemoveCapkResultInternal(context.isSuccess);
				return;
			}
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991736), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendRemoveCapkResultInternal(bool isSuccess)
		{
			RemoveCapkContext context = new RemoveCapkContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991699), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setMerchantConfigurationInternal(Dictionary<string, string> merchantConfigurationDictionary)
		{
			EmvReportListContext context = new EmvReportListContext();
			context.owner = this;
			context.merchantConfigurationDictionary = merchantConfigurationDictionary;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991666), StringTable.fns(-1170983980) + DictionaryHelper2.exh<string, string>(context.merchantConfigurationDictionary), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendEmvReportInternal(string report)
		{
			EmvReportContext context = new EmvReportContext();
			context.owner = this;
			context.report = report;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170991634), StringTable.fns(-1170987775) + context.report, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendCheckCardResultInternal(CheckCardResult checkCardResult, string cardType)
		{
			// This only logs and clears the state. No listener callback is raised for a check-card
			// result.
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994678), string.Concat(new object[]
			{
				StringTable.fns(-1170994656),
				checkCardResult,
				StringTable.fns(-1170991964),
				cardType
			}), LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void sendRKICompletionResultInternal(bool isSuccess, Dictionary<string, string> resultDictionary)
		{
			InjectSessionKeyContext context = new InjectSessionKeyContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.resultDictionary = resultDictionary;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994614), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.exh<string, string>(context.resultDictionary), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void bypassAmountEntryInternal(Dictionary<int, string> bundle)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994587), StringTable.fns(-1170983980) + DictionaryHelper2.exh<int, string>(bundle), LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void sendBarcodeInternal(string barcode)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994542), StringTable.fns(-1170994484) + barcode, LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void setSRedCardConfigurationInternal(List<string> sredCardConfigurationList)
		{
			SelectApplicationContext context = new SelectApplicationContext();
			context.owner = this;
			context.sredCardConfigurationList = sredCardConfigurationList;
			// A null list throws here, before the state is cleared or any thread starts.
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994467), StringTable.fns(-1170994448) + string.Join(StringTable.fns(-1170994430), context.sredCardConfigurationList.ToArray()), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestAccountTypeInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170988668) + FieldKeys.bmk + StringTable.fns(-1170981385), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			// Requests with no payload raise a controller event directly instead of using a
			// context object.
			new Thread(new ThreadStart(this.RaiseRequestAccountType)).Start();
		}
		internal void powerOnIccResultInternal(bool isSuccess, string ksn, string atr, int atrLength)
		{
			PowerOnIccContext context = new PowerOnIccContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.ksn = ksn;
			context.atr = atr;
			context.atrLength = atrLength;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994406), string.Concat(new object[]
			{
				StringTable.fns(-1170987579),
				context.isSuccess.ToString(),
				StringTable.fns(-1170994369),
				context.ksn,
				StringTable.fns(-1170994356),
				context.atr,
				StringTable.fns(-1170994339),
				context.atrLength
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void powerOffIccResultInternal(bool isSuccess)
		{
			PowerOffIccContext context = new PowerOffIccContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994336), StringTable.fns(-1170987579) + context.isSuccess.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendApduResultInternal(bool isSuccess, Dictionary<string, object> data)
		{
			ApduResultContext context = new ApduResultContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.data = data;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994300), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.exh<string, object>(context.data), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestAmountInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994269), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestAmount)).Start();
		}
		internal void setAmountInternal(AmountInputType inputType)
		{
			OtherAmountContext context = new OtherAmountContext();
			context.owner = this;
			context.inputType = inputType;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994226), StringTable.fns(-1170994193) + context.inputType, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setPinEntrySourceInternal(PinEntrySource source)
		{
			PinEntryRequestContext context = new PinEntryRequestContext();
			context.owner = this;
			context.source = source;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995191), StringTable.fns(-1170995179) + context.source, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestPinFromPhoneInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995191), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestPinFromPhone)).Start();
		}
		internal void sendPromptResponseInternal(bool isOkay, string input)
		{
			DisplaySettingsContext context = new DisplaySettingsContext();
			context.owner = this;
			context.isOkay = isOkay;
			context.input = input;
			if (deviceState.hgu() == DeviceState.DeviceCommand.SEND_DATA)
			{
				// Chunk n+1 is sent only while the index is below both the chunk count minus one
				// and the FieldKeys.bnb cap minus one. Otherwise the prompt response is treated as
				// the end of the transfer.
				if (deviceState.hgv() < DeviceState.cyx(deviceState.hgw(), FieldKeys.bnc) - 1 && deviceState.hgv() < FieldKeys.bnb - 1)
				{
					DisplayProgressContext progressContext = new DisplayProgressContext();
					progressContext.parent = context;
					// The index is advanced before the progress is computed, so the first chunk
					// sent from here reports a nonzero share.
					deviceState.cyx(deviceState.hgv() + 1);
					// Progress is capped at 80 by the factor 80.0, not 100. For example, index 3
					// of 10 chunks gives floor(3 / 10 * 80) = 24.
					progressContext.progress = Math.Floor((double)deviceState.hgv() / (double)DeviceState.cyx(deviceState.hgw(), FieldKeys.bnc) * 80.0);
					Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995140), StringTable.fns(-1170995092) + progressContext.progress, LogCategory.CALLBACK);
					// The progress notice runs on its own thread and is not awaited, so listeners
					// may see it after the next chunk has already gone out.
					new Thread(new ThreadStart(progressContext.Run)).Start();
					// This sends the slice for the updated index, together with the index and the
					// total chunk count. The early return leaves the SEND_DATA state in place so
					// the next prompt response lands back in this branch.
					this.sessionManager.fqz(DeviceState.cyx(deviceState.hgw(), deviceState.hgv(), FieldKeys.bnc), deviceState.hgv(), DeviceState.cyx(deviceState.hgw(), FieldKeys.bnc), deviceState.cyy());
					return;
				}
				// This runs on the last chunk or at the cap. It closes the SEND_DATA command
				// before the final prompt result is logged and raised.
				deviceState.cyx();
				Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995140), StringTable.fns(-1170995085), LogCategory.CALLBACK);
				Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170995045), StringTable.fns(-1170987579) + context.isOkay.ToString() + StringTable.fns(-1170994999) + context.input, LogCategory.CALLBACK);
				new Thread(new ThreadStart(context.Run)).Start();
				return;
			}
			// A prompt response that arrives outside SEND_DATA only clears the command state. No
			// listener is notified and the context is dropped.
			deviceState.cyx();
		}
		internal void sendClearDisplayMessageInternal(string result)
		{
			OnlineProcessContext context = new OnlineProcessContext();
			context.owner = this;
			context.result = result;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994982), StringTable.fns(-1170987775) + context.result, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestTerminalTimeInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994947), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestTerminalTime)).Start();
		}
		internal void setDisplayTextInternal(DisplayText text)
		{
			// The one-argument overload passes a fixed language from the string table.
			this.setDisplayTextInternal(text, StringTable.fns(-1170994915));
		}
		internal void setDisplayTextInternal(DisplayText text, string language)
		{
			DisplayTextContext context = new DisplayTextContext();
			context.owner = this;
			context.text = text;
			context.language = language;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994924), string.Concat(new object[]
			{
				StringTable.fns(-1170994891),
				context.text,
				StringTable.fns(-1170994853),
				context.language
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			// Verbose mode is switched off on every display-text callback, before the listener
			// runs.
			if (this.DeviceInfoProvider.GetIsVerbose())
			{
				this.DeviceInfoProvider.SetIsVerbose(false);
			}
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendRemoveCardInternal(int timeoutInSeconds)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994824), StringTable.fns(-1170994787) + timeoutInSeconds, LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void setContactlessStatusInternal(ContactlessStatus status)
		{
			LedIndicatorContext context = new LedIndicatorContext();
			context.owner = this;
			context.status = status;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994779), StringTable.fns(-1170994726) + context.status, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void setContactlessStatusToneInternal(ContactlessStatusTone toneType)
		{
			AudioToneContext context = new AudioToneContext();
			context.owner = this;
			context.toneType = toneType;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994707), StringTable.fns(-1170993663) + context.toneType, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestClearDisplayInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993634), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestClearDisplay)).Start();
		}
		internal void sendDisplayPinpadTextResultInternal(string result)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993602), StringTable.fns(-1170993570) + result, LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void sendEmvAppSelectionResultInternal(string result)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993556), StringTable.fns(-1170987775) + result, LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void requestFinalConfirmInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993521), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestFinalConfirm)).Start();
		}
		internal void sendAmountConfirmInternal(Dictionary<string, string> data)
		{
			AmountConfirmContext context = new AmountConfirmContext();
			context.owner = this;
			context.data = data;
			// A null dictionary is logged as just the prefix, because adding a null string
			// contributes nothing.
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170988668) + FieldKeys.bmn + StringTable.fns(-1170981385), StringTable.fns(-1170983980) + (context.data != null ? DictionaryHelper2.exh<string, string>(context.data) : null), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendDisplayPinpadTextResultPlainInternal(string result)
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993489), StringTable.fns(-1170987775) + result, LogCategory.CALLBACK);
			deviceState.cyx();
		}
		internal void sendPrintDataRequestInternal(int index, bool isReprint)
		{
			PrintDataRequestContext context = new PrintDataRequestContext();
			context.owner = this;
			context.index = index;
			context.isReprint = isReprint;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993461), string.Concat(new object[]
			{
				StringTable.fns(-1170987843),
				context.index,
				StringTable.fns(-1170993450),
				context.isReprint.ToString()
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendBatteryStatusInternal(BatteryStatus status)
		{
			BatteryContext context = new BatteryContext();
			context.owner = this;
			context.status = status;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993411), StringTable.fns(-1170993406) + context.status, LogCategory.CALLBACK);
			// The critical-battery shutdown happens only when the link is CONNECTED, the session
			// is IDLE and the status is CRITICALLY_LOW. The battery callback on the last line is
			// raised in every case.
			if (this.GetLinkState() == ConnectionState2.CONNECTED && this.DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.IDLE && context.status == BatteryStatus.CRITICALLY_LOW)
			{
				// The link is moved to STANDBY before the mode-specific teardown so that the
				// teardown sees the new state.
				this.SetLinkState(ConnectionState2.STANDBY);
				if (this.getConnectionMode() == ConnectionMode.BLUETOOTH)
				{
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
			// This is raised after any shutdown, so listeners get the battery status even when the
			// link has just been dropped.
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void reportErrorCommInternal(Error error, string displayMessage)
		{
			this.reportErrorCommInternal(error, displayMessage, false);
		}
		internal void reportErrorCommInternal(Error error, string displayMessage, bool dontPrint)
		{
			ErrorHandlerContext context = new ErrorHandlerContext();
			context.owner = this;
			context.error = error;
			context.displayMessage = displayMessage;
			// The pending command is captured into the context before deviceState is cleared
			// below, so error handlers can still see which command failed.
			context.command = deviceState.hgu();
			// dontPrint keeps the current command state. The two-argument overload always passes
			// false and so always clears it.
			if (!dontPrint)
			{
				deviceState.cyx();
			}
			// If the link is connected while the session is idle, no command was running. The
			// error is handled as a link failure and is not reported as a command error.
			if (this.GetLinkState() == ConnectionState2.CONNECTED && this.DeviceInfoProvider.GetResultType() == DeviceSession.ResultType.IDLE)
			{
				if (this.listener != null)
				{
					if (context.error == Error.FAIL_TO_START_AUDIO)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981558));
					}
					if (context.error == Error.FAIL_TO_START_BT)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981548));
					}
					if (context.error == Error.FAIL_TO_START_USB)
					{
						this.listener.onInternalFunction1(true, StringTable.fns(-1170981518));
					}
				}
				// A failure to start any transport resets the link to IDLE with no connection
				// phase. No mode-specific teardown runs, because nothing was opened.
				if (context.error == Error.FAIL_TO_START_AUDIO || context.error == Error.FAIL_TO_START_BT || context.error == Error.FAIL_TO_START_USB)
				{
					this.SetLinkState(ConnectionState2.IDLE);
					this.SetConnectionPhase(LinkState.NONE);
					this.DeviceInfoProvider.ResetState();
				}
				else
				{
					// The mode is read before SetLinkState and ResetState, because those calls may
					// change what getConnectionMode returns.
					ConnectionMode connectionMode = this.getConnectionMode();
					this.SetLinkState(ConnectionState2.IDLE);
					this.DeviceInfoProvider.ResetState();
					if (connectionMode == ConnectionMode.BLUETOOTH)
					{
						this.DeviceInfoProvider.SetIsCancelled(true);
						this.DeviceInfoProvider.SetLastError(StringTable.fns(-1170993323));
						// Bluetooth ends in STANDBY rather than IDLE. It is marked cancelled and
						// raises the invalid-mode event.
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
					// Only TAMPER falls through to the log and the connected-state notice. Every
					// other error in this branch is silent apart from the teardown.
					if (context.error != Error.TAMPER)
					{
						return;
					}
				}
				Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
				{
					StringTable.fns(-1170993235),
					context.error,
					StringTable.fns(-1170992749),
					context.displayMessage
				}), LogCategory.CALLBACK);
				new Thread(new ThreadStart(context.NotifyConnected)).Start();
				return;
			}
			// When the link is not connected, or a command is running, the error is both logged
			// and delivered to the listener and the error handlers.
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.error,
				StringTable.fns(-1170992749),
				context.displayMessage
			}), LogCategory.CALLBACK);
			if (this.listener != null)
			{
				new Thread(new ThreadStart(context.NotifyListener)).Start();
			}
			// A start failure here also turns off DirectMode, which the connected branch above
			// leaves untouched.
			if (context.error == Error.FAIL_TO_START_AUDIO || context.error == Error.FAIL_TO_START_BT || context.error == Error.FAIL_TO_START_USB)
			{
				BBDeviceController.DirectMode = false;
				this.SetLinkState(ConnectionState2.IDLE);
				this.SetConnectionPhase(LinkState.NONE);
				this.DeviceInfoProvider.ResetState();
			}
			// The error handler runs even when no listener is set. The listener notice is guarded
			// and this one is not.
			new Thread(new ThreadStart(context.NotifyError)).Start();
		}
		private void reportErrorComm(Error errorCode, string displayMessage)
		{
			ErrorNotifyContext context = new ErrorNotifyContext();
			context.owner = this;
			context.error = errorCode;
			context.displayMessage = displayMessage;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.error,
				StringTable.fns(-1170992749),
				context.displayMessage
			}), LogCategory.CALLBACK);
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void reportErrorCommWithPercentage(Error error, string displayMessage)
		{
			ErrorContext context = new ErrorContext();
			context.owner = this;
			context.error = error;
			context.displayMessage = displayMessage;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993253), string.Concat(new object[]
			{
				StringTable.fns(-1170993235),
				context.error,
				StringTable.fns(-1170992749),
				context.displayMessage
			}), LogCategory.CALLBACK);
			new Thread(new ThreadStart(context.Run)).Start();
		}
		/// <summary>
		/// These result reporters build one tagged text from DataConverter pieces and pass it to
		/// onInternalFunction1 with false. The call is synchronous on the caller's thread and is
		/// skipped when there is no listener.
		/// </summary>
		internal void reportUniqueId(bool isSuccess, string message)
		{
			deviceState.cyx();
			string text = DataConverter.ezf((object)CommandTokens.alf, ResourceKeys.LookupText382);
			text += DataConverter.ezf((object)isSuccess, ResourceKeys.LookupText69);
			// The status piece is appended only when DataConverter.ezg accepts the message, and
			// only when the formatted piece is not null.
			if (DataConverter.ezg(message))
			{
				string text2 = DataConverter.ezf((object)message, ResourceKeys.LookupText436);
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
		internal void setTransactionResult(bool success, string message, string status)
		{
			deviceState.cyx();
			string text = DataConverter.ezf((object)CommandTokens.alh, ResourceKeys.LookupText382);
			text += DataConverter.ezf((object)success, ResourceKeys.LookupText69);
			// The message piece is not checked with ezg first. It is dropped only when formatting
			// returns null.
			string text2 = DataConverter.ezf((object)message, ResourceKeys.LookupText432);
			if (text2 != null)
			{
				text += text2;
			}
			if (DataConverter.ezg(status))
			{
				text2 = DataConverter.ezf((object)status, ResourceKeys.LookupText436);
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
			deviceState.cyx();
			string text = DataConverter.ezf((object)CommandTokens.alj, ResourceKeys.LookupText382);
			text += DataConverter.ezf((object)isSuccess, ResourceKeys.LookupText69);
			if (DataConverter.ezg(status))
			{
				string text2 = DataConverter.ezf((object)status, ResourceKeys.LookupText436);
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
			deviceState.cyx();
			string text = DataConverter.ezf((object)CommandTokens.all, ResourceKeys.LookupText382);
			text += DataConverter.ezf((object)isSuccess, ResourceKeys.LookupText69);
			if (DataConverter.ezg(status))
			{
				string text2 = DataConverter.ezf((object)status, ResourceKeys.LookupText436);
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
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993232), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaisePrintCancelled)).Start();
		}
		internal void reportPrintEndInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993199), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaisePrintEnd)).Start();
		}
		internal void reportWaitingReprintInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993160), string.Empty, LogCategory.CALLBACK);
			// Unlike its neighbours, this keeps the pending command state. It only logs and raises
			// the event.
			new Thread(new ThreadStart(this.RaiseWaitingReprint)).Start();
		}
		internal void reportSessionInitializedInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994146), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseSessionInitialized)).Start();
		}
		internal void reportSessionErrorInternal(SessionError error, string message)
		{
			SessionErrorContext context = new SessionErrorContext();
			context.owner = this;
			context.error = error;
			context.message = message;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994113), string.Concat(new object[]
			{
				StringTable.fns(-1170994106),
				context.error,
				StringTable.fns(-1170994065),
				context.message
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			// The listener notice and the error notice run on separate threads, so their order
			// relative to each other is not fixed.
			if (this.listener != null)
			{
				new Thread(new ThreadStart(context.NotifyListener)).Start();
			}
			new Thread(new ThreadStart(context.NotifyError)).Start();
		}
		internal void reportDeviceHereInternal(bool isHere)
		{
			DeviceHereContext context = new DeviceHereContext();
			context.owner = this;
			context.isHere = isHere;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994058), StringTable.fns(-1170994017) + context.isHere.ToString(), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendNfcExchangeResultInternal(bool isSuccess, Dictionary<string, string> data)
		{
			NfcExchangeContext context = new NfcExchangeContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.data = data;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170994002), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170992430) + DictionaryHelper2.exh<string, string>(context.data), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendNfcDetectedAtrInternal(NfcDetectCardResult status, Dictionary<string, object> returnObject)
		{
			NfcDetectCardContext context = new NfcDetectCardContext();
			context.owner = this;
			context.status = status;
			context.returnObject = returnObject;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993978), string.Concat(new object[]
			{
				StringTable.fns(-1170993924),
				context.status,
				StringTable.fns(-1170992430),
				DictionaryHelper2.exh<string, object>(context.returnObject)
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendExtendedApduResultInternal(bool isSuccess, string response)
		{
			ControlLedContext context = new ControlLedContext();
			context.owner = this;
			context.isSuccess = isSuccess;
			context.response = response;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993894), StringTable.fns(-1170987579) + context.isSuccess.ToString() + StringTable.fns(-1170992749) + context.response, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void sendVasInfoRequestInternal(VASResult status, Dictionary<string, object> returnObject)
		{
			VasResultContext context = new VasResultContext();
			context.owner = this;
			context.status = status;
			context.returnObject = returnObject;
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993857), string.Concat(new object[]
			{
				StringTable.fns(-1170991438),
				context.status,
				StringTable.fns(-1170992430),
				DictionaryHelper2.exh<string, object>(context.returnObject)
			}), LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(context.Run)).Start();
		}
		internal void requestStartEmvInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993829), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaiseRequestStartEmv)).Start();
		}
		internal void reportPowerDownInternal()
		{
			Logger3.abu(StringTable.fns(-1170981860) + CommandNames.eum + StringTable.fns(-1170993817), string.Empty, LogCategory.CALLBACK);
			deviceState.cyx();
			new Thread(new ThreadStart(this.RaisePowerDown)).Start();
		}
	}
}

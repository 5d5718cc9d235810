using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Collections.Concurrent;
using melmelor;
using Newtonsoft.Json;

namespace rua
{
	public delegate void RetVoidParamStr([In][MarshalAs(UnmanagedType.LPStr)] string str);

	public class Reader
	{
		public static DeviceManager devMgr = null;
		public static string lastCommand = "";
		private static volatile Dictionary<string, string> deviceInfo = null;
		/// <summary>
		/// Non-null exactly while a provisioned session is open. DeviceInfoSetAt is stamped each
		/// time it is set.
		/// </summary>
		public static Dictionary<string, string> deviceInfoData
		{
			get { return deviceInfo; }
			set { if (value != null) DeviceInfoSetAt = DateTime.Now; deviceInfo = value; }
		}
		public static DateTime DeviceInfoSetAt { get; private set; }
		public static bool startingUSB = false;

		// Set by the program: reader loss reported by the SDK, a teardown with no callback in time,
		// card progress messages, and battery poll results as a JSON object of strings.
		public static Action<string> onSessionLost = null;
		public static Action<string, int> onTeardownHung = null;
		public static Action<string> onCardProgress = null;
		public static Action<string> onBatteryJson = null;

		private static int sessionGen = 0;
		private static int openGen = 0;		// the SessionGen the running open started under
		private static Device session = null;	// the device of the open (or opening) session
		const int InitFastRetryBudget = 3;
		const int InitFastRetryDelayMs = 1000;
		const int TeardownTimeoutMs = 3000;
		private static int initFastRetries = InitFastRetryBudget;
		private static long lastCpmGen = 0;
		private static long activeCpmGen = 0;	// the payment still owed its final answer (0 = none)
		private static bool fastContactless = false;
		private static bool[] beepConfig = null;
		private static string provisioningPath = null;
		private static readonly object logLock = new object();
		private static readonly BlockingCollection<KeyValuePair<string, Action>> sessionJobs = new BlockingCollection<KeyValuePair<string, Action>>();
		private static int sessionJobsPending = 0;
		private static Thread sessionWorker = null;


		public static RetVoidParamStr pOnUsbConnectedWithDeviceInfo = null;
		public static RetVoidParamStr pOnGotCardData = null;

		/// <summary>
		/// Keeps USB devices whose names start with "mob" or "hid", ignoring case, and initialises
		/// the first one once the search ends.
		/// </summary>
		public class DeviceSearchListenerOverride : SearchListener
		{
			public List<Device> discoveredDevices = new List<Device>();
			public void onDeviceDiscovered(Device devObj)
			{
				if (devObj != null && devObj.getDeviceName().Length > 0)
				{
					Log(devObj.getDeviceName());
					// Substring(0, 3) throws on names shorter than three characters, and that
					// escapes from the discovery callback.
					if (devObj.getDeviceName().Substring(0, 3).ToLower() == "mob" || devObj.getDeviceName().Substring(0, 3).ToLower() == "hid")
					{
						discoveredDevices.Add(devObj);
					}
				}
			}

			public void onDiscoveryComplete()
			{
				Log("------------onDiscoveryComplete");
				if (discoveredDevices.Count > 0)
				{
					lastCommand = "InitializeDevice";
					// Only the first matching device found is initialised.
					session = discoveredDevices[0];
					devMgr.InitializeDevice(discoveredDevices[0], null, true, null);
				}
				else if (initFastRetries > 0)
				{
					// A reader that is still enumerating after an insert gets a few quick retries.
					initFastRetries--;
					System.Threading.Tasks.Task.Delay(InitFastRetryDelayMs).ContinueWith(t => { startingUSB = false; startUsb(); });
				}
				else
				{
					finishStart("{\"ErrorCode\":\"CardReaderNotConnected\"}");
				}
			}

			public List<Device> getDiscoveredDevices()
			{
				return discoveredDevices;
			}
			
			public void clearDiscoveredDevices()
			{
				discoveredDevices.Clear();
			}
		};
		/// <summary>
		/// After provisioning, asks for the device capabilities. Their response fills
		/// deviceInfoData and ends the USB start.
		/// </summary>
		public class JSONProvisionHandler : DeviceResponseHandler
		{
			public void onProgress(ProgressMessage progressMessage, string additionalMsg)
			{
				Log("performJsonProvisioningString: " + additionalMsg);
			}

			public void onResponse(Dictionary<Parameter, object> response)
			{
				lastCommand = "getDeviceCapabilities";
				devMgr.getConfigurationManager().getDeviceCapabilities(devResp);
			}
		};
		public class DevResponseHandlerOveride : DeviceResponseHandler
		{
			public void onResponse(Dictionary<Parameter, object> responseMap)
			{
				Dictionary<string, string> info = new Dictionary<string, string>();
				foreach (KeyValuePair<Parameter, object> kvp in responseMap)
				{
					// Each value goes through ToString(), so a null value in the response throws
					// here and startingUSB stays true.
					info.Add(kvp.Key.ToString(), kvp.Value.ToString());
				}

				string ts = JsonConvert.SerializeObject(info);
				// An open overtaken by a removal or an invalidation is not cached, and a failed one
				// caches nothing.
				if (openGen != SessionGen)
				{
					ts = "{\"ErrorCode\":\"StaleSession\"}";
				}
				else if (!info.ContainsKey("ErrorCode"))
				{
					deviceInfoData = info;
					if (beepConfig != null) PostSessionJob("configureBeep", applyBeepConfig);
				}
				// This clears the flag only after the caller's callback returns, so
				// collectPaymentMethod keeps waiting until then.
				finishStart(ts);
			}

			public void onProgress(ProgressMessage progressMsg, string additionalMsg)
			{
			}
		};
		public class DevStatusHandlerOveride : DeviceStatusHandler
		{
			/// <summary>
			/// Connection starts provisioning with the embedded JSON. deviceInfoData is cleared
			/// here, and that lets startUsb run again until capabilities arrive.
			/// </summary>
			public void onConnected()
			{
				Log("------------onConnected");
				deviceInfoData = null;
				string provisionStr = provisioningPath != null ? File.ReadAllText(provisioningPath) : readResource("rua.MobyEmvProvisioningConfig.json");
				lastCommand = "performJsonProvisioningString";
				devMgr.getConfigurationManager().performJsonProvisioningString(provisionStr, jsonProvisionHandler, null);
			}

			public void onDisconnected()
			{
				Log("------------onDisconnected");
				// A teardown clears the cached session first, so only an unexpected disconnect
				// finds it still set.
				bool lost = deviceInfoData != null;
				deviceInfoData = null;
				startingUSB = false;
				if (lost) onSessionLost?.Invoke("disconnected");
			}

			public void onError(string str)
			{
				Log("------------onError: " + str);
				// Only a lost connection drops the cached device info. Other errors end a start
				// attempt with the error.
				bool lost = str.ToLower().Contains("connection lost") && deviceInfoData != null;
				if (str.ToLower().Contains("connection lost")) {
					deviceInfoData = null;
				}
				if (startingUSB) finishStart(JsonConvert.SerializeObject(new Dictionary<string, string> { ["ErrorCode"] = str }));
				if (lost) onSessionLost?.Invoke(str);
			}

		};
		/// <summary>
		/// Drives one card transaction as a chain of commands and gathers every response until the
		/// chain reports once through pOnGotCardData.
		/// </summary>
		public class testEMVDeviceResponseHandler : DeviceResponseHandler
		{
			public Dictionary<string, Dictionary<string, string>> dataToSend = new Dictionary<string, Dictionary<string, string>>();

			//note: this must be called exactly once. Next time will return "{}" because it's cleared
			public string dataToSendToStrAndClear()
			{
				// Removing "\\n" takes out the escaped newlines inside string values, and the
				// RawTags rewrite below relies on that.
				string payload = JsonConvert.SerializeObject(dataToSend)
                                     .Replace("\r\n", "")
									.Replace("\n", "")
									.Replace("\\n", "");
				// SerializeObject writes the RawTags value as an escaped JSON string. Dropping the
				// quotes around its braces and unescaping its quotes turns it into a nested object,
				// which only works while RawTags is directly followed by ResponseData.
				payload = System.Text.RegularExpressions.Regex.Replace(payload, "\"RawTags\":\"(\\{.*?\\})\",\"ResponseData\"", m => "\"RawTags\":" + m.Groups[1].Value.Replace("\\\"", "\"") + ",\"ResponseData\"");
				if (deviceInfoData != null && deviceInfoData.ContainsKey("InterfaceDeviceSerialNumber")) {
					// The serial is added only when the device-info response held
					// InterfaceDeviceSerialNumber and the payload starts with the
					// EMVStartTransaction entry.
					payload = payload.Replace("{\"EMVStartTransaction\"", "{\"Serial\":\"" + deviceInfoData["InterfaceDeviceSerialNumber"] + "\",\"EMVStartTransaction\"");
				}
				Log("------------dataToSendToStrAndClear");
				dataToSend.Clear();
				return payload;
			}

			public bool fastReturned = false;

			/// <summary>
			/// The payment's final answer. It ends the active payment; after a fast return it is
			/// flagged as the cleanup.
			/// </summary>
			private void report(string payload)
			{
				if (fastReturned) {
					fastReturned = false;
					payload = "{\"ContactlessFastCleanup\":true," + payload.Substring(1);
				}
				Interlocked.Exchange(ref activeCpmGen, 0);
				pOnGotCardData?.Invoke(payload);
			}

			public void onProgress(ProgressMessage progressMsg, string additionalMsg)
			{
				onCardProgress?.Invoke(progressMsg.ToString());
			}

			public void onResponse(Dictionary<Parameter, object> responseMap)
			{
				Dictionary<string, string> respMap = new Dictionary<string, string>();
				foreach (KeyValuePair<Parameter, object> kvp in responseMap)
				{
					respMap.Add(kvp.Key.ToString(), kvp.Value.ToString());
				}
				
				// A response that lacks either the status or the command name is ignored. It is
				// neither stored nor reported.
				if (responseMap.ContainsKey(Parameter.ResponseCode) && responseMap.ContainsKey(Parameter.Command)) {
					string responseStatus = responseMap[Parameter.ResponseCode].ToString();
					string responseCmd = responseMap[Parameter.Command].ToString();
					// Each command's response is kept under its own name, so the final payload
					// holds every step of the transaction, and a repeated command overwrites its
					// earlier entry.
					dataToSend[responseCmd] = respMap;
	
					// An error at any step sends everything collected so far and clears it. No
					// stop command is sent after an error.
					if (responseStatus == "Error") {
						report(dataToSendToStrAndClear());
					} else if (responseStatus == "Success") {
						// Chip flow: EMVStartTransaction (contact amount), then
						// EMVTransactionData, then EMVCompleteTransaction, then
						// EMVTransactionStop, and only then is the payload sent to the caller.
						if (responseCmd == "EMVTransactionData") {
							Dictionary<Parameter, string> inputMap = getCompleteTransactionInput();
							lastCommand = "EMVCompleteTransaction";
							devMgr.getTransactionManager().sendCommand(inputMap, this);
						} else if (responseCmd == "EMVCompleteTransaction") {
							Dictionary<Parameter, string> inputMap = getStopTransactionInput();
							lastCommand = "EMVTransactionStop";
							devMgr.getTransactionManager().sendCommand(inputMap, this);
						} else if (responseCmd == "EMVTransactionStop") {
							report(dataToSendToStrAndClear());
						} else {
							// After a successful start, the cardholder-verify result picks the
							// next step: swipe stops at once, contactless completes, contact asks
							// for transaction data, and quick chip reports straight away.
							if (responseMap.ContainsKey(Parameter.ResponseType)) {
								switch(responseMap[Parameter.ResponseType].ToString()) {
									case "MAGNETIC_CARD_DATA":
										if (responseCmd == "EMVStartTransaction") {
											Dictionary<Parameter, string> inputMap = getStopTransactionInput();
											lastCommand = "EMVTransactionStop";
											devMgr.getTransactionManager().sendCommand(inputMap, this);
										}
										break;
									case "CONTACTLESS_ONLINE_DOL":
										if (responseCmd == "EMVStartTransaction") {
											// Fast contactless answers the card data now; completion
											// and stop follow as the cleanup.
											if (fastContactless) {
												fastReturned = true;
												pOnGotCardData?.Invoke("{\"ContactlessFastReturn\":true," + dataToSendToStrAndClear().Substring(1));
											}
											Dictionary<Parameter, string> inputMap = getCompleteTransactionInput();
											lastCommand = "EMVCompleteTransaction";
											devMgr.getTransactionManager().sendCommand(inputMap, this);
										}
										break;
									case "CONTACT_AMOUNT_DOL":
										if (responseCmd == "EMVStartTransaction") {
											Dictionary<Parameter, string> inputMap = getTransactionDataInput();
											lastCommand = "EMVTransactionData";
											devMgr.getTransactionManager().sendCommand(inputMap, this);
										}
										break;
									case "CONTACT_QUICK_CHIP_RESPONSE_DOL":
										if (responseCmd == "EMVStartTransaction") {
											report(dataToSendToStrAndClear());
										}
										break; 
								}
							}
						}
					}
				}
			}
		};
		public class ResetDeviceResponseHandler : DeviceResponseHandler
		{
			public Action<string> onResponseJson;

			public void onResponse(Dictionary<Parameter, object> responseMap)
			{
				if (responseMap.ContainsKey(Parameter.Command)) {
					Dictionary<string, string> respMap = new Dictionary<string, string>();
					foreach (KeyValuePair<Parameter, object> kvp in responseMap)
					{
						respMap.Add(kvp.Key.ToString(), kvp.Value.ToString());
					}
					Dictionary<string, Dictionary<string, string>> wrappedMap = new Dictionary<string, Dictionary<string, string>> {
						["ResetDevice"] = respMap
					};
					string ts = JsonConvert.SerializeObject(wrappedMap);
					onResponseJson?.Invoke(ts);
				}
			}

			public void onProgress(ProgressMessage progressMsg, string additionalMsg)
			{
			}
		};

		/// <summary>
		/// Hands a response map on as one JSON object of strings.
		/// </summary>
		public class JsonResponseHandler : DeviceResponseHandler
		{
			public Action<string> onJson;

			public void onResponse(Dictionary<Parameter, object> responseMap)
			{
				onJson?.Invoke(JsonConvert.SerializeObject(responseMap.ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.ToString())));
			}

			public void onProgress(ProgressMessage progressMsg, string additionalMsg)
			{
			}
		};

		private static DeviceSearchListenerOverride srchListenerOverride;
		private static JSONProvisionHandler jsonProvisionHandler;
		private static DevStatusHandlerOveride devStatHandler;
		private static DevResponseHandlerOveride devResp;
		private static testEMVDeviceResponseHandler testEMVDevRespHandler;
		private static ResetDeviceResponseHandler resetDeviceResponseHandler;

		private static void Log(string message)
		{
			string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exampleLog.txt");
			string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			lock (logLock) File.AppendAllText(logFilePath, now + " " + message + Environment.NewLine);
		}

		public static string readResource(string resourceName)
		{
			var assembly = Assembly.GetExecutingAssembly();
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream != null)
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						return reader.ReadToEnd();
					}
				}
			}
			return "";
		}
		/// <summary>
		/// Runs once: later calls keep the existing manager and handlers. The handlers are created
		/// even when no manager was returned.
		/// </summary>
		public static void init()
		{
			if (devMgr == null)
			{
				devMgr = MelmeLor.getDeviceManager(DeviceType.DEVICE_TYPE_MOBY45_BLE_USB_4_2);
				srchListenerOverride = new DeviceSearchListenerOverride();
				devStatHandler = new DevStatusHandlerOveride();

				if (devMgr != null)
				{
					devMgr.registerDeviceStatusHandler(devStatHandler);
				}

				jsonProvisionHandler = new JSONProvisionHandler();

				devResp = new DevResponseHandlerOveride();

				testEMVDevRespHandler = new testEMVDeviceResponseHandler();

				resetDeviceResponseHandler = new ResetDeviceResponseHandler();
			}
		}

		public static void startUsb()
		{
			Log("------------startUsb");
			// A device that has already reported its info is treated as started, so startUsb
			// answers at once with the cached info until a disconnect clears it.
			Dictionary<string, string> info = deviceInfoData;
			if (info != null) {
				Log("------------startUsb: deviceInfoData != null, answered from cache");
				pOnUsbConnectedWithDeviceInfo?.Invoke(JsonConvert.SerializeObject(info));
				return;
			}
			if (startingUSB) {
				Log("------------startUsb: startingUSB is true, return");
				return;
			}
			if (devMgr == null) {
				finishStart("{\"ErrorCode\":\"CardReaderNotConnected\"}");
				return;
			}
			startingUSB = true;
			openGen = SessionGen;

			if (devMgr != null) {
				srchListenerOverride.clearDiscoveredDevices();
				var commType = new List<CommunicationType> {
					CommunicationType.Usb
				};
				lastCommand = "searchDevices";
				devMgr.searchDevices(commType, srchListenerOverride);
			}
		}

		private static Dictionary<Parameter, string> getStartTransactionInput(int? amnt)
		{
			DateTime date = DateTime.Today;
			string timeNow = DateTime.Now.ToString("HHmmss");

			string amount = "000000011000";
			string emvAmount = "0000006E";
			// A non-null amount always replaces both defaults. 110 becomes "000000000110" in
			// decimal and "0000006E" in hex; a null amount leaves both entries null.
			amount = amnt?.ToString("D12");
			emvAmount = amnt?.ToString("X8");
			
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>{
				[Parameter.Command] = "EMVStartTransaction",
				[Parameter.TransactionCurrencyCode] = "0840",//USD 
				[Parameter.POSEntryMode] = "0020",
				[Parameter.AmountAuthorizedNumeric] = emvAmount,
				[Parameter.TransactionCategoryCode] = "00",
				[Parameter.EMV_REQUEST_TRANSACTION_AMOUNT] = amount,
				[Parameter.EMV_REQUEST_CASH_BACK_AMOUNT] = "000000000000",
				[Parameter.EMV_REQUEST_GOODS_AND_SERVICES_AMOUNT] = "00000000",
				[Parameter.TransactionType] = "02", // 00=purchase, 02=refund
				[Parameter.TransactionDate] = date.ToString("yyMMdd"),
				[Parameter.TerminalCountryCode] = "0840",//USA
				[Parameter.ManuallyEnteredPAN] = "3132333435363738",//12345678 in hex
				[Parameter.TransactionTime] = timeNow,
				[Parameter.TerminalCapabilities] = "6028C8",
				[Parameter.EMVDATA_REQUEST_APPSELECTION] = "600000A001",
				[Parameter.AccountType] = "01",
				[Parameter.EMV_REQUEST_GET_DATA] = "22",
				[Parameter.EMV_REQUEST_EMV_CDA_DATA] = "00",
				[Parameter.EMVDATA_REQUEST_ALLOW_PARTIAL_AID] = "59315A3159325A3259335A333030303530313034",
				[Parameter.EMV_REQUEST_MK_PAN_PIN_KSN] = "9F3704",//Unpredictable Number
				[Parameter.EMV_REQUEST_ACQUIRER_REFERENCE] = "0000",
				[Parameter.EMV_REQUEST_DATE_IN_EMV_FORMAT] = "05F5E0FF",
				[Parameter.EMVDATA_REQUEST_MAX_TAC_IAC_DENIAL] = "01",
			};
			// The length starts at 7 and ends at 7 - 4 - 1 - 2 = 0, so the offset sent is always
			// "00".
			int inputDataLength = 7;
			inputDataLength -= 4;	//0000
			inputDataLength -= 1;	//last char index
			inputDataLength -= 2;	//000100010001
			string ilStr = inputDataLength.ToString("X2");
			inputMap.Add(Parameter.EMV_REQUEST_INPUT_DATA_OFFSET, ilStr);
			inputMap.Add(Parameter.EMVDATA_REQUEST_MAX_TRANS_AMOUNT, "00000000");
			inputMap.Add(Parameter.TerminalFloorLimit, "00000000");
			inputMap.Add(Parameter.EMV_REQUEST_ALLOW_CASH_AFTER_PIN, "00");
			inputMap.Add(Parameter.EMV_REQUEST_PARTIAL_ONLINE_DOL, "00");
			inputMap.Add(Parameter.TransactionStatusInformation, "52");
			inputMap.Add(Parameter.EMV_REQUEST_CONTACTLESS_TAGS_TO_POST_TO_TRANS_DATA, "FEFE640101");
			string jsonString = JsonConvert.SerializeObject(inputMap);
			return inputMap;
		}

		private static Dictionary<Parameter, string> getStopTransactionInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>{
				[Parameter.Command] = "EMVTransactionStop",
			};
			return inputMap;
		}

		private static Dictionary<Parameter, string> getCompleteTransactionInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>{
				[Parameter.Command] = "EMVCompleteTransaction",
				[Parameter.EMV_REQUEST_ONLINE_RESPONSE_DATA] = "01",
				[Parameter.AuthorizationCode] = "110203040509",
				[Parameter.EMV_REQUEST_ISSUER_RESPONSE] = "3030",
			};
			return inputMap;
		}

		private static Dictionary<Parameter, string> getTransactionDataInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>();
			inputMap.Add(Parameter.Command, "EMVTransactionData");
			inputMap.Add(Parameter.EMVDATA_REQUEST_MAX_TRANS_AMOUNT, "00000000");
			inputMap.Add(Parameter.TerminalFloorLimit, "00000000");
			inputMap.Add(Parameter.EMV_REQUEST_ALLOW_CASH_AFTER_PIN, "00");
			inputMap.Add(Parameter.EMV_REQUEST_PARTIAL_ONLINE_DOL, "00");
			inputMap.Add(Parameter.IssuerScriptResults, "0000000000");
			inputMap.Add(Parameter.EMV_REQUEST_OPTIONAL_ISSUER_DATA, "0000000000");
			inputMap.Add(Parameter.IssuerAuthenticationData, "0000000000");
			if (devMgr.getType() == DeviceType.DEVICE_TYPE_MOBY45_BLE_USB_4_2 || devMgr.getType() == DeviceType.DEVICE_TYPE_MOBY45_USB || devMgr.getType() == DeviceType.DEVICE_TYPE_MOBY_WIFI)
			{
				inputMap.Add(Parameter.EMV_REQUEST_REVOCATION_LIST_SOURCE, "03");
				inputMap.Add(Parameter.EMV_REQUEST_REVOCATION_LIST_LOCATION, "00010001");
			}
			return inputMap;
		}

		public static void collectPaymentMethod_internal(uint created, uint amount)
		{
			Log("------------collectPaymentMethod");
			// While the USB start is under way, the check is repeated once a second by recursion
			// with the first call's timestamp, up to about 8 seconds. After that the payment is
			// sent anyway, and the reader answers it.
			if (startingUSB) {
				uint unixTimestampNow = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				uint unixTimestamp = (created <= 0) ? unixTimestampNow : created;

				if (unixTimestampNow - unixTimestamp < 8) {
					Log("------------collectPaymentMethod: startingUSB is true, waiting 1 second...");
					System.Threading.Thread.Sleep(1000);
					collectPaymentMethod_internal(unixTimestamp, amount);
					return;
				}
				Log("------------collectPaymentMethod: Timeout after 8 seconds, startingUSB still true");
			}
			// Amounts above int.MaxValue wrap to a negative number once cast.
			Dictionary<Parameter, string> inputMap = getStartTransactionInput(((int)amount));
			// Clears results left over from an earlier transaction that never reported.
			testEMVDevRespHandler.dataToSend.Clear();
			testEMVDevRespHandler.fastReturned = false;
			lastCommand = "EMVStartTransaction";
			devMgr.getTransactionManager().sendCommand(inputMap, testEMVDevRespHandler);
		}

		public static void collectPaymentMethod(uint created, uint amount, bool fastContactless)
		{
			Reader.fastContactless = fastContactless;
			// The created argument is ignored. Passing 0 makes the wait window start now.
			collectPaymentMethod_internal(0, amount);
		}

		public static void cancelCollectPaymentMethod(long cpmGen)
		{
			Log("------------cancelCollectPaymentMethod");
			// Only the payment that is still active is cancelled.
			if (cpmGen != Interlocked.Read(ref activeCpmGen)) return;
			// Cancels only while the start command is the last one sent. Once the chain has moved
			// on to later commands, cancelling does nothing.
			if (lastCommand == "EMVStartTransaction") {
				lastCommand = "cancelLastCommand";
				devMgr.getTransactionManager().cancelLastCommand();
			}
		}
		/// <summary>
		/// The reset's answer goes to onResponse only. Without a device manager this throws.
		/// </summary>
		public static void resetDevice(Action<string> onResponse)
		{
			devMgr.getConfigurationManager().resetDevice(new ResetDeviceResponseHandler { onResponseJson = onResponse });
		}
		
		/// <summary>
		/// The delegate is built from a native function pointer and called with an ANSI string. The
		/// caller must keep that function alive as long as it may be called.
		/// </summary>
		public static void setOnUsbConnectedWithDeviceInfoCB(IntPtr proc)
		{
			pOnUsbConnectedWithDeviceInfo = (RetVoidParamStr)Marshal.GetDelegateForFunctionPointer(proc, typeof(RetVoidParamStr));
		}

		public static void setOnGotCardDataCB(IntPtr proc)
		{
			pOnGotCardData = (RetVoidParamStr)Marshal.GetDelegateForFunctionPointer(proc, typeof(RetVoidParamStr));
		}

		public static void SetOnUsbConnectedWithDeviceInfo(rua_server.OnUsbConnectedDelegate callback)
		{
			pOnUsbConnectedWithDeviceInfo = new RetVoidParamStr(callback);
		}

		public static void SetOnGotCardData(rua_server.OnGotCardDataDelegate callback)
		{
			pOnGotCardData = new RetVoidParamStr(callback);
		}

		/// <summary>
		/// Ends a USB start with its one callback.
		/// </summary>
		private static void finishStart(string json)
		{
			pOnUsbConnectedWithDeviceInfo?.Invoke(json);
			startingUSB = false;
		}

		/// <summary>
		/// Takes "--provisioning=PATH" from the program's arguments: the JSON sent on each connect
		/// is then read from that file instead of the embedded resource. It touches no device.
		/// </summary>
		public static void ConfigureProvisioningFromArgs(string[] args)
		{
			foreach (string arg in args)
			{
				if (arg.StartsWith("--provisioning=")) provisioningPath = arg.Substring("--provisioning=".Length);
			}
		}

		// Session generations: each open runs under the generation current at its start, and a
		// bump makes an open still under way stale.
		public static int SessionGen
		{
			get { return Volatile.Read(ref sessionGen); }
		}

		public static int BumpSessionGen()
		{
			return Interlocked.Increment(ref sessionGen);
		}

		public static void ResetInitFastRetries()
		{
			initFastRetries = InitFastRetryBudget;
		}

		public static Device TakeSessionForTeardown()
		{
			return Interlocked.Exchange(ref session, null);
		}

		/// <summary>
		/// Disconnects dev, waiting at most TeardownTimeoutMs for the SDK's callback; without one
		/// onTeardownHung is told.
		/// </summary>
		public static void TeardownNativeSession(string reason, Device dev)
		{
			if (dev == null || devMgr == null) return;
			Log("------------TeardownNativeSession: " + reason);
			ManualResetEventSlim done = new ManualResetEventSlim(false);
			System.Threading.Tasks.Task.Run(() => devMgr.disconnectDevice(dev, () => done.Set(), () => done.Set()));
			if (!done.Wait(TeardownTimeoutMs)) onTeardownHung?.Invoke(reason, TeardownTimeoutMs);
		}

		/// <summary>
		/// Runs the named jobs in order on one worker thread.
		/// </summary>
		public static void PostSessionJob(string name, Action job)
		{
			Interlocked.Increment(ref sessionJobsPending);
			lock (sessionJobs)
			{
				if (sessionWorker == null)
				{
					sessionWorker = new Thread(runSessionJobs) { IsBackground = true, Name = "session jobs" };
					sessionWorker.Start();
				}
			}
			sessionJobs.Add(new KeyValuePair<string, Action>(name, job));
		}

		private static void runSessionJobs()
		{
			foreach (KeyValuePair<string, Action> job in sessionJobs.GetConsumingEnumerable())
			{
				try { job.Value(); }
				catch (Exception ex) { Log("------------session job " + job.Key + " failed: " + ex.Message); }
				Interlocked.Decrement(ref sessionJobsPending);
			}
		}

		// The Try* calls return false while the session queue is busy.
		public static bool TryStartUsb()
		{
			if (Volatile.Read(ref sessionJobsPending) > 0) return false;
			PostSessionJob("startUsb", startUsb);
			return true;
		}

		public static bool TryGetBatteryInfo()
		{
			if (Volatile.Read(ref sessionJobsPending) > 0) return false;
			PostSessionJob("getBatteryInfo", () => devMgr.getConfigurationManager().getBatteryInfo(new JsonResponseHandler { onJson = json => onBatteryJson?.Invoke(json) }));
			return true;
		}

		/// <summary>
		/// Kept, and applied now if a session is open and again on each connect.
		/// </summary>
		public static void setBeepConfig(bool disableReadMagneticCardBeep, bool disableRemoveCardBeep, bool disableEMVStartTransactionBeep)
		{
			beepConfig = new bool[] { disableReadMagneticCardBeep, disableRemoveCardBeep, disableEMVStartTransactionBeep };
			if (deviceInfoData != null) PostSessionJob("configureBeep", applyBeepConfig);
		}

		private static void applyBeepConfig()
		{
			bool[] beep = beepConfig;
			devMgr.getConfigurationManager().configureBeep(beep[0], beep[1], beep[2], new JsonResponseHandler { onJson = json => Log("------------configureBeep: " + json) });
		}

		// Payment generations: begin numbers a payment and makes it the active one until its final
		// answer.
		public static void beginCollectPaymentMethod()
		{
			Interlocked.Exchange(ref activeCpmGen, Interlocked.Increment(ref lastCpmGen));
		}

		public static long CurrentCpmGeneration()
		{
			return Interlocked.Read(ref lastCpmGen);
		}

		/// <summary>
		/// Stops a payment whose client has gone, and returns what was done, for the log.
		/// </summary>
		public static string abandonCollectPaymentMethod(long cpmGen)
		{
			long active = Interlocked.Read(ref activeCpmGen);
			if (active == 0) return "AlreadyFinished";
			if (active != cpmGen) return "StaleGeneration";
			string step = lastCommand;
			cancelCollectPaymentMethod(cpmGen);
			return step == "EMVStartTransaction" ? "CancelSent" : "ChainRunning(" + step + ")";
		}
	}
}

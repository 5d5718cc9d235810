using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using melmelor;
using Newtonsoft.Json;

namespace rua
{
	public delegate void RetVoidParamStr([In][MarshalAs(UnmanagedType.LPStr)] string str);

	public class Reader
	{
		public static DeviceManager devMgr = null;
		public static string lastCommand = "";
		public static Dictionary<string, string> deviceInfoData = null;
		public static bool startingUSB = false;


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
					// Only the first matching device found is initialised, and nothing is done
					// when none was found, so startingUSB stays true.
					devMgr.InitializeDevice(discoveredDevices[0], null, true, null);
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
				deviceInfoData = new Dictionary<string, string>();
				foreach (KeyValuePair<Parameter, object> kvp in responseMap)
				{
					// Each value goes through ToString(), so a null value in the response throws
					// here and startingUSB stays true.
					deviceInfoData.Add(kvp.Key.ToString(), kvp.Value.ToString());
				}

				string ts = JsonConvert.SerializeObject(deviceInfoData);
				if (pOnUsbConnectedWithDeviceInfo != null)
				{
					pOnUsbConnectedWithDeviceInfo(ts);
				}
				// This clears the flag only after the caller's callback returns, so
				// collectPaymentMethod keeps waiting until then.
				startingUSB = false;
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
				string provisionStr = readResource("rua.MobyEmvProvisioningConfig.json");
				lastCommand = "performJsonProvisioningString";
				devMgr.getConfigurationManager().performJsonProvisioningString(provisionStr, jsonProvisionHandler, null);
			}

			public void onDisconnected()
			{
				Log("------------onDisconnected");
				deviceInfoData = null;
				startingUSB = false;
			}

			public void onError(string str)
			{
				Log("------------onError: " + str);
				// Only a lost connection drops the cached device info. Other errors just allow
				// another start attempt.
				if (str.ToLower().Contains("connection lost")) {
					deviceInfoData = null;
				}
				startingUSB = false;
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
				// quotes around its braces turns it into a nested object, which only works while
				// RawTags is directly followed by ResponseData.
				payload = payload.Replace("\"RawTags\":\"{", "\"RawTags\":{").Replace("}\",\"ResponseData\"", "},\"ResponseData\"");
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

			public void onProgress(ProgressMessage progressMsg, string additionalMsg)
			{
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
				if (responseMap.ContainsKey(Parameter.MAGTEK_RESPONSE_STATUS) && responseMap.ContainsKey(Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL)) {
					string responseStatus = responseMap[Parameter.MAGTEK_RESPONSE_STATUS].ToString();
					string responseCmd = responseMap[Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL].ToString();
					// Each command's response is kept under its own name, so the final payload
					// holds every step of the transaction, and a repeated command overwrites its
					// earlier entry.
					dataToSend[responseCmd] = respMap;
	
					// An error at any step sends everything collected so far and clears it. No
					// stop command is sent after an error.
					if (responseStatus == "Error") {
						pOnGotCardData?.Invoke(dataToSendToStrAndClear());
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
							pOnGotCardData?.Invoke(dataToSendToStrAndClear());
						} else {
							// After a successful start, the cardholder-verify result picks the
							// next step: swipe stops at once, contactless completes, contact asks
							// for transaction data, and quick chip reports straight away.
							if (responseMap.ContainsKey(Parameter.EMVDATA_CARDHOLDER_VERIFY_METHOD_RESULT)) {
								switch(responseMap[Parameter.EMVDATA_CARDHOLDER_VERIFY_METHOD_RESULT].ToString()) {
									case "MAGNETIC_CARD_DATA":
										if (responseCmd == "EMVStartTransaction") {
											Dictionary<Parameter, string> inputMap = getStopTransactionInput();
											lastCommand = "EMVTransactionStop";
											devMgr.getTransactionManager().sendCommand(inputMap, this);
										}
										break;
									case "CONTACTLESS_ONLINE_DOL":
										if (responseCmd == "EMVStartTransaction") {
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
											pOnGotCardData?.Invoke(dataToSendToStrAndClear());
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
			public void onResponse(Dictionary<Parameter, object> responseMap)
			{
				if (responseMap.ContainsKey(Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL)) {
					Dictionary<string, string> respMap = new Dictionary<string, string>();
					foreach (KeyValuePair<Parameter, object> kvp in responseMap)
					{
						respMap.Add(kvp.Key.ToString(), kvp.Value.ToString());
					}
					Dictionary<string, Dictionary<string, string>> wrappedMap = new Dictionary<string, Dictionary<string, string>> {
						["ResetDevice"] = respMap
					};
					string ts = JsonConvert.SerializeObject(wrappedMap);
					pOnGotCardData?.Invoke(ts);
				}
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
			File.AppendAllText(logFilePath, now + " " + message + Environment.NewLine);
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
			// A device that has already reported its info is treated as started, so startUsb does
			// nothing until a disconnect clears it.
			if (deviceInfoData != null) {
				Log("------------startUsb: deviceInfoData != null, return");
				return;
			}
			if (startingUSB) {
				Log("------------startUsb: startingUSB is true, return");
				return;
			}
			startingUSB = true;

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
				[Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL] = "EMVStartTransaction",
				[Parameter.EMV_REQUEST_TRANSCTION_CURRENCY_CODE] = "0840",//USD 
				[Parameter.EMV_REQUEST_POS_ENTRYMODE] = "0020",
				[Parameter.EMV_REQUEST_AMOUNT_AUTHORIZED_NUMERIC] = emvAmount,
				[Parameter.EMV_REQUEST_TRANSACTION_CATEGORY_CODE] = "00",
				[Parameter.EMV_REQUEST_TRANSACTION_AMOUNT] = amount,
				[Parameter.EMV_REQUEST_CASH_BACK_AMOUNT] = "000000000000",
				[Parameter.EMV_REQUEST_GOODS_AND_SERVICES_AMOUNT] = "00000000",
				[Parameter.EMV_REQUEST_TRANSACTION_TYPE] = "02", // 00=purchase, 02=refund
				[Parameter.EMV_REQUEST_TRANSACTION_DATE] = date.ToString("yyMMdd"),
				[Parameter.EMVDATA_REQUEST_TERMINAL_COUNTRY_CODE] = "0840",//USA
				[Parameter.EMV_REQUEST_MANUAL_ENTRY_PAN] = "3132333435363738",//12345678 in hex
				[Parameter.EMV_REQUEST_TRANSACTION_TIME] = timeNow,
				[Parameter.EMVDATA_REQUEST_TERMINAL_CAP_PROFILE] = "6028C8",
				[Parameter.EMVDATA_REQUEST_APPSELECTION] = "600000A001",
				[Parameter.EMVDATA_REQUEST_ACCOUNT_TYPE] = "01",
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
			inputMap.Add(Parameter.EMVDATA_REQUEST_FLOOR_LIMIT, "00000000");
			inputMap.Add(Parameter.EMV_REQUEST_ALLOW_CASH_AFTER_PIN, "00");
			inputMap.Add(Parameter.EMV_REQUEST_PARTIAL_ONLINE_DOL, "00");
			inputMap.Add(Parameter.EMV_REQUEST_TRAN_STATUS_INFO, "52");
			inputMap.Add(Parameter.EMV_REQUEST_CONTACTLESS_TAGS_TO_POST_TO_TRANS_DATA, "FEFE640101");
			string jsonString = JsonConvert.SerializeObject(inputMap);
			return inputMap;
		}

		private static Dictionary<Parameter, string> getStopTransactionInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>{
				[Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL] = "EMVTransactionStop",
			};
			return inputMap;
		}

		private static Dictionary<Parameter, string> getCompleteTransactionInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>{
				[Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL] = "EMVCompleteTransaction",
				[Parameter.EMV_REQUEST_ONLINE_RESPONSE_DATA] = "01",
				[Parameter.EMV_REQUEST_AUTHORIZATION_CODE] = "110203040509",
				[Parameter.EMV_REQUEST_ISSUER_RESPONSE] = "3030",
			};
			return inputMap;
		}

		private static Dictionary<Parameter, string> getTransactionDataInput()
		{
			Dictionary<Parameter, string> inputMap = new Dictionary<Parameter, string>();
			inputMap.Add(Parameter.MAGTEK_REQUEST_DATA_AS_PER_MAGTEK_ICMP_PROTOCOL, "EMVTransactionData");
			inputMap.Add(Parameter.EMVDATA_REQUEST_MAX_TRANS_AMOUNT, "00000000");
			inputMap.Add(Parameter.EMVDATA_REQUEST_FLOOR_LIMIT, "00000000");
			inputMap.Add(Parameter.EMV_REQUEST_ALLOW_CASH_AFTER_PIN, "00");
			inputMap.Add(Parameter.EMV_REQUEST_PARTIAL_ONLINE_DOL, "00");
			inputMap.Add(Parameter.EMV_REQUEST_ISSUER_SCRIPT_RESULTS, "0000000000");
			inputMap.Add(Parameter.EMV_REQUEST_OPTIONAL_ISSUER_DATA, "0000000000");
			inputMap.Add(Parameter.EMV_REQUEST_ISSUER_AUTHENTICATION_DATA, "0000000000");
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
			// dropped without calling back.
			if (startingUSB) {
				uint unixTimestampNow = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				uint unixTimestamp = (created <= 0) ? unixTimestampNow : created;

				if (unixTimestampNow - unixTimestamp < 8) {
					Log("------------collectPaymentMethod: startingUSB is true, waiting 1 second...");
					System.Threading.Thread.Sleep(1000);
					collectPaymentMethod_internal(unixTimestamp, amount);
				} else {
					Log("------------collectPaymentMethod: Timeout after 8 seconds, startingUSB still true");
				}
				return;
			}
			// Amounts above int.MaxValue wrap to a negative number once cast.
			Dictionary<Parameter, string> inputMap = getStartTransactionInput(((int)amount));
			// Clears results left over from an earlier transaction that never reported.
			testEMVDevRespHandler.dataToSend.Clear();
			lastCommand = "EMVStartTransaction";
			devMgr.getTransactionManager().sendCommand(inputMap, testEMVDevRespHandler);
		}

		public static void collectPaymentMethod(uint created, uint amount)
		{
			// The created argument is ignored. Passing 0 makes the wait window start now.
			collectPaymentMethod_internal(0, amount);
		}

		public static void cancelCollectPaymentMethod()
		{
			Log("------------cancelCollectPaymentMethod");
			// Cancels only while the start command is the last one sent. Once the chain has moved
			// on to later commands, cancelling does nothing.
			if (lastCommand == "EMVStartTransaction") {
				lastCommand = "cancelLastCommand";
				devMgr.getTransactionManager().cancelLastCommand();
			}
		}
		public static void resetDevice()
		{
			devMgr.getConfigurationManager().resetDevice(resetDeviceResponseHandler);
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
	}
}

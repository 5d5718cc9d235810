using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static melmelor.DeviceManager;

namespace melmelor
{
    /// <summary>
    /// Base class for a card reader. It routes every driver call to the native library that matches
    /// the process bitness, and it turns native callbacks into events for the caller's handlers.
    /// </summary>
    public abstract class DeviceManager
    {

        protected KeyPadControl m_KeyPadControl;
        protected DisplayControl m_DisplayControl;
        /// <summary>
        /// Counts the progress handlers registered on this instance. The native layer is given a
        /// delegate only when this count is zero.
        /// </summary>
        private int progressHandlerCount = 0;
        /// <summary>
        /// Entry points in the 32-bit native library. The signatures must stay identical to
        /// RUANativeX64, because the wrappers below pick one class or the other at run time.
        /// </summary>
        class RUANativeX32
        {
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeSearchDevicesAll(DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeSearchDevices(IntPtr[] commTypesList, int commTypeSize, DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeActivateDevice(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeInitializeDevice(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeActivateDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeInitializeDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisconnectDevice(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisconnectDeviceWithError(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback, onErrorCallbackDel onErrorCallback);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryLevelWithChargingStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeRegisterProgressHandler(onProgressHandlerDel del1);
        }

        /// <summary>
        /// Entry points in the 64-bit native library. A process can only load a DLL of its own
        /// bitness, so this class is used only when Environment.Is64BitProcess is true.
        /// </summary>
        class RUANativeX64
        {
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeSearchDevicesAll(DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeSearchDevices(IntPtr[] commTypesList, int commTypeSize, DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeActivateDevice(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeInitializeDevice(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeActivateDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeInitializeDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisconnectDevice(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeDisconnectDeviceWithError(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback, onErrorCallbackDel onErrorCallback);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeGetBatteryLevelWithChargingStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern int nativeRegisterProgressHandler(onProgressHandlerDel del1);
        }

        /// <summary>
        /// Delegates marked UnmanagedFunctionPointer with StdCall are marshalled as native function
        /// pointers. Each one passed to the driver must stay referenced from managed code for as
        /// long as the driver may call it. Otherwise the garbage collector can collect it, and a
        /// later callback would jump into freed memory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DeviceDiscoveredCallbackDel(String deviceName, String deviceAddress, CommunicationType commType);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DiscCompleteCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onConnectedCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onDisConnectedCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onProgressCallbackDel(ProgressMessage progressMsg, String additionalMsg);
        /// <summary>
        /// The error message arrives as a raw pointer. It is forwarded unmarshalled, so any handler
        /// that reads it must do so before the callback returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onErrorCallbackDel(IntPtr msg);
        /// <summary>
        /// responseMap points to native data holding mapSize entries. Its layout is interpreted by
        /// the proxy that receives it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onResponseCallbackDel(IntPtr responseMap, int mapSize);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onDownloadCompleteCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onDownloadProgressCallbackDel(int current, int total);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onDownloadErrorCallbackDel(int error);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void onPairSucceededCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void onPairFailedCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void onLEDPairSequenceConfirmationCallbackDel(IntPtr sequencesString);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void onPairCancelledCallbackDel();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void onProgressHandlerDel(ProgressMessage msg, IntPtr additionalMsg);

        /// <summary>
        /// These are static, so they live beyond any single instance and stay reachable while a
        /// firmware download is running. Each InitializeDevice call replaces
        /// nativeDownloadCallbackStatic with the most recent download callback; each instance
        /// also keeps its own download callback in a field.
        /// </summary>
        protected static DownloadCallback nativeDownloadCallbackStatic;

        protected static onDownloadProgressCallbackDel onDownloadProgressCallbackDelStatic;
        protected static onDownloadErrorCallbackDel onDownloadErrorCallbackDelStatic;
        protected static onDownloadCompleteCallbackDel onDownloadCompleteCallbackDelStatic;

        /// <summary>
        /// These events are per instance. The proxy lists that feed them, further down, are static
        /// and shared by all instances.
        /// </summary>
        protected event onConnectedCallbackDel onConnectedCallbackEvent;
        protected event onDisConnectedCallbackDel onDisConnectedCallbackEvent;
        protected event onErrorCallbackDel onErrorCallbackEvent;
        protected event onProgressHandlerDel onProgressCallbackEvent;

        protected static int nativeSearchDevicesAll(DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1)
        {
            // The bitness check runs on every call, and nothing is cached. The same choice is
            // repeated in each wrapper below.
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeSearchDevicesAll(cbFunction, cbFunction1);
            }
            return RUANativeX32.nativeSearchDevicesAll(cbFunction, cbFunction1);
        }
        protected static int nativeSearchDevices(IntPtr[] commTypesList, int commTypeSize, DeviceDiscoveredCallbackDel cbFunction, DiscCompleteCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeSearchDevices(commTypesList, commTypeSize, cbFunction, cbFunction1);
            }
            return RUANativeX32.nativeSearchDevices(commTypesList, commTypeSize, cbFunction, cbFunction1);
        }

        protected static void nativeActivateDevice(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeActivateDevice(deviceName, deviceAddress, commType, onConnectedCallback, onErrorCallback);
            }
            else
            {
                RUANativeX32.nativeActivateDevice(deviceName, deviceAddress, commType, onConnectedCallback, onErrorCallback);
            }
        }

        protected static void nativeInitializeDevice(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeInitializeDevice(deviceName, deviceAddress, commType, jsonProvisioning, autoJsonProvisioning, onConnectedCallback, onErrorCallback, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
            else
            {
                RUANativeX32.nativeInitializeDevice(deviceName, deviceAddress, commType, jsonProvisioning, autoJsonProvisioning, onConnectedCallback, onErrorCallback, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
        }

        protected static void nativeActivateDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeActivateDeviceWithPairingListener(deviceName, deviceAddress, commType, onConnectedCallback, onErrorCallback, onPairSucceedCallback, onPairFailedCallback, onLEDPairSequenceConfirmationCallback, onPairCancelledCallback);
            }
            else
            {
                RUANativeX32.nativeActivateDeviceWithPairingListener(deviceName, deviceAddress, commType, onConnectedCallback, onErrorCallback, onPairSucceedCallback, onPairFailedCallback, onLEDPairSequenceConfirmationCallback, onPairCancelledCallback);
            }
        }

        protected static void nativeInitializeDeviceWithPairingListener(string deviceName, string deviceAddress, CommunicationType commType, string jsonProvisioning, bool autoJsonProvisioning, onConnectedCallbackDel onConnectedCallback, onErrorCallbackDel onErrorCallback, onPairSucceededCallbackDel onPairSucceedCallback, onPairFailedCallbackDel onPairFailedCallback, onLEDPairSequenceConfirmationCallbackDel onLEDPairSequenceConfirmationCallback, onPairCancelledCallbackDel onPairCancelledCallback, onDownloadProgressCallbackDel downloadProgressCBFunction, onDownloadErrorCallbackDel downloadErrorCBFunction, onDownloadCompleteCallbackDel downloadCompleteCBFunction)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeInitializeDeviceWithPairingListener(deviceName, deviceAddress, commType, jsonProvisioning, autoJsonProvisioning, onConnectedCallback, onErrorCallback, onPairSucceedCallback, onPairFailedCallback, onLEDPairSequenceConfirmationCallback, onPairCancelledCallback, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
            else
            {
                RUANativeX32.nativeInitializeDeviceWithPairingListener(deviceName, deviceAddress, commType, jsonProvisioning, autoJsonProvisioning, onConnectedCallback, onErrorCallback, onPairSucceedCallback, onPairFailedCallback, onLEDPairSequenceConfirmationCallback, onPairCancelledCallback, downloadProgressCBFunction, downloadErrorCBFunction, downloadCompleteCBFunction);
            }
        }

        protected static void nativeDisconnectDevice(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeDisconnectDevice(deviceName, deviceAddress, commType, onDisconnectedCallback);
            }
            else
            {
                RUANativeX32.nativeDisconnectDevice(deviceName, deviceAddress, commType, onDisconnectedCallback);
            }
        }

        protected static void nativeDisconnectDeviceWithError(string deviceName, string deviceAddress, CommunicationType commType, onDisConnectedCallbackDel onDisconnectedCallback, onErrorCallbackDel onErrorCallback)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeDisconnectDeviceWithError(deviceName, deviceAddress, commType, onDisconnectedCallback, onErrorCallback);
            }
            else
            {
                RUANativeX32.nativeDisconnectDeviceWithError(deviceName, deviceAddress, commType, onDisconnectedCallback, onErrorCallback);
            }
        }
        /// <summary>
        /// Results arrive through the two callbacks, not through a return value. The progress
        /// callback and the response callback come from the native side.
        /// </summary>
        protected static void nativeGetBatteryStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetBatteryStatus(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetBatteryStatus(cbFunction, cbFunction1);
            }
        }
        protected static void nativeGetBatteryLevelWithChargingStatus(onProgressCallbackDel cbFunction, onResponseCallbackDel cbFunction1)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetBatteryLevelWithChargingStatus(cbFunction, cbFunction1);
            }
            else
            {
                RUANativeX32.nativeGetBatteryLevelWithChargingStatus(cbFunction, cbFunction1);
            }
        }
        protected static int nativeRegisterProgressHandler(onProgressHandlerDel del1)
        {
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeRegisterProgressHandler(del1);
            }
            return RUANativeX32.nativeRegisterProgressHandler(del1);
        }

        /// <summary>
        /// Returns at once. The native query runs on a thread-pool task, so devResp may be called
        /// on a thread other than the caller's. The proxy from Attach is captured by the lambda,
        /// which keeps its delegates referenced until the task completes.
        /// </summary>
        public void getBatteryStatus(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() => nativeGetBatteryStatus(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }
        public void getBatteryLevelWithChargingStatus(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            Task.Run(() => nativeGetBatteryLevelWithChargingStatus(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel));
        }

        /// <summary>
        /// Searches every communication type. Discovered devices and completion are reported
        /// through searchListener on a background thread, and the native return value is discarded.
        /// </summary>
        public void searchDevices(SearchListener searchListener)
        {
            var cbObj = nativeSearchListener.Attach(searchListener);
            Task.Run(() => nativeSearchDevicesAll(cbObj.delDeviceDiscovered, cbObj.delDiscComplete));
        }
        /// <summary>
        /// An empty commTypes list produces a zero-length array with size 0. What the driver does
        /// in that case is decided on the native side.
        /// </summary>
        public void searchDevices(List<CommunicationType> commTypes, SearchListener searchListener)
        {
            var cbObj = nativeSearchListener.Attach(searchListener);
            IntPtr[] commTypesList = new IntPtr[commTypes.Count];
            int index = 0;
            foreach (CommunicationType element in commTypes)
            {
                // Each enum value is passed to the driver as its integer value packed into a
                // pointer-sized slot, not as a pointer. For example, a type with value 2 is sent
                // as IntPtr 2.
                commTypesList[index] = (IntPtr)(int)element;
                index++;
            }
            Task.Run(() => nativeSearchDevices(commTypesList, commTypes.Count, cbObj.delDeviceDiscovered, cbObj.delDiscComplete));
        }

        public void InitializeDevice(Device device, PairingListener pairingListener, string jsonProvisioningData, bool autoJsonProvisioning, IDownloadCallback downloadCB = null)
        {
            // When provisioning data is given, getConfigurationManager must return a TaltanorReader.
            // If it does not, the `as` cast yields null and the call throws NullReferenceException
            // before anything is sent to the driver.
            if (jsonProvisioningData != null)
            {
                (getConfigurationManager() as TaltanorReader).setExpectedDOL(jsonProvisioningData);
            }

            // These delegates are stored in fields rather than locals so that they stay reachable
            // after this method returns. The driver calls them later, from the background task.
            del1 = new onConnectedCallbackDel(setDeviceStatusConnected);
            del2 = new onErrorCallbackDel(setDeviceStatusError);
            // The download callback is created even when downloadCB is null, so the driver always
            // receives non-null download delegates.
            var downloadCallback = new DownloadCallback(downloadCB, false);
            nativeDownloadCallbackStatic = downloadCallback;
            this.downloadCallbackRef = downloadCallback;

            // With a listener, the pairing-aware native entry point is used, and its four pairing
            // delegates are also pinned in fields. Without one, the plain entry point is called,
            // and del3 to del6 keep any values left from an earlier call.
            if (pairingListener != null)
            {
                cbObj = new NativePairingListener(pairingListener);
                del3 = new onPairSucceededCallbackDel(cbObj.onNativePairSucceeded);
                del4 = new onPairFailedCallbackDel(cbObj.onNativePairFailed);
                del5 = new onLEDPairSequenceConfirmationCallbackDel(cbObj.onNativeLEDPairSequenceConfirmation);
                del6 = new onPairCancelledCallbackDel(cbObj.onNativePairCancelled);
                // Device accessors are evaluated inside the task, not before it starts. The device
                // object must therefore stay valid until the task runs.
                Task.Run(() => nativeInitializeDeviceWithPairingListener(device.getDeviceName(), device.getDeviceAddress(), device.getCommunicationType(), jsonProvisioningData, autoJsonProvisioning, del1, del2, del3, del4, del5, del6, downloadCallback.onDownloadProgressCallbackDel, downloadCallback.onDownloadErrorCallbackDel, downloadCallback.onDownloadCompleteCallbackDel));
            }
            else
            {
                Task.Run(() => nativeInitializeDevice(device.getDeviceName(), device.getDeviceAddress(), device.getCommunicationType(), jsonProvisioningData, autoJsonProvisioning, del1, del2, downloadCallback.onDownloadProgressCallbackDel, downloadCallback.onDownloadErrorCallbackDel, downloadCallback.onDownloadCompleteCallbackDel));
            }
        }

        [Obsolete("Use InitializeDevice() with JSON provisioning data instead")]
        public void InitializeDevice(Device device)
        {
            // Forwards with no provisioning data, so the TaltanorReader setup step is skipped.
            InitializeDevice(device, null, null, false, null);
        }
        public void InitializeDevice(Device device, string jsonProvisioningData, bool autoJsonProvisioning, IDownloadCallback downloadCB = null)
        {
            InitializeDevice(device, null, jsonProvisioningData, autoJsonProvisioning, downloadCB);
        }

        [Obsolete("Use InitializeDeviceWithPairingListener() with JSON provisioning data instead")]
        public void InitializeDeviceWithPairingListener(Device device, PairingListener pairingListener)
        {
            InitializeDevice(device, pairingListener, null, false, null);
        }
        public void InitializeDeviceWithPairingListener(Device device, PairingListener pairingListener, string jsonProvisioningData, bool autoJsonProvisioning, IDownloadCallback downloadCB = null)
        {
            InitializeDevice(device, pairingListener, jsonProvisioningData, autoJsonProvisioning, downloadCB);
        }

        /// <summary>
        /// Unlike the other operations, this calls the driver synchronously on the caller's thread.
        /// Both callbacks may run before this method returns.
        /// </summary>
        public void disconnectDevice(Device device, Action onDisconnected = null, Action onError = null)
        {
            // The disconnect callback updates status first, which also raises the disconnected
            // event. It calls the caller's action only after that.
            del7 = new onDisConnectedCallbackDel(delegate()
            {
                setDeviceStatusDisconnected();
                if (onDisconnected != null)
                {
                    onDisconnected();
                }
            });

            // The native message pointer is ignored here. onError receives no details of the
            // failure.
            delOnError = new onErrorCallbackDel(delegate (IntPtr msg)
            {
                if (onError != null)
                {
                    onError();
                }
            });
            nativeDisconnectDeviceWithError(device.getDeviceName(), device.getDeviceAddress(), device.getCommunicationType(), del7, delOnError);
        }
        /// <summary>
        /// These fields exist only to keep the delegates handed to the driver reachable. The error
        /// and disconnect paths below clear them.
        /// </summary>
        private onConnectedCallbackDel del1;
        private onErrorCallbackDel del2;
        private NativePairingListener cbObj;
        private onPairSucceededCallbackDel del3;
        private onPairFailedCallbackDel del4;
        private onLEDPairSequenceConfirmationCallbackDel del5;
        private onPairCancelledCallbackDel del6;
        private onDisConnectedCallbackDel del7;
        private onErrorCallbackDel delOnError;
        private DownloadCallback downloadCallbackRef;
        private void setDeviceStatusConnected()
        {
            this.onConnectedCallbackEvent?.Invoke();
        }

        /// <summary>
        /// Handlers are raised before the delegate fields are cleared. Clearing the delegates
        /// allows them to be collected, so no further native callback may arrive for this session
        /// afterwards.
        /// </summary>
        private void setDeviceStatusError(IntPtr msg)
        {
            this.onErrorCallbackEvent?.Invoke(msg);
            this.del1 = null;
            this.del2 = null;
            this.cbObj = null;
            this.del3 = null;
            this.del4 = null;
            this.del5 = null;
            this.del6 = null;
            this.del7 = null;
            this.delOnError = null;
        }

        /// <summary>
        /// Like the error path, this raises the event and then drops all stored delegates,
        /// including del7, which is the delegate currently running.
        /// </summary>
        private void setDeviceStatusDisconnected()
        {
            this.onDisConnectedCallbackEvent?.Invoke();
            this.del1 = null;
            this.del2 = null;
            this.cbObj = null;
            this.del3 = null;
            this.del4 = null;
            this.del5 = null;
            this.del6 = null;
            this.del7 = null;
            this.delOnError = null;
        }

        public abstract ConfigurationManager getConfigurationManager();

        public abstract TransactionManager getTransactionManager();

        public abstract DeviceType? getType();

        public abstract void enableFirmwareUpdateMode(DeviceResponseHandler devResp);

        public abstract void UpdateFirmware(string path, IDownloadCallback downloadCB, bool bSmartUpdate, ReaderVersionInfo readerInfo, bool bRepackageOnly);

        public abstract void cancelFirmwareUpdate();

        public abstract DeviceStatus? isReady();

        public abstract KeyPadControl getKeyPadControl();

        public abstract DisplayControl getDisplayControl();

        /// <summary>
        /// These lists are static. Handlers registered on any instance appear in them, and
        /// getNativeDevicestatusHandlerList returns the live list itself, not a copy.
        /// </summary>
        private static List<nativeDeviceStatusHandler> registeredNativeCallbackHandlers = new List<nativeDeviceStatusHandler>();
        private static List<nativeProgressHandler> registeredProgressHandlers = new List<nativeProgressHandler>();
        private static onProgressHandlerDel nativeProgressDelegate;
        public static List<nativeDeviceStatusHandler> getNativeDevicestatusHandlerList()
        {
            return registeredNativeCallbackHandlers;
        }

        /// <summary>
        /// The proxy is kept in the static list so that its delegates stay reachable, and so that
        /// unRegister can find the same delegate instances to remove from the events.
        /// </summary>
        public void registerDeviceStatusHandler(DeviceStatusHandler deviceStatusHandler)
        {
            var proxy = new nativeDeviceStatusHandler(deviceStatusHandler);
            this.onDisConnectedCallbackEvent += proxy.del1;
            this.onConnectedCallbackEvent += proxy.del2;
            this.onErrorCallbackEvent += proxy.del3;

            registeredNativeCallbackHandlers.Add(proxy);
        }

        /// <summary>
        /// Matches with Equals on the wrapped handler and removes only the first match. Removing
        /// inside foreach is allowed here only because the method returns immediately afterwards,
        /// before the enumerator advances. An unknown handler is ignored.
        /// </summary>
        public void unRegisterDeviceStatusHandler(DeviceStatusHandler deviceStatusHandler)
        {
            foreach (nativeDeviceStatusHandler element in registeredNativeCallbackHandlers)
            {
                if (element.getDevStatHandlerObject().Equals(deviceStatusHandler))
                {
                    this.onDisConnectedCallbackEvent -= element.del1;
                    this.onConnectedCallbackEvent -= element.del2;
                    this.onErrorCallbackEvent -= element.del3;
                    registeredNativeCallbackHandlers.Remove(element);
                    return;
                }
            }
        }

        /// <summary>
        /// The native layer receives a delegate only once: the first time the count is zero. Only
        /// the first registration's proxy delegate is handed to the driver. Later registrations are
        /// added to the managed event and the static list only.
        /// </summary>
        public void registerProgressHandler(ProgressHandler progressHandler)
        {
            var proxy = new nativeProgressHandler(progressHandler);
            this.onProgressCallbackEvent += proxy.del1;
            registeredProgressHandlers.Add(proxy);
            if (progressHandlerCount == 0)
            {
                nativeProgressDelegate = proxy.del1;
                nativeRegisterProgressHandler(proxy.del1);
            }
            progressHandlerCount++;
        }

        /// <summary>
        /// This lowers the count and removes the proxy from the event and the list, but it never
        /// calls the native layer. If the count returns to zero, the next registerProgressHandler
        /// call passes a new delegate to the driver.
        /// </summary>
        public void unRegisterProgressHandler(ProgressHandler progressHandler)
        {
            foreach (nativeProgressHandler element in registeredProgressHandlers)
            {
                if (element.getProgressHandlerObject().Equals(progressHandler))
                {
                    this.onProgressCallbackEvent -= element.del1;
                    registeredProgressHandlers.Remove(element);
                    progressHandlerCount--;
                    return;
                }
            }
        }
    }
};

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace melmelor
{
    /// <summary>
    /// <para> This is <see cref="TaltanorReader"/> class, that provides the functions particular to the reader.</para>
    /// </summary>
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        /// <summary>
        /// <para>This method gets the system counter info from the reader device in asynchronous manner.</para>
        /// </summary>
        public Task<Dictionary<Parameter, Object>> GetSystemCounterAsync()
        {
            // Declared as null first so the response delegate can close over it before the source
            // exists. The source needs the delegate tuple as its state.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            // The awaitable form has no progress channel, so progress messages are accepted and
            // dropped. Passing a no-op delegate means the native layer always has a target to
            // call.
            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            // The response delegate captures the variable tcs, not its value. It is assigned below
            // before the native call is started, so the delegate sees the real source by the time
            // a response arrives.
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                // This runs on whatever thread the native layer raises the response on. Awaiting
                // code resumes from here unless its context moves it elsewhere.
                tcs.SetResult(toParameterMap(resp, size));
            };
            // Both delegates travel together as one state object. The same tuple is handed to the
            // worker and kept as the AsyncState of the returned task, so the delegates stay
            // reachable from that task while native code may still call them.
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            // The tuple becomes tcs.Task.AsyncState. The result type is the parsed key/value map
            // produced by toParameterMap.
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            // The native call runs on a pool thread, so the caller gets the task back at once. The
            // task completes only when the native layer invokes the response delegate.
            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                // The delegates are read from the state object, not the captured locals, so the
                // worker uses exactly the pair stored on the task.
                nativeGetSystemCounter(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            // The returned task is driven by the response callback, not by the worker task started
            // above.
            return tcs.Task;
        }

        /// <summary>
        /// <para>This method triggers the reading of the mifare ultralight tags in the field and returns the result in the form of response.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while reading the tag.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the tag response.</param>
        protected static void nativeReadMifareUltralight(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // The native binding is chosen by process bitness because a native library can only be
            // loaded into a process of the same bitness. The 64-bit and 32-bit bindings expose the
            // same entry points and arguments.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadMifareUltralight(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeReadMifareUltralight(cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method triggers the mifare ultralight tags in the field and returns the result in the form of response.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void readMifareUltralight(DeviceResponseHandler devResp)
        {
            // The handler is wrapped before the work is queued, so the proxy's delegates exist
            // before the native call can raise any progress or response.
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            // Fire-and-forget: this returns immediately, and results reach devResp only through
            // its Progress and Response handlers on a non-caller thread.
            Task.Run(() =>
            {
                nativeReadMifareUltralight(eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the mifare ultralight reading and returns a task that completes with the result.</para>
        /// </summary>
        public Task<Dictionary<Parameter, Object>> ReadMifareUltralightAsync()
        {
            // Same pattern as the other awaitable queries. tcs is null until assigned below, and
            // the response delegate completes it with the parsed map.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            // Completes the task with the tag data converted by toParameterMap.
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            // The read runs on a pool thread so the caller is not blocked while the reader waits
            // for a tag.
            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                nativeReadMifareUltralight(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method controls the LED response of the reader device.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while controlling the LED..</param>
        /// <param name="cbResponse">The event handler that helps to exchange the LED control response.</param>
        protected static void nativeLedControl(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // Picks the native binding that matches process bitness; the four LED modes are passed
            // through unchanged in the order blue, yellow, green, red.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeLedControl(blue, yellow, green, red, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeLedControl(blue, yellow, green, red, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method controls the LED light of the reader device.</para>
        /// <list type="bullet">
        /// <item><description>This method support only the DIRECT and BLINK modes. For other modes like BLINK_WITH_INDICATION and TRANSACTION modes it returns an error response.</description></item>
        /// <item><description>For stopping the LED blink one needs to setup the blue, yellow, green and red parameters with the BLINK_MODE_OFF value.</description></item>
        /// </list>
        /// <para>In any other mode it returns the error response with the error code and error message.</para>
        /// </summary>
        /// <param name="blue">Specifies which mode should the Blue LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="yellow">Specifies which mode should the Yellow LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="green">Specifies which mode should the Green LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="red">Specifies which mode should the Red LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void ledControl(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red, DeviceResponseHandler devResp)
        {
            // The proxy is attached before queuing so LED control responses have a handler from
            // the first callback.
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                // The LED modes are captured by the closure, so the values at call time are the
                // ones sent.
                nativeLedControl(blue, yellow, green, red, eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }


        /// <summary>
        /// <para>This method triggers the LED control asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        /// <param name="blue">Specifies which mode should the Blue LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="yellow">Specifies which mode should the Yellow LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="green">Specifies which mode should the Green LED be set to. Refer: <see cref="LEDMode"/></param>
        /// <param name="red">Specifies which mode should the Red LED be set to. Refer: <see cref="LEDMode"/></param>
        public Task<Dictionary<Parameter, Object>> LedControlAsync(LEDMode blue, LEDMode yellow, LEDMode green, LEDMode red)
        {
            // Same awaitable pattern as the other methods. The mode arguments are captured by the
            // worker closure, not stored in the state tuple.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                // Modes come from the method arguments, while the callbacks come from the state
                // tuple.
                nativeLedControl(blue, yellow, green, red, delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para> This method gets the battery level, state of charge and status about power saving modes.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while retrieving the Battery Level.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the Battery Level response.</param>
        protected static void nativeGetBatteryInfo(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // Binding chosen by process bitness, as for every native entry point in this class.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetBatteryInfo(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeGetBatteryInfo(cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method gets the battery level, state of charge and status about power saving modes.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void getBatteryInfo(DeviceResponseHandler devResp)
        {
            // Attach before queuing so the battery response always has a handler to reach.
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeGetBatteryInfo(eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method gets the battery level, state of charge and status about power saving modes.</para>
        /// </summary>
        public Task<Dictionary<Parameter, Object>> GetBatteryInfoAsync()
        {
            // Awaitable form of getBatteryInfo. Progress messages are discarded and only the final
            // response map completes the task.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                nativeGetBatteryInfo(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method enables the MFi mode of the reader device.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while enabling the iAP mode.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the iAP enabling response.</param>
        protected static void nativeEnableiAP(Boolean enable, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // The enable flag is forwarded as is to the bitness-matching native binding.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnableiAP(enable, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeEnableiAP(enable, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method configures the reader device in iAP(MFi mode) mode, in which interaction with a MFi device is possible.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void enableiAP(Boolean enable, DeviceResponseHandler devResp)
        {
            // The enable flag is captured by the closure along with the proxy's delegates.
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeEnableiAP(enable, eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        /// <param name="enable">Enable(true) or disable(false) iAP(MFi) mode.</param>
        /// <returns>No payload response</returns>
        public Task<Dictionary<Parameter, Object>> EnableiAPAsync(Boolean enable)
        {
            // Per the documented return, a successful call can complete with a map that has no
            // payload entries, so callers should not expect particular keys.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                // enable is taken from the method argument; only the callbacks travel through the
                // state tuple.
                nativeEnableiAP(enable, delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method resets the iAP(MFi mode) status.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while resetting the iAP status.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the iAP reset response.</param>
        protected static void nativeResetiAPStatus(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // Binding chosen by process bitness.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeResetiAPStatus(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeResetiAPStatus(cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method resets the iAP(MFi) mode status.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void resetiAPStatus(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeResetiAPStatus(eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        /// <returns>No payload response</returns>
        public Task<Dictionary<Parameter, Object>> ResetiAPStatusAsync()
        {
            // May complete with a map carrying no payload, as documented for this call.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                nativeResetiAPStatus(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method gets the MFi mode status into the response - iAPStatus field of the response message.</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while retrieving the iAP status.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the iAP status response.</param>
        protected static void nativeGetiAPStatus(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // Binding chosen by process bitness.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetiAPStatus(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeGetiAPStatus(cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method retrieves the iAP(MFi) mode status.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void getiAPStatus(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeGetiAPStatus(eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        public Task<Dictionary<Parameter, Object>> GetiAPStatusAsync()
        {
            // Awaitable form of getiAPStatus. The status arrives as one entry of the parsed
            // response map.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                nativeGetiAPStatus(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method retrieves the device properties, which includes details about the following:</para>
        /// <para>ModelName</para>
        /// <para>FirmwareVersion</para>
        /// <para>SerialNumber</para>
        /// <para>DeviceMAC Address</para>
        /// <para>iAPStatus</para>
        /// <para>BatteryLevel</para>
        /// <para>StateOfCharge</para>
        /// </summary>
        /// <param name="cbProgress">The event handler that helps to exchange the progess messages while retrieving the device information.</param>
        /// <param name="cbResponse">The event handler that helps to exchange the device info response.</param>
        protected static void nativeReadDeviceInfo(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // Binding chosen by process bitness.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadDeviceInfo(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeReadDeviceInfo(cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// <para>This method reads the device information.</para>
        /// </summary>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void readDeviceInfo(DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeReadDeviceInfo(eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        public Task<Dictionary<Parameter, Object>> ReadDeviceInfoAsync()
        {
            // Awaitable form of readDeviceInfo. Each reported property becomes a separate key in
            // the map, so absent properties are simply missing keys.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                nativeReadDeviceInfo(delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        /// <summary>
        /// <para>This method returns the Supported Device for OpenContactless file with File ID mentioned in DOL Id.</para>
        /// </summary>
        /// <param name="dolId">dolId specifies the file id <see cref="DOLId"/> for which the data has to be retrieved.</param>
        /// <param name="cbProgress">cbProgress The event handler that helps to exchange the progess messages.</param>
        /// <param name="cbResponse">cbResponse The event handler that will provide the response as requested.</param>
        protected static void nativeRetrievePINPadDOLData(DOLId dolId, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            // The DOL id is forwarded unchanged to the bitness-matching binding.
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeRetrievePINPadDOLData(dolId, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeRetrievePINPadDOLData(dolId, cbProgress, cbResponse);
            }
        }


        /// <summary>
        /// <para>This method returns the Supported Device for OpenContactless file with File ID mentioned in DOL Id.</para>
        /// </summary>
        /// <param name="dolId">It specifies the file id <see cref="DOLId"/> for which the data has to be retrieved.</param>
        /// <param name="devResp">Specifies the instance of <see cref="DeviceResponseHandler"/> class with the Progress and Response event handler methods.</param>
        public void retrievePINPadDOLData(DOLId dolId, DeviceResponseHandler devResp)
        {
            nativeDeviceResponseHandler eventProxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeRetrievePINPadDOLData(dolId, eventProxy.onProgressCallbackDel, eventProxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// <para>This method triggers the asynchronous operation and returns a task that completes with the result.</para>
        /// </summary>
        /// <param name="dolId">It specifies the file id <see cref="DOLId"/> for which the data has to be retrieved.</param>
        /// <returns>Data in the file in the form of Response Map</returns>
        public Task<Dictionary<Parameter, Object>> RetrievePINPadDOLDataAsync(DOLId dolId)
        {
            // The file contents come back through the same key/value map as every other query.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;

            DeviceManager.onProgressCallbackDel progressDelegate = delegate (ProgressMessage progressMessage, String additionalMsg) { };
            DeviceManager.onResponseCallbackDel respDelegate = delegate (IntPtr resp, int size)
            {
                tcs.SetResult(toParameterMap(resp, size));
            };
            Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> args = new Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>(progressDelegate, respDelegate);
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(args, TaskCreationOptions.AttachedToParent);

            Task.Factory.StartNew((Object asyncState) =>
            {
                Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel> delegates = asyncState as Tuple<DeviceManager.onProgressCallbackDel, DeviceManager.onResponseCallbackDel>;
                // dolId is captured from the method argument.
                nativeRetrievePINPadDOLData(dolId, delegates.Item1, delegates.Item2);
            }, args).ContinueWith((Task task) =>
            {
                Object asyncStatedelegates = task.AsyncState;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });

            return tcs.Task;
        }

        public MyLogger LogUtils = new MyLogger();


        /// <summary>
        /// <para>This method converts the ResponseMap information to Dictionary.</para>
        /// </summary>
        /// <param name="responseMap">The ResponseMap buffer set by the native in the position IntPtr</param>
        /// <param name="data_size">Size of the ResponseMap buffer.</param>
        /// <returns>A Dictionary of RUAParameter/Value</returns>
        public Dictionary<Parameter, Object> toParameterMap(IntPtr responseMap, int data_size)
        {
            // Keys are unique in the result. The first occurrence of a plain key wins, as handled
            // in the final branch.
            Dictionary<Parameter, Object> dictionary = new Dictionary<Parameter, Object>();
            // data_size counts pointers, not bytes. The native buffer is a flat array of string
            // pointers laid out key, value, key, value.
            IntPtr[] ptrs = new IntPtr[data_size];
            // Copies the pointer array out of native memory before any string is read, so the loop
            // only walks managed data.
            Marshal.Copy(responseMap, ptrs, 0, data_size);

            // Steps two at a time, one key and one value per step. For example, data_size 6 yields
            // three pairs taken from indices 0/1, 2/3 and 4/5.
            for (int i = 0; i < data_size; i += 2)
            {
                // Each key pointer is read as an ANSI string and mapped to a Parameter by its
                // name.
                Parameter key = RUAParameter.getParameterFromString(Marshal.PtrToStringAnsi(ptrs[i]));
                String element = Marshal.PtrToStringAnsi(ptrs[i + 1]);
                // A few keys carry structured text that is turned into typed objects; every other
                // value stays a string.
                if (key == Parameter.ListOfApplicationIdentifiers)
                {
                    List<ApplicationIdentifier> appList = new List<ApplicationIdentifier>();

                    // Applications are separated by ';' and empty segments are skipped. For
                    // example, "a,b,c;;d,e,f;" gives two entries.
                    foreach (String oneApp in element.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each application needs at least three comma-separated fields; only the
                        // first three are used.
                        String[] id = oneApp.Split(new[] { ',' });
                        ApplicationIdentifier a = new ApplicationIdentifier(id[0], id[1], id[2]);
                        appList.Add(a);
                    }
                    // Stored as a List of ApplicationIdentifier rather than the raw string.
                    dictionary.Add(key, appList);
                }
                else if (key == Parameter.ReaderVersionInfo)
                {
                    // The value is JSON text parsed into a ReaderVersionInfo object.
                    ReaderVersionInfo ab = ReaderVersionInfo.getreaderVersionInfoFrmJson(element);
                    dictionary.Add(key, ab);
                }
                else if (key == Parameter.ReaderVersionInfoExt)
                {
                    ReaderVersionInfoExt readerVersionInfoExt = ReaderVersionInfoExt.getreaderVersionInfoFrmJson(element);
                    dictionary.Add(key, readerVersionInfoExt);
                }
                else if (key == Parameter.KeyMappingInfo)
                {
                    // The value is JSON text parsed into a Key object holding the key mapping.
                    Key keyMapInfo = Key.getKeyMapInfoFrmJson(element);
                    dictionary.Add(key, keyMapInfo);
                }
                else if (key == Parameter.IsDeviceCharging)
                {
                    // Convert.ToBoolean on a string accepts "True" or "False" in any letter case
                    // and throws FormatException for other text.
                    dictionary.Add(key, Convert.ToBoolean(element));
                }
                else if (key == Parameter.CardInsertionStatus)
                {
                    // Defaults to Unknown, so any text other than the two exact, case-sensitive
                    // matches below is reported as Unknown.
                    CardInsertionStatus card = CardInsertionStatus.Unknown;
                    if (element == "CardFullyInserted")
                    {
                        card = CardInsertionStatus.CardFullyInserted;
                    }
                    else if (element == "CardFullyRemoved")
                    {
                        card = CardInsertionStatus.CardFullyRemoved;
                    }
                    dictionary.Add(key, card);
                }
                else if (key == Parameter.VASData)
                {
                    // The value is JSON text parsed into a VasData object.
                    VasData db = VasData.getVasDataFrmJson(element);
                    dictionary.Add(key, db);

                }
                else
                {
                    // Only this generic branch tolerates a repeated key. A duplicate is dropped
                    // and the first value is kept, while a repeated special key above throws from
                    // Dictionary.Add.
                    try
                    {
                        dictionary.Add(key, element);
                    }
                    catch (System.ArgumentException)
                    {
                        // Do Nothing
                    }
                }
            }
            // An empty map is returned when data_size is zero.
            return dictionary;
        }
    }
}

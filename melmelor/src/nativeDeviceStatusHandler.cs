/*
 * Turns native connection callbacks into calls on a DeviceStatusHandler. The constructor binds the
 * three delegate fields to methods that forward connected, disconnected and error events. Before
 * an error is forwarded, its text is converted from an ANSI pointer.
 */
using System;
using System.Runtime.InteropServices;
using static melmelor.MelmeLor;

namespace melmelor
{
    /// <summary>
    /// Implementation of the nativeDeviceStatusHandler interface from native C# to Native C++
    /// </summary>
    public class nativeDeviceStatusHandler
    {
        private DeviceStatusHandler statusHandler;
        /// <summary>
        /// Stored as fields so the delegates live as long as this object.
        /// </summary>
        public DeviceManager.onDisConnectedCallbackDel del1;
        public DeviceManager.onConnectedCallbackDel del2;
        public DeviceManager.onErrorCallbackDel del3;

        public nativeDeviceStatusHandler(DeviceStatusHandler devStatHandler)
        {
            //INIT
            statusHandler = devStatHandler;
            del1 = onNativeDisconnected;
            del2 = onNativeConnected;
            del3 = onNativeError;
        }

        public void onNativeConnected()
        {
            statusHandler.onConnected();
        }

        public void onNativeDisconnected()
        {
            statusHandler.onDisconnected();
        }

        public void onNativeError(IntPtr msg)
        {
            // A zero pointer gives a null error message.
            String error = Marshal.PtrToStringAnsi(msg);
            statusHandler.onError(error);
        }

        public DeviceStatusHandler getDevStatHandlerObject()
        {
            return statusHandler;
        }
    }
}

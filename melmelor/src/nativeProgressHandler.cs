/*
 * Bridges native progress callbacks to a managed ProgressHandler. del1 is built once in the
 * constructor and kept in a field for this object's lifetime. It wraps onNativeProgress, which
 * copies the ANSI message pointer into a string, or null for a zero pointer, and passes it on.
 */
namespace melmelor
{
    using System;

    public class nativeProgressHandler
    {
        private ProgressHandler progressHandler;

        public DeviceManager.onProgressHandlerDel del1;

        public nativeProgressHandler(ProgressHandler progressHandler)
        {
            this.progressHandler = progressHandler;
            del1 = new DeviceManager.onProgressHandlerDel(onNativeProgress);
        }

        public void onNativeProgress(ProgressMessage msg, IntPtr additonalMsg)
        {
            string str = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(additonalMsg);
            progressHandler.onProgress(msg, str);
        }

        public ProgressHandler getProgressHandlerObject()
        {
            return progressHandler;
        }
    }
}

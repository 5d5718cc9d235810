/*
 * Receives log messages from native code as pairs of ANSI string pointers, turns them into managed
 * strings and hands them to the LoggerInterface given at construction, split into debug, info and
 * error levels. The three delegate fields are the callbacks handed out. Because they are held as
 * fields, they stay alive as long as this object does.
 */
using System;
using System.Runtime.InteropServices;
using static melmelor.MelmeLor;

namespace melmelor
{
    /// <summary>
    /// Implementation of the LoggerInterface from C# side which is passed to the 
    /// native library
    /// </summary>
    public class  NativeLoggerInterface 
    {
        private LoggerInterface loggerInterface;
        public DebugLogMessageHandlerDel del1;
        public InfoLogMessageHandlerDel del2;
        public ErrorLogMessageHandlerDel del3;
        public NativeLoggerInterface(LoggerInterface loggerInterface)
        {
            //INIT
            this.loggerInterface = loggerInterface;
            del1 = onNativeDebugLogMessageCalled;
            del2 = onNativeInfoLogMessageCalled;
            del3 = onNativeErrorLogMessageCalled;
        }
        public void onNativeDebugLogMessageCalled(IntPtr tag, IntPtr msg)
        {
            // PtrToStringAnsi reads up to the first null byte; a zero pointer gives null, which is
            // passed on as is.
            string t = Marshal.PtrToStringAnsi(tag);
            string m = Marshal.PtrToStringAnsi(msg);
            // With no logger, the strings are still converted and then dropped.
            if (this.loggerInterface != null)
            {
                this.loggerInterface.d(t, m);
            }
        }
        public void onNativeInfoLogMessageCalled(IntPtr tag, IntPtr msg)
        {
            string t = Marshal.PtrToStringAnsi(tag);
            string m = Marshal.PtrToStringAnsi(msg);
            if (this.loggerInterface != null)
            {
                this.loggerInterface.i(t, m);
            }
        }
        public void onNativeErrorLogMessageCalled(IntPtr tag, IntPtr msg)
        {
            string t = Marshal.PtrToStringAnsi(tag);
            string m = Marshal.PtrToStringAnsi(msg);
            if (this.loggerInterface != null)
            {
                this.loggerInterface.e(t, m);
            }
        }
    }
}

/*
 * Static entry point to the native RUANative library. Each protected wrapper checks
 * Environment.Is64BitProcess and forwards to the matching RUANative_x64 or RUANative_x32 import,
 * so the two nested import classes must declare the same functions. getDeviceManager asks the
 * native side first and only then hands out a per-model singleton. getUnsFileVersionInfo turns a
 * native JSON string into FileVersionInfo records, which isUpdateRequired compares with the
 * versions a reader reports. setCustomLogger routes native log output to a managed logger.
 */
namespace melmelor
{
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    public class MelmeLor
    {
        private class RUANativeX32
        {
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern bool nativeGetDeviceManager(DeviceType deviceType);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableLogging(bool enableLogging);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern IntPtr nativeGetUnsFileVersionInfo(string path);

            /// <summary>
            /// The native function returns a one-byte bool; without I1 the marshaler would read a
            /// four-byte Win32 BOOL by default.
            /// </summary>
            [return: MarshalAs(UnmanagedType.I1)]
            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern bool nativeCheckValidUNSFile(string path);

            [DllImport("RUANative_x32.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetCustomLogger(DebugLogMessageHandlerDel debug, InfoLogMessageHandlerDel info, ErrorLogMessageHandlerDel error);
        }

        private class RUANativeX64
        {
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern bool nativeGetDeviceManager(DeviceType deviceType);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeEnableLogging(bool enableLogging);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern IntPtr nativeGetUnsFileVersionInfo(string path);

            [return: MarshalAs(UnmanagedType.I1)]
            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern bool nativeCheckValidUNSFile(string path);

            [DllImport("RUANative_x64.dll", CallingConvention = CallingConvention.StdCall)]
            public static extern void nativeSetCustomLogger(DebugLogMessageHandlerDel debug, InfoLogMessageHandlerDel info, ErrorLogMessageHandlerDel error);
        }


        /// <summary>
        /// These are StdCall callback types that native code calls for logging. Tag and msg arrive
        /// as raw pointers, so the receiver must convert them to strings itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DebugLogMessageHandlerDel(IntPtr tag, IntPtr msg);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void InfoLogMessageHandlerDel(IntPtr tag, IntPtr msg);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ErrorLogMessageHandlerDel(IntPtr tag, IntPtr msg);

        /// <summary>
        /// Held in a static field so that the NativeLoggerInterface, and the delegates it hands to
        /// native code, stay reachable after setCustomLogger returns. Native code may call them at
        /// any later time, and a collected delegate must not be called from native code.
        /// </summary>
        static NativeLoggerInterface loggerInterface;

        protected event DebugLogMessageHandlerDel onDebugLogMessageCallbackEvent;
        protected event InfoLogMessageHandlerDel onInfoLogMessageCallbackEvent;
        protected event ErrorLogMessageHandlerDel onErrorLogMessageCallbackEvent;


        protected static bool nativeGetDeviceManager(DeviceType deviceType)
        {
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeGetDeviceManager(deviceType);
            }
            else
            {
                return RUANativeX32.nativeGetDeviceManager(deviceType);
            }
        }

        protected static void nativeEnableLogging(bool enableLogging)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeEnableLogging(enableLogging);
            }
            else
            {
                RUANativeX32.nativeEnableLogging(enableLogging);
            }
        }

        protected static IntPtr nativeGetUnsFileVersionInfo(string path)
        {
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeGetUnsFileVersionInfo(path);
            }
            else
            {
                return RUANativeX32.nativeGetUnsFileVersionInfo(path);
            }
        }

        protected static bool nativeCheckValidUNSFile(string path)
        {
            if (Environment.Is64BitProcess)
            {
                return RUANativeX64.nativeCheckValidUNSFile(path);
            }
            else
            {
                return RUANativeX32.nativeCheckValidUNSFile(path);
            }
        }

        protected static void nativeSetCustomLogger(DebugLogMessageHandlerDel debug, InfoLogMessageHandlerDel info, ErrorLogMessageHandlerDel error)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeSetCustomLogger(debug, info, error);
            }
            else
            {
                RUANativeX32.nativeSetCustomLogger(debug, info, error);
            }
        }

        /// <summary>
        /// Returns null when the native call reports failure or when the type has no case below. On
        /// success it initializes RUAParameter on every call and then returns the model's
        /// singleton, so repeated calls for RP450c give the same RP450CDeviceManager object. Both
        /// MOBY45 types go to one getInstance that receives the type.
        /// </summary>
        public static DeviceManager getDeviceManager(DeviceType deviceType)
        {
            if (nativeGetDeviceManager(deviceType))
            {
                RUAParameter.initialize();
                switch (deviceType)
                {
                    case DeviceType.RP750x:
                        return RP750XDeviceManager.getInstance();
                    case DeviceType.RP450c:
                        return RP450CDeviceManager.getInstance();
                    case DeviceType.MOBY3000:
                        return MOBY3000DeviceManager.getInstance();
                    case DeviceType.MOBY8500:
                        return MOBY8500DeviceManager.getInstance();
                    case DeviceType.RP45BT:
                        return RP45BTDeviceManager.getInstance();
                    case DeviceType.RP45USB:
                        return RP45USBDeviceManager.getInstance();
                    case DeviceType.DEVICE_TYPE_MOBY45_BLE_USB_4_2:
                    case DeviceType.DEVICE_TYPE_MOBY45_USB:
                        return MOBY45DeviceManager.getInstance(deviceType);
                    case DeviceType.MOBY5500:
                        return MOBY5500DeviceManager.getInstance();
                    case DeviceType.MOBY6500:
                        return MOBY6500DeviceManager.getInstance();
                    default:
                        return null;
                }
            }
            return null;
        }

        public static void enableLogging(bool enableLogging)
        {            
            nativeEnableLogging(enableLogging);
        }

        /// <summary>
        /// The native call yields a pointer to an ANSI JSON array. PtrToStringAnsi copies it into a
        /// managed string, or null for a zero pointer, before Newtonsoft parses it.
        /// </summary>
        public static List<FileVersionInfo> getUnsFileVersionInfo(string filePath)
        {
            return FileVersionInfo.getFileVersionInfoFrmJson(Marshal.PtrToStringAnsi(nativeGetUnsFileVersionInfo(filePath)));
        }

        public static bool isUNSFileValid(string filePath)
        {
            return nativeCheckValidUNSFile(filePath);
        }

        /// <summary>
        /// Returns true at the first update file whose name portion matches a file on the reader
        /// and whose intdate is strictly greater; files the reader doesn't have are skipped.
        /// Example: an update boot.bin with intdate 20 against a reader boot.bin with 19 gives
        /// true. With 20 on both sides it keeps looking, and an empty list gives false.
        /// </summary>
        public static bool isUpdateRequired(List<FileVersionInfo> unsInfoList, ReaderVersionInfo readerInfo)
        {
            foreach (FileVersionInfo fileInfo in unsInfoList)
            {
                FileVersionInfo readerVersion = readerInfo.getFileVersionInfoFor(fileInfo);
                if (null == readerVersion)
                {
                    continue;
                }
                if (fileInfo.isNewerThan(readerVersion))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the four parts of this assembly's version with dots, giving for example 1.2.3.4.
        /// </summary>
        public static string getApiVersion()
        {
            AssemblyName assemblyName = new AssemblyName(typeof(MelmeLor).GetTypeInfo().Assembly.FullName);
            return assemblyName.Version.Major.ToString() + "." + assemblyName.Version.Minor.ToString() + "." + assemblyName.Version.Build.ToString() + "." + assemblyName.Version.Revision.ToString();
        }

        private MelmeLor()
        {
        }

        /// <summary>
        /// Replaces any earlier logger wrapper, then registers its three delegates on a thread-pool
        /// task. The method returns before registration finishes, so log lines emitted immediately
        /// afterwards may not reach the new logger.
        /// </summary>
        public static void setCustomLogger(LoggerInterface customLogger)
        {
            loggerInterface = new NativeLoggerInterface(customLogger);
            Task.Run(() => nativeSetCustomLogger(loggerInterface.del1, loggerInterface.del2, loggerInterface.del3));
        }
    }
}

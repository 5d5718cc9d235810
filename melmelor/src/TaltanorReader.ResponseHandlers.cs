/*
 * Holds helper types nested in TaltanorReader. A DeviceResponseHandler routes each response to an
 * error or success callback by its response code. The file also sets the calling convention for
 * native callbacks, and adds a small file logger with an adapter that lets it serve as a
 * LoggerInterface. MyLoggerOverride writes through its logger field, so that field must be set
 * first. MyLogger has no file to write to until setLoggingFilePath builds the file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using melmelor;
using System.IO;
using static melmelor.MelmeLor;
using melmelor.dtos;
using System.Diagnostics.CodeAnalysis;

namespace melmelor
{
    /// <summary>
    /// Adapts the Native C++ call to the CS# 
    /// </summary>
    internal partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        private partial class RUANativeX64
        {
        }


        /// <summary>
        /// Parse and Check the Response
        /// If OK Invoke the responseSuccessHandler
        /// In case of response error, the responseErrorHandler is invoked   
        /// + progress is also handled.
        /// </summary>
        public class BlockResponseHandler : DeviceResponseHandler
        {
            private Action<Dictionary<Parameter, object>> onSuccess;
            private Action<Dictionary<Parameter, object>> onError;
            private Action<ProgressMessage, string> onProgressAction;
            /// <summary>
            /// Every callback is optional; a missing one is replaced by an empty delegate, so the
            /// Invoke calls below never see null.
            /// </summary>
            public BlockResponseHandler(Action<Dictionary<Parameter, object>> onSuccess = null, Action<Dictionary<Parameter, object>> onError = null, Action<ProgressMessage, string> onProgress = null)
            {
                //INIT
                if (onSuccess != null)
                {
                    this.onSuccess = onSuccess;
                }
                else
                {
                    this.onSuccess = delegate (Dictionary<Parameter, object> responseMap) { };
                }
                if (onError != null)
                {
                    this.onError = onError;
                }
                else
                {
                    this.onError = delegate (Dictionary<Parameter, object> responseMap) { };
                }
                if (onProgress != null)
                {
                    this.onProgressAction = onProgress;
                }
                else
                {
                    this.onProgressAction = delegate (ProgressMessage ProgressMessage, string additionalMessage) { };
                }
                
            }
            public void onResponse(Dictionary<Parameter, object> responseMap)
            {
                // A map without a ResponseCode entry triggers neither callback.
                if (responseMap.ContainsKey(Parameter.ResponseCode))
                {
                    var responseCode = RUAResponseCodes.getResponseCodeFromString(responseMap[Parameter.ResponseCode].ToString());
                    // The code is compared with Error by name, so only Error goes to onError; any
                    // other value that getResponseCodeFromString returns counts as success.
                    if (responseCode.ToString() == ResponseCode.Error.ToString())
                    {
                        this.onError.Invoke(responseMap);
                    }
                    else
                    {
                        this.onSuccess.Invoke(responseMap);
                    }
                }
            }

            /// <summary>
            /// Implemented explicitly, so it can be reached only through a DeviceResponseHandler
            /// reference.
            /// </summary>
            void DeviceResponseHandler.onProgress(ProgressMessage progressMessage, string additionalMsg)
            {
                this.onProgressAction.Invoke(progressMessage, additionalMsg);
            }
        }

        /// <summary>
        /// Function pointer to this is passed to the Native DLL 
        /// Expected to process the response encapsulate it in ResponseType and pass to SDK classes
        /// </summary>
        /// <param name="response">dll -> cs#</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void CallbackDelegate(IntPtr response);

        public class MyLogger
        {
            protected bool enabled = false;

            public String SDKLogFilePath;
            public String ReaderLogFilePath;
            public bool isProductionMode()
            {
                // Always reports non-production mode.
                return false;
            }
            public void enableWritingLogsToFile(bool enable)
            {
                this.enabled = enable;
            }
            public void setLoggingFilePath(String path)
            {
                // A null or empty path leaves both file paths unchanged, so logging goes on to the
                // earlier files or, if none were set, fails silently.
                if (!String.IsNullOrEmpty(path))
                {
                    // One timestamp is taken for both names, so the SDK and reader files of a
                    // session share it. With the format yyyyMMddHHmmss, each name is "rua_" plus
                    // 14 digits plus "_sdk.txt" or "_reader.txt".
                    DateTime l_time = System.DateTime.Now;
                    String l_baseLogFilePath = path;
                             
                    SDKLogFilePath = Path.Combine(l_baseLogFilePath, "rua_"+l_time.ToString("yyyyMMddHHmmss") + "_sdk.txt");
                    ReaderLogFilePath = Path.Combine(l_baseLogFilePath, "rua_"+ l_time.ToString("yyyyMMddHHmmss") + "_reader.txt");
                }
            }
            public void logToSDKLogFile(String log)
            {
                try
                {
                    // AppendAllText creates the file when it is missing. Any failure, including a
                    // null path before setLoggingFilePath has run, is swallowed, so logging never
                    // throws to the caller.
                    File.AppendAllText(this.SDKLogFilePath, log);
                }
                catch (Exception)
                {
                    //Ignore Here
                }
            }
            public void logToReaderLogFile(String log)
            {
                try
                {
                    File.AppendAllText(this.ReaderLogFilePath, log);
                }
                catch (Exception)
                {
                    //Ignore Here
                }
            }
        }

        /// <summary>
        /// Implemetnation of the log interface from SDK side that re-directs the execution to MyLogger 
        /// </summary>
        public class MyLoggerOverride : LoggerInterface
        {
            public MyLogger logger;

            public void d(string tag, string msg)
            {
                // Each level label is padded to eight characters so the tags line up, and every
                // entry ends with a newline, giving one line per message.
                this.logger.logToSDKLogFile("DEBUG   [" + tag + "] " + msg + System.Environment.NewLine);
            }

            public void e(string tag, string msg)
            {
                this.logger.logToSDKLogFile("ERROR   [" + tag + "] " + msg + System.Environment.NewLine);
            }

            public void i(string tag, string msg)
            {
                this.logger.logToSDKLogFile("INFO    [" + tag + "] " + msg + System.Environment.NewLine);
            }
        }
    
    }
}

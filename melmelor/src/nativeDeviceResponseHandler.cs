/*
 * Wraps a DeviceResponseHandler so that native code can report progress and a response. Attach
 * builds the wrapper through a shared ReferenceKeeper, and its two delegate fields are the
 * callbacks handed to native code. onNativeResponse rebuilds the response from an array of ANSI
 * key and value pointers and parses some parameters into typed objects. It then passes the map to
 * the handler, empties the map and detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using melmelor;
using melmelor.dtos;
using static melmelor.MelmeLor;
namespace melmelor
{
    /// <summary>
    /// Computes Response and call the CS# interface
    /// </summary>
    public class nativeDeviceResponseHandler
    {
        /// <summary>
        /// Static, so every reader instance attaches and detaches handlers through the same keeper.
        /// </summary>
        private static ReferenceKeeper<DeviceResponseHandler, nativeDeviceResponseHandler> _ReferenceKeeper = new ReferenceKeeper<DeviceResponseHandler, nativeDeviceResponseHandler>();

        /// <summary>
        /// Attaches the given DeviceResponseHandler to the nativeDeviceResponseHandler
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static nativeDeviceResponseHandler Attach(DeviceResponseHandler dev)
        {
            // The factory lambda is the only way a wrapper is built, since the constructor is
            // private.
            return _ReferenceKeeper.Attach(
                dev,
                mydev => new nativeDeviceResponseHandler(mydev)
            );
        }

        /// <summary>
        /// Detaches the given DeviceResponseHandler.
        /// </summary>
        /// <param name="dev"></param>
        public static void Detach(DeviceResponseHandler dev)
        {
            _ReferenceKeeper.Detach(dev);
        }

        protected DeviceResponseHandler responseHandler;

        /// <summary>
        /// Deprecated, kept here only to maintain compatibility with MelmeLor class
        /// </summary>
        public System.Collections.Generic.List<Object> additionalObjects = new System.Collections.Generic.List<object>();


        public DeviceManager.onProgressCallbackDel onProgressCallbackDel;

        public DeviceManager.onResponseCallbackDel onResponseCallbackDel;


        private nativeDeviceResponseHandler(DeviceResponseHandler devRespHandler)
        {
            this.responseHandler = devRespHandler;

            // Kept as fields rather than passed as method groups on the spot, so the delegates
            // stay referenced for as long as the wrapper is.
            this.onProgressCallbackDel = onNativeProgress;
            this.onResponseCallbackDel = onNativeResponse;
        }

        public virtual void onNativeProgress(ProgressMessage progressMsg, string additionalMsg)
        {
            // Progress leaves the handler attached; only a response detaches it.
            this.responseHandler.onProgress(progressMsg, additionalMsg);
        }

        /// <summary>
        /// Executes the device response, calls the CS#'s call back.
        /// Invoked From native DLL
        /// </summary>
        /// <param name="responseMap">dll -> cs#</param>
        public virtual void onNativeResponse(IntPtr responseMap, int data_size)
        {
            // One map per callback: a handler that sends its next command from onResponse, on this
            // same wrapper, can get that answer on another thread before this callback returns.
            Dictionary<Parameter, object> response = new Dictionary<Parameter, object>();
            // data_size counts pointers, not pairs: keys sit at even indexes with their values
            // right after, so a size of 4 holds two entries.
            IntPtr[] responseArr = new IntPtr[data_size];
            Marshal.Copy(responseMap, responseArr, 0, data_size);

            for (int iIndex = 0; iIndex < data_size; iIndex += 2)
            {
                Parameter parameter = RUAParameter.getParameterFromString(Marshal.PtrToStringAnsi(responseArr[iIndex]));
                String pValue = (Marshal.PtrToStringAnsi(responseArr[iIndex + 1]));
                //Parse the special cases
                if (parameter == Parameter.ListOfApplicationIdentifiers)
                {
                    List<ApplicationIdentifier> aidList = new List<ApplicationIdentifier>();
                    // Entries are separated by ';' with empty ones dropped, and each entry needs
                    // at least three comma fields. For example, "A,B,C;D,E,F" gives two
                    // identifiers, and any fields past the third are ignored.
                    var splitStringArray = pValue.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var str in splitStringArray)
                    {
                        var aidDetails = str.Split(',');
                        ApplicationIdentifier aid = new ApplicationIdentifier(aidDetails[0], aidDetails[1], aidDetails[2]);
                        aidList.Add(aid);
                    }
                    response.Add(parameter, aidList);
                }
                else if (parameter == Parameter.ReaderVersionInfo)
                {
                    ReaderVersionInfo readerVersionInfo = ReaderVersionInfo.getreaderVersionInfoFrmJson(pValue);
                    response.Add(parameter, readerVersionInfo);
                }
                else if (parameter == Parameter.ReaderVersionInfoExt)
                {
                    ReaderVersionInfoExt readerVersionInfoExt = ReaderVersionInfoExt.getreaderVersionInfoFrmJson(pValue);
                    response.Add(parameter, readerVersionInfoExt);
                }
                else if (parameter == Parameter.KeyMappingInfo)
                {
                    Key key = Key.getKeyMapInfoFrmJson(pValue);
                    response.Add(parameter, key);
                }
                else if (parameter == Parameter.IsDeviceCharging)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case and throws
                    // FormatException on any other text.
                    response.Add(parameter, Convert.ToBoolean(pValue));
                }
                else if (parameter == Parameter.CardInsertionStatus)
                {
                    CardInsertionStatus result = CardInsertionStatus.Unknown;
                    // The success flag of TryParse is not checked, so text that names no member
                    // still adds an entry.
                    Enum.TryParse(pValue, out result);
                    response.Add(parameter, result);
                }
                else if (parameter == Parameter.VASData)
                {
                    VasData vasData = VasData.getVasDataFrmJson(pValue);
                    response.Add(parameter, vasData);
                }
                else if (parameter == Parameter.DeviceInfo)
                {
                    var devInfo = DeviceInfoResponse.FromJson(pValue);
                    response.Add(parameter, devInfo);
                }
                else
                {
                    try
                    {
                        // Add throws on a repeated key; catching that keeps the first value of the
                        // parameter and drops later ones. The typed branches above have no such
                        // catch.
                        response.Add(parameter, pValue);
                    }
                    catch (ArgumentException)
                    {

                    }

                }

            }
            // Without a handler the parsed entries are dropped.
            if (this.responseHandler != null)
            {
                // The map is emptied right after this call returns, so a handler must copy any
                // entries it wants to keep.
                responseHandler.onResponse(response);
                // Cleared once the handler has consumed it.
                response.Clear();
                // Detaching after the response means each attachment serves a single response.
                Detach(responseHandler);
            }
        }
    }
}

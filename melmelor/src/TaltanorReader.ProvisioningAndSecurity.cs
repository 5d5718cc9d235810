/*
 * Exposes the reader's provisioning, key, MAC, E2EE configuration, log capture and card-level
 * commands. Each public method attaches the caller's DeviceResponseHandler through
 * nativeDeviceResponseHandler.Attach and hands the resulting proxy delegates to a native call on a
 * thread-pool task, so the method returns before the device answers and the result arrives through
 * the handler. The Async variants instead build their own progress and response delegates and
 * complete a TaskCompletionSource from the response callback. The three provisioning methods share
 * the field nativeDownloadCallbackStatic: each call overwrites it and then reads it again inside
 * its background task. The protected static native* wrappers shown here pick the 64-bit or 32-bit
 * native binding from the bitness of the running process.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace melmelor
{
    /// <summary>
    /// TALTANOR DUET specific implementation of MelmeLor
    /// </summary>
    partial class TaltanorReader : DeviceManager, ConfigurationManager, TransactionManager
    {
        /// <summary>
        /// Loads a provisioning file from path. The device response goes to devResp, and
        /// file-transfer progress, errors and completion go to downloadCB through a
        /// DownloadCallback wrapper.
        /// </summary>
        public void performJsonProvisioning(string path, DeviceResponseHandler devResp, IDownloadCallback downloadCB)
        {
            // Replaces the shared download-callback field with a new wrapper around downloadCB;
            // the task below reads the field again when it runs rather than a local copy.
            nativeDownloadCallbackStatic = new DownloadCallback(downloadCB, false);
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            // Adding the wrapper to the proxy's additionalObjects makes the proxy hold a reference
            // to the download callback for as long as the proxy itself is held.
            proxy.additionalObjects.Add(nativeDownloadCallbackStatic);

            // The native call runs on the thread pool, so this method returns at once and every
            // outcome is reported only through the callbacks.
            Task.Run(() =>
            {
                nativePerformJsonProvisioning(path,
                    proxy.onProgressCallbackDel, proxy.onResponseCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadProgressCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadErrorCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadCompleteCallbackDel);
            });
        }

        /// <summary>
        /// Same flow as performJsonProvisioning, but the provisioning content is passed directly as
        /// a JSON string instead of a file path.
        /// </summary>
        public void performJsonProvisioningString(string jsonProvisioningString, DeviceResponseHandler devResp, IDownloadCallback downloadCB)
        {
            nativeDownloadCallbackStatic = new DownloadCallback(downloadCB, false);
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            proxy.additionalObjects.Add(nativeDownloadCallbackStatic);

            Task.Run(() =>
            {
                nativePerformJsonProvisioningString(jsonProvisioningString,
                    proxy.onProgressCallbackDel, proxy.onResponseCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadProgressCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadErrorCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadCompleteCallbackDel);
            });
        }

        /// <summary>
        /// Same flow as performJsonProvisioningString, but routed to the partial-provisioning
        /// native entry point.
        /// </summary>
        public void performPartialJsonProvisioning(string jsonProvisioningString, DeviceResponseHandler devResp, IDownloadCallback downloadCB)
        {
            nativeDownloadCallbackStatic = new DownloadCallback(downloadCB, false);
            var proxy = nativeDeviceResponseHandler.Attach(devResp);
            proxy.additionalObjects.Add(nativeDownloadCallbackStatic);

            Task.Run(() =>
            {
                nativePerformPartialJsonProvisioning(jsonProvisioningString,
                    proxy.onProgressCallbackDel, proxy.onResponseCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadProgressCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadErrorCallbackDel,
                    nativeDownloadCallbackStatic.onDownloadCompleteCallbackDel);
            });
        }

        /// <summary>
        /// Kept only as a forwarder: calling it is exactly a call to setExpectedDOL with the same
        /// JSON.
        /// </summary>
        [Obsolete("Use setExpectedDOL instead")]
        public void setExpectedDols(String jsonData)
        {
            setExpectedDOL(jsonData);
        }

        /// <summary>
        /// Selects a named RSA-OAEP public key on the device; the result is reported asynchronously
        /// to devResp.
        /// </summary>
        public void selectRsaOaepPublicKey(string keyName, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeSelectRsaOaepPublicKey(keyName, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Deletes the named RSA-OAEP public key; like the other key commands it returns
        /// immediately and reports through devResp.
        /// </summary>
        public void deleteRsaOaepPublicKey(string keyName, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeDeleteRsaOaepPublicKey(keyName, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Passes the key name, key file and signature unchanged to the native layer, which
        /// performs the dynamic update; no checking is done here.
        /// </summary>
        public void updateRsaOaepPublicKeyDynamically(string keyName, string keyFile, string signature, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeUpdateRsaOaepPublicKeyDynamically(keyName, keyFile, signature, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Sends an echo command with no arguments, which is useful as a round-trip check of the
        /// proxy and native callback path.
        /// </summary>
        public void echo(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeEcho(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Computes a MAC over macData with the key identified by keyLocator; the overload below
        /// adds PAN-placement arguments and calls a different native entry point.
        /// </summary>
        public void computeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string macData, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeComputeMacWithMasterSessionEncryption(algorithm, keyLocator, macData, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Extended overload: isEncryptedPANIncludedInMacData, encryptedPANOffset and
        /// encryptedPANLength tell the native side where an encrypted PAN lies inside macData, for
        /// example offset 10 and length 16.
        /// </summary>
        public void computeMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, Boolean isEncryptedPANIncludedInMacData, int encryptedPANOffset, int encryptedPANLength, string macData, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeComputeMacWithMasterSessionEncryptionP106(algorithm, keyLocator, isEncryptedPANIncludedInMacData, encryptedPANOffset, encryptedPANLength, macData, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Verifies that mac matches macInputData under the located key; the match result comes
        /// back in the response map, not as a return value.
        /// </summary>
        public void verifyMacWithMasterSessionEncryption(MacAlgorithm algorithm, string keyLocator, string mac, string macInputData, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeVerifyMacWithMasterSessionEncryption(algorithm, keyLocator, mac, macInputData, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Only the response delegate is passed to the native call, so devResp receives no progress
        /// notifications for this command.
        /// </summary>
        public void displayPredefinedScreen(ScreenIndex screenIndex, string languageCode, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeDisplayPredefinedScreen(screenIndex, languageCode, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Like displayPredefinedScreen, pairing reports only a final response; pinCode is
        /// forwarded as given together with the pairing mode.
        /// </summary>
        public void bluetoothPairing(PairingBluetoothMode pairingMode, string pinCode, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeBluetoothPairing(pairingMode, pinCode, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Forwards every E2EE setting in one native call; nBin and extensiveFlag are passed
        /// through without range checks in this method.
        /// </summary>
        public void setE2EECustomConfig(E2EEMode mode,
                                        int nBin, bool extensiveFlag,
                                        EncryptionPANEndType panEndEncryptionType,
                                        EncryptionType encryptionType,
                                        PaddingType paddingType,
                                        MSRFormat msrFormat,
                                        EMVFormat emvFormat,
                                        DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeSetE2EECustomConfig(mode, nBin, extensiveFlag, panEndEncryptionType,
                    encryptionType, paddingType, msrFormat, emvFormat, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Restores the default E2EE configuration; pair with getE2EECustomConfig to confirm what
        /// the device now uses.
        /// </summary>
        public void resetE2EECustomConfigToDefault(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeResetE2EECustomConfigToDefault(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Forwards the integer level to the native setter unchanged and reports the outcome
        /// through devResp.
        /// </summary>
        public void setE2EEObfuscationLevel(int level, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeSetE2EEObfuscationLevel(level, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Reads back the current E2EE configuration; the values arrive in the response map
        /// delivered to devResp.
        /// </summary>
        public void getE2EECustomConfig(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeGetE2EECustomConfig(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Requests the versions of the certificate files on the device, reported asynchronously
        /// through devResp.
        /// </summary>
        public void readCertificateFilesVersion(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeReadCertificateFilesVersion(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Starts capturing logs into path and reports through callback whether the device accepted
        /// the start; in production mode nothing is changed and callback receives false
        /// immediately.
        /// </summary>
        public void startLogCapture(String path, Action<bool> callback)
        {
            if (!LogUtils.isProductionMode())
            {
                // Host-side file logging is switched on and pointed at path before recording
                // starts, so output produced while the start command runs is already written
                // there.
                LogUtils.enableWritingLogsToFile(true);
                LogUtils.setLoggingFilePath(path);

                // Installs a logger override backed by LogUtils; stopLogCapture removes it again
                // by passing null.
                MelmeLor.setCustomLogger(new MyLoggerOverride { logger = LogUtils });

                DeviceResponseHandler deviceResponseHandler;
                // Maps the device's start response to a boolean: the first delegate calls
                // callback(true), the second calls callback(false).
                deviceResponseHandler = new BlockResponseHandler(
                    responseData => { callback(true); },
                    responseData => { callback(false); },
                    null);

                // Device log recording is started with false as its first argument and the handler
                // above as the only way the result is reported.
                startLogRecord(false, deviceResponseHandler);
            }
            else
            {
                // Production mode skips every logging change, so callback(false) is the caller's
                // only signal that no capture was started.
                callback(false);
            }
        }

        /// <summary>
        /// Stops device log recording, then retrieves the device's logs and appends them to the
        /// host log file. callback receives true only when both stop and retrieval succeed. Every
        /// path that reports through callback first turns host file logging off.
        /// </summary>
        public void stopLogCapture(Action<bool> callback)
        {
            DeviceResponseHandler deviceResponseHandler;
            // Outer handler for stopLogRecord: its success branch starts the second step,
            // retrieval, so retrieveLog is only ever called after the stop command has succeeded.
            deviceResponseHandler = new BlockResponseHandler(
                dummy =>
                {
                    DeviceResponseHandler deviceResponseHandlerForRetrieval;
                    deviceResponseHandlerForRetrieval = new BlockResponseHandler(
                        responseData =>
                        {
                            // The retrieved logs are read from the response map under
                            // Parameter.DeviceLogs and cast to string.
                            String deviceLogs = (String)responseData[Parameter.DeviceLogs];
                            // An empty log string is skipped, so nothing is appended to the reader
                            // log file when the device returned no text.
                            if (deviceLogs.Length > 0)
                            {
                                LogUtils.logToReaderLogFile(deviceLogs);
                            }
                            // File logging is turned off only after the retrieved logs are
                            // written, because logToReaderLogFile needs it still active at that
                            // point.
                            LogUtils.enableWritingLogsToFile(false);
                            callback(true);
                        },
                        responseData =>
                        {
                            // Retrieval failed after a successful stop: host file logging is still
                            // turned off before false is reported.
                            LogUtils.enableWritingLogsToFile(false);
                            callback(false);
                        },
                        null);

                    retrieveLog(deviceResponseHandlerForRetrieval);

                },
                responseData =>
                {
                    // The stop command itself failed: retrieval is not attempted, file logging is
                    // turned off and false is reported.
                    LogUtils.enableWritingLogsToFile(false);
                    callback(false);
                },
                null);

            // The custom logger is removed before the stop command is sent, so log output from the
            // stop and retrieval steps goes through the default logging again.
            MelmeLor.setCustomLogger(null);
            stopLogRecord(deviceResponseHandler);
        }

        /// <summary>
        /// Chooses the native binding by process bitness, not operating system: a 32-bit process on
        /// 64-bit Windows still uses RUANativeX32.
        /// </summary>
        protected static void nativeGetRKIErrorCode(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetRKIErrorCode(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeGetRKIErrorCode(cbProgress, cbResponse);
            }
            return;
        }

        /// <summary>
        /// Callback-based form: devResp receives the RKI error code through the proxy delegates.
        /// </summary>
        public void getRKIErrorCode(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeGetRKIErrorCode(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Task-based form of getRKIErrorCode. The returned task completes with the converted
        /// response map when the native layer calls the response delegate. It faults when the
        /// native call throws. If the native call returns without calling the response delegate,
        /// the task never completes.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> GetRKIErrorCodeAsync()
        {
            // Declared null first so the response lambda can capture the variable; it is assigned
            // below before the native call is started, so the callback sees the real instance.
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            // Progress messages are ignored by the Async variants; only the final response settles
            // the task.
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            // Converts the native map and its size into a Dictionary keyed by Parameter and
            // completes the task with it.
            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            // The delegate pair is passed as state both to the completion source and to StartNew,
            // so tcs.Task.AsyncState and the worker task's AsyncState both return this tuple.
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            // AttachedToParent attaches the returned task to the current parent task, if the
            // caller is running inside one.
            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            // The worker task recovers the delegates from its state argument and makes the
            // blocking native call off the caller's thread.
            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativeGetRKIErrorCode(state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                // Only faults are forwarded: an exception thrown by the native call fails the
                // returned task with the inner exceptions, while a normal return leaves completion
                // to the response delegate.
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Same bitness dispatch as nativeGetRKIErrorCode, for the module-version query.
        /// </summary>
        protected static void nativeReadModuleVersion(onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeReadModuleVersion(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeReadModuleVersion(cbProgress, cbResponse);
            }
            return;
        }

        /// <summary>
        /// Callback-based module-version query; results reach devResp through the attached proxy.
        /// </summary>
        public void readModuleVersion(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeReadModuleVersion(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Same TaskCompletionSource pattern as GetRKIErrorCodeAsync: progress is ignored, the
        /// response map completes the task, and a native exception faults it.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> ReadModuleVersionAsync()
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativeReadModuleVersion(state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Dispatches the insertion wait to the binding that matches the process bitness;
        /// insertionTimeout and paymentInterface are forwarded unchanged.
        /// </summary>
        protected static void nativeWaitForInsertion(int insertionTimeout, CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeWaitForInsertion(insertionTimeout, paymentInterface, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeWaitForInsertion(insertionTimeout, paymentInterface, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// Waits for a card on the given payment interface; the native call blocks on a pool
        /// thread, not on the caller's thread.
        /// </summary>
        public void waitForInsertion(int insertionTimeout, CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeWaitForInsertion(insertionTimeout, paymentInterface, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Convenience overload that always waits on the ICC interface.
        /// </summary>
        public void waitForInsertion(int insertionTimeout, DeviceResponseHandler devResp)
        {
            waitForInsertion(insertionTimeout, CardInsertionStatusType.ICC, devResp);
        }

        /// <summary>
        /// Task-based wait for card insertion; paymentInterface defaults to ICC like the shorter
        /// overload, and the task settles the same way as GetRKIErrorCodeAsync.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> WaitForInsertionAsync(int insertionTimeout, CardInsertionStatusType paymentInterface = CardInsertionStatusType.ICC)
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativeWaitForInsertion(insertionTimeout, paymentInterface, state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Bitness dispatch for powering up the card on the given interface.
        /// </summary>
        protected static void nativePowerUpCard(CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativePowerUpCard(paymentInterface, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativePowerUpCard(paymentInterface, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// Callback-based card power-up; the response reaches devResp through the proxy.
        /// </summary>
        public void powerUpCard(CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativePowerUpCard(paymentInterface, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Task-based power-up using the same TaskCompletionSource pattern: the response map
        /// completes the task, a native exception faults it.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> PowerUpCardAsync(CardInsertionStatusType paymentInterface)
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativePowerUpCard(paymentInterface, state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Bitness dispatch for powering down the card on the given interface.
        /// </summary>
        protected static void nativePowerDownCard(CardInsertionStatusType paymentInterface, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativePowerDownCard(paymentInterface, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativePowerDownCard(paymentInterface, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// Callback-based card power-down, running the native call on the thread pool.
        /// </summary>
        public void powerDownCard(CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativePowerDownCard(paymentInterface, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Task-based power-down; progress messages are discarded and only the final response or a
        /// native exception settles the task.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> PowerDownCardAsync(CardInsertionStatusType paymentInterface)
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativePowerDownCard(paymentInterface, state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Bitness dispatch for APDU exchange; type, paymentInterface and page are forwarded
        /// unchanged to the chosen binding.
        /// </summary>
        protected static void nativeExchangeAPDU(APDUResponseType type, CardInsertionStatusType paymentInterface, int page, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeExchangeAPDU(type, paymentInterface, page, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeExchangeAPDU(type, paymentInterface, page, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// Callback-based APDU exchange on the given interface; page is passed through as given.
        /// </summary>
        public void exchangeAPDU(APDUResponseType type, CardInsertionStatusType paymentInterface, int page, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeExchangeAPDU(type, paymentInterface, page, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Task-based APDU exchange; the converted response map is the task result, so each page
        /// requested yields one completed task.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> ExchangeAPDUAsync(APDUResponseType type, CardInsertionStatusType paymentInterface, int page)
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativeExchangeAPDU(type, paymentInterface, page, state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Bitness dispatch for changing the background image to the one identified by name.
        /// </summary>
        protected static void nativeChangeBackgroundImage(string name, onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeChangeBackgroundImage(name, cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeChangeBackgroundImage(name, cbProgress, cbResponse);
            }
        }

        /// <summary>
        /// Callback-based background change; name is forwarded without validation.
        /// </summary>
        public void changeBackgroundImage(string name, DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeChangeBackgroundImage(name, proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }

        /// <summary>
        /// Task-based background change using the same completion pattern as GetRKIErrorCodeAsync.
        /// </summary>
        public Task<Dictionary<Parameter, Object>> ChangeBackgroundImageAsync(string name)
        {
            TaskCompletionSource<Dictionary<Parameter, Object>> tcs = null;
            
            onProgressCallbackDel onProgressCb = (progressMessage, additionalMsg) =>
            {
                // Do nothing.
            };

            onResponseCallbackDel onResponseCb = (responseMap, mapSize) =>
            {
                tcs.SetResult(toParameterMap(responseMap, mapSize));
            };                
            var handler = new Tuple<onProgressCallbackDel, onResponseCallbackDel>(onProgressCb, onResponseCb);

            tcs = new TaskCompletionSource<Dictionary<Parameter, Object>>(
                    handler,
                    TaskCreationOptions.AttachedToParent);

            Task                
            .Factory
            .StartNew((asyncState) =>
            {
                var state = asyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;

                nativeChangeBackgroundImage(name, state.Item1, state.Item2);

            }, handler)
            .ContinueWith(task =>
            {
                var state = task.AsyncState as Tuple<onProgressCallbackDel, onResponseCallbackDel>;
                if (task.IsFaulted) tcs.TrySetException(task.Exception.InnerExceptions);
            });
            
            return tcs.Task;
        }
        
        /// <summary>
        /// Bitness dispatch for reading the system counter.
        /// </summary>
        protected static void nativeGetSystemCounter(
            onProgressCallbackDel cbProgress, onResponseCallbackDel cbResponse)
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.nativeGetSystemCounter(cbProgress, cbResponse);
            }
            else
            {
                RUANativeX32.nativeGetSystemCounter(cbProgress, cbResponse);
            }
        }


        /// <summary>
        /// Reads the system counter; the value arrives in the response map delivered to devResp.
        /// </summary>
        public void getSystemCounter(DeviceResponseHandler devResp)
        {
            var proxy = nativeDeviceResponseHandler.Attach(devResp);

            Task.Run(() =>
            {
                nativeGetSystemCounter(proxy.onProgressCallbackDel, proxy.onResponseCallbackDel);
            });
        }
    }
}

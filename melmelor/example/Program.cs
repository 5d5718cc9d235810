/*
 * Finds a card reader over USB, connects to the first one found, runs a few reader jobs one after
 * another, and then disconnects. ReaderListener collects discovered devices and signals when the
 * search finishes and when the reader connects. Main waits on those signals, up to 10 seconds
 * each, before it goes on. Run gives each job its own Printer and blocks until that Printer
 * reports a response.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace melmelor.example
{
    /// <summary>
    /// A short tour of melmelor: find the reader, connect it, run a few jobs and print each
    /// response.
    /// </summary>
    class Program
    {
        /// <summary>
        /// DeviceManager raises these callbacks from background tasks, so Main reads Devices only
        /// after Searched has been set.
        /// </summary>
        class ReaderListener : SearchListener, DeviceStatusHandler
        {
            public readonly List<Device> Devices = new List<Device>();
            public readonly ManualResetEventSlim Searched = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();

            public void onDeviceDiscovered(Device devObj)
            {
                Console.WriteLine("found " + devObj.getDeviceName() + " at " + devObj.getDeviceAddress());
                Devices.Add(devObj);
            }

            public void onDiscoveryComplete() { Searched.Set(); }

            public void onConnected()
            {
                Console.WriteLine("connected");
                Connected.Set();
            }

            public void onDisconnected() { Console.WriteLine("disconnected"); }

            /// <summary>
            /// An error sets neither event, so a failed connect makes Main wait the full 10 seconds
            /// before giving up.
            /// </summary>
            public void onError(string errorMessage) { Console.WriteLine("error: " + errorMessage); }
        }

        /// <summary>
        /// Progress messages are only printed. Only onResponse sets Done and ends the wait in Run.
        /// </summary>
        class Printer : DeviceResponseHandler
        {
            private readonly string job;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public Printer(string job) { this.job = job; }

            public void onProgress(ProgressMessage progressMessage, string additionalMsg)
            {
                Console.WriteLine("  " + job + " progress: " + progressMessage);
            }

            public void onResponse(Dictionary<Parameter, object> response)
            {
                Console.WriteLine(job + ":");
                foreach (KeyValuePair<Parameter, object> pair in response)
                {
                    Console.WriteLine("  " + pair.Key + " = " + pair.Value);
                }
                Done.Set();
            }
        }

        /// <summary>
        /// A timeout is reported but does not stop the program, so the next job starts whether or
        /// not this one answered.
        /// </summary>
        static void Run(string job, Action<DeviceResponseHandler> call)
        {
            Printer printer = new Printer(job);
            call(printer);
            if (!printer.Done.Wait(10000))
            {
                Console.WriteLine(job + ": no response");
            }
        }

        static int Main()
        {
            DeviceManager manager = MelmeLor.getDeviceManager(DeviceType.MOBY8500);
            ReaderListener listener = new ReaderListener();
            manager.registerDeviceStatusHandler(listener);
            manager.searchDevices(new List<CommunicationType> { CommunicationType.Usb }, listener);
            // Because of the short-circuit, the device count is checked only after the search
            // completed in time. Either failure exits with 1.
            if (!listener.Searched.Wait(10000) || listener.Devices.Count == 0)
            {
                Console.WriteLine("no reader found");
                return 1;
            }
            Device device = listener.Devices[0];
            // The null provisioning text skips the setExpectedDOL step, and the call without a
            // pairing listener selects the plain native initialize entry point.
            manager.InitializeDevice(device, null, false);
            if (!listener.Connected.Wait(10000))
            {
                Console.WriteLine("the reader did not connect");
                return 1;
            }

            Run("battery", h => manager.getBatteryLevelWithChargingStatus(h));
            Run("display", h => manager.getDisplayControl().writeText(0, 0, DisplayTextCharset.EMVL1, "Hello", h));
            Run("LED", h => manager.getConfigurationManager().ledControl(LEDMode.On, LEDMode.Off, LEDMode.Blinking, LEDMode.Off, h));
            Run("sendCommand", h => manager.getTransactionManager().sendCommand(new Dictionary<Parameter, string>
            {
                [Parameter.Command] = "EMVStartTransaction",
                [Parameter.AmountAuthorizedNumeric] = "000000000125",
                [Parameter.TransactionCurrencyCode] = "0840",
                [Parameter.TransactionDate] = DateTime.Today.ToString("yyMMdd"),
                [Parameter.TransactionType] = "00",
            }, h));
            Run("stop", h => manager.getTransactionManager().sendCommand(new Dictionary<Parameter, string> { [Parameter.Command] = "EMVTransactionStop" }, h));
            // This call runs on the caller's thread, so its callbacks may fire before Main returns
            // 0. The exit code is 0 even when a job timed out.
            manager.disconnectDevice(device);
            return 0;
        }
    }
}

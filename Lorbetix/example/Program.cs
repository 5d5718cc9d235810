/*
 * Runs a console walkthrough of the device controller. It first prints the results of a few static
 * helpers, then opens the link named by the first argument and runs each job in turn through Step.
 * Step clears the listener's record, calls the job, and blocks until the expected callback or
 * onError arrives. The listener is a RealProxy whose transparent proxy implements
 * ValsaVelControllerListener, so every callback passes through Invoke. Invoke prints the callback,
 * answers reader requests through the static controller, and wakes the waiting thread. The run
 * ends by closing the link and exiting the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Lorbetix.BBDevice.ClassicDesktop;
using Lorbetix.ValsaVel.ClassicDesktop;

namespace Lorbetix.example
{
    /// <summary>
    /// A short tour of BBDeviceController against the simulated reader: connect, run the jobs one
    /// after the other, answer the reader's requests, and print every listener callback. The
    /// dictionary keys of the public API are hidden strings; the tour asks the library's own
    /// lookup (StringTable) for the few it sets.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Static so that Answer, which runs inside the proxy's Invoke, can reply to the reader;
        /// Main sets it from getInstance before any link is opened.
        /// </summary>
        static BBDeviceController controller;

        /// <summary>
        /// The listener: prints each callback with its arguments, answers the reader's requests,
        /// and lets the tour wait for a callback by name.
        /// </summary>
        class Printer : RealProxy
        {
            /// <summary>
            /// Names of the callbacks received since the last Clear; it is also the lock and the
            /// Monitor object that Invoke pulses and Wait sleeps on.
            /// </summary>
            private readonly List<string> seen = new List<string>();

            /// <summary>
            /// Passing the interface type lets GetTransparentProxy return an object castable to the
            /// listener, whose every call lands in Invoke.
            /// </summary>
            public Printer() : base(typeof(ValsaVelControllerListener)) { }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                // Calls not declared by the listener interface, such as object members, are
                // answered here without printing: ToString returns "listener" and any other
                // returns null.
                if (call.MethodBase.DeclaringType != typeof(ValsaVelControllerListener))
                {
                    return new ReturnMessage(call.MethodName == "ToString" ? "listener" : null, null, 0, call.LogicalCallContext, call);
                }
                Console.WriteLine("  " + call.MethodName + "(" + string.Join(", ", call.Args.Select(Show)) + ")");
                // The reply runs before the name is recorded, so a request is already answered by
                // the time Wait can return for it.
                Answer(call.MethodName);
                lock (seen)
                {
                    seen.Add(call.MethodName);
                    // Every callback wakes all waiters, and each waiter rechecks its own condition
                    // in its loop.
                    Monitor.PulseAll(seen);
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }

            /// <summary>Waits for the named callback, or an error, for up to 10 s.</summary>
            public void Wait(string name)
            {
                DateTime until = DateTime.Now.AddSeconds(10);
                lock (seen)
                {
                    // Remove consumes a single occurrence, and the requested name is tried before
                    // onError, so either one ends the wait. For example, if seen holds only
                    // onError, the first Remove fails and the second succeeds, so Wait returns. A
                    // callback recorded before Wait starts still counts, because Clear runs before
                    // the job is called.
                    while (!seen.Remove(name) && !seen.Remove("onError"))
                    {
                        // The remaining time is recomputed after each wake against a fixed
                        // deadline, so a stream of unrelated callbacks cannot stretch the wait
                        // past 10 s; Monitor.Wait returns false once that time runs out.
                        int left = (int)(until - DateTime.Now).TotalMilliseconds;
                        if (left <= 0 || !Monitor.Wait(seen, left))
                        {
                            Console.WriteLine("  (no " + name + ")");
                            return;
                        }
                    }
                }
            }

            /// <summary>Forgets the callbacks so far, before the next job starts.</summary>
            public void Clear()
            {
                lock (seen)
                {
                    seen.Clear();
                }
            }
        }

        /// <summary>
        /// Formats callback arguments recursively. IDictionary is tested first because dictionaries
        /// are also IEnumerable, and strings are excluded so they are not split into characters.
        /// For example, a map of "a" to a list of 1 and 2 prints as {a=[1, 2]}.
        /// </summary>
        static string Show(object value)
        {
            if (value is IDictionary)
            {
                IDictionary map = (IDictionary)value;
                return "{" + string.Join(", ", map.Keys.Cast<object>().Select(k => k + "=" + Show(map[k]))) + "}";
            }
            if (value is CAPK)
            {
                return "CAPK " + ((CAPK)value).rid + " " + ((CAPK)value).index;
            }
            if (value is IEnumerable && !(value is string))
            {
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Show)) + "]";
            }
            return value == null ? "null" : value.ToString();
        }

        /// <summary>What the app answers when the reader asks during a transaction or a print.</summary>
        static void Answer(string request)
        {
            // Callbacks without a case here are only printed and recorded.
            switch (request)
            {
                // Always picks the first application offered.
                case "onRequestSelectApplication": controller.selectApplication(0); break;
                case "onRequestSetAmount": Console.WriteLine("  setAmount: " + controller.setAmount(Amount())); break;
                // The format yields twelve digits, two each for year, month, day, hour, minute and
                // second.
                case "onRequestTerminalTime": controller.sendTerminalTime(DateTime.Now.ToString("yyMMddHHmmss")); break;
                case "onRequestOnlineProcess": controller.sendOnlineProcessResult("8A023030"); break;
                case "onRequestFinalConfirm": controller.sendFinalConfirmResult(true); break;
                case "onRequestPinEntry": controller.sendPinEntryResult("1234"); break;
                case "onRequestPrintData": controller.sendPrintData(PrintData()); break;
            }
        }

        /// <summary>
        /// Shared by the setAmount job and by the answer to onRequestSetAmount, so both send the
        /// same amount, currency and type.
        /// </summary>
        static Dictionary<string, object> Amount()
        {
            return new Dictionary<string, object> {
                { StringTable.Get(-1170985486), "12.34" },
                { StringTable.Get(-1170988524), "0840" },
                { StringTable.Get(-1170985596), TransactionType.GOODS } };
        }

        static byte[] Barcode()
        {
            return BBDeviceController.getBarcodeCommand(new Dictionary<string, string> {
                { StringTable.Get(-1170984185), "R42" },
                { StringTable.Get(-1170984145), "60" },
                { StringTable.Get(-1170984141), StringTable.Get(-1170984051) } });
        }

        /// <summary>
        /// A barcode, or, where the lookup stand-in leaves getBarcodeCommand without its hidden
        /// start pattern, a line of text.
        /// </summary>
        static byte[] PrintData()
        {
            try
            {
                // If getBarcodeCommand throws FormatException, the message is printed and a text
                // command is sent instead, so printing always has data.
                return Barcode();
            }
            catch (FormatException e)
            {
                Console.WriteLine("  getBarcodeCommand: " + e.Message);
                return BBDeviceController.getUnicodeCommand("RECEIPT 42");
            }
        }

        /// <summary>
        /// Clearing before the call keeps a leftover callback of the previous job from satisfying
        /// this job's wait.
        /// </summary>
        static void Step(Printer printer, string job, Action call, string callback)
        {
            Console.WriteLine(job);
            printer.Clear();
            call();
            printer.Wait(callback);
            Thread.Sleep(300);      // lets a late callback of this job print before the next
        }

        static void Main(string[] args)
        {
            // "bt" also needs the port name as the second argument; "audio" picks the jack; any
            // other value, or no argument, means USB.
            string link = args.Length > 0 ? args[0] : "usb";
            Printer printer = new Printer();
            // From here on the library reaches the listener, and so Invoke and Answer, through the
            // proxy.
            controller = BBDeviceController.getInstance((ValsaVelControllerListener)printer.GetTransparentProxy());
            Console.WriteLine("api version " + BBDeviceController.getApiVersion());
            Console.WriteLine("encodeTlv: " + BBDeviceController.encodeTlv(new Dictionary<string, string> { { "9F1A", "0840" }, { "5F2A", "0840" } }));
            Console.WriteLine("decodeTlv: " + Show(BBDeviceController.decodeTlv("9F1A0208405F2A020840")));
            Console.WriteLine("getUnicodeCommand: " + BBDeviceController.getUnicodeCommand("Tschüss").Length + " bytes");
            // Calling PrintData here shows, before any link is opened, whether the barcode or the
            // text fallback is used.
            Console.WriteLine("print data: " + PrintData().Length + " bytes");

            if (link == "bt")
            {
                // The simulated reader sits on the pty pair's other end (PORT.dev, see the README).
                new SimulatedReaders.SerialReader(args[1] + ".dev");
                Step(printer, "connectBT " + args[1], () => controller.connectBT(args[1]), "onBTConnected");
            }
            else if (link == "audio")
            {
                Console.WriteLine("startAudio");
                // No connect callback is awaited for the audio jack; a fixed pause stands in for
                // Step's wait.
                controller.startAudio();
                Thread.Sleep(500);
            }
            else
            {
                Step(printer, "startUsb", controller.startUsb, "onUsbConnected");
            }

            Step(printer, "getDeviceInfo", controller.getDeviceInfo, "onReturnDeviceInfo");
            Step(printer, "checkCard", () => controller.checkCard(new Dictionary<string, object> { { StringTable.Get(-1170988313), "30" } }), "onReturnCheckCardResult");
            Step(printer, "startEmv", () => controller.startEmv(new Dictionary<string, object>()), "onReturnTransactionResult");
            // setAmount's boolean result is printed as soon as the call returns, while Step still
            // waits for onReturnAmount.
            Step(printer, "setAmount", () => Console.WriteLine("  returned " + controller.setAmount(Amount())), "onReturnAmount");
            // The LED builder reads the count of LEDs under its own key, and the LEDs numbered from 1.
            Step(printer, "controlLED", () => controller.controlLED(new Dictionary<string, object> { { StringTable.Get(-1170957961), "01" },
                { StringTable.Get(-1170989783) + "1", new Dictionary<string, object> { { StringTable.Get(-1170989786), LEDMode.ON } } } }), "onReturnControlLEDResult");
            Step(printer, "updateTerminalSetting", () => controller.updateTerminalSetting("DF840003123456"), "onReturnUpdateTerminalSettingResult");
            Step(printer, "readTerminalSetting", () => controller.readTerminalSetting("DF8400"), "onReturnReadTerminalSettingResult");
            Step(printer, "getCAPKList", controller.getCAPKList, "onReturnCAPKList");
            Step(printer, "powerOnIcc", () => controller.powerOnIcc(new Dictionary<string, object>()), "onReturnPowerOnIccResult");
            Step(printer, "sendApdu", () => controller.sendApdu(new Dictionary<string, object> { { StringTable.Get(-1170987424), "00A404000E315041592E5359532E4444463031" } }), "onReturnApduResult");
            Step(printer, "powerOffIcc", controller.powerOffIcc, "onReturnPowerOffIccResult");
            Step(printer, "startPinEntry", () => controller.startPinEntry(new Dictionary<string, object>()), "onReturnPinEntryResult");
            // Both calls run in one action, so the wait covers the whole print; an
            // onRequestPrintData callback in between is answered by Answer with another PrintData.
            Step(printer, "startPrint, sendPrintData", () => { controller.startPrint(1, 30); controller.sendPrintData(PrintData()); }, "onReturnPrintResult");

            if (link == "bt")
            {
                Step(printer, "disconnectBT", controller.disconnectBT, "onBTDisconnected");
            }
            else if (link == "audio")
            {
                Console.WriteLine("stopAudio");
                controller.stopAudio();
            }
            else
            {
                Step(printer, "stopUsb", controller.stopUsb, "onUsbDisconnected");
            }
            // Ends the process with code 0 right away instead of returning from Main.
            Environment.Exit(0);
        }
    }
}

/*
 * Adapts native pairing callbacks to a managed PairingListener and lets that listener answer back.
 * Success, failure and cancel pass straight through on the calling thread. The LED callback turns
 * a native array of strings into LEDSequence objects and hands them, together with a
 * NativePairingListenerOveride, to the listener on a thread-pool task. The listener then confirms,
 * cancels or restarts through that object, which calls the native DLL matching the process
 * bitness.
 */
namespace melmelor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using static melmelor.Device;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class NativePairingListener
    {
        PairingListener pairingListener;

        public NativePairingListener(PairingListener pairingListener)
        {
            this.pairingListener = pairingListener;
        }

        public void onNativePairSucceeded()
        {
            pairingListener.onPairSucceeded();
        }

        public void onNativePairFailed()
        {
            pairingListener.onPairFailed();
        }

        /// <summary>
        /// sequencesString must point to exactly ten string pointers. Each string needs at least
        /// four comma-separated fields, and only an exact "1" counts as lit. A missing field or a
        /// zero pointer throws.
        /// </summary>
        public void onNativeLEDPairSequenceConfirmation(IntPtr sequencesString)
        {
            IntPtr[] items = new IntPtr[10];
            System.Runtime.InteropServices.Marshal.Copy(sequencesString, items, 0, 10);
            var sequenceList = new List<LEDSequence>();
            for (int i = 0; i < 10; i++)
            {
                string item = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(items[i]);

                string[] elems = item.Split(',');
                bool led1 = elems[0] == "1";
                bool led2 = elems[1] == "1";
                bool led3 = elems[2] == "1";
                bool led4 = elems[3] == "1";

                // The constructor takes LED 2, 3 and 4, then LED 1. For example, "1,0,0,1" sets
                // led1 and led4 to true and passes (false, false, true, true).
                LEDSequence ledseq = new LEDSequence(led2, led3, led4, led1);
                sequenceList.Add(ledseq);
            }

            var NativePairingListenerOveride = new NativePairingListenerOveride();
            // Runs the listener off the native callback thread, so this method returns to native
            // code without waiting for the user's answer.
            Task.Run(() => pairingListener.onLEDPairSequenceConfirmation(sequenceList, NativePairingListenerOveride));
        }

        public void onNativePairCancelled()
        {
            pairingListener.onPairCancelled();
        }
    }

    /// <summary>
    /// The answer object given to the listener. confirm runs the native call on a thread-pool task
    /// and returns at once, while cancel and restartLEDPairingSequence call native code on the
    /// caller's thread.
    /// </summary>
    public class NativePairingListenerOveride : LEDPairingConfirmationCallback
    {
        protected static void confirmPairing()
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.confirmPairing();
            }
            else
            {
                RUANativeX32.confirmPairing();
            }
        }

        protected static void cancelPairing()
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.cancelPairing();
            }
            else
            {
                RUANativeX32.cancelPairing();
            }
        }

        protected static void restartLEDPairingSequenceNative()
        {
            if (Environment.Is64BitProcess)
            {
                RUANativeX64.restartLEDPairingSequenceNative();
            }
            else
            {
                RUANativeX32.restartLEDPairingSequenceNative();
            }
        }

        private class RUANativeX32
        {
            [System.Runtime.InteropServices.DllImport("RUANative_x32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void confirmPairing();
            [System.Runtime.InteropServices.DllImport("RUANative_x32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void cancelPairing();
            [System.Runtime.InteropServices.DllImport("RUANative_x32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void restartLEDPairingSequenceNative();

        }

        private class RUANativeX64
        {
            [System.Runtime.InteropServices.DllImport("RUANative_x64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void confirmPairing();
            [System.Runtime.InteropServices.DllImport("RUANative_x64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void cancelPairing();
            [System.Runtime.InteropServices.DllImport("RUANative_x64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            public static extern void restartLEDPairingSequenceNative();
        }

        public void restartLEDPairingSequence()
        {
            restartLEDPairingSequenceNative();
        }

        public void confirm()
        {
            Task.Run(() => confirmPairing());
        }

        public void cancel()
        {
            cancelPairing();
        }        
    }
}

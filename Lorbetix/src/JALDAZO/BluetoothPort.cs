/*
 * Wraps a SerialPort passed in as object. write sends bytes with a 1000 ms timeout and ignores any
 * exception. Each DataReceived event reads every waiting byte into a new array and hands it to the
 * callback registered through setFunc.
 */
namespace JALDAZO
{
    using System;
    using System.IO.Ports;

    public class BluetoothPort
    {
        private System.IO.Ports.SerialPort serialPort;
        private byte[] receiveBuffer;
        private Action<byte[]> receivedCallback;

        public BluetoothPort (object port)
        {
            // The cast throws InvalidCastException unless port is a SerialPort.
            this.serialPort = (SerialPort) port;
            this.serialPort.DataReceived += new SerialDataReceivedEventHandler (this.OnDataReceived);
            this.serialPort.WriteTimeout = 0x3e8;
        }

        public bool Opened {
            get {
                return this.serialPort.IsOpen;
            }
        }
        public void write (byte[] data)
        {
            try {
                this.serialPort.Write (data, 0, data.Length);
            }
            catch {
            }
        }

        public void setFunc (Action<byte[]> receivedData)
        {
            this.receivedCallback = receivedData;
        }

        public void stop ()
        {
            if (this.serialPort != null) {
                this.serialPort.Close ();
                this.serialPort = null;
            }
        }

        private void OnDataReceived (object sender, SerialDataReceivedEventArgs e)
        {
            this.receiveBuffer = new byte[this.serialPort.BytesToRead];
            this.serialPort.Read (this.receiveBuffer, 0, this.receiveBuffer.Length);
            // setFunc must have been called before data arrives, because a null callback throws
            // here; each call receives a fresh array.
            this.receivedCallback (this.receiveBuffer);
        }
    }
}

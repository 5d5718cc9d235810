/*
 * Adapts a BluetoothPort to IPortWriter: WriteBytesAsync hands each buffer straight to the port's
 * write, while Reset and HandleText do nothing and GetState always reports 0. Only the port-taking
 * constructor stores the listener, log and port.
 */
using System.IO;

using JALDAZO;

internal sealed class BluetoothPortChannel : IPortWriter
{

    BluetoothPort mBluetoothPort;
    AudioHost mSerialStatusListener;
    AudioSink mLog;

    internal BluetoothPortChannel(AudioHost statusListener, AudioSink log, System.IO.MemoryStream mBTInputStream)
    {
    }

    internal BluetoothPortChannel(AudioHost statusListener, AudioSink log, BluetoothPort mBluetoothPort)
    {
        mSerialStatusListener = statusListener;
        mLog = log;
        this.mBluetoothPort = mBluetoothPort;
    }

   internal void HandleText(string str)
   {
   }

    internal override async void WriteBytesAsync(byte[] buffer)
    {
        mBluetoothPort.write(buffer);
    }

    internal override void Reset()
    {
    }

    internal override int GetState()
    {
        return 0;
    }
}

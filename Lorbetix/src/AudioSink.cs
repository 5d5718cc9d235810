using System.Collections.Generic;
using System.IO;
using Lorbetix.BBDevice.ClassicDesktop;

/// <summary>
/// The transport between CardReaderController and one channel: USB HID (UsbHidReader), a
/// Bluetooth serial port (BluetoothPortChannel) or the audio jack (AudioPlayer out, the first
/// stream in, polled by a DiagnosticsLogger). It writes each CommandMessage as its frame, sends the
/// messages given to enqueue one at a time, each after the reply to the one before, and hands every
/// whole message the channel receives to CardReaderController.OnPacketReceived. A SessionHandler
/// registered with the SessionManager feeds it the bytes that manager is given.
/// </summary>
internal sealed class AudioSink
{
    /// <summary>
    /// The buffer size the reader is told in its handshakes, per channel as GetChannelIndex() numbers them:
    /// USB HID, Bluetooth, audio jack.
    /// </summary>
    internal static readonly int[] BufferSizes = { 1024, 512, 256 };
    /// <summary>
    /// The same sizes by connection state; a closed transport has none.
    /// </summary>
    internal static readonly Dictionary<ConnectionState, int> StateNames = new Dictionary<ConnectionState, int>
    {
        { ConnectionState.Disconnected, 0 },
        { ConnectionState.Connected, 1024 },
        { ConnectionState.PINPAD_CONNECTED, 1024 },
        { ConnectionState.Usb, 1024 },
        { ConnectionState.Serial, 512 }
    };
    internal bool amq = true;
    private readonly AudioHost host;
    private readonly CardReaderController controller;
    private readonly ConnectionState kind;
    private readonly MemoryStream input;
    private readonly ConnectionMode2 mode;
    private readonly JALDAZO.BluetoothPort port;
    private readonly object sendLock = new object();
    private readonly Queue<CommandMessage> queue = new Queue<CommandMessage>();
    private ConnectionState state = ConnectionState.Disconnected;
    private UsbHidReader usb;
    private IPortWriter channel;
    private DiagnosticsLogger listener;

    internal AudioSink(AudioHost host, CardReaderController controller, ConnectionState kind, MemoryStream first,
        MemoryStream second, MemoryStream third, DeviceInfo device, CommandOptions options, ConnectionSettings settings,
        bool flag, object context, Dictionary<string, string> properties, string hostName, string address,
        string portName, ConnectionMode2 mode, JALDAZO.BluetoothPort port, SessionManager manager)
    {
        this.host = host;
        this.controller = controller;
        this.kind = kind;
        this.input = first;
        this.mode = mode;
        this.port = port;
        new SessionHandler(this, manager);
    }

    /// <summary>
    /// Opens the channel of the kind the transport was made for. The state is Connected while the
    /// channel is open, so a USB session that fails to start leaves it Disconnected.
    /// </summary>
    internal void Start()
    {
        if (kind == ConnectionState.Usb)
        {
            usb = new UsbHidReader(host);
            usb.SetResponseHandler(this);
            if (usb.Connect())
            {
                state = ConnectionState.Connected;
                if (!usb.TryStartSession())
                {
                    Stop();
                }
            }
        }
        else if (kind == ConnectionState.Serial)
        {
            channel = new BluetoothPortChannel(host, this, port);
            port.setFunc(OnMessageReceived);
            state = ConnectionState.Connected;
        }
        else
        {
            channel = new AudioPlayer(host, this, string.Empty, string.Empty, string.Empty, mode);
            listener = new DiagnosticsLogger(host, this, input);
            listener.EnableDiagnostics();
            state = ConnectionState.Connected;
        }
    }

    internal void Stop()
    {
        state = ConnectionState.Disconnected;
        if (usb != null)
        {
            usb.Disconnect();
        }
        if (port != null)
        {
            port.stop();
        }
        if (channel != null)
        {
            channel.Close();
        }
        if (listener != null)
        {
            listener.DisableDiagnostics();
        }
    }

    internal void Close()
    {
        Stop();
    }

    internal ConnectionState GetState()
    {
        return state;
    }

    internal ConnectionState getConnectionState()
    {
        return state;
    }

    /// <summary>
    /// The index of this transport's channel in BufferSizes.
    /// </summary>
    internal int GetChannelIndex()
    {
        return kind == ConnectionState.Usb ? 0 : kind == ConnectionState.Serial ? 1 : 2;
    }

    internal void WriteMessage(CommandMessage message)
    {
        Write(message.ToBytes());
    }

    internal void Send(CommandMessage message)
    {
        WriteMessage(message);
    }

    internal void SendHex(string hex)
    {
        Write(TlvCodec2.HexStringToBytes(hex));
    }

    /// <summary>
    /// Queues the message; it goes out at once when nothing else waits for a reply.
    /// </summary>
    internal void enqueue(CommandMessage message)
    {
        lock (queue)
        {
            queue.Enqueue(message);
            if (queue.Count > 1)
            {
                return;
            }
        }
        WriteMessage(message);
    }

    /// <summary>
    /// Sends the next queued message, if any.
    /// </summary>
    internal void SendNextQueued()
    {
        CommandMessage next = null;
        lock (queue)
        {
            if (queue.Count > 0)
            {
                queue.Dequeue();
            }
            if (queue.Count > 0)
            {
                next = queue.Peek();
            }
        }
        if (next != null)
        {
            WriteMessage(next);
        }
    }

    /// <summary>
    /// A whole message from the channel.
    /// </summary>
    internal void OnMessageReceived(byte[] data)
    {
        controller.OnPacketReceived(data, false);
        SendNextQueued();
    }

    private void Write(byte[] data)
    {
        lock (sendLock)
        {
            if (state != ConnectionState.Connected)
            {
                host.Log(LogLevel.NotConnected, string.Empty);
            }
            else if (usb != null)
            {
                usb.SetMessage(data);
                usb.SendMessage(false, 1000);
            }
            else
            {
                channel.Write(data);
            }
        }
    }
}

/*
 * Opens a USB HID device by fixed vendor and product ids, then runs a background send thread that
 * drains a queue of outbound messages and writes each one as paced feature reports. Enqueue adds
 * to the queue under queueLock and pulses, and SendLoop waits while the queue is empty or a Frame
 * is pending. After a Frame is sent it becomes pendingFrame and a 2-second timer starts;
 * ClearHeartbeatTarget clears it so sending resumes, while timer expiry reports a timeout to the
 * owner. Connect must run first, and Disconnect closes the device, wakes and joins the send
 * thread, and empties the queue.
 */
using LORBETIX_USB_HID;
using System;
using System.IO;
using System.Timers;
using System.Windows.Forms;

using System.Threading;
using System.Collections.Generic;

internal sealed class UsbHidSession
{
	private DeviceSession2 owner;

	private bool isRunning;

	private bool isConnected;

	/// <summary>
	/// Reset to 0 per session and wrapped into 0..65535 by IncrementSequence.
	/// </summary>
	private int sequenceNumber;

	private int lastIndex;

	private MemoryStream receiveBuffer;

	private Thread sendThread;

	private Thread receiveThread;

	private Thread auxiliaryThread;

	/// <summary>
	/// Appended in Enqueue and read by SendLoop, both under queueLock.
	/// </summary>
	private List<OutboundMessage> queue = new List<OutboundMessage>();

	private readonly object queueLock = new object();

    private readonly object sleepLock = new object();

    private readonly object pauseLock = new object();

	private readonly int pollIntervalMs = 20;

	/// <summary>
	/// Minimum gap in milliseconds between two feature-report writes, enforced in WriteReports.
	/// </summary>
	private readonly int writeIntervalMs = 70;

	/// <summary>
	/// Frame last sent and not yet cleared; while non-null, SendLoop holds back and Enqueue rejects
	/// further Frames.
	/// </summary>
	private Frame pendingFrame;

	private System.Timers.Timer heartbeatTimer;

	private DateTime connectedAt;

	/// <summary>
	/// Read from the device on connect and used as the length of every report buffer, so it must
	/// fit 6 header bytes, the payload and a checksum byte.
	/// </summary>
	private int outputReportSize;

	private usb_hid device;

	private DateTime lastReadTime;

	private DateTime lastWriteTime;

	/// <summary>
	/// logWriter is only opened in Connect, so when this is true WriteLog and Disconnect need a
	/// prior successful open.
	/// </summary>
	private readonly bool loggingEnabled;

	private StreamWriter logWriter;

	private readonly string vendorId = StringTable.fns(-1170986364);

	private readonly string productId = StringTable.fns(-1170986357);

	internal UsbHidSession(DeviceSession2 owner)
	{
		this.owner = owner;
	}

	internal void WriteLog(string message)
	{
		if (this.loggingEnabled)
		{
			this.logWriter.WriteLine(DateTime.Now.ToString(StringTable.fns(-1170971606)) + message);
		}
	}

    /// <summary>
    /// Blocks up to the given time on a private monitor; it returns early only if another thread
    /// pulses sleepLock.
    /// </summary>
    public void SleepFor(int milliseconds)
    {
        lock(this.sleepLock)
        {
            Monitor.Wait(this.sleepLock, milliseconds);
        }
    }

    /// <summary>
    /// Same bounded wait on pauseLock; WriteReports uses it to pace writes.
    /// </summary>
    public void WaitPause(int milliseconds)
    {
        lock (this.pauseLock)
        {
            Monitor.Wait(this.pauseLock, milliseconds);
        }
    }

	internal void Connect()
	{
		// Flags are cleared first so a failed detect or open leaves the session stopped.
		this.isRunning = false;
		this.isConnected = false;
		this.device = new usb_hid();
		this.device.Async_mode = false;
		if (!usb_hid.USB_HID_Detect(this.vendorId, this.productId))
		{
			this.owner.StartErrorAsync(ErrorCode2.DeviceUnavailable, string.Empty);
		}
		else
		{
			if (usb_hid.USB_HID_Detect(this.vendorId, this.productId) && this.device.USB_HID_Dev_Open(this.vendorId, this.productId) == usb_hid.UsbConnectStatus.TARGET_DEVICE_OPENED)
			{
				if (this.loggingEnabled)
				{
					// Creates the log file if absent, otherwise appends to it.
					if (!File.Exists(StringTable.fns(-1170938385)))
					{
						this.logWriter = new StreamWriter(StringTable.fns(-1170938385));
					}
					else
					{
						this.logWriter = File.AppendText(StringTable.fns(-1170938385));
					}
					this.logWriter.AutoFlush = true;
				}
				this.isRunning = true;
				this.isConnected = true;
				// Back-dated by one second so the first report is not delayed by the write pacing.
				this.lastReadTime = DateTime.Now.Subtract(new TimeSpan(0, 0, 1));
				this.lastWriteTime = DateTime.Now.Subtract(new TimeSpan(0, 0, 1));
				this.outputReportSize = this.device.Get_OutputReportSize();
				this.isConnected = true;
				this.StartSession();
			}
			else
			{
				// On open failure the owner gets a fresh ResultCode2 before the error is raised.
				this.owner.SetState(new ResultCode2());
				this.owner.StartErrorAsync(ErrorCode2.OpenFailed, string.Empty);
			}
		}
	}

	private void StartSession()
	{
		this.sequenceNumber = 0;
		this.lastIndex = -1;
		this.receiveBuffer = new MemoryStream();
		// The send thread starts before the initial write so messages enqueued meanwhile wait in
		// the queue.
		this.StartSendThread();
		this.InitializeReader();
		// Failures to hook the native listener are swallowed, so the session continues without
		// device-removal callbacks.
		try
		{
			NativeBridge.StartListening();
			NativeBridge.SetCallback(new NativeBridge.MessageCallback(this.HandleDeviceMessage));
		}
		catch (Exception)
		{
		}
		// If the initial byte sequence cannot be written, the session is torn down and reported
		// unavailable.
		if (!this.WriteReports(ByteConverter.HexToBytes(StringTable.fns(-1170938383))))
		{
			this.isRunning = false;
			this.Disconnect();
			this.owner.StartErrorAsync(ErrorCode2.DeviceUnavailable, string.Empty);
		}
		else
		{
			// Arms the timer only when a Frame is still pending.
			this.StartHeartbeatTimer();
			this.connectedAt = DateTime.Now;
		}
	}

	private void StartSendThread()
	{
		this.sendThread = new Thread(new ThreadStart(this.SendLoop));
		this.sendThread.Start();
	}

	private void InitializeReader()
	{
	}

	/// <summary>
	/// Returns false without queuing only when a Frame is pending and the new message's exact type
	/// is Frame; anything else is queued and wakes SendLoop.
	/// </summary>
	internal bool Enqueue(OutboundMessage message)
	{
		bool result;
		if (this.pendingFrame != null && message.GetType() == typeof(Frame))
		{
			result = false;
		}
		else
		{
			lock(this.queueLock)
			{
				this.queue.Add(message);
				Monitor.Pulse(this.queueLock);
			}
			result = true;
		}
		return result;
	}

	private bool WriteReports(byte[] data)
	{
		// Data is split into 58-byte chunks, one report each; e.g. 130 bytes gives ceil(130/58)=3
		// reports carrying 58, 58 and 14 bytes.
		byte reportCount = (byte)Math.Ceiling((double)data.Length / 58.0);
		byte reportIndex = 0;
		int chunkLength = 0;
		for (int offset = 0; offset < data.Length; offset += 58)
		{
			TimeSpan elapsed = DateTime.Now - this.lastWriteTime;
			// Waits out the rest of the interval since the last write; e.g. 30 ms elapsed waits 40
			// ms more.
			if (elapsed.Milliseconds < this.writeIntervalMs)
			{
				this.WaitPause(this.writeIntervalMs - elapsed.Milliseconds);
			}
			if (offset + 58 < data.Length)
			{
				chunkLength = 58;
			}
			else
			{
				chunkLength = data.Length - offset;
			}
			byte[] report = new byte[this.outputReportSize];
			// Layout: byte 0 is 0, byte 1 is 179, byte 2 is 0, then report count, 1-based index,
			// chunk length, payload from byte 6, checksum after the payload.
			report[0] = 0;
			report[1] = 179;
			report[2] = 0;
			report[3] = reportCount;
			report[4] = (byte)(reportIndex + 1);
			report[5] = (byte)chunkLength;
			for (int j = 0; j < chunkLength; j++)
			{
				report[6 + j] = data[offset + j];
			}
			// The checksum covers report bytes 1 through 5+chunkLength, that is the header after
			// byte 0 plus the payload.
			byte[] checksumInput = new byte[5 + chunkLength];
			for (int k = 0; k < checksumInput.Length; k++)
			{
				checksumInput[k] = report[k + 1];
			}
			report[6 + chunkLength] = Checksum3.Compute(checksumInput);
			reportIndex += 1;
			this.WriteLog(StringTable.fns(-1170941414) + BitConverter.ToString(report).Replace(StringTable.fns(-1170978182), string.Empty));
			bool written = this.device.USB_WriteFeatureReport(ref report);
			// Updated even after a failed write, so pacing also applies to the next attempt.
			this.lastWriteTime = DateTime.Now;
			if (written)
			{
				this.WriteLog(StringTable.fns(-1170941381));
			}
			else
			{
				// Stops at the first failed report; later chunks are not sent.
				this.WriteLog(StringTable.fns(-1170941334));
				bool result = false;
				return result;
			}
		}
		return true;
	}

	/// <summary>
	/// Any exception is swallowed and the message is dropped; pendingFrame is set only for an exact
	/// Frame, even if the write itself failed, since SendBytes discards WriteReports' result.
	/// </summary>
	private void SendFrame(OutboundMessage message)
	{
		try
		{
			byte[] bytes = ((Frame)message).ToWireBytes();
			this.SendBytes(bytes);
			if (message.GetType() == typeof(Frame))
			{
				this.pendingFrame = (message as Frame);
				this.StartHeartbeatTimer();
			}
		}
		catch
		{
		}
	}

	private void SendBytes(byte[] data)
	{
		this.WriteLog(StringTable.fns(-1170941288) + BitConverter.ToString(data).Replace(StringTable.fns(-1170978182), string.Empty));
		this.WriteReports(data);
	}

	/// <summary>
	/// Byte sum mod 256 subtracted from 85; e.g. {0x10, 0x20} sums to 48, giving 37.
	/// </summary>
	private byte CalculateChecksum(byte[] data)
	{
		int sum = 0;
		for (int i = 0; i < data.Length; i++)
		{
			sum += (int)data[i];
		}
		sum &= 255;
		sum = 85 - sum;
		return (byte)(sum & 255);
	}

	/// <summary>
	/// Adds twice the length before subtracting from 245; e.g. {0x10, 0x20} gives 48+4=52, then
	/// 193.
	/// </summary>
	private byte CalculateLengthChecksum(byte[] data)
	{
		int sum = 0;
		for (int i = 0; i < data.Length; i++)
		{
			sum += (int)data[i];
		}
		sum += data.Length + data.Length;
		sum &= 255;
		sum = 245 - sum;
		return (byte)(sum & 255);
	}

	/// <summary>
	/// Same as CalculateLengthChecksum but from 117; {0x10, 0x20} gives 117-52=65.
	/// </summary>
	private byte CalculateAlternateLengthChecksum(byte[] data)
	{
		int sum = 0;
		for (int i = 0; i < data.Length; i++)
		{
			sum += (int)data[i];
		}
		sum += data.Length + data.Length;
		sum &= 255;
		sum = 117 - sum;
		return (byte)(sum & 255);
	}

	private void IncrementSequence()
	{
		this.sequenceNumber = (this.sequenceNumber + 1) % 65536;
	}

	/// <summary>
	/// Fires when a Frame stays pending for 2 s; clearing it lets SendLoop continue before the
	/// timeout error is raised.
	/// </summary>
	internal void OnHeartbeatElapsed(object sender, ElapsedEventArgs e)
	{
		this.StopHeartbeatTimer();
		this.ClearHeartbeatTarget();
		this.owner.StartErrorAsync(ErrorCode2.Timeout, Messages.egx);
	}

	internal byte GetDefaultStatus()
	{
		return 0;
	}

	internal void HandleInboundEvent(InboundEvent inboundEvent)
	{
	}

	private void StartHeartbeatTimer()
	{
		// The old timer is stopped first so at most one timer from this method is live.
		this.StopHeartbeatTimer();
		if (this.pendingFrame != null)
		{
			this.heartbeatTimer = new System.Timers.Timer(2000.0);
			this.heartbeatTimer.Elapsed += new ElapsedEventHandler(this.OnHeartbeatElapsed);
			this.heartbeatTimer.Enabled = true;
		}
	}

	private void StopHeartbeatTimer()
	{
		try
		{
			if (this.heartbeatTimer != null)
			{
				this.heartbeatTimer.Elapsed -= new ElapsedEventHandler(this.OnHeartbeatElapsed);
				this.heartbeatTimer.Enabled = false;
				this.heartbeatTimer = null;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Clears under queueLock and pulses so SendLoop re-checks its wait condition and sends the
	/// next queued message.
	/// </summary>
	internal void ClearHeartbeatTarget()
	{
		lock (this.queueLock)
		{
			this.pendingFrame = null;
			Monitor.Pulse(this.queueLock);
		}
		this.StopHeartbeatTimer();
	}

	/// <summary>
	/// isRunning is cleared before the pulse so SendLoop wakes, sees it false and exits, letting
	/// Join return.
	/// </summary>
	internal void Disconnect()
	{
		if (this.loggingEnabled)
		{
			this.logWriter.Close();
		}
		this.device.USB_HID_Dev_Close();
		this.isRunning = false;
		this.StopHeartbeatTimer();
		lock (this.queueLock)
		{
			Monitor.Pulse(this.queueLock);
		}
		try
		{
			NativeBridge.StopListening();
		}
		catch (Exception)
		{
		}
		if (this.sendThread != null)
		{
			this.sendThread.Join();
			this.sendThread = null;
		}
		if (this.auxiliaryThread != null)
		{
			// The auxiliary thread reference is only dropped, not joined.
			this.auxiliaryThread = null;
		}
		if (this.receiveThread != null)
		{
			this.receiveThread.Join();
			this.receiveThread = null;
		}
		this.queue.Clear();
		this.pendingFrame = null;
	}

	/// <summary>
	/// Native callback: if the device is no longer detected, the whole session is disconnected.
	/// </summary>
	internal void HandleDeviceMessage(Message m)
	{
		this.WriteLog(StringTable.fns(-1170941276));
		if (!usb_hid.USB_HID_Detect(this.vendorId, this.productId))
		{
			this.WriteLog(StringTable.fns(-1170941237));
			this.Disconnect();
		}
		else
		{
			this.WriteLog(StringTable.fns(-1170941229));
		}
	}

	private void SendLoop()
	{
		while (this.isRunning)
		{
			lock (this.queueLock)
			{
				// Sleeps under queueLock until a message is queued and no Frame is pending, or the
				// session stops.
				while ((this.queue.Count <= 0 || this.pendingFrame != null) && this.isRunning)
				{
					Monitor.Wait(this.queueLock);
				}
			}
            if (this.isRunning)
			{
				OutboundMessage message;
				// The head is taken under the lock and sent outside it, keeping FIFO order without
				// blocking Enqueue during paced writes.
				lock (this.queueLock)
				{
					message = this.queue[0];
					this.queue.RemoveAt(0);
				}
				this.SendFrame(message);
			}
		}
	}
}

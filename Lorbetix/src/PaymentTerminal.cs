/*
 * Drives a device over a Bluetooth or USB link through one shared PaymentTerminal instance
 * obtained from GetInstance. A typical command method checks the listener, validates caller input,
 * calls Reset on frameSender, packs a payload usually led by commandPrefix and passes it to
 * SendPacket, which routes by linkMode; a false result becomes a DEVICE_BUSY error. Replies return
 * through HandleFrame, which dispatches on status and command bytes, and through Transmit, which
 * feeds data frames to frameSender. Results and errors reach the application as listener
 * callbacks, usually on a newly started thread. Longer exchanges keep their state in fields
 * between calls: paged and chunked transfers advance one piece per call, and a transaction joins
 * StartTransaction and StartTransactionRequest through amountRequested and the stored amounts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Lorbetix.BBDevice.ClassicDesktop;
using ByteDecoder = MessageCodec;
using LinkMode = Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;
using TransactionType3 = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;

internal sealed partial class PaymentTerminal
{
	/// <summary>
	/// Maps a four-character currency string to the number of fraction digits used when amounts are
	/// padded and validated. StartTransactionRequest and SendOnlineRequest reject a currency that
	/// is not a key, while SendTransactionData falls back to 2. The static constructor fills it
	/// once.
	/// </summary>
	internal static readonly Dictionary<string, int> TagLengths = new Dictionary<string, int>();

	/// <summary>
	/// Leading byte of most outgoing payloads; the page, chunk and TLV builders all write it before
	/// their own header bytes.
	/// </summary>
	private static byte commandPrefix = 0;

	/// <summary>
	/// Receives almost every result and error callback. CheckInput throws when it is null, so a
	/// listener must be set before any command method is called.
	/// </summary>
	private IBluetoothEvents listener;

	/// <summary>
	/// Second listener, used for silent device info and raw command results; the Task-based
	/// callbacks check it for null before use.
	/// </summary>
	private IDeviceEvents resultListener;

	/// <summary>
	/// Collects reply frames for the command in flight. Senders call Reset on it before sending,
	/// and Transmit compares its current command with each incoming frame.
	/// </summary>
	private FrameSender2 frameSender;

	private BluetoothLink bluetoothLink;

	private UsbLink usbLink;

	/// <summary>
	/// Compared byte-wise against thresholds from the table by CompareBytes to choose between the
	/// short and extended payload layouts in SendConfigRecord and SendOnlineRequest. StartUsb and
	/// StartUsbWithName set it to an empty array.
	/// </summary>
	internal static byte[] DeviceId = null;

	/// <summary>
	/// Selects which link SendPacket, HandleFrame and Transmit use. NONE means no link has been
	/// chosen and makes SendPacket report COMM_LINK_UNINITIALIZED.
	/// </summary>
	private LinkMode linkMode;

	/// <summary>
	/// Set when StartTransaction had to ask the listener for an amount, so the next
	/// StartTransactionRequest sends the transaction data at once instead of command 124. It is
	/// cleared after the data is sent or the transaction is cleared.
	/// </summary>
	private bool amountRequested;

	/// <summary>
	/// Amount and cashback hold the validated caller text, or the table default when the value is
	/// zero; SendTransactionData pads them to a fixed width before parsing them as hex.
	/// </summary>
	private string amount = StringTable.fns(-1170984096);

	private string cashbackAmount = StringTable.fns(-1170984096);

	/// <summary>
	/// Empty means no amount has been stored yet; StartTransaction tests this to choose between
	/// sending the data now and asking the listener for an amount.
	/// </summary>
	private string currencyCode = string.Empty;

	private TransactionType3 transactionType;

	/// <summary>
	/// Element list from the last StartTransactionRequest; it is written into the transaction
	/// payload only while IncludeTags is true.
	/// </summary>
	private DataElement[] requestedElements;

	internal bool IncludeTags;

	/// <summary>
	/// Exclusive upper bound for SetSlot; while it keeps its initial -1, every slot number is out
	/// of range.
	/// </summary>
	private int slotCount = -1;

	/// <summary>
	/// Buffer cut into 250-byte chunks by SendNextChunk. ChunkIndex is the next chunk to send,
	/// counted from 0, and ChunkCount is the total set by SendBlobData.
	/// </summary>
	internal byte[] FileData;

	internal int ChunkIndex = -1;

	internal int ChunkCount = -1;

	/// <summary>
	/// True after SendOnlineRequest and false after CancelOnlineMode; HandleFrame uses it to report
	/// replies to command 92 through OnEnableInputAmountResult instead of
	/// OnDisableInputAmountResult.
	/// </summary>
	internal bool IsOnline;

	/// <summary>
	/// Source and cursor for SendNextDataPage. pageIndex counts pages already sent and is shared
	/// with SendNextReceiptPage, so only one of the two paged transfers can be in progress at a
	/// time.
	/// </summary>
	private byte[] pageData;

	private int pageIndex;

	/// <summary>
	/// Set after SendTagTransaction has sent command 162 or 144 successfully.
	/// </summary>
	internal bool ResultPending;

	/// <summary>
	/// Chooses how StartBoolTextRequest reports card data: raw text when false, a decoded and
	/// masked number when true. EnableFilter and DisableFilter set it.
	/// </summary>
	internal static bool DecodeEnabled;

	/// <summary>
	/// When true, SendMapRequest with a string map delivers device info synchronously to the result
	/// listener instead of to listener on a new thread.
	/// </summary>
	internal static bool SilentMode = false;

	/// <summary>
	/// Set by the command-120 senders: true when no length was supplied (StartCardPayment without
	/// the length key, or SendKeyValue) and false for SendKeyWithLength.
	/// </summary>
	internal static bool ManualEntry = false;

	/// <summary>
	/// Text from the last SendMessageText; ResetSession clears it together with the device name.
	/// </summary>
	private string sessionLabel = string.Empty;

	/// <summary>
	/// Hex string whose bytes SetDeviceName publishes through OutgoingFrame's static fields.
	/// </summary>
	private string deviceName = string.Empty;

	/// <summary>
	/// Static buffer that SendStructuredRequest fills and SendNextReceiptPage pages out.
	/// </summary>
	private static byte[] receiptData;

	/// <summary>
	/// Lazily created single instance, guarded by syncRoot in GetInstance.
	/// </summary>
	private static PaymentTerminal instance = null;

	private static readonly object syncRoot = new object();

	/// <summary>
	/// Card-read mode last requested through SendMapRequest with a mode map; it starts as INSERT.
	/// </summary>
	internal wisepad_pcwd_ver1.CheckCardMode CardCheckMode = wisepad_pcwd_ver1.CheckCardMode.INSERT;

	internal CommandBuffer journal;

	/// <summary>
	/// Fills TagLengths with 170 Put calls: 19 give 0 fraction digits, 144 give 2 and 7 give 3. A
	/// static constructor runs once before first use of the type, so the table is complete before
	/// any instance method reads it.
	/// </summary>
	static PaymentTerminal()
	{
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932602), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932589), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932564), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932558), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932529), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932520), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932523), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932498), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932485), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932492), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932479), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932454), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932457), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932448), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932419), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932426), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932413), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932388), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932375), 0);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170991839), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932382), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932353), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932344), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932347), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932322), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170959221), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932309), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932316), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932303), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932278), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932281), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932272), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932243), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932250), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170932237), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935284), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935271), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170959897), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170958688), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935278), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935249), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935240), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935243), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935218), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935205), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170957209), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170957140), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935212), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935199), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170956892), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170956854), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935174), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935177), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935168), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935139), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935146), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935133), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935108), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935095), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935102), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935073), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935064), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935067), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935042), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935029), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935036), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935023), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934998), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935001), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934992), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934963), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934970), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934957), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934932), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934919), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934926), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934897), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934888), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934891), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934866), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934853), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934860), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934847), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934822), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934825), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934816), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934787), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934794), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935805), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935780), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935767), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935774), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935745), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935736), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935739), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935714), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935701), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935708), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935695), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935670), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935673), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935664), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935635), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935642), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935629), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935604), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935591), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935598), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935569), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935560), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935563), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935538), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935525), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935532), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935519), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935494), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935497), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935488), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935459), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935466), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935453), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935428), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935415), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935422), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935393), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935384), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935387), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935362), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935349), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935356), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935343), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935318), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935321), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170935312), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934259), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934266), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934253), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934228), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934215), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934222), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934193), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934184), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934187), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934162), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934149), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934156), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934143), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934118), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934121), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934112), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934083), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934090), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934077), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934052), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934039), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934046), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934017), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934008), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170934011), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933986), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933973), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933980), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933967), 2);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933942), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933945), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933936), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933907), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933914), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933901), 3);
		DictionaryHelper.Put(TagLengths, StringTable.fns(-1170933876), 3);
	}

	/// <summary>
	/// Reached only through GetInstance. Both links get a back reference to this object,
	/// ResetSession clears the session label and the device name statics on OutgoingFrame, and
	/// linkMode starts at NONE, so SendPacket reports COMM_LINK_UNINITIALIZED until StartBluetooth
	/// or a StartUsb method chooses a link.
	/// </summary>
	private PaymentTerminal()
	{
		this.SetListener(this.GetListener());
		this.bluetoothLink = new BluetoothLink(this);
		this.usbLink = new UsbLink(this);
		this.ResetSession();
		this.frameSender = new FrameSender2(this);
		this.linkMode = LinkMode.NONE;
		this.journal = new CommandBuffer();
	}

	/// <summary>
	/// get the instance
	/// </summary>
	/// <returns> the instance</returns>
	internal static PaymentTerminal GetInstance()
	{
		// The lock makes concurrent first calls agree on one instance instead of each building its
		// own links and sender.
		lock (syncRoot)
		{
			if (instance == null)
			{
				instance = new PaymentTerminal();
			}

			return instance;
		}
	}

	internal BluetoothLink GetBluetoothLink()
	{
		return this.bluetoothLink;
	}

	internal IBluetoothEvents GetListener()
	{
		return this.listener;
	}

	internal void SetListener(IBluetoothEvents listener)
	{
		this.listener = listener;
	}

	internal IDeviceEvents GetResultListener()
	{
		return this.resultListener;
	}

	internal void SetResultListener(IDeviceEvents listener)
	{
		this.resultListener = listener;
	}

	internal void SetLinkMode(LinkMode mode)
	{
		this.linkMode = mode;
	}

	/// <summary>
	/// Throws NullReferenceException when checkListener is true and no listener is set; in every
	/// other case it returns true.
	/// </summary>
	private bool CheckInput(bool checkListener, bool checkDevice, bool checkPacket)
	{
		if (checkListener && this.listener == null)
		{
			throw new NullReferenceException(StringTable.fns(-1170984410));
		}

		return true;
	}

	/// <summary>
	/// Routes a packet to the chosen link and returns that link's result; callers treat false as
	/// DEVICE_BUSY. With no link chosen it queues COMM_LINK_UNINITIALIZED and still returns true,
	/// so the caller does not add a second DEVICE_BUSY error.
	/// </summary>
	internal bool SendPacket(KeyDerivationBase packet)
	{
		if (this.linkMode == LinkMode.BLUETOOTH)
		{
			return this.bluetoothLink.SendPacket(packet);
		}

		if (this.linkMode == LinkMode.USB)
		{
			return this.usbLink.SendPacket(packet);
		}

		this.StartErrorRequest(DeviceError.COMM_LINK_UNINITIALIZED, string.Empty);

		return true;
	}

	internal void SendCommand(byte code)
	{
		this.SendPacket(new DerivedKeyProvider(code, 0));
	}

	internal void SendCommandWithFlag(byte code)
	{
		this.SendPacket(new DerivedKeyProvider(code, 242));
	}

	/// <summary>
	/// Dispatches a frame received from the device by its status byte and command byte.
	/// Status 240/242 and 241 are routed to the link, 243 is a communication error, 244 is ignored,
	/// 245 means accepted and 246 means rejected. Anything else falls to the last branch.
	/// </summary>
	internal void HandleFrame(DerivedKeyProvider frame)
	{
		if (frame.Status == 240 || frame.Status == 242)
		{
			// Command 255 with a ready status is dropped without notifying either link.
			if (frame.Command == 255)
			{
				return;
			}

			if (this.linkMode == LinkMode.BLUETOOTH)
			{
				this.bluetoothLink.OnReadyStatus(null, null);
				return;
			}

			if (this.linkMode == LinkMode.USB)
			{
				this.usbLink.OnReadyStatus(null, null);
				return;
			}
		}
		else if (frame.Status == 241)
		{
			if (this.linkMode == LinkMode.BLUETOOTH)
			{
				// A rejection is acted on only when it answers the command the link last sent; a
				// 241 for any other command produces no callback and no link reply.
				if (this.bluetoothLink.GetLastCommand() == frame.Command)
				{
					if (frame.Command == 126)
					{
						this.StartBoolRequest(false);
					}
					else if (frame.Command == 92)
					{
						// Command 92 both enters and leaves online mode, so IsOnline picks which
						// listener result reports the rejection.
						if (this.IsOnline)
						{
							this.StartBoolSignal(false);
						}
						else
						{
							this.StartBoolReport(false);
						}
					}
					else if (frame.Command == 80)
					{
						// Rejection of command 80, which SendMessageText sends, clears the session
						// label and device name before the connected callback runs.
						this.BeginCloseLink();
					}
					else
					{
						this.StartErrorRequest(DeviceError.CMD_NOT_AVAILABLE, string.Empty);
					}

					// The link is notified after the listener callbacks have been started on their
					// own threads.
					this.bluetoothLink.OnStatusReply(frame);
					return;
				}
			}
			else if (this.linkMode == LinkMode.USB && this.usbLink.GetLastCommand() == frame.Command)
			{
				if (frame.Command == 126)
				{
					this.StartBoolRequest(false);
				}
				else if (frame.Command == 92)
				{
					if (this.IsOnline)
					{
						this.StartBoolSignal(false);
					}
					else
					{
						this.StartBoolReport(false);
					}
				}
				else
				{
					this.StartErrorRequest(DeviceError.CMD_NOT_AVAILABLE, string.Empty);
				}

				this.usbLink.OnStatusReply(frame);
				return;
			}
		}
		else if (frame.Status == 243)
		{
			// The error callback is queued before the link is notified, and the link is notified
			// without any check of the command byte.
			this.StartErrorRequest(DeviceError.COMM_ERROR, Messages.efy);

			if (this.linkMode == LinkMode.BLUETOOTH)
			{
				this.bluetoothLink.OnStatusReply(frame);
				return;
			}

			if (this.linkMode == LinkMode.USB)
			{
				this.usbLink.OnStatusReply(frame);
				return;
			}
		}
		else if (frame.Status != 244)
		{
			if (frame.Status == 245)
			{
				if (frame.Command == 126)
				{
					this.StartBoolRequest(true);
				}
				else if (frame.Command == 92)
				{
					if (this.IsOnline)
					{
						this.StartBoolSignal(true);
					}
					else
					{
						this.StartBoolReport(true);
					}
				}
				else if (frame.Command == 104)
				{
					// Acceptance of a receipt page (command 104) sends the next one, so a
					// SendStructuredRequest transfer advances one page per accepted reply until
					// SendNextReceiptPage finds nothing left.
					this.SendNextReceiptPage();
				}

				// OnReaderAcknowledgement with ACCEPTED fires for every 245 frame, in addition to
				// any command-specific result started above.
				this.StartDpRequest(ReaderState.ACCEPTED);

				if (this.linkMode == LinkMode.BLUETOOTH)
				{
					this.bluetoothLink.OnStatusReply(frame);
					return;
				}

				if (this.linkMode == LinkMode.USB)
				{
					this.usbLink.OnStatusReply(frame);
					return;
				}
			}
			else if (frame.Status == 246)
			{
				this.StartDpRequest(ReaderState.REJECTED);

				if (this.linkMode == LinkMode.BLUETOOTH)
				{
					this.bluetoothLink.OnStatusReply(frame);
					return;
				}

				if (this.linkMode == LinkMode.USB)
				{
					this.usbLink.OnStatusReply(frame);
					return;
				}
			}
			else if (frame.GetStatus() == 248)
			{
				// Statuses 248 and 249 carry session results; only the Bluetooth link is told
				// about them.
				this.StartOgTextRequest(AuthRecord.CONFIRMED, string.Empty);

				if (this.linkMode == LinkMode.BLUETOOTH)
				{
					this.bluetoothLink.OnStatusReply(frame);
					return;
				}
			}
			else if (frame.GetStatus() == 249)
			{
				this.StartOgTextRequest(AuthRecord.INVALID_VENDOR_TOKEN, string.Empty);

				if (this.linkMode == LinkMode.BLUETOOTH)
				{
					this.bluetoothLink.OnStatusReply(frame);
					return;
				}
			}
			else
			{
				// Any other status is handed to the link first, and the same result callbacks as
				// for 245 follow. Here the receipt check uses GetCommand() instead of Command.
				if (this.linkMode == LinkMode.BLUETOOTH)
				{
					this.bluetoothLink.OnStatusReply(frame);
				}
				else if (this.linkMode == LinkMode.USB)
				{
					this.usbLink.OnStatusReply(frame);
				}

				if (frame.Command == 126)
				{
					this.StartBoolRequest(true);
					return;
				}

				if (frame.Command == 92)
				{
					if (this.IsOnline)
					{
						this.StartBoolSignal(true);
						return;
					}

					this.StartBoolReport(true);
					return;
				}

				if (frame.GetCommand() == 104)
				{
					this.SendNextReceiptPage();
				}
			}
		}
	}

	/// <summary>
	/// Feeds an incoming data frame to frameSender. The link is told a data reply arrived when the
	/// frame's command differs from the one being collected, or when the frame's status is 0;
	/// further frames of the same command with a nonzero status are only appended.
	/// </summary>
	internal void Transmit(OutgoingFrame frame)
	{
		if (this.frameSender.GetCommand() != frame.Command || frame.Status == 0)
		{
			if (this.linkMode == LinkMode.BLUETOOTH)
			{
				this.bluetoothLink.OnDataReply();
			}
			else if (this.linkMode == LinkMode.USB)
			{
				this.usbLink.OnDataReply();
			}
		}

		this.frameSender.AddFrame(frame);
	}

	/// <summary>
	/// Compares two byte arrays as unsigned values over left's length and returns -1, 0 or 1. A
	/// null left gives -1 and an empty left gives 0, so while DeviceId is the empty array set by
	/// StartUsb every &gt;= 0 threshold test passes. Example: {1, 2} against {1, 3} is decided at
	/// the second byte, where 2 &lt; 3 gives -1.
	/// </summary>
	internal static int CompareBytes(byte[] left, byte[] right)
	{
		if (left == null)
		{
			return -1;
		}

		for (int i = 0; i < left.Length; i++)
		{
			if ((left[i] & 255) > (right[i] & 255))
			{
				return 1;
			}

			if ((left[i] & 255) < (right[i] & 255))
			{
				return -1;
			}
		}

		return 0;
	}

	/// <summary>
	/// Puts the amount fields back to their no-transaction state; the empty currencyCode is what
	/// makes StartTransaction ask the listener for an amount again.
	/// </summary>
	private void ResetAmounts()
	{
		this.amount = StringTable.fns(-1170984096);
		this.cashbackAmount = StringTable.fns(-1170984096);
		this.currencyCode = string.Empty;
	}

	/// <summary>
	/// Builds the fixed-width digit string that SendTransactionData parses as hex. The text is
	/// split at the table separator, the integer part is left-padded with the table pad string
	/// until it has at least 12 - exponent characters, and the fraction is right-padded until it
	/// has at least exponent characters. With exponent 2 the integer part must reach 10 characters
	/// and the fraction 2, giving 12 characters, which parse to 6 bytes.
	/// </summary>
	private static string PadAmount(string text, int exponent)
	{
		int separator = text.IndexOf(StringTable.fns(-1170984362));
		string integerPart;
		string fractionPart = string.Empty;

		if (separator != -1)
		{
			integerPart = text.Substring(0, separator);
			fractionPart = text.Substring(separator + 1);
		}
		else
		{
			integerPart = text;
		}

		while (integerPart.Length < 12 - exponent)
		{
			integerPart = StringTable.fns(-1170984096) + integerPart;
		}

		while (fractionPart.Length < exponent)
		{
			fractionPart += StringTable.fns(-1170984096);
		}

		return integerPart + fractionPart;
	}

	/// <summary>
	/// Packs the stored transaction into command 4: amount bytes, cashback bytes, currency bytes
	/// and a one-byte type code, then, when IncludeTags is set and elements exist, the exponent,
	/// the element count and each element's code from ElementCodes.bxo.
	/// </summary>
	private void SendTransactionData()
	{
		string currency = this.currencyCode;
		TransactionType3 type = this.transactionType;
		int exponent = 2;

		// A currency missing from TagLengths falls back to two fraction digits here instead of
		// failing.
		if (TagLengths.ContainsKey(currency))
		{
			exponent = TagLengths[currency];
		}

		byte[] amountBytes = ByteDecoder.ParseHex(PadAmount(this.amount, exponent));
		byte[] cashbackBytes = ByteDecoder.ParseHex(PadAmount(this.cashbackAmount, exponent));

		MemoryStream stream = new MemoryStream();

		// The currency is checked only after the amounts were parsed; on failure nothing is sent
		// and the stored amounts stay in place.
		if (!MessageCodec.IsValidHex(currency))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		byte[] currencyBytes = ByteDecoder.ParseHex(currency);

		// -1 remains for a type not listed below; then neither amounts, currency nor type byte are
		// written, and only the optional element block follows.
		int typeCode = -1;

		switch (type)
		{
		case TransactionType3.GOODS:
			typeCode = 4;
			break;
		case TransactionType3.SERVICES:
			typeCode = 8;
			break;
		case TransactionType3.CASHBACK:
			typeCode = 2;
			break;
		case TransactionType3.INQUIRY:
			typeCode = 6;
			break;
		case TransactionType3.TRANSFER:
			typeCode = 16;
			break;
		case TransactionType3.PAYMENT:
			typeCode = 18;
			break;
		case TransactionType3.REFUND:
			typeCode = 20;
			break;
		case TransactionType3.CASH:
			typeCode = 23;
			break;
		case TransactionType3.VOID:
			typeCode = 90;
			break;
		case TransactionType3.REVERSAL:
			typeCode = 91;
			break;
		}

		if (typeCode >= 0)
		{
			// An inquiry carries no amount: two 6-byte zero blocks stand where the padded amounts
			// go, the same size a 12-digit padded amount parses to.
			if (type == TransactionType3.INQUIRY)
			{
				stream.Write(new byte[6], 0, 6);
				stream.Write(new byte[6], 0, 6);
			}
			else
			{
				stream.Write(amountBytes, 0, amountBytes.Length);
				stream.Write(cashbackBytes, 0, cashbackBytes.Length);
			}

			stream.Write(currencyBytes, 0, currencyBytes.Length);
			stream.WriteByte((byte)typeCode);
		}

		if (this.IncludeTags && this.requestedElements != null)
		{
			stream.WriteByte((byte)exponent);
			stream.WriteByte((byte)this.requestedElements.Length);

			foreach (DataElement element in this.requestedElements)
			{
				byte[] elementCode = ElementCodes.bxo[element];
				stream.Write(elementCode, 0, elementCode.Length);
			}
		}

		// Reset precedes the send so the reply to command 4 is collected from a reset sender;
		// amountRequested is cleared so a later StartTransactionRequest goes back to sending
		// command 124 first.
		this.frameSender.Reset();
		this.SendPacket(new OutgoingFrame((byte)4, stream.ToArray()));
		this.amountRequested = false;
		this.ResetAmounts();
	}

	/// <summary>
	/// Sends the next 240-byte page of pageData as command 66, after a header of prefix, total page
	/// count and page number. For 500 bytes there are ceil(500 / 240) = 3 pages of 240, 240 and 20
	/// bytes; at pageIndex 3 the size is 500 - 720, which is negative, so the call returns without
	/// sending.
	/// </summary>
	internal void SendNextDataPage()
	{
		int size;

		if (this.pageIndex * 240 + 240 > this.pageData.Length)
		{
			size = this.pageData.Length - this.pageIndex * 240;
		}
		else
		{
			size = 240;
		}

		if (size <= 0)
		{
			return;
		}

		byte[] page = new byte[size];
		Array.Copy(this.pageData, this.pageIndex * 240, page, 0, size);

		this.frameSender.Reset();

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte((byte)Math.Ceiling(this.pageData.Length / 240d));
		// pageIndex is advanced before it is written, so the first page carries 1 and the last
		// carries the page count.
		this.pageIndex++;
		stream.WriteByte((byte)this.pageIndex);
		stream.Write(page, 0, page.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)66, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Same paging as SendNextDataPage, but over the static receiptData and command 104.
	/// HandleFrame calls it again whenever a command-104 reply is accepted, which chains the pages.
	/// </summary>
	internal void SendNextReceiptPage()
	{
		int size;

		if (this.pageIndex * 240 + 240 > receiptData.Length)
		{
			size = receiptData.Length - this.pageIndex * 240;
		}
		else
		{
			size = 240;
		}

		if (size <= 0)
		{
			return;
		}

		byte[] page = new byte[size];
		Array.Copy(receiptData, this.pageIndex * 240, page, 0, size);

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte((byte)Math.Ceiling(receiptData.Length / 240d));
		this.pageIndex++;
		stream.WriteByte((byte)this.pageIndex);
		stream.Write(page, 0, size);

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)104, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Sends the next 250-byte chunk of FileData as command 94, after a header of prefix, chunk
	/// count and chunk number counted from 1. For 600 bytes ChunkCount is 3 and the chunks are 250,
	/// 250 and 100 bytes; once ChunkIndex reaches ChunkCount, further calls report UNKNOWN.
	/// </summary>
	internal void SendNextChunk()
	{
		if (this.FileData == null)
		{
			this.StartErrorRequest(DeviceError.UNKNOWN, string.Empty);
			return;
		}

		if (this.ChunkIndex >= this.ChunkCount)
		{
			this.StartErrorRequest(DeviceError.UNKNOWN, string.Empty);
			return;
		}

		int size = Math.Min(250, this.FileData.Length - this.ChunkIndex * 250);
		byte[] chunk = new byte[size];
		Array.Copy(this.FileData, this.ChunkIndex * 250, chunk, 0, size);
		this.ChunkIndex++;

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte((byte)this.ChunkCount);
		stream.WriteByte((byte)this.ChunkIndex);
		stream.Write(chunk, 0, chunk.Length);

		this.frameSender.Reset();

		// The send happens on a new thread after a 100 ms pause, so this method returns before the
		// chunk goes out and any DEVICE_BUSY error arrives later; the lambda captures the finished
		// stream.
		new Thread(() =>
		{
			try
			{
				Thread.Sleep(100);
			}
			catch
			{
			}

			if (!this.SendPacket(new OutgoingFrame((byte)94, stream.ToArray())))
			{
				this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
			}
		}).Start();
	}

	/// <summary>
	/// Accepts only a non-empty hex string and sends its bytes after the prefix as command 144.
	/// Unlike most senders, it does not call frameSender.Reset() first.
	/// </summary>
	internal void SendHexPayload(string payload)
	{
		if (payload == null || payload.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (!MessageCodec.IsValidHex(payload))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		byte[] data = ByteDecoder.ParseHex(payload);
		stream.Write(data, 0, data.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)144, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Sets the static SilentMode flag before sending command 8 with only the prefix.
	/// DisableSilentMode sends the same bytes, so the flag, not the payload, decides whether
	/// SendMapRequest delivers device info synchronously to the result listener.
	/// </summary>
	internal void EnableSilentMode()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();
		SilentMode = true;

		if (!this.SendPacket(new OutgoingFrame((byte)8, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Called when HandleFrame sees command 80 rejected on the Bluetooth link: the session is
	/// cleared on the calling thread and OnBluetoothConnected follows on a new thread.
	/// </summary>
	internal void BeginCloseLink()
	{
		this.ResetSession();
		new Thread(() => this.GetListener().OnBluetoothConnected()).Start();
	}

	/// <summary>
	/// The link mode and amounts are reset on the new thread, so right after this returns
	/// IsConnected can still report true until that thread runs and calls OnBluetoothDisconnected.
	/// </summary>
	internal void BeginResetLink()
	{
		this.ResetSession();
		new Thread(() =>
		{
			this.SetLinkMode(LinkMode.NONE);
			this.ResetAmounts();
			this.GetListener().OnBluetoothDisconnected();
		}).Start();
	}

	/// <summary>
	/// The session is cleared on the caller's thread, then a background thread waits 300 ms before
	/// raising OnUsbConnected.
	/// </summary>
	internal void BeginDelayedNotify()
	{
		this.ResetSession();
		new Thread(() =>
		{
			Thread.Sleep(300);
			this.GetListener().OnUsbConnected();
		}).Start();
	}

	internal void ClearStatusA()
	{
	}

	internal void ClearStatusB()
	{
	}

	internal void ClearStatusC()
	{
	}

	internal void ClearStatusD(string text)
	{
	}

	/// <summary>
	/// USB counterpart of BeginResetLink: the same reset happens on a new thread before
	/// OnUsbDisconnected, with the same window in which linkMode still holds its old value.
	/// </summary>
	internal void BeginDisconnect()
	{
		this.ResetSession();
		new Thread(() =>
		{
			this.SetLinkMode(LinkMode.NONE);
			this.ResetAmounts();
			this.GetListener().OnUsbDisconnected();
		}).Start();
	}

	/// <summary>
	/// Takes two thread hops: one thread calls StartFqMapRequest with no data map, and that starts
	/// another thread for OnCheckCardResult.
	/// </summary>
	internal void StartFqRequest(CardReadInfo info)
	{
		new Thread(() => this.StartFqMapRequest(info, null)).Start();
	}

	internal void StartFqMapRequest(CardReadInfo info, Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnCheckCardResult(info, data)).Start();
	}

	/// <summary>
	/// Each callback starter below runs one listener call on a new thread, so two results raised
	/// back to back may reach the listener in either order; GetListener is read on that thread, not
	/// when the method is called.
	/// </summary>
	internal void StartBoolRequest(bool flag)
	{
		new Thread(() => this.GetListener().OnCancelCheckCardResult(flag)).Start();
	}

	internal void StartBoolMapRequest(bool flag, Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnEncryptResult(flag, data)).Start();
	}

	internal void StartRsRequest(ErrorInfo info)
	{
		new Thread(() => this.StartRsTextRequest(info, string.Empty)).Start();
	}

	internal void StartRsTextRequest(ErrorInfo info, string text)
	{
		new Thread(() => this.GetListener().__n916181db89e131eb3f7b86ae(info, text)).Start();
	}

	/// <summary>
	/// In silent mode the caller's own dictionary gets an extra entry holding the text of false,
	/// then the result listener is called on the current thread; any exception there, including one
	/// from a missing result listener, becomes an UNKNOWN error sent straight to listener.
	/// Otherwise OnDeviceInfo runs on a new thread with the map unchanged.
	/// </summary>
	internal void SendMapRequest(Dictionary<string, string> data)
	{
		if (SilentMode)
		{
			try
			{
				DictionaryHelper.Put(data, StringTable.fns(-1170964620), false.ToString());
				this.GetResultListener().OnSilentDeviceInfo(data);
			}
			catch (Exception)
			{
				this.GetListener().OnError(DeviceError.UNKNOWN, string.Empty);
			}
		}
		else
		{
			new Thread(() => this.GetListener().OnDeviceInfo(data)).Start();
		}
	}

	internal void StartOlRequest(TrackRecord record, Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnTransactionResult(record, data)).Start();
	}

	internal void StartTextEvent(string text)
	{
		new Thread(() => this.GetListener().OnBatchData(text)).Start();
	}

	internal void StartTextRetry(string text)
	{
		new Thread(() => this.GetListener().__n10f1cd21146c19a00a396456(text)).Start();
	}

	internal void StartTextSignal(string text)
	{
		new Thread(() => this.GetListener().OnReversalData(text)).Start();
	}

	internal void StartBoolNotify(bool flag)
	{
		new Thread(() => this.GetListener().__n10f1cd21146c19a00a396456(flag)).Start();
	}

	internal void StartMapMessage(ChipInfo info, Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnPinEntryResult(info, data)).Start();
	}

	internal void StartBoolMapNotify(bool flag, Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnInjectSessionKeyResult(flag, data)).Start();
	}

	internal void StartEgRequest(EmvRecord record)
	{
		new Thread(() => this.GetListener().OnPrintResult(record)).Start();
	}

	internal void StartCardPayment(Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnBatchDataFields(data)).Start();
	}

	internal void StartGkRequest(TransactionRequest request)
	{
		new Thread(() => this.GetListener().OnUpdateTerminalSettingResult(request)).Start();
	}

	internal void StartGkTextRequest(TransactionRequest request, string text)
	{
		new Thread(() => this.GetListener().OnReadTerminalSettingResult(request, text)).Start();
	}

	internal void StartBoolSignal(bool flag)
	{
		new Thread(() => this.GetListener().OnEnableInputAmountResult(flag)).Start();
	}

	internal void StartBoolReport(bool flag)
	{
		new Thread(() => this.GetListener().OnDisableInputAmountResult(flag)).Start();
	}

	internal void StartPacketListRequest(List<CapkRecord> records)
	{
		new Thread(() => this.GetListener().OnCapkList(records)).Start();
	}

	internal void StartPacketRequest(CapkRecord record)
	{
		new Thread(() => this.GetListener().OnCapkDetail(record)).Start();
	}

	internal void StartIdText(string text)
	{
		new Thread(() => this.GetListener().OnCapkLocation(text)).Start();
	}

	internal void StartFlagRequest(bool flag)
	{
		new Thread(() => this.GetListener().OnUpdateCapkResult(flag)).Start();
	}

	internal void SendConfigRecord(Dictionary<string, string> data)
	{
		new Thread(() => this.GetListener().OnEmvReportList(data)).Start();
	}

	internal void StartHcText(string text)
	{
		new Thread(() => this.GetListener().OnEmvReport(text)).Start();
	}

	internal void StartRoTextRequest(PinRecord record, string text)
	{
		new Thread(() => this.GetListener().OnPhoneNumberResult(record, text)).Start();
	}

	/// <summary>
	/// When DecodeEnabled is false the raw text goes to OnEmvCardDataResult. When true, the text is
	/// decoded as a tag map and one entry is taken; every f or F becomes X, and the last character
	/// is dropped while the value ends with the table suffix before it goes to OnEmvCardNumber. A
	/// false flag or a missing entry is reported as false with an empty string.
	/// </summary>
	internal void StartBoolTextRequest(bool flag, string text)
	{
		if (!DecodeEnabled)
		{
			new Thread(() => this.GetListener().OnEmvCardDataResult(flag, text)).Start();
			return;
		}

		new Thread(() =>
		{
			if (!flag)
			{
				this.GetListener().OnEmvCardNumber(false, string.Empty);
				return;
			}

			string value = DictionaryHelper.Get(PaymentTerminal.DecodeTagMap(text), StringTable.fns(-1170977848));

			if (value == null)
			{
				this.GetListener().OnEmvCardNumber(false, string.Empty);
				return;
			}

			value = value.Replace('f', 'X').Replace('F', 'X');

			while (value.EndsWith(StringTable.fns(-1170970625)))
			{
				value = DictionaryHelper.Substring(value, 0, value.Length - 1);
			}

			this.GetListener().OnEmvCardNumber(true, value);
		}).Start();
	}

	internal void StartBoolTextNotify(bool flag, string text)
	{
		new Thread(() => this.GetListener().OnEmvCardNumber(flag, text)).Start();
	}

	/// <summary>
	/// The holder objects in these starters carry the arguments into the Run method started on the
	/// new thread, as lambdas do for the other callbacks.
	/// </summary>
	internal void StartPaymentRequest(bool flag, string text, string suffix, int count)
	{
		new Thread(new DisplayArgs() { Owner = this, Flag = flag, Text = text, Suffix = suffix, Count = count }.Run).Start();
	}

	internal void StartWriteFlagRequest(bool flag)
	{
		new Thread(new FlagHolder() { Owner = this, Flag = flag }.Run).Start();
	}

	internal void StartBoolMapRequest(bool flag, Dictionary<string, object> data)
	{
		new Thread(new ObjectMapHolder() { Owner = this, Flag = flag, Map = data }.Run).Start();
	}

	internal void StartPacketListRequest(List<string> items)
	{
		new Thread(new StringListHolder() { Owner = this, List = items }.Run).Start();
	}

	/// <summary>
	/// First half of a two-step transaction. If StartTransactionRequest already stored a currency,
	/// the data is sent now; otherwise amountRequested is set and the listener is asked for an
	/// amount, and its later StartTransactionRequest call sends the data directly because it sees
	/// the flag.
	/// </summary>
	internal void StartTransaction()
	{
		if (this.currencyCode != string.Empty)
		{
			this.SendTransactionData();
			return;
		}

		new Thread(() =>
		{
			this.amountRequested = true;
			this.GetListener().OnRequestSetAmount();
		}).Start();
	}

	internal void StartCcRequest(CardSummary summary)
	{
		new Thread(new CommandClosure() { Owner = this, Command = summary }.Run).Start();
	}

	/// <summary>
	/// SetFlagOne(true) runs on a new thread, so that command goes out asynchronously and any
	/// DEVICE_BUSY error from it is also raised later.
	/// </summary>
	internal void StartCloseWithFlag()
	{
		new Thread(() => this.SetFlagOne(true)).Start();
	}

	internal void StartHyText(string text)
	{
		new Thread(new TextHolder() { Owner = this, Text = text }.Run).Start();
	}

	internal void StartEventPulse()
	{
		new Thread(() => this.GetListener().OnRequestTerminalTime()).Start();
	}

	internal void StartPsRequest(PayloadInfo payload)
	{
		new Thread(new PsClosure() { Owner = this, Payload = payload }.Run).Start();
	}

	internal void StartStatusPulse()
	{
		new Thread(() => this.GetListener().OnRequestClearDisplay()).Start();
	}

	internal void StartGqText(string text)
	{
		new Thread(() => this.GetListener().__nc3b0a0c1bd7f7ea0d36eda51(text)).Start();
	}

	internal void StartGxText(string text)
	{
		new Thread(() => this.GetListener().__n7469bef50cf1c0fd62e5a8a5(text)).Start();
	}

	internal void StartStatusCycle()
	{
		new Thread(() => this.GetListener().OnRequestFinalConfirm()).Start();
	}

	internal void StartHeText(string text)
	{
		new Thread(() => this.GetListener().__nf35803fcc012470596320b74(text)).Start();
	}

	internal void StartIntBoolRequest(int count, bool flag)
	{
		new Thread(() => this.GetListener().OnRequestPrintData(count, flag)).Start();
	}

	internal void StartLoopPulse()
	{
		new Thread(() => this.GetListener().OnPrintDataEnd()).Start();
	}

	internal void StartCardModeRequest(wisepad_pcwd_ver1.CheckCardMode mode)
	{
		new Thread(() => this.GetListener().OnWaitingForCard(mode)).Start();
	}

	internal void StartLoopCycle()
	{
		new Thread(() => this.GetListener().__nf35803fcc012470596320b74()).Start();
	}

	internal void StartDpRequest(ReaderState state)
	{
		new Thread(() => this.GetListener().OnReaderAcknowledgement(state)).Start();
	}

	internal void StartResetCycle()
	{
		new Thread(() => this.GetListener().OnSessionInitialized()).Start();
	}

	internal void StartOgTextRequest(AuthRecord record, string text)
	{
		new Thread(() => this.GetListener().OnSessionError(record, text)).Start();
	}

	internal void StartErrorRequest(DeviceError error, string text)
	{
		new Thread(() => this.GetListener().OnError(error, text)).Start();
	}

	/// <summary>
	/// Uses a Task instead of a Thread and reports to resultListener; with no result listener set,
	/// listener receives UNKNOWN instead.
	/// </summary>
	internal void StartBoolTextTask(bool flag, string text)
	{
		new Task(() =>
		{
			if (this.resultListener != null)
			{
				this.resultListener.OnRawCommandResult(flag, text);
				return;
			}

			this.GetListener().OnError(DeviceError.UNKNOWN, string.Empty);
		}).Start();
	}

	/// <summary>
	/// With no result listener set, the map is dropped without any error.
	/// </summary>
	internal void SendOnlineRequest(Dictionary<string, string> data)
	{
		new Task(() =>
		{
			if (this.resultListener != null)
			{
				this.resultListener.OnSilentDeviceInfo(data);
			}
		}).Start();
	}

	internal void DisableSilentMode()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();
		SilentMode = false;

		if (!this.SendPacket(new OutgoingFrame((byte)8, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Second half of a transaction: validates and stores amount, cashback, currency, type and
	/// elements, then either sends the data at once when the listener was asked for an amount, or
	/// sends command 124 with the prefix and waits for StartTransaction. Bad input returns false
	/// after an error callback.
	/// </summary>
	internal bool StartTransactionRequest(string amountText, string cashbackText, string currency, TransactionType3 type, DataElement[] elements)
	{
		if (!this.CheckInput(true, true, true))
		{
			return false;
		}

		// Empty or null amounts become the table default, and commas are turned into dots before
		// validation; parsing below uses the invariant culture, which reads a dot as the decimal
		// separator.
		if (amountText == null || amountText == string.Empty)
		{
			amountText = StringTable.fns(-1170984096);
		}

		if (cashbackText == null || cashbackText == string.Empty)
		{
			cashbackText = StringTable.fns(-1170984096);
		}

		amountText = amountText.Replace(',', '.');
		cashbackText = cashbackText.Replace(',', '.');

		// Shorter currency text is left-padded with the table pad string to four characters;
		// longer text is rejected, and the padded code must be a key of TagLengths, whose value
		// becomes the exponent.
		while (currency.Length < 4)
		{
			currency = StringTable.fns(-1170984096) + currency;
		}

		if (currency.Length != 4)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return false;
		}

		int exponent;

		if (TagLengths.ContainsKey(currency))
		{
			exponent = TagLengths[currency];
		}
		else
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return false;
		}

		// A null element list is allowed; a non-null one must hold one to three entries.
		if (elements != null && (elements.Length < 1 || elements.Length > 3))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return false;
		}

		string pattern;

		// The pattern is built from 12 - exponent and exponent, the same widths PadAmount pads to;
		// with exponent 2 the numbers 10 and 2 go into the pattern. A zero exponent uses a
		// separate table pattern.
		if (exponent > 0)
		{
			pattern = StringTable.fns(-1170933823) + (12 - exponent) + StringTable.fns(-1170933849) + exponent + StringTable.fns(-1170933796);
		}
		else
		{
			pattern = StringTable.fns(-1170933783);
		}

		Regex regex = new Regex(pattern);

		if (!regex.IsMatch(amountText))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return false;
		}

		double amountValue = double.Parse(amountText, CultureInfo.InvariantCulture);

		if (!regex.IsMatch(cashbackText))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return false;
		}

		double cashbackValue = double.Parse(cashbackText, CultureInfo.InvariantCulture);

		// Purchase-like types need a positive amount and no cashback, and CASHBACK needs both
		// positive; other types, such as INQUIRY, VOID and REVERSAL, skip the amount check.
		if (type == TransactionType3.GOODS || type == TransactionType3.SERVICES || type == TransactionType3.TRANSFER || type == TransactionType3.PAYMENT || type == TransactionType3.REFUND || type == TransactionType3.CASH)
		{
			if (amountValue <= 0d)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return false;
			}

			if (cashbackValue > 0d)
			{
				this.StartErrorRequest(DeviceError.CASHBACK_NOT_SUPPORTED, string.Empty);
				return false;
			}
		}
		else if (type == TransactionType3.CASHBACK)
		{
			if (amountValue <= 0d || cashbackValue <= 0d)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return false;
			}
		}

		// A zero value is stored as the table default rather than the caller's text, so an input
		// of 0.00 is stored the same as an empty amount.
		this.amount = amountValue == 0d ? StringTable.fns(-1170984096) : amountText;
		this.cashbackAmount = cashbackValue == 0d ? StringTable.fns(-1170984096) : cashbackText;
		this.currencyCode = currency;
		this.transactionType = type;
		this.requestedElements = elements;

		// amountRequested means StartTransaction already ran and the listener was asked for this
		// amount.
		if (this.amountRequested)
		{
			this.SendTransactionData();
		}
		else
		{
			this.frameSender.Reset();

			if (!this.SendPacket(new OutgoingFrame((byte)124, new byte[] { commandPrefix })))
			{
				this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
			}
		}

		return true;
	}

	/// <summary>
	/// Cancels a pending transaction: clears the stored amounts and amountRequested so
	/// StartTransaction will ask for an amount again, then sends command 4 with the single byte 244
	/// in place of transaction data.
	/// </summary>
	internal void ClearTransaction()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();
		this.amountRequested = false;
		this.amount = StringTable.fns(-1170984096);
		this.cashbackAmount = StringTable.fns(-1170984096);
		this.currencyCode = string.Empty;

		if (!this.SendPacket(new OutgoingFrame((byte)4, new byte[] { 244 })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SendSwipeCheck()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)122, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Reads the mode from the options under a table key; a missing key throws inside the try and
	/// becomes INPUT_INVALID. SWIPE_OR_INSERT sends only the prefix, SWIPE adds 2 and INSERT adds
	/// 1, all as command 122, the same command SendSwipeCheck sends with only the prefix.
	/// </summary>
	internal void SendMapRequest(Dictionary<string, wisepad_pcwd_ver1.CheckCardMode> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		wisepad_pcwd_ver1.CheckCardMode mode;

		try
		{
			mode = options[StringTable.fns(-1170988333)];
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		// CardCheckMode is set before the switch, so an unsupported mode leaves it at
		// SWIPE_OR_INSERT even though nothing is sent.
		this.CardCheckMode = wisepad_pcwd_ver1.CheckCardMode.SWIPE_OR_INSERT;

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);

		switch (mode)
		{
		case wisepad_pcwd_ver1.CheckCardMode.SWIPE_OR_INSERT:
			this.CardCheckMode = wisepad_pcwd_ver1.CheckCardMode.SWIPE_OR_INSERT;
			break;
		case wisepad_pcwd_ver1.CheckCardMode.SWIPE:
			this.CardCheckMode = wisepad_pcwd_ver1.CheckCardMode.SWIPE;
			stream.WriteByte(2);
			break;
		case wisepad_pcwd_ver1.CheckCardMode.INSERT:
			this.CardCheckMode = wisepad_pcwd_ver1.CheckCardMode.INSERT;
			stream.WriteByte(1);
			break;
		default:
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)122, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void RequestStatusDump()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)250, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Command 126 with no payload; HandleFrame reports its outcome through
	/// OnCancelCheckCardResult, true on acceptance and false on a matching 241 rejection.
	/// </summary>
	internal void ResetDeviceState()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)126, (byte[])null)))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void RequestDisplayPrompt()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)112, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Sends command 112 like RequestDisplayPrompt, adding one formatted field after the prefix
	/// when the table key is present. A null value for that key adds nothing, while a formatting
	/// failure or an exception aborts with INPUT_INVALID.
	/// </summary>
	internal void SendMapRequest(Dictionary<string, object> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		bool sent;

		if (options.ContainsKey(StringTable.fns(-1170977832)))
		{
			string hex = string.Empty;

			try
			{
				object value = DictionaryHelper.Get(options, StringTable.fns(-1170977832));

				if (value != null)
				{
					string field = MessageCodec.FormatField(value, EncodedStrings.EncodedText036);

					if (field != null)
					{
						hex += field;
					}
					else
					{
						this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
						return;
					}
				}
			}
			catch (Exception)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}

			byte[] payload = MessageCodec.HexToBytes(hex);
			byte[] data = new byte[1 + payload.Length];
			Array.Copy(payload, 0, data, 1, payload.Length);
			data[0] = commandPrefix;
			sent = this.SendPacket(new OutgoingFrame((byte)112, data));
		}
		else
		{
			sent = this.SendPacket(new OutgoingFrame((byte)112, new byte[] { commandPrefix }));
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// The LED commands send one flag byte, 254 here and 255 in SendLedOff, with no prefix byte.
	/// </summary>
	internal void SendLedOn()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)10, new byte[] { 254 })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SendLedOff()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)10, new byte[] { 255 })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void RequestPinEntry()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)114, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Not offered over USB: the call ends with CMD_NOT_AVAILABLE before anything is reset or sent.
	/// </summary>
	internal void RequestSignature()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (this.GetLinkState() == LinkMode.USB)
		{
			this.StartErrorRequest(DeviceError.CMD_NOT_AVAILABLE, StringTable.fns(-1170940013));
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)116, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// The input length must be a multiple of 16 hex characters, which is 8 bytes. Reset() has
	/// already been called even when the length is rejected. A null data string throws here.
	/// </summary>
	internal void SendPagedData(string data)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (data.Length % 16 != 0)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		this.pageData = ByteDecoder.ParseHex(data);
		this.pageIndex = 0;
		this.SendNextDataPage();
	}

	internal void RequestMaskedCard()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)38, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void RequestCardNumber()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)40, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Sends command 120: a two-byte big-endian length, then the hex data. The data entry must be a
	/// non-empty hex string, and the length entry is optional and may be a string or an int. A
	/// length of 300 is written as 0x01 0x2C; only the low 16 bits are written. ManualEntry records
	/// whether the length entry was absent.
	/// </summary>
	internal void StartCardPayment(Dictionary<string, object> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		string dataKey = StringTable.fns(-1170987424);
		string lengthKey = StringTable.fns(-1170987395);
		string data = string.Empty;
		int length = 0;

		if (options.ContainsKey(dataKey) && DictionaryHelper.Get(options, dataKey) is string)
		{
			data = (string)DictionaryHelper.Get(options, dataKey);

			if (options.ContainsKey(lengthKey))
			{
				object lengthValue = DictionaryHelper.Get(options, lengthKey);

				if (lengthValue is string)
				{
					try
					{
						length = Convert.ToInt32((string)lengthValue);
					}
					catch (Exception)
					{
						this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
						return;
					}
				}
				else if (lengthValue is int)
				{
					length = (int)lengthValue;
				}
				else
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
					return;
				}
			}
		}
		else
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (data.Length == 0 || !MessageCodec.IsValidHex(data))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		ManualEntry = !options.ContainsKey(lengthKey);

		this.frameSender.Reset();

		MemoryStream stream = new MemoryStream();
		stream.WriteByte((byte)(length >> 8 & 255));
		stream.WriteByte((byte)(length & 255));
		byte[] payload = ByteDecoder.ParseHex(data);
		stream.Write(payload, 0, payload.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)120, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Same command-120 layout as StartCardPayment, with the length passed in directly and
	/// ManualEntry cleared.
	/// </summary>
	internal void SendKeyWithLength(string data, int length)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		ManualEntry = false;

		this.frameSender.Reset();

		MemoryStream stream = new MemoryStream();
		stream.WriteByte((byte)(length >> 8 & 255));
		stream.WriteByte((byte)(length & 255));
		byte[] payload = ByteDecoder.ParseHex(data);
		stream.Write(payload, 0, payload.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)120, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Same layout with a zero length and ManualEntry set, the form StartCardPayment produces when
	/// its length entry is missing.
	/// </summary>
	internal void SendKeyValue(string data)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		ManualEntry = true;

		this.frameSender.Reset();

		int length = 0;
		MemoryStream stream = new MemoryStream();
		stream.WriteByte((byte)(length >> 8 & 255));
		stream.WriteByte((byte)(length & 255));
		byte[] payload = ByteDecoder.ParseHex(data);
		stream.Write(payload, 0, payload.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)120, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Accepts two request forms. When the tag-data entry is present and non-empty, its formatted
	/// hex goes out as command 162. Otherwise key index, key and check value are all required and
	/// go out as command 144. ResultPending is set only after a successful send.
	/// </summary>
	internal void SendTagTransaction(Dictionary<string, string> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		string tagData = DictionaryHelper.Get(options, StringTable.fns(-1170988194));
		string keyIndexText = DictionaryHelper.Get(options, StringTable.fns(-1170952599));
		string keyText = DictionaryHelper.Get(options, StringTable.fns(-1170952295));
		string checkText = DictionaryHelper.Get(options, StringTable.fns(-1170952299));

		if (tagData != null && !tagData.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
		{
			this.frameSender.Reset();

			string hex = string.Empty;
			object value = DictionaryHelper.Get(options, StringTable.fns(-1170988194));

			if (value != null)
			{
				string field = MessageCodec.FormatField(value, EncodedStrings.EncodedText160);

				if (field != null)
				{
					hex += field;
				}
				else
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
					return;
				}
			}

			if (!MessageCodec.IsValidHex(hex))
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
				return;
			}

			MemoryStream tagStream = new MemoryStream();
			byte[] tagBytes = ByteDecoder.ParseHex(hex);
			tagStream.WriteByte(commandPrefix);
			tagStream.Write(tagBytes, 0, tagBytes.Length);

			if (!this.SendPacket(new OutgoingFrame((byte)162, tagStream.ToArray())))
			{
				this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
				return;
			}

			this.ResultPending = true;
			return;
		}

		if (keyIndexText == null || keyText == null || checkText == null || keyIndexText.Equals(string.Empty) || keyText.Equals(string.Empty) || checkText.Equals(string.Empty))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		// The key index must be 0 to 4, the key must parse to 16 bytes and the check value to 3
		// bytes; a parse failure and a wrong length both give INPUT_INVALID.
		int keyIndex = 0;

		try
		{
			keyIndex = Convert.ToInt32(keyIndexText);

			if (keyIndex < 0 || keyIndex > 4)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		byte[] key;

		try
		{
			key = ByteDecoder.ParseHex(keyText);

			if (key.Length != 16)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		byte[] check;

		try
		{
			check = ByteDecoder.ParseHex(checkText);

			if (check.Length != 3)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		this.frameSender.Reset();

		MemoryStream stream = new MemoryStream();
		// The header is a table prefix followed by one length byte: 1 index byte + 16 key bytes +
		// 3 check bytes = 20, written as 14 in hex.
		byte[] header = ByteDecoder.ParseHex(StringTable.fns(-1170939922) + ByteDecoder.ToHex((byte)(1 + key.Length + check.Length)));
		stream.WriteByte(commandPrefix);
		stream.Write(header, 0, header.Length);
		stream.WriteByte((byte)(keyIndex & 255));
		stream.Write(key, 0, key.Length);
		stream.Write(check, 0, check.Length);

		if (!this.SendPacket(new OutgoingFrame((byte)144, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
			return;
		}

		this.ResultPending = true;
	}

	internal void SetStartMode(StartMode mode)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		bool sent;

		if (mode == StartMode.START)
		{
			sent = this.SendPacket(new OutgoingFrame((byte)134, new byte[] { commandPrefix, 0 }));
		}
		else
		{
			sent = this.SendPacket(new OutgoingFrame((byte)134, new byte[] { commandPrefix, 1 }));
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Appends one optional field to hex for SendConfigRecord. A missing value counts as success
	/// and a value FormatField cannot format counts as failure. With requiredLength above zero the
	/// raw value must be a string of exactly that length, so 24 needs 24 characters; a non-string
	/// value there throws InvalidCastException, which SendConfigRecord catches.
	/// </summary>
	private static bool AppendField(Dictionary<string, object> options, string key, string encoding, int requiredLength, ref string hex)
	{
		object value = DictionaryHelper.Get(options, key);

		if (value == null)
		{
			return true;
		}

		string field = MessageCodec.FormatField(value, encoding);

		if (field == null)
		{
			return false;
		}

		if (requiredLength > 0 && ((string)value).Length != requiredLength)
		{
			return false;
		}

		hex += field;

		return true;
	}

	/// <summary>
	/// Sends command 134 with the prefix and a mode byte, 0 for START and 1 for
	/// START_WITH_FORCE_ONLINE. When DeviceId compares at or above the table threshold, formatted
	/// fields follow the mode byte; otherwise only these two bytes are sent, as in SetStartMode.
	/// </summary>
	internal void SendConfigRecord(Dictionary<string, object> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		StartMode mode;
		// The mode may be absent, a StartMode value, or text matched without regard to case; empty
		// text counts as START.
		object modeValue = DictionaryHelper.Get(options, StringTable.fns(-1170987334));

		if (modeValue == null)
		{
			mode = StartMode.START;
		}
		else if (modeValue is StartMode)
		{
			mode = (StartMode)modeValue;
		}
		else if (modeValue is string)
		{
			string modeText = (string)modeValue;

			if (modeText.Equals(string.Empty, StringComparison.OrdinalIgnoreCase) || modeText.Equals(StringTable.fns(-1170987318), StringComparison.OrdinalIgnoreCase))
			{
				mode = StartMode.START;
			}
			else if (modeText.Equals(StringTable.fns(-1170987322), StringComparison.OrdinalIgnoreCase))
			{
				mode = StartMode.START_WITH_FORCE_ONLINE;
			}
			else
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		else
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		bool sent;

		if (CompareBytes(DeviceId, ByteDecoder.ParseHex(StringTable.fns(-1170939905))) >= 0)
		{
			string hex = string.Empty;
			hex += MessageCodec.FormatField(100, EncodedStrings.EncodedText078);

			try
			{
				// Fields are appended in this fixed order, and the || chain stops at the first
				// failure, so later fields are not examined once one is rejected.
				if (!AppendField(options, StringTable.fns(-1170988313), EncodedStrings.EncodedText105, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987254), EncodedStrings.EncodedText106, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987248), EncodedStrings.EncodedText109, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987215), EncodedStrings.EncodedText110, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987194), EncodedStrings.EncodedText111, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987165), EncodedStrings.EncodedText112, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987098), EncodedStrings.EncodedText154, 24, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987082), EncodedStrings.EncodedText155, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987046), EncodedStrings.EncodedText156, 4, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987040), EncodedStrings.EncodedText158, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987023), EncodedStrings.EncodedText159, 12, ref hex)
					|| !AppendField(options, StringTable.fns(-1170988333), EncodedStrings.EncodedText045, 0, ref hex))
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
					return;
				}

				object first = DictionaryHelper.Get(options, StringTable.fns(-1170985486));
				object second = DictionaryHelper.Get(options, StringTable.fns(-1170988543));

				// The transaction record is built only when one of its first two entries is
				// present; the other two entries are passed on as found, null included.
				if (first != null || second != null)
				{
					object third = DictionaryHelper.Get(options, StringTable.fns(-1170988524));
					object fourth = DictionaryHelper.Get(options, StringTable.fns(-1170985596));
					string record = MessageCodec.BuildTransactionRecord(first, second, third, fourth);

					if (record == null)
					{
						this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
						return;
					}

					hex += record;
				}

				if (!AppendField(options, StringTable.fns(-1170985528), EncodedStrings.EncodedText074, 0, ref hex)
					|| !AppendField(options, StringTable.fns(-1170987890), EncodedStrings.EncodedText168, 0, ref hex))
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
					return;
				}
			}
			catch (Exception)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}

			// Final layout: prefix at index 0, mode byte at index 1, then the formatted fields.
			byte[] payload = MessageCodec.HexToBytes(hex);
			byte[] data = new byte[2 + payload.Length];
			Array.Copy(payload, 0, data, 2, payload.Length);
			data[0] = commandPrefix;

			if (mode == StartMode.START)
			{
				data[1] = 0;
				sent = this.SendPacket(new OutgoingFrame((byte)134, data));
			}
			else if (mode == StartMode.START_WITH_FORCE_ONLINE)
			{
				data[1] = 1;
				sent = this.SendPacket(new OutgoingFrame((byte)134, data));
			}
			else
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		else if (mode == StartMode.START)
		{
			sent = this.SendPacket(new OutgoingFrame((byte)134, new byte[] { commandPrefix, 0 }));
		}
		else if (mode == StartMode.START_WITH_FORCE_ONLINE)
		{
			sent = this.SendPacket(new OutgoingFrame((byte)134, new byte[] { commandPrefix, 1 }));
		}
		else
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Slot numbers are 0-based for callers and sent 1-based, so slot 2 goes out as byte 3. An
	/// out-of-range slot raises INPUT_OUT_OF_RANGE and then sends ClearSlot's single zero byte.
	/// </summary>
	internal void SetSlot(int slot)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (slot < 0 || slot >= this.slotCount)
		{
			this.StartErrorRequest(DeviceError.INPUT_OUT_OF_RANGE, string.Empty);
			this.ClearSlot();
			return;
		}

		this.frameSender.Reset();

		byte[] data = new byte[1];
		data[0] = (byte)(slot + 1);

		if (!this.SendPacket(new OutgoingFrame((byte)6, data)))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void ClearSlot()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)6, new byte[1])))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// The byte is the inverse of the flag: true sends 0 and false sends 1, as in SetFlag36 and
	/// SetFlag68.
	/// </summary>
	internal void SetFlagOne(bool enabled)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		byte value = enabled ? (byte)0 : (byte)1;

		if (!this.SendPacket(new OutgoingFrame((byte)12, new byte[] { value })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SendDataItem(string data)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		bool sent;

		if (data != null)
		{
			if (!MessageCodec.IsValidHex(data))
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
				return;
			}

			sent = this.SendPacket(new OutgoingFrame((byte)18, ByteDecoder.ParseHex(data)));
		}
		else
		{
			sent = this.SendPacket(new OutgoingFrame((byte)18, (byte[])null));
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Command 28 carries one byte: 1 for EXTENDED, 0 for any other mode, and 2 when sent from
	/// SetModeTwo.
	/// </summary>
	internal void SetModeFlag(ModeKind mode)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		byte value = 0;

		if (mode == ModeKind.EXTENDED)
		{
			value = 1;
		}

		if (!this.SendPacket(new OutgoingFrame((byte)28, new byte[] { value })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SetModeTwo()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)28, new byte[] { 2 })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Each pair of characters is parsed with int.Parse, so as a decimal number: 123456789012
	/// becomes the bytes 12, 34, 56, 78, 90, 12. Exactly 12 characters are required, and a pair
	/// int.Parse cannot read is reported as INPUT_INVALID_FORMAT.
	/// </summary>
	internal void SendHexBytes(string digits)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (digits.Length != 12)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return;
		}

		byte[] data;

		try
		{
			data = new byte[digits.Length / 2];

			for (int i = 0; i < digits.Length - 1; i += 2)
			{
				data[i / 2] = (byte)(int.Parse(digits.Substring(i, 2), CultureInfo.InvariantCulture) & 255);
			}
		}
		catch
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)128, data)))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SetFlag36(bool enabled)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		bool sent;

		if (enabled)
		{
			sent = this.SendPacket(new OutgoingFrame((byte)36, new byte[1]));
		}
		else
		{
			sent = this.SendPacket(new OutgoingFrame((byte)36, new byte[] { 1 }));
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void SetFlag68(bool enabled)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		bool sent;

		if (enabled)
		{
			sent = this.SendPacket(new OutgoingFrame((byte)68, new byte[1]));
		}
		else
		{
			sent = this.SendPacket(new OutgoingFrame((byte)68, new byte[] { 1 }));
		}

		if (!sent)
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Both values must fit in 16 bits and are written big-endian after the prefix and the low byte
	/// of mode; first = 1000 becomes 0x03 0xE8.
	/// </summary>
	internal void SendRangeParams(int mode, int first, int second)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (first < 0 || first > 65535 || second < 0 || second > 65535)
		{
			this.StartErrorRequest(DeviceError.INPUT_OUT_OF_RANGE, string.Empty);
			return;
		}

		this.frameSender.Reset();

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte((byte)(mode & 255));
		stream.WriteByte((byte)(first >> 8 & 255));
		stream.WriteByte((byte)(first & 255));
		stream.WriteByte((byte)(second >> 8 & 255));
		stream.WriteByte((byte)(second & 255));

		if (!this.SendPacket(new OutgoingFrame((byte)82, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Starts a chunked transfer: stores the data, rewinds ChunkIndex, sets ChunkCount to
	/// ceil(length / 250) and sends the first chunk; later chunks go out through further
	/// SendNextChunk calls.
	/// </summary>
	internal void SendBlobData(byte[] data)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (data == null || data.Length == 0)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		this.FileData = data;
		this.ChunkIndex = 0;
		this.ChunkCount = (int)Math.Ceiling(this.FileData.Length / 250d);
		this.SendNextChunk();
	}

	/// <summary>
	/// Sends command 92 to enter online mode and sets IsOnline, which decides how HandleFrame
	/// reports the reply. Payload: prefix, 0, two currency bytes, the exponent from TagLengths,
	/// element count and element codes, and then a security-level byte only when DeviceId meets the
	/// table threshold and the level key was given.
	/// </summary>
	internal void SendOnlineRequest(Dictionary<string, object> options)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		string currency;
		DataElement[] elements;
		SecurityLevel level = SecurityLevel.LOW;

		try
		{
			currency = (string)DictionaryHelper.Get(options, StringTable.fns(-1170988524));
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		try
		{
			elements = (DataElement[])DictionaryHelper.Get(options, StringTable.fns(-1170985528));
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (options.ContainsKey(StringTable.fns(-1170991099)))
		{
			try
			{
				level = (SecurityLevel)DictionaryHelper.Get(options, StringTable.fns(-1170991099));
			}
			catch (Exception)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}

		// The currency is left-padded to four characters, must parse to exactly 2 bytes and must
		// also be a key of TagLengths.
		while (currency.Length < 4)
		{
			currency = StringTable.fns(-1170984096) + currency;
		}

		byte[] currencyBytes;

		try
		{
			currencyBytes = ByteDecoder.ParseHex(currency);

			if (currencyBytes.Length != 2)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
				return;
			}
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		int exponent;

		if (TagLengths.ContainsKey(currency))
		{
			exponent = TagLengths[currency];
		}
		else
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (elements != null && (elements.Length < 1 || elements.Length > 3))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		// Without an element list a single DEFAULT element is sent, so the count byte is at least
		// 1.
		if (elements == null)
		{
			elements = new DataElement[] { DataElement.DEFAULT };
		}

		this.IsOnline = true;

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte(0);
		stream.Write(currencyBytes, 0, currencyBytes.Length);
		stream.WriteByte((byte)exponent);
		stream.WriteByte((byte)elements.Length);

		foreach (DataElement element in elements)
		{
			byte[] elementCode = ElementCodes.bxo[element];
			stream.Write(elementCode, 0, elementCode.Length);
		}

		if (CompareBytes(DeviceId, ByteDecoder.ParseHex(StringTable.fns(-1170940920))) >= 0 && options.ContainsKey(StringTable.fns(-1170991099)))
		{
			if (level == SecurityLevel.LOW)
			{
				stream.WriteByte(0);
			}
			else if (level == SecurityLevel.MEDIUM)
			{
				stream.WriteByte(1);
			}
			else if (level == SecurityLevel.HIGH)
			{
				stream.WriteByte(2);
			}
		}

		if (!this.SendPacket(new OutgoingFrame((byte)92, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Leaves online mode with command 92 again, carrying 1 after the prefix instead of 0; refused
	/// over USB.
	/// </summary>
	internal void CancelOnlineMode()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (this.GetLinkState() == LinkMode.USB)
		{
			this.StartErrorRequest(DeviceError.CMD_NOT_AVAILABLE, StringTable.fns(-1170940923));
			return;
		}

		this.IsOnline = false;

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.WriteByte(1);

		if (!this.SendPacket(new OutgoingFrame((byte)92, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Checks a tag against a list rebuilt on every call. includeExtra adds two more entries, which
	/// SendTagSingle accepts and SendTagList does not. Matching goes through
	/// DictionaryHelper.AreEqual.
	/// </summary>
	private static bool IsKnownTag(string tag, bool includeExtra)
	{
		List<string> known = new List<string>
		{
			StringTable.fns(-1170955275),
			StringTable.fns(-1170956274),
			StringTable.fns(-1170956261),
			StringTable.fns(-1170956268),
			StringTable.fns(-1170956255),
			StringTable.fns(-1170956230),
			StringTable.fns(-1170956233),
			EncodedStrings.EncodedText176,
			StringTable.fns(-1170956224),
			StringTable.fns(-1170956193),
			StringTable.fns(-1170956182),
			StringTable.fns(-1170956167),
			StringTable.fns(-1170956172),
			StringTable.fns(-1170956157)
		};

		if (includeExtra)
		{
			known.Add(StringTable.fns(-1170956130));
			known.Add(StringTable.fns(-1170956117));
		}

		known.Add(EncodedStrings.EncodedText182);
		known.Add(EncodedStrings.EncodedText183);
		known.Add(EncodedStrings.EncodedText185);
		known.Add(StringTable.fns(-1170956124));
		known.Add(StringTable.fns(-1170956109));
		known.Add(StringTable.fns(-1170956082));
		known.Add(StringTable.fns(-1170956067));

		return known.Any(candidate => DictionaryHelper.AreEqual(tag, candidate));
	}

	/// <summary>
	/// Sends one TLV tag and value as command 70. The text may hold at most 480 hex characters (240
	/// bytes), must have even length, must be hex and must decode to exactly one tag; zero tags
	/// give a NO_TAGS result through OnUpdateTerminalSettingResult instead of an error.
	/// </summary>
	internal void SendTagList(string tags)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (tags.Length > 480)
		{
			this.StartErrorRequest(DeviceError.INPUT_OUT_OF_RANGE, string.Empty);
			return;
		}

		if (tags.Length % 2 != 0)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return;
		}

		if (!MessageCodec.IsValidHex(tags))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		Dictionary<string, string> parsed = TlvCodec.ToDictionary(tags);

		if (parsed.Count > 1)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170957814));
			return;
		}

		if (parsed.Count == 0)
		{
			this.StartGkRequest(TransactionRequest.NO_TAGS);
			return;
		}

		List<string> keys = parsed.Keys.ToList();
		keys.Sort();

		foreach (string tag in keys)
		{
			int tagValue = 0;

			try
			{
				tagValue = Convert.ToInt32(tag, 16);
			}
			catch (Exception)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			}

			if (IsKnownTag(tag, false))
			{
				string value = DictionaryHelper.Get(parsed, tag);
				string error = null;

				// Known tags have fixed value widths counted in hex characters: 12 characters is 6
				// bytes, 4 is 2 bytes, and one tag accepts either 2 or 8. The branch with no check
				// accepts any width.
				if (tag.Equals(StringTable.fns(-1170955275), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 12)
					{
						error = StringTable.fns(-1170957793);
					}
				}
				else if (tag.Equals(StringTable.fns(-1170956274), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 4)
					{
						error = StringTable.fns(-1170957752);
					}
				}
				else if (tag.Equals(StringTable.fns(-1170956261), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 4)
					{
						error = StringTable.fns(-1170957723);
					}
				}
				else if (tag.Equals(StringTable.fns(-1170956268), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 2)
					{
						error = StringTable.fns(-1170957666);
					}
				}
				else if (tag.Equals(StringTable.fns(-1170956255), StringComparison.OrdinalIgnoreCase))
				{
				}
				else if (tag.Equals(StringTable.fns(-1170956230), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 30)
					{
						error = StringTable.fns(-1170957621);
					}
				}
				else if (tag.Equals(StringTable.fns(-1170956233), StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 16)
					{
						error = StringTable.fns(-1170957593);
					}
				}
				else if (tag.Equals(EncodedStrings.EncodedText182, StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 2)
					{
						error = StringTable.fns(-1170957552);
					}
				}
				else if (tag.Equals(EncodedStrings.EncodedText183, StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 2 && value.Length != 8)
					{
						error = StringTable.fns(-1170957489);
					}
				}
				else if (tag.Equals(EncodedStrings.EncodedText185, StringComparison.OrdinalIgnoreCase))
				{
					if (value.Length != 2)
					{
						error = StringTable.fns(-1170957455);
					}
				}

				if (error != null)
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, error);
					return;
				}

				continue;
			}

			// Unknown tags are allowed only in the range 14648320 to 14648447, which are the
			// three-byte tags DF8400 through DF847F; anything outside gives TAG_NOT_SUPPORTED.
			if (tagValue < 14648320 || tagValue > 14648447)
			{
				this.StartGkRequest(TransactionRequest.TAG_NOT_SUPPORTED);
				return;
			}
		}

		byte[] payload = ByteDecoder.ParseHex(tags);
		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.Write(payload, 0, payload.Length);

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)70, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Reads one tag as command 72. The input must be non-empty, even-length hex and split into
	/// exactly one tag. Known tags, including the two extra ones, pass; unknown tags must lie in
	/// the same DF8400 to DF847F range as in SendTagList, or the error text names the tag.
	/// </summary>
	internal void SendTagSingle(string tag)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (tag.Length == 0 || tag.Length % 2 != 0)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID_FORMAT, string.Empty);
			return;
		}

		if (!MessageCodec.IsValidHex(tag))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		List<string> tags = MessageCodec.SplitTlvTags(tag);

		if (tags.Count > 1)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170937871));
			return;
		}

		if (tags.Count == 0)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		int tagValue = 0;

		try
		{
			tagValue = Convert.ToInt32(tag, 16);
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
		}

		if (!IsKnownTag(tag, true))
		{
			if (tagValue < 14648320 || tagValue > 14648447)
			{
				this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170990668) + tag + StringTable.fns(-1170990655));
				return;
			}
		}

		byte[] payload = ByteDecoder.ParseHex(tag);
		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.Write(payload, 0, payload.Length);

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)72, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// EnableFilter and DisableFilter send the same command 44 with only the prefix; the difference
	/// is the DecodeEnabled flag, which changes how StartBoolTextRequest reports card data.
	/// </summary>
	internal void DisableFilter()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();
		DecodeEnabled = false;

		if (!this.SendPacket(new OutgoingFrame((byte)44, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void EnableFilter()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();
		DecodeEnabled = true;

		if (!this.SendPacket(new OutgoingFrame((byte)44, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	internal void RequestRefresh()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)110, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// Appends tag, encoded length and value. An odd-length value is first left-padded with the
	/// table pad string, and the length is counted in bytes, so a six-character value such as
	/// A1B2C3 is encoded with length 3.
	/// </summary>
	private static string AppendTlv(string hex, string tag, string value)
	{
		if (value.Length % 2 != 0)
		{
			value = StringTable.fns(-1170984096) + value;
		}

		return hex + tag + TlvCodec.EncodeLength(value.Length / 2) + value;
	}

	/// <summary>
	/// Validates the whole TLV string once, puts commandPrefix in front of its bytes and sends it;
	/// hex.Length / 2 is the byte count the parsed string yields.
	/// </summary>
	private void SendTlvCommand(byte command, string hex)
	{
		if (!MessageCodec.IsValidHex(hex))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		MemoryStream stream = new MemoryStream();
		stream.WriteByte(commandPrefix);
		stream.Write(ByteDecoder.ParseHex(hex), 0, hex.Length / 2);

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame(command, stream.ToArray())))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// The value must be hex and pass HasRequiredFields under a single table key before it is
	/// wrapped as one TLV and sent as command 100.
	/// </summary>
	internal void SendFormattedField(string value)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (!MessageCodec.IsValidHex(value))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		Dictionary<string, string> fields = new Dictionary<string, string>();
		DictionaryHelper.Put(fields, StringTable.fns(-1170952603), value);

		if (!MessageCodec.HasRequiredFields(fields))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170952590));
			return;
		}

		this.SendTlvCommand(100, AppendTlv(string.Empty, EncodedStrings.EncodedText133, value));
	}

	/// <summary>
	/// Both entries are required. They are written in reverse of the order they are read, the
	/// second entry's TLV first, and sent as command 102.
	/// </summary>
	internal void SendPairedFields(Dictionary<string, string> fields)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		string first = DictionaryHelper.Get(fields, StringTable.fns(-1170952609));
		string second = DictionaryHelper.Get(fields, StringTable.fns(-1170952599));

		if (first == null || second == null)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		if (!MessageCodec.HasRequiredFields(fields))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170952629));
			return;
		}

		string hex = string.Empty;
		hex = AppendTlv(hex, EncodedStrings.EncodedText012, second);
		hex = AppendTlv(hex, EncodedStrings.EncodedText134, first);

		this.SendTlvCommand(102, hex);
	}

	/// <summary>
	/// Encodes the record's seven fields as TLVs in a fixed order into the static receiptData,
	/// rewinds pageIndex and sends the first 240-byte page as command 104; each accepted reply to
	/// 104 makes HandleFrame send the next page.
	/// </summary>
	internal void SendStructuredRequest(CapkRecord record)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		if (!MessageCodec.IsValidCardRecord(record))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170954250));
			return;
		}

		string hex = string.Empty;
		hex = AppendTlv(hex, EncodedStrings.EncodedText133, record.CapkRid);
		hex = AppendTlv(hex, EncodedStrings.EncodedText134, record.CapkIndex);
		hex = AppendTlv(hex, EncodedStrings.EncodedText012, record.CapkHashAlgorithm);
		hex = AppendTlv(hex, EncodedStrings.EncodedText136, record.CapkExponent);
		hex = AppendTlv(hex, EncodedStrings.EncodedText139, record.CapkExpiryDate);
		hex = AppendTlv(hex, EncodedStrings.EncodedText137, record.CapkModulus);
		hex = AppendTlv(hex, EncodedStrings.EncodedText138, record.CapkChecksum);

		if (!MessageCodec.IsValidHex(hex))
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, StringTable.fns(-1170953320));
			return;
		}

		receiptData = ByteDecoder.ParseHex(hex);
		this.pageIndex = 0;
		this.SendNextReceiptPage();
	}

	internal void RequestCardCapture()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		if (!this.SendPacket(new OutgoingFrame((byte)106, new byte[] { commandPrefix })))
		{
			this.StartErrorRequest(DeviceError.DEVICE_BUSY, string.Empty);
		}
	}

	/// <summary>
	/// The value is not checked here; SendTlvCommand rejects the built string if it is not hex and
	/// otherwise sends it as command 108.
	/// </summary>
	internal void SendDataBlock(string value)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.SendTlvCommand(108, AppendTlv(string.Empty, EncodedStrings.EncodedText064, value));
	}

	/// <summary>
	/// Sends command 80 with prefix, 0 and 250, followed by one formatted field when text is
	/// non-empty. The field's content comes from a fixed table string; text itself is kept only as
	/// the session label, which a Bluetooth rejection of command 80 later clears through
	/// BeginCloseLink.
	/// </summary>
	internal void SendMessageText(string text)
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.frameSender.Reset();

		string hex = string.Empty;

		try
		{
			if (text != null && !text.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
			{
				string field = MessageCodec.FormatField(StringTable.fns(-1170983963), EncodedStrings.EncodedText164);

				if (field != null)
				{
					hex += field;
				}
				else
				{
					this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
					return;
				}
			}
		}
		catch (Exception)
		{
			this.StartErrorRequest(DeviceError.INPUT_INVALID, string.Empty);
			return;
		}

		this.SetSessionLabel(text);

		byte[] payload = MessageCodec.HexToBytes(hex);
		byte[] data = new byte[3 + payload.Length];
		Array.Copy(payload, 0, data, 3, payload.Length);
		data[0] = commandPrefix;
		data[1] = 0;
		data[2] = 250;

		this.SendPacket(new OutgoingFrame((byte)80, data));
	}

	/// <summary>
	/// Unlike HasDeviceNameValue, this also runs CheckInput and so throws when no listener is set.
	/// </summary>
	internal bool HasDeviceName()
	{
		if (!this.CheckInput(true, true, true))
		{
			return false;
		}

		if (this.deviceName == null || this.deviceName.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Clears the local session state only; nothing is sent to the device.
	/// </summary>
	internal void ResetDevice()
	{
		if (!this.CheckInput(true, true, true))
		{
			return;
		}

		this.ResetSession();
	}

	internal bool IsConnected()
	{
		return this.linkMode == LinkMode.BLUETOOTH || this.linkMode == LinkMode.USB;
	}

	internal LinkMode GetLinkState()
	{
		return this.linkMode;
	}

	/// <summary>
	/// Entry assembly version followed by a table suffix.
	/// </summary>
	internal string GetVersionString()
	{
		return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() + StringTable.fns(-1170938839);
	}

	internal void ResetSession()
	{
		this.sessionLabel = string.Empty;
		this.ClearDeviceName();
	}

	internal string GetSessionLabel()
	{
		return this.sessionLabel;
	}

	internal void SetSessionLabel(string label)
	{
		this.sessionLabel = label;
	}

	/// <summary>
	/// The device name is mirrored into OutgoingFrame's static fields, so clearing it here also
	/// clears the name and flag held there.
	/// </summary>
	internal void ClearDeviceName()
	{
		this.deviceName = string.Empty;
		OutgoingFrame.HasDeviceName = false;
		OutgoingFrame.DeviceName = null;
	}

	internal string GetDeviceName()
	{
		return this.deviceName;
	}

	/// <summary>
	/// name must be a hex string: its bytes are stored on OutgoingFrame together with the flag that
	/// marks a name as set.
	/// </summary>
	internal void SetDeviceName(string name)
	{
		this.deviceName = name;
		OutgoingFrame.HasDeviceName = true;
		OutgoingFrame.DeviceName = MessageCodec.HexToBytes(this.deviceName);
	}

	internal bool HasDeviceNameValue()
	{
		if (this.deviceName == null)
		{
			return false;
		}

		if (this.deviceName.Equals(string.Empty))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Opens Bluetooth only from NONE. linkMode is set before Open, so HandleFrame and Transmit
	/// already route to this link while it opens. When a link is already chosen, the error goes to
	/// the listener directly on the calling thread, not through StartErrorRequest.
	/// </summary>
	internal void StartBluetooth(string name)
	{
		if (this.linkMode == LinkMode.NONE)
		{
			this.SetLinkMode(LinkMode.BLUETOOTH);
			this.bluetoothLink.Open(name);
			return;
		}

		this.GetListener().OnError(DeviceError.BTV2_ALREADY_STARTED, string.Empty);
	}

	/// <summary>
	/// Closes and returns to NONE only when Bluetooth is the chosen link; otherwise
	/// COMM_LINK_UNINITIALIZED is raised on a new thread.
	/// </summary>
	internal void StopBluetooth()
	{
		if (this.linkMode == LinkMode.BLUETOOTH)
		{
			this.bluetoothLink.Close();
			this.SetLinkMode(LinkMode.NONE);
			return;
		}

		this.StartErrorRequest(DeviceError.COMM_LINK_UNINITIALIZED, string.Empty);
	}

	/// <summary>
	/// DeviceId is emptied before opening, so CompareBytes returns 0 for it and threshold checks
	/// pass until it is replaced. Starting over a chosen Bluetooth or USB link reports the matching
	/// ALREADY_STARTED error on the calling thread.
	/// </summary>
	internal void StartUsb()
	{
		if (this.linkMode == LinkMode.NONE)
		{
			this.SetLinkMode(LinkMode.USB);
			DeviceId = new byte[0];
			this.usbLink.Open();
			return;
		}

		if (this.linkMode == LinkMode.BLUETOOTH)
		{
			this.GetListener().OnError(DeviceError.BTV2_ALREADY_STARTED, string.Empty);
			return;
		}

		if (this.linkMode == LinkMode.USB)
		{
			this.GetListener().OnError(DeviceError.USB_ALREADY_STARTED, string.Empty);
		}
	}

	internal void StartUsbWithName(string name)
	{
		if (this.linkMode == LinkMode.NONE)
		{
			this.SetLinkMode(LinkMode.USB);
			DeviceId = new byte[0];
			this.usbLink.Open(name);
			return;
		}

		if (this.linkMode == LinkMode.BLUETOOTH)
		{
			this.GetListener().OnError(DeviceError.BTV2_ALREADY_STARTED, string.Empty);
			return;
		}

		if (this.linkMode == LinkMode.USB)
		{
			this.GetListener().OnError(DeviceError.USB_ALREADY_STARTED, string.Empty);
		}
	}

	/// <summary>
	/// While Bluetooth is the chosen link, stopping USB reports BTV2_ALREADY_STARTED and closes
	/// nothing.
	/// </summary>
	internal void StopUsb()
	{
		if (this.linkMode == LinkMode.USB)
		{
			this.usbLink.Close();
			this.SetLinkMode(LinkMode.NONE);
			return;
		}

		if (this.linkMode == LinkMode.BLUETOOTH)
		{
			this.GetListener().OnError(DeviceError.BTV2_ALREADY_STARTED, string.Empty);
			return;
		}

		if (this.linkMode == LinkMode.NONE)
		{
			this.GetListener().OnError(DeviceError.COMM_LINK_UNINITIALIZED, string.Empty);
		}
	}

	/// <summary>
	/// Used by StartBoolTextRequest to turn card data text into a map of named tags.
	/// </summary>
	internal static Dictionary<string, string> DecodeTagMap(string data)
	{
		return TlvCodec.ToNamedDictionary(data);
	}

	private sealed partial class DisplayArgs
	{
		/// <summary>
		/// Carries StartPaymentRequest's arguments to the Run method started on the new thread;
		/// each holder below does the same for its own starter method.
		/// </summary>
		public bool Flag;
		public string Text;
		public string Suffix;
		public int Count;
		public PaymentTerminal Owner;
	}

	private sealed partial class FlagHolder
	{
		public bool Flag;
		public PaymentTerminal Owner;
	}

	private sealed partial class ObjectMapHolder
	{
		public bool Flag;
		public Dictionary<string, object> Map;
		public PaymentTerminal Owner;
	}

	private sealed partial class StringListHolder
	{
		public List<string> List;
		public PaymentTerminal Owner;
	}

	private sealed partial class TextHolder
	{
		public string Text;
		public PaymentTerminal Owner;
	}

	private sealed partial class CommandClosure
	{
		public CardSummary Command;
		public PaymentTerminal Owner;
	}

	private sealed partial class PsClosure
	{
		public PayloadInfo Payload;
		public PaymentTerminal Owner;
	}
}

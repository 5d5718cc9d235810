/*
 * Drives a card reader. Command methods check their input, build byte payloads and pass them to
 * SendFrame, which routes each one by the current state: to the frame sender when Connected, or to
 * the USB session queue in Session. Replies come back through ProcessIncomingPacket and
 * QueueFrame, and some replies pull the next chunk or page of a multi-part upload. Results and
 * errors reach the host through the event sink, mostly on a new thread per event, so their order
 * is not fixed. Key-block settings, the chunk index with its buffers and the page-upload arrays
 * are shared fields, so two uploads of one kind must not overlap.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using TlvEntry = TlvNode;

internal sealed partial class DeviceSession2 {
    
    /// <summary>
    /// Maps a transaction code to the number of characters kept after the separator in each amount
    /// field of the key block. Values here are 0, 2 or 3. BuildKeyBlock falls back to 2 for a code
    /// that is not listed, while TrySetKeyConfig refuses such a code outright. So an entry must
    /// exist before a code can be configured at all.
    /// </summary>
    private static Dictionary<string, int> keyPaddingTable = new Dictionary<string, int>();
    /// <summary>
    /// Sends frames while Connected and takes single-byte status replies; it is started and stopped
    /// with the Connected state.
    /// </summary>
    FrameSender frameSender;
    PowerController powerController;
    ResponseQueue responseQueue;
    /// <summary>
    /// Carries frames while in the Session state; HandleSessionRequest and HandleSessionRelease
    /// connect and disconnect it.
    /// </summary>
    UsbHidSession usbSession;
    EventSink eventSink;
    /// <summary>
    /// Transport state that SendFrame reads on every send. EnterReadyState, EnterIdleState and the
    /// session request and release handlers change it.
    /// </summary>
    ResultCode2 state;
    /// <summary>
    /// Holds the number of names in the last list passed to StartNameListAsync. SelectItem accepts
    /// only indices 0 to itemCount - 1, so with the starting value of -1 every selection is
    /// rejected until a list has been shown.
    /// </summary>
    int itemCount = -1;
    /// <summary>
    /// Raised by BeginSetup when no settings are stored, so that the next successful
    /// TrySetKeyConfig sends the key block at once. It is cleared whenever a key block is built for
    /// sending or the settings are reset.
    /// </summary>
    bool pendingKeyBlock;
    /// <summary>
    /// Key-block settings written by TrySetKeyConfig and put back to these starting values after
    /// every key block is built for sending. An empty transactionCode means nothing is stored,
    /// which BeginSetup and SendReaderSettings test.
    /// </summary>
    string serialNumber = StringTable.fns(-1170984096), serialTime = StringTable.fns(-1170984096), transactionCode = string.Empty;
    /// <summary>
    /// Chooses the trailing mode byte and whether the amounts are included in BuildKeyBlock, and
    /// which amounts must be positive in TrySetKeyConfig.
    /// </summary>
    CryptoMode cryptoMode;
    /// <summary>
    /// Bytes from LoadHexData, sent in 240-byte chunks by SendNextDataChunk as command 66.
    /// </summary>
    byte[] dataBuffer;
    /// <summary>
    /// Number of chunks already sent. The data upload and the bulk upload share this one counter;
    /// each chunk increments it while writing its header.
    /// </summary>
    int chunkIndex;
    /// <summary>
    /// Static, so it is shared by every instance. SendKeySet fills it and SendNextBulkChunk reads
    /// it chunk by chunk.
    /// </summary>
    static byte[] bulkBuffer;
    /// <summary>
    /// Set by Abort. While it is set, ProcessIncomingPacket and QueueFrame drop everything that
    /// arrives, until the next SendFrame clears it.
    /// </summary>
    bool isAborted;
    /// <summary>
    /// Records which of the two command-120 writes went out last: false after SendAddressedBlock,
    /// true after SendPlainBlock. It is set before the hex check, so it changes even when the write
    /// is rejected.
    /// </summary>
    internal bool isRecordWrite;
    /// <summary>
    /// Page-upload state built by BeginPageUpload. pageKeys holds the sorted caller keys, and
    /// pageData holds the page hex at the same index. pageIndex is the page in flight, and
    /// pageResults collects the replies under the caller keys.
    /// </summary>
    int[] pageKeys;
    string[] pageData;
    int pageIndex;
    Dictionary<int, string> pageResults;
    /// <summary>
    /// Switched by EnableVerification and DisableVerification. It decides whether
    /// StartVerifiedOrPlainAsync passes card data straight through or pulls out and masks one
    /// field.
    /// </summary>
    bool verificationEnabled;
    internal static byte[] sharedPayload = null;
    /// <summary>
    /// Created lazily by GetInstance under instanceLock.
    /// </summary>
    static DeviceSession2 instance = null;
    static readonly object instanceLock = new object();
    /// <summary>
    /// The DeviceSession passed to the constructor; nothing in this class reads it after storing
    /// it.
    /// </summary>
    DeviceSession session;
    /// <summary>
    /// Runs once per process before the type is first used. Dictionary.Add throws on a key that is
    /// already present, so a duplicated entry here makes the whole type fail to initialise.
    /// </summary>
    static DeviceSession2() {
        // The first group has padding 0, so BuildKeyBlock left-pads each amount to all 12
        // characters and adds nothing after the separator part.
        keyPaddingTable.Add(StringTable.fns(-1170932602), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932589), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932564), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932558), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932529), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932520), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932523), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932498), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932485), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932492), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932479), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932454), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932457), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932448), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932419), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932426), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932413), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932388), 0);
        keyPaddingTable.Add(StringTable.fns(-1170932375), 0);
        // Entries from here have padding 2, the same value BuildKeyBlock uses for unknown codes.
        // Listing them still matters, because TrySetKeyConfig rejects any code that is not in the
        // table.
        keyPaddingTable.Add(StringTable.fns(-1170991839), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932382), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932353), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932344), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932347), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932322), 2);
        keyPaddingTable.Add(StringTable.fns(-1170959221), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932309), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932316), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932303), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932278), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932281), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932272), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932243), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932250), 2);
        keyPaddingTable.Add(StringTable.fns(-1170932237), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935284), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935271), 2);
        keyPaddingTable.Add(StringTable.fns(-1170959897), 2);
        keyPaddingTable.Add(StringTable.fns(-1170958688), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935278), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935249), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935240), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935243), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935218), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935205), 2);
        keyPaddingTable.Add(StringTable.fns(-1170957209), 2);
        keyPaddingTable.Add(StringTable.fns(-1170957140), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935212), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935199), 2);
        keyPaddingTable.Add(StringTable.fns(-1170956892), 2);
        keyPaddingTable.Add(StringTable.fns(-1170956854), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935174), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935177), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935168), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935139), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935146), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935133), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935108), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935095), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935102), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935073), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935064), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935067), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935042), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935029), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935036), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935023), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934998), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935001), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934992), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934963), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934970), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934957), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934932), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934919), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934926), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934897), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934888), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934891), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934866), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934853), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934860), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934847), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934822), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934825), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934816), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934787), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934794), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935805), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935780), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935767), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935774), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935745), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935736), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935739), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935714), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935701), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935708), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935695), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935670), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935673), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935664), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935635), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935642), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935629), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935604), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935591), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935598), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935569), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935560), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935563), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935538), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935525), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935532), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935519), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935494), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935497), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935488), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935459), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935466), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935453), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935428), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935415), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935422), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935393), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935384), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935387), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935362), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935349), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935356), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935343), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935318), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935321), 2);
        keyPaddingTable.Add(StringTable.fns(-1170935312), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934259), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934266), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934253), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934228), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934215), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934222), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934193), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934184), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934187), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934162), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934149), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934156), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934143), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934118), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934121), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934112), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934083), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934090), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934077), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934052), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934039), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934046), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934017), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934008), 2);
        keyPaddingTable.Add(StringTable.fns(-1170934011), 2);
        keyPaddingTable.Add(StringTable.fns(-1170933986), 2);
        keyPaddingTable.Add(StringTable.fns(-1170933973), 2);
        keyPaddingTable.Add(StringTable.fns(-1170933980), 2);
        keyPaddingTable.Add(StringTable.fns(-1170933967), 2);
        // The last group has padding 3, so each amount field keeps 9 characters before the
        // separator part and 3 after it.
        keyPaddingTable.Add(StringTable.fns(-1170933942), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933945), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933936), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933907), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933914), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933901), 3);
        keyPaddingTable.Add(StringTable.fns(-1170933876), 3);
    }
    /// <summary>
    /// Builds the helper objects after ByteConverter.Session is set, so any helper that reaches the
    /// session through ByteConverter during its own construction finds this instance.
    /// </summary>
    internal DeviceSession2(DeviceSession argp) {
        this.session = argp;
        // eventSink is still null in a new instance, so this line leaves it null. SetEventSink
        // must be called before any Start...Async method runs, or the callback thread throws a
        // NullReferenceException on the null sink.
        this.SetEventSink(GetEventSink());
        CommandHelper.Reset();
        ByteConverter.Session = this;
        frameSender = new FrameSender(this);
        powerController = new PowerController(this);
        usbSession = new UsbHidSession(this);
        responseQueue = new ResponseQueue(this);
    }
    /// <summary>
    /// Takes the lock before the null check, so two threads cannot both construct the instance.
    /// Only the first call uses its argument; later calls get the existing instance whatever
    /// session they pass.
    /// </summary>
    internal static DeviceSession2 GetInstance(DeviceSession argp) {
        lock (instanceLock) {
            if (instance == null) {
                instance = new DeviceSession2(argp);
            }
            return instance;
        }
    }
    internal EventSink GetEventSink() {
        return eventSink;
    }
    internal void SetEventSink(EventSink arg) {
        eventSink = arg;
    }
    /// <summary>
    /// Changes only the field, with no transport action; HandleSessionRequest and
    /// HandleSessionRelease call it before they connect or disconnect.
    /// </summary>
    internal void SetState(ResultCode2 arg) {
        state = arg;
    }
    /// <summary>
    /// Sends only when Connected and returns the sender's result. In Session the frame goes to the
    /// USB session's queue. In any other state it raises NotConnected on a background thread and
    /// still returns true, so callers never add a CommandFailed on top of that error.
    /// </summary>
    bool SendFrame(Frame arg) {
        // The abort flag is cleared even when the state is neither Connected nor Session and
        // nothing is transmitted.
        isAborted = false;
        if (state == ResultCode2.Connected) {
            return frameSender.Send((OutboundMessage)arg);
        } else if (state == ResultCode2.Session) {
            return usbSession.Enqueue((OutboundMessage)arg);
        } else {
            this.StartErrorAsync(ErrorCode2.NotConnected, string.Empty);
            return true;
        }
    }
    /// <summary>
    /// Sends the key block as command 4, then resets the stored settings, so each configuration
    /// goes out at most once. The reset runs even when SendFrame returns false, and this method
    /// raises no CommandFailed of its own.
    /// </summary>
    void SendKeyBlock() {
        byte[] buf = BuildKeyBlock();
        this.SendFrame(new Frame((byte)4, buf));
        serialNumber = StringTable.fns(-1170984096);
        serialTime = StringTable.fns(-1170984096);
        transactionCode = string.Empty;
        pendingKeyBlock = false;
    }
    /// <summary>
    /// Layout is [serial field][time field][transaction code bytes][one mode byte]. Each numeric
    /// field is text of 12 characters turned into bytes by ByteConverter.HexToBytes. An unknown mode
    /// writes no bytes at all and returns an empty array.
    /// </summary>
    internal byte[] BuildKeyBlock() {
        MemoryStream os;
        byte[] serialDateBytes, serialTimeBytes;
        string serialDate, serialTime;
        CryptoMode cardType;
        int serialNumValue;
        byte[] result;
        string serialNum = this.serialNumber;
        string serialTimeNum = this.serialTime;
        int numPadding;
        byte[] dataBytes;
        string txnID = this.transactionCode;
        cardType = cryptoMode;
        numPadding = 2;
        // The padding is the length the part after the separator is filled to, and the part before
        // is filled to 12 minus that. For example, with padding 2, a leading part of 3 characters
        // and a trailing part of 1 get 7 fill strings in front and 1 behind.
        if (keyPaddingTable.ContainsKey(txnID)) {
            numPadding = keyPaddingTable[txnID];
        }
        // Splits the stored value at the first separator. With no separator the whole value is the
        // leading part, and the trailing part is built from fill strings alone.
        serialNumValue = serialNum.IndexOf(StringTable.fns(-1170984362));
        serialDate = string.Empty;
        serialTime = string.Empty;
        if (serialNumValue != -1) {
            serialDate = serialNum.Substring(0, serialNumValue);
            serialTime = serialNum.Substring(serialNumValue + 1);
        } else {
            serialDate = serialNum;
        }
        // Left-pads the leading part and right-pads the trailing part. Neither loop trims, so a
        // part that is already longer than its share keeps its length, and the field then converts
        // to more bytes than usual.
        while (serialDate.Length < 12 - numPadding) {
            serialDate = StringTable.fns(-1170984096) + serialDate;
        }
        for ( ; serialTime.Length < numPadding; serialTime += StringTable.fns(-1170984096)) {}
        serialNum = serialDate + serialTime;
        serialDateBytes = ByteConverter.HexToBytes(serialNum);
        // Applies the same split and padding to the second stored value.
        serialNumValue = serialTimeNum.IndexOf(StringTable.fns(-1170984362));
        serialDate = string.Empty;
        serialTime = string.Empty;
        if (serialNumValue != -1) {
            serialDate = serialTimeNum.Substring(0, serialNumValue);
            serialTime = serialTimeNum.Substring(serialNumValue + 1);
        } else {
            serialDate = serialTimeNum;
        }
        while (serialDate.Length < 12 - numPadding) {
            serialDate = StringTable.fns(-1170984096) + serialDate;
        }
        for ( ; serialTime.Length < numPadding; serialTime += StringTable.fns(-1170984096)) {}
        serialTimeNum = serialDate + serialTime;
        serialTimeBytes = ByteConverter.HexToBytes(serialTimeNum);
        os = new MemoryStream();
        // The transaction code is converted as it is, with no padding and no length prefix, so its
        // byte count depends on the stored code.
        dataBytes = ByteConverter.HexToBytes(txnID);
        // Every mode except None writes the same three fields and differs only in the trailing
        // byte. The byte is the number in the mode name read as hex, so Single10 gives 0x10 = 16
        // and Single17 gives 0x17 = 23.
        if (cardType == CryptoMode.Single04) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(4);
        } else if (cardType == CryptoMode.Single08) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(8);
        } else if (cardType == CryptoMode.Dual) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(2);
        } else if (cardType == CryptoMode.None) {
            // In None mode both amount fields are replaced by 6 zero bytes each, so the amounts
            // are never sent. The block length still matches the other modes only when HexToBytes turns
            // 12 characters into 6 bytes.
            os.Write(new byte[6], 0, 6);
            os.Write(new byte[6], 0, 6);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(6);
        } else if (cardType == CryptoMode.Single10) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(16);
        } else if (cardType == CryptoMode.Single12) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(18);
        } else if (cardType == CryptoMode.Single14) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(20);
        } else if (cardType == CryptoMode.Single17) {
            os.Write(serialDateBytes, 0, serialDateBytes.Length);
            os.Write(serialTimeBytes, 0, serialTimeBytes.Length);
            os.Write(dataBytes, 0, dataBytes.Length);
            os.WriteByte(23);
        }
        // If cryptoMode matched no branch the stream was never written, and SendKeyBlock would
        // send command 4 with an empty payload.
        result = os.ToArray();
        return result;
    }
    /// <summary>
    /// Sends the chunk at chunkIndex. The chunk-index comments below trace a 500-byte buffer.
    /// </summary>
    internal void SendNextDataChunk() {
        int len;
        MemoryStream os;
        byte[] ret;
        // Each chunk is 240 bytes except the last. For a 500-byte buffer, chunks 0 and 1 carry 240
        // bytes each. For chunk 2, (2+1)*240 = 720 > 500, so len = 500 - 480 = 20.
        if ((this.chunkIndex + 1) * 240 > dataBuffer.Length) {
            len = dataBuffer.Length - this.chunkIndex * 240;
        } else {
            len = 240;
        }
        // Once every chunk has gone out len is zero or negative, so an extra call sends nothing
        // and raises no error.
        if (len <= 0) {
            return;
        }
        ret = new byte[len];
        Array.Copy(dataBuffer, this.chunkIndex * 240, ret, 0, len);
        responseQueue.Reset();
        os = new MemoryStream();
        os.WriteByte(16);
        // The header is 16, then the total chunk count as ceil(length / 240), which is 3 for 500
        // bytes. Because the count is cast to byte, only counts up to 255, meaning buffers up to
        // 61200 bytes, are carried as they are.
        os.WriteByte((byte)Math.Ceiling(dataBuffer.Length / 240.0));
        // The pre-increment writes the 1-based number of this chunk and leaves chunkIndex pointing
        // at the next chunk before the frame is sent.
        os.WriteByte((byte)++this.chunkIndex);
        os.Write(ret, 0, len);
        if (!this.SendFrame(new Frame((byte)66, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Uses the same 240-byte chunking and header as SendNextDataChunk, but over the static
    /// bulkBuffer with command 104. ProcessIncomingPacket calls it again after each acknowledged
    /// command-104 reply until len drops to zero.
    /// </summary>
    internal void SendNextBulkChunk() {
        int len;
        MemoryStream os;
        byte[] ret;
        if (this.chunkIndex * 240 + 240 > bulkBuffer.Length) {
            len = bulkBuffer.Length - this.chunkIndex * 240;
        } else {
            len = 240;
        }
        if (len <= 0) {
            return;
        }
        ret = new byte[len];
        Array.Copy(bulkBuffer, this.chunkIndex * 240, ret, 0, len);
        os = new MemoryStream();
        os.WriteByte(16);
        os.WriteByte((byte)Math.Ceiling(bulkBuffer.Length / 240.0));
        os.WriteByte((byte)++this.chunkIndex);
        os.Write(ret, 0, len);
        // The queue is reset after the chunk is built rather than before; nothing between the two
        // steps reads the queue.
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)104, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Sends pageData[pageIndex] as command 118. AddPageResult calls it again for each following
    /// page.
    /// </summary>
    internal void SendNextPage() {
        responseQueue.Reset();
        // A page that is not hex stops the whole upload. pageIndex does not advance and no page
        // map is reported.
        if (!InputValidator.IsHex(pageData[pageIndex])) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        MemoryStream os = new MemoryStream();
        byte[] module = ByteConverter.HexToBytes(pageData[pageIndex]);
        // The payload is a fixed five-byte prefix, then the page length in two bytes high byte
        // first, then the page bytes. For example, a 300-byte page gets the length bytes 0x01 and
        // 0x2C.
        os.WriteByte((byte)16);
        os.WriteByte((byte)33);
        os.WriteByte((byte)255);
        os.WriteByte((byte)0);
        os.WriteByte((byte)0);
        os.WriteByte((byte)((module.Length >> 8) & 255));
        os.WriteByte((byte)(module.Length & 255));
        os.Write(module, 0, module.Length);
        if (!this.SendFrame(new Frame((byte)118, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Stores the reply for the current page under its caller key rather than its position. It then
    /// sends the next page, or after the last page reports the whole map to the host on a new
    /// thread.
    /// </summary>
    internal void AddPageResult(string arg0) {
        this.pageResults.Add(pageKeys[pageIndex], arg0);
        pageIndex++;
        if (pageIndex < pageData.Length) {
            SendNextPage();
        } else {
            this.StartPageMapAsync(pageResults);
        }
    }
    /// <summary>
    /// Writes a one-byte event straight to the frame sender, bypassing SendFrame. So it does not
    /// depend on the state and does not clear the abort flag.
    /// </summary>
    internal void SendRawByte(byte arg0) {
        frameSender.Send((OutboundMessage)new InboundEvent(arg0, 0));
    }
    internal void SendStatusByte(byte arg0) {
        // Status 240 here and 242 in SendEventByte are the two values that ProcessIncomingPacket
        // hands to OnReadyStatus.
        frameSender.Send((OutboundMessage)new InboundEvent(arg0, 240));
    }
    internal void SendEventByte(byte arg0) {
        frameSender.Send((OutboundMessage)new InboundEvent(arg0, 242));
    }
    /// <summary>
    /// Dispatches on the status value. 241 becomes a timeout only when it matches the last command
    /// sent, 243 becomes DeviceBusy, and 244 is ignored. 245 and 246 report an acknowledgement
    /// mode, and other values go straight to the sender. After 245 and after other values, commands
    /// 122, 126 and 104 start follow-up work.
    /// </summary>
    internal void ProcessIncomingPacket(InboundEvent arg) {
        if (isAborted) {
            return;
        }
        if (arg.GetStatus() == 240 || arg.GetStatus() == 242) {
            // Forwards the payload byte, not the whole event. This is the single-byte handler,
            // OnReadyStatus, unlike the other branches.
            frameSender.OnReadyStatus(arg.GetCommand());
            return;
        }
        // A 241 for a command other than the last one sent is dropped entirely, without
        // OnStatusReply.
        if (arg.GetStatus() == 241) {
            if (frameSender.GetLastCommand() == arg.GetCommand()) {
                // The error thread is started before the sender sees the reply, but because it
                // runs on its own thread, the order in which the two take effect is not fixed.
                this.StartErrorAsync(ErrorCode2.Timeout, string.Empty);
                frameSender.OnStatusReply(arg);
            }
        } else if (arg.GetStatus() == 243) {
            this.StartErrorAsync(ErrorCode2.DeviceBusy, Messages.efw);
            frameSender.OnStatusReply(arg);
        } else if (arg.GetStatus() == 244) { /* intentionally do nothing */
        } else if (arg.GetStatus() == 245) {
            // 245 and 246 differ in the mode reported and in that only 245 goes on to start
            // follow-up work for commands 122, 126 and 104.
            this.StartAuthModeAsync(AuthMode.Primary);
            frameSender.OnStatusReply(arg);
            // Command 122 is used by both SendGetKeyInfo and SendSessionConfig, so an
            // acknowledgement of either one starts the default operation.
            if (arg.GetCommand() == 122) {
                this.StartOperationAsync(OperationKind.Default);
            } else if (arg.GetCommand() == 126) {
                this.StartToggleAsync(true);
            } else if (arg.GetCommand() == 104) {
                // Each acknowledged 104 pulls the next chunk, so after SendKeySet sends the first
                // chunk the bulk upload continues on its own until the buffer is used up.
                SendNextBulkChunk();
            }
        } else if (arg.GetStatus() == 246) {
            this.StartAuthModeAsync(AuthMode.Secondary);
            frameSender.OnStatusReply(arg);
        } else {
            frameSender.OnStatusReply(arg);
            if (arg.GetCommand() == 122) {
                this.StartOperationAsync(OperationKind.Default);
            } else if (arg.GetCommand() == 126) {
                this.StartToggleAsync(true);
            } else if (arg.GetCommand() == 104) {
                SendNextBulkChunk();
            }
        }
    }
    /// <summary>
    /// Reports only whether the frame sender is running, not the session state.
    /// </summary>
    internal bool IsReaderReady() {
        return frameSender.IsRunning();
    }
    /// <summary>
    /// A reply for a different command than the queue expects, or one of kind 0, makes the sender
    /// call Reset before the frame is queued. Abort calls the same method. Everything is dropped
    /// while aborted.
    /// </summary>
    internal void QueueFrame(Frame arg) {
        if (isAborted) {
            return;
        }
        if ((responseQueue.GetCommand() != arg.GetCommand()) || (arg.GetStatus() == 0)) {
            this.frameSender.Reset();
        }
        this.responseQueue.AddFrame(arg);
    }
    /// <summary>
    /// The Start...Async methods each start a new thread, so the host callback does not run on the
    /// caller's thread. Two events started back to back may arrive in either order. Context objects
    /// like this one carry the arguments into the thread's Invoke method.
    /// </summary>
    internal void StartOperationAsync(OperationKind arg0) {
        new Thread(new ThreadStart(new OperationContext { Owner = this, Kind = arg0 }.Invoke)).Start();
    }
    internal void StartReadAsync(ReadRequest arg0) {
        // Same as StartReadWithOptionsAsync with null options.
        this.StartReadWithOptionsAsync(arg0, null);
    }
    internal void StartReadWithOptionsAsync(ReadRequest arg0, Dictionary<string, string> arg1) {
        new Thread(new ThreadStart(new ReadOptionsContext { Owner = this, Request = arg0, Options = arg1 }.Invoke)).Start();
    }
    internal void StartToggleAsync(bool arg0) {
        new Thread(new ThreadStart(new ToggleContext { Owner = this, Flag = arg0 }.Invoke)).Start();
    }
    internal void StartToggleWithOptionsAsync(bool arg0, Dictionary<string, string> arg1) {
        new Thread(new ThreadStart(new ToggleOptionsContext { Owner = this, Flag = arg0, Options = arg1 }.Invoke)).Start();
    }
    internal void StartCheckedAsync(bool arg0, Dictionary<string, string> arg1) {
        new Thread(new ThreadStart(new CheckedContext { Owner = this, Flag = arg0, Options = arg1 }.Invoke)).Start();
    }
    internal void StartRequestAsync(KeyType2 arg0) {
        // Same as StartRequestWithDataAsync with empty data.
        this.StartRequestWithDataAsync(arg0, string.Empty);
    }
    internal void StartRequestWithDataAsync(KeyType2 arg0, string arg1) {
        new Thread(new ThreadStart(new RequestContext { Owner = this, KeyType = arg0, Data = arg1 }.Invoke)).Start();
    }
    /// <summary>
    /// From here each method wraps a single event sink call in an anonymous delegate. The arguments
    /// are captured by the closure and read when the thread runs.
    /// </summary>
    internal void StartDictionaryAsync(Dictionary<string, string> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnDeviceInfo(arg0);
        }).Start();
    }
    internal void StartKeySetListAsync(List<CardData> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnCapkList(arg0);
        }).Start();
    }
    internal void StartKeySetAsync(CardData arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnCapkDetail(arg0);
        }).Start();
    }
    internal void StartTextAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnBatchData(arg0);
        }).Start();
    }
    internal void StartSwitchAsync(bool arg0) {
        new Thread(delegate() {
            // Calls the bool overload of __n0d68158c2a075bc358cb5f4a. StartSecondaryTextAsync,
            // StartTimedFlagAsync and NotifyRefresh reach other overloads of the same name, chosen
            // by their argument types.
            this.GetEventSink().__n0d68158c2a075bc358cb5f4a(arg0);
        }).Start();
    }
    internal void StartLookupAsync(Dictionary<string, string> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnDeviceInfoContinued(arg0);
        }).Start();
    }
    internal void StartSecondaryTextAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().__n0d68158c2a075bc358cb5f4a(arg0);
        }).Start();
    }
    internal void StartRecordAsync(SessionRequest arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnTransactionResult(arg0);
        }).Start();
    }
    internal void StartIdentifierAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnReversalData(arg0);
        }).Start();
    }
    internal void StartAuthenticateAsync(string arg0) {
        new Thread(delegate() {
            // Calls the string overload of __ndf5abded11444638c4155ba3. StartFlagOnlyAsync and
            // NotifyStop use the bool and parameterless forms.
            this.GetEventSink().__ndf5abded11444638c4155ba3(arg0);
        }).Start();
    }
    internal void StartPropertyAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnRequestOnlineProcess(arg0);
        }).Start();
    }
    internal void StartWriteConfigAsync(bool arg0, string arg1, string arg2, int arg3) {
        new Thread(delegate() {
            this.GetEventSink().OnPowerOnIccResult(arg0, arg1, arg2, arg3);
        }).Start();
    }
    internal void StartEnableFlagAsync(bool arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnPowerOffIccResult(arg0);
        }).Start();
    }
    internal void StartTimedAsync(bool arg0, string arg1, int arg2) {
        new Thread(delegate() {
            this.GetEventSink().OnApduResult(arg0, arg1, arg2);
        }).Start();
    }
    internal void StartNamedAsync(bool arg0, string arg1) {
        new Thread(delegate() {
            this.GetEventSink().OnApduResultWithoutLength(arg0, arg1);
        }).Start();
    }
    internal void StartSlotAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().__na04f00975d21ec4027013cff(arg0);
        }).Start();
    }
    internal void StartPageMapAsync(Dictionary<int, string> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnEmvReportList(arg0);
        }).Start();
    }
    /// <summary>
    /// With verification off, the flag and text go to OnEmvCardDataResult unchanged. With it on, a
    /// failure reports an empty card number. A success parses the text into fields, takes one
    /// field, masks it and reports it through OnEmvCardNumber.
    /// </summary>
    internal void StartVerifiedOrPlainAsync(bool arg0, string arg1) {
        if (!this.verificationEnabled) {
            new Thread(delegate() {
                this.GetEventSink().OnEmvCardDataResult(arg0, arg1);
            }).Start();
            return;
        }
        if (!arg0) {
            new Thread(new ThreadStart(ReportEmptyResult)).Start();
            return;
        }
        // ParseKeyValues turns the text into a field map, from which only one fixed field is used.
        Dictionary<string, string> response = ParseKeyValues(arg1);
        string line = response.ContainsKey(StringTable.fns(-1170977848)) ? response[StringTable.fns(-1170977848)] : null;
        // A missing field is reported as a failure, and this one call runs on the caller's thread
        // rather than a new one.
        if (line == null) {
            this.GetEventSink().OnEmvCardNumber(false, string.Empty);
            return;
        }
        // Replaces every f and F with X, so 1234FFFF becomes 1234XXXX. The loop then removes one
        // character at a time while the text still ends with a fixed string.
        line = line.Replace('f', 'X').Replace('F', 'X');
        while (line.EndsWith(StringTable.fns(-1170970625))) {
            line = line.Substring(0, line.Length - 1);
        }
        // line is captured by the closure after all edits are finished, so the thread reports the
        // final masked text.
        new Thread(delegate() {
            this.GetEventSink().OnEmvCardNumber(true, line);
        }).Start();
    }
    internal void StartConditionalAsync(bool arg0, string arg1) {
        new Thread(delegate() {
            this.GetEventSink().OnEmvCardNumber(arg0, arg1);
        }).Start();
    }
    internal void StartTimedFlagAsync(bool arg0, string arg1, int arg2) {
        new Thread(delegate() {
            this.GetEventSink().__n0d68158c2a075bc358cb5f4a(arg0, arg1, arg2);
        }).Start();
    }
    internal void StartFlagOnlyAsync(bool arg0) {
        new Thread(delegate() {
            this.GetEventSink().__ndf5abded11444638c4155ba3(arg0);
        }).Start();
    }
    internal void StartWriteBlockAsync(WriteRequest arg0, string arg1, int arg2) {
        new Thread(delegate() {
            this.GetEventSink().__n5349bc14ba191f29c679a80e(arg0, arg1, arg2);
        }).Start();
    }
    internal void StartWriteAsync(WriteRequest arg0, string arg1) {
        new Thread(delegate() {
            this.GetEventSink().__n5349bc14ba191f29c679a80e(arg0, arg1);
        }).Start();
    }
    internal void StartMergeAsync(Dictionary<string, string> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnRequestAmountConfirm(arg0);
        }).Start();
    }
    internal void StartStatusAsync(ResultCode arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnUpdateTerminalSettingResult(arg0);
        }).Start();
    }
    internal void StartStatusWithDataAsync(ResultCode arg0, string arg1) {
        new Thread(delegate() {
            this.GetEventSink().OnReadTerminalSettingResult(arg0, arg1);
        }).Start();
    }
    internal void StartStatusMapAsync(Dictionary<string, ResultCode> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnUpdateTerminalSettingsResult(arg0);
        }).Start();
    }
    internal void StartObjectMapAsync(Dictionary<string, object> arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnReadTerminalSettingsResult(arg0);
        }).Start();
    }
    internal void StartNameListAsync(List<string> arg0) {
        // The count is stored before the thread starts, so a SelectItem that follows can already
        // check against it.
        itemCount = arg0.Count;
        new Thread(delegate() {
            this.GetEventSink().OnRequestSelectApplication(arg0);
        }).Start();
    }
    /// <summary>
    /// With settings stored, the key block goes out at once. Otherwise the pending flag is raised
    /// and the host is asked through OnRequestSetAmount to supply values, after which
    /// TrySetKeyConfig sends the block.
    /// </summary>
    internal void BeginSetup() {
        if (transactionCode != string.Empty) {
            SendKeyBlock();
        } else {
            this.pendingKeyBlock = true;
            new Thread(new ThreadStart(NotifySetup)).Start();
        }
    }
    internal void StartRefreshAsync() {
        new Thread(new ThreadStart(NotifyRefresh)).Start();
    }
    internal void StartDecodeAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().__n97c39ebd052a5c8abf1c6b9f(arg0);
        }).Start();
    }
    internal void StartUnlockAsync() {
        // EnableFlag12 sends command 12 with the byte 0 from the new thread.
        new Thread(new ThreadStart(EnableFlag12)).Start();
    }
    internal void StartRawAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().__n918f815e907275d40c259577(arg0);
        }).Start();
    }
    internal void StartStopAsync() {
        new Thread(new ThreadStart(NotifyStop)).Start();
    }
    internal void StartControlAsync(ControlCommand arg) {
        // The two unsupported commands are dropped without any error or event.
        if ((arg == ControlCommand.Unsupported1) || (arg == ControlCommand.Unsupported2)) return;
        new Thread(delegate() {
            this.GetEventSink().__n5349bc14ba191f29c679a80e(arg);
        }).Start();
    }
    internal void StartClearAsync() {
        new Thread(new ThreadStart(NotifyClear)).Start();
    }
    internal void StartSignAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnCapkLocation(arg0);
        }).Start();
    }
    internal void StartVerifyAsync(string arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnEmvReport(arg0);
        }).Start();
    }
    internal void StartCommitAsync() {
        new Thread(new ThreadStart(NotifyCommit)).Start();
    }
    internal void StartAuthModeAsync(AuthMode arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnReaderAcknowledgement(arg0);
        }).Start();
    }
    internal void StartSetFlagAsync(bool arg0) {
        new Thread(delegate() {
            this.GetEventSink().OnUpdateCapkResult(arg0);
        }).Start();
    }
    internal void StartErrorAsync(ErrorCode2 arg0, string arg1) {
        // Errors go out on their own thread, so a method that raises one and returns does not wait
        // for the host to handle it.
        new Thread(new ThreadStart(new ErrorContext { Owner = this, Error = arg0, Message = arg1 }.Invoke)).Start();
    }
    internal void StartSaveAsync() {
        new Thread(new ThreadStart(NotifySave)).Start();
    }
    internal void OnReservedText(string arg0) {
    }
    /// <summary>
    /// Shows the shape most simple senders here share. The response queue is cleared, the command
    /// goes out with the single byte 16, and CommandFailed is raised only when the sender returns
    /// false. In other states SendFrame has already raised NotConnected.
    /// </summary>
    internal void SendGetStatus() {
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)8, new byte[] {16}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendGetInfo() {
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)96, new byte[] {16}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Wraps the hex text in one TLV under FieldTags.aup, with the length from
    /// TlvDecoder.EncodeLength of the byte count, and sends it after 16 as command 100.
    /// </summary>
    internal void SendHexPayload(string arg0) {
        if (!InputValidator.IsHex(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        Dictionary<string, string> tlvs = new Dictionary<string, string>();
        // The one-entry dictionary exists only to run the same all-values hex check that
        // SendKeyParts uses.
        KeyValueHelper.PutText(tlvs, StringTable.fns(-1170952603), arg0);
        if (!InputValidator.AllValuesHex(tlvs)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170952590)); return; }
        string s = arg0;
        // An odd-length value gets the fill string in front before Length / 2 is taken as its byte
        // count.
        if ((s.Length % 2) != 0) { s = StringTable.fns(-1170984096) + s; }
        string res = FieldTags.aup + TlvDecoder.EncodeLength(s.Length / 2) + s;
        MemoryStream os = new MemoryStream();
        os.WriteByte(16);
        // Writes res.Length/2 bytes, which assumes HexToBytes returns one byte per two hex characters.
        os.Write(ByteConverter.HexToBytes(res), 0, res.Length/2);
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)100, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Builds two TLVs, the track2 value first under FieldTags.aqh and then the track1 value under
    /// FieldTags.auq, and sends them after 16 as command 102.
    /// </summary>
    internal void SendKeyParts(Dictionary<string, string> arg0) {
        string value, hex;
        MemoryStream os;
        string track1 = KeyValueHelper.Get(arg0, StringTable.fns(-1170952609));
        string track2 = KeyValueHelper.Get(arg0, StringTable.fns(-1170952599));
        // Both entries are required, and every value in the dictionary must be hex, including
        // entries that are never sent.
        if ((track1 == null) || (track2 == null)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        if (!InputValidator.AllValuesHex(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170952629)); return; }
        hex = string.Empty;
        value = string.Empty;
        value = track2;
        if ((value.Length % 2) != 0) { value = StringTable.fns(-1170984096) + value; }
        hex = hex + FieldTags.aqh + TlvDecoder.EncodeLength(value.Length / 2) + value;
        value = track1;
        if ((value.Length % 2) != 0) { value = StringTable.fns(-1170984096) + value; }
        hex = hex + FieldTags.auq + TlvDecoder.EncodeLength(value.Length / 2) + value;
        os = new MemoryStream();
        os.WriteByte(16);
        // Like SendHexPayload, it writes hex.Length / 2 bytes from the conversion.
        os.Write(ByteConverter.HexToBytes(hex), 0, hex.Length / 2);
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)102, os.ToArray()))) { this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty); }
    }
    /// <summary>
    /// Concatenates seven TLVs from the card data fields in the fixed order 01, 02, 03, 04, 07, 05,
    /// 06, each under its own FieldTags tag. It converts them to bytes and starts the bulk upload
    /// at chunk 0.
    /// </summary>
    internal void SendKeySet(CardData arg0) {
        if (!InputValidator.AllFieldsHex(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170954250)); return; }
        string dataHex = string.Empty, dataString = string.Empty;
        dataString = arg0.DataField01;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.aup + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField02;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.auq + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField03;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.aqh + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField04;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.aus + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField07;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.auv + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField05;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.aut + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        dataString = arg0.DataField06;
        if ((dataString.Length % 2) != 0) { dataString = StringTable.fns(-1170984096) + dataString; }
        dataHex = dataHex + FieldTags.auu + TlvDecoder.EncodeLength(dataString.Length / 2) + dataString;
        // The assembled text is checked again because the tags and encoded lengths were added
        // after the field check.
        if (!InputValidator.IsHex(dataHex)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320)); return; }
        bulkBuffer = ByteConverter.HexToBytes(dataHex);
        chunkIndex = 0;
        // Only the first chunk is sent here; the rest follow from ProcessIncomingPacket as each
        // command-104 reply arrives.
        SendNextBulkChunk();
    }
    internal void SendGetVersion() {
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)106, new byte[] {16}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Uses the same one-TLV wrapping as SendHexPayload but with FieldTags.asg and command 108, and
    /// without the extra dictionary check.
    /// </summary>
    internal void SendSessionData(string arg0) {
        if (!InputValidator.IsHex(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        string s = arg0;
        if ((s.Length % 2) != 0) { s = StringTable.fns(-1170984096) + s; }
        string res = FieldTags.asg + TlvDecoder.EncodeLength(s.Length/2) + s;
        MemoryStream os = new MemoryStream();
        os.WriteByte(16);
        os.Write(ByteConverter.HexToBytes(res), 0, res.Length/2);
        responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)108, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Checks and stores the key-block settings, raising an error and returning false at the first
    /// rejection. When a setup is pending, a successful call sends the key block immediately.
    /// Otherwise the settings wait for BeginSetup or SendReaderSettings.
    /// </summary>
    internal bool TrySetKeyConfig(string arg0, string arg1, string arg2, CryptoMode arg3) {
        int padding;
        // Null or empty values become the fill string before any other check.
        if ((arg0 == null) || (arg0 == string.Empty)) { arg0 = StringTable.fns(-1170984096); }
        if ((arg1 == null) || (arg1 == string.Empty)) { arg1 = StringTable.fns(-1170984096); }
        // Commas become dots, so double.Parse with the invariant culture, whose decimal mark is a
        // dot, reads either form.
        arg0 = arg0.Replace(',', '.');
        arg1 = arg1.Replace(',', '.');
        // The code is left-padded up to four characters. A longer code is not shortened, so it
        // fails the check that follows.
        for ( ; arg2.Length < 4; arg2 = StringTable.fns(-1170984096) + arg2) { }
        if (arg2.Length != 4) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return false; }
        if (keyPaddingTable.ContainsKey(arg2)) {
            padding = keyPaddingTable[arg2];
        } else {
            this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return false;
        }
        string regexString = string.Empty;
        // The pattern is built around the two part lengths 12 - padding and padding, so padding 3
        // puts 9 and 3 into it. Padding 0 uses a separate fixed pattern.
        if (padding > 0) {
            regexString = StringTable.fns(-1170933823) + (12 - padding) + StringTable.fns(-1170933849) + padding + StringTable.fns(-1170933796);
        } else {
            regexString = StringTable.fns(-1170933783);
        }
        double serial, time;
        Regex re = new Regex(regexString);
        // Both values must match the pattern before they are parsed. The first value is parsed
        // before the second is matched, so a bad second value still costs a parse.
        if (!re.IsMatch(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty); return false; }
        serial = double.Parse(arg0, CultureInfo.InvariantCulture);
        if (!re.IsMatch(arg1)) { this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty); return false; }
        time = double.Parse(arg1, CultureInfo.InvariantCulture);
        // For the single modes the first value must be positive and the second must not be, or
        // InputConflict is raised. For Dual both must be positive, and None has no amount check.
        if ((arg3 == CryptoMode.Single04) || (arg3 == CryptoMode.Single08) || (arg3 == CryptoMode.Single10) || (arg3 == CryptoMode.Single12) || (arg3 == CryptoMode.Single14) || (arg3 == CryptoMode.Single17)) {
            if (serial <= 0) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return false; }
            if (time > 0) { this.StartErrorAsync(ErrorCode2.InputConflict, string.Empty); return false; }
        }
        else if (arg3 == CryptoMode.Dual) {
            if ((serial <= 0) || time <= 0) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return false; }
        }
        // A zero is stored as the fill string rather than as typed, so 0 and 0.00 lead to the same
        // key block.
        serialNumber = (serial == 0) ? StringTable.fns(-1170984096) : arg0;
        serialTime = (time == 0) ? StringTable.fns(-1170984096) : arg1;
        transactionCode = arg2;
        cryptoMode = arg3;
        if (pendingKeyBlock) {
            SendKeyBlock();
        }
        return true;
    }
    /// <summary>
    /// Clears the stored settings and any pending request, then sends command 4 with the single
    /// byte 244 in place of a key block.
    /// </summary>
    internal void ResetKeyConfig() {
        pendingKeyBlock = false;
        serialNumber = StringTable.fns(-1170984096);
        serialTime = StringTable.fns(-1170984096);
        transactionCode = string.Empty;
        if (!this.SendFrame(new Frame((byte)4, new byte[] {244}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Uses command 122, the same as SendSessionConfig; ProcessIncomingPacket starts the default
    /// operation when it is acknowledged.
    /// </summary>
    internal void SendGetKeyInfo() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)122, new byte[] {16}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Sends 16, a two-byte port high byte first, and then two hex fields, each with a one-byte
    /// length that is 0 when the field is absent.
    /// </summary>
    internal void SendSessionConfig(Dictionary<string, string> arg0) {
        MemoryStream os;
        string value1, value2;
        byte[] b;
        string port = arg0.ContainsKey(StringTable.fns(-1170988313)) ? arg0[StringTable.fns(-1170988313)] : null;
        value2 = arg0.ContainsKey(StringTable.fns(-1170988276)) ? arg0[StringTable.fns(-1170988276)] : null;
        value1 = arg0.ContainsKey(StringTable.fns(-1170988262)) ? arg0[StringTable.fns(-1170988262)] : null;
        if (value1 != null) {
            if ((port == null) || (value1 == null)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        }
        int value3;
        // The port is required in every case. Int32.Parse throws on null as well as on bad text,
        // and both land here as InputInvalid.
        try {
            value3 = Int32.Parse(port, CultureInfo.InvariantCulture);
        } catch {
            this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return;
        }
        // The port must be 1 to 65535. For example, 8080 = 0x1F90 is written as 0x1F, 0x90.
        if ((value3 <= 0) || (value3 > 65535)) {
            this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
            return;
        }
        this.responseQueue.Reset();
        os = new MemoryStream();
        os.WriteByte(16);
        os.WriteByte((byte)(value3 >> 8));
        os.WriteByte((byte)value3);
        // On a hex failure the half-built stream is simply dropped, so nothing is sent.
        if (value2 != null) {
            if (!InputValidator.IsHex(value2)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320)); return; }
            b = ByteConverter.HexToBytes(value2);
            // The length prefix is a single byte, so a field's real length is carried only up to
            // 255 bytes.
            os.WriteByte((byte)b.Length);
            os.Write(b, 0, b.Length);
        } else {
            os.WriteByte(0);
        }
        if (value1 != null) {
            b = ByteConverter.HexToBytes(value1);
            os.WriteByte((byte)b.Length);
            os.Write(b, 0, b.Length);
        } else {
            os.WriteByte(0);
        }
        if (!this.SendFrame(new Frame((byte)122, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// An acknowledged 126 makes ProcessIncomingPacket start the toggle with true.
    /// </summary>
    internal void SendSelfTest() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)126, new byte[] {16}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// The new value must have 4 to 12 characters and the original 13 to 19. Each is sent after a
    /// byte holding its unpadded character count. For example, a 16-character original is sent as
    /// 16 followed by its padded bytes.
    /// </summary>
    internal void SendDataPair(string arg0, string arg1) {
        responseQueue.Reset();
        if (arg0 == null || arg1 == null) { StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        int oriLen = arg1.Length, newLen = arg0.Length;
        if ((oriLen < 13) || (oriLen > 19)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        if ((newLen < 4) || (newLen > 12)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        // The original is right-padded to 20 characters and the new value to 12 before the hex
        // checks, so the fill string must itself be hex for valid input to pass.
        while (arg1.Length < 20) { arg1 += StringTable.fns(-1170984096); }
        for ( ; arg0.Length < 12; arg0 += StringTable.fns(-1170984096)) { }
        if (!InputValidator.IsHex(arg1)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320)); return; }
        if (!InputValidator.IsHex(arg0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320)); return; }
        byte[] origPamBytes = ByteConverter.HexToBytes(arg1);
        byte[] newPamBytes = ByteConverter.HexToBytes(arg0);
        MemoryStream os = new MemoryStream();
        os.WriteByte((byte)16);
        os.WriteByte((byte)oriLen);
        os.Write(origPamBytes, 0, origPamBytes.Length);
        os.WriteByte((byte)newLen);
        os.Write(newPamBytes, 0, newPamBytes.Length);
        if (!this.SendFrame(new Frame((byte)64, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// The length must be a multiple of 16 characters. A valid buffer restarts the shared chunk
    /// index at 0 and sends the first chunk; an empty string passes this length test.
    /// </summary>
    internal void LoadHexData(string arg0) {
        this.responseQueue.Reset();
        if (arg0.Length % 16 != 0) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty);
        } else if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
        } else {
            this.dataBuffer = ByteConverter.HexToBytes(arg0);
            this.chunkIndex = 0;
            this.SendNextDataChunk();
        }
    }
    internal void SetBeepMode(BeepMode arg0) {
        this.responseQueue.Reset();
        bool ok;
        // Any mode other than Off sends 1 on command 134, the same command SendReaderSettings uses
        // without a check value.
        if (arg0 == BeepMode.Off) {
            ok = this.SendFrame(new Frame((byte)134, new byte[] {16, 0}));
        } else {
            ok = this.SendFrame(new Frame((byte)134, new byte[] {16, 1}));
        }
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Builds one of two settings frames from named entries: command 134 without a check value and
    /// command 135 with one. Both start with 16 and a network-type byte, then may carry five
    /// two-byte timing values, then two length-prefixed hex fields.
    /// </summary>
    internal void SendReaderSettings(Dictionary<string, string> arg0) {
        MemoryStream os;
        int port, oritype, datatype, dataIndex, timeout;
        string key, checkvalue;
        byte[] ar;
        bool ok;
        string networkType = arg0.ContainsKey(StringTable.fns(-1170987334)) ? arg0[StringTable.fns(-1170987334)] : string.Empty;
        checkvalue = arg0.ContainsKey(StringTable.fns(-1170987123)) ? arg0[StringTable.fns(-1170987123)] : null;
        string data;
        string data2 = arg0.ContainsKey(StringTable.fns(-1170988313)) ? arg0[StringTable.fns(-1170988313)] : null;
        string tim1 = arg0.ContainsKey(StringTable.fns(-1170987215)) ? arg0[StringTable.fns(-1170987215)] : null;
        string tim2 = arg0.ContainsKey(StringTable.fns(-1170987248)) ? arg0[StringTable.fns(-1170987248)] : null;
        string tim3 = arg0.ContainsKey(StringTable.fns(-1170987165)) ? arg0[StringTable.fns(-1170987165)] : null;
        string tim4 = arg0.ContainsKey(StringTable.fns(-1170987194)) ? arg0[StringTable.fns(-1170987194)] : null;
        key = arg0.ContainsKey(StringTable.fns(-1170988276)) ? arg0[StringTable.fns(-1170988276)] : null;
        data = arg0.ContainsKey(StringTable.fns(-1170988262)) ? arg0[StringTable.fns(-1170988262)] : null;
        // The network type must be absent or one of two fixed values. The first maps to byte 0,
        // and the second or an absent type maps to byte 1.
        if (networkType != StringTable.fns(-1170987318) && networkType != StringTable.fns(-1170987322) && networkType != string.Empty) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty);
            return;
        }
        // A check value, when given, must be exactly 12 characters before it is parsed.
        if ((checkvalue != null) && (checkvalue.Length != 12)) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
            return;
        }
        oritype = -1;
        dataIndex = -1;
        timeout = -1;
        port = -1;
        datatype = -1;
        // If any of the five timing entries is present, all five are sent. Missing or empty ones
        // take the defaults 60, 30, 10, 10 and 15 for port, tim1, tim2, tim3 and tim4, and each
        // must stay within 0 to 65535.
        if ((data2 != null) || (tim1 != null) || (tim2 != null) || (tim4 != null) || (tim3 != null)) {
            if ((data2 != null) && !KeyValueHelper.AreEqual(data2, string.Empty)) {
                try {
                    port = Int32.Parse(data2, CultureInfo.InvariantCulture);
                } catch (Exception) {
                    this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                    return;
                }
            } else {
                port = 60;
            }
            if ((tim1 != null) && !KeyValueHelper.AreEqual(tim1, string.Empty)) {
                try {
                    oritype = Int32.Parse(tim1, CultureInfo.InvariantCulture);
                } catch (Exception) {
                    this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                    return;
                }
            } else {
                oritype = 30;
            }
            if ((tim2 != null) && !KeyValueHelper.AreEqual(tim2, string.Empty)) {
                try {
                    dataIndex = Int32.Parse(tim2, CultureInfo.InvariantCulture);
                } catch (Exception) {
                    this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                    return;
                }
            } else {
                dataIndex = 10;
            }
            if ((tim3 != null) && !KeyValueHelper.AreEqual(tim3, string.Empty)) {
                try {
                    datatype = Int32.Parse(tim3, CultureInfo.InvariantCulture);
                } catch (Exception) {
                    this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                    return;
                }
            } else {
                datatype = 10;
            }
            if ((tim4 != null) && !KeyValueHelper.AreEqual(tim4, string.Empty)) {
                try {
                    timeout = Int32.Parse(tim4, CultureInfo.InvariantCulture);
                } catch (Exception) {
                    this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                    return;
                }
            } else {
                timeout = 15;
            }
            if ((port < 0) || (port > 65535) || (oritype < 0) || (oritype > 65535) ||
                    (dataIndex < 0) || (dataIndex > 65535) || (datatype < 0) || (datatype > 65535) ||
                    (timeout < 0) || (timeout > 65535)) {
                this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
                return;
            }
        }
        byte[] checkvalueb= null;
        if (checkvalue != null) {
            try {
                // Each pair of characters is parsed as a decimal number, not hex, then masked to a
                // byte, so 12 characters give 6 bytes. For example, 12 becomes byte 12, not 0x12,
                // and a pair containing a letter reports InputInvalidFormat.
                checkvalueb = new byte[checkvalue.Length/2];
    			for (int index = 0; index < checkvalue.Length - 1; index += 2) {
                    checkvalueb[index/2] = (byte) (int.Parse(checkvalue.Substring(index, 2), CultureInfo.InvariantCulture) & 255);
                }
            } catch {
                this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                return;
            }
        }
        this.responseQueue.Reset();
        os = new MemoryStream();
        os.WriteByte(16);
        if (networkType == StringTable.fns(-1170987318)) {
            os.WriteByte(0);
        } else if (networkType == StringTable.fns(-1170987322)) {
            os.WriteByte(1);
        } else {
            os.WriteByte(1);
        }
        if (checkvalueb == null) {
            // oritype stays -1 only when no timing entry was given, so either all five values are
            // written or none are. The wire order is tim1, port, tim2, tim3, tim4, each high byte
            // first.
            if (oritype >= 0) {
                os.WriteByte((byte)((oritype >> 8) & 255));
                os.WriteByte((byte)(oritype & 255));
                os.WriteByte((byte)((port >> 8) & 255));
                os.WriteByte((byte)(port & 255));
                os.WriteByte((byte)((dataIndex >> 8) & 255));
                os.WriteByte((byte)(dataIndex & 255));
                os.WriteByte((byte)((datatype >> 8) & 255));
                os.WriteByte((byte)(datatype & 255));
                os.WriteByte((byte)((timeout >> 8) & 255));
                os.WriteByte((byte)(timeout & 255));
            }
            if (key != null) {
                // key and data are checked only here, after earlier bytes are already in the
                // stream; an invalid one abandons the frame.
                if (!InputValidator.IsHex(key)) {
                    this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                    return;
                } else {
                    ar = ByteConverter.HexToBytes(key);
                    os.WriteByte((byte)ar.Length);
                    os.Write(ar, 0, ar.Length);
                }
            } else {
                os.WriteByte(0);
            }
            if (data != null) {
                if (!InputValidator.IsHex(data)) {
                    this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                    return;
                } else {
                    ar = ByteConverter.HexToBytes(data);
                    os.WriteByte((byte)ar.Length);
                    os.Write(ar, 0, ar.Length);
                }
            } else {
                os.WriteByte(0);
            }
            ok = this.SendFrame(new Frame((byte)134, os.ToArray()));
        } else {
            // The check value bytes come right after the network-type byte, ahead of everything
            // else.
            os.Write(checkvalueb, 0, checkvalueb.Length);
            // With settings stored, a 1 and the full key block follow, and the settings are
            // consumed as in SendKeyBlock. Otherwise a 0 goes in and any settings stay for later.
            if (this.transactionCode != string.Empty) {
                os.WriteByte((byte)1);
                ar = BuildKeyBlock();
                os.Write(ar, 0, ar.Length);
                this.serialNumber = StringTable.fns(-1170984096);
                this.serialTime = StringTable.fns(-1170984096);
                this.transactionCode = string.Empty;
                this.pendingKeyBlock = false;
            } else {
                os.WriteByte((byte)0);
            }
            // This extra zero byte appears only in the command-135 form, between the key-block
            // part and the timing values.
            os.WriteByte((byte)0);
            if (oritype >= 0) {
                os.WriteByte((byte)((oritype >> 8) & 255));
                os.WriteByte((byte)(oritype & 255));
                os.WriteByte((byte)((port >> 8) & 255));
                os.WriteByte((byte)(port & 255));
                os.WriteByte((byte)((dataIndex >> 8) & 255));
                os.WriteByte((byte)(dataIndex & 255));
                os.WriteByte((byte)((datatype >> 8) & 255));
                os.WriteByte((byte)(datatype & 255));
                os.WriteByte((byte)((timeout >> 8) & 255));
                os.WriteByte((byte)(timeout & 255));
            }
            if (key != null) {
                if (!InputValidator.IsHex(key)) {
                    this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                    return;
                } else {
                    ar = ByteConverter.HexToBytes(key);
                    os.WriteByte((byte)ar.Length);
                    os.Write(ar, 0, ar.Length);
                }
            } else {
                os.WriteByte((byte)0);
            }
            if (data != null) {
                if (!InputValidator.IsHex(data)) {
                    this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                    return;
                } else {
                    ar = ByteConverter.HexToBytes(data);
                    os.WriteByte((byte)ar.Length);
                    os.Write(ar, 0, ar.Length);
                }
            } else {
                os.WriteByte((byte)0);
            }
            ok = this.SendFrame(new Frame((byte)135, os.ToArray()));
        }
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// A valid index is sent as its 1-based position on command 6, so index 0 sends 1. An
    /// out-of-range index raises InputOutOfRange and also sends the deselect byte 0.
    /// </summary>
    internal void SelectItem(int arg0) {
        if (arg0 < 0 || arg0 >= itemCount) {
            this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
            SendDeselect();
            return;
        }
        byte[] dat = new byte[1];
        dat[0] = (byte)(arg0 + 1);
        if (!this.SendFrame(new Frame((byte)6, dat))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendDeselect() {
        // Sends a single 0 byte, a value that SelectItem never produces for a valid index.
        if (!this.SendFrame(new Frame((byte)6, new byte[1]))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// After the pattern check, each character goes through byte.Parse and is sent as its own byte.
    /// For example, 905 is sent as bytes 9, 0 and 5. A failed check also sends the error marker on
    /// command 10.
    /// </summary>
    internal void SendDigits(string arg0) {
        Regex pan = new Regex(StringTable.fns(-1170955870));
        if (!pan.IsMatch(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
            SendErrorMarker();
            return;
        }
        MemoryStream os = new MemoryStream();
        for (int index = 0; index < arg0.Length; index++) {
            os.WriteByte(byte.Parse(arg0.Substring(index, 1), CultureInfo.InvariantCulture));
        }
        if (!this.SendFrame(new Frame((byte)10, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendEndMarker() {
        // 255 ends input on command 10, and SendErrorMarker's 254 marks an error; both share the
        // command with SendDigits.
        if (!this.SendFrame(new Frame((byte)10, new byte[] {255}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendErrorMarker() {
        if (!this.SendFrame(new Frame((byte)10, new byte[] {254}))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// true sends 0 and false sends 1, the reverse of a plain cast; SendFlagCode12 and
    /// SendFlagCode36 follow the same rule.
    /// </summary>
    internal void SendFlagCode68(bool arg0) {
        byte open = 0;
        if (arg0) {
            open = 0;
        } else {
            open = 1;
        }
        if (!this.SendFrame(new Frame((byte)68, new byte[] { open }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendFlagCode12(bool arg0) {
        byte open = 0;
        if (arg0) {
            open = 0;
        } else {
            open = 1;
        }
        if (!this.SendFrame(new Frame((byte)12, new byte[] { open }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// A null argument is passed on as a null payload rather than treated as an error; only a
    /// non-null value is checked for hex.
    /// </summary>
    internal void SendOptionalData(string arg0) {
        bool ok;
        if (arg0 != null) {
            if (!InputValidator.IsHex(arg0)) {
                this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                return;
            }
            ok = this.SendFrame(new Frame((byte)18, ByteConverter.HexToBytes(arg0)));
        } else {
            ok = this.SendFrame(new Frame((byte)18, (byte[])null));
        }
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Primary sends 0 and Secondary 1. Any other value also sends 0, because cs starts at 0, so
    /// SendDefaultModeCode is the only way to send 2.
    /// </summary>
    internal void SendModeCode(RfMode arg0) {
        byte cs = 0;
        if (arg0 == RfMode.Primary) {
            cs = 0;
        } else if (arg0 == RfMode.Secondary) {
            cs = 1;
        }
        if (!this.SendFrame(new Frame((byte)28, new byte[] { cs }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendDefaultModeCode() {
        if (!this.SendFrame(new Frame((byte)28, new byte[] { 2 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Uses the same decimal pair parsing as the check value in SendReaderSettings, turning 12
    /// characters into 6 bytes sent as command 128.
    /// </summary>
    internal void SendTwelveByteId(string arg0) {
        if (arg0.Length != 12) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
            return;
        }
        byte[] data;
        try {
            data = new byte[arg0.Length/2];
            for (int index = 0; index < arg0.Length - 1; index += 2) {
				data[index/2] = (byte) (int.Parse(arg0.Substring(index, 2), CultureInfo.InvariantCulture) & 255);
            }
        } catch {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
            return;
        }
        if (!this.SendFrame(new Frame((byte)128, data))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendFlagCode36(bool arg0) {
        bool ok;
        if (arg0) {
            ok = this.SendFrame(new Frame((byte)36, new byte[1]));
        } else {
            ok = this.SendFrame(new Frame((byte)36, new byte[] { 1 }));
        }
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendInitCode38() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)38, new byte[] { 16 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendInitCode40() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)40, new byte[] { 16 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Puts a two-byte address, high byte first and within 1 to 65535, in front of the hex data.
    /// For example, 258 gives 0x01, 0x02. SendPlainBlock sends the same command with address 0,
    /// which this method rejects.
    /// </summary>
    internal void SendAddressedBlock(string arg0, int arg1) {
        if (arg1 <= 0 || arg1 >= 65536) {
            this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
            return;
        }
        this.isRecordWrite = false;
        this.responseQueue.Reset();
        MemoryStream os = new MemoryStream();
        os.WriteByte((byte) ((arg1 >> 8) & 255));
        os.WriteByte((byte) (arg1 & 255));
        if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        byte[] ar = ByteConverter.HexToBytes(arg0);
        os.Write(ar, 0, ar.Length);
        if (!this.SendFrame(new Frame((byte)120, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Writes the address 0 that SendAddressedBlock refuses, and performs no range check of its
    /// own.
    /// </summary>
    internal void SendPlainBlock(string arg0) {
        this.isRecordWrite = true;
        this.responseQueue.Reset();
        MemoryStream os = new MemoryStream();
        int num = 0;
        os.WriteByte((byte) ((num >> 8) & 255));
        os.WriteByte((byte) (num & 255));
        if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        byte[] ar = ByteConverter.HexToBytes(arg0);
        os.Write(ar, 0, ar.Length);
        if (!this.SendFrame(new Frame((byte)120, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Has the same layout as SendNextPage on command 118, with 27 in place of 33 in the second
    /// byte and the hex taken directly from the argument.
    /// </summary>
    internal void SendTaggedBlock(string arg0) {
        this.responseQueue.Reset();
        if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        MemoryStream os = new MemoryStream();
        byte[] ar = ByteConverter.HexToBytes(arg0);
        os.WriteByte(16);
        os.WriteByte(27);
        os.WriteByte(255);
        os.WriteByte(0);
        os.WriteByte(0);
        os.WriteByte((byte) ((ar.Length >> 8) & 255));
        os.WriteByte((byte) (ar.Length & 255));
        os.Write(ar, 0, ar.Length);
        if (!this.SendFrame(new Frame((byte)118, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Checks every entry before any field changes, so rejected input leaves a previous upload's
    /// state as it was. Pages are ordered by ascending key, whatever order the dictionary holds
    /// them in.
    /// </summary>
    internal void BeginPageUpload(Dictionary<int, string[]> arg0) {
        if ((arg0 == null) || (arg0.Count == 0)) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
        List<string> hexStrings = new List<string>();
        int[] keys = new int[arg0.Count];
        arg0.Keys.CopyTo(keys, 0);
        Array.Sort(keys);
        for (int index = 0; index < keys.Length; index++) {
            string[] values = arg0[keys[index]];
            // Each entry needs exactly three non-empty strings of 2, 14 and an even number of
            // characters, which are joined into one page. Hex is not checked here; SendNextPage
            // checks each page as it goes out.
            if (values == null || values.Length != 3) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
            for (int j = 0; j < values.Length; j++) {
                string str = values[j];
                if (str == null || str.Length == 0) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
            }
            if (values[0].Length != 2) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
            if (values[1].Length != 14) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
            if (values[2].Length % 2 != 0) { this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty); return; }
            hexStrings.Add(values[0] + values[1] + values[2]);
        }
        this.pageIndex = 0;
        this.pageKeys = new int[hexStrings.Count];
        for (int i = 0; i < keys.Length; i++) {
            this.pageKeys[i] = keys[i];
        }
        this.pageData = new string[hexStrings.Count];
        for (int i = 0; i < hexStrings.Count; i++) {
            this.pageData[i] = hexStrings[i];
        }
        this.pageResults = new Dictionary<int, string>();
        // Only the first page is sent here; AddPageResult drives the rest as replies arrive.
        SendNextPage();
    }
    internal void DisableVerification() {
        this.responseQueue.Reset();
        // Both verification methods send the same command 44 with 16; only the local flag differs,
        // and it is set even when SendFrame returns false.
        bool ok = this.SendFrame(new Frame((byte)44, new byte[] { 16 }));
        this.verificationEnabled = false;
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void EnableVerification() {
        this.responseQueue.Reset();
        bool ok = this.SendFrame(new Frame((byte)44, new byte[] { 16 }));
        this.verificationEnabled = true;
        if (!ok) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendCommandData54(string arg0) {
        this.responseQueue.Reset();
        if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        MemoryStream os = new MemoryStream();
        os.WriteByte((byte) 16);
        byte[] ar = ByteConverter.HexToBytes(arg0);
        os.Write(ar, 0, ar.Length);
        if (!this.SendFrame(new Frame((byte)54, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendCode56Command() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)56, new byte[] { 16 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Uses the same address rule and layout as SendAddressedBlock, sent as command 58, and does
    /// not touch isRecordWrite.
    /// </summary>
    internal void SendCommandBlock58(string arg0, int arg1) {
        if (arg1 <= 0 || arg1 >= 65536) {
            this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
            return;
        }
        this.responseQueue.Reset();
        MemoryStream os = new MemoryStream();
        os.WriteByte((byte) ((arg1 >> 8) & 255));
        os.WriteByte((byte) (arg1 & 255));
        if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
            return;
        }
        byte[] ar = ByteConverter.HexToBytes(arg0);
        os.Write(ar, 0, ar.Length);
        if (!this.SendFrame(new Frame((byte)58, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// The text is converted and sent after 16 as command 60 with no InputValidator call.
    /// </summary>
    internal void SendCommandBlock60(string arg0) {
        byte[] ar = ByteConverter.HexToBytes(arg0);
        MemoryStream os = new MemoryStream();
        os.WriteByte(16);
        os.Write(ar, 0, ar.Length);
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)60, os.ToArray()))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    internal void SendCode42Command() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)42, new byte[] { 16 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        }
    }
    /// <summary>
    /// Accepts at most 480 hex characters holding exactly one TLV. Some known tags get a
    /// value-length check, and an unknown tag must lie in 0xDF8400 to 0xDF847F. The original text,
    /// not a rebuilt one, is sent after 16 as command 70.
    /// </summary>
    internal void SendRecordSet(string arg0) {
        if (arg0.Length > 480) {
            this.StartErrorAsync(ErrorCode2.InputOutOfRange, string.Empty);
        } else if (arg0.Length % 2 != 0) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
        } else if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
        } else {
            Dictionary<string, string> tlvs = TlvDecoder.BuildTagDictionary(arg0);
            // More than one tag is an input error, while no tag is reported as NoData through the
            // status callback instead of the error callback.
            if (tlvs.Count > 1) {
                this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957814));
                return;
            } else if (tlvs.Count == 0) {
                this.StartStatusAsync(ResultCode.NoData);
                return;
            }
            List<string> keys = new List<string>(tlvs.Keys);
            keys.Sort();
            foreach (string key in keys) {
				int ret = 0;
				try{
					// Reads the tag as a hex number for the range check. A tag that does not parse
					// raises an error, but the loop goes on with ret at 0, which lies outside the
					// range.
					ret = Convert.ToInt32(key, 16);
				}catch(Exception){
				    this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty);
				}
                if (KeyValueHelper.AreEqual(key, StringTable.fns(-1170955275)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956274)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956261)) ||
                        KeyValueHelper.AreEqual(key, StringTable.fns(-1170956268)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956255)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956230)) ||
                        KeyValueHelper.AreEqual(key, StringTable.fns(-1170956233)) || KeyValueHelper.AreEqual(key, FieldTags.avd) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956224)) ||
                        KeyValueHelper.AreEqual(key, StringTable.fns(-1170956193)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956182)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956167)) ||
                        KeyValueHelper.AreEqual(key, StringTable.fns(-1170956172)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956157)) || KeyValueHelper.AreEqual(key, FieldTags.avi) ||
                        KeyValueHelper.AreEqual(key, FieldTags.avj) || KeyValueHelper.AreEqual(key, FieldTags.avl) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956124)) ||
                        KeyValueHelper.AreEqual(key, StringTable.fns(-1170956109)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956082)) || KeyValueHelper.AreEqual(key, StringTable.fns(-1170956067))) {
                    string value = KeyValueHelper.Get(tlvs, key);
                    // Lengths are counted in hex characters, so 12 means a 6-byte value and 30 a
                    // 15-byte value.
                    if (key.Equals(StringTable.fns(-1170955275), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 12) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957793));
                            return;
                        }
                    } else if (key.Equals(StringTable.fns(-1170956274), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 4) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957752));
                            return;
                        }
                    } else if (key.Equals(StringTable.fns(-1170956261), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 4) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957723));
                            return;
                        }
                    } else if (key.Equals(StringTable.fns(-1170956268), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 2) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957666));
                            return;
                        }
                    } else if (key.Equals(StringTable.fns(-1170956255), StringComparison.OrdinalIgnoreCase)) {
                    } else if (key.Equals(StringTable.fns(-1170956230), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 30) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957621));
                            return;
                        }
                    } else if (key.Equals(StringTable.fns(-1170956233), StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 16) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957593));
                            return;
                        }
                    } else if (key.Equals(FieldTags.avi, StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 2) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957552));
                            return;
                        }
                    } else if (key.Equals(FieldTags.avj, StringComparison.OrdinalIgnoreCase)) {
                        if ((value.Length != 2) && (value.Length != 8)) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957489));
                            return;
                        }
                    } else if (key.Equals(FieldTags.avl, StringComparison.OrdinalIgnoreCase)) {
                        if (value.Length != 2) {
                            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170957455));
                            return;
                        }
                    }
                } else if ((ret < 0xDF8400) || (ret > 0xDF847F)) {
                    this.StartStatusAsync(ResultCode.InvalidTag);
                    return;
                }
            }
            if (!InputValidator.IsHex(arg0)) {
                this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
                return;
            }
            byte[] databuf;
            try {
                databuf = ByteConverter.HexToBytes(arg0);
            } catch {
                this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
                return;
            }
            this.responseQueue.Reset();
            MemoryStream os = new MemoryStream();
            os.WriteByte(16);
            os.Write(databuf, 0, databuf.Length);
            if (!this.SendFrame(new Frame((byte)70, os.ToArray()))) {
                this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
            }
        }
    }
    /// <summary>
    /// The whole argument is treated as one tag. It must split into exactly one tag, is compared
    /// with the known tags, and is parsed as the number for the range check. Valid text is sent
    /// after 16 as command 72.
    /// </summary>
    internal void SendValidatedRecord(string arg0) {
        if (arg0.Length == 0 || arg0.Length % 2 != 0) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
        } else if (!InputValidator.IsHex(arg0)) {
            this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170953320));
        } else if (arg0.Length == 0 || arg0.Length % 2 != 0) {
            this.StartErrorAsync(ErrorCode2.InputInvalidFormat, string.Empty);
        } else {
            List<string> keyList = InputValidator.SplitTags(arg0);
            if (keyList.Count > 1) {
                this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170937871));
                return;
            } else if (keyList.Count == 0) {
                // No tag is reported as NoData with an empty string through the settings-read
                // callback.
                this.StartStatusWithDataAsync(ResultCode.NoData, string.Empty);
                return;
            }
			int key = 0;
			try{
				key = Convert.ToInt32(arg0, 16);
			}catch(Exception){
			    this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty);
			}
            if (!KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170955275)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956274)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956261)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956268)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956255)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956230)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956233)) && !KeyValueHelper.AreEqual(arg0, FieldTags.avd) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956224)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956193)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956182)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956167)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956172)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956157)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956130)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956117)) && !KeyValueHelper.AreEqual(arg0, FieldTags.avi) && !KeyValueHelper.AreEqual(arg0, FieldTags.avj) &&
                    !KeyValueHelper.AreEqual(arg0, FieldTags.avl) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956124)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956109)) &&
                    !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956082)) && !KeyValueHelper.AreEqual(arg0, StringTable.fns(-1170956067)) &&
                    !KeyValueHelper.AreEqual(arg0, FieldTags.avm) && !KeyValueHelper.AreEqual(arg0, FieldTags.avn)) {
                // A tag outside the known list is accepted only within 0xDF8400 to 0xDF847F; the
                // error message wraps the rejected text.
                if ((key < 0xDF8400) || (key > 0xDF847F)) {
                    this.StartErrorAsync(ErrorCode2.InputInvalid, StringTable.fns(-1170990668) + arg0 + StringTable.fns(-1170990655));
                    return;
                }
            }
            byte[] databuf;
            try {
                databuf = ByteConverter.HexToBytes(arg0);
            } catch {
                this.StartErrorAsync(ErrorCode2.InputInvalid, string.Empty);
                return;
            }
            MemoryStream os = new MemoryStream();
            os.WriteByte(16);
            os.Write(databuf, 0, databuf.Length);
            this.responseQueue.Reset();
            if (!this.SendFrame(new Frame((byte)72, os.ToArray()))) {
                this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
            }
        }
    }
    /// <summary>
    /// Sends the same frame as SendGetStatus, then flushes the sender, but only when the send
    /// succeeded.
    /// </summary>
    internal void SendCode8AndFlush() {
        this.responseQueue.Reset();
        if (!this.SendFrame(new Frame((byte)8, new byte[] { 16 }))) {
            this.StartErrorAsync(ErrorCode2.CommandFailed, string.Empty);
        } else {
            this.frameSender.Flush();
        }
    }
    /// <summary>
    /// Joins the assembly version's major, minor and build numbers with the split marker that
    /// BuildKeyBlock uses and appends a fixed suffix; the revision number is left out.
    /// </summary>
    internal string GetVersionString() {
        Version v = typeof(DeviceSession2).Assembly.GetName().Version;
        return v.Major.ToString() + StringTable.fns(-1170984362) + v.Minor.ToString() + StringTable.fns(-1170984362) + v.Build.ToString() + StringTable.fns(-1170938839);
    }
    internal void EnterReadyState() {
        // The sender is started before the state becomes Connected, so a send on this thread that
        // sees Connected finds the sender running.
        this.frameSender.Start();
        this.powerController.PowerOn();
        this.state = ResultCode2.Connected;
    }
    internal void EnterIdleState() {
        // Stops and powers off first, then marks Idle, after which SendFrame answers NotConnected.
        this.frameSender.Stop();
        this.powerController.PowerOff();
        this.state = ResultCode2.Idle;
    }
    /// <summary>
    /// Only Idle moves to Session. The state is set before Connect, so frames sent meanwhile
    /// already go to the USB queue. Other states report the conflict through OnError on the calling
    /// thread, not on a new one.
    /// </summary>
    internal void HandleSessionRequest() {
        if (this.state == ResultCode2.Idle) {
            this.SetState(ResultCode2.Session);
            this.usbSession.Connect();
        } else if (this.state == ResultCode2.Connected) {
            this.GetEventSink().OnError(ErrorCode2.AlreadyConnected, string.Empty);
        } else if (this.state == ResultCode2.Session) {
            this.GetEventSink().OnError(ErrorCode2.SessionActive, string.Empty);
        }
    }
    /// <summary>
    /// Only Session returns to Idle. Connected reports AlreadyConnected and Idle reports
    /// NotConnected, both on the calling thread.
    /// </summary>
    internal void HandleSessionRelease() {
        if (this.state == ResultCode2.Session) {
            this.SetState(ResultCode2.Idle);
            this.usbSession.Disconnect();
        } else if (this.state == ResultCode2.Connected) {
            this.GetEventSink().OnError(ErrorCode2.AlreadyConnected, string.Empty);
        } else if (this.state == ResultCode2.Idle) {
            this.GetEventSink().OnError(ErrorCode2.NotConnected, string.Empty);
        }
    }
    internal void Abort() {
        // The flag is set before the sender is reset, so replies that arrive during the reset are
        // already dropped.
        this.isAborted = true;
        this.frameSender.Reset();
    }
    internal static Dictionary<string, string> ParseKeyValues(string arg0) {
        return TlvDecoder.BuildFieldMap(arg0);
    }
    /// <summary>
    /// Keeps only nodes whose upper-cased tag is in a fixed list and rebuilds them as tag, length
    /// and value text in their parsed order. The tag is compared in upper case but appended as it
    /// was parsed.
    /// </summary>
    internal static string ExtractTaggedValues(string arg0) {
        string buf = string.Empty;
        List<TlvEntry> list = TlvDecoder.ParseHexNodes(arg0);
        for (int index = 0; index < list.Count; index++) {
            TlvEntry a = list[index];
            if (a.EntryTag.ToUpper() == StringTable.fns(-1170938844) || a.EntryTag.ToUpper() == StringTable.fns(-1170962458) || a.EntryTag.ToUpper() == StringTable.fns(-1170938831) || a.EntryTag.ToUpper() == StringTable.fns(-1170938806) || a.EntryTag.ToUpper() == StringTable.fns(-1170938809) || a.EntryTag.ToUpper() == StringTable.fns(-1170938800) || a.EntryTag.ToUpper() == StringTable.fns(-1170938773) || a.EntryTag.ToUpper() == StringTable.fns(-1170961998) || a.EntryTag.ToUpper() == StringTable.fns(-1170961971) || a.EntryTag.ToUpper() == StringTable.fns(-1170956261) || a.EntryTag.ToUpper() == StringTable.fns(-1170938782) || a.EntryTag.ToUpper() == StringTable.fns(-1170956274) || a.EntryTag.ToUpper() == StringTable.fns(-1170961978) || a.EntryTag.ToUpper() == StringTable.fns(-1170956130) || a.EntryTag.ToUpper() == StringTable.fns(-1170961965) || a.EntryTag.ToUpper() == StringTable.fns(-1170956117) || a.EntryTag.ToUpper() == StringTable.fns(-1170938755) || a.EntryTag.ToUpper() == StringTable.fns(-1170938762) || a.EntryTag.ToUpper() == StringTable.fns(-1170962826) || a.EntryTag.ToUpper() == StringTable.fns(-1170938751) || a.EntryTag.ToUpper() == StringTable.fns(-1170938726) || a.EntryTag.ToUpper() == StringTable.fns(-1170938731) || a.EntryTag.ToUpper() == StringTable.fns(-1170938708) || a.EntryTag.ToUpper() == StringTable.fns(-1170961375) || a.EntryTag.ToUpper() == StringTable.fns(-1170938713) || a.EntryTag.ToUpper() == StringTable.fns(-1170938704)) {
                buf = buf + list[index].EntryTag + list[index].EntryLength + list[index].EntryValue;
            }
        }
        return buf;
    }
    internal ResultCode2 GetSessionState() {
        return this.state;
    }
    /// <summary>
    /// Failure path of StartVerifiedOrPlainAsync, run on its own thread.
    /// </summary>
    void ReportEmptyResult() {
        this.GetEventSink().OnEmvCardNumber(false, string.Empty);
    }
    void NotifySetup() {
        this.GetEventSink().OnRequestSetAmount();
    }
    void NotifyRefresh() {
        this.GetEventSink().__n0d68158c2a075bc358cb5f4a();
    }
    /// <summary>
    /// Thread entry for StartUnlockAsync; it goes through SendFlagCode12, so a failed send raises
    /// CommandFailed from that thread.
    /// </summary>
    void EnableFlag12() {
        SendFlagCode12(true);
    }
    void NotifyStop() {
        this.GetEventSink().__ndf5abded11444638c4155ba3();
    }
    void NotifyClear() {
        this.GetEventSink().__n239ba9a5cecd46276110264a();
    }
    void NotifyCommit() {
        this.GetEventSink().__na04f00975d21ec4027013cff();
    }
    void NotifySave() {
        this.GetEventSink().OnRequestFinalConfirm();
    }
    private sealed partial class ErrorContext {
        /// <summary>
        /// Holds the arguments of one StartErrorAsync call for the thread started there.
        /// </summary>
        public ErrorCode2 Error;
        public string Message;
        public DeviceSession2 Owner;
    }
    private sealed partial class OperationContext {
        /// <summary>
        /// Holds the arguments of one StartOperationAsync call, which ProcessIncomingPacket also
        /// makes after acknowledged command-122 replies.
        /// </summary>
        public OperationKind Kind;
        public DeviceSession2 Owner;
    }
    private sealed partial class ReadOptionsContext {
        public ReadRequest Request;
        public Dictionary<string, string> Options;
        public DeviceSession2 Owner;
    }
    private sealed partial class ToggleOptionsContext {
        /// <summary>
        /// Holds the flag and options of one StartToggleWithOptionsAsync call for its thread.
        /// </summary>
        public bool Flag;
        public Dictionary<string, string> Options;
        public DeviceSession2 Owner;
    }
    private sealed partial class ToggleContext {
        /// <summary>
        /// Holds the flag of one StartToggleAsync call, which ProcessIncomingPacket also makes with
        /// true after acknowledged command-126 replies.
        /// </summary>
        public bool Flag;
        public DeviceSession2 Owner;
    }
    private sealed partial class CheckedContext {
        public bool Flag;
        public Dictionary<string, string> Options;
        public DeviceSession2 Owner;
    }
    private sealed partial class RequestContext {
        /// <summary>
        /// Holds the key type and data of one request; StartRequestAsync fills Data with an empty
        /// string.
        /// </summary>
        public KeyType2 KeyType;
        public string Data;
        public DeviceSession2 Owner;
    }
}

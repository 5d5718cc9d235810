/*
 * Validates framed replies from a card reader, asks for a resend when a reply is short or corrupt,
 * and turns valid replies into notifications on a shared host. All state is static, so every
 * instance shares one host, one transport and one pending-command record. SetConnectionParameters
 * stores connection values that CreateTransport passes into the single transport it builds.
 * StartTransport and ReleaseTransport then start or stop that transport under a lock.
 * OnPacketReceived checks each packet, updates card presence and the pending command, and
 * dispatches on the reply's channel.
 */
using CapkEntry = CapkRecord;
using System; 
using System.Collections.Generic; 
using System.IO; 
using System.Threading; 

internal sealed partial class CardReaderController
{ 
    /// <summary>
    /// Host that receives every notification. Each constructor call assigns it, so the most
    /// recently constructed controller's host serves all instances.
    /// </summary>
    private static AudioHost Session; 
    /// <summary>
    /// The one transport shared by all instances. It is null until CreateTransport runs, and null
    /// again after a ReleaseTransport whose state matches.
    /// </summary>
    private static AudioSink transport; 
    /// <summary>
    /// Held while the transport is created, started or released, so those three steps never
    /// interleave.
    /// </summary>
    internal object syncLock = new object(); 
    private static double[] batteryVoltageTable = new double[]{3.397, 3.442, 3.475, 3.5, 3.518, 3.534,
        3.546, 3.555, 3.565, 3.573, 3.579, 3.584, 3.588, 3.596, 3.601,
        3.605, 3.609, 3.613, 3.618, 3.621, 3.626, 3.629, 3.634, 3.637,
        3.641, 3.644, 3.648, 3.651, 3.654, 3.657, 3.661, 3.663,
        3.665, 3.669, 3.672, 3.675, 3.678, 3.681, 3.684, 3.688,
        3.692, 3.695, 3.698, 3.702, 3.706, 3.71, 3.714, 3.717,
        3.721, 3.726, 3.73, 3.734, 3.738, 3.743, 3.748, 3.753,
        3.758, 3.763, 3.768, 3.773, 3.778, 3.784, 3.787, 3.795,
        3.801, 3.806, 3.812, 3.819, 3.823, 3.83, 3.837, 3.843,
        3.85, 3.856, 3.862, 3.869, 3.877, 3.884, 3.889, 3.899,
        3.907, 3.914, 3.922, 3.932, 3.94, 3.948, 3.955, 3.966,
        3.975, 3.982, 3.993, 4.002, 4.011, 4.022, 4.033, 4.043,
        4.054, 4.066, 4.077, 4.092, 4.11}; 
    /// <summary>
    /// Command awaiting a reply. ClearCurrentMessage clears it, and so does the first valid reply
    /// that is neither a poll reply nor a resend.
    /// </summary>
    internal static CommandMessage CurrentMessage; 
    /// <summary>
    /// Copy of the last command that a valid reply ended, rebuilt with the same command code and
    /// data and DefaultFlag in both flag positions.
    /// </summary>
    internal static CommandMessage previousPacket; 
    internal static int SendCount; 
    /// <summary>
    /// Compared with the device name found in an error reply to a query command, to decide whether
    /// the raw error code is added to the reported text.
    /// </summary>
    internal static readonly string expectedDeviceName = StringTable.Get(-1170948849); 
    private static readonly int MaxSendCount = 2; 
    internal static readonly byte DefaultFlag = 0; 
    private static readonly int ChunkSize = 512; 
    internal static readonly int maxRetries = 100; 
    internal static string firmwareVersion = string.Empty; 
    internal static string serialNumber = string.Empty; 
    internal static string deviceModel = string.Empty; 
    internal static int lastErrorCode = -1; 
    internal static string lastResponseText = string.Empty; 
    internal static bool SkipCheck = false; 
    internal static bool Aborted = false; 
    /// <summary>
    /// Set by a CardInserted reply and cleared by any status other than CardInserted or NoCard. A
    /// NoCard reply leaves it unchanged.
    /// </summary>
    internal static bool isCardPresent = false; 
    internal static bool isBusy = false; 
    internal static bool Compressed = false; 
    internal static string currentOperation = string.Empty; 
    internal static bool isPinRequired = false; 
    internal static bool RequiresAuth = false; 
    internal static bool isWaiting = false; 
    internal static bool Chunked = false; 
    private static bool isInitialized = false; 
    private static int[] knownCodes; 
    private static string[] KeyNames; 
    private static string[] KeyValues; 
    private static string[] KeyDescriptions; 
    private static string[] Entries; 
    private static int EntryIndex; 
    private static int ChunkIndex; 
    private static string connectionHost = string.Empty; 
    private static string connectionAddress = string.Empty; 
    private static string connectionPort = string.Empty; 
    private static ConnectionMode2 connectionMode = ConnectionMode2.None; 
    internal int ResumeFlag; 
    private static Dictionary<int, string> StatusMessages; 
    internal List<CapkEntry> PendingItems; 
    private static byte[] Payload; 
    private static List<string> pendingItems; 
    private static object lockA; 
    private static object extraA; 
    private static object extraB; 
    private static object extraC; 
    
    internal CardReaderController(AudioHost host) 
    {
        // Overwrites the static host, so constructing a second controller redirects notifications
        // for every existing instance too.
        Session = host;
    }

    private void Log(string message) 
    {
    }
    
    /// <summary>
    /// Only stores the values. They reach a transport only if this runs before CreateTransport
    /// builds it, because they are handed to its constructor at that moment.
    /// </summary>
    internal void SetConnectionParameters(string host, string address, string port, ConnectionMode2 mode) 
    {
        connectionHost = host;
        connectionAddress = address;
        connectionPort = port;
        connectionMode = mode;
    }
    
    internal void CreateTransport(ConnectionState state, MemoryStream first,
        MemoryStream second, MemoryStream third, DeviceInfo device, CommandOptions options, ConnectionSettings settings, 
        bool flag, object context, Dictionary<string, string> properties, 
        JALDAZO.BluetoothPort port, SessionManager manager) 
    { 
        lock(syncLock) 
        {
            // Builds the transport once. While one exists, later calls return without effect and
            // their arguments are ignored.
            if(transport == null) 
            {
                transport = new AudioSink(Session, this, state, first, second, third, device, options, 
                    settings, flag, context, properties, connectionHost, connectionAddress, connectionPort, connectionMode, port, manager);
            }
        }
    }
    
    internal void StartTransport() 
    {
        lock(syncLock) 
        { 
            // Does nothing if CreateTransport has not run or the transport has already been
            // released.
            if(transport != null) 
            { 
                transport.Start();
            } 
        } 
    }
    
    internal int ReleaseTransport(ConnectionState state) 
    {
        lock(syncLock) 
        { 
            // With no transport, releasing is a no-op. The method returns 0 on every path, so its
            // result carries no information.
            if(transport == null) 
            { 
                return 0; 
            } 
            else if(state == transport.GetState()) 
            { 
                if(transport != null) 
                {
                    transport.Stop();
                    Log(StringTable.Get(-1170948858));
                    // Clearing the field lets a later CreateTransport build a fresh transport with
                    // the connection values current at that time.
                    transport = null; 
                } 
            } 
            else 
            { 
                Session.Notify(LogLevel.WrongConnectionState, string.Empty);
            } 
            
            return 0; 
        } 
    }
    
    internal ConnectionState GetConnectionState() 
    {
        // Read without taking the lock. With no transport the state is reported as Disconnected.
        if(transport != null) 
        {
            return transport.GetState(); 
        } 
        
        return ConnectionState.Disconnected; 
    }
    
    internal void ClearCurrentMessage() 
    {
        // Unlike the end of a command in OnPacketReceived, this drops the pending command without
        // copying it into previousPacket.
        CurrentMessage = null;
    }
    
    internal void OnPacketReceived(byte[] packet, bool isResend) 
    { 
        Log(StringTable.Get(-1170948817) + System.BitConverter.ToString(packet));
        
        // A packet needs more than five bytes, because bytes 3 and 4 hold the payload length, high
        // byte first. Shorter packets are answered with a resend request.
        if(packet.Length > 5) 
        { 
            // For example, bytes 0x01 and 0x04 give (1 << 8) | 4 = 260.
            int payloadLength = 
                (packet[3] & 255)<<8 | packet[4] & 255;
            // A frame is five header bytes plus the payload, followed by one checksum byte. A
            // 260-byte payload therefore needs at least 266 bytes, and bytes after the checksum
            // are not part of the check.
            if(packet.Length < payloadLength + 6) 
            { 
                SendCode(Channel.Resend); 
            } 
            else 
            { 
                byte[] frame = new byte[payloadLength + 5];
                Array.Copy(packet, 0, frame, 0, frame.Length);
                // The checksum is computed over header and payload and compared with the byte
                // right after them, at index payloadLength + 5. For a 260-byte payload that is
                // index 265.
                if(Checksum2.Compute(frame) == packet[frame.Length]) 
                { 
                    CommandMessage message = new CommandMessage(packet);
                    // Poll replies and resent replies leave the pending command in place. Any
                    // other valid reply ends it: its command code and data are kept in
                    // previousPacket and CurrentMessage is cleared.
                    if(!TlvParser2.Matches(message.GetCommand(), 
                        CommandCodes.PollCommand) && !isResend) 
                    { 
                        if(CurrentMessage != null) 
                        { 
                            previousPacket = new CommandMessage(CurrentMessage.GetCommand(), DefaultFlag, DefaultFlag, 
                                CurrentMessage.GetData());
                        }
                        CurrentMessage = null;
                    }
                    
                    // Card presence comes from the reply's status and is handled before the
                    // channel, so the host hears of an inserted card even for replies that later
                    // report an error.
                    if(message.GetStatus() == ResponseStatus.CardInserted)
                    { 
                        Session.Notify(CardInfo.Inserted);
                        isCardPresent = true;
                    } 
                    else if(message.GetStatus() == ResponseStatus.NoCard)
                    { 
                        // For commands outside this exempt list, a NoCard reply is reported and
                        // handling stops here, so channel dispatch and Logger2.Record are skipped.
                        // For listed commands, processing continues normally.
                        if(!TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.ResetCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.PollCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.InfoCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.StatusCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.PowerCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.VersionCommand) && 
                           !TlvParser2.Matches(message.GetCommand(), 
                            CommandCodes.CancelCommand))
                        { 
                            Session.Notify(CardInfo.NoCard);
                            return; 
                        } 
                    } 
                    else 
                    { 
                        isCardPresent = false;
                    } 
                    // Exactly one branch runs for the reply's channel. A channel not listed falls
                    // through to the logging step with no notification.
                    if(message.GetChannel() == Channel.Data)
                    { 
                        HandleMessage(message, isResend);
                    }
                    else if(message.GetChannel() == Channel.Resend) 
                    { 
                        // The device asked for a resend, so the data is sent again through
                        // SendCode.
                        SendCode(Channel.Data);
                    } 
                    else if(message.GetChannel() == Channel.Unsupported) 
                    { 
                        Session.Notify(LogLevel.CommandNotSupported, StringTable.Get(-1170948790) + 
                            TlvCodec2.BytesToHex(message.GetCommand()));
                    } 
                    else if(message.GetChannel() == Channel.Timeout) 
                    { 
                        Session.Notify(LogLevel.Timeout, string.Empty);
                    }
                    else if(message.GetChannel() == Channel.Error) 
                    { 
                        // The text and the code start empty, so a reply without data still yields
                        // a DeviceError notification.
                        string errorText = string.Empty;
                        byte[] data = message.GetData();
                        string errorCode = string.Empty;
                        if(data != null && 
                            data.Length != 0) 
                        { 
                            // The error code is the value of one TLV tag in the reply data, as a
                            // hex string. It is converted to bytes for comparison with the known
                            // codes.
                            errorCode = TlvParser.FindTagNode(TlvParser.ParseTlv(data), 
                                ResourceKeys.LookupText150).Value;
                            if(errorCode != null) 
                            { 
                                byte[] errorBytes = TlvCodec2.HexStringToBytes(errorCode);
                                // The first matching code picks the text, and some cases share one
                                // text. One case compares the hex string itself rather than the
                                // bytes. An unmatched code leaves the text empty.
                                if(TlvParser2.Matches(errorBytes, CommandCodes.Error01) || 
                                    TlvParser2.Matches(errorBytes, CommandCodes.Error02)) 
                                { 
                                    errorText = StringTable.Get(-1170982792);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error03)) 
                                { 
                                    errorText = StringTable.Get(-1170982854);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error04)) 
                                { 
                                    errorText = StringTable.Get(-1170982729);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error05)) 
                                { 
                                    errorText = StringTable.Get(-1170990375);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error06)) 
                                { 
                                    errorText = StringTable.Get(-1170981903);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error07)) 
                                { 
                                    errorText = StringTable.Get(-1170981938);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error08)) 
                                { 
                                    errorText = StringTable.Get(-1170982125);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error09)) 
                                { 
                                    errorText = StringTable.Get(-1170981179);
                                }
                                else if(StringUtil.AreEqual(errorCode, 
                                    StringTable.Get(-1170948713))) 
                                { 
                                    errorText = StringTable.Get(-1170948704);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error10)) 
                                { 
                                    errorText = StringTable.Get(-1170948658);
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error11)) 
                                { 
                                    errorText = StringTable.Get(-1170948612);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error12)) 
                                { 
                                    errorText = StringTable.Get(-1170951675);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error13)) 
                                { 
                                    errorText = FieldKeys.ErrorTextA;
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error14) || 
                                    TlvParser2.Matches(errorBytes, CommandCodes.Error15)) 
                                { 
                                    errorText = StringTable.Get(-1170951644);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error16)) 
                                { 
                                    errorText = StringTable.Get(-1170951604);
                                }
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error17)) 
                                { 
                                    errorText = FieldKeys.ErrorTextB;
                                } 
                                else if(TlvParser2.Matches(errorBytes, CommandCodes.Error18)) 
                                { 
                                    errorText = StringTable.Get(-1170951576);
                                }
                                
                                // The prefix is added whenever a code was found, even when no case
                                // matched, so an unknown code is reported as the prefix alone.
                                errorText = StringTable.Get(-1170985681) + errorText;
                            }
                        }
                        // For this command, the command bytes in hex and the raw code are
                        // appended. A null errorCode adds nothing to the concatenated string.
                        if(TlvParser2.Matches(message.GetCommand(), CommandCodes.UnsupportedCommand)) 
                        { 
                            errorText = errorText + StringTable.Get(-1170951498) + 
                                TlvCodec2.BytesToHex(message.GetCommand()) + 
                                StringTable.Get(-1170951469) + errorCode + 
                                StringTable.Get(-1170971678);
                        }
                        // For a device query with data, the code is appended only when the reply's
                        // name tag equals expectedDeviceName.
                        if(TlvParser2.Matches(message.GetCommand(), CommandCodes.QueryDeviceCommand) && 
                            data != null && data.Length != 0)
                        { 
                            string deviceName = TlvParser.FindTagNode(TlvParser.ParseTlv(data), 
                                ResourceKeys.LookupText347).Value;
                            if(deviceName != null && 
                                StringUtil.AreEqual(deviceName, 
                                expectedDeviceName)) 
                            { 
                                errorText = errorText + 
                                    StringTable.Get(-1170951428) + errorCode + 
                                    StringTable.Get(-1170971678);
                            } 
                        } 
                        // Reported whatever the outcome above, possibly with empty text.
                        Session.Notify(LogLevel.DeviceError, errorText);
                    }
                    else if(message.GetChannel() == Channel.Ignored) 
                    {  
                    }
                    else if(message.GetChannel() == Channel.Busy) 
                    { 
                        Session.Notify(LogLevel.DeviceBusy, string.Empty);
                    }
                    
                    // Records the data of every valid reply that reached dispatch, including
                    // Ignored and Busy replies.
                    Logger2.Record(message.GetData());
                } 
                else 
                { 
                    // The checksum did not match, so the device is asked to send the packet again.
                    SendCode(Channel.Resend);
                }
            } 
        } 
        else 
        {
            // Too short to hold a length field, so a resend is requested as well.
            SendCode(Channel.Resend);
        }
    }
}

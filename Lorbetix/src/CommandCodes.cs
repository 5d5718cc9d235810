/// <summary>
/// The reader's command codes, hidden like its strings and not in the tree. Each is the one byte
/// that opens a reader frame (see CommandMessage): the last byte of its StringTable placeholder,
/// keys from 12001 on, which keeps the 115 codes apart.
/// </summary>
internal static class CommandCodes
{
    /// <summary>
    /// Fields initialize in textual order the first time the class is touched, so every
    /// Channel.Code call below runs at that moment. If any one of them throws, the type initializer
    /// fails, and every later access to CommandCodes throws TypeInitializationException.
    /// </summary>
    internal static readonly byte[] Ack = Code(12001);
    internal static readonly byte[] AmountValueA = Code(12002);
    internal static readonly byte[] AmountValueAltA = Code(12003);
    internal static readonly byte[] AmountValueAltB = Code(12004);
    internal static readonly byte[] AmountValueB = Code(12005);
    internal static readonly byte[] Bind = Code(12006);
    internal static readonly byte[] Cancel = Code(12007);
    internal static readonly byte[] CancelCommand = Code(12008);
    internal static readonly byte[] CardPayload = Code(12009);
    internal static readonly byte[] CheckCard = Code(12010);
    internal static readonly byte[] ClearMessage = Code(12011);
    internal static readonly byte[] ConfigRecord = Code(12012);
    internal static readonly byte[] CurrencyCode = Code(12013);
    internal static readonly byte[] DeviceLabel = Code(12014);
    internal static readonly byte[] DisplayText = Code(12015);
    internal static readonly byte[] EndSession = Code(12016);
    internal static readonly byte[] Error01 = Code(12017);
    internal static readonly byte[] Error02 = Code(12018);
    internal static readonly byte[] Error03 = Code(12019);
    internal static readonly byte[] Error04 = Code(12020);
    internal static readonly byte[] Error05 = Code(12021);
    internal static readonly byte[] Error06 = Code(12022);
    internal static readonly byte[] Error07 = Code(12023);
    internal static readonly byte[] Error08 = Code(12024);
    internal static readonly byte[] Error09 = Code(12025);
    internal static readonly byte[] Error10 = Code(12026);
    internal static readonly byte[] Error11 = Code(12027);
    internal static readonly byte[] Error12 = Code(12028);
    internal static readonly byte[] Error13 = Code(12029);
    internal static readonly byte[] Error14 = Code(12030);
    internal static readonly byte[] Error15 = Code(12031);
    internal static readonly byte[] Error16 = Code(12032);
    internal static readonly byte[] Error17 = Code(12033);
    internal static readonly byte[] Error18 = Code(12034);
    internal static readonly byte[] ExtendedConfig = Code(12035);
    internal static readonly byte[] ExtendedInfo = Code(12036);
    /// <summary>
    /// The FID_ fields sit in the same key run as the rest, so their bytes come from the same
    /// Channel.Code lookup as every other field.
    /// </summary>
    internal static readonly byte[] FID_CANCEL = Code(12037);
    internal static readonly byte[] FID_CLEAR_DISPLAY = Code(12038);
    internal static readonly byte[] FID_DISPLAY_PININPUT = Code(12039);
    internal static readonly byte[] FID_EMV_ADD_CAPK = Code(12040);
    internal static readonly byte[] FID_ESN_SET_UNENROLLMENT = Code(12041);
    internal static readonly byte[] FID_GET_EMV_DEVICAUTH = Code(12042);
    internal static readonly byte[] FID_GET_STATUS = Code(12043);
    internal static readonly byte[] FID_GET_VERSION = Code(12044);
    internal static readonly byte[] FID_HIC_SETUPTAGS = Code(12045);
    internal static readonly byte[] FID_PINENTRY_SETUP_PINENTRY_ORIENTATION_A80 = Code(12046);
    internal static readonly byte[] FID_PINENTRY_VERBOSE = Code(12047);
    internal static readonly byte[] FID_POWER_OFF = Code(12048);
    internal static readonly byte[] FID_SEND_ASCII_DATA = Code(12049);
    internal static readonly byte[] FID_SEND_CARD_DATA = Code(12050);
    internal static readonly byte[] FID_SEND_HEX_BLOCK = Code(12051);
    internal static readonly byte[] FID_SEND_KEY_VALUE_OPTION = Code(12052);
    internal static readonly byte[] FID_SEND_TERMINAL_INFO = Code(12053);
    internal static readonly byte[] FID_SET_ENABLED_STATE = Code(12054);
    internal static readonly byte[] FID_SET_MSGENCRYPTION = Code(12055);
    internal static readonly byte[] FID_VAS_CMD_HCI_CTRLSEARCHCARD = Code(12056);
    internal static readonly byte[] FID_VAS_CMD_HCI_CTRLTAGS = Code(12057);
    internal static readonly byte[] FID_VAS_DEBIT = Code(12058);
    internal static readonly byte[] FID_VAS_GET_DATA = Code(12059);
    internal static readonly byte[] FID_VAS_SET_MERCHANT_CONFIG = Code(12060);
    internal static readonly byte[] Fill = Code(12061);
    internal static readonly byte[] FlaggedValueA = Code(12062);
    internal static readonly byte[] FlaggedValueB = Code(12063);
    internal static readonly byte[] Import = Code(12064);
    internal static readonly byte[] IndexCommand = Code(12065);
    internal static readonly byte[] InfoCommand = Code(12066);
    internal static readonly byte[] PollCommand = Code(12067);
    internal static readonly byte[] PollMessage = Code(12068);
    internal static readonly byte[] PowerCommand = Code(12069);
    internal static readonly byte[] Profile = Code(12070);
    internal static readonly byte[] ProfileKeys = Code(12071);
    internal static readonly byte[] QueryDeviceCommand = Code(12072);
    internal static readonly byte[] QueryStatus = Code(12073);
    internal static readonly byte[] Reset = Code(12074);
    internal static readonly byte[] ResetCommand = Code(12075);
    internal static readonly byte[] StartEmv = Code(12076);
    internal static readonly byte[] StartEmvMode = Code(12077);
    internal static readonly byte[] StatusCommand = Code(12078);
    internal static readonly byte[] SwipeMode = Code(12079);
    internal static readonly byte[] ToggleOff = Code(12080);
    internal static readonly byte[] ToggleOn = Code(12081);
    internal static readonly byte[] TransactionDetails = Code(12082);
    internal static readonly byte[] UnsupportedCommand = Code(12083);
    internal static readonly byte[] VersionCommand = Code(12084);
    /// <summary>
    /// These fields follow the same pattern. Their keys continue the run one per field, without
    /// gaps, up to 12115.
    /// </summary>
    internal static readonly byte[] ehj = Code(12085);
    internal static readonly byte[] eid = Code(12086);
    internal static readonly byte[] eig = Code(12087);
    internal static readonly byte[] eii = Code(12088);
    internal static readonly byte[] eik = Code(12089);
    internal static readonly byte[] eja = Code(12090);
    internal static readonly byte[] ejg = Code(12091);
    internal static readonly byte[] ejo = Code(12092);
    internal static readonly byte[] eju = Code(12093);
    internal static readonly byte[] eka = Code(12094);
    internal static readonly byte[] ekg = Code(12095);
    internal static readonly byte[] eky = Code(12096);
    internal static readonly byte[] ela = Code(12097);
    internal static readonly byte[] eme = Code(12098);
    internal static readonly byte[] emg = Code(12099);
    internal static readonly byte[] emi = Code(12100);
    internal static readonly byte[] emy = Code(12101);
    internal static readonly byte[] ena = Code(12102);
    internal static readonly byte[] enc = Code(12103);
    internal static readonly byte[] enk = Code(12104);
    internal static readonly byte[] eon = Code(12105);
    internal static readonly byte[] eov = Code(12106);
    internal static readonly byte[] epk = Code(12107);
    internal static readonly byte[] eqi = Code(12108);
    internal static readonly byte[] eqm = Code(12109);
    internal static readonly byte[] erg = Code(12110);
    internal static readonly byte[] eri = Code(12111);
    internal static readonly byte[] erk = Code(12112);
    internal static readonly byte[] erm = Code(12113);
    internal static readonly byte[] ero = Code(12114);
    /// <summary>
    /// A new code takes the next unused key, 12116, so that no two fields pass the same key to
    /// Channel.Code.
    /// </summary>
    internal static readonly byte[] esc = Code(12115);

    /// <summary>
    /// Each call allocates its own one-element array, so no two fields share an array. readonly
    /// fixes only the field's reference, not the element. A write to element 0 would change that
    /// code for every later reader of the field.
    /// </summary>
    private static byte[] Code(int key)
    {
        // Only the byte that Channel.Code returns is kept. The key is not stored, so a code cannot
        // be mapped back to its key at run time.
        return new byte[] { Channel.Code(key) };
    }
}

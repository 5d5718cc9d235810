/// <summary>
/// Message strings looked up once from StringTable when the type initialises.
/// </summary>
sealed class ReaderMessages
{
	public ReaderMessages()
	{
	}

    internal static readonly string MessageText01 = StringTable.fns(-1170996692);

    internal static readonly string MessageText02 = StringTable.fns(-1170996623);

    internal static readonly string MessageText03 = StringTable.fns(-1170996605);

    internal static readonly string MessageText04 = StringTable.fns(-1170996565);

    internal static readonly string MessageText05 = StringTable.fns(-1170970873);

    internal static readonly string MessageText06 = StringTable.fns(-1170979944);

    internal static readonly string MessageText07 = StringTable.fns(-1170995456);

    /// <summary>
    /// This key also serves as a lookup key in TlvParser.DecodeToDictionary.
    /// </summary>
    internal static readonly string MessageText08 = StringTable.fns(-1170978647);

    internal static readonly string MessageText09 = StringTable.fns(-1170978636);

    internal static readonly string MessageText10 = StringTable.fns(-1170978605);

    internal static readonly string MessageText11 = StringTable.fns(-1170978652);

    internal static readonly string MessageText12 = StringTable.fns(-1170978621);

    internal static readonly string MessageText13 = StringTable.fns(-1170978578);

    internal static readonly string MessageText14 = StringTable.fns(-1170978790);

    internal static readonly string MessageText15 = StringTable.fns(-1170978769);

    internal static readonly string MessageText16 = StringTable.fns(-1170978768);

    internal static readonly string MessageText17 = StringTable.fns(-1170979925);

    internal static readonly string MessageText18 = StringTable.fns(-1170979910);

    internal static readonly string MessageText19 = StringTable.fns(-1170987395);

    internal static readonly string MessageText20 = StringTable.fns(-1170979902);

    internal static readonly string MessageText21 = StringTable.fns(-1170979873);

    internal static readonly string MessageText22 = StringTable.fns(-1170979864);

    internal static readonly string MessageText23 = StringTable.fns(-1170979867);

    internal static readonly string MessageText24 = StringTable.fns(-1170979842);

    internal static readonly string MessageText25 = StringTable.fns(-1170980853);

    internal static readonly string MessageText26 = StringTable.fns(-1170980860);

    internal static readonly string MessageText27 = StringTable.fns(-1170980847);

    internal static readonly string MessageText28 = StringTable.fns(-1170980822);

    internal static readonly string MessageText29 = StringTable.fns(-1170980803);

    internal static readonly string MessageText30 = StringTable.fns(-1170980800);

    internal static readonly string MessageText31 = StringTable.fns(-1170980783);

    internal static readonly string MessageText32 = StringTable.fns(-1170980757);

    internal static readonly string MessageText33 = StringTable.fns(-1170980742);

    internal static readonly string MessageText34 = StringTable.fns(-1170980731);

    internal static readonly string MessageText35 = StringTable.fns(-1170980691);

    internal static readonly string MessageText36 = StringTable.fns(-1170980686);

    internal static readonly string MessageText37 = StringTable.fns(-1170980645);

    internal static readonly string MessageText38 = StringTable.fns(-1170980627);

    internal static readonly string MessageText39 = StringTable.fns(-1170980609);

    internal static readonly string MessageText40 = StringTable.fns(-1170980591);

    internal static readonly string MessageText41 = StringTable.fns(-1170980557);

    internal static readonly string MessageText42 = StringTable.fns(-1170980513);

    internal static readonly string MessageText43 = StringTable.fns(-1170980485);

    internal static readonly string MessageText44 = StringTable.fns(-1170980476);

    internal static readonly string MessageText45 = StringTable.fns(-1170980447);

    internal static readonly string MessageText46 = StringTable.fns(-1170987952);

    internal static readonly string MessageText47 = StringTable.fns(-1170987907);

    internal static readonly string MessageText48 = StringTable.fns(-1170991099);

    internal static readonly string MessageText49 = StringTable.fns(-1170980409);

    internal static readonly string MessageText50 = StringTable.fns(-1170980393);

    internal static readonly string MessageText51 = StringTable.fns(-1170980377);

    internal static readonly string MessageText52 = StringTable.fns(-1170980361);

    internal static readonly string MessageText53 = StringTable.fns(-1170979303);

    internal static readonly string MessageText54 = StringTable.fns(-1170979285);

    internal static readonly string MessageText55 = StringTable.fns(-1170979267);

    internal static readonly string MessageText56 = StringTable.fns(-1170979261);

    internal static readonly string MessageText57 = StringTable.fns(-1170979223);

    internal static readonly string MessageText58 = StringTable.fns(-1170988524);

    internal static readonly string MessageText59 = StringTable.fns(-1170985486);

    internal static readonly string MessageText60 = StringTable.fns(-1170965860);

    internal static readonly string MessageText61 = StringTable.fns(-1170988543);

    internal static readonly string MessageText62 = StringTable.fns(-1170987957);

    internal static readonly string MessageText63 = StringTable.fns(-1170979201);

    internal static readonly string MessageText64 = StringTable.fns(-1170979172);

    internal static readonly string MessageText65 = StringTable.fns(-1170979147);
}

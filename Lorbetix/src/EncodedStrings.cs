/// <summary>
/// Holds strings that StringTable.fns computes once, when the type is first used, so later reads
/// cost nothing.
/// </summary>
internal sealed class EncodedStrings
{
    /// <summary>
    /// The class has only static members, so an instance created here carries no state.
    /// </summary>
    public EncodedStrings()
    {
    }
    /// <summary>
    /// Each field keeps the result of one fns call, so callers share a single value instead of
    /// calling fns again.
    /// </summary>
    internal static readonly string EncodedText001 = StringTable.fns(-1170950555);
    internal static readonly string EncodedText002 = StringTable.fns(-1170962321);
    internal static readonly string EncodedText003 = StringTable.fns(-1170962382);
    internal static readonly string EncodedText004 = StringTable.fns(-1170956261);
    internal static readonly string EncodedText005 = StringTable.fns(-1170962375);
    internal static readonly string EncodedText006 = StringTable.fns(-1170956268);
    internal static readonly string EncodedText007 = StringTable.fns(-1170961998);
    internal static readonly string EncodedText008 = StringTable.fns(-1170961971);
    internal static readonly string EncodedText009 = StringTable.fns(-1170961978);
    internal static readonly string EncodedText010 = StringTable.fns(-1170961965);
    internal static readonly string EncodedText011 = StringTable.fns(-1170961940);
    internal static readonly string EncodedText012 = StringTable.fns(-1170961927);
    internal static readonly string EncodedText013 = StringTable.fns(-1170961934);
    internal static readonly string EncodedText014 = StringTable.fns(-1170960881);
    internal static readonly string EncodedText015 = StringTable.fns(-1170950532);
    internal static readonly string EncodedText016 = StringTable.fns(-1170961653);
    internal static readonly string EncodedText017 = StringTable.fns(-1170961632);
    internal static readonly string EncodedText018 = StringTable.fns(-1170961585);
    internal static readonly string EncodedText019 = StringTable.fns(-1170961581);
    internal static readonly string EncodedText020 = StringTable.fns(-1170960872);
    internal static readonly string EncodedText021 = StringTable.fns(-1170960877);
    internal static readonly string EncodedText022 = StringTable.fns(-1170960854);
    internal static readonly string EncodedText023 = StringTable.fns(-1170960859);
    internal static readonly string EncodedText024 = StringTable.fns(-1170960836);
    internal static readonly string EncodedText025 = StringTable.fns(-1170960841);
    internal static readonly string EncodedText026 = StringTable.fns(-1170960818);
    internal static readonly string EncodedText027 = StringTable.fns(-1170960807);
    internal static readonly string EncodedText028 = StringTable.fns(-1170960816);
    internal static readonly string EncodedText029 = StringTable.fns(-1170960789);
    internal static readonly string EncodedText030 = StringTable.fns(-1170960798);
    internal static readonly string EncodedText031 = StringTable.fns(-1170960771);
    internal static readonly string EncodedText032 = StringTable.fns(-1170960780);
    internal static readonly string EncodedText033 = StringTable.fns(-1170960753);
    internal static readonly string EncodedText034 = StringTable.fns(-1170960744);
    internal static readonly string EncodedText035 = StringTable.fns(-1170960747);
    internal static readonly string EncodedText036 = StringTable.fns(-1170961784);
    internal static readonly string EncodedText037 = StringTable.fns(-1170960722);
    internal static readonly string EncodedText038 = StringTable.fns(-1170960709);
    internal static readonly string EncodedText039 = StringTable.fns(-1170960716);
    internal static readonly string EncodedText040 = StringTable.fns(-1170960703);
    internal static readonly string EncodedText041 = StringTable.fns(-1170960678);
    internal static readonly string EncodedText042 = StringTable.fns(-1170960681);
    internal static readonly string EncodedText043 = StringTable.fns(-1170961594);
    internal static readonly string EncodedText044 = StringTable.fns(-1170960672);
    internal static readonly string EncodedText045 = StringTable.fns(-1170960643);
    internal static readonly string EncodedText046 = StringTable.fns(-1170960650);
    internal static readonly string EncodedText047 = StringTable.fns(-1170960637);
    internal static readonly string EncodedText048 = StringTable.fns(-1170960612);
    internal static readonly string EncodedText049 = StringTable.fns(-1170960599);
    internal static readonly string EncodedText050 = StringTable.fns(-1170960606);
    internal static readonly string EncodedText051 = StringTable.fns(-1170960577);
    internal static readonly string EncodedText052 = StringTable.fns(-1170960568);
    internal static readonly string EncodedText053 = StringTable.fns(-1170960571);
    internal static readonly string EncodedText054 = StringTable.fns(-1170960546);
    internal static readonly string EncodedText055 = StringTable.fns(-1170960533);
    internal static readonly string EncodedText056 = StringTable.fns(-1170960540);
    internal static readonly string EncodedText057 = StringTable.fns(-1170960527);
    internal static readonly string EncodedText058 = StringTable.fns(-1170960502);
    internal static readonly string EncodedText059 = StringTable.fns(-1170960505);
    internal static readonly string EncodedText060 = StringTable.fns(-1170960496);
    internal static readonly string EncodedText061 = StringTable.fns(-1170960467);
    internal static readonly string EncodedText062 = StringTable.fns(-1170960474);
    internal static readonly string EncodedText063 = StringTable.fns(-1170960461);
    internal static readonly string EncodedText064 = StringTable.fns(-1170960436);
    internal static readonly string EncodedText065 = StringTable.fns(-1170960423);
    internal static readonly string EncodedText066 = StringTable.fns(-1170960430);
    internal static readonly string EncodedText067 = StringTable.fns(-1170960401);
    internal static readonly string EncodedText068 = StringTable.fns(-1170960392);
    internal static readonly string EncodedText069 = StringTable.fns(-1170960395);
    internal static readonly string EncodedText070 = StringTable.fns(-1170961394);
    internal static readonly string EncodedText071 = StringTable.fns(-1170961381);
    internal static readonly string EncodedText072 = StringTable.fns(-1170961388);
    internal static readonly string EncodedText073 = StringTable.fns(-1170961375);
    internal static readonly string EncodedText074 = StringTable.fns(-1170961350);
    internal static readonly string EncodedText075 = StringTable.fns(-1170961353);
    internal static readonly string EncodedText076 = StringTable.fns(-1170961344);
    internal static readonly string EncodedText077 = StringTable.fns(-1170961315);
    internal static readonly string EncodedText078 = StringTable.fns(-1170961322);
    internal static readonly string EncodedText079 = StringTable.fns(-1170961309);
    internal static readonly string EncodedText080 = StringTable.fns(-1170961284);
    internal static readonly string EncodedText081 = StringTable.fns(-1170961271);
    internal static readonly string EncodedText082 = StringTable.fns(-1170961278);
    internal static readonly string EncodedText083 = StringTable.fns(-1170961249);
    internal static readonly string EncodedText084 = StringTable.fns(-1170961240);
    internal static readonly string EncodedText085 = StringTable.fns(-1170961243);
    internal static readonly string EncodedText086 = StringTable.fns(-1170961605);
    internal static readonly string EncodedText087 = StringTable.fns(-1170961218);
    internal static readonly string EncodedText088 = StringTable.fns(-1170961205);
    internal static readonly string EncodedText089 = StringTable.fns(-1170961212);
    internal static readonly string EncodedText090 = StringTable.fns(-1170961199);
    internal static readonly string EncodedText091 = StringTable.fns(-1170961177);
    internal static readonly string EncodedText092 = StringTable.fns(-1170961168);
    internal static readonly string EncodedText093 = StringTable.fns(-1170961139);
    internal static readonly string EncodedText094 = StringTable.fns(-1170961146);
    internal static readonly string EncodedText095 = StringTable.fns(-1170961133);
    internal static readonly string EncodedText096 = StringTable.fns(-1170961108);
    internal static readonly string EncodedText097 = StringTable.fns(-1170961095);
    internal static readonly string EncodedText098 = StringTable.fns(-1170961102);
    internal static readonly string EncodedText099 = StringTable.fns(-1170961073);
    internal static readonly string EncodedText100 = StringTable.fns(-1170961064);
    internal static readonly string EncodedText101 = StringTable.fns(-1170961067);
    internal static readonly string EncodedText102 = StringTable.fns(-1170961042);
    internal static readonly string EncodedText103 = StringTable.fns(-1170961029);
    internal static readonly string EncodedText104 = StringTable.fns(-1170961036);
    internal static readonly string EncodedText105 = StringTable.fns(-1170961023);
    internal static readonly string EncodedText106 = StringTable.fns(-1170960998);
    internal static readonly string EncodedText107 = StringTable.fns(-1170961001);
    internal static readonly string EncodedText108 = StringTable.fns(-1170960992);
    internal static readonly string EncodedText109 = StringTable.fns(-1170960963);
    internal static readonly string EncodedText110 = StringTable.fns(-1170960970);
    internal static readonly string EncodedText111 = StringTable.fns(-1170960957);
    internal static readonly string EncodedText112 = StringTable.fns(-1170960932);
    internal static readonly string EncodedText113 = StringTable.fns(-1170960919);
    internal static readonly string EncodedText114 = StringTable.fns(-1170960926);
    internal static readonly string EncodedText115 = StringTable.fns(-1170960897);

    internal static readonly string EncodedText116 = StringTable.fns(-1170963958);
    internal static readonly string EncodedText117 = StringTable.fns(-1170963943);
    internal static readonly string EncodedText118 = StringTable.fns(-1170963948);
    internal static readonly string EncodedText119 = StringTable.fns(-1170963933);
    internal static readonly string EncodedText120 = StringTable.fns(-1170963906);
    internal static readonly string EncodedText121 = StringTable.fns(-1170963891);
    internal static readonly string EncodedText122 = StringTable.fns(-1170963880);
    internal static readonly string EncodedText123 = StringTable.fns(-1170963881);
    internal static readonly string EncodedText124 = StringTable.fns(-1170963870);
    internal static readonly string EncodedText125 = StringTable.fns(-1170963855);
    internal static readonly string EncodedText126 = StringTable.fns(-1170963828);
    internal static readonly string EncodedText127 = StringTable.fns(-1170963813);
    internal static readonly string EncodedText128 = StringTable.fns(-1170963818);
    internal static readonly string EncodedText129 = StringTable.fns(-1170963803);
    internal static readonly string EncodedText130 = StringTable.fns(-1170963792);
    internal static readonly string EncodedText131 = StringTable.fns(-1170963761);
    internal static readonly string EncodedText132 = StringTable.fns(-1170963750);
    internal static readonly string EncodedText133 = StringTable.fns(-1170963735);
    internal static readonly string EncodedText134 = StringTable.fns(-1170963740);
    internal static readonly string EncodedText135 = StringTable.fns(-1170963725);
    internal static readonly string EncodedText136 = StringTable.fns(-1170963698);
    internal static readonly string EncodedText137 = StringTable.fns(-1170963683);
    internal static readonly string EncodedText138 = StringTable.fns(-1170963672);
    internal static readonly string EncodedText139 = StringTable.fns(-1170963673);

    internal static readonly string EncodedText140 = StringTable.fns(-1170956124);
    internal static readonly string EncodedText141 = StringTable.fns(-1170956082);
    internal static readonly string EncodedText142 = StringTable.fns(-1170956067);
    internal static readonly string EncodedText143 = StringTable.fns(-1170963662);
    internal static readonly string EncodedText144 = StringTable.fns(-1170963647);
    internal static readonly string EncodedText145 = StringTable.fns(-1170963620);
    internal static readonly string EncodedText146 = StringTable.fns(-1170963605);
    internal static readonly string EncodedText147 = StringTable.fns(-1170963610);
    internal static readonly string EncodedText148 = StringTable.fns(-1170963595);
    internal static readonly string EncodedText149 = StringTable.fns(-1170963584);
    internal static readonly string EncodedText150 = StringTable.fns(-1170963553);
    internal static readonly string EncodedText151 = StringTable.fns(-1170963542);
    internal static readonly string EncodedText152 = StringTable.fns(-1170963527);
    internal static readonly string EncodedText153 = StringTable.fns(-1170963532);
    internal static readonly string EncodedText154 = StringTable.fns(-1170963517);
    internal static readonly string EncodedText155 = StringTable.fns(-1170963490);
    internal static readonly string EncodedText156 = StringTable.fns(-1170963475);
    internal static readonly string EncodedText157 = StringTable.fns(-1170963464);
    /// <summary>
    /// This takes the same argument as EncodedText150, so both fields come from identical fns
    /// input.
    /// </summary>
    internal static readonly string EncodedText158 = StringTable.fns(-1170963553);
    internal static readonly string EncodedText159 = StringTable.fns(-1170963465);
    internal static readonly string EncodedText160 = StringTable.fns(-1170964463);
    internal static readonly string EncodedText161 = StringTable.fns(-1170964436);
    internal static readonly string EncodedText162 = StringTable.fns(-1170964421);
    internal static readonly string EncodedText163 = StringTable.fns(-1170964426);
    internal static readonly string EncodedText164 = StringTable.fns(-1170964411);
    internal static readonly string EncodedText165 = StringTable.fns(-1170964400);
    internal static readonly string EncodedText166 = StringTable.fns(-1170961495);
    internal static readonly string EncodedText167 = StringTable.fns(-1170964369);
    internal static readonly string EncodedText168 = StringTable.fns(-1170940270);
    internal static readonly string EncodedText169 = StringTable.fns(-1170961510);
    internal static readonly string EncodedText170 = StringTable.fns(-1170964358);
    internal static readonly string EncodedText171 = StringTable.fns(-1170964363);
    internal static readonly string EncodedText172 = StringTable.fns(-1170961500);
    internal static readonly string EncodedText173 = StringTable.fns(-1170964340);
    internal static readonly string EncodedText174 = StringTable.fns(-1170964325);
    internal static readonly string EncodedText175 = StringTable.fns(-1170964332);
    internal static readonly string EncodedText176 = StringTable.fns(-1170964317);
    internal static readonly string EncodedText177 = StringTable.fns(-1170964290);
    internal static readonly string EncodedText178 = StringTable.fns(-1170964275);
    internal static readonly string EncodedText179 = StringTable.fns(-1170964264);
    internal static readonly string EncodedText180 = StringTable.fns(-1170964265);
    internal static readonly string EncodedText181 = StringTable.fns(-1170961485);

    internal static readonly string EncodedText182 = StringTable.fns(-1170962932);
    internal static readonly string EncodedText183 = StringTable.fns(-1170962917);
    internal static readonly string EncodedText184 = StringTable.fns(-1170962922);
    internal static readonly string EncodedText185 = StringTable.fns(-1170962907);
    internal static readonly string EncodedText186 = StringTable.fns(-1170940255);
    internal static readonly string EncodedText187 = StringTable.fns(-1170963245);
    internal static readonly string EncodedText188 = StringTable.fns(-1170963203);
    internal static readonly string EncodedText189 = StringTable.fns(-1170933133);
    internal static readonly string EncodedText190 = StringTable.fns(-1170933106);
    internal static readonly string EncodedText191 = StringTable.fns(-1170933091);
    internal static readonly string EncodedText192 = StringTable.fns(-1170933080);
    internal static readonly string EncodedText193 = StringTable.fns(-1170933143);
    internal static readonly string EncodedText194 = StringTable.fns(-1170933148);
    internal static readonly string EncodedText195 = StringTable.fns(-1170933388);
    internal static readonly string EncodedText196 = StringTable.fns(-1170933373);
    internal static readonly string EncodedText197 = StringTable.fns(-1170963193);
    internal static readonly string EncodedText198 = StringTable.fns(-1170933030);
    internal static readonly string EncodedText199 = StringTable.fns(-1170933015);
    internal static readonly string EncodedText200 = StringTable.fns(-1170933020);
    internal static readonly string EncodedText201 = StringTable.fns(-1170933005);
    internal static readonly string EncodedText202 = StringTable.fns(-1170975241);
    internal static readonly string EncodedText203 = StringTable.fns(-1170978302);
    internal static readonly string EncodedText204 = StringTable.fns(-1170932930);
    internal static readonly string EncodedText205 = StringTable.fns(-1170932917);
    internal static readonly string EncodedText206 = StringTable.fns(-1170932957);
    internal static readonly string EncodedText207 = StringTable.fns(-1170932922);
    internal static readonly string EncodedText208 = StringTable.fns(-1170978287);
    internal static readonly string EncodedText209 = StringTable.fns(-1170978260);
}

using System;
using System.Collections.Generic;
using rua_server;
using Xunit;

namespace Tests.Cid
{
    // Rules of the caller-ID parsers (rua_server/src/Program.cs) that CidSelfTest does not check.
    public class CidRulesTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 13, 12, 0, 0);

        /// <summary>
        /// A null line stands for a Tick at that second instead of a modem line; each reported call
        /// is recorded as reason:number:name:rings.
        /// </summary>
        static List<string> Feed(params (double sec, string line)[] lines)
        {
            var events = new List<string>();
            var agg = new CidCallAggregator();
            agg.OnCall = (c, reason) => events.Add($"{reason}:{c.Number}:{c.Name}:rings={c.Rings}");
            foreach (var (sec, line) in lines)
            {
                if (line == null) agg.Tick(T0.AddSeconds(sec));
                else agg.HandleLine(line, T0.AddSeconds(sec));
            }
            return events;
        }

        [Fact]
        public void AggregatorRingAfterSilenceFlushesTheOldBurstAndDateOnlyBurstsStaySilent()
        {
            // No Tick in between: the RING itself must close the ringing call without a number.
            Assert.Equal(new[] { "no_cid:::rings=1" }, Feed((0, "RING"), (13, "RING")));
            // A DATE/TIME/MESG burst with no NMBR yields no event, even after a Tick 20 s later.
            Assert.Empty(Feed((0, "DATE = 1213"), (0, "TIME = 0105"), (0, "MESG = 0000"), (0, "CONNECT"), (20, null)));
        }

        [Fact]
        public void AggregatorDedupesOnlyNumberedCallsAndARepeatDoesNotExtendTheWindow()
        {
            // Calls with no number are never deduplicated: the same private burst one second later
            // is reported again.
            Assert.Equal(new[] { "private:::rings=0", "private:::rings=0" },
                Feed((0, "DATE = 1213"), (0, "NMBR = P"), (0, "NAME = P"), (1, "DATE = 1213"), (1, "NMBR = P"), (1, "NAME = P")));
            // The repeat at 20 s is suppressed but the one at 26 s is reported, so the window is
            // counted from the emitted call at 0 s, not from the suppressed repeat.
            Assert.Equal(new[] { "ok:5551234::rings=0", "ok:5551234::rings=0" },
                Feed((0, "NMBR = 5551234"), (0, "NAME = O"), (20, "NMBR = 5551234"), (20, "NAME = O"),
                     (26, "NMBR = 5551234"), (26, "NAME = O")));
        }

        /// <summary>
        /// Formats a parsed record as Reason|Number|Name|Date|Time, or IGNORE when Parse returns
        /// false.
        /// </summary>
        static string Parse(string raw)
        {
            return WhozzCallingParser.Parse(raw, out var rec)
                ? $"{rec.Reason}|{rec.Call.Number}|{rec.Call.Name}|{rec.Call.Date}|{rec.Call.Time}"
                : "IGNORE";
        }

        [Theory]
        [InlineData("01 I S 0000 G A0 05/15 15:30 PM 770-263-7111 A", "ok|7702637111|A|0515|1530")]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PMC CORP", "unavailable||PMC CORP|0515|0230")]
        [InlineData("01 I S 0000 G A0 05/15 10:305 PM 770-263-7111", "IGNORE")]
        [InlineData("01 I S 0000 G A0115/15 10:30 PM 770-263-7111", "IGNORE")]
        [InlineData("01 I S 0000 G A0 13/15 10:30 PM 770-263-7111", "IGNORE")]
        [InlineData("00 I S 0000 G A0 05/15 10:30 PM 770-263-7111", "IGNORE")]
        public void WhozzParserDateAndTimeSlot(string raw, string expected)
        {
            Assert.Equal(expected, Parse(raw));
        }

        /// <summary>
        /// No text after the time gives no_cid and a name alone gives unavailable. UNKNOWN blanks
        /// the name, and Anonymous gives private while keeping the rest as the name. A number ends
        /// at the first space.
        /// </summary>
        [Theory]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PM", "no_cid|||0515|1430")]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PM PETER", "unavailable||PETER|0515|1430")]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PM 770-263-7111 UNKNOWN", "ok|7702637111||0515|1430")]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PM Anonymous Jane", "private||Jane|0515|1430")]
        [InlineData("01 I S 0000 G A0 05/15 02:30 PM (77026) 3-7111 X", "ok|77026|3-7111 X|0515|1430")]
        public void WhozzParserPayload(string raw, string expected)
        {
            Assert.Equal(expected, Parse(raw));
        }

        [Fact]
        public void WhozzDeduperWindowRules()
        {
            // The return values are not checked; these three lines are known to parse from the
            // theories above.
            WhozzCallingParser.Parse("01 I S 0000 G A0 05/15 02:30 PM 770-263-7111 A", out var call);
            WhozzCallingParser.Parse("01 I S 0000 G A0 05/15 02:30 PM Private", out var priv);
            WhozzCallingParser.Parse("01 I S 0000 G A0 05/15 02:30 PM Unavailable", out var unavailable);
            var dedupe = new WhozzCallingDeduper();
            Assert.True(dedupe.ShouldEmit(call, T0));
            Assert.False(dedupe.ShouldEmit(call, T0.AddSeconds(20)));
            // The suppressed repeat at 20 s left the window where it was.
            Assert.True(dedupe.ShouldEmit(call, T0.AddSeconds(26)));
            // A clock that moved backwards never suppresses.
            Assert.True(dedupe.ShouldEmit(call, T0.AddSeconds(10)));
            // Calls without a number match on their reason only.
            Assert.True(dedupe.ShouldEmit(priv, T0.AddSeconds(11)));
            // Private and Unavailable differ in reason, so one second apart both are still
            // emitted.
            Assert.True(dedupe.ShouldEmit(unavailable, T0.AddSeconds(12)));
        }
    }
}

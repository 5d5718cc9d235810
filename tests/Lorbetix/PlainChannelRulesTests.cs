/*
 * Tests PaymentTerminal from the terminal field: how HandleFrame reacts to each status, which
 * events FrameSender2 raises, the payloads the senders write, and a round trip through
 * LegacyReader. OpenLine starts the Bluetooth link on a pty. A background thread copies whatever
 * the link writes into wire, Sent parses frames out of it, and Reply writes framed answers back.
 * Any test that uses Sent or Reply must call OpenLine first. The round-trip test changes the
 * static OutgoingFrame device-name settings and sets them back straight after wrapping its frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SimulatedReaders;
using Xunit;
using LinkMode = global::Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The rules PaymentTerminal holds: what HandleFrame does with each status, the event
    /// FrameSender2 raises for each reply layout, the payloads its senders encode (read off the
    /// Bluetooth link's line), and the wire frame through the reader's parser.
    /// </summary>
    [Collection("UsbHid")]
    public class PlainChannelRulesTests : PlainChannel
    {
        /// <summary>
        /// The test's end of the pty; it stays null until OpenLine runs, so Sent and Reply need
        /// OpenLine first.
        /// </summary>
        private FileStream line;
        /// <summary>
        /// Bytes the reader thread collects from the line, guarded by locking the list itself;
        /// OutgoingFrame.Read removes each frame it parses, so every call to Sent sees only newer
        /// bytes.
        /// </summary>
        private readonly List<byte> wire = new List<byte>();

        /// <summary>Opens the Bluetooth link on a pty whose other end the test reads and writes.</summary>
        private void OpenLine()
        {
            terminal.StartBluetooth(Pty(false));
            // A one-byte buffer stops the stream from holding back bytes while it waits for a
            // larger block.
            line = new FileStream(pty + ".dev", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            // Reads block, so they run on a background thread that cannot keep the process alive;
            // the loop ends at end of stream, and the empty catch ends it quietly if the stream
            // fails.
            new Thread(() =>
            {
                byte[] buffer = new byte[512];
                int n;
                try
                {
                    while ((n = line.Read(buffer, 0, buffer.Length)) > 0)
                        lock (wire)
                            wire.AddRange(buffer.Take(n));
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            // Taking the greeting here means each test's first Sent returns the frame that test
            // caused.
            Assert.Equal(new byte[] { 255, 242 }, Sent().DeriveKey());   // the link's greeting
        }

        /// <summary>The next frame the link wrote, or null.</summary>
        private KeyDerivationBase Sent(int timeoutMs = 2000)
        {
            // Polls every 20 ms until a whole frame has arrived, giving up after the timeout (2 s
            // by default).
            for (DateTime until = DateTime.Now.AddMilliseconds(timeoutMs); DateTime.Now < until; Thread.Sleep(20))
            {
                lock (wire)
                {
                    bool invalid;
                    KeyDerivationBase frame = OutgoingFrame.Read(wire, out invalid);
                    // Damaged bytes on the line fail the test at once instead of being skipped.
                    Assert.False(invalid);
                    if (frame != null)
                        return frame;
                }
            }
            return null;
        }

        private void Reply(params byte[] body)
        {
            byte[] bytes = OutgoingFrame.Wrap(body);
            line.Write(bytes, 0, bytes.Length);
            line.Flush();
        }

        /// <summary>An event's arguments other than its texts.</summary>
        private static string Describe(object[] args)
        {
            // Texts are dropped so that only the error codes and result values are compared; a
            // null (no event) becomes "none".
            return args == null ? "none" : string.Join("|", args.Where(a => !(a is string)));
        }

        /// <summary>
        /// Each row gives the command last sent, the command in the reply and its status; for
        /// example, row (8, 126, 241) answers an older command and must raise nothing.
        /// </summary>
        [Theory]
        [InlineData(126, 126, 241, "False")]
        [InlineData(8, 126, 241, "none")]              // a late error for an older command
        [InlineData(8, 8, 241, "CMD_NOT_AVAILABLE")]
        [InlineData(80, 80, 241, "link up")]           // Bluetooth only: no session, the link is up
        [InlineData(8, 8, 243, "COMM_ERROR")]
        [InlineData(8, 8, 244, "none")]
        [InlineData(126, 126, 245, "ACCEPTED,True")]
        [InlineData(70, 70, 246, "REJECTED")]
        [InlineData(12, 12, 248, "CONFIRMED")]
        [InlineData(12, 12, 249, "INVALID_VENDOR_TOKEN")]
        [InlineData(126, 126, 0, "True")]              // a status of no meaning is a data reply
        public void HandleFrameActsOnTheStatusForTheCommandSentLast(byte sent, byte command, byte status, string expected)
        {
            terminal.SetLinkMode(LinkMode.BLUETOOTH);
            terminal.SendCommand(sent);
            terminal.HandleFrame(new DerivedKeyProvider(command, status));
            // Waits 500 ms, then takes every event; sorting makes the result independent of thread
            // order. A call with no arguments shows as "link up", and two events join as e.g.
            // "ACCEPTED,True".
            List<string> seen = events.All(500).Select(a => a.Length == 0 ? "link up" : Describe(a)).OrderBy(d => d).ToList();
            Assert.Equal(expected, seen.Count == 0 ? "none" : string.Join(",", seen));
            terminal.SetLinkMode(LinkMode.NONE);
        }

        [Theory]
        [InlineData(44, "01-5A-02-47-61", "True|5A024761")]
        [InlineData(106, "DF-01-01-00-DF-02-01-11", "DF-01=00,DF-02=11")]
        [InlineData(108, "50-01-41", "500141")]
        [InlineData(114, "00-35-35-35", "ENTERED|555")]
        [InlineData(114, "02", "CANCEL|")]
        [InlineData(66, "01-C0-02-AB-CD", "True|C0=AB-CD")]
        [InlineData(162, "00", "False|")]
        [InlineData(80, "01", "")]
        [InlineData(80, "00", "INVALID_VENDOR_TOKEN|")]
        [InlineData(72, "01-31-32", "SUCCESS|3132")]
        [InlineData(72, "00", "TAG_NOT_FOUND|")]
        [InlineData(100, "A0-00-00-00-03-92", "A000000003/92")]
        [InlineData(102, "02", "02")]
        [InlineData(102, "00", "")]
        [InlineData(104, "01", "True")]
        public void EachReplyLayoutRaisesItsEvent(byte code, string data, string expected)
        {
            // The data is hex bytes separated by dashes, e.g. "01-5A-02-47-61" becomes five bytes
            // after the reply code.
            new FrameSender2(terminal).AddFrame(new OutgoingFrame(code, data.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray()));
            List<string> seen = events.All(500).Select(a => string.Join("|", a.Select(Show))).ToList();
            // Contains, not Equal, because a layout may raise more than one event.
            Assert.Contains(expected, seen);
        }

        private static string Show(object arg)
        {
            Dictionary<string, string> map = arg as Dictionary<string, string>;
            CapkRecord key = arg as CapkRecord;
            // For maps, only keys already in upper case are shown, as key=value pairs. A
            // CapkRecord shows as Rid/Index, e.g. "A000000003/92", and any other value shows
            // through ToString.
            return map != null ? string.Join(",", map.Where(e => e.Key == e.Key.ToUpper()).Select(e => e.Key + "=" + e.Value)) : key != null ? key.Rid + "/" + key.Index : arg.ToString();
        }

        [Fact]
        public void PagedDataGoesOnAtEachReadyStatus()
        {
            OpenLine();
            terminal.SendPagedData(string.Concat(Enumerable.Repeat("0123456789ABCDEF", 20)));   // 160 bytes: one page
            OutgoingFrame page = (OutgoingFrame)Sent();
            // The first three payload bytes are 0, the page count and this page's number.
            Assert.Equal(new byte[] { 0, 1, 1 }, page.GetData().Take(3));
            Assert.Equal(163, page.GetData().Length);
            terminal.SendPagedData(string.Concat(Enumerable.Repeat("0123456789ABCDEF", 40)));   // 320 bytes: two pages
            Assert.Equal(new byte[] { 0, 2, 1 }, ((OutgoingFrame)Sent()).GetData().Take(3));
            // Status 240 answers a page as ready, so the next page goes out; the second page
            // carries 80 data bytes.
            Reply(66, 240);
            page = (OutgoingFrame)Sent();
            Assert.Equal(new byte[] { 0, 2, 2 }, page.GetData().Take(3));
            Assert.Equal(3 + 80, page.GetData().Length);
            // Once the last page is sent, a 242 status brings no further frame.
            Reply(66, 242);
            Assert.Null(Sent(500));                    // nothing is left to send
        }

        [Fact]
        public void TheSendersEncodeTheirArguments()
        {
            OpenLine();
            terminal.SendHexBytes("123456000000");     // six decimal pairs
            Assert.Equal(new byte[] { 12, 34, 56, 0, 0, 0 }, ((OutgoingFrame)Sent()).GetData());
            // An odd number of digits cannot form pairs, so an error is raised instead of a frame.
            terminal.SendHexBytes("12345");
            Assert.Equal("INPUT_INVALID_FORMAT", Describe(events.Next(Error, typeof(DeviceError), typeof(string))));
            // The values go out as 00 03, 03 E8 (1000) and FF FF (65535).
            terminal.SendRangeParams(3, 1000, 65535);   // 16-bit big-endian values
            Assert.Equal(new byte[] { 0, 3, 0x03, 0xE8, 0xFF, 0xFF }, ((OutgoingFrame)Sent()).GetData());
            terminal.SetFlag36(true);                   // the flag byte is inverted
            Assert.Equal(new byte[] { 0 }, ((OutgoingFrame)Sent()).GetData());
            Assert.False(terminal.StartTransactionRequest("1.00", null, "12345", global::Lorbetix.ValsaVel.ClassicDesktop.TransactionType.GOODS, null));
            Assert.Equal("INPUT_INVALID", Describe(events.Next(Error, typeof(DeviceError), typeof(string))));
            // Neither refused call above wrote anything to the line.
            Assert.Null(Sent(300));
        }

        [Fact]
        public void SetSlotSendsTheSlotPlusOneWithinTheOfferedApplications()
        {
            OpenLine();
            // Command 6 with status 0, then length-prefixed names: a length of 1 gives "A", and a
            // length of 2 gives "BC".
            Reply(6, 0, 1, (byte)'A', 2, (byte)'B', (byte)'C');
            Assert.Equal(new List<string> { "A", "BC" }, events.Expect(SelectApplication, typeof(List<string>))[0]);
            // Slot 1 of the two offered goes out as 2; slot 2 lies past the last index.
            terminal.SetSlot(1);
            Assert.Equal(new byte[] { 2 }, ((OutgoingFrame)Sent()).GetData());
            terminal.SetSlot(2);
            Assert.Equal("INPUT_OUT_OF_RANGE", Describe(events.Next(Error, typeof(DeviceError), typeof(string))));
            Assert.Equal(new byte[] { 0 }, ((OutgoingFrame)Sent()).GetData());   // and the selection is cleared
        }

        [Fact]
        public void TheWireFrameRoundTripsThroughTheReader()
        {
            List<byte> replies = new List<byte>();
            LegacyReader reader = new LegacyReader(bytes => { lock (replies) replies.AddRange(bytes); });
            // These settings are static, so they are reset as soon as the frame is wrapped.
            OutgoingFrame.HasDeviceName = true;                   // a device name rides ahead of the payload
            OutgoingFrame.DeviceName = new byte[] { 0xAB, 0xCD };
            byte[] frame = OutgoingFrame.Wrap(new OutgoingFrame(134, new byte[] { 0, 0 }).DeriveKey());
            OutgoingFrame.HasDeviceName = false;
            OutgoingFrame.DeviceName = null;
            reader.Receive(frame.Take(4).ToArray());    // a line may cut a frame anywhere
            reader.Receive(frame.Skip(4).ToArray());
            bool invalid;
            // The reader answers with a label list in the same layout as above: the first data
            // byte is the label's length, followed by its text.
            OutgoingFrame labels = (OutgoingFrame)OutgoingFrame.Read(replies, out invalid);
            Assert.Equal(6, labels.Command);
            Assert.Equal("CREDIT 0119", System.Text.Encoding.ASCII.GetString(labels.GetData(), 1, labels.GetData()[0]));

            // Flipping every bit of the last byte corrupts the frame; the 100 ms pause gives the
            // reader time to answer before the check that nothing came.
            frame[frame.Length - 1] ^= 0xFF;            // a damaged frame gets no answer
            reader.Receive(frame);
            Thread.Sleep(100);
            Assert.Empty(replies);
        }
    }
}

// Stand-in for LORBETIX_USB_HID, the outside USB HID library behind Lorbetix's UsbHidReader.
// No real device: each listed (VID, PID) pair is one simulated card reader
// (SimulatedReaders.LegacyReader, which also speaks TlvReader's protocol, stubs/Reader), made on
// first open and kept for the whole process.
// Only the members UsbHidReader, UsbLink and UsbHidSession call, and DeviceListChanged, the plug
// events that stand in for Windows' device-change messages. Settings (environment variables):
//   LORBETIX_USB_DEVICES  the devices plugged in: "VID:PID" entries separated by ';', compared with
//                         the caller's strings case-insensitively. Unset or empty: no device.
//   LORBETIX_CARD_DELAY_MS, LORBETIX_CARD_PAN, LORBETIX_READER_PROTOCOL  read by the simulated
//                         reader (see TlvReader.cs, LegacyReader.cs).
// Report envelope, host side: [ID][ctl hi][ctl lo][len hi][len lo][payload][chk], chk = XOR of the
// bytes between ID and chk; ctl bits 7-4 last index, 3-0 current index of a message's reports.
// UsbHidSession's feature reports ([0][0xB3]..., see SessionReport) carry whole messages to the reader.
// Device side: input reports [0x06][envelope], 64 bytes; feature reports [0x03][1][envelope] (or
// [0x03][0] when nothing is pending). len = 0 is an acknowledgement.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SimulatedReaders;

namespace LORBETIX_USB_HID
{
    public class usb_hid
    {
        public enum UsbConnectStatus
        {
            TARGET_DEVICE_OPENED,
            TARGET_DEVICE_NOT_FOUND
        }

        private const int InputPayload = 58, FeaturePayload = 57;

        private static readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        private volatile Device device;     // null while closed
        private volatile int closes;        // counts closes, so a blocked read sees one

        private static EventHandler deviceListChanged;
        private static Timer watcher;
        private static string plugged;

        public usb_hid()
        {
        }

        /// <summary>Raised when LORBETIX_USB_DEVICES changes (a device plugged in or out); while
        /// anyone listens, the list is read every 200 ms.</summary>
        public static event EventHandler DeviceListChanged
        {
            add
            {
                lock (devices)
                {
                    deviceListChanged += value;
                    if (watcher == null)
                    {
                        plugged = Environment.GetEnvironmentVariable("LORBETIX_USB_DEVICES");
                        watcher = new Timer(_ => Watch(), null, 200, 200);
                    }
                }
            }
            remove
            {
                lock (devices)
                {
                    deviceListChanged -= value;
                    if (deviceListChanged == null && watcher != null)
                    {
                        watcher.Dispose();
                        watcher = null;
                    }
                }
            }
        }

        private static void Watch()
        {
            EventHandler changed;
            lock (devices)
            {
                string now = Environment.GetEnvironmentVariable("LORBETIX_USB_DEVICES");
                if (now == plugged)
                    return;
                plugged = now;
                changed = deviceListChanged;
            }
            if (changed != null)
                changed(null, EventArgs.Empty);
        }

        public bool Async_mode { set; get; }

        public static bool USB_HID_Detect(string vid, string pid)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("LORBETIX_USB_DEVICES") ?? "").Split(';'))
            {
                string[] pair = entry.Trim().Split(':');
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), vid, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(pair[1].Trim(), pid, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static List<string> USB_HID_Get_DevicePath(string vid, string pid)
        {
            List<string> paths = new List<string>();
            if (USB_HID_Detect(vid, pid))
                paths.Add(@"\\?\hid#vid_" + vid + "&pid_" + pid + "#sim#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            return paths;
        }

        /// <summary>Opens a listed device; opening it again keeps the same reader and its state.</summary>
        public UsbConnectStatus USB_HID_Dev_Open(string vid, string pid)
        {
            if (!USB_HID_Detect(vid, pid))
                return UsbConnectStatus.TARGET_DEVICE_NOT_FOUND;
            string key = (vid + ":" + pid).ToUpperInvariant();
            Device d;
            lock (devices)
            {
                if (!devices.TryGetValue(key, out d))
                    devices[key] = d = new Device();
            }
            device = d;
            return UsbConnectStatus.TARGET_DEVICE_OPENED;
        }

        public bool USB_HID_Dev_Close()
        {
            Device d = device;
            if (d == null)
                return false;
            device = null;
            lock (d.Gate)
            {
                d.Clear();      // what the host did not read is gone with the close
                closes++;
                Monitor.PulseAll(d.Gate);   // a blocked USB_ReadData gives up
            }
            return true;
        }

        public int Get_FeatureReportSize()
        {
            return 65;
        }

        public int Get_OutputReportSize()
        {
            return 65;
        }

        public bool USB_WriteData(ref byte[] r)
        {
            return Write(r, 0x01);
        }

        public bool USB_WriteFeatureReport(ref byte[] r)
        {
            return Write(r, 0x03);
        }

        /// <summary>Fills r with the next pending report: [0x03][1][envelope], or [0x03][0] if none.</summary>
        public bool USB_ReadFeatureReport(ref byte[] r)
        {
            Device d = device;
            if (d == null || r == null || r.Length < 8)
                return false;
            lock (d.Gate)
            {
                Array.Clear(r, 0, r.Length);
                r[0] = 0x03;
                int ctl;
                byte[] payload;
                if (d.Next(Math.Min(FeaturePayload, r.Length - 7), out ctl, out payload))
                {
                    r[1] = 1;
                    Envelope(r, 2, ctl, payload);
                }
            }
            return true;
        }

        /// <summary>Waits up to timeoutMs (negative: no limit) for the next input report; false on
        /// timeout or close.</summary>
        public bool USB_ReadData(ref byte[] r, bool unused, int timeoutMs)
        {
            Device d = device;
            int seen = closes;
            if (d == null || r == null || r.Length < 7)
                return false;
            Stopwatch waited = Stopwatch.StartNew();
            lock (d.Gate)
            {
                while (device == d && closes == seen && !d.HasPending)
                {
                    long left = timeoutMs < 0 ? Timeout.Infinite : timeoutMs - waited.ElapsedMilliseconds;
                    if (timeoutMs >= 0 && left <= 0)
                        return false;
                    Monitor.Wait(d.Gate, (int)left);
                }
                if (device != d || closes != seen)
                    return false;
                int ctl;
                byte[] payload;
                d.Next(Math.Min(InputPayload, r.Length - 6), out ctl, out payload);
                Array.Clear(r, 0, r.Length);
                r[0] = 0x06;
                Envelope(r, 1, ctl, payload);
            }
            return true;
        }

        /// <summary>Takes one host report: checks it, acknowledges a non-final piece, passes a whole
        /// message to the reader.</summary>
        private bool Write(byte[] r, byte id)
        {
            Device d = device;
            if (d != null && id == 0x03 && r != null && r.Length > 7 && r[0] == 0x00 && r[1] == 0xB3)
                return SessionReport(d, r);
            if (d == null || r == null || r.Length < 6 || r[0] != id)
                return false;
            int len = r[3] << 8 | r[4];
            if (len + 5 >= r.Length || Xor(r, 1, len + 4) != r[len + 5])
                return true;    // damaged: dropped
            if (len == 0)
                return true;    // the host's acknowledgement
            int last = r[2] >> 4, current = r[2] & 0x0F;
            byte[] message = null;
            lock (d.Gate)
            {
                if (current == 0 || current != d.InboundIndex)
                {
                    d.Inbound.Clear();
                    d.InboundIndex = 0;
                    if (current != 0)
                        return true;    // out of order: dropped with what came before
                }
                for (int i = 0; i < len; i++)
                    d.Inbound.Add(r[5 + i]);
                d.InboundIndex++;
                if (current >= last)
                {
                    message = d.Inbound.ToArray();
                    d.Inbound.Clear();
                    d.InboundIndex = 0;
                }
                else
                    d.Add(new Pending { Last = last, Current = current });
            }
            if (message != null)
                d.Reader.Receive(message);
            return true;
        }

        /// <summary>UsbHidSession's feature report [0][0xB3][0][count][index from 1][len][data][check],
        /// check = 85 minus the sum of bytes 1..5+len; the last one passes the message to the reader.</summary>
        private static bool SessionReport(Device d, byte[] r)
        {
            int count = r[3], index = r[4], len = r[5];
            if (len + 7 > r.Length)
                return false;
            int sum = 0;
            for (int i = 1; i < 6 + len; i++)
                sum += r[i];
            if (((85 - sum) & 0xFF) != r[6 + len])
                return true;    // damaged: dropped
            byte[] message = null;
            lock (d.Gate)
            {
                if (index == 1)
                    d.Session.Clear();
                for (int i = 0; i < len; i++)
                    d.Session.Add(r[6 + i]);
                if (index >= count)
                {
                    message = d.Session.ToArray();
                    d.Session.Clear();
                }
            }
            if (message != null)
                d.Reader.Receive(message);
            return true;
        }

        private static void Envelope(byte[] r, int at, int ctl, byte[] payload)
        {
            r[at] = (byte)(ctl >> 8);
            r[at + 1] = (byte)ctl;
            r[at + 2] = (byte)(payload.Length >> 8);
            r[at + 3] = (byte)payload.Length;
            Array.Copy(payload, 0, r, at + 4, payload.Length);
            r[at + 4 + payload.Length] = Xor(r, at, payload.Length + 4);
        }

        private static byte Xor(byte[] b, int start, int count)
        {
            byte x = 0;
            for (int i = start; i < start + count; i++)
                x ^= b[i];
            return x;
        }

        /// <summary>A message for the host (Data set) or an acknowledgement of a host report.</summary>
        private sealed class Pending
        {
            public byte[] Data;
            public int Last, Current, Offset, Chunk;
        }

        /// <summary>One simulated device: its reader, the host message being reassembled, and what
        /// waits to be read, formatted into reports as it is read.</summary>
        private sealed class Device
        {
            public readonly object Gate = new object();
            public readonly LegacyReader Reader;
            public readonly List<byte> Inbound = new List<byte>();
            public readonly List<byte> Session = new List<byte>();
            public int InboundIndex;
            private readonly Queue<Pending> queue = new Queue<Pending>();

            public Device()
            {
                Reader = new LegacyReader(message => { lock (Gate) Add(new Pending { Data = message }); });
            }

            public void Clear()
            {
                queue.Clear();
            }

            public bool HasPending
            {
                get { return queue.Count > 0; }
            }

            public void Add(Pending p)
            {
                queue.Enqueue(p);
                Monitor.PulseAll(Gate);
            }

            /// <summary>The next report's control word and payload (at most maxPayload bytes).</summary>
            public bool Next(int maxPayload, out int ctl, out byte[] payload)
            {
                ctl = 0;
                payload = new byte[0];
                if (queue.Count == 0)
                    return false;
                Pending p = queue.Peek();
                if (p.Data != null)
                {
                    if (p.Chunk == 0)
                    {
                        p.Chunk = maxPayload;
                        p.Last = Math.Max(0, (p.Data.Length + maxPayload - 1) / maxPayload - 1);
                    }
                    payload = new byte[Math.Min(p.Chunk, p.Data.Length - p.Offset)];
                    Array.Copy(p.Data, p.Offset, payload, 0, payload.Length);
                    p.Offset += payload.Length;
                }
                ctl = (p.Last & 0x0F) << 4 | (p.Current & 0x0F);
                if (p.Data == null || ++p.Current > p.Last)
                    queue.Dequeue();
                return true;
            }
        }
    }
}

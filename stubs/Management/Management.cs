// Stand-in for WMI (System.Management), which Linux lacks and Mono 6.8 leaves unimplemented.
// Only the members rua_server calls. Settings (environment variables):
//   RUA_USB_DEVICES  folder listing the OS's USB devices, one subfolder per device holding the
//                    files idVendor and idProduct (hex), as Linux sysfs does. Default
//                    /sys/bus/usb/devices. Making or removing such a folder plugs or unplugs a device.
//   RUA_POTS_MODEMS  the Win32_POTSModem rows: entries "AttachedTo=Name" separated by ';',
//                    e.g. "COM7=Test Modem". Unset or empty: no modem.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public readonly string QueryString;

        public WqlEventQuery(string query)
        {
            QueryString = query;
        }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IEnumerable<PropertyData> Properties
        {
            get { return values.Select(kv => new PropertyData { Name = kv.Key, Value = kv.Value }).ToList(); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public object this[string propertyName]
        {
            get { object v; return values.TryGetValue(propertyName, out v) ? v : null; }
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Watches the USB device folder for the VID/PID of a creation or deletion query and raises
    /// EventArrived from a background thread, polling every WITHIN seconds.
    /// </summary>
    public class ManagementEventWatcher
    {
        public event EventArrivedEventHandler EventArrived;
        private readonly string vid, pid;
        private readonly bool creation;
        private readonly int withinMs;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            Match m = Regex.Match(query.QueryString, @"VID_([0-9A-Fa-f]{4})&PID_([0-9A-Fa-f]{4})");
            vid = m.Groups[1].Value.ToLowerInvariant();
            pid = m.Groups[2].Value.ToLowerInvariant();
            creation = query.QueryString.Contains("__InstanceCreationEvent");
            Match w = Regex.Match(query.QueryString, @"WITHIN\s+(\d+)");
            withinMs = w.Success ? int.Parse(w.Groups[1].Value) * 1000 : 1000;
        }

        public void Start()
        {
            HashSet<string> seen = Matching();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(withinMs);
                    HashSet<string> now = Matching();
                    IEnumerable<string> changed = creation ? now.Except(seen) : seen.Except(now);
                    foreach (string dev in changed.ToList())
                    {
                        ManagementBaseObject ev = new ManagementBaseObject();
                        ev.values["TargetInstance"] = Path.GetFileName(dev);
                        EventArrived?.Invoke(this, new EventArrivedEventArgs { NewEvent = ev });
                    }
                    seen = now;
                }
            }) { IsBackground = true, Name = "WMI stand-in watcher" }.Start();
        }

        private HashSet<string> Matching()
        {
            string root = Environment.GetEnvironmentVariable("RUA_USB_DEVICES") ?? "/sys/bus/usb/devices";
            HashSet<string> found = new HashSet<string>();
            try
            {
                foreach (string dir in Directory.GetDirectories(root))
                {
                    if (ReadId(dir, "idVendor") == vid && ReadId(dir, "idProduct") == pid) found.Add(dir);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return found;
        }

        private static string ReadId(string dir, string file)
        {
            try { return File.ReadAllText(Path.Combine(dir, file)).Trim().ToLowerInvariant(); }
            catch (Exception) { return null; }
        }
    }

    /// <summary>
    /// Answers only Win32_POTSModem, from RUA_POTS_MODEMS.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            List<ManagementObject> rows = new List<ManagementObject>();
            if (!query.Contains("Win32_POTSModem")) return rows;
            string spec = Environment.GetEnvironmentVariable("RUA_POTS_MODEMS") ?? "";
            foreach (string entry in spec.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split(new[] { '=' }, 2);
                ManagementObject mo = new ManagementObject();
                mo.values["AttachedTo"] = kv[0].Trim();
                mo.values["Name"] = kv.Length > 1 ? kv[1].Trim() : kv[0].Trim();
                mo.values["Status"] = "OK";
                rows.Add(mo);
            }
            return rows;
        }

        public void Dispose()
        {
        }
    }
}

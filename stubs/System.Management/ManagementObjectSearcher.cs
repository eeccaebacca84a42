// Stand-in for Windows Management Instrumentation (the framework's System.Management), which Mono
// does not implement. Built as an assembly named System.Management and referenced by BelnoRix off
// Windows. It answers only the six WMI classes that Config and Logger query, with only the
// properties they read, from this machine's own facts (/proc, /sys, DriveInfo, NetworkInterface).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string _ClassName;

        /// <summary>
        /// Takes a query of the form "SELECT * FROM Win32_Class".
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            _ClassName = queryString.Trim().Split(' ').Last();
        }

        public ManagementObjectCollection Get()
        {
            switch (_ClassName)
            {
                case "Win32_NetworkAdapterConfiguration":
                    return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces().Select(adapter => new ManagementObject(
                        "IPEnabled", adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback,
                        "MacAddress", adapter.GetPhysicalAddress().GetAddressBytes().Length == 0 ? null : BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':'))));
                case "Win32_BaseBoard":
                    // Where the firmware gives no board serial, the machine's own id stands for it.
                    return new ManagementObjectCollection(new ManagementObject("SerialNumber", (ReadFile("/sys/class/dmi/id/board_serial") ?? ReadFile("/etc/machine-id") ?? "").Trim()));
                case "Win32_Processor":
                    return new ManagementObjectCollection(Processor());
                case "Win32_PhysicalMemory":
                    return new ManagementObjectCollection(new ManagementObject("Capacity", MemInfo("MemTotal") * 1024));
                case "Win32_OperatingSystem":
                    return new ManagementObjectCollection(new ManagementObject("FreePhysicalMemory", MemInfo("MemAvailable")));
                case "Win32_LogicalDisk":
                    return new ManagementObjectCollection(LogicalDisks());
                default:
                    throw new NotSupportedException("System.Management stand-in: no class " + _ClassName);
            }
        }

        public void Dispose() { }

        #region Machine facts
        private static string ReadFile(string path)
        {
            try
            {
                string text = File.ReadAllText(path);
                return text.Trim() == "" ? null : text;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A value of /proc/meminfo, in KB.
        /// </summary>
        private static ulong MemInfo(string name)
        {
            string line = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith(name + ":"));
            return ulong.Parse(line.Substring(name.Length + 1).Trim().Split(' ')[0]);
        }

        private static ManagementObject Processor()
        {
            Dictionary<string, string> cpu = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != ""))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    cpu[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            // The machine's architecture as the kernel names it (uname -m).
            string machine = ReadFile("/proc/sys/kernel/arch").Trim();
            string name, caption;
            int id;
            if (cpu.ContainsKey("CPU implementer"))
            {
                // Arm: the fields of the Main ID Register, as /proc/cpuinfo gives them.
                int implementer = Convert.ToInt32(cpu["CPU implementer"], 16), architecture = int.Parse(cpu["CPU architecture"]),
                    variant = Convert.ToInt32(cpu["CPU variant"], 16), part = Convert.ToInt32(cpu["CPU part"], 16), revision = int.Parse(cpu["CPU revision"]);
                name = string.Format("ARMv{0} Processor {1:X2}:{2:X3} r{3}p{4}", architecture, implementer, part, variant, revision);
                caption = string.Format("{0} Implementer {1:X2} Architecture {2} Variant {3} Part {4:X3} Revision {5}", machine, implementer, architecture, variant, part, revision);
                id = implementer << 24 | variant << 20 | architecture << 16 | part << 4 | revision;
            }
            else
            {
                int family = int.Parse(cpu["cpu family"]), model = int.Parse(cpu["model"]), stepping = int.Parse(cpu["stepping"]);
                name = cpu["model name"];
                caption = string.Format("{0} Family {1} Model {2} Stepping {3}", machine, family, model, stepping);
                // The CPUID signature, as WMI's ProcessorId carries it.
                id = stepping | (model & 0xF) << 4 | Math.Min(family, 0xF) << 8 | (model >> 4) << 16 | Math.Max(family - 0xF, 0) << 20;
            }

            return new ManagementObject(
                "Name", name,
                "Caption", caption,
                "ProcessorId", id.ToString("X8"),
                "LoadPercentage", LoadPercentage());
        }

        /// <summary>
        /// The share of the processors' time that was busy over a short sample of /proc/stat.
        /// </summary>
        private static ushort LoadPercentage()
        {
            long[] before = CpuTimes();
            Thread.Sleep(200);
            long[] after = CpuTimes();
            long total = after.Sum() - before.Sum();
            // idle and iowait are the fourth and fifth fields.
            long idle = after[3] + after[4] - before[3] - before[4];
            return (ushort)(total <= 0 ? 0 : 100 * (total - idle) / total);
        }

        private static long[] CpuTimes()
        {
            return File.ReadAllLines("/proc/stat")[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
        }

        /// <summary>
        /// The mounted volumes with a size, deepest mount point first, so that a path's own volume is
        /// the first whose DeviceID starts it. VolumeSerialNumber is the volume's device number.
        /// </summary>
        private static IEnumerable<ManagementObject> LogicalDisks()
        {
            List<ManagementObject> disks = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines("/proc/self/mountinfo"))
            {
                string[] fields = line.Split(' ');
                string[] device = fields[2].Split(':');
                string mountPoint = fields[4].Replace("\\040", " ");
                try
                {
                    DriveInfo drive = new DriveInfo(mountPoint);
                    if (drive.TotalSize > 0)
                        disks.Add(new ManagementObject(
                            "DeviceID", mountPoint,
                            "Size", (ulong)drive.TotalSize,
                            "FreeSpace", (ulong)drive.TotalFreeSpace,
                            "VolumeSerialNumber", (uint.Parse(device[0]) << 16 | uint.Parse(device[1])).ToString("X8")));
                }
                catch
                {
                }
            }
            return disks.OrderByDescending(disk => ((string)disk["DeviceID"]).Length);
        }
        #endregion
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> _Objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            _Objects = objects.ToList();
        }

        internal ManagementObjectCollection(ManagementObject obj) : this(new[] { obj }) { }

        public IEnumerator GetEnumerator()
        {
            return _Objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private Dictionary<string, object> _Properties = new Dictionary<string, object>();

        /// <summary>
        /// Takes the properties as name, value, name, value...
        /// </summary>
        internal ManagementObject(params object[] properties)
        {
            for (int i = 0; i < properties.Length; i += 2)
                _Properties[(string)properties[i]] = properties[i + 1];
        }

        public object this[string propertyName]
        {
            get { return _Properties[propertyName]; }
        }

        public void Dispose() { }
    }
}

// Stand-in for System.Management (WMI) under Mono, whose own ManagementClass throws
// NotImplementedException. Only what clDIO.Check_ProductName calls is here:
// Win32_ComputerSystem gives one instance whose Manufacturer is this machine's own,
// read from the OS (empty where the machine does not expose one).
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            internal set { properties[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal readonly List<ManagementObject> items = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementClass : IDisposable
    {
        private const string SysVendorPath = "/sys/class/dmi/id/sys_vendor";
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection collection = new ManagementObjectCollection();
            if (className == "Win32_ComputerSystem")
            {
                ManagementObject computerSystem = new ManagementObject();
                computerSystem["Manufacturer"] = File.Exists(SysVendorPath) ? File.ReadAllText(SysVendorPath).Trim() : string.Empty;
                collection.items.Add(computerSystem);
            }
            return collection;
        }

        public void Dispose()
        {
        }
    }
}

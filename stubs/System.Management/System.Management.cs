// Stand-in for the framework's System.Management (WMI), used off Windows: Mono's own throws
// NotImplementedException and NuGet's works on Windows only. It answers only the Win32_Printer
// query of RequestPrinters, from the machine's CUPS destinations through libcups. Its objects
// hold nothing to release, so their Dispose does nothing.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementScope
    {
        private readonly string path;

        public ManagementScope(string path)
        {
            this.path = path;
        }

        // Only this machine is answered: a path \\SERVER\NAMESPACE must name it as ".".
        public void Connect()
        {
            if (path.StartsWith(@"\\") && !path.StartsWith(@"\\.\"))
                throw new COMException("The RPC server is unavailable: " + path);
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// A property name that was not filled throws KeyNotFoundException from the dictionary
        /// here, where System.Management throws ManagementException.
        /// </summary>
        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string PrinterStateStopped = "5";
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(query.QueryString.Trim(), "SELECT * FROM Win32_Printer", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only SELECT * FROM Win32_Printer is answered here: " + query.QueryString);

            List<ManagementObject> printers = new List<ManagementObject>();
            IntPtr dests;
            int count = cupsGetDests(out dests);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    CupsDest dest = (CupsDest)Marshal.PtrToStructure(dests + i * Marshal.SizeOf(typeof(CupsDest)), typeof(CupsDest));
                    // Only these three properties are filled, unlike WMI's Win32_Printer with many
                    // more; PortName is the CUPS device URI, and WorkOffline is true only for a
                    // stopped printer-state.
                    printers.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "Name", dest.Name },
                        { "PortName", GetOption(dest, "device-uri") ?? "" },
                        { "WorkOffline", GetOption(dest, "printer-state") == PrinterStateStopped }
                    }));
                }
            }
            finally
            {
                cupsFreeDests(count, dests);
            }
            return new ManagementObjectCollection(printers);
        }

        public void Dispose()
        {
        }

        private static string GetOption(CupsDest dest, string name)
        {
            return Marshal.PtrToStringAnsi(cupsGetOption(name, dest.NumOptions, dest.Options));
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CupsDest
        {
            public string Name;
            public string Instance;
            public int IsDefault;
            public int NumOptions;
            public IntPtr Options;
        }

        [DllImport("libcups.so.2")]
        private static extern int cupsGetDests(out IntPtr dests);

        [DllImport("libcups.so.2")]
        private static extern IntPtr cupsGetOption(string name, int numOptions, IntPtr options);

        [DllImport("libcups.so.2")]
        private static extern void cupsFreeDests(int numDests, IntPtr dests);
    }
}

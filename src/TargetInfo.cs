/*
 * Describes a target device as plain data: screen size, identifying strings, an Android version
 * record and several address records, with no logic.
 */
namespace ValdeTec
{
    public class TargetInfo
    {
        /// <summary>
        /// width and height are the only integer properties; everything else, ports and addresses
        /// included, is a string.
        /// </summary>
        public int width { get; set; }
        public int height { get; set; }
        public string onlyMark { get; set; }
        public string mac { get; set; }
        public string name { get; set; }
        public string sn { get; set; }
        public AndroidVersion androidVersion { get; set; }
        public string currentVersion { get; set; }

        public string message { get; set; }

        /// <summary>
        /// isLAN, softRoute and ipV6 share the IsLAN type, so each carries the same four fields.
        /// </summary>
        public IsLAN isLAN { get; set; }

        public IsLAN softRoute { get; set; }
        public IsLAN ipV6 { get; set; }
        public Punch punch { get; set; }
        public Upnp upnp { get; set; }
    }

    public class AndroidVersion
    {
        public string versionNo { get; set; }
        public string updateLog { get; set; }
        public string download { get; set; }
    }

    public class IsLAN { public string Aport { get; set; } public string Alanip { get; set; } public string Dport { get; set; } public string Dlanip { get; set; } }

    /// <summary>
    /// Punch and Upnp both carry publicIp and publicPort, and Punch adds local address values on
    /// top.
    /// </summary>
    public class Punch { public string localIp { get; set; } public string localPort { get; set; } public string publicIp { get; set; } public string publicPort { get; set; } }

    public class Upnp { public string publicIp { get; set; } public string publicPort { get; set; } }
}

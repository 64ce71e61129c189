using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ValdeTec.Network;

namespace ValdeTec.Tools
{
    /// <summary>
    /// This computer's name, identity and addresses. LAN addresses are read from the network
    /// interfaces on every access, so they follow network changes. The public address and its
    /// location come only from the account API (no other service is asked), and are empty or
    /// null when it is not configured.
    /// </summary>
    public class Computer
    {
        private static readonly Lazy<Computer> lazy = new Lazy<Computer>(() => new Computer());
        public static Computer Instance => lazy.Value;

        private static string publicIp;

        private Computer()
        {
            uniCode = CreateUniCode();
        }

        public string HostName => Dns.GetHostName();

        /// <summary>
        /// Stable code of this machine: an MD5 of the OS machine id (or of the host name when
        /// there is none), in upper-case hex.
        /// </summary>
        public string uniCode { get; }

        public string LanIPV4 => GetLanAddress(AddressFamily.InterNetwork, false)?.Address.ToString() ?? "";

        public string LanIPV6 => GetLanAddress(AddressFamily.InterNetworkV6, false)?.Address.ToString() ?? "";

        /// <summary>
        /// The temporary (privacy) IPv6 address, when the system has one.
        /// </summary>
        public string LanIPV6Temp => GetLanAddress(AddressFamily.InterNetworkV6, true)?.Address.ToString() ?? "";

        /// <summary>
        /// Subnet mask of the LAN IPv4 address, e.g. 255.255.255.0.
        /// </summary>
        public string IPSubnet => GetLanAddress(AddressFamily.InterNetwork, false)?.IPv4Mask?.ToString() ?? "";

        /// <summary>
        /// The LAN IPv4 network in CIDR form, e.g. 192.168.1.0/24.
        /// </summary>
        public string LanIPV4Block
        {
            get
            {
                var info = GetLanAddress(AddressFamily.InterNetwork, false);
                if (info == null || info.IPv4Mask == null)
                {
                    return "";
                }
                byte[] ip = info.Address.GetAddressBytes();
                byte[] mask = info.IPv4Mask.GetAddressBytes();
                for (int i = 0; i < ip.Length; i++)
                {
                    ip[i] &= mask[i];
                }
                return new IPAddress(ip) + "/" + info.PrefixLength;
            }
        }

        public static string GetLocalIp()
        {
            return Instance.LanIPV4;
        }

        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static void setPublicIp(string ip)
        {
            publicIp = ip;
        }

        /// <summary>
        /// The public address as the account server sees it: the one it last reported, else
        /// asked for now. Empty when unknown.
        /// </summary>
        public static async Task<string> GetPublishIp()
        {
            if (!string.IsNullOrEmpty(publicIp))
            {
                return publicIp;
            }
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("base.public_ip", MApiHttpClient.CreateDeviceMapField());
            Dictionary<string, string> data = response.Data;
            if (response.Code == UIResponseCode.Success && data.TryGetValue("ip", out string ip) && !string.IsNullOrEmpty(ip))
            {
                publicIp = ip;
                return ip;
            }
            return "";
        }

        /// <summary>
        /// Location of an address from the account server; null when it cannot say.
        /// </summary>
        public static async Task<AddressModel> GetAddress(string ip, bool isHome)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("ip", ip ?? "");
            mapfield.Add("isHome", isHome ? "1" : "0");
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("base.ip_address", mapfield);
            if (response.Code != UIResponseCode.Success)
            {
                return null;
            }
            Dictionary<string, string> data = response.Data;
            return new AddressModel
            {
                city = data.GetValueOrDefault("city"),
                country = data.GetValueOrDefault("country"),
                region = data.GetValueOrDefault("region")
            };
        }

        public class AddressModel
        {
            public string city { get; set; }
            public string country { get; set; }
            public string region { get; set; }
        }

        /// <summary>
        /// The first matching unicast address of the interfaces that are up, interfaces with a
        /// gateway first. Link-local IPv6 addresses are skipped.
        /// </summary>
        private static UnicastIPAddressInformation GetLanAddress(AddressFamily family, bool temporary)
        {
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.OperationalStatus == OperationalStatus.Up
                        && x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .OrderByDescending(x => x.GetIPProperties().GatewayAddresses.Count > 0);
                foreach (var networkInterface in interfaces)
                {
                    foreach (var info in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily != family || info.Address.IsIPv6LinkLocal)
                        {
                            continue;
                        }
                        if (family == AddressFamily.InterNetworkV6 && IsTemporary(info) != temporary)
                        {
                            continue;
                        }
                        return info;
                    }
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            return null;
        }

        private static bool IsTemporary(UnicastIPAddressInformation info)
        {
            try
            {
                return info.SuffixOrigin == SuffixOrigin.Random;
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
        }

        private static string CreateUniCode()
        {
            string id = null;
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                    id = key?.GetValue("MachineGuid") as string;
                }
                else if (File.Exists("/etc/machine-id"))
                {
                    id = File.ReadAllText("/etc/machine-id").Trim();
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            if (string.IsNullOrEmpty(id))
            {
                id = Dns.GetHostName();
            }
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(id)));
        }
    }
}

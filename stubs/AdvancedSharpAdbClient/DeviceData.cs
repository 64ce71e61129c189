// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// one device line of the adb server's device lists.
namespace AdvancedSharpAdbClient
{
    public enum DeviceState
    {
        Offline,
        Online,
        Unauthorized,
        Unknown
    }

    public class DeviceData
    {
        public string Serial { get; set; } = string.Empty;
        public DeviceState State { get; set; }
        public string Model { get; set; } = string.Empty;
        public string Product { get; set; } = string.Empty;
        /// <summary>The device name (the "device:" field of a long listing).</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>The adb server port the device was listed by.</summary>
        public int ADBServicePort { get; set; }

        /// <summary>
        /// Parses a line such as "serial  device product:p model:m device:d transport_id:1"
        /// or "serial\tunauthorized".
        /// </summary>
        private static DeviceData CreateFromAdbData(string data)
        {
            string[] parts = data.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var device = new DeviceData { Serial = parts[0] };
            string state = parts.Length > 1 ? parts[1] : string.Empty;
            if (state == "device")
            {
                device.State = DeviceState.Online;
            }
            else
            {
                device.State = Enum.TryParse(state, true, out DeviceState parsed) ? parsed : DeviceState.Unknown;
            }
            foreach (string part in parts.Skip(2))
            {
                int colon = part.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string value = part.Substring(colon + 1);
                switch (part.Substring(0, colon))
                {
                    case "product": device.Product = value; break;
                    case "model": device.Model = value; break;
                    case "device": device.Name = value; break;
                }
            }
            return device;
        }

        /// <summary>Parses a whole device list, one device per line.</summary>
        internal static List<DeviceData> ParseList(string list, int port)
        {
            return list.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line =>
                {
                    DeviceData device = CreateFromAdbData(line);
                    device.ADBServicePort = port;
                    return device;
                }).ToList();
        }
    }
}

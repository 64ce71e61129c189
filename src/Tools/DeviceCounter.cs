namespace ValdeTec.Tools
{
    /// <summary>
    /// adb server 重启后，把上次离线的 OTG（网络 adb）设备加回新端口的 adb server
    /// </summary>
    public static class DeviceCounterOTG
    {
        /// <summary>
        /// host:port 形式的序列号重新 adb connect；USB 序列号没有端口，由 adb server 自己发现
        /// </summary>
        public static void AddToDevices(string serial, int adbServerPort)
        {
            if (string.IsNullOrEmpty(serial))
            {
                return;
            }
            int colon = serial.LastIndexOf(':');
            if (colon > 0 && int.TryParse(serial.Substring(colon + 1), out _))
            {
                ADBFactory.ConnectDevice(serial, adbServerPort);
            }
        }
    }

    /// <summary>
    /// adb server 重启后，把上次离线的云手机加回新端口的 adb server
    /// </summary>
    public static class DeviceCounterCloud
    {
        public static void AddToDevices(string serial, int adbServerPort)
        {
            DeviceCounterOTG.AddToDevices(serial, adbServerPort);
        }
    }
}

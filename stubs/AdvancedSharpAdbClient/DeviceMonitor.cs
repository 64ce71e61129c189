// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// follows the adb server's device list through host:track-devices-l on one long-lived socket.
namespace AdvancedSharpAdbClient
{
    public class DeviceMonitor
    {
        private readonly AdbSocket socket;
        private volatile List<DeviceData> devices = new List<DeviceData>();

        /// <summary>The latest device list the server sent.</summary>
        public IEnumerable<DeviceData> Devices => devices;

        public bool IsRunning { get; private set; }

        /// <summary>The error that ended the monitor loop, or null while it runs.</summary>
        public Exception Ex { get; private set; }

        public DeviceMonitor(AdbSocket socket)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Sends the tracking request and reads the first list before returning, so a server that
        /// refuses fails here; later lists are read on a background task.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            socket.SendAdbRequest("host:track-devices-l");
            socket.ReadAdbResponse();
            devices = DeviceData.ParseList(socket.ReadString(), socket.Port);
            Ex = null;
            IsRunning = true;
            Task.Factory.StartNew(DeviceLoop, TaskCreationOptions.LongRunning);
        }

        private void DeviceLoop()
        {
            try
            {
                while (true)
                {
                    devices = DeviceData.ParseList(socket.ReadString(), socket.Port);
                }
            }
            catch (Exception e)
            {
                Ex = e;
                IsRunning = false;
                socket.Dispose();
            }
        }
    }
}

// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// one TCP connection to an adb server speaking the adb host protocol (4-hex-digit length
// prefix, OKAY/FAIL replies).
using System.Net.Sockets;
using System.Text;
using AdvancedSharpAdbClient.Exceptions;

namespace AdvancedSharpAdbClient
{
    public class AdbSocket : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        /// <summary>The adb server port this socket is connected to.</summary>
        public int Port { get; }

        public AdbSocket(string host, int port)
        {
            Port = port;
            client = new TcpClient();
            client.Connect(host, port);
            stream = client.GetStream();
        }

        public void SendAdbRequest(string request)
        {
            byte[] data = Encoding.UTF8.GetBytes(request);
            stream.Write(Encoding.ASCII.GetBytes(data.Length.ToString("X4")));
            stream.Write(data);
        }

        /// <summary>Reads OKAY or FAIL; a FAIL carries a message and is thrown as an AdbException.</summary>
        public void ReadAdbResponse()
        {
            string status = Encoding.ASCII.GetString(ReadBytes(4));
            if (status == "OKAY")
            {
                return;
            }
            if (status == "FAIL")
            {
                throw new AdbException(ReadString());
            }
            throw new AdbException($"Unexpected reply '{status}' from the adb server");
        }

        /// <summary>Reads one length-prefixed string.</summary>
        public string ReadString()
        {
            int length = Convert.ToInt32(Encoding.ASCII.GetString(ReadBytes(4)), 16);
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}

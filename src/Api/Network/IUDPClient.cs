using Google.Protobuf;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;

namespace ValdeTec.Api.Network
{
    /// <summary>
    /// A peer link that carries CMD-framed protobuf messages. UDPFactory picks the implementation:
    /// UDPClient (native SDK) or KCPClient (reliable, when UILogin.IsKCP).
    /// </summary>
    public interface IUDPClient
    {
        /// <summary>
        /// Sets the link up and blocks until it is connected (true), failed or stopped (false).
        /// </summary>
        bool Connect(bool isp2p, bool isConnect, bool _isLan, string serviceip, string tsServerIP,
                     int port, int tsport, string stdSelfID, string stdTargetfID, string stdToken = "", string stdTimeStr = "", bool _isV6 = false, bool _isUpnp = false);
        void Write(CMD cmd, IMessage message);
        void WriteNow(CMD cmd, IMessage message);
        void Stop();
        bool GetIsRun();
        Status State { get; set; }
        int Regp2pTimeOut { get; set; }
        bool isTurn { get; set; }
        BackWebSocket.HoleType sucessholetypt { get; set; }
        Action OnBroken { get; set; }
        Action<MessageBuffer> OnRecieveHandle { get; set; }
    }
}

using System.Net;
using System.Net.Sockets;
using ValdeTec.Delegate;
using ValdeTec.Tcp.TcpConfiguration;

namespace ValdeTec.Tcp.Client
{
    /// <summary>
    /// Makes outgoing connections; each gets a pooled session that reads packets at once.
    /// </summary>
    public class TcpSocketSaeaClientAgent : TcpSocketSaeaEngineBased
    {
        public TcpSocketSaeaClientAgent(TcpSocketSaeaSessionType saeaSessionType, TcpSocketSaeaClientConfiguration configuration,
            NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
            : base(saeaSessionType, configuration, completetionNotify)
        {
        }

        public async Task<TcpSocketSaeaSession> ConnectToServer(IPEndPoint ipEndPoint)
        {
            var socket = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                await socket.ConnectAsync(ipEndPoint);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            var session = SessionPool.Take();
            session.Attach(socket);
            CompletetionNotify?.Invoke(TcpSocketCompletionNotify.OnConnected, session);
            session.StartProcess();
            return session;
        }
    }
}

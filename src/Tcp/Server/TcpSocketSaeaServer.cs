/*
 * Listens on a TCP endpoint and hands each accepted socket to a session taken from the engine's
 * pool, which is announced as connected and then started on its one-byte first receive. Listen
 * binds synchronously and starts AcceptLoop without awaiting it. The loop runs until Shutdown sets
 * the stop flag and disposes the listener, which makes the pending accept fail and the loop end.
 */
using System.Net;
using System.Net.Sockets;
using ValdeTec.Delegate;
using ValdeTec.Tcp.TcpConfiguration;
using ValdeTec.Tools;

namespace ValdeTec.Tcp.Server
{
    /// <summary>
    /// Accepts connections and gives each a pooled session, which first reads one byte, then the
    /// 76-byte hello, then packets.
    /// </summary>
    public class TcpSocketSaeaServer : TcpSocketSaeaEngineBased
    {
        private readonly TcpSocketSaeaServerConfiguration _configuration;
        private Socket _listener;
        /// <summary>
        /// Volatile so the accept loop, resuming on thread-pool continuations, sees the flag that
        /// Shutdown sets from another thread.
        /// </summary>
        private volatile bool _isStop;

        public TcpSocketSaeaServer(TcpSocketSaeaSessionType saeaSessionType, TcpSocketSaeaServerConfiguration configuration,
            NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
            : base(saeaSessionType, configuration, completetionNotify)
        {
            _configuration = configuration;
        }

        /// <summary>The bound endpoint, set by Listen.</summary>
        public IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>
        /// Binds and starts accepting; throws when the endpoint cannot be bound.
        /// </summary>
        public void Listen(IPEndPoint ipEndPoint)
        {
            var listener = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(ipEndPoint);
                listener.Listen(_configuration.PendingConnectionBacklog);
            }
            catch
            {
                // A failed bind or listen leaves no open socket behind, and the exception still
                // reaches the caller.
                listener.Dispose();
                throw;
            }
            _listener = listener;
            // Read back from the socket so that a requested port of 0 yields the port the system
            // picked.
            LocalEndPoint = (IPEndPoint)listener.LocalEndPoint;
            _ = AcceptLoop(listener);
        }

        private async Task AcceptLoop(Socket listener)
        {
            while (!_isStop)
            {
                Socket socket;
                try
                {
                    socket = await listener.AcceptAsync();
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException ex)
                {
                    // After Shutdown, a SocketException comes from the listener closing, so it
                    // ends the loop instead of being logged.
                    if (_isStop)
                        break;
                    FlashLogger.Error($"accept {ex.Message}");
                    // Other accept errors are logged and accepting goes on.
                    continue;
                }
                try
                {
                    var session = SessionPool.Take();
                    session.Attach(socket);
                    // OnConnected fires before the first receive starts, so the handler sees the
                    // session before any OnFirstConnected for it.
                    CompletetionNotify?.Invoke(TcpSocketCompletionNotify.OnConnected, session);
                    session.TwoProcess();
                }
                catch (Exception ex)
                {
                    FlashLogger.Error($"accept session {ex.Message}");
                    // If attaching or starting the session throws, the accepted socket is closed
                    // and the loop keeps accepting.
                    socket.Dispose();
                }
            }
        }

        /// <summary>
        /// Stops accepting. Sessions already connected stay until they close.
        /// </summary>
        public void Shutdown()
        {
            // Set before disposing, so the accept failure that the dispose causes is read as a
            // stop.
            _isStop = true;
            try
            {
                _listener?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}

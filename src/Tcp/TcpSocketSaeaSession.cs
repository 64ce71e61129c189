using System.Net.Sockets;
using ValdeTec.Delegate;
using ValdeTec.Tcp.Pooling;
using ValdeTec.Tcp.TcpConfiguration;

namespace ValdeTec.Tcp
{
    /// <summary>
    /// One TCP connection of an agent. The receive steps, sending and closing are the session
    /// kind's (TcpSocketSaeaFullBased); this holds the state they share.
    /// </summary>
    public abstract class TcpSocketSaeaSession
    {
        protected TcpSocketSaeaSession(NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> notifyEventHandler,
            TcpSocketConfigurationBase configuration, SaeaAwaiterPool handlerSaeaPool, SessionPool sessionPool, TcpSocketSaeaEngineBased agent)
        {
            NotifyEventHandler = notifyEventHandler;
            Configuration = configuration;
            HandlerSaeaPool = handlerSaeaPool;
            SessionPools = sessionPool;
        }

        public TcpSocketConnectionState State { get; protected set; } = TcpSocketConnectionState.None;
        public Socket Socket { get; protected set; }
        public DateTime StartTime { get; protected set; }
        /// <summary>Free slots for the application's own data about this connection.</summary>
        public object[] AppTokens { get; set; }
        /// <summary>When true, receive errors close the session without notifying.</summary>
        public bool IsIgnoreErr { get; set; }
        public TcpSocketConfigurationBase Configuration { get; }

        /// <summary>From the 76-byte hello.</summary>
        public string DeviceName { get; protected set; }
        public int CodeId { get; protected set; }
        public int Width { get; protected set; }
        public int Height { get; protected set; }

        /// <summary>The body of the last whole packet received.</summary>
        public byte[] CompletedBuffer { get; protected set; }
        public int ReceiveBytesTransferred { get; protected set; }
        public int SendTransferredBytes { get; protected set; }

        protected NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> NotifyEventHandler { get; }
        protected SaeaAwaiterPool HandlerSaeaPool { get; }
        protected SessionPool SessionPools { get; }

        /// <summary>1 while the session sits in its pool.</summary>
        internal int InPool;

        internal abstract void Attach(Socket socket);
        internal abstract void Detach();
        /// <summary>Receive loop of length-framed packets.</summary>
        internal abstract void StartProcess();
        /// <summary>Receive of the first single byte.</summary>
        internal abstract void TwoProcess();
        /// <summary>Receive of the 76-byte hello.</summary>
        internal abstract void FirstProcess();
        public abstract void SendAsync(byte[] data);
        public abstract void SendAsync(byte[] data, int offset, int lenght);
        public abstract void Close(bool notify);
    }
}

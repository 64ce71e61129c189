using ValdeTec.Delegate;
using ValdeTec.Tcp.Pooling;
using ValdeTec.Tcp.Session;
using ValdeTec.Tcp.TcpConfiguration;

namespace ValdeTec.Tcp
{
    /// <summary>
    /// What server and client agents share: the options, the completion callback, and the pools
    /// of awaiters and sessions.
    /// </summary>
    public abstract class TcpSocketSaeaEngineBased
    {
        protected TcpSocketSaeaEngineBased(TcpSocketSaeaSessionType saeaSessionType, TcpSocketConfigurationBase configuration,
            NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            CompletetionNotify = completetionNotify;
            HandlerSaeaPool = new SaeaAwaiterPool();
            // TcpSocketSaeaFullBased is the session of both kinds.
            SessionPool = new SessionPool(() => new TcpSocketSaeaFullBased(Configuration, HandlerSaeaPool, SessionPool, CompletetionNotify, this));
        }

        public TcpSocketConfigurationBase Configuration { get; }
        protected NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> CompletetionNotify { get; }
        protected SaeaAwaiterPool HandlerSaeaPool { get; }
        protected SessionPool SessionPool { get; }
    }
}

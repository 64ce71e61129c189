/*
 * Holds the socket settings that a session applies to each socket it attaches. The constructor
 * defaults are a 20 KB receive buffer, an 8 KB send buffer, zero (unlimited) timeouts, Nagle
 * disabled and address reuse on.
 */
using System;

namespace ValdeTec.Tcp.TcpConfiguration
{
    public class TcpSocketConfigurationBase : ITcpSocketSaeaConfiguration
    {
        public TcpSocketConfigurationBase()
        {
            ReceiveBufferSize = 1024 * 20;
            SendBufferSize = 1024 * 8;
            ReceiveTimeout = TimeSpan.Zero;
            SendTimeout = TimeSpan.Zero;
            NoDelay = true;
            ReuseAddress = true;
        }

        public bool IsNewServerStart { get; set; }
        public int ReceiveBufferSize { get; set; }
        public int SendBufferSize { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public bool NoDelay { get; set; }
        public bool ReuseAddress { get; set; }
    }
}

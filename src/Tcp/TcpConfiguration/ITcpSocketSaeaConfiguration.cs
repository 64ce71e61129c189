namespace ValdeTec.Tcp.TcpConfiguration
{
    /// <summary>
    /// Socket options applied to each session's socket.
    /// </summary>
    public interface ITcpSocketSaeaConfiguration
    {
        bool IsNewServerStart { get; set; }
        int ReceiveBufferSize { get; set; }
        int SendBufferSize { get; set; }
        TimeSpan ReceiveTimeout { get; set; }
        TimeSpan SendTimeout { get; set; }
        bool NoDelay { get; set; }
        bool ReuseAddress { get; set; }
    }
}

namespace ValdeTec.Tcp.TcpConfiguration
{
    /// <summary>
    /// Socket options applied to each session's socket (TcpSocketConfigurationBase; nothing is
    /// read through the interface).
    /// </summary>
    public interface ITcpSocketSaeaConfiguration
    {
    }
}

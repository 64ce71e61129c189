namespace ValdeTec.Tcp
{
    /// <summary>
    /// The session kind an agent creates: TcpSocketSaeaFullBased, the one session of this engine:
    /// one byte, a 76-byte hello, then [int32 big-endian length][body] packets.
    /// </summary>
    public enum TcpSocketSaeaSessionType
    {
        Packet = 0
    }

    public enum TcpSocketCompletionNotify
    {
        /// <summary>A connection was accepted (server) or made (client).</summary>
        OnConnected,
        /// <summary>The first byte arrived.</summary>
        OnFirstConnected,
        /// <summary>The 76-byte hello arrived: DeviceName, CodeId, Width and Height are set.</summary>
        OnBeginConnected,
        /// <summary>A whole packet is in CompletedBuffer.</summary>
        OnDataReceived,
        /// <summary>The connection ended before the first byte.</summary>
        FirstConnectFail,
        OnClosed
    }

    public enum TcpSocketConnectionState
    {
        None,
        Connected,
        Closed
    }
}

namespace ValdeTec.Network
{
    /// <summary>
    /// State of a peer link (IUDPClient.State).
    /// </summary>
    public enum Status
    {
        /// <summary>registering / setting up</summary>
        reging = 0,
        /// <summary>waiting for the peer</summary>
        wait,
        connectfail,
        success,
        stop
    }
}

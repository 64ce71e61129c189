namespace ValdeTec.Delegate
{
    /// <summary>
    /// Completion callback of the TCP engine: what happened, and to which session.
    /// </summary>
    public delegate void NotifyEventHandler<in TNotify, in TSession>(TNotify notify, TSession session);
}

/*
 * Defines message carriers and Disruptor consumers that forward each MessageBuffer to an assigned
 * delegate. ProtocolDecoder and ProtocolDecoderScreencap implement IEventHandler, so each handler
 * sees every event published to its ring. ProtocolDecoderLoopHandler implements IWorkHandler, so
 * in a worker pool each event goes to exactly one worker. Each delegate field must be set before
 * events arrive, because OnEvent invokes it without a null check.
 */
using Disruptor;

namespace ValdeTec.Network.UDPSDK;

/// <summary>
/// 解码与处理分离
/// </summary>
public class MessageBuffer
{
    public CMD CMD { get; set; }
    public byte[] Buffer { get; set; }
    public long Sort { get; set; }
    public string DeviceId { get; set; }
    public long PresentationTimeUs { get; set; }
}
public class MessageBufferLoop
{
    public CMD CMD { get; set; }
    public byte[] Buffer { get; set; }
    public string ShareId { get; set; }
}

//消费者
public class ProtocolDecoder : IEventHandler<MessageBuffer>
{
    public Action<MessageBuffer> OnRecieveHandle;

    public void OnEvent(MessageBuffer msgBuf, long sequence, bool endOfBatch)
    {
        // sequence and endOfBatch are ignored; only the buffer reaches the delegate.
        OnRecieveHandle.Invoke(msgBuf);
    }
}

//消费者
public class ProtocolDecoderScreencap : IEventHandler<MessageBuffer>
{
    public Action<MessageBuffer> OnRecieveScreencapHandle;

    public void OnEvent(MessageBuffer msgBuf, long sequence, bool endOfBatch)
    {
        OnRecieveScreencapHandle.Invoke(msgBuf);
    }
}

//消费者
public class ProtocolDecoderLoopHandler : IWorkHandler<MessageBuffer>
{
    public Action<MessageBuffer> OnRecieveScreencapLoopHandle;

    /// <summary>
    /// The work-handler signature has no sequence or batch flag, because the pool hands each event
    /// to just one handler.
    /// </summary>
    public void OnEvent(MessageBuffer msgBuf)
    {
        OnRecieveScreencapLoopHandle.Invoke(msgBuf);
    }
}

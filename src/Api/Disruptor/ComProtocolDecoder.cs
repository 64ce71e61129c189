/*
 * Disruptor handler that ignores each event's contents and only invokes OnRecieveHandle, so every
 * published event is a wake-up call.
 */
using Disruptor;
using System;
using System.Collections.Concurrent;
using ValdeTec.Network.UDPSDK;
namespace ValdeTec.Api.Disruptor
{
    public class ComProtocolDecoder : IEventHandler<RecieveScreencapMessage>
    {
        public Action OnRecieveHandle;
        public void OnEvent(RecieveScreencapMessage msgBuf, long sequence, bool endOfBatch)
        {
            OnRecieveHandle();
        }
    }
}

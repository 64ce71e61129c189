/*
 * Worker for ShareDisruptorLoopClient's pool; for each MessageBufferLoop event it looks the
 * event's ShareId up in ShareService.ShareServiceDic.
 */
using Disruptor;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using Timer = System.Threading.Timer;

namespace ValdeTec.Disruptor.Sharp
{
    public class ShareDisruptorLoopHandler : IWorkHandler<MessageBufferLoop>
    {
        public async void OnEvent(MessageBufferLoop msgBuf)
        {
            ShareService.ShareServiceDic.TryGetValue(msgBuf.ShareId, out ShareService currentShareService);
        }
    }
}

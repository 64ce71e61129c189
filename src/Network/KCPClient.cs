using System.Collections.Concurrent;

namespace ValdeTec.Network
{
    /// <summary>
    /// The reliable peer link chosen by UDPFactory when the backend sets isKCP. It is a UDPClient
    /// (the same link setup, framing and hand-over) that adds what a KCP link gives its callers:
    /// every frame is numbered, acknowledged and sent again until acknowledged, and frames are
    /// handed over once each and in order.
    /// Segment: [byte kind 0 = data, 1 = ack][uint32 sequence][frame: 4-byte command + protobuf].
    /// </summary>
    public class KCPClient : UDPClient
    {
        /// <summary>Resend a segment not acknowledged after this many milliseconds.</summary>
        private const int ResendMs = 300;
        /// <summary>Unacknowledged segments allowed in flight before Send waits.</summary>
        private const int Window = 256;

        private readonly object sendObj = new object();
        private Timer resendTimer;
        private uint sendSeq;
        private uint recvNext = 1;
        private readonly ConcurrentDictionary<uint, (byte[] segment, long sentAt)> unacked = new();
        private readonly SortedDictionary<uint, byte[]> reorder = new();
        private readonly SemaphoreSlim window = new SemaphoreSlim(Window, Window);

        private protected override void UDPWriteHandle(byte[] frame)
        {
            // Waits for room in the window; a link that stops meanwhile ends the wait.
            while (!window.Wait(200))
            {
                if (State == Status.stop)
                    return;
            }
            byte[] segment = new byte[5 + frame.Length];
            lock (sendObj)
            {
                uint seq = ++sendSeq;
                BitConverter.GetBytes(seq).CopyTo(segment, 1);
                frame.CopyTo(segment, 5);
                unacked[seq] = (segment, Environment.TickCount64);
                resendTimer ??= new Timer(_ => Resend(), null, ResendMs, ResendMs / 3);
            }
            base.UDPWriteHandle(segment);
        }

        private void Resend()
        {
            if (State == Status.stop)
            {
                resendTimer?.Dispose();
                unacked.Clear();
                return;
            }
            long now = Environment.TickCount64;
            foreach (var item in unacked)
            {
                // A segment acked meanwhile is not put back.
                if (now - item.Value.sentAt >= ResendMs && unacked.TryUpdate(item.Key, (item.Value.segment, now), item.Value))
                {
                    base.UDPWriteHandle(item.Value.segment);
                }
            }
        }

        private protected override void OnDatagram(byte[] data)
        {
            if (data.Length < 5)
                return;
            uint seq = BitConverter.ToUInt32(data, 1);
            if (data[0] == 1)
            {
                if (unacked.TryRemove(seq, out _))
                    window.Release();
                return;
            }
            // Every data segment is acknowledged, a repeated one too (its first ack may be lost).
            byte[] ack = new byte[5];
            ack[0] = 1;
            BitConverter.GetBytes(seq).CopyTo(ack, 1);
            base.UDPWriteHandle(ack);
            lock (reorder)
            {
                if (seq < recvNext || reorder.ContainsKey(seq))
                    return;
                reorder[seq] = data[5..];
                while (reorder.Remove(recvNext, out var frame))
                {
                    recvNext++;
                    if (frame.Length >= 4)
                        base.OnDatagram(frame);
                }
            }
        }
    }
}

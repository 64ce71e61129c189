using System.Runtime.InteropServices;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using UdpSDK;

namespace ValdeTec.Network
{
    public partial class UDPClient
    {
        /// <summary>
        /// Ends the link: native polls see isStop, a waiting Connect is released, the send queue
        /// stops and the native link is closed. Calling it again does nothing.
        /// </summary>
        public void Stop()
        {
            lock (stopobj)
            {
                if (isStop && State == Status.stop)
                    return;
                isStop = true;
                State = Status.stop;
            }
            waitHandle.Set();
            OnRegp2pTimeOuttimer?.Dispose();
            OnRegp2pTimeOuttimer = null;
            COnRegp2pTimeOuttimer?.Dispose();
            COnRegp2pTimeOuttimer = null;
            producerConsumer?.Stop();
            PausedProducerConsumer?.Stop();
            try
            {
                if (handle != IntPtr.Zero)
                {
                    if (isv6)
                        NativeMethods.UDPCloseV(handle);
                    else
                        NativeMethods.UDPClose(handle);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            // The native side is closed, so it no longer holds the callback pointers.
            if (rebuDelegateHandle.IsAllocated) rebuDelegateHandle.Free();
            if (setResultbuDelegateHandle.IsAllocated) setResultbuDelegateHandle.Free();
            if (getClientIsStopDelHandle.IsAllocated) getClientIsStopDelHandle.Free();
            if (mediaPushFrameEventDelHandle.IsAllocated) mediaPushFrameEventDelHandle.Free();
            if (tcpCongestionNotifyDelHandle.IsAllocated) tcpCongestionNotifyDelHandle.Free();
            lock (tempBuffers)
            {
                tempBuffers.Clear();
            }
        }

        /// <summary>
        /// Sends one frame (4-byte command + protobuf body) on the native link, on the calling
        /// thread. Frames written after Stop are dropped. KCPClient wraps each frame in its
        /// segment and sends that through here.
        /// </summary>
        private protected virtual void UDPWriteHandle(byte[] buf)
        {
            if (isStop || handle == IntPtr.Zero)
                return;
            try
            {
                if (isv6)
                    NativeMethods.UDPSendV(handle, buf, buf.Length);
                else
                    NativeMethods.UDPSend(handle, buf, buf.Length);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Native data callback: one whole datagram.
        /// </summary>
        private void RecieveBuffer(IntPtr pDataPtr, int len)
        {
            if (isStop || len < 4)
                return;
            byte[] data = new byte[len];
            Marshal.Copy(pDataPtr, data, 0, len);
            OnDatagram(data);
        }

        /// <summary>
        /// Hands one frame over. The first 4 bytes are the command (machine byte order, as Write
        /// builds them), the rest is the protobuf body. Frames that arrive before OnRecieveHandle
        /// is set wait in tempBuffers and are handed over, in order, with the first frame after
        /// it is set. KCPClient takes its segments apart first and hands their frames on here.
        /// </summary>
        private protected virtual void OnDatagram(byte[] data)
        {
            var msg = new MessageBuffer
            {
                CMD = (CMD)BitConverter.ToInt32(data, 0),
                Buffer = data[4..],
            };
            var handler = OnRecieveHandle;
            lock (tempBuffers)
            {
                if (handler == null)
                {
                    tempBuffers.Enqueue(msg);
                    if (tempBuffers.Count == 1)
                        _ = FlushWhenHandled();
                    return;
                }
                while (tempBuffers.Count > 0)
                {
                    Invoke(handler, tempBuffers.Dequeue());
                }
                Invoke(handler, msg);
            }
        }

        /// <summary>
        /// Hands the waiting frames over as soon as OnRecieveHandle is set, so a frame that came
        /// first does not wait for the next one.
        /// </summary>
        private async Task FlushWhenHandled()
        {
            while (!isStop && OnRecieveHandle == null)
                await Task.Delay(50);
            var handler = OnRecieveHandle;
            if (isStop || handler == null)
                return;
            lock (tempBuffers)
            {
                while (tempBuffers.Count > 0)
                {
                    Invoke(handler, tempBuffers.Dequeue());
                }
            }
        }

        private static void Invoke(Action<MessageBuffer> handler, MessageBuffer msg)
        {
            try
            {
                handler(msg);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }
    }
}

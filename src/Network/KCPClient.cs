using Google.Protobuf;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using ValdeTec.Api.Disruptor;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using UdpSDK;

namespace ValdeTec.Network
{
    /// <summary>
    /// The reliable peer link chosen by UDPFactory when the backend sets isKCP. It sets the link
    /// up on the same datagram transport as UDPClient and adds what a KCP link gives its callers:
    /// every frame is numbered, acknowledged and sent again until acknowledged, and frames are
    /// handed over once each and in order.
    /// Segment: [byte kind 0 = data, 1 = ack][uint32 sequence][frame: 4-byte command + protobuf].
    /// </summary>
    public class KCPClient : ValdeTec.Api.Network.IUDPClient
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RecieveBufferDel(IntPtr pDataPtr, int len);
        private delegate void SetUDPConnectResultDel(int rets);
        private delegate bool GetClientIsStopCall();

        /// <summary>Resend a segment not acknowledged after this many milliseconds.</summary>
        private const int ResendMs = 300;
        /// <summary>Unacknowledged segments allowed in flight before Send waits.</summary>
        private const int Window = 256;

        private RecieveBufferDel rebuDelegate;
        private SetUDPConnectResultDel setResultDelegate;
        private GetClientIsStopCall getClientIsStopDel;
        private GCHandle[] delegateHandles = Array.Empty<GCHandle>();
        private IntPtr handle;
        private bool isv6;
        private volatile bool isStop;
        private readonly object resultObj = new object();
        private readonly object sendObj = new object();
        private readonly ManualResetEventSlim waitHandle = new ManualResetEventSlim(false);
        private Timer waitTimer;
        private Timer resendTimer;
        private ProducerConsumer<byte[]> producerConsumer;
        private uint sendSeq;
        private uint recvNext = 1;
        private readonly ConcurrentDictionary<uint, (byte[] segment, long sentAt)> unacked = new();
        private readonly SortedDictionary<uint, byte[]> reorder = new();
        private readonly SemaphoreSlim window = new SemaphoreSlim(Window, Window);

        public int Regp2pTimeOut { get; set; } = 12;
        public bool isKCP { get; set; } = true;
        public bool isTurn { get; set; }
        public Status State { get; set; }
        public BackWebSocket.HoleType sucessholetypt { get; set; }
        public Action OnBroken { get; set; }
        public Action<MessageBuffer> OnRecieveHandle { get; set; }
        public Api.Model.UDPConnectModel UDPConnectPar { get; set; }

        public bool Connect(bool isp2p, bool isConnect, bool _isLan, string serviceip, string tsServerIP,
                           int port, int tsport, string stdSelfID, string stdTargetfID, string stdToken = "", string stdTimeStr = "", bool _isV6 = false, bool _isUpnp = false)
        {
            UDPConnectPar = new Api.Model.UDPConnectModel() { isConnect = isConnect, isp2p = isp2p, port = port, tsport = tsport, stdSelfID = stdSelfID, stdTargetfID = stdTargetfID, stdToken = stdToken, serviceip = serviceip, stdTimeStr = stdTimeStr, tsServerIP = tsServerIP, _isLan = _isLan, _isV6 = _isV6, isUpnp = _isUpnp };
            lock (resultObj)
            {
                try
                {
                    isv6 = _isV6;
                    isStop = false;
                    State = Status.reging;
                    waitHandle.Reset();
                    rebuDelegate = RecieveBuffer;
                    setResultDelegate = SetUDPConnectResult;
                    getClientIsStopDel = () => isStop;
                    delegateHandles = new[] { GCHandle.Alloc(rebuDelegate), GCHandle.Alloc(setResultDelegate), GCHandle.Alloc(getClientIsStopDel) };
                    IntPtr recvPtr = Marshal.GetFunctionPointerForDelegate(rebuDelegate);
                    IntPtr resultPtr = Marshal.GetFunctionPointerForDelegate(setResultDelegate);
                    IntPtr stopPtr = Marshal.GetFunctionPointerForDelegate(getClientIsStopDel);
                    IntPtr seripPtr = Marshal.StringToHGlobalAnsi(serviceip);
                    IntPtr tsPtr = Marshal.StringToHGlobalAnsi(tsServerIP);
                    try
                    {
                        if (isp2p)
                        {
                            // The same ticket strings as UDPClient, so both kinds pair on the server.
                            string tss = stdSelfID + stdTargetfID + stdTimeStr;
                            IntPtr ticketPtr = Marshal.StringToHGlobalAnsi(stdTargetfID + stdSelfID + stdTimeStr);
                            IntPtr tssPtr = Marshal.StringToHGlobalAnsi(tss);
                            IntPtr localidPtr = Marshal.StringToHGlobalAnsi(stdTimeStr + "|" + stdSelfID + "|" + stdToken);
                            int length = System.Text.Encoding.UTF8.GetBytes(tss).Length;
                            handle = isv6
                                ? NativeMethods.RegisterAndConnectP2pV(0, isConnect, seripPtr, tsPtr, port, tsport, ticketPtr, tssPtr, length, localidPtr, recvPtr, resultPtr, stopPtr, IntPtr.Zero, IntPtr.Zero)
                                : NativeMethods.RegisterAndConnectP2p(0, isConnect, seripPtr, tsPtr, port, tsport, ticketPtr, tssPtr, length, localidPtr, recvPtr, resultPtr, stopPtr, IntPtr.Zero, IntPtr.Zero);
                            Marshal.FreeHGlobal(ticketPtr);
                            Marshal.FreeHGlobal(tssPtr);
                            Marshal.FreeHGlobal(localidPtr);
                        }
                        else
                        {
                            State = Status.wait;
                            StartWaitTimer(Regp2pTimeOut * 2000);
                            handle = isv6 ? NativeMethods.UDPInitV(0, _isLan) : NativeMethods.UDPInit(0, _isLan);
                            bool created = isv6
                                ? NativeMethods.UDPCreateV(0, handle, seripPtr, port, recvPtr, resultPtr, stopPtr, IntPtr.Zero, IntPtr.Zero)
                                : NativeMethods.UDPCreate(0, handle, seripPtr, port, recvPtr, resultPtr, stopPtr, IntPtr.Zero, IntPtr.Zero);
                            if (!created)
                            {
                                State = Status.connectfail;
                                return false;
                            }
                            if (isConnect)
                            {
                                string target = tsServerIP;
                                Task.Run(() =>
                                {
                                    IntPtr targetPtr = Marshal.StringToHGlobalAnsi(target);
                                    try
                                    {
                                        if (isv6)
                                            NativeMethods.UDPConnectV(0, handle, targetPtr, tsport);
                                        else
                                            NativeMethods.UDPConnect(0, handle, targetPtr, tsport);
                                    }
                                    finally
                                    {
                                        Marshal.FreeHGlobal(targetPtr);
                                    }
                                });
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(seripPtr);
                        Marshal.FreeHGlobal(tsPtr);
                    }
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                    State = Status.connectfail;
                    return false;
                }
            }
            if (State != Status.success && State != Status.connectfail && !isStop)
                waitHandle.Wait();
            if (isStop)
                return false;
            if (State == Status.success)
            {
                resendTimer = new Timer(_ => Resend(), null, ResendMs, ResendMs / 3);
                return true;
            }
            return false;
        }

        private void StartWaitTimer(int ms)
        {
            waitTimer?.Dispose();
            waitTimer = new Timer(_ =>
            {
                if (State == Status.wait || State == Status.reging)
                {
                    State = Status.connectfail;
                    waitHandle.Set();
                }
            }, null, ms, -1);
        }

        /// <summary>
        /// Native result: 1 connected, 2 broken, 3 failed, 4 waiting (60 s more).
        /// </summary>
        private void SetUDPConnectResult(int rets)
        {
            if (isStop)
                return;
            lock (resultObj)
            {
                if (isStop)
                    return;
                switch (rets)
                {
                    case 1:
                        State = Status.success;
                        waitHandle.Set();
                        break;
                    case 2:
                        State = Status.stop;
                        waitHandle.Set();
                        var onBroken = OnBroken;
                        if (onBroken == null)
                            Task.Run(Stop);
                        else
                            Task.Run(onBroken);
                        break;
                    case 3:
                        State = Status.connectfail;
                        waitHandle.Set();
                        break;
                    case 4:
                        State = Status.wait;
                        StartWaitTimer(60000);
                        break;
                }
            }
        }

        public void Write(CMD cmd, IMessage message)
        {
            if (producerConsumer == null)
            {
                lock (sendObj)
                {
                    if (producerConsumer == null)
                        producerConsumer = new ProducerConsumer<byte[]>(SendReliable, 1024);
                }
            }
            producerConsumer.Enqueue(Frame(cmd, message));
        }

        public void WriteNow(CMD cmd, IMessage message)
        {
            SendReliable(Frame(cmd, message));
        }

        private static byte[] Frame(CMD cmd, IMessage message)
        {
            int size = message.CalculateSize();
            byte[] buf = new byte[4 + size];
            BitConverter.GetBytes((int)cmd).CopyTo(buf, 0);
            message.WriteTo(new Span<byte>(buf, 4, size));
            return buf;
        }

        private void SendReliable(byte[] frame)
        {
            if (isStop)
                return;
            // Waits for room in the window; a link that stops meanwhile ends the wait.
            while (!window.Wait(200))
            {
                if (isStop)
                    return;
            }
            byte[] segment = new byte[5 + frame.Length];
            uint seq;
            lock (sendObj)
            {
                seq = ++sendSeq;
                segment[0] = 0;
                BitConverter.GetBytes(seq).CopyTo(segment, 1);
                frame.CopyTo(segment, 5);
                unacked[seq] = (segment, Environment.TickCount64);
            }
            SendRaw(segment);
        }

        private void Resend()
        {
            if (isStop)
                return;
            long now = Environment.TickCount64;
            foreach (var item in unacked)
            {
                if (now - item.Value.sentAt >= ResendMs)
                {
                    unacked[item.Key] = (item.Value.segment, now);
                    SendRaw(item.Value.segment);
                }
            }
        }

        private void SendRaw(byte[] segment)
        {
            if (isStop || handle == IntPtr.Zero)
                return;
            if (isv6)
                NativeMethods.UDPSendV(handle, segment, segment.Length);
            else
                NativeMethods.UDPSend(handle, segment, segment.Length);
        }

        private void RecieveBuffer(IntPtr pDataPtr, int len)
        {
            if (isStop || len < 5)
                return;
            byte[] data = new byte[len];
            Marshal.Copy(pDataPtr, data, 0, len);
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
            SendRaw(ack);
            List<byte[]> ready = new List<byte[]>();
            lock (reorder)
            {
                if (seq < recvNext || reorder.ContainsKey(seq))
                    return;
                reorder[seq] = data[5..];
                while (reorder.Remove(recvNext, out var frame))
                {
                    ready.Add(frame);
                    recvNext++;
                }
                // Frames that reach the caller before a handler is set are kept until it is.
                foreach (var frame in ready)
                {
                    if (frame.Length < 4)
                        continue;
                    var msg = new MessageBuffer { CMD = (CMD)BitConverter.ToInt32(frame, 0), Buffer = frame[4..] };
                    while (OnRecieveHandle == null && !isStop)
                        Thread.Sleep(10);
                    try
                    {
                        OnRecieveHandle?.Invoke(msg);
                    }
                    catch (Exception ex)
                    {
                        FlashLogger.Error(ex.Message, ex);
                    }
                }
            }
        }

        public bool GetIsRun()
        {
            if (isStop || handle == IntPtr.Zero)
                return false;
            bool connected = isv6 ? NativeMethods.IsUDPConnectedV(handle) : NativeMethods.IsUDPConnected(handle);
            return State == Status.success && connected;
        }

        public void Stop()
        {
            lock (resultObj)
            {
                if (isStop)
                    return;
                isStop = true;
                State = Status.stop;
            }
            waitHandle.Set();
            waitTimer?.Dispose();
            resendTimer?.Dispose();
            producerConsumer?.Stop();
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
            foreach (var h in delegateHandles)
            {
                if (h.IsAllocated)
                    h.Free();
            }
            unacked.Clear();
        }
    }
}

/*
 * Sets up and manages one UDP connection whose transport runs in native code reached through
 * NativeMethods, and turns the native side's callbacks into this object's connection state.
 * Connect turns the connection parameters into unmanaged strings and function pointers to managed
 * callbacks, then starts either a peer-to-peer registration or a direct UDP socket. After that it
 * blocks on a ManualResetEventSlim until SetUDPConnectResult or a one-shot timeout timer settles
 * State. Writes put a 4-byte command before a protobuf body and send it either through a lazily
 * created producer/consumer queue or straight away. State, isStop and the wait handle are shared
 * between Connect, the native callbacks and the timers, and resultObj guards them.
 */
using ValdeTec.Api.Disruptor;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using Google.Protobuf;
using log4net;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UdpSDK;

namespace ValdeTec.Network
{
    public partial class UDPClient : ValdeTec.Api.Network.IUDPClient
    {
        /// <summary>
        /// Only this delegate type has the Cdecl attribute, so native code must call the receive
        /// callback with that convention; the other delegate types use the marshaller's default.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RecieveBufferDel(IntPtr pDataPtr, int len);

        public IntPtr rebuDelegatePtr { get; set; } = IntPtr.Zero;

        private delegate void SetUDPConnectResultDel(int rets);
        private delegate bool GetClientIsStopCall();
        private delegate void MediaPushFrameEventDel(int sid, int sbid, int type, int framecount);
        private delegate void TcpCongestionNotifyDel(float lost, long speed, int rtt);

        /// <summary>
        /// These fields keep the delegate instances reachable while native code holds the function
        /// pointers made from them; if one were collected, a later native callback would jump into
        /// freed memory.
        /// </summary>
        private RecieveBufferDel rebuDelegate;
        private SetUDPConnectResultDel setResultbuDelegate;
        private GetClientIsStopCall getClientIsStopDel;
        private MediaPushFrameEventDel mediaPushFrameEventDel;
        private TcpCongestionNotifyDel tcpCongestionNotifyDel;

        private IntPtr handle;
        private IntPtr setResultbuDelegatePtr = IntPtr.Zero;
        private IntPtr getClientIsStopDelPtr = IntPtr.Zero;
        private IntPtr mediaPushFrameEventDelPtr = IntPtr.Zero;
        private IntPtr tcpCongestionNotifyDelPtr = IntPtr.Zero;
        private bool isStop = false;
        private bool isLan;
        private bool isComple = false;
        /// <summary>
        /// The GCHandles taken at the end of Connect also keep the callback delegates alive, apart
        /// from the fields above.
        /// </summary>
        private GCHandle rebuDelegateHandle;
        private GCHandle setResultbuDelegateHandle;
        private GCHandle getClientIsStopDelHandle;
        private GCHandle mediaPushFrameEventDelHandle;
        private GCHandle tcpCongestionNotifyDelHandle;
        private bool isv6 = false;
        public int Regp2pTimeOut { get; set; } = 12;
        /// <summary>
        /// Connect waits on this event, and it is set by a result callback (success, stop or
        /// failure) or by a timeout timer that finds State still at wait.
        /// </summary>
        private ManualResetEventSlim waitHandle = new ManualResetEventSlim(false);
        private object newop = new object();
        private Queue<MessageBuffer> tempBuffers = new Queue<MessageBuffer>();//临时存储队列
        private ProducerConsumer<byte[]> producerConsumer;
        private ProducerConsumer<byte[]> PausedProducerConsumer;
        private object resultObj = new object();
        private object stopobj = new object();
        /// <summary>
        /// One-shot timers that turn a State left at wait into connectfail and wake Connect; each
        /// one disposes itself and clears its field when it fires.
        /// </summary>
        private Timer OnRegp2pTimeOuttimer;
        private Timer COnRegp2pTimeOuttimer;
        public UDPClient()
        {
            Regp2pTimeOut = 12;
        }
        private bool isEx = true;



        public bool isKCP { get; set; }

        public bool isTurn { get; set; }
        public Status State { get; set; }

        public BackWebSocket.HoleType sucessholetypt { get; set; }
        public Action OnBroken { get; set; }
        public Action<MessageBuffer> OnRecieveHandle { get; set; }
        public Api.Model.UDPConnectModel UDPConnectPar { get; set; }

        /// <summary>
        /// isp2p picks the peer-to-peer registration path, and otherwise a plain UDP socket is
        /// created; _isV6 picks the V variants of every native call. The return value is true only
        /// when State ends at success and the client was not stopped meanwhile.
        /// </summary>
        public bool Connect(bool isp2p, bool isConnect, bool _isLan, string serviceip, string tsServerIP,
                           int port, int tsport, string stdSelfID, string stdTargetfID, string stdToken = "", string stdTimeStr = "", bool _isV6 = false, bool _isUpnp = false)
        {

            UDPConnectPar = new Api.Model.UDPConnectModel() { isConnect = isConnect, isp2p = isp2p, port = port, tsport = tsport, stdSelfID = stdSelfID, stdTargetfID = stdTargetfID, stdToken = stdToken, serviceip = serviceip, stdTimeStr = stdTimeStr, tsServerIP = tsServerIP, _isLan = _isLan, _isV6 = _isV6, isUpnp = _isUpnp };
            // The native setup runs under resultObj, so a result callback arriving on another
            // thread waits for that setup to finish before it changes State.
            lock (resultObj)
            {
                try
                {
                    isv6 = _isV6;
                    isLan = _isLan;
                    State = Status.reging;
                    isStop = false;
                    // This resets the timeout to 12 on each call, so a value set on Regp2pTimeOut
                    // beforehand does not reach the timer below.
                    Regp2pTimeOut = 12;
                    // Both IDs plus the time string make up the two keys in opposite orders, and
                    // the local id joins its parts with '|'; with self "A", target "B", time "T"
                    // and token "k" this gives tss "ABT", ticket "BAT" and localid "T|A|k".
                    string tss = stdSelfID + stdTargetfID + stdTimeStr;
                    string ticket = stdTargetfID + stdSelfID + stdTimeStr;
                    string localid = stdTimeStr + "|" + stdSelfID + "|" + stdToken;
                    // This is the byte count of tss as UTF-8, and it is passed to native code as
                    // the length next to tssPtr.
                    int length = UTF8Encoding.Default.GetBytes(tss).Length;
                    IntPtr seripPtr = Marshal.StringToHGlobalAnsi(serviceip);
                    IntPtr tsprtadd = Marshal.StringToHGlobalAnsi(tsServerIP);
                    IntPtr ticketPtr = Marshal.StringToHGlobalAnsi(ticket);
                    IntPtr tssPtr = Marshal.StringToHGlobalAnsi(tss);
                    IntPtr localidPtr = Marshal.StringToHGlobalAnsi(localid);
                    rebuDelegate = new RecieveBufferDel(RecieveBuffer);
                    setResultbuDelegate = new SetUDPConnectResultDel(SetUDPConnectResult);
                    getClientIsStopDel = new GetClientIsStopCall(GetClientIsStop);
                    mediaPushFrameEventDel = new MediaPushFrameEventDel(mediaPushFrameEvent);
                    tcpCongestionNotifyDel = new TcpCongestionNotifyDel(tcpCongestionNotify);
                    // Function pointers are taken from the delegate fields and not from
                    // temporaries, so the targets stay valid as long as this object holds the
                    // fields.
                    rebuDelegatePtr = Marshal.GetFunctionPointerForDelegate(rebuDelegate);
                    setResultbuDelegatePtr = Marshal.GetFunctionPointerForDelegate(setResultbuDelegate);
                    getClientIsStopDelPtr = Marshal.GetFunctionPointerForDelegate(getClientIsStopDel);
                    mediaPushFrameEventDelPtr = Marshal.GetFunctionPointerForDelegate(mediaPushFrameEventDel);
                    tcpCongestionNotifyDelPtr = Marshal.GetFunctionPointerForDelegate(tcpCongestionNotifyDel);

                    if (isp2p)
                    {
                        if (isv6)
                            handle = NativeMethods.RegisterAndConnectP2pV(238371893, isConnect, seripPtr, tsprtadd, port, tsport,
                            ticketPtr, tssPtr, length, localidPtr,
                            rebuDelegatePtr, setResultbuDelegatePtr, getClientIsStopDelPtr,
                            mediaPushFrameEventDelPtr, tcpCongestionNotifyDelPtr);
                        else
                            handle = NativeMethods.RegisterAndConnectP2p(238371893, isConnect, seripPtr, tsprtadd, port, tsport,
                    ticketPtr, tssPtr, length, localidPtr,
                    rebuDelegatePtr, setResultbuDelegatePtr, getClientIsStopDelPtr,
                    mediaPushFrameEventDelPtr, tcpCongestionNotifyDelPtr);
                    }
                    else
                    {
                        // In the direct path State starts at wait so the timer below can tell that
                        // no result came in.
                        State = Status.wait;
                        COnRegp2pTimeOuttimer = new Timer((obj) =>
                        {
                            if (State == Status.wait)
                            {
                                State = Status.connectfail;
                                waitHandle.Set();
                            }
                            COnRegp2pTimeOuttimer?.Dispose();
                            COnRegp2pTimeOuttimer = null;
                        }, null, Regp2pTimeOut * 2000, -1);
                        if (isv6)
                        {
                            handle = NativeMethods.UDPInitV(136781812, isLan);
                            if (!NativeMethods.UDPCreateV(2133523, handle, seripPtr, port, rebuDelegatePtr, setResultbuDelegatePtr, getClientIsStopDelPtr, mediaPushFrameEventDelPtr, tcpCongestionNotifyDelPtr))
                            {
                                State = Status.connectfail;
                                return false;
                            }
                            // The connect call runs on the thread pool so that Connect can go on
                            // and wait for the result callback instead of blocking inside the
                            // native connect.
                            if (isConnect)
                            {
                                Task.Run(() =>
                                {
                                    NativeMethods.UDPConnectV(23124564, handle, tsprtadd, tsport);
                                });
                            }
                        }
                        else
                        {
                            handle = NativeMethods.UDPInit(136781812, isLan);
                            if (!NativeMethods.UDPCreate(2133523, handle, seripPtr, port, rebuDelegatePtr, setResultbuDelegatePtr, getClientIsStopDelPtr, mediaPushFrameEventDelPtr, tcpCongestionNotifyDelPtr))
                            {
                                State = Status.connectfail;
                                return false;
                            }
                            if (isConnect)
                            {
                                Task.Run(() =>
                                {
                                    NativeMethods.UDPConnect(23124564, handle, tsprtadd, tsport);
                                });
                            }
                        }
                    }

                    rebuDelegateHandle = GCHandle.Alloc(rebuDelegate);
                    setResultbuDelegateHandle = GCHandle.Alloc(setResultbuDelegate);
                    getClientIsStopDelHandle = GCHandle.Alloc(getClientIsStopDel);
                    mediaPushFrameEventDelHandle = GCHandle.Alloc(mediaPushFrameEventDel);
                    tcpCongestionNotifyDelHandle = GCHandle.Alloc(tcpCongestionNotifyDel);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                    State = Status.connectfail;
                    return false;
                }
            }
            // These checks handle a result that was recorded before the lock was released, for
            // example by a callback made on this same thread, which the reentrant lock lets in;
            // waiting in that case would depend on the event already being set.
            if (isStop)
            {
                return false;
            }

            if (State == Status.success)
            {
                isComple = true;
                return true;
            }

            if (State == Status.connectfail)
            {
                isComple = true; return false;
            }

            // Without a callback this wait is released only by a timeout timer, and the
            // peer-to-peer path starts no timer until a callback reports code 4.
            waitHandle.Wait();

            if (isStop)
            {
                return false;
            }
            return State == Status.success;
        }

        /// <summary>
        /// Builds a 4 + N byte frame: the command as a 4-byte int in machine byte order, then the
        /// serialized message. For a 10-byte message the buffer is 14 bytes, with the command in
        /// bytes 0 to 3 and the body in bytes 4 to 13. The frame is queued and not sent on the
        /// caller's thread.
        /// </summary>
        public void Write(CMD cmd, IMessage message)
        {
            int messageSize = message.CalculateSize();
            byte[] buf = new byte[(4 + messageSize)];

            byte[] cmdpBytes = BitConverter.GetBytes((int)cmd);
            System.Buffer.BlockCopy(cmdpBytes, 0, buf, 0, (int)cmdpBytes.Length);

            byte[] messageBytes = new byte[messageSize];
            using (CodedOutputStream cdStream = new CodedOutputStream(messageBytes))
            {
                message.WriteTo(cdStream);
            }
            System.Buffer.BlockCopy(messageBytes, 0, buf, 4, messageSize);
            UDPWrite(buf);
        }

        /// <summary>
        /// Builds the same frame as Write but passes it to UDPWriteHandle on the calling thread, so
        /// it skips the queue and any frames still waiting in it.
        /// </summary>
        public void WriteNow(CMD cmd, IMessage message)
        {
            int messageSize = message.CalculateSize();
            byte[] buf = new byte[(4 + messageSize)];

            byte[] cmdpBytes = BitConverter.GetBytes((int)cmd);
            System.Buffer.BlockCopy(cmdpBytes, 0, buf, 0, (int)cmdpBytes.Length);

            byte[] messageBytes = new byte[messageSize];
            using (CodedOutputStream cdStream = new CodedOutputStream(messageBytes))
            {
                message.WriteTo(cdStream);
            }
            System.Buffer.BlockCopy(messageBytes, 0, buf, 4, messageSize);
            UDPWriteHandle(buf);
        }
        private void UDPWrite(byte[] buf)
        {
            // Double-checked creation under newop ensures that concurrent first writes build only
            // one queue, and so only one consumer drives UDPWriteHandle.
            if (producerConsumer == null)
            {
                lock (newop)
                {
                    if (producerConsumer == null)
                        producerConsumer = new ProducerConsumer<byte[]>(UDPWriteHandle,
                        1024);
                }
            }
            producerConsumer.Enqueue(buf);
        }

        private void mediaPushFrameEvent(int sid, int sbid, int type, int framecount)
        {

        }
        private void tcpCongestionNotify(float lost, long speed, int rtt)
        {


        }
        #region 接口实现
        /// <summary>
        /// 设置连接结果
        /// </summary>

        private void SetUDPConnectResult(int rets)
        {
            // A cheap check without the lock for a stopped client, repeated inside the lock
            // because isStop may change while this thread waits for resultObj.
            if (isStop)
            {
                return;
            }

            lock (resultObj)
            {
                if (isStop)
                    return;
                // Result codes: 1 means connected, 2 means the link stopped, 3 means the
                // connection failed, and 4 means waiting with a 60-second limit. Any other value
                // leaves State unchanged and does not set the event.
                if (rets == 1)
                {
                    if (State == Status.success)
                    {
                        // A second success report is logged but still handled like the first.
                        FlashLogger.Error("issuccess 22222222222222222", null);
                    }
                    State = Status.success;
                    waitHandle.Set();
                }
                else if (rets == 2)
                {
                    State = Status.stop;
                    waitHandle.Set();
                    if (isEx)
                    {
                        // With no OnBroken handler the client stops itself one second later on the
                        // thread pool; with a handler, deciding what to do is left to the handler.
                        if (OnBroken == null)
                            Task.Run(() =>
                            {
                                System.Threading.Thread.Sleep(1000);
                                Stop();
                            });
                        else
                        {
                            OnBroken?.Invoke();
                        }
                    }
                }
                else if (rets == 3)
                {
                    State = Status.connectfail;
                    waitHandle.Set();
                    if (isEx)
                        return;
                }
                else if (rets == 4)
                {
                    State = Status.wait;

                    // The timer fires once after 60000 ms and fails the connection only if no
                    // later code has moved State away from wait.
                    OnRegp2pTimeOuttimer = new Timer((obj) =>
                    {
                        if (State == Status.wait)
                        {
                            State = Status.connectfail;
                            waitHandle.Set();
                        }
                        OnRegp2pTimeOuttimer?.Dispose();
                        OnRegp2pTimeOuttimer = null;
                    }, null, 60000, -1);
                }
            }

        }

        /// <summary>
        /// Native code is given this as a polling callback so it can find out whether the managed
        /// side has asked to stop.
        /// </summary>
        private bool GetClientIsStop()
        {
            return isStop;
        }

        /// <summary>
        /// Returns true only when the client is not stopped, State is success and the native side
        /// also reports the socket as connected; the native query is skipped when the client is
        /// stopped.
        /// </summary>
        public bool GetIsRun()
        {
            lock (resultObj)
            {
                if (isStop)
                    return false;
                else
                {
                    bool rr;
                    if (isv6)
                        rr = NativeMethods.IsUDPConnectedV(handle);
                    else
                    {
                        rr = NativeMethods.IsUDPConnected(handle);
                    }
                    return (State == Status.success && isStop == false) && rr;
                }
            }
        }

        #endregion

        /// <summary>
        /// Uses the port saved by Connect, so calling it before any Connect call throws on the null
        /// UDPConnectPar.
        /// </summary>
        async Task btf()
        {
            await UPnPClient.Return(UDPConnectPar.port);
        }
    }
}

/*
 * Runs one TCP session's receive pipeline on pooled awaiters. After Attach binds a socket,
 * TwoProcess waits for a one-byte handshake. FirstProcess then reads a fixed 76-byte device
 * header. StartProcess then loops over a 4-byte big-endian length prefix followed by a body, and
 * raises OnDataReceived for each finished body. The offsets and buffers are per-session fields, so
 * one receive chain runs at a time, and within a stage the same awaiter is reused across partial
 * reads. A zero-byte or failed receive closes the socket and returns the awaiter and the session
 * to their pools.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ValdeTec.Delegate;
using ValdeTec.Tcp.Awaitable;
using ValdeTec.Tcp.Pooling;
using ValdeTec.Tcp.TcpConfiguration;
using ValdeTec.Tools;

namespace ValdeTec.Tcp.Session
{
    /// <summary>
    ///  服务端和客户端适用的会话
    /// </summary>
    public class TcpSocketSaeaFullBased : TcpSocketSaeaSession
    {
        #region 全局变量

        /// <summary>
        /// Counts bytes received so far for the current header or body. It is reset to 0 after each
        /// one completes, so the next read starts at the beginning of its buffer.
        /// </summary>
        private int _packageRecvOffset;//接收偏移量
        /// <summary>
        /// Counts bytes of the 76-byte first package received so far, across partial reads.
        /// </summary>
        private int _firstpackageRecvOffset;//首包接收偏移量
        /// <summary>
        /// Incremented before each send and decremented in that send's completion callback, so it
        /// is non-zero while any send is outstanding.
        /// </summary>
        internal int _intervalIsUseChannel;//发送间隔是否可用，0可用，1不可用 (可用的情况下才可发送)

        /// <summary>
        /// Serializes Attach, Detach, Close and the handshake-failure close, so that Socket and
        /// State change together.
        /// </summary>
        private readonly object _opsLock = new object();//锁


        /// <summary>
        /// Receives the 4-byte big-endian body length.
        /// </summary>
        private byte[] _headBuffer = new byte[4];//数据头
        /// <summary>
        /// Holds a 64-byte UTF-8 device name padded with zeros, then three big-endian Int32 values
        /// that are read into CodeId, Width and Height.
        /// </summary>
        private byte[] _firstBuffer = new byte[76];//第一次接收首包数据//64位设备名称 4位设备编号 4位设备宽度 4位设备高度
        /// <summary>
        /// One-byte handshake receive: only the arrival of a byte is checked, never its value.
        /// </summary>
        private byte[] _twoBuffer = new byte[1];//连通状态保持接收

        #endregion



        internal TcpSocketSaeaFullBased(TcpSocketConfigurationBase configuration, SaeaAwaiterPool handlerSaeaPool,
            SessionPool sessionPool, NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> notifyEventHandler,
            TcpSocketSaeaEngineBased agent)
            : base( notifyEventHandler,configuration, handlerSaeaPool, sessionPool, agent)
        {
        }

        #region 初始化会话
        /// <summary>
        /// 绑定会话
        /// </summary>
        /// <param name="socket">socket</param>
        internal override void Attach(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException(nameof(socket));

            lock (_opsLock)
            {
                // State must be Connected before any receive starts, because every receive
                // callback treats any other state as a failure.
                State = TcpSocketConnectionState.Connected;
                Socket = socket;
                StartTime = DateTime.Now;
                SetSocketOptions();
            }
        }

        /// <summary>
        /// 分离
        /// </summary>
        internal override void Detach()
        {
            lock (_opsLock)
            {
                // Clearing the socket and both offsets lets the pooled session be attached again
                // and start a fresh receive chain.
                Socket = null;
                State = TcpSocketConnectionState.None;
                AppTokens = null;
                _packageRecvOffset = 0;
                _firstpackageRecvOffset = 0;
            }
        }


        /// <summary>
        /// socket优化设置
        /// </summary>
        private void SetSocketOptions()
        {
            // The default zero timeouts map to 0 ms, which the Socket class treats as no timeout.
            // These timeouts apply only to synchronous socket calls.
            Socket.ReceiveBufferSize = Configuration.ReceiveBufferSize;
            Socket.SendBufferSize = Configuration.SendBufferSize;
            Socket.ReceiveTimeout = (int)Configuration.ReceiveTimeout.TotalMilliseconds;
            Socket.SendTimeout = (int)Configuration.SendTimeout.TotalMilliseconds;
            Socket.NoDelay = Configuration.NoDelay;
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, Configuration.ReuseAddress); // 端口复用的核心设置
        }

        #endregion

        #region 收发的逻辑


        /// <summary>
        /// 开始进行接收--包头处理
        /// </summary>
        internal override void StartProcess()
        {
            var context = HandlerSaeaPool.Take();
            // The offset is 0 here on a fresh session, because Detach and each completed header
            // reset _packageRecvOffset.
            context.Saea.SetBuffer(_headBuffer, _packageRecvOffset, _headBuffer.Length);
            SaeaExHelper.ReceiveAsync(Socket, context, HeadProcess);
        }

        internal override void TwoProcess()
        {
            var context = HandlerSaeaPool.Take();
            context.Saea.SetBuffer(_twoBuffer, 0, _twoBuffer.Length);
            SaeaExHelper.ReceiveAsync(Socket, context, TwoProcess);
        }

        /// <summary>
        /// 开始进行接收--首包处理
        /// </summary>
        internal override void FirstProcess()
        {
            var context = HandlerSaeaPool.Take();
            context.Saea.SetBuffer(_firstBuffer, _firstpackageRecvOffset, _firstBuffer.Length);
            SaeaExHelper.ReceiveAsync(Socket, context, FirstProcess);
        }


        //二包接受
        private void TwoProcess(SaeaAwaiter awaiter, SocketError error)
        {
            // A zero-byte receive means the peer closed the connection.
            if (awaiter.Saea.BytesTransferred == 0
                || error != SocketError.Success
                || State != TcpSocketConnectionState.Connected || Socket == null)
            {
                // Closes inline rather than through Close, so the failure is reported as
                // FirstConnectFail instead of OnClosed, and only when IsIgnoreErr is false.
                lock (_opsLock)
                {
                    if (Socket != null)
                    {
                        try
                        {
                            Socket.Shutdown(SocketShutdown.Both);
                            Socket.Close();
                        }
                        catch (Exception ex)
                        {
                            FlashLogger.Error($"session--close info：{ex.Message}");
                        }
                        finally
                        {
                            Socket = null;
                        }
                        State = TcpSocketConnectionState.Closed;
                        if (!IsIgnoreErr)
                            NotifyEventHandler?.Invoke(TcpSocketCompletionNotify.FirstConnectFail, this);
                    }
                }
                HandlerSaeaPool.Return(awaiter);
                SessionPools.Return(this);
                return;
            }
            // On success the session moves to the 76-byte first-package stage with a fresh
            // awaiter.
            NotifyEventHandler?.Invoke(TcpSocketCompletionNotify.OnFirstConnected, this);//接受到信息通过事件通知到调用方法上
            HandlerSaeaPool.Return(awaiter);
            FirstProcess();
        }


        private void FirstProcess(SaeaAwaiter awaiter, SocketError error)
        {
            if (awaiter.Saea.BytesTransferred == 0 || error != SocketError.Success || State != TcpSocketConnectionState.Connected || Socket == null)
            {
                // With IsIgnoreErr set, the session closes without raising OnClosed; otherwise
                // EndTransfer closes it with notification. Both paths return the awaiter and the
                // session to their pools.
                if (IsIgnoreErr)
                {
                    Close(false);
                    HandlerSaeaPool.Return(awaiter);
                    SessionPools.Return(this);
                    return;
                }
                EndTransfer(awaiter);
            }
            else
            {
                _firstpackageRecvOffset += awaiter.Saea.BytesTransferred;
                // Example: a first read of 50 bytes leaves the offset at 50, so the else branch
                // asks for the remaining 26 bytes at offset 50, and the next 26-byte read reaches
                // 76.
                if (_firstpackageRecvOffset >= 76)
                {
                    // Each range slice copies bytes into a new array before decoding, and trailing
                    // NUL padding is trimmed from the name.
                    DeviceName = Encoding.UTF8.GetString(_firstBuffer[..64]).TrimEnd('\0');
                    CodeId = BinaryPrimitives.ReadInt32BigEndian(_firstBuffer[64..68]);//源
                    Width = BinaryPrimitives.ReadInt32BigEndian(_firstBuffer[68..72]);
                    Height = BinaryPrimitives.ReadInt32BigEndian(_firstBuffer[72..76]);
                    // The offset is reset before moving on, and the header loop then begins on a
                    // newly taken awaiter.
                    _firstpackageRecvOffset = 0;
                    NotifyEventHandler?.Invoke(TcpSocketCompletionNotify.OnBeginConnected, this);
                    HandlerSaeaPool.Return(awaiter);
                    StartProcess();
                }
                else
                {
                    // The two-argument SetBuffer keeps _firstBuffer and only moves the receive
                    // window.
                    awaiter.Saea.SetBuffer(_firstpackageRecvOffset, _firstBuffer.Length - _firstpackageRecvOffset);
                    SaeaExHelper.ReceiveAsync(Socket, awaiter, FirstProcess);
                }
            }
        }

        private void HeadProcess(SaeaAwaiter awaiter, SocketError error)
        {
            if (awaiter.Saea.BytesTransferred == 0 || error != SocketError.Success || State != TcpSocketConnectionState.Connected || Socket == null)
            {
                if (IsIgnoreErr)
                {
                    Close(false);
                    HandlerSaeaPool.Return(awaiter);
                    SessionPools.Return(this);
                    return;
                }
                EndTransfer(awaiter);
            }
            else
            {
                _packageRecvOffset += awaiter.Saea.BytesTransferred;
                // Example: header bytes 00 00 01 00 give a length of 256, so a 256-byte
                // CompletedBuffer receives the body.
                if (_packageRecvOffset >= 4)//读取到包了
                {
                    //拷贝数据 取包长度
                    var bufferLength = BinaryPrimitives.ReadInt32BigEndian(_headBuffer[..4]);
                    // Lengths that are negative or above 10 MiB (10 * 1024 * 1024) are rejected by
                    // closing the session.
                    if (bufferLength < 0 || bufferLength > 10485760)//10m处理
                    {
                        if (IsIgnoreErr)
                        {
                            Close(false);
                            return;
                        }
                        Close(true);
                    }
                    else
                    {
                        // A new array is allocated for each message, and the next header's
                        // allocation replaces it.
                        CompletedBuffer = new byte[bufferLength];
                        _packageRecvOffset = 0;//重制偏移量
                        // An empty body is reported at once with ReceiveBytesTransferred set to 0,
                        // and the awaiter goes straight back to reading a header.
                        if (bufferLength == 0)
                        {
                            ReceiveBytesTransferred = 0;
                            PackageProcess();
                            awaiter.Saea.SetBuffer(_headBuffer, _packageRecvOffset, _headBuffer.Length);
                            SaeaExHelper.ReceiveAsync(Socket, awaiter, HeadProcess);
                            return;
                        }
                        awaiter.Saea.SetBuffer(CompletedBuffer, _packageRecvOffset, CompletedBuffer.Length);
                        SaeaExHelper.ReceiveAsync(Socket, awaiter, PacketPartProcess);
                    }
                }
                else
                {
                    // For a partial header, the rest is read into the same buffer; for example,
                    // after 3 bytes it asks for 1 byte at offset 3.
                    awaiter.Saea.SetBuffer(_packageRecvOffset, _headBuffer.Length - _packageRecvOffset);
                    SaeaExHelper.ReceiveAsync(Socket, awaiter, HeadProcess);
                }
            }
        }

        private void PacketPartProcess(SaeaAwaiter awaiter, SocketError error)
        {
            var len = awaiter.Saea.BytesTransferred;
            if (len == 0 || error != SocketError.Success || State != TcpSocketConnectionState.Connected || Socket == null)
            {
                if (IsIgnoreErr)
                {
                    Close(false);
                    HandlerSaeaPool.Return(awaiter);
                    SessionPools.Return(this);
                    return;
                }
                EndTransfer(awaiter);
            }
            else
            {
                // ReceiveBytesTransferred holds only the size of the latest chunk, not the whole
                // body length.
                ReceiveBytesTransferred = len;
                _packageRecvOffset += len;
                if (_packageRecvOffset >= CompletedBuffer.Length)
                {
                    // Handlers run synchronously before the next header receive is posted, so
                    // CompletedBuffer holds the full body while they run.
                    PackageProcess();
                    _packageRecvOffset = 0;//重制偏移量
                    awaiter.Saea.SetBuffer(_headBuffer, _packageRecvOffset, _headBuffer.Length);
                    SaeaExHelper.ReceiveAsync(Socket, awaiter, HeadProcess);
                }
                else
                {
                    awaiter.Saea.SetBuffer(_packageRecvOffset, CompletedBuffer.Length - _packageRecvOffset);
                    SaeaExHelper.ReceiveAsync(Socket, awaiter, PacketPartProcess);
                }
            }

        }
        private void PackageProcess()
        {
            NotifyEventHandler?.Invoke(TcpSocketCompletionNotify.OnDataReceived, this);
        }

        /// <summary>
        /// Shared failure path: closes the session with OnClosed, then returns the awaiter and this
        /// session to their pools.
        /// </summary>
        private void EndTransfer(SaeaAwaiter awaiter)
        {
            Close(true);
            HandlerSaeaPool.Return(awaiter);
            SessionPools.Return(this);
        }


        /// <summary>
        /// 发布数据到会话
        /// </summary>
        /// <param name="data">数据</param>
        public override void SendAsync(byte[] data)
        {
            SendAsync(data, 0, data.Length);
        }
        /// <summary>
        /// 发布数据到会话
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="offset">偏移量</param>
        /// <param name="lenght">长度</param>
        public override void SendAsync(byte[] data, int offset, int lenght)
        {
            // Sends are silently dropped once Close or Detach has set Socket to null.
            if (Socket == null) return;
            var context = HandlerSaeaPool.Take();
            context.Saea.SetBuffer(data, offset, lenght);
            Interlocked.Increment(ref _intervalIsUseChannel);
            // The callback returns the pooled awaiter and records the length of the whole buffer
            // array, not of the offset range.
            SaeaExHelper.SendAsync(Socket, context, (a, e) =>
            {
                Interlocked.Decrement(ref _intervalIsUseChannel);
                HandlerSaeaPool.Return(context);
                SendTransferredBytes = a.Saea.Buffer.Length;
            });
        }


        /// <summary>
        /// 构建包
        /// </summary>
        /// <param name="data"></param>
        private byte[] BuilderPack(byte[] data)
        {
            return BuilderPack(data, 0, data.Length);
        }
        /// <summary>
        /// 构建包
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="lenght"></param>
        private byte[] BuilderPack(byte[] data,int offset, int lenght)
        {
            // Builds a 4-byte length prefix, written by BitConverter in machine byte order,
            // followed by the data bytes.
            var headBytes = new byte[4 + data.Length];
            var packLen = BitConverter.GetBytes(data.Length);
            Array.Copy(packLen, 0, headBytes, 0, packLen.Length);
            Array.Copy(data, offset, headBytes, 4, lenght);
            return headBytes;
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="notify"></param>
        public override void Close(bool notify)
        {
            lock (_opsLock)
            {
                // The null check makes repeated Close calls do nothing, so OnClosed is raised at
                // most once per attached socket.
                if (Socket != null)
                {
                    try
                    {
                        // Shutdown can throw if the connection is already gone; the exception is
                        // logged, and the finally block still clears Socket.
                        Socket.Shutdown(SocketShutdown.Both);
                        Socket.Close();
                    }
                    catch (Exception ex)
                    {
                        FlashLogger.Error($"session--close info：{ex.Message}");
                    }
                    finally
                    {
                        Socket = null;
                    }
                    State = TcpSocketConnectionState.Closed;
                    if (notify)
                        NotifyEventHandler?.Invoke(TcpSocketCompletionNotify.OnClosed, this);
                }
            }

        }
        #endregion

    }
}

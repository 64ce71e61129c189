// Stand-in for the vendor's native UDP SDK (UdpSDK.NativeMethods, a native DLL that is not served).
// It carries datagrams between two endpoints over plain UDP sockets and calls back the way
// ValdeTec.Network.UDPClient expects: data (pointer, length), result 1 connected / 2 broken /
// 3 failed / 4 waiting, and a poll that tells when the client has stopped. The integer first
// argument of each call is the caller's key; it is accepted as given and not interpreted.
//
// Wire format (one datagram each, first byte = kind):
//   1 HELLO, 2 ACK           link set-up; either side may send HELLO, the other answers ACK
//   3 DATA  [u32 msg][u16 index][u16 count][chunk]   one message split into chunks of 1200 bytes
//   4 BYE                    the sender closed the link
//   5 PING                   sent every second while connected; 10 s of silence = broken
//   6 REG   UTF-8 "tss\nticket\nlocalid"  to the rendezvous/relay server (RegisterAndConnectP2p)
//   7 PEER  UTF-8 "host:port" from the server: the endpoint to talk to (peer, or the relay itself)
//   8 WAIT  from the server: registered, the peer has not registered yet
// No retransmission: loss shows up as a missing message, as on plain UDP.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace UdpSDK;

public static class NativeMethods
{
    private static readonly ConcurrentDictionary<long, Link> Links = new();
    private static long _nextHandle;

    private static string Str(IntPtr p) => p == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(p) ?? "";

    public static IntPtr UDPInit(int key, bool isLan) => NewLink(false);
    public static IntPtr UDPInitV(int key, bool isLan) => NewLink(true);

    public static bool UDPCreate(int key, IntPtr handle, IntPtr ip, int port, IntPtr recv, IntPtr result, IntPtr isStop, IntPtr media, IntPtr congestion)
        => Get(handle)?.Bind(Str(ip), port, recv, result, isStop) ?? false;
    public static bool UDPCreateV(int key, IntPtr handle, IntPtr ip, int port, IntPtr recv, IntPtr result, IntPtr isStop, IntPtr media, IntPtr congestion)
        => Get(handle)?.Bind(Str(ip), port, recv, result, isStop) ?? false;

    /// <summary>Blocks until the link is up, failed or closed; the outcome also goes to the result callback.</summary>
    public static bool UDPConnect(int key, IntPtr handle, IntPtr ip, int port) => Get(handle)?.Connect(Str(ip), port) ?? false;
    public static bool UDPConnectV(int key, IntPtr handle, IntPtr ip, int port) => Get(handle)?.Connect(Str(ip), port) ?? false;

    public static IntPtr RegisterAndConnectP2p(int key, bool isConnect, IntPtr serverIp, IntPtr tsServerIp, int port, int tsport,
        IntPtr ticket, IntPtr tss, int length, IntPtr localId, IntPtr recv, IntPtr result, IntPtr isStop, IntPtr media, IntPtr congestion)
        => Register(false, Str(serverIp), Str(tsServerIp), port, tsport, Str(ticket), Str(tss), Str(localId), recv, result, isStop);
    public static IntPtr RegisterAndConnectP2pV(int key, bool isConnect, IntPtr serverIp, IntPtr tsServerIp, int port, int tsport,
        IntPtr ticket, IntPtr tss, int length, IntPtr localId, IntPtr recv, IntPtr result, IntPtr isStop, IntPtr media, IntPtr congestion)
        => Register(true, Str(serverIp), Str(tsServerIp), port, tsport, Str(ticket), Str(tss), Str(localId), recv, result, isStop);

    public static bool IsUDPConnected(IntPtr handle) => Get(handle)?.Connected ?? false;
    public static bool IsUDPConnectedV(IntPtr handle) => Get(handle)?.Connected ?? false;

    /// <summary>Sends one message to the peer; false when the link is not up.</summary>
    public static bool UDPSend(IntPtr handle, byte[] data, int len) => Get(handle)?.Send(data, len) ?? false;
    public static bool UDPSendV(IntPtr handle, byte[] data, int len) => Get(handle)?.Send(data, len) ?? false;

    /// <summary>Says BYE to the peer, closes the socket and forgets the handle.</summary>
    public static void UDPClose(IntPtr handle)
    {
        if (Links.TryRemove(handle.ToInt64(), out var link)) link.Close();
    }
    public static void UDPCloseV(IntPtr handle) => UDPClose(handle);

    private static IntPtr NewLink(bool v6)
    {
        var id = Interlocked.Increment(ref _nextHandle);
        Links[id] = new Link(v6);
        return new IntPtr(id);
    }

    private static Link Get(IntPtr handle) => Links.TryGetValue(handle.ToInt64(), out var l) ? l : null;

    private static IntPtr Register(bool v6, string serverIp, string tsServerIp, int port, int tsport, string ticket, string tss, string localId,
        IntPtr recv, IntPtr result, IntPtr isStop)
    {
        var handle = NewLink(v6);
        var link = Get(handle);
        if (!link.Bind(v6 ? "::" : "0.0.0.0", 0, recv, result, isStop))
        {
            link.Report(3);
            return handle;
        }
        // A relay (TURN) server when one is given, else the rendezvous server.
        bool relay = !string.IsNullOrEmpty(tsServerIp) && tsport > 0;
        string host = relay ? tsServerIp : serverIp;
        int hostPort = relay ? tsport : port;
        Task.Run(() => link.Rendezvous(host, hostPort, Encoding.UTF8.GetBytes(tss + "\n" + ticket + "\n" + localId)));
        return handle;
    }

    private sealed class Link
    {
        private const int Chunk = 1200;
        private readonly bool _v6;
        private Socket _socket;
        // Native callback pointers as the caller hands them over: data (cdecl), result and stop
        // poll (platform default; the stop poll returns a 4-byte BOOL).
        private IntPtr _recv;
        private IntPtr _result;
        private IntPtr _isStop;
        private volatile EndPoint _remote;
        private volatile bool _closed;
        private volatile bool _connected;
        private volatile bool _reported;
        private volatile EndPoint _peerFromServer;
        private volatile bool _serverAnswered;
        private long _lastHeard;
        private uint _nextMsg;
        private readonly Dictionary<uint, byte[][]> _partial = new();
        private readonly ManualResetEventSlim _state = new(false);

        public Link(bool v6) { _v6 = v6; }

        public bool Connected => _connected && !_closed;

        public bool Bind(string ip, int port, IntPtr recv, IntPtr result, IntPtr isStop)
        {
            try
            {
                _recv = recv;
                _result = result;
                _isStop = isStop;
                if (!IPAddress.TryParse(ip, out var addr))
                    addr = _v6 ? IPAddress.IPv6Any : IPAddress.Any;
                _socket = new Socket(addr.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                _socket.ReceiveBufferSize = 4 * 1024 * 1024;
                _socket.SendBufferSize = 4 * 1024 * 1024;
                _socket.Bind(new IPEndPoint(addr, port));
                new Thread(ReceiveLoop) { IsBackground = true, Name = "UdpSDK recv" }.Start();
                new Thread(KeepAliveLoop) { IsBackground = true, Name = "UdpSDK ping" }.Start();
                return true;
            }
            catch (Exception)
            {
                _socket?.Dispose();
                _socket = null;
                return false;
            }
        }

        private unsafe bool Stopped => _closed || (_isStop != IntPtr.Zero && ((delegate* unmanaged<int>)_isStop)() != 0);

        public bool Connect(string ip, int port)
        {
            if (_socket == null || !IPAddress.TryParse(ip, out var addr))
            {
                Report(3);
                return false;
            }
            _remote = new IPEndPoint(addr, port);
            return Hello();
        }

        /// <summary>Sends HELLO every 300 ms until an ACK or a HELLO arrives, or the client stops.</summary>
        private bool Hello()
        {
            while (!_connected && !Stopped)
            {
                SendRaw(new byte[] { 1 }, _remote);
                _state.Wait(300);
            }
            return _connected;
        }

        public void Rendezvous(string host, int port, byte[] reg)
        {
            if (!IPAddress.TryParse(host, out var addr) || port <= 0)
            {
                Report(3);
                return;
            }
            var server = new IPEndPoint(addr, port);
            var packet = new byte[reg.Length + 1];
            packet[0] = 6;
            reg.CopyTo(packet, 1);
            var start = DateTime.UtcNow;
            bool waiting = false;
            while (_peerFromServer == null && !Stopped)
            {
                if (!waiting && _serverAnswered)
                {
                    waiting = true;
                    Report(4);
                }
                // No answer at all from the server within 12 s is a failure.
                if (!_serverAnswered && DateTime.UtcNow - start > TimeSpan.FromSeconds(12))
                {
                    Report(3);
                    return;
                }
                SendRaw(packet, server);
                _state.Wait(500);
            }
            if (_peerFromServer == null) return;
            _remote = _peerFromServer;
            Hello();
        }

        public bool Send(byte[] data, int len)
        {
            var remote = _remote;
            if (!Connected || remote == null) return false;
            uint msg = Interlocked.Increment(ref _nextMsg);
            int count = Math.Max(1, (len + Chunk - 1) / Chunk);
            if (count > ushort.MaxValue) return false;
            for (int i = 0; i < count; i++)
            {
                int off = i * Chunk;
                int n = Math.Min(Chunk, len - off);
                var p = new byte[9 + n];
                p[0] = 3;
                BitConverter.TryWriteBytes(p.AsSpan(1, 4), msg);
                BitConverter.TryWriteBytes(p.AsSpan(5, 2), (ushort)i);
                BitConverter.TryWriteBytes(p.AsSpan(7, 2), (ushort)count);
                Buffer.BlockCopy(data, off, p, 9, n);
                if (!SendRaw(p, remote)) return false;
            }
            return true;
        }

        private bool SendRaw(byte[] p, EndPoint to)
        {
            try
            {
                _socket?.SendTo(p, to);
                return _socket != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            if (_closed) return;
            var remote = _remote;
            if (_connected && remote != null) SendRaw(new byte[] { 4 }, remote);
            _closed = true;
            _connected = false;
            _state.Set();
            try { _socket?.Dispose(); } catch (Exception) { }
        }

        public unsafe void Report(int ret)
        {
            if (ret == 1 || ret == 3)
            {
                if (_reported) return;
                _reported = true;
            }
            if (_result == IntPtr.Zero) return;
            try { ((delegate* unmanaged<int, void>)_result)(ret); } catch (Exception) { }
        }

        private void SetConnected()
        {
            if (_connected) return;
            _connected = true;
            Interlocked.Exchange(ref _lastHeard, Environment.TickCount64);
            _state.Set();
            Report(1);
        }

        private void Broken()
        {
            if (!_connected) return;
            _connected = false;
            Report(2);
        }

        private void KeepAliveLoop()
        {
            while (!_closed)
            {
                Thread.Sleep(1000);
                if (Stopped) { Close(); break; }
                if (!_connected) continue;
                var remote = _remote;
                if (remote != null) SendRaw(new byte[] { 5 }, remote);
                if (Environment.TickCount64 - Interlocked.Read(ref _lastHeard) > 10000) Broken();
            }
        }

        private void ReceiveLoop()
        {
            var buf = new byte[65536];
            while (!_closed)
            {
                EndPoint from = _socket.AddressFamily == AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);
                int n;
                try
                {
                    if (!_socket.Poll(500_000, SelectMode.SelectRead)) continue;
                    n = _socket.ReceiveFrom(buf, ref from);
                }
                catch (SocketException) { continue; }
                catch (Exception) { break; }
                if (n < 1) continue;
                Handle(buf, n, from);
            }
        }

        private void Handle(byte[] buf, int n, EndPoint from)
        {
            var remote = _remote;
            bool fromPeer = remote != null && remote.Equals(from);
            switch (buf[0])
            {
                case 1: // HELLO: the listening side learns its peer here
                    if (_connected && !fromPeer) return;
                    _remote = from;
                    SendRaw(new byte[] { 2 }, from);
                    SetConnected();
                    break;
                case 2:
                    if (fromPeer) SetConnected();
                    break;
                case 3:
                    if (!fromPeer || n < 9) return;
                    Interlocked.Exchange(ref _lastHeard, Environment.TickCount64);
                    Data(buf, n);
                    break;
                case 4:
                    if (fromPeer) Broken();
                    break;
                case 5:
                    if (fromPeer) Interlocked.Exchange(ref _lastHeard, Environment.TickCount64);
                    break;
                case 7:
                    var text = Encoding.UTF8.GetString(buf, 1, n - 1);
                    var at = text.LastIndexOf(':');
                    if (at > 0 && IPAddress.TryParse(text[..at].Trim('[', ']'), out var a) && int.TryParse(text[(at + 1)..], out var p))
                    {
                        _serverAnswered = true;
                        _peerFromServer = new IPEndPoint(a, p);
                        _state.Set();
                    }
                    break;
                case 8:
                    _serverAnswered = true;
                    break;
            }
        }

        private unsafe void Data(byte[] buf, int n)
        {
            uint msg = BitConverter.ToUInt32(buf, 1);
            int index = BitConverter.ToUInt16(buf, 5);
            int count = BitConverter.ToUInt16(buf, 7);
            if (count == 0 || index >= count) return;
            var chunk = buf.AsSpan(9, n - 9).ToArray();
            byte[] whole;
            if (count == 1)
            {
                whole = chunk;
            }
            else
            {
                lock (_partial)
                {
                    if (!_partial.TryGetValue(msg, out var parts))
                    {
                        // Old incomplete messages are dropped so the table stays small.
                        if (_partial.Count > 64) _partial.Clear();
                        parts = new byte[count][];
                        _partial[msg] = parts;
                    }
                    if (parts.Length != count) return;
                    parts[index] = chunk;
                    if (parts.Any(x => x == null)) return;
                    _partial.Remove(msg);
                    whole = parts.SelectMany(x => x).ToArray();
                }
            }
            if (_recv == IntPtr.Zero) return;
            var ptr = Marshal.AllocHGlobal(Math.Max(1, whole.Length));
            try
            {
                Marshal.Copy(whole, 0, ptr, whole.Length);
                ((delegate* unmanaged[Cdecl]<IntPtr, int, void>)_recv)(ptr, whole.Length);
            }
            catch (Exception) { }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}

// Working replacement for UdpKit's UdpSocket and UdpConnection: real UDP (System.Net.Sockets) with a connect
// handshake, acknowledged objects (delivered/lost notices, no resend), keep-alives, timeouts and disconnect notices.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UdpKit
{
    /// <summary>
    /// A background thread receives datagrams, answers the handshake, acknowledges data and runs the timers;
    /// it queues events, which Poll hands out on the caller's thread (received objects are unpacked there).
    /// Datagram = one kind byte, then: request/accept/refuse/disconnect/keep-alive nothing; data a uint sequence
    /// and the packed object; ack the uint sequence.
    /// </summary>
    public class UdpSocket
    {
        internal const byte KindConnectRequest = 1, KindAccept = 2, KindRefuse = 3, KindData = 4, KindAck = 5, KindDisconnect = 6, KindKeepAlive = 7;

        readonly UdpConfig config;
        readonly UdpSerializer serializer;
        readonly object sync = new object();
        readonly Queue<UdpEvent> events = new Queue<UdpEvent>();
        readonly Dictionary<UdpEndPoint, UdpConnection> connections = new Dictionary<UdpEndPoint, UdpConnection>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly UdpSocketStatistics statistics = new UdpSocketStatistics();
        Socket socket;
        Thread thread;
        UdpSocketState state = UdpSocketState.Created;
        UdpEndPoint localEndPoint;

        UdpSocket(UdpConfig config, UdpSerializer serializer)
        {
            this.config = config ?? new UdpConfig();
            this.serializer = serializer;
        }

        public static UdpSocket Create<TPlatform, TSerializer>(UdpConfig config)
            where TPlatform : UdpPlatform, new()
            where TSerializer : UdpSerializer, new()
        {
            // TPlatform is never created or used here, so the socket is always an IPv4
            // System.Net.Sockets one; in UdpKit the platform type supplies the socket layer.
            return new UdpSocket(config, new TSerializer());
        }

        public UdpSocketState State { get { return state; } }
        public UdpSocketStatistics Statistics { get { return statistics; } }
        internal long Now { get { return clock.ElapsedMilliseconds; } }

        /// <summary>Binds the local end point (port 0: any free port). Raises SocketStarted or SocketStartFailed.</summary>
        public void Start(UdpEndPoint endPoint)
        {
            lock (sync)
            {
                if (state != UdpSocketState.Created)
                {
                    Raise(UdpEventType.SocketStartFailed, null, null, endPoint);
                    return;
                }
                try
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    socket.Bind(endPoint.ToIPEndPoint());
                    localEndPoint = UdpEndPoint.From((IPEndPoint)socket.LocalEndPoint);
                }
                catch (SocketException e)
                {
                    if (socket != null) socket.Close();
                    socket = null;
                    state = UdpSocketState.Error;
                    UnityEngine.Debug.LogWarning("UdpSocket: could not bind " + endPoint + ": " + e.Message);
                    Raise(UdpEventType.SocketStartFailed, null, null, endPoint);
                    return;
                }
                state = UdpSocketState.Running;
                thread = new Thread(ReceiveLoop);
                thread.IsBackground = true;
                thread.Name = "UdpSocket " + localEndPoint;
                thread.Start();
                Raise(UdpEventType.SocketStarted, null, null, localEndPoint);
            }
        }

        /// <summary>Starts the handshake with a server. Raises Connected, or ConnectRefused / ConnectFailed.</summary>
        public void Connect(UdpEndPoint endPoint)
        {
            lock (sync)
            {
                if (state != UdpSocketState.Running || connections.ContainsKey(endPoint))
                {
                    Raise(UdpEventType.ConnectFailed, null, null, endPoint);
                    return;
                }
                UdpConnection c = new UdpConnection(this, endPoint, UdpConnectionState.Connecting);
                connections[endPoint] = c;
                c.connectAttempts = 1;
                c.lastConnectRequest = Now;
                SendRaw(endPoint, new byte[] { KindConnectRequest });
            }
        }

        /// <summary>Sends a disconnect notice on every connection (each raises Disconnected) and closes the socket.</summary>
        public void Close()
        {
            lock (sync)
            {
                foreach (UdpConnection c in new List<UdpConnection>(connections.Values))
                {
                    if (c.state == UdpConnectionState.Connected)
                        c.Disconnect();
                    else
                        Drop(c);
                }
                if (socket != null)
                    socket.Close();
                socket = null;
                if (state != UdpSocketState.Error)
                    state = UdpSocketState.Shutdown;
            }
        }

        /// <summary>Hands out the next event, if any. Never blocks.</summary>
        public bool Poll(out UdpEvent ev)
        {
            while (true)
            {
                lock (sync)
                {
                    if (events.Count == 0)
                    {
                        ev = default(UdpEvent);
                        return false;
                    }
                    ev = events.Dequeue();
                }
                if (ev.Payload == null)
                    return true;

                // A received object: unpacked here, on the polling thread. A serializer that returns false drops it.
                try
                {
                    object o = null;
                    if (serializer.Unpack(new UdpStream(ev.Payload, ev.Payload.Length), ref o))
                    {
                        ev.Object = o;
                        ev.Payload = null;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("UdpSocket: dropped an object from " + ev.EndPoint + " that could not be unpacked: " + e.Message);
                }
            }
        }

        // ---- called with the lock held ----

        internal void Raise(UdpEventType type, UdpConnection c, object o, UdpEndPoint ep, UdpSendFailReason reason = UdpSendFailReason.None)
        {
            UdpEvent ev = new UdpEvent();
            ev.EventType = type;
            ev.Connection = c;
            ev.Object = o;
            ev.EndPoint = ep;
            ev.FailedReason = reason;
            events.Enqueue(ev);
        }

        internal bool SendRaw(UdpEndPoint to, byte[] datagram)
        {
            if (socket == null)
                return false;
            try
            {
                socket.SendTo(datagram, to.ToIPEndPoint());
                statistics.BytesSent += (uint)datagram.Length;
                statistics.PacketsSent++;
                UdpConnection c;
                if (connections.TryGetValue(to, out c))
                    c.lastSent = Now;
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        internal void Drop(UdpConnection c)
        {
            c.state = UdpConnectionState.Disconnected;
            c.pending.Clear();
            connections.Remove(c.RemoteEndPoint);
        }

        /// <summary>Packs and sends one object on a connection (UdpConnection.Send).</summary>
        internal void SendObject(UdpConnection c, object o)
        {
            lock (sync)
            {
                if (c.state != UdpConnectionState.Connected || socket == null)
                {
                    Raise(UdpEventType.ObjectSendFailed, c, o, c.RemoteEndPoint, UdpSendFailReason.NotConnected);
                    return;
                }
                UdpStream stream = new UdpStream(config.MaxObjectSize);
                object packed = o;
                try
                {
                    if (!serializer.Pack(stream, ref packed))
                    {
                        Raise(UdpEventType.ObjectRejected, c, o, c.RemoteEndPoint, UdpSendFailReason.SerializerReturnedFalse);
                        return;
                    }
                }
                catch (UdpStreamException)
                {
                    Raise(UdpEventType.ObjectSendFailed, c, o, c.RemoteEndPoint, UdpSendFailReason.StreamOverflow);
                    return;
                }
                int size = stream.Position / 8;
                uint seq = ++c.lastSequence;
                byte[] datagram = new byte[5 + size];
                datagram[0] = KindData;
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(new Span<byte>(datagram, 1, 4), seq);
                Buffer.BlockCopy(stream.Data, 0, datagram, 5, size);
                if (!SendRaw(c.RemoteEndPoint, datagram))
                {
                    Raise(UdpEventType.ObjectSendFailed, c, o, c.RemoteEndPoint, UdpSendFailReason.SocketError);
                    return;
                }
                c.pending[seq] = new KeyValuePair<object, long>(o, Now);
                Raise(UdpEventType.ObjectSent, c, o, c.RemoteEndPoint);
            }
        }

        // ---- background thread ----

        void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                Socket s = socket;
                if (s == null)
                    return;
                try
                {
                    while (s.Poll(10000, SelectMode.SelectRead))
                    {
                        int n = s.ReceiveFrom(buffer, ref from);
                        lock (sync)
                        {
                            if (socket == null)
                                return;
                            statistics.BytesReceived += (uint)n;
                            statistics.PacketsReceived++;
                            Handle(UdpEndPoint.From((IPEndPoint)from), buffer, n);
                        }
                    }
                }
                catch (SocketException)
                {
                    // e.g. a port-unreachable notice for an earlier datagram: keep listening
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (sync)
                {
                    if (socket == null)
                        return;
                    RunTimers();
                }
            }
        }

        void Handle(UdpEndPoint from, byte[] data, int n)
        {
            if (n < 1)
                return;
            UdpConnection c;
            connections.TryGetValue(from, out c);
            if (c != null)
                c.lastReceived = Now;
            switch (data[0])
            {
                case KindConnectRequest:
                    if (c != null)
                    {
                        if (c.state == UdpConnectionState.Connected && c.incoming)
                            SendRaw(from, new byte[] { KindAccept });    // our accept was lost: say it again
                        return;
                    }
                    if (config.ConnectionLimit >= 0 && connections.Count >= config.ConnectionLimit)
                    {
                        SendRaw(from, new byte[] { KindRefuse });
                        return;
                    }
                    c = new UdpConnection(this, from, UdpConnectionState.Connected);
                    c.incoming = true;
                    connections[from] = c;
                    SendRaw(from, new byte[] { KindAccept });
                    Raise(UdpEventType.Connected, c, null, from);
                    return;
                case KindAccept:
                    if (c != null && c.state == UdpConnectionState.Connecting)
                    {
                        c.state = UdpConnectionState.Connected;
                        Raise(UdpEventType.Connected, c, null, from);
                    }
                    return;
                case KindRefuse:
                    if (c != null && c.state == UdpConnectionState.Connecting)
                    {
                        Drop(c);
                        Raise(UdpEventType.ConnectRefused, c, null, from);
                    }
                    return;
                case KindDisconnect:
                    if (c != null && c.state == UdpConnectionState.Connected)
                    {
                        Drop(c);
                        Raise(UdpEventType.Disconnected, c, null, from);
                    }
                    return;
                case KindData:
                    if (n < 5)
                        return;
                    if (c == null || c.state != UdpConnectionState.Connected)
                    {
                        SendRaw(from, new byte[] { KindDisconnect });    // a peer we do not know: tell it so
                        return;
                    }
                    SendRaw(from, new byte[] { KindAck, data[1], data[2], data[3], data[4] });
                    byte[] payload = new byte[n - 5];
                    Buffer.BlockCopy(data, 5, payload, 0, payload.Length);
                    UdpEvent ev = new UdpEvent();
                    ev.EventType = UdpEventType.ObjectReceived;
                    ev.Connection = c;
                    ev.EndPoint = from;
                    ev.Payload = payload;
                    events.Enqueue(ev);
                    return;
                case KindAck:
                    if (n < 5 || c == null)
                        return;
                    uint seq = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(data, 1, 4));
                    KeyValuePair<object, long> sent;
                    if (c.pending.TryGetValue(seq, out sent))
                    {
                        c.pending.Remove(seq);
                        Raise(UdpEventType.ObjectDelivered, c, sent.Key, from);
                    }
                    return;
                case KindKeepAlive:
                    if (c == null)
                        SendRaw(from, new byte[] { KindDisconnect });
                    return;
            }
        }

        void RunTimers()
        {
            long now = Now;
            foreach (UdpConnection c in new List<UdpConnection>(connections.Values))
            {
                if (c.state == UdpConnectionState.Connecting)
                {
                    if (now - c.lastConnectRequest < config.ConnectRequestTimeout)
                        continue;
                    if (c.connectAttempts >= config.ConnectRequestAttempts)
                    {
                        Drop(c);
                        Raise(UdpEventType.ConnectFailed, c, null, c.RemoteEndPoint);
                        continue;
                    }
                    c.connectAttempts++;
                    c.lastConnectRequest = now;
                    SendRaw(c.RemoteEndPoint, new byte[] { KindConnectRequest });
                    continue;
                }

                if (now - c.lastReceived > config.ConnectionTimeout)
                {
                    Drop(c);
                    Raise(UdpEventType.Disconnected, c, null, c.RemoteEndPoint);
                    continue;
                }
                List<uint> lost = null;
                foreach (KeyValuePair<uint, KeyValuePair<object, long>> p in c.pending)
                {
                    if (now - p.Value.Value > config.PacketTimeout)
                    {
                        if (lost == null) lost = new List<uint>();
                        lost.Add(p.Key);
                    }
                }
                if (lost != null)
                {
                    lost.Sort();
                    foreach (uint seq in lost)
                    {
                        Raise(UdpEventType.ObjectLost, c, c.pending[seq].Key, c.RemoteEndPoint);
                        c.pending.Remove(seq);
                    }
                }
                if (now - c.lastSent > config.KeepAliveInterval)
                    SendRaw(c.RemoteEndPoint, new byte[] { KindKeepAlive });
            }
        }

        internal object Sync { get { return sync; } }
    }

    /// <summary>One link between two sockets. The same object stands for the peer until it disconnects.</summary>
    public class UdpConnection
    {
        readonly UdpSocket socket;
        readonly UdpEndPoint remoteEndPoint;
        internal UdpConnectionState state;
        internal bool incoming;
        internal uint lastSequence;
        internal int connectAttempts;
        internal long lastConnectRequest, lastReceived, lastSent;
        internal readonly Dictionary<uint, KeyValuePair<object, long>> pending = new Dictionary<uint, KeyValuePair<object, long>>();

        internal UdpConnection(UdpSocket socket, UdpEndPoint remote, UdpConnectionState state)
        {
            this.socket = socket;
            remoteEndPoint = remote;
            this.state = state;
            lastReceived = lastSent = socket.Now;
        }

        public UdpEndPoint RemoteEndPoint { get { return remoteEndPoint; } }
        public UdpConnectionState State { get { return state; } }

        /// <summary>Packs and sends the object: later ObjectDelivered or ObjectLost, now ObjectSent or a failure event.</summary>
        public void Send(object o)
        {
            socket.SendObject(this, o);
        }

        /// <summary>Sends a disconnect notice; both sides raise Disconnected. Objects still unacknowledged are forgotten.</summary>
        public void Disconnect()
        {
            lock (socket.Sync)
            {
                if (state == UdpConnectionState.Disconnected)
                    return;
                bool wasConnected = state == UdpConnectionState.Connected;
                if (wasConnected)
                    socket.SendRaw(remoteEndPoint, new byte[] { UdpSocket.KindDisconnect });
                socket.Drop(this);
                if (wasConnected)
                    socket.Raise(UdpEventType.Disconnected, this, null, remoteEndPoint);
            }
        }

        public override string ToString()
        {
            return "[UdpConnection " + remoteEndPoint + "]";
        }
    }
}

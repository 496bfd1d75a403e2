// Working replacement for UdpKit's value types (addresses, end points, config, events, bit stream, serializer base).
using System;
using System.Buffers.Binary;

namespace UdpKit
{
    /// <summary>Socket states. Running and Started are one state under the two names the callers use.</summary>
    public enum UdpSocketState
    {
        Created,
        Running,
        Started = Running,
        Shutdown,
        Error
    }

    /// <summary>
    /// Event kinds. UDPManager and NetworkTesting name some of them differently; the aliases share a value.
    /// Raised here: SocketStarted, SocketStartFailed, Connected, ConnectFailed, ConnectRefused, Disconnected,
    /// ObjectSent, ObjectDelivered, ObjectLost, ObjectReceived, ObjectRejected, ObjectSendFailed.
    /// ConnectRequest, BytesDelivered and PingObtained are never raised (requests are accepted automatically).
    /// </summary>
    public enum UdpEventType
    {
        SocketStarted,
        SocketStartFailed,
        SocketStartupFailed = SocketStartFailed,
        ConnectRequest,
        Connected,
        Connect = Connected,
        ConnectFailed,
        ConnectRefused,
        Disconnected,
        Disconnect = Disconnected,
        ObjectSent,
        ObjectDelivered,
        ObjectLost,
        ObjectReceived,
        ObjectRejected,
        ObjectSendFailed,
        BytesDelivered,
        PingObtained
    }

    public enum UdpSendFailReason
    {
        None,
        NotConnected,
        SerializerReturnedFalse,
        StreamOverflow,
        SocketError
    }

    public enum UdpConnectionState
    {
        Connecting,
        Connected,
        Disconnected
    }

    /// <summary>Times are in milliseconds.</summary>
    public class UdpConfig
    {
        public int ConnectionLimit = 64;
        public int ConnectRequestTimeout = 1000;    // wait before a connect request is sent again
        public int ConnectRequestAttempts = 5;      // requests sent before ConnectFailed
        public int ConnectionTimeout = 5000;        // silence before a connection is dropped as Disconnected
        public int KeepAliveInterval = 500;         // an idle connection sends a keep-alive this often
        public int PacketTimeout = 1000;            // an object not acknowledged within this is ObjectLost
        public int MaxObjectSize = 65000;           // bytes a packed object may take (one datagram, no fragments)
    }

    public class UdpSocketStatistics
    {
        public uint BytesSent;
        public uint BytesReceived;
        public uint PacketsSent;
        public uint PacketsReceived;
    }

    public abstract class UdpPlatform
    {
    }

    /// <summary>The platform backed by System.Net.Sockets.</summary>
    public class UdpPlatformManaged : UdpPlatform
    {
    }

    public struct UdpIPv4Address : IEquatable<UdpIPv4Address>
    {
        public readonly uint Packed;    // first byte of the dotted form in the high byte

        public static readonly UdpIPv4Address Any = new UdpIPv4Address(0u);
        public static readonly UdpIPv4Address Localhost = new UdpIPv4Address(127, 0, 0, 1);

        public UdpIPv4Address(uint packed) { Packed = packed; }
        public UdpIPv4Address(byte a, byte b, byte c, byte d) { Packed = ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d; }

        public byte Byte0 { get { return (byte)(Packed >> 24); } }
        public byte Byte1 { get { return (byte)(Packed >> 16); } }
        public byte Byte2 { get { return (byte)(Packed >> 8); } }
        public byte Byte3 { get { return (byte)Packed; } }

        public static UdpIPv4Address Parse(string address)
        {
            address = (address ?? "").Trim();
            if (address == "localhost")
                return Localhost;
            string[] parts = address.Split('.');
            if (parts.Length != 4)
                throw new FormatException("Not an IPv4 address: '" + address + "'");
            return new UdpIPv4Address(byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]));
        }

        public bool Equals(UdpIPv4Address other) { return Packed == other.Packed; }
        public override bool Equals(object obj) { return obj is UdpIPv4Address && Equals((UdpIPv4Address)obj); }
        public override int GetHashCode() { return (int)Packed; }
        public static bool operator ==(UdpIPv4Address a, UdpIPv4Address b) { return a.Packed == b.Packed; }
        public static bool operator !=(UdpIPv4Address a, UdpIPv4Address b) { return a.Packed != b.Packed; }
        public override string ToString() { return Byte0 + "." + Byte1 + "." + Byte2 + "." + Byte3; }
    }

    public struct UdpEndPoint : IEquatable<UdpEndPoint>
    {
        public readonly UdpIPv4Address Address;
        public readonly ushort Port;

        public static readonly UdpEndPoint Any = new UdpEndPoint(UdpIPv4Address.Any, 0);

        public UdpEndPoint(UdpIPv4Address address, ushort port) { Address = address; Port = port; }

        /// <summary>"a.b.c.d:port"; a missing port is 0.</summary>
        public static UdpEndPoint Parse(string endPoint)
        {
            endPoint = (endPoint ?? "").Trim();
            int colon = endPoint.LastIndexOf(':');
            if (colon < 0)
                return new UdpEndPoint(UdpIPv4Address.Parse(endPoint), 0);
            return new UdpEndPoint(UdpIPv4Address.Parse(endPoint.Substring(0, colon)), ushort.Parse(endPoint.Substring(colon + 1).Trim()));
        }

        internal System.Net.IPEndPoint ToIPEndPoint()
        {
            return new System.Net.IPEndPoint(new System.Net.IPAddress(new byte[] { Address.Byte0, Address.Byte1, Address.Byte2, Address.Byte3 }), Port);
        }

        internal static UdpEndPoint From(System.Net.IPEndPoint ep)
        {
            byte[] b = ep.Address.MapToIPv4().GetAddressBytes();
            return new UdpEndPoint(new UdpIPv4Address(b[0], b[1], b[2], b[3]), (ushort)ep.Port);
        }

        public bool Equals(UdpEndPoint other) { return Address == other.Address && Port == other.Port; }
        public override bool Equals(object obj) { return obj is UdpEndPoint && Equals((UdpEndPoint)obj); }
        public override int GetHashCode() { return (int)Address.Packed ^ (Port << 16); }
        public static bool operator ==(UdpEndPoint a, UdpEndPoint b) { return a.Equals(b); }
        public static bool operator !=(UdpEndPoint a, UdpEndPoint b) { return !a.Equals(b); }
        public override string ToString() { return Address + ":" + Port; }
    }

    /// <summary>One thing that happened on a socket, handed out by UdpSocket.Poll.</summary>
    public struct UdpEvent
    {
        public UdpEventType EventType;
        public UdpConnection Connection;    // the connection it concerns (null for socket events)
        public object Object;               // the object sent, delivered, lost, rejected, failed or received
        public UdpSendFailReason FailedReason;
        public UdpEndPoint EndPoint;        // the local end point for socket events, else the remote one

        internal byte[] Payload;            // received bytes, unpacked in Poll
    }

    /// <summary>Packs objects into datagrams and back. One instance per socket, used on the polling thread.</summary>
    public abstract class UdpSerializer
    {
        public abstract bool Pack(UdpStream stream, ref object o);
        public abstract bool Unpack(UdpStream stream, ref object o);
    }

    /// <summary>Thrown when a UdpStream is read or written past its end.</summary>
    public class UdpStreamException : Exception
    {
        public UdpStreamException(string message) : base(message) { }
    }

    /// <summary>
    /// Byte buffer read and written in order. Position and Length count bits, as CanRead does; every
    /// value is whole bytes, little-endian.
    /// </summary>
    public class UdpStream
    {
        public byte[] Data;
        int pos;    // bytes
        int len;    // bytes

        /// <summary>A stream to write into, holding at most capacity bytes.</summary>
        public UdpStream(int capacity) { Data = new byte[capacity]; len = capacity; }

        /// <summary>A stream to read the bytes of a datagram from.</summary>
        public UdpStream(byte[] data, int length) { Data = data; len = length; }

        public int Position { get { return pos * 8; } set { pos = value / 8; } }
        public int Length { get { return len * 8; } }

        public bool CanRead() { return pos < len; }
        public bool CanRead(int bits) { return bits >= 0 && pos * 8L + bits <= len * 8L; }

        void Take(int bytes)
        {
            if (bytes < 0 || pos + bytes > len)
                throw new UdpStreamException("UdpStream overflow: " + bytes + " bytes at " + pos + " of " + len);
            pos += bytes;
        }

        public void WriteInt(int value) { Take(4); BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(Data, pos - 4, 4), value); }
        public int ReadInt() { Take(4); return BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(Data, pos - 4, 4)); }

        public void WriteByteArray(byte[] from) { WriteByteArray(from, 0, from.Length); }
        public void WriteByteArray(byte[] from, int offset, int count) { Take(count); Buffer.BlockCopy(from, offset, Data, pos - count, count); }

        /// <summary>Fills the whole of the given array.</summary>
        public void ReadByteArray(byte[] to) { ReadByteArray(to, 0, to.Length); }
        public void ReadByteArray(byte[] to, int offset, int count) { Take(count); Buffer.BlockCopy(Data, pos - count, to, offset, count); }
    }
}

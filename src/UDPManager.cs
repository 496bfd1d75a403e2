/*
 * Runs one UdpKit socket as either a game server or a client and turns its events into calls on
 * NetworkTrafficManager. StartServer or Connect recreates the socket. The first SocketStarted or
 * Connected event then fixes the static isServer role, which the send methods and the serializer
 * read. UpdateTick, when called, optionally tallies bytes per second and drains every queued
 * socket event. Snapshots travel through the nested SnapshotSerializer as a length prefix followed
 * by their protobuf bytes.
 */
using UdpKit;
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public class UDPManager : MonoBehaviour
{
    /// <summary>
    /// Null until the role is known, true once a listening socket has started and false once a
    /// client connection is made. It is static so the nested serializer and other classes can read
    /// it.
    /// </summary>
    public static bool? isServer;
    UdpSocket socket;
    /// <summary>
    /// Connections accepted while serving, added on Connected and removed on Disconnected.
    /// </summary>
    public List<UdpConnection> clients;
    /// <summary>
    /// The single connection to the server when acting as a client.
    /// </summary>
    UdpConnection clientConnection;
    public NetworkTrafficManager networkTrafficMgr;
    /// <summary>
    /// Set by Connect and cleared by StartServer; tells the Connected and SocketStarted handlers
    /// whether this side is the client or the server.
    /// </summary>
    bool tryingToConnect = false;

    /// <summary>
    /// Bytes counted since the current one-second bucket opened.
    /// </summary>
    int currentSecondUpload = 0;
    int currentSecondDownload = 0;
    float currentSecondTimer = 0;

    /// <summary>
    /// Static per-second byte totals, one entry for each bucket completed while tracking is on.
    /// </summary>
    public static List<int> uploadPerSecond;
    public static List<int> downloadPerSecond;

    /// <summary>
    /// Socket byte counters as of the previous tick; the difference from the current counters is
    /// what each tick adds.
    /// </summary>
    uint lastUploadVal = 0;
    uint lastDownloadVal = 0;

    bool isTrackingBandwidth = false;

    void Awake()
    {
        // Awake resets the statics too, because static values outlive any earlier instance.
        clientConnection = null;
        isServer = null;
        uploadPerSecond = null;
        downloadPerSecond = null;
        clients = new List<UdpConnection>();
        InitializeSocket();
    }

    void InitializeSocket()
    {
        UdpConfig config = new UdpConfig();
        // The config caps the socket at 10 connections.
        config.ConnectionLimit = 10;
        // Closes any previous socket before creating the new one, so only one socket is in use.
        if (socket != null)
        {
            socket.Close();
            socket = null;
        }
        
        // Every object sent or received passes through SnapshotSerializer, whose Pack casts it to
        // Snapshot, so only snapshots may be sent.
        socket = UdpSocket.Create<UdpPlatformManaged, SnapshotSerializer>(config);
    }

    void OnApplicationQuit()
    {
        Disconnect();
    }

    public void StartServer()
    {
        // A running socket means a session is already up, so no new server is started.
        if (socket.State == UdpSocketState.Running)
            return;

        if (socket.State == UdpSocketState.Error)
            InitializeSocket();

        // The socket is recreated either way, so every start begins from a fresh socket.
        InitializeSocket();
        // Cleared so the SocketStarted event marks this side as the server and later Connected
        // events count as incoming clients.
        tryingToConnect = false;

        string serverIP = ConfigManager.ReadString("Server", "IP");
        string serverPort = ConfigManager.Read("Server", "Port").ToString();
        //use command line IP instead
        string commandLineIP = CommandLineReader.GetCustomArgument("ip");
        // A non-empty command-line ip or port takes precedence over the config value; each falls
        // back to the config on its own.
        if (commandLineIP != string.Empty)
        {
            serverIP = commandLineIP;
        }
        else
        {
            Debug.Log("No command line IP provided, using config");
        }

        //use command line port instead
        string commandLinePort = CommandLineReader.GetCustomArgument("port");
        if (commandLinePort != string.Empty)
        {
            serverPort = commandLinePort;
        }
        else
        {
            Debug.Log("No command line port provided, using config");
        }

        string fullEndPoint = serverIP + ":" + serverPort;
        Debug.Log("Starting server at " + fullEndPoint);
        UdpEndPoint endpoint = UdpEndPoint.Parse(fullEndPoint);
        socket.Start(endpoint);
    }

    public void Connect(string ip, string port)
    {
        if (socket.State == UdpSocketState.Running)
        {
            Debug.Log("aborted connect, socket already running");
            // When no role has been fixed yet, the running socket is replaced before the menu is
            // asked to retry.
            if (isServer == null)
            {
                InitializeSocket();
            }
            networkTrafficMgr.menuMgr.RetryConnection();
            return;
        }

        if (socket.State == UdpSocketState.Error)
            InitializeSocket();

        InitializeSocket();
        // Set so the following Connected event fixes the client role and SocketStarted does not
        // mark this side as the server.
        tryingToConnect = true;

        string fullEndPoint = ip + ":" + port;
        Debug.Log("Connecting to server at " + fullEndPoint);
        UdpEndPoint endPoint = UdpEndPoint.Parse(fullEndPoint);
        // The local socket binds to any endpoint and then connects out to the server.
        socket.Start(UdpEndPoint.Any);
        socket.Connect(endPoint);
    }

    /// <summary>
    /// Closes the client connection, every accepted client and the socket, then notifies the master
    /// server manager; also runs on application quit.
    /// </summary>
    public void Disconnect()
    {
        if (clientConnection != null)
        {
            clientConnection.Disconnect();
        }

        if (clients != null)
        {
            for (int i = 0; i < clients.Count; i++)
            {
                clients[i].Disconnect();
            }
        }

        socket.Close();
        networkTrafficMgr.masterServerMgr.OnDisconnectServer();
    }

    public void SendToClient(NetworkTrafficManager.Snapshot snapshotToSend, UdpConnection targetPlayer)
    {
        // Only a server sends to clients; while the role is still null nothing is sent or logged.
        if (isServer == true)
        {
            targetPlayer.Send(snapshotToSend);
        }
        else if (isServer == false)
        {
            Debug.LogError("client SHOULDNT SEND STUFF TO client!");
        }
    }

    public void SendToServer(NetworkTrafficManager.Snapshot snapshotToSend)
    {
        // Requires an established client connection; the role check below then drops sends from a
        // server or from an unset role.
        if (clientConnection == null) { Debug.LogError("clientConnection is null"); return; }

        if (isServer == true)
        {
            Debug.LogError("SERVER SHOULDNT SEND STUFF TO SERVER!");
        }
        else if (isServer == false)
        {
            clientConnection.Send(snapshotToSend);
        }
    }

    public void StartTrackingBandwidth()
    {
        // Fresh lists and a baseline taken from the current counters keep bytes sent before
        // tracking began out of the totals.
        uploadPerSecond = new List<int>();
        downloadPerSecond = new List<int>();
        lastUploadVal = socket.Statistics.BytesSent;
        lastDownloadVal = socket.Statistics.BytesReceived;

        isTrackingBandwidth = true;
    }

    public void StopTrackingBandwidth()
    {
        isTrackingBandwidth = false;
    }

    void Update()
    {
    }

    public void UpdateTick()
    {
        if (socket == null)
        {
            return;
        }

        if (isTrackingBandwidth)
        {
            // Recreated if an Awake has cleared the static lists since tracking started.
            if (uploadPerSecond == null)
                uploadPerSecond = new List<int>();
            if (downloadPerSecond == null)
                downloadPerSecond = new List<int>();

            // The unsigned counter difference is cast to int before it is added.
            currentSecondUpload += (int)(socket.Statistics.BytesSent - lastUploadVal);
            currentSecondDownload += (int)(socket.Statistics.BytesReceived - lastDownloadVal);

            lastUploadVal = socket.Statistics.BytesSent;
            lastDownloadVal = socket.Statistics.BytesReceived;

            // A bucket closes on the first tick whose timer already exceeds one second and
            // includes that tick's bytes; with 0.02 s ticks that takes about 51 ticks, so each
            // bucket runs slightly over a second.
            if (currentSecondTimer > 1f)
            {
                uploadPerSecond.Add(currentSecondUpload);
                downloadPerSecond.Add(currentSecondDownload);

                currentSecondTimer = 0;
                currentSecondUpload = 0;
                currentSecondDownload = 0;
            }

            currentSecondTimer += Time.deltaTime;
        }

        UdpEvent ev;
        // Poll is repeated until it reports no event, draining every event queued since the last
        // tick.
        while (socket.Poll(out ev))
        {
            switch
            (ev.EventType)
            {
                case UdpEventType.Connected:
                    {
                        // Without a pending Connect this side is serving, so the connection is a
                        // new client.
                        if (!tryingToConnect)
                        {
                            LogStuff("Client connect from " + ev.Connection.RemoteEndPoint.ToString());
                            clients.Add(ev.Connection);
                            networkTrafficMgr.OnUdpPlayerConnected(ev.Connection);
                        }
                        else
                        {
                            // The client role is fixed here, on the first successful connection.
                            isServer = false;
                            clientConnection = ev.Connection;
                            LogStuff("Connected to server");
                            networkTrafficMgr.OnUdpConnectedToServer();
                        }
                        break;
                    }
                case UdpEventType.ObjectSent:
                    {
                        break;
                    }
                case UdpEventType.BytesDelivered:
                    {
                        break;
                    }
                case UdpEventType.ObjectReceived:
                    {
                        // Received objects are the Snapshots produced by Unpack, passed on with
                        // the connection they came from.
                        networkTrafficMgr.ReceiveSnapshot(ev.Object, ev.Connection);
                        break;
                    }
                case UdpEventType.ConnectFailed:
                    {
                        LogStuff("Connection failed");
                        // The flag tells NetworkTrafficManager whether the server refused the
                        // attempt (true) or the attempt simply failed (false).
                        networkTrafficMgr.OnUdpFailedToConnect(false);
                        break;
                    }
                case UdpEventType.ConnectRefused:
                    {
                        LogStuff("Connection refused");
                        networkTrafficMgr.OnUdpFailedToConnect(true);
                        break;
                    }
                case UdpEventType.ConnectRequest:
                    {
                        LogStuff("Connection request");
                        break;
                    }
                case UdpEventType.Disconnected:
                    {
                        // A disconnect that arrives before any role is set is ignored.
                        if (isServer == true)
                        {
                            networkTrafficMgr.OnUdpPlayerDisconnected(ev.Connection);
                            LogStuff("Client disconnected " + ev.Connection.RemoteEndPoint.ToString());
                            clients.Remove(ev.Connection);
                            // The advertised player count follows the client list and is pushed to
                            // the master server only when not in LAN mode.
                            NetworkTrafficManager.activeServerInfo.playerCount = clients.Count;
                            if (!ConfigManager.ReadBool("Server", "LAN"))
                            {
                                networkTrafficMgr.masterServerMgr.OnPlayerCountUpdate();
                            }
                        }
                        else if (isServer == false)
                        {
                            clientConnection = null;
                            LogStuff("Disconnected from server");
                            networkTrafficMgr.OnUdpDisconnectedFromServer();
                        }

                        break;
                    }
                case UdpEventType.ObjectLost:
                    {
                        // Lost and rejected sends are both reported as failed catch-ups.
                        networkTrafficMgr.OnCatchupFailed(ev.Object, ev.Connection);
                        Debug.Log("///////////// object send lost ");
                        break;
                    }
                case UdpEventType.ObjectRejected:
                    {
                        networkTrafficMgr.OnCatchupFailed(ev.Object, ev.Connection);
                        Debug.Log("///////////// object send rejected");
                        break;
                    }
                case UdpEventType.ObjectSendFailed:
                    {
                        // Failures whose reason is NotConnected are ignored. Any other failure is
                        // logged with the names of the RPCs in the snapshot, handed to
                        // OnCatchupFailed and reported under this side's role.
                        if (ev.FailedReason.ToString() != "NotConnected")
                        {
                            Debug.Log("///////////// object send failed because " + ev.FailedReason.ToString());
                            NetworkTrafficManager.Snapshot failedSnapshot = (NetworkTrafficManager.Snapshot)ev.Object;
                            string failedRpcString = "Failed RPCS:";
                            for (int i = 0; i < failedSnapshot.rpcUpdates.Count; i++)
                            {
                                failedRpcString += "\n" + failedSnapshot.rpcUpdates[i].rpcName;
                            }
                            Debug.LogError(failedRpcString);
                            if (ev.FailedReason.ToString() != "NotConnected")
                            {
                                networkTrafficMgr.OnCatchupFailed(ev.Object, ev.Connection);
                                if (isServer == true)
                                {
                                    LogManager.SendReport("Server failed to send packet " + ev.FailedReason.ToString());
                                }
                                else if (isServer == false)
                                {
                                    LogManager.SendReport("Client failed to send packet " + ev.FailedReason.ToString());
                                }
                            }
                        }
                        break;
                    }
                case UdpEventType.ObjectDelivered:
                    {
                        break;
                    }
                case UdpEventType.PingObtained:
                    {
                        break;
                    }
                case UdpEventType.SocketStartFailed:
                    {
                        LogStuff("socket startup failed");
                        break;
                    }
                case UdpEventType.SocketStarted:
                    {
                        LogStuff("socket started");
                        if (!tryingToConnect)
                        {
                            // A socket that started without a pending Connect is a server, so the
                            // server role is fixed here.
                            isServer = true;
                            networkTrafficMgr.OnUdpServerInitialized();
                        }
                        break;
                    }
            }
        }
    }

    void OnObjectReceived(object newObj)
    {

    }

    void LogStuff(string newLog)
    {
    }

    /// <summary>
    /// Converts Snapshots to and from wire bytes with protobuf-net, framing each one with an int
    /// length prefix.
    /// </summary>
    public class SnapshotSerializer : UdpSerializer
    {
        public SnapshotSerializer()
        {

        }

        public override bool Pack(UdpStream stream, ref object o)
        {
            NetworkTrafficManager.Snapshot newSnapshot = (NetworkTrafficManager.Snapshot)o;

            // Serializes into a memory buffer first because the length has to be written before
            // the bytes.
            Stream buffer = new MemoryStream();

            Serializer.Serialize<NetworkTrafficManager.Snapshot>(buffer, newSnapshot);

            byte[] snapshotBytes = StreamToByteArray(buffer);

            // The length prefix lets Unpack allocate and read exactly this many bytes.
            stream.WriteInt(snapshotBytes.Length);
            stream.WriteByteArray(snapshotBytes);

            return true;
        }

        public override bool Unpack(UdpStream stream, ref object o)
        {
            int snapshotLength = stream.ReadInt();
            // Rejects the packet if the length is negative, if multiplying it by eight would
            // overflow an int, or if CanRead reports that fewer than length times eight remain;
            // returning false drops the packet.
            if (snapshotLength < 0 || snapshotLength > int.MaxValue / 8 || !stream.CanRead(snapshotLength * 8))
            {
                return false;
            }

            byte[] snapshotBytes = new byte[snapshotLength];
            stream.ReadByteArray(snapshotBytes);

            NetworkTrafficManager.Snapshot unpackedSnapshot = Serializer.Deserialize<NetworkTrafficManager.Snapshot>(ByteArrayToStream(snapshotBytes));
            // The deserialized snapshot replaces o and becomes the object of the ObjectReceived
            // event.
            o = unpackedSnapshot;

            NetworkTrafficManager.Snapshot final = unpackedSnapshot;

            // A snapshot may arrive before the role is set; an unset role is described as client.
            bool serverToggle = isServer == true;
            // Builds a text summary holding the sequence id, byte size, the count of each non-null
            // update list, and every RPC name with its parameter length.
            String snapshotMessage = "Received Snapshot " + (serverToggle ? "as server " : "as client ") + final.sequenceId + " data:\nSize: " + snapshotBytes.Length; 
            if (final.positionUpdates != null)
            {
                snapshotMessage += "\nPosition updates: " + final.positionUpdates.Count;
            }
            if (final.rotationUpdates != null)
            {
                snapshotMessage += "\nRotation updates: " + final.rotationUpdates.Count;
            }
            if (final.rpcUpdates != null)
            {
                snapshotMessage += "\nRPC updates: " + final.rpcUpdates.Count;
                for (int i = 0; i < final.rpcUpdates.Count; i++)
                {
                    snapshotMessage += "\nRPC: " + final.rpcUpdates[i].rpcName;
                    if (final.rpcUpdates[i].rpcParams != null)
                    {
                        snapshotMessage += "\nRPC param size: " + final.rpcUpdates[i].rpcParams.Length;
                    }
                }
            }
            return true;
        }

        public static byte[] StreamToByteArray(Stream targetStream)
        {
            // Rewinds first, since serializing leaves the position at the end of the stream.
            targetStream.Position = 0;
            byte[] output = new byte[targetStream.Length];
            int currentWritten = 0;
            // Read may return fewer bytes than requested, so the loop repeats until the whole
            // length is copied.
            while (currentWritten < targetStream.Length)
            {
                currentWritten += targetStream.Read(output, currentWritten, (int)targetStream.Length - currentWritten);
            }
            return output;
        }

        public static Stream ByteArrayToStream(byte[] targetByteArray)
        {
            return new MemoryStream(targetByteArray);
        }
    }
}

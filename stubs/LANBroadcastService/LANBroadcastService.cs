// Working replacement for the LANBroadcastService component: UDP announce and search, on the loopback address by default.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// A server announces itself every announceInterval seconds with one datagram to broadcastAddress:broadcastPort;
/// a searcher listens on that port for searchDuration seconds and hands the servers it heard, once each, to its
/// callback as HostData[] (from Update, on the main thread). The address is 127.0.0.1 unless the environment
/// variable GAME_LAN_BROADCAST_ADDRESS names another (e.g. 255.255.255.255 on a real LAN).
/// The announced data comes from AnnounceInfo, which the scene sets (the component's announce settings).
/// An announced IP of 0.0.0.0 or empty is replaced by the address the datagram came from.
/// </summary>
public class LANBroadcastService : MonoBehaviour
{
    const string Magic = "LANBROADCAST1";

    public int broadcastPort = 22043;
    public float announceInterval = 1f;
    public float searchDuration = 2.5f;

    /// <summary>What a server announces (read at every announce); nothing is announced while it is unset.</summary>
    public static Func<HostData> AnnounceInfo;

    UdpClient announcer;
    float nextAnnounce;
    UdpClient listener;
    float searchEnd;
    Action<HostData[]> searchCallback;
    readonly Dictionary<string, HostData> found = new Dictionary<string, HostData>();

    public static string BroadcastAddress
    {
        get
        {
            string a = Environment.GetEnvironmentVariable("GAME_LAN_BROADCAST_ADDRESS");
            return string.IsNullOrEmpty(a) ? "127.0.0.1" : a.Trim();
        }
    }

    public void StartAnnounceBroadCasting()
    {
        StopBroadCasting();
        announcer = new UdpClient(AddressFamily.InterNetwork);
        announcer.EnableBroadcast = true;
        nextAnnounce = 0f;
        Debug.Log("LANBroadcastService: announcing to " + BroadcastAddress + ":" + broadcastPort);
    }

    /// <summary>Listens for announcements; the callback gets every server heard (an empty array when none).</summary>
    public void StartSearchBroadCasting2(Action<HostData[]> callback)
    {
        StopBroadCasting();
        found.Clear();
        searchCallback = callback;
        searchEnd = Time.realtimeSinceStartup + searchDuration;
        try
        {
            listener = new UdpClient(AddressFamily.InterNetwork);
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            IPAddress bindTo = BroadcastAddress == "127.0.0.1" ? IPAddress.Loopback : IPAddress.Any;
            listener.Client.Bind(new IPEndPoint(bindTo, broadcastPort));
        }
        catch (SocketException e)
        {
            Debug.LogWarning("LANBroadcastService: cannot listen on port " + broadcastPort + ": " + e.Message);
            CloseListener();
        }
    }

    public void StopBroadCasting()
    {
        if (announcer != null)
            announcer.Close();
        announcer = null;
        CloseListener();
        searchCallback = null;
    }

    void CloseListener()
    {
        if (listener != null)
            listener.Close();
        listener = null;
    }

    void Update()
    {
        if (announcer != null && Time.realtimeSinceStartup >= nextAnnounce)
        {
            nextAnnounce = Time.realtimeSinceStartup + announceInterval;
            Announce();
        }

        if (searchCallback == null)
            return;
        while (listener != null && listener.Available > 0)
        {
            IPEndPoint from = null;
            try
            {
                Read(listener.Receive(ref from), from);
            }
            catch (SocketException)
            {
            }
        }
        if (Time.realtimeSinceStartup >= searchEnd)
        {
            Action<HostData[]> callback = searchCallback;
            HostData[] hosts = new List<HostData>(found.Values).ToArray();
            CloseListener();
            searchCallback = null;
            callback(hosts);
        }
    }

    void OnDestroy()
    {
        StopBroadCasting();
    }

    void Announce()
    {
        HostData h = AnnounceInfo != null ? AnnounceInfo() : null;
        if (h == null)
            return;
        string text = Magic + "\n" + h.gameName + "\n" + (h.ip != null ? string.Join("", h.ip) : "") + "\n" + h.port + "\n" +
            h.connectedPlayers + "\n" + h.playerLimit + "\n" + h.comment + "\n" + h.gameType + "\n" + h.guid;
        byte[] data = Encoding.UTF8.GetBytes(text);
        try
        {
            announcer.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(BroadcastAddress), broadcastPort));
        }
        catch (SocketException e)
        {
            Debug.LogWarning("LANBroadcastService: announce failed: " + e.Message);
        }
    }

    void Read(byte[] data, IPEndPoint from)
    {
        string[] f = Encoding.UTF8.GetString(data).Split('\n');
        int port, players, limit;
        if (f.Length < 9 || f[0] != Magic || !int.TryParse(f[3], out port))
            return;
        int.TryParse(f[4], out players);
        int.TryParse(f[5], out limit);
        HostData h = new HostData();
        h.gameName = f[1];
        h.ip = new string[] { f[2] == "" || f[2] == "0.0.0.0" ? from.Address.ToString() : f[2] };
        h.port = port;
        h.connectedPlayers = players;
        h.playerLimit = limit;
        h.comment = f[6];
        h.gameType = f[7];
        h.guid = f[8];
        found[h.ip[0] + ":" + port] = h;
    }
}

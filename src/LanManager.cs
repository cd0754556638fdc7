using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Finds and advertises rooms on the local network over UDP. The server answers every ping with
/// "gameName|players"; the client pings each host address of this device's /24 network and keeps each
/// answer in _details at its sender's index in _addresses. No broadcast, no interface listing:
/// the device address comes from Network.player.ipAddress.
/// </summary>
public class LanManager {

    public bool _isSearching = false;
    public float _percentSearching = 0;
    public List<string> _addresses = new List<string>();
    public List<string> _details = new List<string>();

    //game time to wait for answers, and the real time that has to pass after the pings as well
    private const float waitSeconds = 0.5f;
    private const int minRealWaitMs = 250;
    private const string pingMessage = "ping";

    //one device advertises one room: a newer server replaces an older one, whoever opened it
    private static LanManager serverOwner;

    private Socket client;
    private Socket server;
    private Thread serverThread;

    //the host addresses (1 to 254) of this device's /24 network
    public void ScanHost()
    {
        _addresses = new List<string>();
        _details = new List<string>();

        IPAddress device;
        if (!IPAddress.TryParse(Network.player.ipAddress, out device) || device.AddressFamily != AddressFamily.InterNetwork) {
            Debug.Log("LanManager: no IPv4 device address");
            return;
        }

        byte[] b = device.GetAddressBytes();
        for (int i = 1; i < 255; i++) {
            _addresses.Add(b[0] + "." + b[1] + "." + b[2] + "." + i);
            _details.Add(null);
        }
    }

    //SERVER
    //-------------------------------------------------------------------------
    public void StartServer(int port, string gameName)
    {
        if (serverOwner != null) serverOwner.CloseServer();
        CloseServer();

        IPAddress device;
        if (!IPAddress.TryParse(Network.player.ipAddress, out device)) device = IPAddress.Loopback;

        Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        s.ReceiveTimeout = 200;
        try {
            s.Bind(new IPEndPoint(device, port));
        } catch (SocketException e) {
            Debug.Log("LanManager: cannot open server on port " + port + ": " + e.Message);
            s.Close();
            return;
        }

        server = s;
        serverOwner = this;

        serverThread = new Thread(() => ServerLoop(s, gameName));
        serverThread.IsBackground = true;
        serverThread.Start();
    }

    private static void ServerLoop(Socket s, string gameName)
    {
        byte[] buffer = new byte[1024];
        while (true) {
            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            int n;
            try {
                n = s.ReceiveFrom(buffer, ref sender);
            } catch (SocketException e) {
                if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionReset) continue;
                return;
            } catch (ObjectDisposedException) {
                return;
            }

            if (Encoding.UTF8.GetString(buffer, 0, n) != pingMessage) continue;

            byte[] answer = Encoding.UTF8.GetBytes(gameName + "|" + NetworkManager.player_count);
            try {
                s.SendTo(answer, sender);
            } catch (SocketException) {
            } catch (ObjectDisposedException) {
                return;
            }
        }
    }

    public void CloseServer()
    {
        if (server != null) {
            server.Close();
            server = null;
        }
        serverThread = null;
        if (serverOwner == this) serverOwner = null;
    }

    //CLIENT
    //-------------------------------------------------------------------------
    //the port is the servers' one; the answers come back to a free local port
    public void StartClient(int port)
    {
        CloseClient();
        _percentSearching = 0;

        client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        client.Blocking = false;
        client.Bind(new IPEndPoint(IPAddress.Any, 0));
    }

    public void CloseClient()
    {
        if (client != null) {
            client.Close();
            client = null;
        }
    }

    //pings every address, waits a while and keeps the answers
    public IEnumerator SendPing(int port)
    {
        if (client == null) StartClient(port);
        Socket s = client;

        for (int i = 0; i < _details.Count; i++) _details[i] = null;
        _percentSearching = 0;
        _isSearching = true;

        byte[] ping = Encoding.UTF8.GetBytes(pingMessage);
        int count = _addresses.Count;
        for (int i = 0; i < count; i++) {
            IPAddress ip;
            if (IPAddress.TryParse(_addresses[i], out ip)) {
                try {
                    s.SendTo(ping, new IPEndPoint(ip, port));
                } catch (SocketException) {
                } catch (ObjectDisposedException) {
                }
            }
            _percentSearching = (float)(i + 1) / count;
        }
        _percentSearching = 1;

        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

        yield return new WaitForSeconds(waitSeconds);

        //frames may run faster than real time: give the answers their real time too
        Receive(s, Math.Max(0, minRealWaitMs - (int)watch.ElapsedMilliseconds));

        _isSearching = false;
    }

    //reads every answer that arrives within waitMs (and whatever is already there)
    private void Receive(Socket s, int waitMs)
    {
        byte[] buffer = new byte[1024];
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        try {
            while (true) {
                int left = waitMs - (int)watch.ElapsedMilliseconds;
                if (s.Available == 0) {
                    if (left <= 0 || !s.Poll(left * 1000, SelectMode.SelectRead)) break;
                }

                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try {
                    n = s.ReceiveFrom(buffer, ref sender);
                } catch (SocketException e) {
                    if (e.SocketErrorCode == SocketError.WouldBlock) continue;
                    //an unreachable address reported back (on some systems)
                    if (e.SocketErrorCode == SocketError.ConnectionReset) continue;
                    break;
                }

                int index = _addresses.IndexOf(((IPEndPoint)sender).Address.ToString());
                if (index >= 0 && index < _details.Count) {
                    _details[index] = Encoding.UTF8.GetString(buffer, 0, n);
                }
            }
        } catch (ObjectDisposedException) {
            //the client was closed meanwhile
        }
    }
}

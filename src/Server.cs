/*
 * Hosts a lobby. A background thread binds a TCP listener to the LAN IP and port, accepts each
 * client, reads its first message (the name) on that same thread, and queues
 * HandleClientConnection for the main thread. That method creates a ClientConnection, which starts
 * its own receive thread, picks an ID from 101 upward, sends the newcomer its confirmation, the
 * host entry and the existing players, then announces it to the others. Later messages come back
 * through ReadTCPMessage and are matched to a client by remote endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Server
{
	public bool isConnected;
	Thread tcpThread, udpThread;
	Socket tcpSocket;
	UdpClient udpSocket;

	NetworkManager networkManager;

	/// <summary>
	/// Keyed by each socket's remote endpoint, which is the sender ReadTCPMessage receives.
	/// </summary>
	Dictionary<EndPoint, ClientConnection> clients = new Dictionary<EndPoint, ClientConnection>();

	public Server(int serverPort, NetworkManager networkManager)
	{
        StartTCPListenThread(serverPort);
		this.networkManager = networkManager;
	}

	public void StartGame()
	{
		Debug.Log("Start game!");
		NetworkWriter writer = new NetworkWriter();
		// A bare type 2 makes clients show their loading screen.
		writer.Write(2);
		SendTCPAll(writer.AsArray());
		LoadingScreen.Show();
		// Server is not a MonoBehaviour, so it runs the coroutine through NetworkManager.
		networkManager.StartCoroutine(Lobby.IEDeleteRoom());
	}
	void StartTCPListenThread(int serverPort)
    {
        tcpThread = new Thread(new ThreadStart(() =>
        {
            IPAddress lanIP = NetworkManager.GetLANIP();
            IPEndPoint ipEndPoint = new IPEndPoint(lanIP, serverPort);

            Debug.Log("My (server) IP: " + ipEndPoint);
            
            try 
            {
                tcpSocket = new Socket(lanIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                tcpSocket.Bind(ipEndPoint);
                // Up to 10 pending connections can queue while a client is being handled.
                tcpSocket.Listen(10);
                
                isConnected = true;

                while(isConnected)
                {
                    byte[] data;

                    Debug.Log("[Server] Waiting for a new connection...");
                    // Blocks until a client connects.
                    Socket handler = tcpSocket.Accept();

                    data = new byte[1024];
                    // Reading the name here means the next client waits until this one has sent
                    // it.
                    int dataLength = handler.Receive(data);
                    Debug.Log("Length " + dataLength + ", " + data.Length);
                    NetworkManager.AddJob(() => HandleClientConnection(handler, data, dataLength));

                    Debug.Log("[Server] Made a connection");
                }
            }
            catch (Exception e) 
            { 
                Debug.Log(e.ToString()); 
            } 
        }));
        tcpThread.Start();
    }
	void StartUDPListenThread(int serverPort)
    {
        udpSocket = new UdpClient(serverPort);
        udpThread = new Thread(new ThreadStart(() =>
        {
            while(isConnected)
            {
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                var receivedBytes = udpSocket.Receive(ref remoteIpEndPoint);
                // Datagrams use the same parser, with the datagram's source as sender.
                NetworkManager.AddJob(() => ReadTCPMessage(receivedBytes, receivedBytes.Length, remoteIpEndPoint));
            }
        }));
        udpThread.Start();
    }

	void SendTCPAll(byte[] data)
    {
        foreach(var endPoint in clients.Keys)
        {
            clients[endPoint].TCPSend(data);
        }
    }
	void SendTCPAll(byte[] data, int exceptionID)
	{
		if(data.Length < 0) return;

		foreach(var endPoint in clients.Keys)
		{
            // Skips the player with the excluded ID.
            if(clients[endPoint].player.id ==  exceptionID)
                continue;
            else
			    clients[endPoint].TCPSend(data);
		}
	}
	void SendUDPAll(byte[] data)
	{
        if(data.Length < 0) return;

		foreach(IPEndPoint endPoint in clients.Keys)
        {
			udpSocket.Send(data, data.Length, endPoint);
        }
	}

	/// <summary>
	/// Type 0 removes the sender; type 1 is only logged.
	/// </summary>
	public void ReadTCPMessage(byte[] data, int dataLength, EndPoint sender)
    {
        var reader = new NetworkReader(data, dataLength);
        Debug.Log("[MESSAGE] Lenght: " + data.Length);

        while(reader.Length > 0)
        {
            int dataType = reader.ReadInt32();
            switch(dataType)
            {
                case 0:
                    Debug.Log("[Client Disconnected]");
                    // The cast works because TCP sockets report an IPEndPoint.
                    HandleClientDisconnection((IPEndPoint)sender);
                    break;

                case 1:
                    Debug.Log("[Undefined message]");
                    break;
            }
        }
    }
    void HandleClientConnection(Socket handler, byte[] data, int dataLength)
    {
        // Ignores a second join from an endpoint that is already registered.
        if(clients.ContainsKey(handler.RemoteEndPoint)) return;

        NetworkWriter writer = new NetworkWriter();
        var reader = new NetworkReader(data, dataLength);

        // The first message is just the length-prefixed name.
        string name = reader.ReadString();
        Player connectingPlayer = new Player(name, GetFreeID());

        ClientConnection clientConnection = new ClientConnection(handler, this, connectingPlayer);
        clients.Add(handler.RemoteEndPoint, clientConnection);

        writer.WriteDatagram_ServerConnectionConfirmation(connectingPlayer.id);
        // The host entry, ID 100, goes in the same buffer as the confirmation, so the client gets
        // both in one send.
        writer.WriteDatagram_ServerConnection(100, Lobby.GetPlayerName());
        clientConnection.TCPSend(writer.AsArray());
        writer.Clear();

        // Puts every other player into one buffer; it stays empty when the newcomer is alone, and
        // TCPSend then skips it.
        foreach(var endPoint in clients.Keys)
        {
            if(endPoint.Equals(handler.RemoteEndPoint)) continue;
            writer.WriteDatagram_ServerConnection(clients[endPoint].player.id, clients[endPoint].player.name);
            Debug.Log("Sent player with ID: " + clients[endPoint].player.id);
        }
        clientConnection.TCPSend(writer.AsArray());

        Debug.Log("Done all clients");
        writer.Clear();

        writer.WriteDatagram_ServerConnection(connectingPlayer.id, connectingPlayer.name);
        // The newcomer is left out because it already received its confirmation.
        SendTCPAll(writer.AsArray(), connectingPlayer.id);
        Lobby.LobbyRoom.AddPlayer(connectingPlayer);

        Debug.Log("Sent connection confirmation");
    }

    void HandleClientDisconnection(IPEndPoint sender)
    {
        // The ID is read before the entry is removed.
        int id = clients[sender].player.id;

        clients[sender].Disconnect();
        Lobby.LobbyRoom.RemovePlayer(id);
        clients.Remove(sender);

        foreach(var client in clients.Keys)
        {
            var writer = new NetworkWriter();
            // Each remaining client gets type 0 with the departed ID.
            writer.WriteDatagram_ServerDisconnection(id);
            clients[client].TCPSend(writer.AsArray());
        }
    }

    /// <summary>
    /// Returns the lowest ID from 101 upward that no client holds: with 101, 102 and 104 in use it
    /// returns 103.
    /// </summary>
    int GetFreeID()
    {
        int tempID = 101;

        bool occupied = false;

        while(true)
        {
            occupied = false;

            foreach(var endPoint in clients.Keys)
            {
                if(clients.ContainsKey(endPoint) && clients[endPoint].player.id == tempID)
                {
                    occupied = true;
                    break;
                }
            }
            
            if(!occupied)
            {
                break;
            }
            tempID++;
        }

        return tempID;
    }

	public void Close()
    {
        // Cleared first so the listener loops stop on their next check.
        isConnected = false;

        var writer = new NetworkWriter();
        writer.WriteDatagram_ServerDisconnection();
        // Sends type 0 with ID 100 to every client before their sockets are closed.
        SendTCPAll(writer.AsArray());

        foreach(var client in clients.Keys)
        {
            clients[client].Disconnect();
        }

        tcpThread.Abort();
        tcpSocket.Close();

        if(udpThread != null) udpThread.Abort();
        if(udpSocket != null) udpSocket.Close();
    }
}

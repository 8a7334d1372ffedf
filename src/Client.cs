/*
 * Connects to a game server over TCP on a background thread, sends this player's name, then
 * receives chunks of up to 1024 bytes and queues each on NetworkManager's job queue, so parsing
 * and lobby changes run on Unity's main thread. Each chunk may hold several typed messages. A
 * disconnection either removes a player or leaves the lobby, a connection either adds a player or
 * stores this client's own ID, and type 2 shows the loading screen. isConnected is shared by the
 * TCP loop, the UDP loop and Close.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Client
{
	/// <summary>
	/// Set true when the TCP thread starts and false when its loop ends or Close runs; the loops
	/// only check it between receives, so a blocked Receive returns first.
	/// </summary>
	public bool isConnected;
	Thread tcpThread, udpThread;
	Socket tcpSocket;
	UdpClient udpSocket;

	IPEndPoint server;

	int myID;
	/// <summary>
	/// Keyed by the ID the server assigned; Dictionary.Add throws if the same ID arrives twice.
	/// </summary>
	Dictionary<int, Player> players = new Dictionary<int, Player>();

    /// <summary>
    /// Returns as soon as the TCP thread is started, before the connection exists.
    /// </summary>
    public Client(Connection connection)
    {
        ConnectToServer(connection);
    }
    void StartTCPListenThread(IPEndPoint endPoint)
    {
        tcpThread = new Thread(new ThreadStart(() =>
        {
            // Set before Connect, so the client already reads as connected while the attempt is
            // still running.
            isConnected = true;
            Thread.CurrentThread.IsBackground = true;

            try 
            {
                tcpSocket = new Socket(server.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                Debug.Log("Server IP: " + server);

                try
                {
                    Debug.Log("Client tries to connect...");
                    // Blocks only this background thread, not the main thread.
                    tcpSocket.Connect(server);

                    Debug.Log("Socket connected to " + tcpSocket.RemoteEndPoint);

                    var writer = new NetworkWriter();
                    // The join request is just the length-prefixed name with no type ID; the
                    // server reads it as the first message after accepting the socket.
                    writer.WriteDatagram_ClientConnection(Lobby.GetPlayerName());
                    
                    SendTCP(writer.AsArray());

                    Debug.Log("[CLIENT] Sent message to connect to server: " + server);
                    while(isConnected)
                    {
                        // A new buffer on each pass because the queued closure captures it and
                        // runs later; a shared buffer would be overwritten by the next Receive
                        // before it was parsed.
                        byte[] bytes = new byte[1024];
                        int nBytes = tcpSocket.Receive(bytes);
                        // Zero bytes means the server closed its side, which ends the loop.
                        if(nBytes == 0) break;
                        // One receive may carry several messages, for example the server's
                        // confirmation plus the host entry, which ReadTCPMessage loops over.
                        NetworkManager.AddJob(() => ReadTCPMessage(bytes, nBytes));

                        Debug.Log("[CLIENT] Recieved message! Length: " + nBytes);
                    }

                    tcpSocket.Shutdown(SocketShutdown.Both);
                    tcpSocket.Close();
                }
                catch (ArgumentNullException ane) 
                {
                    Debug.Log("ArgumentNullException : " + ane.ToString());
                } 
                
                catch (SocketException se) 
                {
                    Debug.Log("SocketException : " + se.ToString());
                } 
                
                catch (Exception e) 
                {
                    Debug.Log("Unexpected exception : " + e.ToString());
                }
            } 
            catch (Exception e) 
            { 
                Debug.Log(e.ToString()); 
            } 
            // Every way out of the thread clears the flag, which also stops the UDP loop.
            isConnected = false;
        }));
        tcpThread.Start();
    }
	void StartUDPListenThread(int serverPort)
    {
        // Binds the local UDP port to the same number as the server port.
        udpSocket = new UdpClient(serverPort);
        udpThread = new Thread(new ThreadStart(() =>
        {
            Thread.CurrentThread.IsBackground = true;
            while(isConnected)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                var receivedBytes = udpSocket.Receive(ref sender);
                // Datagrams go through the same parser as TCP data.
                NetworkManager.AddJob(() => ReadTCPMessage(receivedBytes, receivedBytes.Length));
            }
        }));
        udpThread.Start();
    }
	/// <summary>
	/// Runs on the main thread and reads messages until the reader's remaining length reaches zero;
	/// for example [1][2][id][1][1][100][len][name] yields a confirmation and then the host's
	/// entry.
	/// </summary>
	void ReadTCPMessage(byte[] data, int dataLength)
    {
        var reader = new NetworkReader(data, dataLength);

        Debug.Log($"Lengths: {dataLength}, {reader.Length}, {data.Length}");

        while(reader.Length > 0)
        {
            int dataType = reader.ReadInt32();

            switch(dataType)
            {
                case 0:
                    Debug.Log("[MSG] Disconnection");
                    int id = reader.ReadInt32();
                    // Server.Close sends ID 100 for its own shutdown, and the host joins the lobby
                    // under ID 100, so this ID means the host left.
                    if(id == 100) Lobby.LobbyRoom.Exit();
                    else RemovePlayer(id);
                    break;
                case 1:
                    Debug.Log("[MSG] Connection");
                    HandleConnectionMessage(ref reader);
                    break;
                case 2:
                    // Sent by Server.StartGame as a bare type 2.
                    LoadingScreen.Show();
                    break;
            }
        }
    }
    /// <summary>
    /// Layout is flag then ID, and a name only when the flag is 1; the server writes 1 for other
    /// players and 2 for this client's confirmation.
    /// </summary>
    void HandleConnectionMessage(ref NetworkReader reader)
    {
        //Player id -> name
        int firstConn = reader.ReadInt32();
        int id = reader.ReadInt32();

        if(firstConn == 1)
        {
            string name = reader.ReadString();
            Debug.Log("[CLIENT] Player Connected: " + name);

            AddPlayer(id, name);
        }
        else
        {
            Debug.Log("[CLIENT] Server confirmed connection");

            myID = id;
            Debug.Log("My ID is: " + myID);
        }
    }
	void ConnectToServer(Connection connection)
    {
        // A matching public IP means the server is behind the same router, so its LAN address is
        // used; if MyIP is still null the comparison fails and the internet address is used.
        if(connection.ip.ToString().Equals(NetworkManager.MyIP?.Address.ToString()))
        {
            server = new IPEndPoint(connection.lan, connection.port);
            Debug.Log("Connecting to a LAN server: " + connection.lan);
        }
        else
        {
            server = new IPEndPoint(connection.ip, connection.port);
            Debug.Log("Connecting to an internet server. " + connection.ip.ToString() + " | " + NetworkManager.MyIP?.Address.ToString());
        }

        StartTCPListenThread(server);
    }

	void SendTCP(byte[] data)
    {
        // Called from the TCP thread at join time and from Close on the main thread.
        tcpSocket.Send(data);
    }
	void SendUDP(byte[] data)
    {
        udpSocket.Send(data, data.Length, server);
    }
	/// <summary>
	/// Keeps the local dictionary and the lobby UI in step.
	/// </summary>
	void AddPlayer(int id, string name)
    {
        Player newPlayer = new Player(name, id);
        Debug.Log($"Try adding player: {id}, {name}");

        players.Add(id, newPlayer);
        
        Lobby.LobbyRoom.AddPlayer(newPlayer);
    }
	void RemovePlayer(int id)
    {
        Lobby.LobbyRoom.RemovePlayer(id);
        players.Remove(id);
    }

	/// <summary>
	/// Sends a bare type 0 only while connected; the server finds the sender by its endpoint, so no
	/// ID is needed. After that the flag is cleared, the TCP thread is aborted and the socket
	/// closed, and the UDP parts are stopped only if they were created.
	/// </summary>
	public void Close()
    {
        var writer = new NetworkWriter();
        writer.WriteDatagram_ClientDisconnection();
        if(isConnected) SendTCP(writer.AsArray());
        
        isConnected = false;

        tcpThread.Abort();
        tcpSocket.Close();

        if(udpThread != null) udpThread.Abort();
        if(udpSocket != null) udpSocket.Close();
    }
}

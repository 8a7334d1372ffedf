/*
 * Test MonoBehaviour. On Start it builds a confirmation message and a host-entry message with
 * NetworkWriter and runs them through its own parser, logging the results. UI actions can bind a
 * UDP socket to an entered IP and port, listen on a background thread, and send the message field
 * as a length-prefixed string to an entered peer. Received strings reach the message board through
 * the job queue, which Update empties.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class NetworkTest : MonoBehaviour
{
    public InputField ipInput;
    public InputField portInput;
    public InputField messageInput;

    public InputField myIpInput;
    public InputField myPortInput;

    public TextMeshProUGUI messageBoard;

    ConcurrentQueue<Action> JobQueue = new ConcurrentQueue<Action>();

    bool isConnected = false;

    UdpClient udpSocket;

    TcpClient tcpClient;
    TcpListener tcpListener;

    Thread listenThread;

    byte[] data = new byte[1024];

    void Start()
    {
        HandleClientConnection();
    }
    void Update() 
    {
        while(JobQueue.TryDequeue(out var job))
        {
            job.Invoke();
        }
    }
    /// <summary>
    /// Uses the same message layout as Client.ReadTCPMessage but only logs what it finds.
    /// </summary>
    void ReadMessage(byte[] data, int dataLength)
    {
        var reader = new NetworkReader(data, dataLength);

        while(reader.Length > 0)
        {
            switch(reader.ReadInt32())
            {
                case 0:
                    // Case 1 reuses this id, because all switch sections share one scope.
                    int id = reader.ReadInt32();

                    if(id == 100)
                        Debug.Log("Server disconnected");
                    else
                        Debug.Log("Remove player: " + id);
                    break;
                case 1:
                    Debug.Log("[MSG] Connection");
                    int firstConn = reader.ReadInt32();
                    id = reader.ReadInt32();

                    if(firstConn == 1)
                    {
                        string name = reader.ReadString();
                        Debug.Log("[CLIENT] Player Connected: " + name);
                    }
                    else
                    {
                        Debug.Log("[CLIENT] Server confirmed connection");
                        Debug.Log("My ID is: " + id);
                    }
                    break;
                case 2:
                    LoadingScreen.Show();
                    break;
            }
        }
    }
    void HandleClientConnection()
    {
        var writer = new NetworkWriter();
        // ID 100 matches the ID the host uses for itself.
        Player player = new Player("clientName", 100);
        writer.WriteDatagram_ServerConnectionConfirmation(player.id);
        Debug.Log("[SERVER] Connection Confirmation length: " + writer.Length);
        // Passing the writer's length limits the reader to exactly the 12 bytes written: type 1,
        // flag 2, ID 100.
        ReadMessage(writer.AsArray(), writer.Length);
        // Cleared so the next message is parsed on its own.
        writer.Clear();

        writer.WriteDatagram_ServerConnection(100, "ServerPlayerName");
        Debug.Log("[SERVER] Add server length: " + writer.Length);
        ReadMessage(writer.AsArray(), writer.Length);
    }
    public void StartListening()
    {
        // Parsing throws if the fields hold a malformed IP or port.
        udpSocket = new UdpClient(new IPEndPoint(IPAddress.Parse(myIpInput.text), int.Parse(myPortInput.text)));
        listenThread = new Thread(new ThreadStart(() => ThreadMethod()));
        listenThread.Start();
    }
    public void ThreadMethod()
    {
        isConnected = true;
        Thread.CurrentThread.IsBackground = true;
        
        while(isConnected)
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);

            // Blocks until a datagram arrives and fills sender with its source.
            byte[] receivedBytes = udpSocket.Receive(ref sender);
            Debug.Log(sender);
            // The one-argument overload treats the whole datagram as a single string.
            ReadMessage(receivedBytes);
        }
    }
    void OnApplicationQuit()
    {
        if(udpSocket != null) udpSocket.Close();
        if(listenThread != null) listenThread.Abort();
    }
    void ReadMessage(byte[] data)
    {
        var reader = new NetworkReader(data, data.Length);
        // The string is read inside the job, so decoding happens on the main thread.
        AddJob(() => PrintMessage(reader.ReadString()));
    }
    public void SendMessage()
    {
        var writer = new NetworkWriter();

        // Length-prefixed, which is what ReadString expects on the receiving side.
        writer.Write(messageInput.text);
        messageInput.text = "";

        var bytes = writer.AsArray();
        udpSocket.Send(bytes, bytes.Length, ipInput.text, int.Parse(portInput.text));
    }

    IEnumerator GetPublicIP()
    {
        var myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");
    
        yield return myExtIPWWW.SendWebRequest();

        var myExtIP = myExtIPWWW.downloadHandler.text;
        // Logs the raw response, then the trimmed text, then the parsed address.
        Debug.Log(myExtIP);

        myExtIP = myExtIP.Substring(myExtIP.IndexOf(":") + 1);
        myExtIP = myExtIP.Substring(0, myExtIP.IndexOf("<"));
        Debug.Log(myExtIP);
        Debug.Log(IPAddress.Parse(myExtIP.Trim()));
    }
    void AddJob(Action job)
    {
        JobQueue.Enqueue(job);
    }
    void PrintMessage(string message)
    {
        // Adds new messages at the top.
        messageBoard.text = "[] " + message + "\n" + messageBoard.text;
    }
}

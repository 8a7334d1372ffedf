/*
 * Server-side handle for one accepted TCP client. The constructor records the remote endpoint,
 * which Server uses as the dictionary key, and starts a background thread that receives up to 1024
 * bytes at a time and queues Server.ReadTCPMessage on the main thread together with that endpoint.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

class ClientConnection
{
    public bool isConnected;
    Thread thread;

    Socket handler;
    Server server;
    
    public EndPoint endPoint;
    public Player player;

    public ClientConnection(Socket handler, Server server, Player player)
    {
        this.handler = handler;
        this.server = server;
        this.player = player;

        endPoint = handler.RemoteEndPoint;
        
        StartTCPListenThread();
    }
    void StartTCPListenThread()
    {
        isConnected = true;

        thread = new Thread(new ThreadStart(() =>
        {   
            Debug.Log("Server started a new ClientConnection thread");

            while(isConnected)
            {
                // New buffer on each pass because the queued closure keeps a reference to it.
                byte[] data = new byte[1024];
                Debug.Log("Waiting to recieve message from " + player.name);
                int dataLength = handler.Receive(data);
                // Zero bytes means the client closed the connection.
                if(dataLength == 0) break;
                Debug.Log("Recieved message from: " + player.name);

                NetworkManager.AddJob(() => server.ReadTCPMessage(data, dataLength, handler.RemoteEndPoint));
            }
        }));
        thread.Start();
    }

    public void TCPSend(byte[] data)
    {
        // Empty payloads are skipped, such as the existing-players list sent to the first client
        // when no other clients exist yet.
        if(data.Length == 0) return;
        handler.Send(data);
    }

    /// <summary>
    /// Shuts down and closes the socket first, which releases a blocked Receive, then aborts the
    /// thread.
    /// </summary>
    public void Disconnect()
    {
        handler.Shutdown(SocketShutdown.Both);
        handler.Close();
        thread.Abort();
        isConnected = false;
    }
}

/*
 * Owns at most one Server and one Client, exposes them statically, and in Update runs every job
 * that network threads have queued, so socket threads never touch Unity objects directly. Awake
 * starts an asynchronous lookup of the public IP, and MyIP stays null until it finishes.
 * CloseConnections shuts both ends down on quit.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class NetworkManager : MonoBehaviour
{
    private static NetworkManager Instance;

    Server server;
    Client client;

    /// <summary>
    /// True only while a server exists.
    /// </summary>
    public static bool IsServer => Instance.server != null;

    ConcurrentQueue<Action> jobQueue = new ConcurrentQueue<Action>();

    public static Server Server { get => Instance.server; }
    public static Client Client { get => Instance.client; }
    public static IPEndPoint MyIP { get; private set; }

    void Awake()
    {
        Instance = this;
        // Pairs the public IP with this machine's derived port.
        StartCoroutine(IEGetPublicIP(ip => MyIP = new IPEndPoint(ip, GetCustomPort())));
    }
    void Update()
    {
        // Empties the whole queue each frame, including jobs added while it runs.
        while(jobQueue.TryDequeue(out var job)) 
            job.Invoke();
    }

    public static void StartServer(int port)
    {
        Instance.server = new Server(port, Instance);
    }
    public static void StartClient(Connection connection)
    {
        Instance.client = new Client(connection);
    }
    public static void AddJob(Action job)
    {
        Instance.jobQueue.Enqueue(job);
    }
    public static int GetCustomPort()
    {
        string[] s = GetLANIP().ToString().Split('.');
        return int.Parse(s[s.Length - 1]) + 3000;
    }
    public static IEnumerator IEGetPublicIP(Action<IPAddress> ipRef)
    {
        var myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");

        yield return myExtIPWWW.SendWebRequest();

        var myExtIP = myExtIPWWW.downloadHandler.text;

        // Keeps the text after the first colon and before the next '<', then trims it before
        // parsing.
        myExtIP = myExtIP.Substring(myExtIP.IndexOf(":") + 1);
        myExtIP = myExtIP.Substring(0, myExtIP.IndexOf("<"));

        ipRef(IPAddress.Parse(myExtIP.Trim()));
    }
    public static IPAddress GetLANIP()
    {
        // Returns the first IPv4 address, or loopback if there is none.
        var addrList = Dns.GetHostAddresses(Dns.GetHostName());
        foreach(var address in addrList)
        {
            if(address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address;
            }
        }
        return IPAddress.Parse("127.0.0.1");
    }
    public static void CloseConnections()
    {
        if(Instance.server != null) Instance.server.Close();
        if(Instance.client != null) Instance.client.Close();

        Instance.client = null;
        Instance.server = null;
    }
    public static bool CompareIP(IPEndPoint first, IPEndPoint second)
    {
        // Compares addresses only; ports are ignored.
        return first.Address.ToString().Equals(second.Address.ToString());
    }

    void OnApplicationQuit()
    {
        CloseConnections();
    }
}

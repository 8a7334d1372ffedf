// Stand-in for the game's room list web server (not here): keeps rooms in memory and serves
// /create?name=..&ip=..&lan=..&port=.., /list (a line a room: ip lan port name) and /delete?ip=..&port=..
// Every other request, such as the game's public address check through http_proxy, gets the caller's address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class RoomListServer
{
    static List<Dictionary<string, string>> rooms = new List<Dictionary<string, string>>();

    public static void Main(string[] args)
    {
        Console.WriteLine("Room list server on port " + Start(int.Parse(args[0])));
        Thread.Sleep(Timeout.Infinite);
    }

    // Listens on loopback; gives the port it listens on.
    public static int Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while(true)
            {
                using(var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Answer(client);
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Answer(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new StreamReader(stream);
        var target = reader.ReadLine()?.Split(' ')[1] ?? "/";
        while(!string.IsNullOrEmpty(reader.ReadLine())) { }

        var uri = new Uri(new Uri("http://localhost"), target);
        var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split(new[] { '=' }, 2))
            .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : ""));

        string body;
        switch(uri.AbsolutePath)
        {
            case "/create":
                rooms.Add(query);
                body = "created";
                break;
            case "/list":
                body = string.Concat(rooms.Select(room => $"{room["ip"]} {room["lan"]} {room["port"]} {room["name"]}\n"));
                break;
            case "/delete":
                rooms.RemoveAll(room => room["ip"] == query["ip"] && room["port"] == query["port"]);
                body = "deleted";
                break;
            default:
                var caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                body = $"<html><head><title>Current IP Check</title></head><body>Current IP Address: {caller}</body></html>";
                break;
        }
        Console.WriteLine(target + " -> " + body.Replace("\n", " | "));

        var writer = new StreamWriter(stream);
        writer.Write($"HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {System.Text.Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
        writer.Flush();
    }
}

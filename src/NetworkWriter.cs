/*
 * Builds messages by appending values through BitConverter, so an int or float takes 4 bytes, a
 * char 2, and a string a 4-byte UTF-8 byte count followed by the bytes. Each datagram helper
 * writes a type ID followed by its fields, and several can go into one writer before AsArray,
 * because readers loop over the buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class NetworkWriter
{
    List<byte> data;
    public int Length => data.Count;
    public NetworkWriter()
    {
        data = new List<byte>();
    }
    public void Clear()
    {
        data.Clear();
    }

    public void Write(int data)
    {
        this.data.AddRange(System.BitConverter.GetBytes(data));
    }
    public void Write(float data)
    {
        this.data.AddRange(System.BitConverter.GetBytes(data));
    }
    public void Write(char data)
    {
        this.data.AddRange(System.BitConverter.GetBytes(data));
    }
    public void Write(string data)
    {
        // The prefix counts bytes, not characters: "é" gives a prefix of 2.
        var bytes = System.Text.Encoding.UTF8.GetBytes(data);
        Write(bytes.Length);
        this.data.AddRange(bytes);
    }
    public void Write(Vector3 data)
    {
        Write(data.x);
        Write(data.y);
        Write(data.z);
    }

    public byte[] AsArray()
    {
        return data.ToArray();
    }

    public void WriteDatagram_ServerConnection(int id, string name)
    {
        Write(1);

        // The client reads flag 1 as another player joining, followed by an ID and a name.
        Write(1); //FirstTime connection
        Write(id);
        Write(name);
    }
    public void WriteDatagram_ServerConnectionConfirmation(int id)
    {
        Write(1);

        // Any flag other than 1 makes the client treat the ID as its own.
        Write(2); //Default(Confirmation) connection
        Write(id);
    }
    public void WriteDatagram_ClientConnection(string name)
    {
        // No type ID; the server reads this only as the first message on a new socket.
        Write(name);
    }
    public void WriteDatagram_ClientDisconnection()
    {
        // No ID; the server identifies the sender by its endpoint.
        Write(0);
    }
    public void WriteDatagram_ServerDisconnection(int id)
    {
        Write(0);
        Write(id);
    }
    public void WriteDatagram_ServerDisconnection()
    {
        Write(0);
        // 100 is the host's ID; a client that receives it leaves the lobby.
        Write(100);
    }
}

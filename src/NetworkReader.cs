/*
 * Reads values in the order NetworkWriter wrote them, taking bytes from the front of a queue.
 * Length counts the bytes left within dataLength, not the buffer size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class NetworkReader
{
    Queue<byte> data;
    int length;

    public int Length => length;
    public byte[] Data => data.ToArray();

    public NetworkReader(byte[] data, int dataLength)
    {
        this.data = new Queue<byte>(data);
        // For a 1024-byte buffer with dataLength 12, Length starts at 12 and the remaining zero
        // bytes are never read.
        length = dataLength;
    }

    public int ReadInt32()
    {
        return System.BitConverter.ToInt32(Dequeue(4), 0);
    }
    public float ReadFloat()
    {
        return System.BitConverter.ToSingle(Dequeue(4), 0);
    }
    public Vector3 ReadVector3()
    {
        return new Vector3(ReadFloat(), ReadFloat(), ReadFloat());
    }
    public string ReadString()
    {
        int len = ReadInt32();
        // A bad length prefix is clamped to between zero and the remaining byte count.
        if(len < 0 || len > length)
        {
            Debug.Log("Invalid string length: " + len);
            len = Mathf.Clamp(len, 0, length);
        }
        return System.Text.Encoding.UTF8.GetString(Dequeue(len));
    }

    byte[] Dequeue(int range)
    {
        byte[] bytes = new byte[range];

        for (int i = 0; i < range; i++)
        {
            // Once no bytes are left the rest of the array stays zero, so reads past the end
            // return zeros.
            if(length < 1)
            {
                Debug.Log("Out of bytes!");
                break;
            }

            bytes[i] = data.Dequeue();
            length--;
        }

        return bytes;
    }
}

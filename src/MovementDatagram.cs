/*
 * Writes an object's world position as three floats and reads it back to set the position, in
 * matching order.
 */
using UnityEngine;

public class MovementDatagram
{
    public static void Pack(NetworkObject networkObject, NetworkWriter writer)
    {
        writer.Write(networkObject.transform.position);
    }

    public static void Unpack(NetworkObject networkObject, NetworkReader reader)
    {
        var position = reader.ReadVector3();
        networkObject.SetPosition(position);
    }
}

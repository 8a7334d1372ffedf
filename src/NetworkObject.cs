/*
 * Networked scene object with an integer ID; MovementDatagram.Unpack moves it.
 */
using UnityEngine;

public class NetworkObject : MonoBehaviour
{
    public int ID;

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }
}

/*
 * NetworkObject subtype that also holds a Player reference.
 */
using UnityEngine;

public class NetworkPlayer : NetworkObject
{
    Player player;

    void LateUpdate()
    {
        
    }
}

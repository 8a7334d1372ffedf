/*
 * Data for one lobby player: display name, ID, and a NetworkPlayer that can be linked later.
 */
using UnityEngine;

public class Player
{
    public string name;
    public int id;
    public NetworkPlayer networkPlayer;

    public Player(string name, int id)
    {
        this.name = name;
        this.id = id;
    }

    public void SetNetworkPlayer(NetworkPlayer networkPlayer)
    {
        this.networkPlayer = networkPlayer;
    }
}

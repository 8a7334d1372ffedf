/*
 * Holds the players in the room and rewrites playerList as their names, one per line, after each
 * change. Starting and leaving go to NetworkManager, and a leaving server first asks the room list
 * to delete its room.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class LobbyRoom : MonoBehaviour
{
    public TextMeshProUGUI playerList;

    List<Player> players = new List<Player>();

    public void AddPlayer(Player player)
    {
        players.Add(player);
        ShowPlayers();
    }
    public void RemovePlayer(int id)
    {
        // Redraws only if some player had that id.
        if(players.RemoveAll(player => player.id == id) > 0) ShowPlayers();
    }
    public void StartGame()
    {
        NetworkManager.Server.StartGame();
    }
    public void Exit()
    {
        if(NetworkManager.IsServer) StartCoroutine(Lobby.IEDeleteRoom());
        NetworkManager.CloseConnections();

        players.Clear();
        ShowPlayers();
        gameObject.SetActive(false);
    }

    void ShowPlayers()
    {
        playerList.text = string.Join("\n", players.Select(player => player.name));
    }
}

/*
 * Talks to the room list web service and the network manager for the lobby screen. Host starts a
 * server and registers the room, Refresh fetches the list and shows it, and Join connects to a
 * listed room by its shown index. Requests are paths appended to roomListURL and run as
 * coroutines. Static helpers go through Instance, so Awake must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class Lobby : MonoBehaviour
{
    static Lobby Instance;

    public string roomListURL;
    public InputField nameInput;
    public TextMeshProUGUI roomList;
    public LobbyRoom lobbyRoom;

    List<Connection> rooms = new List<Connection>();

    public static LobbyRoom LobbyRoom => Instance.lobbyRoom;

    void Awake()
    {
        Instance = this;
    }

    public static string GetPlayerName()
    {
        return Instance.nameInput.text;
    }

    public void Host()
    {
        var myIP = NetworkManager.MyIP;
        NetworkManager.StartServer(NetworkManager.GetCustomPort());
        StartCoroutine(IERequest($"create?name={Uri.EscapeDataString(GetPlayerName())}&ip={myIP.Address}&lan={NetworkManager.GetLANIP()}&port={myIP.Port}", null));
        lobbyRoom.gameObject.SetActive(true);
    }
    public void Refresh()
    {
        StartCoroutine(IERequest("list", ShowRooms));
    }
    public void Join(int room)
    {
        // An index outside the list from the last refresh throws.
        NetworkManager.StartClient(rooms[room]);
        lobbyRoom.gameObject.SetActive(true);
    }
    public static IEnumerator IEDeleteRoom()
    {
        return IERequest($"delete?ip={NetworkManager.MyIP.Address}&port={NetworkManager.MyIP.Port}", null);
    }

    static IEnumerator IERequest(string request, Action<string> answer)
    {
        var www = UnityWebRequest.Get(Instance.roomListURL + "/" + request);

        yield return www.SendWebRequest();

        answer?.Invoke(www.downloadHandler.text);
    }
    void ShowRooms(string list)
    {
        rooms.Clear();
        string text = "";
        // Lines are "ip lan port name", split into four so names keep their spaces; each shown
        // number is rooms.Count before the add, so "0: Ann" is the index Join expects.
        foreach(var line in list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            //ip lan port name
            var room = line.Split(new[] { ' ' }, 4);
            text += rooms.Count + ": " + room[3] + "\n";
            rooms.Add(new Connection(IPAddress.Parse(room[0]), IPAddress.Parse(room[1]), int.Parse(room[2])));
        }
        roomList.text = text;
    }
}

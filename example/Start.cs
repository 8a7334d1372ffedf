// The start: does the engine's part for the scripts in src/. It builds the scene's objects with their fields set
// as the inspector would, runs frames about 60 times a second and reads typed lines as the user's clicks and input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds every scene object by hand and maps typed command words onto the calls that clicks and
/// keys would make on the scripts.
/// </summary>
public class Scene
{
    public Lobby lobby;
    public LobbyRoom lobbyRoom;
    public LoadingScreen loadingScreen;
    public CustomToggle toggle;
    public PlayerController player;
    public NetworkTest networkTest;

    readonly Dictionary<string, Action<string>> commands;

    public Scene(string roomListURL)
    {
        // Neither of these two objects is kept in a field; the scripts shown reach NetworkManager
        // only through its static members.
        new GameObject("Network manager").AddComponent<NetworkManager>();
        new GameObject("Game manager").AddComponent<GameManager>();
        loadingScreen = new GameObject("Loading screen").AddComponent<LoadingScreen>();

        lobbyRoom = new GameObject("Room").AddComponent<LobbyRoom>();
        lobbyRoom.playerList = lobbyRoom.gameObject.AddComponent<TextMeshProUGUI>();
        // Set through the field, not SetActive, so nothing is printed now and the room gets no
        // Awake or frame calls until Lobby.Host or Join shows it; its later SetActive(false) then
        // prints "Room hidden".
        lobbyRoom.gameObject.activeSelf = false;

        lobby = new GameObject("Lobby").AddComponent<Lobby>();
        lobby.roomListURL = roomListURL;
        lobby.nameInput = lobby.gameObject.AddComponent<InputField>();
        lobby.roomList = new GameObject("Rooms").AddComponent<TextMeshProUGUI>();
        lobby.lobbyRoom = lobbyRoom;

        toggle = new GameObject("Toggle").AddComponent<CustomToggle>();
        toggle.targetText = toggle.gameObject.AddComponent<TextMeshProUGUI>();
        toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
        toggle.onText = "On";
        toggle.offText = "Off";
        toggle.onColor = new Color(0, 1, 0);
        toggle.hoverOnColor = new Color(0, 0.5f, 0);
        toggle.offColor = new Color(1, 0, 0);
        toggle.hoverOffColor = new Color(0.5f, 0, 0);

        player = new GameObject("Player").AddComponent<PlayerController>();
        player.gameObject.AddComponent<CharacterController>();
        player.camera = new GameObject("Camera").AddComponent<Camera>();
        // Pitch limits in degrees; ScriptTests expects a long upward look to stop at -80.
        player.cameraVerticalClamp = new Vector2(-80, 80);

        networkTest = new GameObject("Network test").AddComponent<NetworkTest>();
        networkTest.ipInput = networkTest.gameObject.AddComponent<InputField>();
        networkTest.portInput = networkTest.gameObject.AddComponent<InputField>();
        networkTest.messageInput = networkTest.gameObject.AddComponent<InputField>();
        networkTest.myIpInput = networkTest.gameObject.AddComponent<InputField>();
        networkTest.myPortInput = networkTest.gameObject.AddComponent<InputField>();
        networkTest.messageBoard = new GameObject("Message board").AddComponent<TextMeshProUGUI>();

        // Each entry takes the text after the command word, and parsing happens inside the
        // lambdas, so a bad argument throws into Type's catch.
        commands = new Dictionary<string, Action<string>>
        {
            ["name"] = text => lobby.nameInput.text = text,
            ["rooms"] = _ => lobby.Refresh(),
            ["host"] = _ => lobby.Host(),
            ["join"] = room => lobby.Join(int.Parse(room)),
            ["start"] = _ => lobbyRoom.StartGame(),
            ["leave"] = _ => lobbyRoom.Exit(),
            ["toggle"] = pointer =>
            {
                // Casting to the interface reaches OnPointerClick whether CustomToggle implements
                // it publicly or explicitly; any word other than click, enter or exit does
                // nothing.
                if(pointer == "click") ((IPointerClickHandler)toggle).OnPointerClick(new PointerEventData());
                if(pointer == "enter") toggle.OnPointerEnter(new PointerEventData());
                if(pointer == "exit") toggle.OnPointerExit(new PointerEventData());
            },
            ["move"] = xy => player.OnMove(new InputValue(ParseVector2(xy))),
            ["look"] = xy =>
            {
                player.OnCameraMove(new InputValue(ParseVector2(xy)));
                // One frame runs with the look input set, and then the input is cleared, so a look
                // acts for that frame only, while a move stays in force until the next move.
                Engine.Frame();
                player.OnCameraMove(new InputValue(new Vector2(0, 0)));
            },
            ["interact"] = _ => player.OnInteract(),
            ["where"] = _ => Debug.Log("Player at " + player.transform.position + ", camera angles " + player.camera.transform.localEulerAngles),
            ["listen"] = address =>
            {
                // Expects "ip port"; a missing port throws IndexOutOfRangeException, which Type
                // logs.
                var words = address.Split(' ');
                networkTest.myIpInput.text = words[0];
                networkTest.myPortInput.text = words[1];
                networkTest.StartListening();
            },
            ["send"] = message =>
            {
                var words = message.Split(new[] { ' ' }, 3);
                networkTest.ipInput.text = words[0];
                networkTest.portInput.text = words[1];
                networkTest.messageInput.text = words[2];
                networkTest.SendMessage();
            },
        };
    }

    /// <summary>
    /// Splits once, on the first space after trimming: "join 0" runs join with "0", and "rooms"
    /// runs with "". An unknown or empty word prints the command names; quit is listed but handled
    /// by Main.
    /// </summary>
    public void Type(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, 2);
        if(!commands.TryGetValue(words[0], out var command))
        {
            Debug.Log("Commands: " + string.Join(", ", commands.Keys) + ", quit");
            return;
        }
        try
        {
            // Any exception from a command is logged, so one bad line does not end the frame loop.
            command(words.Length > 1 ? words[1] : "");
        }
        catch(Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Needs two space-separated floats, parsed with the current culture; "90 0" gives (90, 0), and
    /// extra words are ignored.
    /// </summary>
    static Vector2 ParseVector2(string xy)
    {
        var words = xy.Split(' ');
        return new Vector2(float.Parse(words[0]), float.Parse(words[1]));
    }
}

public static class Program
{
    // Start.exe ROOM_LIST_URL; one typed line is taken a frame.
    public static void Main(string[] args)
    {
        // args[0] is the room list URL; without it this throws before any frame runs.
        var scene = new Scene(args[0]);
        var lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so reading happens on its own background thread and the frame
        // loop only polls the queue.
        new Thread(() =>
        {
            string typed;
            while((typed = Console.ReadLine()) != null) lines.Enqueue(typed);
            // When input ends, quit is queued so that a closed stdin also ends the program.
            lines.Enqueue("quit");
        }) { IsBackground = true }.Start();

        while(true)
        {
            // A frame runs before each line and at most one line is taken per frame, so lines
            // typed together act in consecutive frames: "name Bob" then "rooms" fall about 16 ms
            // apart.
            Engine.Frame();
            if(lines.TryDequeue(out var line))
            {
                if(line.Trim() == "quit") break;
                scene.Type(line);
            }
            // The 16 ms sleep plus the frame's own work gives a little under 60 frames a second.
            Thread.Sleep(16);
        }
        Engine.Quit();
        // Exit ends the process even if foreground threads remain.
        Environment.Exit(0);
    }
}

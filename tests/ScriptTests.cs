/*
 * Checks single scripts in the in-process scene by typing commands as the user would, and checks
 * the network datagram writer and reader on their own. Each SceneTest starts with a fresh scene,
 * and a first Engine.Frame runs the scripts' Awake and Start before anything is typed.
 */
using System.Diagnostics;
using UnityEngine;
using Xunit;

public class ScriptTests : SceneTest
{
    [Fact]
    public void ToggleFlipsOnClickAndShowsHoverColours()
    {
        var toggle = scene.toggle;
        Engine.Frame();

        scene.Type("toggle click");
        Assert.Equal(("On", toggle.onColor), (toggle.targetText.text, toggle.targetGraphic.color));
        scene.Type("toggle enter");
        Assert.Equal(toggle.hoverOnColor, toggle.targetGraphic.color);
        // A click while hovered shows the new state's plain colour, not its hover colour; hovering
        // again then gives hoverOffColor.
        scene.Type("toggle click");
        Assert.Equal(("Off", toggle.offColor), (toggle.targetText.text, toggle.targetGraphic.color));
        scene.Type("toggle enter");
        Assert.Equal(toggle.hoverOffColor, toggle.targetGraphic.color);
        scene.Type("toggle exit");
        Assert.Equal(toggle.offColor, toggle.targetGraphic.color);
    }

    [Fact]
    public void PlayerMovesAlongItsTurnAndCameraStopsAtClamp()
    {
        var player = scene.player;
        Engine.Frame();

        scene.Type("look 90 0");
        scene.Type("move 0 1");
        var watch = Stopwatch.StartNew();
        // Movement is held for about half a second of frames. After the 90 degree turn, forward
        // runs along x, so x must land between 0.49 and 1 and z must stay at 0.
        RunUntil(() => watch.ElapsedMilliseconds >= 500);
        scene.Type("move 0 0");
        Engine.Frame();
        Assert.InRange(player.transform.position.x, 0.49f, 1);
        Assert.Equal(0, player.transform.position.z, 3);

        // An upward look of 500 goes far past the clamp and must stop at -80, the lower bound of
        // cameraVerticalClamp.
        scene.Type("look 0 500");
        Assert.Equal(-80, player.camera.transform.localEulerAngles.x);
    }

    [Fact]
    public void MessageReachesListeningBoard()
    {
        Engine.Frame();
        scene.Type("listen 127.0.0.1 4000");
        scene.Type("send 127.0.0.1 4000 hello");

        Assert.True(RunUntil(() => scene.networkTest.messageBoard.text.StartsWith("[] hello\n")));
    }
}

public class ProtocolTests
{
    [Fact]
    public void UnpackMovesObjectToPackedPosition()
    {
        var from = new GameObject("From").AddComponent<NetworkObject>();
        var to = new GameObject("To").AddComponent<NetworkObject>();
        from.SetPosition(new Vector3(1, 2, 3));
        var writer = new NetworkWriter();

        MovementDatagram.Pack(from, writer);
        MovementDatagram.Unpack(to, new NetworkReader(writer.AsArray(), writer.Length));

        Assert.Equal(new Vector3(1, 2, 3), to.transform.position);
    }

    [Fact]
    public void ReaderReadsDatagramsInTurnAndClampsStringLength()
    {
        var writer = new NetworkWriter();
        writer.WriteDatagram_ServerConnectionConfirmation(101);
        writer.WriteDatagram_ServerConnection(100, "Ann");
        writer.Write(50);
        writer.Write('A');
        var reader = new NetworkReader(writer.AsArray(), writer.Length);

        // The int fields of the two datagram writers come back in the order they were written,
        // ahead of the name.
        Assert.Equal(new[] { 1, 2, 101, 1, 1, 100 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
        Assert.Equal("Ann", reader.ReadString());
        // A declared length of 50 with only the 'A' written behind it reads as "A\0" and leaves
        // the reader empty.
        Assert.Equal("A\0", reader.ReadString());
        Assert.Equal(0, reader.Length);
    }
}

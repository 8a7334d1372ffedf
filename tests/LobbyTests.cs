using System.Diagnostics;
using Xunit;

public class LobbyTests : SceneTest
{
    [Fact]
    public void PlayerJoinsHostedRoomFromList()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => bob.Printed("My ID is: 101") && bob.Printed("Room: Ann")));
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
        }
    }

    [Fact]
    public void StartShowsLoadingScreenToAllAndTakesRoomOffList()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
            scene.Type("start");

            Assert.True(scene.loadingScreen.gameObject.activeSelf);
            Assert.True(RunUntil(() => bob.Printed("Loading screen shown")));
            Assert.True(RunUntil(() => RoomList() == ""));
        }
    }

    [Fact]
    public void SecondPlayerReceivesFirst()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
            using(var carl = Join("Carl"))
            {
                Assert.True(RunUntil(() => carl.Printed("Room: Ann\nBob")));
            }
        }
    }

    [Fact]
    public void LeavingPlayerIsRemovedAndItsIdIsGivenAgainAtOnce()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
            using(var carl = Join("Carl"))
            {
                Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob\nCarl"));
                int mark = bob.Mark();
                carl.Type("leave");
                Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob" && bob.Printed("Room: Ann\n", mark)));
            }
            using(var dan = Join("Dan"))
            {
                var watch = Stopwatch.StartNew();
                Assert.True(RunUntil(() => dan.Printed("My ID is: 102")));
                Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
                Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob\nDan" && bob.Printed("Room: Ann\nDan")));
            }
        }
    }

    [Fact]
    public void HostLeavingExitsPlayersRoomsAndTakesRoomOffList()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
            scene.Type("leave");

            Assert.True(RunUntil(() => bob.Printed("Room hidden")));
            Assert.True(RunUntil(() => RoomList() == ""));
        }
    }
}

/*
 * Checks the lobby end to end. The scene in this process hosts as Ann, and each Join starts
 * another instance of the start as a child process that lists rooms and joins. Results are read
 * from what each side shows, such as the joiner's printed "Room: " player list and the host's
 * playerList text, with RunUntil giving each check up to ten seconds of frames.
 */
using System.Diagnostics;
using System.Threading;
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
            using(var carl = Join("Carl", lookupFails: true))
            {
                // Carl's public address check fails, yet he still joins and sees Ann and Bob in
                // order.
                Assert.True(RunUntil(() => carl.Printed("My ID is: 102") && carl.Printed("Room: Ann\nBob")));
            }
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

            // No frames are needed here: the host's loading screen is shown within the start call
            // itself.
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
                // Only output after the mark counts, so Bob's earlier lists that include Carl
                // cannot satisfy the check.
                int mark = bob.Mark();
                carl.Type("leave");
                Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob" && bob.Printed("Room: Ann\n", mark)));
            }
            using(var dan = Join("Dan"))
            {
                var watch = Stopwatch.StartNew();
                Assert.True(RunUntil(() => dan.Printed("My ID is: 102")));
                // Carl's freed id 102 goes to Dan, and within two seconds.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
                Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob\nDan" && bob.Printed("Room: Ann\nDan")));
                using(var eve = Join("Eve"))
                {
                    Assert.True(RunUntil(() => bob.Printed("Room: Ann\nDan\nEve")));
                    int mark = bob.Mark();
                    dan.Type("leave");
                    Assert.True(RunUntil(() => bob.Printed("Room: Ann\nEve", mark)));
                    Thread.Sleep(200);
                    // After a short wait, Bob must have printed exactly one disconnection message
                    // for Dan's leave.
                    Assert.Equal(1, bob.Count("[MSG] Disconnection", mark));
                }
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

            // Bob's room closes when the host leaves; "Room hidden" is printed by SetActive in his
            // process.
            Assert.True(RunUntil(() => bob.Printed("Room hidden")));
            Assert.True(RunUntil(() => RoomList() == ""));
            Assert.False(bob.Printed("Length: 0"));
        }
    }
}
